/*
 * Exposes installation operations to the client by handing each call to the installation manager.
 * That includes installing and uninstalling, status and date queries, update lookup, records of
 * installed packages and installables, saved executable path groups, and the install directory.
 * Only installing adds logic of its own: it unpacks the version info for the manager and records
 * the package after a successful install. The other methods return the manager's results
 * unchanged.
 */
using Installer.Client.Core.Installing;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.ProgressReporting;
using Installer.Core.DTO;

namespace Installer.Client.Services.Installation
{
    public class InstallationService : IInstallationService
    {
        /// <summary>
        /// Every member of this service goes through this one manager, so all of them share its
        /// state, such as the install directory.
        /// </summary>
        private readonly InstallationManager _installableManager;

        public InstallationService(InstallationManager installableManager) =>
            _installableManager = installableManager ?? throw new ArgumentNullException(nameof(installableManager));
            

        public async Task<DateTime?> GetInstallationDateAsync(long packageId)
        {
            return await _installableManager.GetInstallationDateAsync(packageId);
        }

        public async Task<IEnumerable<InstallableVersionInfo>> GetUpdatesAsync(
            long packageId,
            IEnumerable<InstallableVersionInfo> installableVersions)
        {
            return await _installableManager.GetUpdatesAsync(packageId, installableVersions);
        }

        public async Task<InstallationResult> InstallInstallableVersionAsync(PackageInfo packageData,
            InstallableVersionInfo info, bool deletePrevious, string path, InstallReportingAction reportingAction)
        {
            // The manager takes the version's id, index and date rather than the version object.
            var installationResult = await _installableManager.InstallVersionAsync(
                info.Id,
                info.VersionIndex,
                info.VersionDate,
                deletePrevious,
                path,
                reportingAction);

            // Tracking happens only when the state is Success; every other state is returned
            // untracked.
            if (installationResult.InstallationState == InstallationState.Success)
            {
                // Links the package data with the installable's id, so an installed version is
                // recorded against its package.
                await _installableManager.TrackPackageAsync(packageData,
                    info.Id);

                return installationResult;
            }

            // Both paths return the manager's result unchanged.
            return installationResult;
        }

        public async Task SetInstallDirAsync(string installDir)
        {
            await _installableManager.SetInstallDirAsync(installDir);
        }

        /// <summary>
        /// Read straight from the manager's property with no async call.
        /// </summary>
        public string GetInstallDir()
        {
            return _installableManager.InstallDir;
        }

        public async Task<InstallationResult> UninstallPackageAsync(long id, InstallReportingAction reportingAction)
        {
            // A new, empty list goes to the manager as its second argument on every call.
            return await _installableManager.UninstallPackageAsync(id, new List<long>(), reportingAction);
        }

        public async Task<InstallationStatus> GetInstallationStatusAsync(long id)
        {
            return await _installableManager.GetInstallationStatusAsync(id);
        }

        /// <summary>
        /// A null parent id is passed on to the manager as it is.
        /// </summary>
        public async Task SetInstallationAsSuccededAsync(long packageId, long? parentId)
        {
            await _installableManager.SetInstallationAsSuccededAsync(packageId, parentId);
        }

        public async Task<bool> CheckIfInstalledAsync(InstallableVersionInfo info, PackageInfo packageData)
        {
            return await _installableManager.CheckIfInstalledAsync(info.Id, info.VersionIndex, packageData);
        }

        public async Task SetInstallableAsInstalledAsync(long id, PackageInfo packageData)
        {
            await _installableManager.CheckIfInstalledAsync(id, 0, packageData);
        }

        public async Task<IEnumerable<InstalledPackage>> GetInstalledPackagesAsync()
        {
            return await _installableManager.GetInstalledPackagesAsync();
        }

        public async Task<IEnumerable<InstallableExecutablePathGroup>> GetSavedInstallableExecutablePathGroupsAsync()
        {
            return await _installableManager.GetSavedInstallableExecutablePathGroupsAsync();
        }

        public async Task SaveInstallableExecutablePathGroupsAsync(
            IEnumerable<InstallableExecutablePathGroup> installableExecutablePathGroups)
        {
            await _installableManager.SaveInstallableExecutablePathGroupsAsync(installableExecutablePathGroups);
        }

        public async Task<IEnumerable<InstalledInstallableInfo>> GetLastInstalledInstallableVersionsAsync(
            long packageId)
        {
            return await _installableManager.GetLastInstalledInstallableVersionsAsync(packageId);
        }

        public async Task SetPackageAsUninstalledAsync(long packageId)
        {
            await _installableManager.SetPackageAsUninstalledAsync(packageId);
        }

        public async Task SetPackageAsInstalledAsync(PackageInfo packageData)
        {
            await _installableManager.SetPackageAsInstalledAsync(packageData);
        }

        public async Task<IEnumerable<InstalledInstallableInfo>> GetInstalledInstallablesAsync()
        {
            return await _installableManager.GetInstalledInstallablesAsync();
        }

        /// <summary>
        /// Synchronous; it finishes before the caller continues.
        /// </summary>
        public void RemoveEmptyFolders()
        {
            _installableManager.RemoveEmptyFolders();
        }

        public async Task<List<long>> GetInstalledInstallableIdsAsync()
        {
            return await _installableManager.GetInstalledInstallableIdsAsync();
        }
    }
}
