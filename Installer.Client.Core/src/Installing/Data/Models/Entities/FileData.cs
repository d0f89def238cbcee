/*
 * Row recording one installed file: its path, the install version that wrote it and its last write
 * time as text.
 */
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    public class FileData
    {
        public long Id { get; set; }
        public string Path { get; set; }
        public string LastWriteTimeUtc { get; set; }
        public long Version { get; set; }
    }
}
