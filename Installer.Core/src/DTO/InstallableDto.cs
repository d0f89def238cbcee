/*
 * An installable's Id, Name and optional Priority, with value equality over all three fields, so
 * instances built separately compare equal and SequenceEqual over lists of them matches field by
 * field.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallableDto : IEquatable<InstallableDto>
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int? Priority { get; set; }

        /// <summary>
        /// EqualityComparer.Default treats two nulls as equal and one null as unequal without
        /// calling Equals, and otherwise calls the IEquatable Equals below.
        /// </summary>
        public static bool operator ==(InstallableDto left, InstallableDto right)
        {
            return EqualityComparer<InstallableDto>.Default.Equals(left, right);
        }

        public static bool operator !=(InstallableDto left, InstallableDto right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InstallableDto);
        }

        public bool Equals(InstallableDto other)
        {
            // other != null goes through the operator, whose comparer checks null itself, so this
            // doesn't recurse.
            return other != null &&
                   this.Id == other.Id &&
                   this.Name == other.Name &&
                   this.Priority == other.Priority;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Id, this.Name, this.Priority);
        }
    }
}
