/*
 * Wraps the installable download manager for the client. It queries packages with their
 * installables, executable path groups and news, builds grouped version info, looks up newer
 * versions and downloads version files with progress reports. Every call is handed straight to the
 * manager, with the cancellation token passed through unchanged.
 */
using Installer.Client.Core;
using Installer.Client.Core.ApiClient;
using Installer.Core.DTO;
using Installer.Core.ProgressReporting;

namespace Installer.Client.Services.Download
{
    public class DownloadService : IDownloadService
    {
        private readonly InstallableDownloadManager _installableDownloadManager;

        public DownloadService(InstallableDownloadManager installableDownloadManager) =>
            _installableDownloadManager = installableDownloadManager ?? throw new ArgumentNullException(nameof(installableDownloadManager));

        public bool IsFileValid(string filePath, InstallableVersionInfo installableVersion)
        {
            // A static call on the manager type, so this one does not use the injected instance;
            // the arguments go in the opposite order from this method's.
            return InstallableDownloadManager.IsFileValid(installableVersion, filePath);
        }

        public async Task<IEnumerable<InstallableVersionPackageInfoDto>> QueryVersionAsync(
            CancellationToken cancellationToken)
        {
            return await _installableDownloadManager.GetPackagesWithInstallablesAsync(cancellationToken);
        }

        public async Task<IEnumerable<InstallableExecutablePathGroupDto>> GetInstallableExecutablePathGroupsAsync(
            CancellationToken cancellationToken)
        {
            return await _installableDownloadManager.GetInstallableExecutablePathGroupsAsync(cancellationToken);
        }

        /// <summary>
        /// The byte offset, progress callback and token go to the manager unchanged, and its long
        /// result is returned as it is.
        /// </summary>
        public async Task<long> DownloadVersionAsync(
            InstallableVersionInfo installableVersion,
            string destinationPath,
            Action<DownloadReport> reportProgress,
            long proceedAtBytes,
            CancellationToken cancellationToken)
        {
            return await _installableDownloadManager.DownloadFileAsync(
                installableVersion,
                destinationPath,
                reportProgress,
                proceedAtBytes,
                cancellationToken);
        }

        public async Task<IEnumerable<InstallerNewsDto>> GetLatestNewsFeedAsync(CancellationToken cancellationToken)
        {
            return await _installableDownloadManager.DownloadInstallerNewsAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the manager's versions grouped by a long key, built from the package list and
        /// the long and date pairs.
        /// </summary>
        public async Task<IEnumerable<IGrouping<long, InstallableVersionInfo>>> LoadInstallableVersionInfoAsync(
            IEnumerable<InstallableVersionPackageInfoDto> infoList,
            IEnumerable<Tuple<long, DateTime>> installedInstallableInfo,
            CancellationToken cancellationToken)
        {
            return await _installableDownloadManager.LoadInstallableVersionInfoAsync(infoList, installedInstallableInfo,
                cancellationToken);
        }

        /// <summary>
        /// The date is passed to the manager unchanged.
        /// </summary>
        public async Task<IEnumerable<InstallableVersionInfo>> GetLatestInstallableVersionsAsync(long installableId,
            DateTime date, CancellationToken cancellationToken)
        {
            return await _installableDownloadManager.GetLatestInstallableVersionsAsync(installableId, date, cancellationToken);
        }
    }
}
