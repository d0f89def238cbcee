using System.Runtime.InteropServices;

namespace Installer.Client.PackageManagement
{
    /// <summary>
    /// Asks Windows to start the application again, with the given command line, after it was ended for an update.
    /// </summary>
    public static class RelaunchHelper
    {
        [Flags]
        public enum RestartFlags
        {
            NONE = 0
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterApplicationRestart(string commandLineArgs, RestartFlags flags);
    }
}
