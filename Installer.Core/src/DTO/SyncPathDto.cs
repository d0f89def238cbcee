/*
 * A Destination path flagged as folder or not, with value equality over both; string == makes the
 * path comparison ordinal and case-sensitive.
 */
using System;

namespace Installer.Core.DTO
{
    public class SyncPathDto
    {
        public string Destination { get; set; }
        public bool IsFolder { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SyncPathDto dto
             && Destination == dto.Destination
             && IsFolder == dto.IsFolder;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Destination, IsFolder);
        }
    }
}
