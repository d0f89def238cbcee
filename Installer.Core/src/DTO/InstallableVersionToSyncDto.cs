/*
 * Sync job for one version id: paths to add and to ignore plus a BlobContainerSas Uri. The
 * parameterless constructor leaves all four properties at defaults; the other sets all four.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.DTO
{
    public class InstallableVersionToSyncDto
    {
        public InstallableVersionToSyncDto()
        { }

        public InstallableVersionToSyncDto(long id, List<SyncPathDto> addPaths, List<SyncPathDto> ignorePaths, Uri blobContainerSas)
        {
            Id = id;
            AddPaths = addPaths;
            IgnorePaths = ignorePaths;
            BlobContainerSas = blobContainerSas;
        }

        public long Id { get; set; }
        public List<SyncPathDto> AddPaths { get; set; }
        public List<SyncPathDto> IgnorePaths { get; set; }
        public Uri BlobContainerSas { get; set; }
    }
}
