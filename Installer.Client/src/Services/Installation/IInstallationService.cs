using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.ProgressReporting;
using Installer.Core.DTO;

namespace Installer.Client.Services.Installation
{
    /// <summary>
    /// Service for determining the installation state.
    /// </summary>
    public interface IInstallationService
    {
        /// <summary>
        /// Gets the installation date of the package.
        /// </summary>
        /// <param name="packageId">The package identifier.</param>
        /// <returns>
        /// The date.
        /// </returns>
        Task<DateTime?> GetInstallationDateAsync(long packageId);

        /// <summary>
        /// Sets the install dir.
        /// </summary>
        /// <param name="installDir">The install dir.</param>
        /// <returns>
        /// The awaitable task.
        /// </returns>
        Task SetInstallDirAsync(string installDir);

        /// <summary>
        /// Gets the install dir.
        /// </summary>
        /// <returns>
        /// The install dir.
        /// </returns>
        string GetInstallDir();

        /// <summary>
        /// Returns the installation status of the specified item.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The installation status.
        /// </returns>
        Task<InstallationStatus> GetInstallationStatusAsync(long id);

        /// <summary>
        /// Sets the installation as succedded asynchronous.
        /// </summary>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="parentId">The parent identifier.</param>
        /// <returns>
        /// The awaitable task.
        /// </returns>
        Task SetInstallationAsSuccededAsync(long packageId, long? parentId);

        /// <summary>
        /// Adds the specified installable version to the installation.
        /// </summary>
        /// <param name="packageData">The package data.</param>
        /// <param name="info">The info.</param>
        /// <param name="deletePrevious">A value that tells whether to delete previously installed installable version.</param>
        /// <param name="path">The path.</param>
        /// <param name="reportingAction">The report progress action.</param>
        /// <returns>
        /// The installation result
        /// </returns>
        Task<InstallationResult> InstallInstallableVersionAsync(PackageInfo packageData, InstallableVersionInfo info, bool deletePrevious, string path, InstallReportingAction reportingAction);

        /// <summary>
        /// Uninstalls the package asynchronous.
        /// </summary>
        /// <param name="id">The package identifier.</param>
        /// <param name="reportingAction">The report progress action.</param>
        /// <returns>
        /// The installation result.
        /// </returns>
        Task<InstallationResult> UninstallPackageAsync(long id, InstallReportingAction reportingAction);

        /// <summary>
        /// Queries if a updates are available asynchronous.
        /// </summary>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="installableVersions">The installable versions.</param>
        /// <returns>The all new available versions/updates.</returns>
        Task<IEnumerable<InstallableVersionInfo>> GetUpdatesAsync(long packageId, IEnumerable<InstallableVersionInfo> installableVersions);

        /// <summary>
        /// Check if installed asynchronous.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="packageData">The package data.</param>
        /// <returns>
        /// If true, the specified installable version is already installed.
        /// </returns>
        Task<bool> CheckIfInstalledAsync(InstallableVersionInfo info, PackageInfo packageData);

        /// <summary>
        /// Sets the installable as installed asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="packageData">The package data.</param>
        /// <returns>The awaitable task.</returns>
        Task SetInstallableAsInstalledAsync(long id, PackageInfo packageData);

        /// <summary>
        /// Gets the installed packages asynchronous.
        /// </summary>
        /// <returns>
        /// All installed packages.
        /// </returns>
        Task<IEnumerable<InstalledPackage>> GetInstalledPackagesAsync();

        Task SaveInstallableExecutablePathGroupsAsync(IEnumerable<InstallableExecutablePathGroup> installableExecutablePathGroups);

        Task<IEnumerable<InstallableExecutablePathGroup>> GetSavedInstallableExecutablePathGroupsAsync();

        Task<IEnumerable<InstalledInstallableInfo>> GetLastInstalledInstallableVersionsAsync(long packageId);

        Task SetPackageAsInstalledAsync(PackageInfo packageData);

        Task<IEnumerable<InstalledInstallableInfo>> GetInstalledInstallablesAsync();

        void RemoveEmptyFolders();

        Task<List<long>> GetInstalledInstallableIdsAsync();

        Task SetPackageAsUninstalledAsync(long packageId);
    }
}
