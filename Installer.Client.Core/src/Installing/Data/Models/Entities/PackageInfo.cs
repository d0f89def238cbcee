/*
 * Stores the description of a package, including its name, type, texts, icon, start command, sort
 * order and visibility, and gives it value semantics across all eleven properties. Equality,
 * hashing and the == operators agree, so two instances read separately compare equal when their
 * columns match, as the comparisons in InstalledPackage rely on.
 */
using Installer.Core.DTO;
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    [SupportedOSPlatform("windows")]
    public class PackageInfo : IEquatable<PackageInfo>
    {
        public long Id { get; set; }

        public string? Name { get; set; }
        public PackageType Type { get; set; }
        public string? ContextMenuApplicationName { get; set; }
        public string? Description { get; set; }
        public string? IconUrl { get; set; }
        public string? StartPath { get; set; }
        public string? StartArguments { get; set; }
        public string? ReleaseNotes { get; set; }
        public long SortOrder { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// Routes == through Equals, with two nulls equal and a single null unequal.
        /// </summary>
        public static bool operator ==(PackageInfo? left, PackageInfo? right)
        {
            return EqualityComparer<PackageInfo>.Default.Equals(left, right);
        }

        public static bool operator !=(PackageInfo? left, PackageInfo? right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as PackageInfo);
        }

        public bool Equals(PackageInfo? other)
        {
            return other is not null &&
                   Id == other.Id &&
                   Name == other.Name &&
                   Type == other.Type &&
                   ContextMenuApplicationName == other.ContextMenuApplicationName &&
                   Description == other.Description &&
                   IconUrl == other.IconUrl &&
                   StartPath == other.StartPath &&
                   StartArguments == other.StartArguments &&
                   ReleaseNotes == other.ReleaseNotes &&
                   SortOrder == other.SortOrder &&
                   Hidden == other.Hidden;
        }

        /// <summary>
        /// Adds exactly the properties that Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(Id);
            hash.Add(Name);
            hash.Add(Type);
            hash.Add(ContextMenuApplicationName);
            hash.Add(Description);
            hash.Add(IconUrl);
            hash.Add(StartPath);
            hash.Add(StartArguments);
            hash.Add(ReleaseNotes);
            hash.Add(SortOrder);
            hash.Add(Hidden);
            return hash.ToHashCode();
        }

        /// <summary>
        /// Short text for logs; for example, Id 7 with Name Tools gives "Id: 7, Name: Tools", and a
        /// null name leaves the part after the second colon empty.
        /// </summary>
        public override string ToString()
        {
            return $"Id: {Id}, Name: {Name}";
        }
    }
}
