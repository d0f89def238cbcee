/*
 * Holds an ordered group of executable paths and compares groups by id, sort order and member
 * list.
 */
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    public class InstallableExecutablePathGroup : IEquatable<InstallableExecutablePathGroup>
    {
        public long Id { get; set; }
        public long SortOrder { get; set; }
        public List<InstallableExecutablePath> InstallableExecutablePaths { get; set; }

        public override bool Equals(object? obj)
        {
            return Equals(obj as InstallableExecutablePathGroup);
        }

        /// <summary>
        /// The lists must match element by element in the same order, with each pair compared by
        /// InstallableExecutablePath.Equals.
        /// </summary>
        public bool Equals(InstallableExecutablePathGroup? other)
        {
            return other is not null &&
                   Id == other.Id &&
                   SortOrder == other.SortOrder &&
                   InstallableExecutablePaths.SequenceEqual(other.InstallableExecutablePaths);
        }

        /// <summary>
        /// Leaves the list out of the hash; equal groups still share Id and SortOrder, so equal
        /// objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Id, SortOrder);
        }
    }
}
