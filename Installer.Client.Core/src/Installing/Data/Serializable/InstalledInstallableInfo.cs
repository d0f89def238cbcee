/*
 * Serialized form of one installed installable that lists its files as plain path strings and
 * carries its update time as text.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Installer.Client.Core.Installing.Data.Serializable
{
    [XmlRoot(ElementName = "InstalledInstallableInfo")]
    public class InstalledInstallableInfo
    {
        public long InstallableId { get; set; }
        public List<string> FilePaths { get; set; }
        public List<string> Users { get; set; }
        public long InstalledInstallableVersion { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public DateTime LastUpdateDate { get; set; }

        /// <summary>
        /// XML and JSON serializers ignore the DateTime and see only this string, written in
        /// round-trip "o" format and parsed back with DateTime.Parse.
        /// </summary>
        public string LastUpdateDateAsString
        {
            get { return LastUpdateDate.ToString("o"); }
            set { LastUpdateDate = DateTime.Parse(value); }
        }
    }
}
