/*
 * A package's Description in the culture named by CultureCode, linked through PackageId.
 */
namespace Installer.Core.DTO
{
    public class InstallablePackageDescriptionDto
    {
        public long Id { get; set; }
        public long PackageId { get; set; }
        public string Description { get; set; }
        public string CultureCode { get; set; }
    }
}
