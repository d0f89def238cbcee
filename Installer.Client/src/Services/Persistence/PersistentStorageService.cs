/*
 * Saves and loads the installer client settings object through the application file repository.
 * The repository is required at construction, so both calls have a target.
 */
using Installer.Client.Core.ApplicationStorage;
using Installer.Client.Core.ApplicationStorage.PersistentModels;

namespace Installer.Client.Services.Persistence
{
    public class PersistentStorageService : IPersistentStorageService
    {
        private readonly ApplicationFileRepository _repository;

        public PersistentStorageService(ApplicationFileRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public void SaveMainApplicationsSettings(InstallerClientDataDto data)
        {
            _repository.Save(data);
        }

        public InstallerClientDataDto LoadMainApplicationsSettings()
        {
            return _repository.Load<InstallerClientDataDto>();
        }
    }
}
