/*
 * Root serialized document shaped like InstallerInfo, but whose installables carry FileData
 * entries; XmlType gives it the XML type name InstallerInfo.
 */
using Installer.Core.DTO;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Installer.Client.Core.Installing.Data.Serializable
{
    [SupportedOSPlatform("windows")]
    [XmlType(TypeName = "InstallerInfo")]
    public class InstallerInfoV2
    {
        /// <summary>
        /// Starts the same three lists empty as InstallerInfo does; InstalledExecutableGroups stays
        /// null unless it is set or deserialized.
        /// </summary>
        public InstallerInfoV2()
        {
            Installables = new List<InstalledInstallableInfoV2>();
            InstalledPackages = new List<InstallablePackageReference>();
            InstalledExecutables = new List<InstallableExecutablePathDto>();
        }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime LastUpdateDate { get; set; }
        public string? InstallationState { get; set; }

        /// <summary>
        /// Serializers carry the update time only as this round-trip "o" string, which is read back
        /// with DateTime.Parse.
        /// </summary>
        public string LastUpdateDateAsString
        {
            get { return LastUpdateDate.ToString("o"); }
            set { LastUpdateDate = DateTime.Parse(value); }
        }

        public List<InstallablePackageReference> InstalledPackages { get; set; }

        public List<InstallableExecutablePathDto> InstalledExecutables { get; set; }

        public List<InstallableExecutablePathGroupDto> InstalledExecutableGroups { get; set; }

        /// <summary>
        /// Each entry is an InstalledInstallableInfoV2, and this is what separates this document
        /// from InstallerInfo.
        /// </summary>
        public List<InstalledInstallableInfoV2> Installables { get; set; }
        public string InstallDir { get; set; }
    }
}
