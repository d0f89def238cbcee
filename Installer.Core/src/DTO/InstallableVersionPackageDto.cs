/*
 * A package node with its info, delta versions and installables, nesting further nodes in Children
 * to form a tree.
 */
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallableVersionPackageDto
    {
        public InstallableVersionPackageInfo PackageInfo { get; set; }
        public IEnumerable<InstallableVersionInfo> InstallableDeltaVersions { get; set; }
        public IEnumerable<InstallableDto> Installables { get; set; }
        public List<InstallableVersionPackageDto> Children { get; set; }
    }
}
