/*
 * Serialized form of one installed installable that stores full FileData entries instead of path
 * strings; XmlType keeps the XML type name InstalledInstallableInfo.
 */
using Installer.Client.Core.Installing.Data.Models.Entities;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Installer.Client.Core.Installing.Data.Serializable
{
    [XmlType(TypeName = "InstalledInstallableInfo")]
    public class InstalledInstallableInfoV2
    {
        public long InstallableId { get; set; }
        public List<FileData> FileInfoList { get; set; }
        public List<string> Users { get; set; }
        public long InstalledInstallableVersion { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime LastUpdateDate { get; set; }

        /// <summary>
        /// Serializers see the date only through this round-trip "o" string, which is parsed back
        /// with DateTime.Parse.
        /// </summary>
        public string LastUpdateDateAsString
        {
            get { return LastUpdateDate.ToString("o"); }
            set { LastUpdateDate = DateTime.Parse(value); }
        }
    }
}
