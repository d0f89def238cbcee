/*
 * Row holding the overall installation state, its install folder and the time it was last updated.
 */
using System.Runtime.Versioning;

namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    public class InstallationInfo
    {
        public long Id { get; set; }

        public DateTime LastUpdateDate { get; set; }

        public InstallationState InstallationState { get; set; }

        public string InstallDir { get; set; }
    }
}
