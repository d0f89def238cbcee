/*
 * Finds which of a set of files are held open by other processes, and lets the caller wait for or
 * end processes by id. GetLockingFileInformation walks the paths lazily, probes each existing file
 * with an exclusive open, asks FileUtil for the holders of any locked one and reports progress.
 * WaitForProcessesAsync and KillProcesses resolve each id to a live process and skip ids whose
 * process is gone.
 */
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.ProgressReporting;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Installer.Client.Core.Installing.Data.FileLocking
{
    public class FileLockInspector
    {
        /// <summary>
        /// Waits for the processes one after another, so the task completes only after the last one
        /// still running has exited.
        /// </summary>
        public async Task WaitForProcessesAsync(IEnumerable<int> processIds)
        {
            foreach (var processId in processIds)
            {
                using var process = GetRunningProcess(processId);
                await (process?.WaitForExitAsync() ?? Task.CompletedTask);
            }
        }

        public void KillProcesses(IEnumerable<int> processIds)
        {
            foreach (var processId in processIds)
            {
                using var process = GetRunningProcess(processId);
                process?.Kill();
            }
        }

        /// <summary>
        /// Returns null for ids with no running process instead of throwing, so both loops above
        /// can use a null-conditional call.
        /// </summary>
        private static Process? GetRunningProcess(int processId)
        {
            try
            {
                return Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                // The process has already exited.
                return null;
            }
        }

        /// <summary>
        /// This is an iterator, so no file is touched until the result is enumerated, and each new
        /// enumeration repeats the whole scan and its progress reports. Missing paths are skipped
        /// but still count toward progress.
        /// </summary>
        public IEnumerable<FileLockInformation> GetLockingFileInformation(string[] paths, InstallReportingAction reportingAction = null)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                if (File.Exists(paths[i]) && IsFileLocked(paths[i]))
                {
                    yield return new FileLockInformation(paths[i], GetFileProcesses(paths[i]).ToList());
                }

                if (reportingAction != null)
                {
                    // Reports on every twentieth index and on the last one, passing the zero-based
                    // index; for example, 45 paths report at 0, 20, 40 and 44.
                    if (i % 20 == 0 || i == paths.Length - 1)
                    {
                        reportingAction.Report(i, paths.Length, string.Format(Installer.i18n.Resources.info_cleaning_files_progress, i, paths.Length));
                    }
                }
            }
        }

        /// <summary>
        /// File.Open with only FileMode.Open asks for exclusive read-write access, so any other
        /// open handle makes it fail. Denied access also counts as locked, and so does a file
        /// removed after the existence check, since FileNotFoundException is an IOException.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (File.Open(filePath, FileMode.Open)) { }

                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// Any failure while querying the holders yields an empty list, so a file can be reported
        /// locked with no processes; FileLockInformation then prints its path instead.
        /// </summary>
        private IEnumerable<LockingProcessInformation> GetFileProcesses(string strFile)
        {
            try
            {
                return FileUtil.GetLockingProcesses(strFile).Select(x => new LockingProcessInformation(x.Id, x.ProcessName)).ToList();
            }
            catch (Exception)
            {
                return new List<LockingProcessInformation>();
            }
        }

        private IEnumerable<LockingProcessInformation> GetLockingProcesses(string lockedFilePath)
        {
            var p = new Process();
            p.StartInfo.FileName = "handle.exe";
            p.StartInfo.Arguments = "\"" + lockedFilePath + "\" /nobanner";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();
            p.WaitForExit();

            string stdout = p.StandardOutput.ReadToEnd();

            string matchPattern = @"(?<=\s+pid:\s+)\b(\d+)\b(?=\s+)";

            foreach (Match match in Regex.Matches(stdout, matchPattern))
            {
                var processFound = Process.GetProcessById(int.Parse(match.Value));

                yield return new LockingProcessInformation(processFound.Id, processFound.ProcessName);
            }
        }
    }
}
