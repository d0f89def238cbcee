/*
 * Starts the program named by the fileName app setting, passing it the single argument autostart.
 */
using System.Configuration;
using System.Diagnostics;

public class Program
{
    public static void Main(string[] args)
    {
        Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        Process.Start(configuration.AppSettings.Settings["fileName"]?.Value ?? "", "autostart");
    }
}
