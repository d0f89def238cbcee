/*
 * Entity Framework entity for one installable installed at a given version, whose files, users and
 * packages load on first read. EF passes an ILazyLoader to the second constructor, and each
 * navigation getter hands its backing field to that loader, which fills it from the database when
 * needed. Equality and hashing use only scalar columns, so comparing instances never triggers a
 * load.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    [SupportedOSPlatform("windows")]
    public class InstalledInstallableInfo : IEquatable<InstalledInstallableInfo>
    {
        private readonly ILazyLoader _lazyLoader;
        private List<InstalledPackage> _packages;
        private List<FileData> _fileInfo;
        private List<User> _users;

        public InstalledInstallableInfo()
        {
        }

        public InstalledInstallableInfo(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }

        public long Id { get; set; }

        /// <summary>
        /// The loader identifies the navigation by the calling property's name, so the property
        /// name must match the mapped navigation. The setter writes the field directly without
        /// loading.
        /// </summary>
        public virtual List<FileData> FileInfo
        {
            get => _lazyLoader.Load(this, ref _fileInfo);
            set => _fileInfo = value;
        }

        public virtual List<User> Users
        {
            get => _lazyLoader.Load(this, ref _users);
            set => _users = value;
        }

        public long InstalledInstallableVersion { get; set; }

        public DateTime LastUpdateDate { get; set; }

        public virtual List<InstalledPackage> Packages
        {
            get => _lazyLoader.Load(this, ref _packages);
            set => _packages = value;
        }

        /// <summary>
        /// Needed so that == uses the value equality below; EqualityComparer.Default treats two
        /// nulls as equal and a single null as unequal.
        /// </summary>
        public static bool operator ==(InstalledInstallableInfo? left, InstalledInstallableInfo? right)
        {
            return EqualityComparer<InstalledInstallableInfo>.Default.Equals(left, right);
        }

        public static bool operator !=(InstalledInstallableInfo? left, InstalledInstallableInfo? right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as InstalledInstallableInfo);
        }

        public bool Equals(InstalledInstallableInfo? other)
        {
            return other is not null &&
                   Id == other.Id &&
                   InstalledInstallableVersion == other.InstalledInstallableVersion &&
                   LastUpdateDate == other.LastUpdateDate;
        }

        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(Id);
            hash.Add(InstalledInstallableVersion);
            hash.Add(LastUpdateDate);
            return hash.ToHashCode();
        }
    }
}
