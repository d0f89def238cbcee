/*
 * Serializable record of one installed package, holding its version package data, whether it
 * succeeded, the ids of its installables and its parent's id, with value equality over those four
 * values.
 */
using Installer.Core.DTO;
using System.Runtime.Versioning;
using System.Xml.Serialization;

namespace Installer.Client.Core.Installing.Data.Serializable
{
    [SupportedOSPlatform("windows")]
    public class InstallablePackageReference
    {
        public InstallablePackageReference()
        {
            Installables = new List<long>();
        }

        public InstallableVersionPackageInfo Data { get; set; }
        public bool InstallationSucceded { get; set; }
        public List<long> Installables { get; set; }
        public long? ParentId { get; set; }

        public static bool operator ==(InstallablePackageReference? left, InstallablePackageReference? right)
        {
            return EqualityComparer<InstallablePackageReference>.Default.Equals(left, right);
        }

        public static bool operator !=(InstallablePackageReference? left, InstallablePackageReference? right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            // Installables must hold the same ids in the same order; ParentId compares as a
            // nullable, so two nulls match.
            return obj is InstallablePackageReference reference &&
                   EqualityComparer<InstallableVersionPackageInfo>.Default.Equals(Data, reference.Data) &&
                   InstallationSucceded == reference.InstallationSucceded &&
                   Installables.SequenceEqual(reference.Installables) &&
                   ParentId == reference.ParentId;
        }

        /// <summary>
        /// The hash omits the id list; equal references still share the three hashed values, so
        /// hashing agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Data, InstallationSucceded, ParentId);
        }
    }
}
