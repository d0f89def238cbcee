/*
 * Describes one locked file and the processes found holding it, and renders it as text for a
 * message: the process names when any are known, otherwise the file path.
 */
using Installer.Client.Core.Installing.Data.Result;
using System.Text;

namespace Installer.Client.Core.Installing.Data.FileLocking
{
    public class FileLockInformation
    {
        public FileLockInformation()
        {
            LockingProcesses = new List<LockingProcessInformation>();
        }

        public FileLockInformation(string filePath, List<LockingProcessInformation> lockingProcesses)
        {
            FilePath = filePath;
            LockingProcesses = lockingProcesses;
        }

        public string FilePath { get; set; }
        public List<LockingProcessInformation> LockingProcesses { get; set; }

        /// <summary>
        /// Writes one line per locking process name, and writes the path only when no process is
        /// listed. For example, processes a and b give "a" and "b" on two lines, an empty list with
        /// a path gives that path and a newline, and both empty give an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (LockingProcesses.Any())
            {

                foreach (var process in LockingProcesses)
                {
                    builder.Append(process.ProcessName);
                    builder.AppendLine();
                }
            }
            else if (!string.IsNullOrEmpty(FilePath))
            {
                builder.AppendLine(FilePath);
            }
            return builder.ToString();
        }
    }
}
