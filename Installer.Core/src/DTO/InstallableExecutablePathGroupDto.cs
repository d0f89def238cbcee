/*
 * An ordered group of executable path entries with an Id and sort order. Equality needs both lists
 * non-null and the same entries in the same order, each compared with its own Equals; the hash
 * uses only Id and SortOrder, which equal groups share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.DTO
{
    public class InstallableExecutablePathGroupDto
    {
        public long Id { get; set; }
        public long SortOrder { get; set; }
        public List<InstallableExecutablePathDto> InstallableExecutablePaths { get; set; }

        public override bool Equals(object obj)
        {
            return obj is InstallableExecutablePathGroupDto dto &&
             Id == dto.Id &&
             SortOrder == dto.SortOrder &&
             InstallableExecutablePaths != null &&
             dto.InstallableExecutablePaths != null &&
             InstallableExecutablePaths.SequenceEqual(dto.InstallableExecutablePaths);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, SortOrder);
        }
    }
}
