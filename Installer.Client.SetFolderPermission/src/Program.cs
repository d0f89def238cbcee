/*
 * Grants a user full control over a folder, creating the folder if it is missing. It writes a
 * two-line batch file to a new temporary folder and runs it elevated through cmd. Main takes the
 * SID first and joins all later arguments, with no separator, into the path.
 */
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
            // With fewer than two arguments nothing is done.
            if (args.Length > 1)
            {
                var path = string.Join("", args[1..]);
                GrantAdminRights(path, args[0]);
            }
        }

        public static void GrantAdminRights(string folderPath, string userSid)
        {
            string createFolderFilePath = "CreateFolder.bat";
            string tempLogFilePath = @"C:\Temp\redirectinstaller";
            string workingDirectory = @"C:\Temp";
            var batDirectory = Directory.CreateTempSubdirectory().FullName;
            var batFileFullName = Path.Combine(batDirectory, createFolderFilePath);
            // In the batch file, %1 is the folder and %2 the account; /t reaches everything below
            // it, and (OI)(CI)F gives full access inherited by files and subfolders.
            File.WriteAllText(batFileFullName, "IF not exist %1 (mkdir %1)" + Environment.NewLine + "icacls %1 /t /grant %2:(OI)(CI)F");

            SecurityIdentifier sid = new SecurityIdentifier(userSid);
            var account = "*" + sid.Value;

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

            using Process process = new Process
            {
                StartInfo = startInfo
            };
            try
            {
                process.Start();
                process.WaitForExit();
            }
            finally
            {
                // Runs even when starting fails, such as after a refused elevation prompt; the
                // temporary folder is empty once the batch file is gone.
                File.Delete(batFileFullName);
                Directory.Delete(batDirectory);
            }
        }
    }
}
