/*
 * Pairs a package with its identity rules. The constructor rejects null for either, but the public
 * setters accept null afterwards, so the non-null rule holds only at construction.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class PackagesWithRolesDto
    {
        public PackagesWithRolesDto(InstallablePackageDto package, IEnumerable<IdentityRuleDto> rules)
        {
            Package = package ?? throw new ArgumentNullException(nameof(package));
            Rules = rules ?? throw new ArgumentNullException(nameof(rules));
        }

        public InstallablePackageDto Package { get; set; }
        public IEnumerable<IdentityRuleDto> Rules { get; set;}
    }
}
