using Installer.Client.Core.ApplicationStorage.PersistentModels;

namespace Installer.Client.Services.Persistence
{
    /// <summary>
    /// The persistent storage service.
    /// </summary>
    public interface IPersistentStorageService
    {
        /// <summary>
        /// Saves the main applications settings.
        /// </summary>
        /// <param name="data">The data.</param>
        void SaveMainApplicationsSettings(InstallerClientDataDto data);

        /// <summary>
        /// Loads the main applications settings and returns it.
        /// </summary>
        /// <returns>
        /// The loaded data.
        /// </returns>
        InstallerClientDataDto LoadMainApplicationsSettings();
    }
}
