/*
 * A package tree node holding PackageInfo, its installables and child nodes. Equality is deep: two
 * nodes match when their infos match, their installables match in order, and their children match
 * in order, each child compared recursively through this same Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.DTO
{
    public class InstallableVersionPackageInfoDto : IEquatable<InstallableVersionPackageInfoDto>
    {
        public InstallableVersionPackageInfo PackageInfo { get; set; }
        public IEnumerable<InstallableDto> Installables { get; set; }
        public List<InstallableVersionPackageInfoDto> Children { get; set; }

        public static bool operator ==(InstallableVersionPackageInfoDto left, InstallableVersionPackageInfoDto right)
        {
            return EqualityComparer<InstallableVersionPackageInfoDto>.Default.Equals(left, right);
        }

        public static bool operator !=(InstallableVersionPackageInfoDto left, InstallableVersionPackageInfoDto right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InstallableVersionPackageInfoDto);
        }

        public bool Equals(InstallableVersionPackageInfoDto other)
        {
            // A null Installables or Children counts as empty, so a node with null Children equals
            // one with an empty list; other != null uses the operator, whose comparer checks null
            // itself.
            return other != null &&
                   EqualityComparer<InstallableVersionPackageInfo>.Default.Equals(PackageInfo, other.PackageInfo) &&
                   (Installables ?? Array.Empty<InstallableDto>()).SequenceEqual(other.Installables ?? Array.Empty<InstallableDto>()) &&
                   (Children ?? new List<InstallableVersionPackageInfoDto>()).SequenceEqual(other.Children ?? new List<InstallableVersionPackageInfoDto>());
        }

        public override int GetHashCode()
        {
            // Hashes only PackageInfo, which nodes equal under Equals always share; a null
            // PackageInfo still hashes.
            return HashCode.Combine(PackageInfo);
        }
    }
}
