using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Installer.Client.SetFolderPermission
{
    [SupportedOSPlatform("windows")]
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                var path = string.Join("", args);
                GrantAdminRights(path);
            }
        }

        public static void GrantAdminRights(string folderPath)
        {
            string createFolderFilePath = "CreateFolder.bat";
            string tempLogFilePath = @"C:\Temp\redirectinstaller";
            string workingDirectory = @"C:\Temp";
            var batDirectory = Directory.CreateTempSubdirectory().FullName;
            var batFileFullName = Path.Combine(batDirectory, createFolderFilePath);
            File.WriteAllText(batFileFullName, "IF not exist %1 (mkdir %1)" + Environment.NewLine + "icacls %1 /t /grant %2:(OI)(CI)F");

            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var accountName = sid.Translate(typeof(NTAccount)) as NTAccount;
            var account = accountName.ToString();

            var safeFolderPath = folderPath?.Replace("\"", "");

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = @"C:\Windows\System32\cmd.exe",
                Arguments = $"/c \"\"{batFileFullName}\" \"{safeFolderPath}\" \"{account}\" 1>&2 2> \"{tempLogFilePath}\"\"",
                Verb = "runas",
                WorkingDirectory = workingDirectory,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                CreateNoWindow = true
            };

            Process process = new Process
            {
                StartInfo = startInfo
            };
            process.Start();
            process.WaitForExit();

            if (File.Exists(tempLogFilePath))
            {
                File.Delete(batFileFullName);
                Directory.Delete(batDirectory);
            }
        }
    }
}
