/*
 * Entity Framework entity for one installed package in a tree of parent and child packages, linked
 * to its package description and to the installables it installed. Only the installables list
 * loads lazily through the injected loader; Parent and Children are plain properties.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    [SupportedOSPlatform("windows")]
    public class InstalledPackage : IEquatable<InstalledPackage>
    {
        private readonly ILazyLoader _lazyLoader;

        private List<InstalledInstallableInfo> _installedInstallables;

        public InstalledPackage()
        {
        }

        public InstalledPackage(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }

        public long Id { get; set; }

        public bool HasSucceded { get; set; }

        public virtual List<InstalledInstallableInfo> InstalledInstallables
        {
            get => _lazyLoader.Load(this, ref _installedInstallables);
            set => _installedInstallables = value;
        }

        public PackageInfo? Package { get; set; }

        public InstalledPackage? Parent { get; set; }

        public List<InstalledPackage> Children { get; set; }

        public static bool operator ==(InstalledPackage? left, InstalledPackage? right)
        {
            return EqualityComparer<InstalledPackage>.Default.Equals(left, right);
        }

        public static bool operator !=(InstalledPackage? left, InstalledPackage? right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as InstalledPackage);
        }

        /// <summary>
        /// Reads the backing field rather than the property, so comparing does not trigger a lazy
        /// load, and treats an unloaded list as empty. Parent is matched by Id only, while Children
        /// are compared recursively with this method.
        /// </summary>
        public bool Equals(InstalledPackage? other)
        {
            return other is not null &&
                   Id == other.Id &&
                   HasSucceded == other.HasSucceded &&
                   (_installedInstallables ?? []).SequenceEqual(other._installedInstallables ?? []) &&
                   EqualityComparer<PackageInfo>.Default.Equals(Package, other.Package) &&
                   Parent?.Id == other.Parent?.Id &&
                   (Children ?? []).SequenceEqual(other.Children ?? []);
        }

        /// <summary>
        /// Uses only values that Equals also compares, so equal packages hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Id, HasSucceded, Package);
        }
    }
}
