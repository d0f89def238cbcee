// Stand-in for CredentialManagement (not served here): a generic credential kept in a per-user file
// under the local application data folder, one file per target.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public enum CredentialType
    {
        Generic = 1
    }

    public class Credential
    {
        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;
        public CredentialType Type { get; set; } = CredentialType.Generic;

        private string FilePath
        {
            get
            {
                var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Target ?? string.Empty)));
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    "CredentialManagement", name + ".json");
            }
        }

        /// <summary>
        /// This stub ignores PersistanceType and Type and writes the username and password to a
        /// JSON file, whereas the real library stores the credential through the Windows Credential
        /// Manager.
        /// </summary>
        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new[] { Username, Password }));
            return true;
        }

        public bool Load()
        {
            if (!File.Exists(FilePath))
            {
                return false;
            }
            var values = JsonSerializer.Deserialize<string[]>(File.ReadAllText(FilePath));
            Username = values[0];
            Password = values[1];
            return true;
        }

        public bool Delete()
        {
            if (!File.Exists(FilePath))
            {
                return false;
            }
            File.Delete(FilePath);
            return true;
        }
    }
}
