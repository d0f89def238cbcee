/*
 * Groups installable package view models into a section with a description, a sort order and a
 * selection flag that only code in this assembly can change.
 */
using Installer.Client.Core.ViewModel.Installation;

namespace Installer.Client.ViewModel.Installation
{
    public class PackageSection
    {
        public long Id { get; set; }

        public string Description { get; set; }

        public long SortOrder { get; set; }

        public List<InstallableVersionPackageViewModel> Packages { get; set; }

        public bool IsSelected { get; internal set; }
    }
}
