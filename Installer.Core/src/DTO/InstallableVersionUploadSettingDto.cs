using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallableVersionUploadSettingDto
    {
        public InstallableVersionUploadSettingDto()
        { }

        public InstallableVersionUploadSettingDto(string head, bool forceFull)
        {
            Head = head;
            ForceFull = forceFull;
        }

        public string Head { get; set; }
        public bool ForceFull { get; set; }
        /// <summary>
        /// If true it will check for changes and prevent an empty package.
        /// </summary>
        public bool CreateFullIfChanges { get; set; }
        public List<SyncPathDto> AddPaths { get; set; }
        public List<SyncPathDto> IgnorePaths { get; set; }
    }
}
