/*
 * One launchable entry of an installable: application name, executable and icon paths, whether it
 * shows in settings, and its sort order, with value equality over all seven properties. Only
 * Equals is overridden, so == still compares references.
 */
namespace Installer.Core.DTO
{
    public class InstallableExecutablePathDto
    {
        public long Id { get; set; }
        public long InstallableId { get; set; }
        public string ApplicationName { get; set; }
        public string ExecutablePath { get; set; }
        public string IconPath { get; set; }
        public bool ShowInSettings { get; set; }
        public long SortOrder { get; set; }

        public override bool Equals(object obj)
        {
            return obj is InstallableExecutablePathDto dto
            && Id == dto.Id &&
            InstallableId == dto.InstallableId &&
            ApplicationName == dto.ApplicationName &&
            ExecutablePath == dto.ExecutablePath &&
            IconPath == dto.IconPath &&
            ShowInSettings == dto.ShowInSettings &&
            SortOrder == dto.SortOrder;
        }

        public override int GetHashCode()
        {
            // Hashes the same seven properties Equals compares, so equal entries hash alike in
            // dictionaries and sets.
            return HashCode.Combine(Id, InstallableId, ApplicationName, ExecutablePath, IconPath, ShowInSettings, SortOrder);
        }
    }
}
