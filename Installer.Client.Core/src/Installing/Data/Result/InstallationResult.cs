/*
 * Carries the outcome of an installation, namely a state, a message and any locked files, plus
 * LockingProcessInformation for one process holding a file. ToString gives lock details first and
 * falls back to the message, and HasInformation says whether either exists.
 */
using Installer.Client.Core.Installing.Data.FileLocking;
using Installer.Client.Core.Installing.Data.Models.Entities;
using System.Text;

namespace Installer.Client.Core.Installing.Data.Result
{
    public class InstallationResult
    {
        public InstallationResult()
        {
            LockingFiles = Array.Empty<FileLockInformation>();
        }

        public InstallationResult(string message)
        {
            Message = message;
            LockingFiles = Array.Empty<FileLockInformation>();
        }

        /// <summary>
        /// Unlike the other constructors, this keeps the given sequence as it is, so a lazy
        /// sequence such as the one from GetLockingFileInformation is rescanned by each Any or
        /// foreach.
        /// </summary>
        public InstallationResult(IEnumerable<FileLockInformation> lockingFiles)
        {
            LockingFiles = lockingFiles;
        }

        public InstallationState InstallationState { get; set; }

        public IEnumerable<FileLockInformation> LockingFiles { get; set; }
        public string Message { get; set; }

        public bool HasInformation => !string.IsNullOrEmpty(Message) || LockingFiles.Any();

        public override string ToString()
        {
            // Concatenates each file's text, which already ends each entry in a newline. For
            // example, one file held by two processes plus one file with none yields the two
            // process names followed by the second path.
            if (LockingFiles.Any())
            {
                StringBuilder builder = new StringBuilder();
                foreach (var item in LockingFiles)
                {
                    builder.Append(item.ToString());
                }
                return builder.ToString();
            }
            else
            {
                return this.Message ?? string.Empty;
            }
        }
    }

    public class LockingProcessInformation
    {
        public LockingProcessInformation(int processId, string processName)
        {
            ProcessId = processId;
            ProcessName = processName;
        }

        public string ProcessName { get; set; }
        public int ProcessId { get; set; }

        /// <summary>
        /// Equal when both name and id match; the hash combines the same two values.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is LockingProcessInformation information &&
                   ProcessName == information.ProcessName &&
                   ProcessId == information.ProcessId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ProcessName, ProcessId);
        }
    }
}
