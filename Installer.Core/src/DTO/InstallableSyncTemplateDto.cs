/*
 * Names paths to add and paths to ignore for one installable under a Tag. The parameterless
 * constructor leaves every property at its default; the other sets all but Id, which stays null.
 */
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallableSyncTemplateDto
    {
        public InstallableSyncTemplateDto()
        { }

        public InstallableSyncTemplateDto(long installableId, string tag, List<SyncPathDto> addPaths, List<SyncPathDto> ignorePaths)
        {
            Tag = tag;
            AddPaths = addPaths;
            IgnorePaths = ignorePaths;
            InstallableId = installableId;
        }

        public long? Id { get; set; }
        public string Tag { get; set; }
        public long InstallableId { get; set; }
        public List<SyncPathDto> AddPaths { get; set; }
        public List<SyncPathDto> IgnorePaths { get; set; }
    }
}
