/*
 * A package record with display and launch fields, a nullable Id and Parent, and lists of
 * installable ids and child package ids; PackageType classifies it.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallablePackageDto
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
        public PackageType Type { get; set; }
        public string ContextMenuApplicationName { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
        public string StartPath { get; set; }
        public string StartArguments { get; set; }
        public string ReleaseNotes { get; set; }
        public long SortOrder { get; set; }
        public bool Hidden { get; set; }
        public long? Parent { get; set; }

        public List<long> InstallableIds { get; set; }
        public List<long> ChildPackageIds { get; set; }
    }

    /// <summary>
    /// Every member has an explicit value, so reordering the members leaves the integer behind each
    /// name unchanged.
    /// </summary>
    public enum PackageType
    {
        Package = 0,
        Subpackage = 1,
        Reference = 2,
        Category = 3,
        ParentPackage = 4,
        Module = 5,
        Executable = 6,
        Script = 7,
        Software = 8,
        SetupFile = 9
    }
}
