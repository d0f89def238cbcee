/*
 * Stores one launchable program of an installable, with its name, executable and icon paths,
 * whether it shows in settings and its sort order, and compares instances by value.
 */
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    public class InstallableExecutablePath : IEquatable<InstallableExecutablePath>
    {
        public long Id { get; set; }
        public long InstallableId { get; set; }
        public string? ApplicationName { get; set; }
        public string? ExecutablePath { get; set; }
        public string? IconPath { get; set; }
        public bool ShowInSettings { get; set; }
        public long SortOrder { get; set; }

        public override bool Equals(object? obj)
        {
            return Equals(obj as InstallableExecutablePath);
        }

        /// <summary>
        /// Compares all seven properties; strings are compared ordinally and two nulls count as
        /// equal.
        /// </summary>
        public bool Equals(InstallableExecutablePath? other)
        {
            return other is not null &&
                   Id == other.Id &&
                   InstallableId == other.InstallableId &&
                   ApplicationName == other.ApplicationName &&
                   ExecutablePath == other.ExecutablePath &&
                   IconPath == other.IconPath &&
                   ShowInSettings == other.ShowInSettings &&
                   SortOrder == other.SortOrder;
        }

        /// <summary>
        /// Hashes the same seven values that Equals compares, so equal instances always get equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Id, InstallableId, ApplicationName, ExecutablePath, IconPath, ShowInSettings, SortOrder);
        }
    }
}
