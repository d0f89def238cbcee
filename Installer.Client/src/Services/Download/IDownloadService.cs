using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.DTO;
using Installer.Core.ProgressReporting;

namespace Installer.Client.Services.Download
{
    /// <summary>
    /// Loads informations from the web api.
    /// </summary>
    public interface IDownloadService
    {
        /// <summary>
        /// Queries if a newer version is available on the server.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>
        /// A list of newer versions.
        /// </returns>
        Task<IEnumerable<InstallableVersionPackageInfoDto>> QueryVersionAsync(CancellationToken cancellationToken);

        Task<IEnumerable<InstallableExecutablePathGroupDto>> GetInstallableExecutablePathGroupsAsync(
            CancellationToken cancellationToken);

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="installableVersion">The installable version.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="reportProgress">A action to report progress on downloads.</param>
        /// <param name="proceedAtBytes">A value that tells from which byte the download should proceed.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Inidicates how many bytes were downloaded.</returns>
        Task<long> DownloadVersionAsync(InstallableVersionInfo installableVersion, string destinationPath, Action<DownloadReport> reportProgress, long proceedAtBytes, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether the specified file path is valid.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="installableVersion">The installable version.</param>
        /// <returns>
        /// A flag indicating whether the file is valid or not.
        /// </returns>
        bool IsFileValid(string filePath, InstallableVersionInfo installableVersion);

        /// <summary>
        /// Gets the installer news, defined on the server.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>
        /// A list of latest news
        /// </returns>
        Task<IEnumerable<InstallerNewsDto>> GetLatestNewsFeedAsync(CancellationToken cancellationToken);

        Task<IEnumerable<IGrouping<long, InstallableVersionInfo>>> LoadInstallableVersionInfoAsync(
            IEnumerable<InstallableVersionPackageInfoDto> infoList,
            IEnumerable<Tuple<long, DateTime>> installedInstallableInfo,
            CancellationToken cancellationToken);

        Task<IEnumerable<InstallableVersionInfo>> GetLatestInstallableVersionsAsync(
          long installableId,
          DateTime date,
          CancellationToken cancellationToken);
    }
}
