/*
 * Metadata for one version file of an installable: name, priority, full flag, file name, length,
 * MD5 hash, date, identifier and index.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Installer.Core.DTO
{
    public class InstallableVersionInfo
    {
        public long Id { get; set; }
        public string InstallableName { get; set; }
        public int Priority { get; set; }
        public bool IsFull { get; set; }
        public string FileName { get; set; }
        public long FileLength { get; set; }
        public string Md5Hash { get; set; }

        /// <summary>
        /// Both serializers skip the DateTime and carry the date through VersionDateAsString as
        /// round-trip "o" text.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public DateTime VersionDate { get; set; }

        public string VersionDateAsString
        {
            get { return VersionDate.ToString("o"); } //1970-01-01T00:00:00.0000000
            // DateTime.Parse throws on null or unparsable text.
            set { VersionDate = DateTime.Parse(value); }
        }

        public string VersionIdentifier { get; set; }
        public long VersionIndex { get; set; }
    }
}
