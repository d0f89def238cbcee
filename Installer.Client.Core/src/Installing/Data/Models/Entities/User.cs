/*
 * Row naming a user and the installables recorded as installed for that user.
 */
namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }

        public List<InstalledInstallableInfo> InstallableInfo { get; set; }
    }
}
