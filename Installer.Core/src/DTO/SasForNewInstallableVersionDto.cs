/*
 * Pairs a version id with a BlobSas Uri and a blob name; the parameterless constructor leaves all
 * three at defaults.
 */
using System;

namespace Installer.Core.DTO
{
    public class SasForNewInstallableVersionDto
    {
        public SasForNewInstallableVersionDto()
        { }

        public SasForNewInstallableVersionDto(long id, Uri blobSas, string blobName)
        {
            Id = id;
            BlobName = blobName;
            BlobSas = blobSas;
        }

        public long Id { get; set; }
        public Uri BlobSas { get; set; }
        public string BlobName { get; set; }
    }
}
