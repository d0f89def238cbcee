/*
 * A rule with its own Id, an optional PackageId, an identifier string, an integer Type and a
 * Negate flag.
 */
using System;

namespace Installer.Core.DTO
{
    public class IdentityRuleDto
    {
        public long Id { get; set; }
        public long? PackageId { get; set; }

        public string Identifier { get; set; }
        public int Type { get; set; }
        public bool Negate { get; set; }
    }
}
