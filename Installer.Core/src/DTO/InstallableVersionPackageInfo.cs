/*
 * Display and launch details of one package: names, type, context menu name, description, icon,
 * start path and arguments, release notes, order and visibility. Value equality over these backs
 * the == operator and the deep comparison and hashing in InstallableVersionPackageInfoDto.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallableVersionPackageInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
        public PackageType Type { get; set; }
        public string ContextMenuApplicationName { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string StartPath { get; set; }
        public string StartArguments { get; set; }
        public string ReleaseNotes { get; set; }
        public long SortOrder { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// EqualityComparer.Default treats two nulls as equal and one null as unequal, and
        /// otherwise calls Equals(object), since the class doesn't implement IEquatable.
        /// </summary>
        public static bool operator ==(InstallableVersionPackageInfo left, InstallableVersionPackageInfo right)
        {
            return EqualityComparer<InstallableVersionPackageInfo>.Default.Equals(left, right);
        }

        public static bool operator !=(InstallableVersionPackageInfo left, InstallableVersionPackageInfo right)
        {
            return !(left == right);
        }

        /// <summary>
        /// InternalName takes no part, so two infos differing only there compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is InstallableVersionPackageInfo info
            && Id == info.Id &&
            Name == info.Name &&
            Type == info.Type &&
            ContextMenuApplicationName == info.ContextMenuApplicationName &&
            Description == info.Description &&
            IconUrl == info.IconUrl &&
            StartPath == info.StartPath &&
            StartArguments == info.StartArguments &&
            ReleaseNotes == info.ReleaseNotes &&
            SortOrder == info.SortOrder &&
            Hidden == info.Hidden;
        }

        public override string ToString()
        {
            return $"Id: {Id}, Name: {Name}";
        }

        public override int GetHashCode()
        {
            // Hashes a subset of the fields Equals compares, which keeps equal infos on equal
            // hashes.
            return HashCode.Combine(Id, Name, Type, Description, StartPath, SortOrder);
        }
    }
}
