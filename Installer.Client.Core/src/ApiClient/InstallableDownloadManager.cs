/*
 * Wraps a generated installer API client to fetch package, version, news and executable-path data
 * from the server, mapping each response through AutoMapper, and downloads installable version
 * files to a local folder. LoadInstallableVersionInfoAsync drives the version queries, calling
 * GetLatestInstallableVersionsAsync once per distinct installable with the timestamp of its
 * installed copy. DownloadFileAsync first reconciles any partial file on disk with the requested
 * resume offset, then gets a file address from GetVersionSasAsync and streams the file with
 * FileDownloader. IsFileValid checks a finished file against the expected length and MD5 hash.
 * Some lookups turn failures into null, while others let them propagate.
 */
using System.Globalization;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using AutoMapper;
using EngineeringSoftwareCommon.ApiClient;
using EngineeringSoftwareCommon.GroupIdentityClient;
using Installer.Client.Core.ApiClient.OpenApi;
using Installer.Client.Core.WindowsSecurity;
using Installer.Core;
using Installer.Core.Downloading;
using Installer.Core.DTO;
using Installer.Core.ProgressReporting;
using Ninject.Extensions.Logging;

namespace Installer.Client.Core.ApiClient;

[SupportedOSPlatform("windows")]
public class InstallableDownloadManager
{
    /// <summary>
    /// When set, starting a fresh download over an existing target file empties the whole download
    /// directory first.
    /// </summary>
    private readonly bool _cleanDownloadFolder;
    private readonly string _serverUrl;
    private readonly string _downloadDirectory;
    private readonly IAccessTokenProvider _identityProvider;
    private readonly ILogger _logger;
    private readonly DirectoryAccessGrant _directoryAccessGrant;
    /// <summary>
    /// This and the byte-rate limit are passed unchanged to every FileDownloader that
    /// DownloadFileAsync creates.
    /// </summary>
    private readonly long _reportInterval;
    private readonly long _maximumBytesPerSecond;

    private readonly IApiDataProviderFactory<InstallerApiClient> _apiClient;
    private readonly IMapper _mapper;

    public InstallableDownloadManager(string serverUrl, string downloadDirectory, IApiDataProviderFactory<InstallerApiClient> apiClient, IMapper mapper,
        IAccessTokenProvider identityProvider, ILogger logger, DirectoryAccessGrant directoryAccessGrant, bool cleanDownloadFolder = true, long reportInterval = 1000, long maximumBytesPerSecond = 0)
    {
        _serverUrl = serverUrl;
        _directoryAccessGrant = directoryAccessGrant;
        // Resolved to an absolute path once here, so Path.Combine and the folder cleanup later
        // work on the same location even if the working directory changes.
        _downloadDirectory = new DirectoryInfo(downloadDirectory).FullName;
        _identityProvider = identityProvider;
        _logger = logger ?? throw new ArgumentException(null, nameof(logger));
        _cleanDownloadFolder = cleanDownloadFolder;
        _reportInterval = reportInterval;
        // Access is granted once at construction, before any download writes into the folder.
        _directoryAccessGrant.GrantAccess(downloadDirectory);

        _maximumBytesPerSecond = maximumBytesPerSecond;
        _apiClient = apiClient;
        _mapper = mapper;
    }

    public string ServerUrl => _serverUrl;

    /// <summary>
    /// Write-only; the value is forwarded to the access token provider and not kept here.
    /// </summary>
    public BrowserLoginProvider BrowserLoginProvider
    {
        set => _identityProvider.BrowserLoginProvider = value;
    }

    /// <summary>
    /// The checks short-circuit, so the MD5 is only computed when the file exists and its length
    /// matches. The comparison is ordinal, so version.Md5Hash must be uppercase hex without
    /// separators to match GetMd5Hash.
    /// </summary>
    public static bool IsFileValid(InstallableVersionInfo version, string filePath)
    {
        return File.Exists(filePath) && new FileInfo(filePath).Length == version.FileLength && GetMd5Hash(filePath).Equals(version.Md5Hash, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns an empty list when infoList is null or empty. Installables from all packages are
    /// flattened and de-duplicated by Id, keeping the first, and a package with null Installables
    /// throws. Each installable is queried in turn, not in parallel, with the date of the first
    /// matching installed tuple or DateTime.MinValue when none matches. The returned versions are
    /// grouped by their Id.
    /// </summary>
    public async Task<IEnumerable<IGrouping<long, InstallableVersionInfo>>> LoadInstallableVersionInfoAsync(IEnumerable<InstallableVersionPackageInfoDto>? infoList,
        IEnumerable<Tuple<long, DateTime>> installedInstallableInfo, CancellationToken cancellationToken)
    {
        var data = new List<IGrouping<long, InstallableVersionInfo>>();

        if (infoList != null && infoList.Any())
        {
            var installableInfoList = infoList.SelectMany(x => x.Installables ?? throw new NullReferenceException(nameof(x.Installables))).DistinctBy(x => x.Id);

            foreach (var installableInfo in installableInfoList)
            {
                var installed = installedInstallableInfo.FirstOrDefault(x => x.Item1 == installableInfo.Id);

                var versions = await GetLatestInstallableVersionsAsync(installableInfo.Id, installed?.Item2 ?? DateTime.MinValue, cancellationToken);
                if (versions != null && versions.Any())
                {
                    data.AddRange(versions.GroupBy(x => x.Id));
                }
            }
        }

        return data;
    }


    /// <summary>
    /// The date is rounded up to a whole second before the query; DateTime.MinValue has zero ticks
    /// and passes through unchanged.
    /// </summary>
    public async Task<IEnumerable<InstallableVersionInfo>> GetLatestInstallableVersionsAsync(long installableId, DateTime date, CancellationToken cancellationToken)
    {
        date = RoundUp(date);
        _logger.Debug($"{nameof(GetLatestInstallableVersionsAsync)}({installableId} - {date})");
        return _mapper.Map<IEnumerable<InstallableVersionInfo>>(await _apiClient.WithProviderAsync(x => x.GetLatestInstallableVersionsAsync(installableId, date, cancellationToken), cancellationToken));
    }

    /// <summary>
    /// Package data is requested in the language of the current UI culture. Any failure is logged
    /// against the server URL and yields null instead of an exception.
    /// </summary>
    public async Task<IEnumerable<InstallableVersionPackageInfoDto>?> GetPackagesWithInstallablesAsync(CancellationToken cancellationToken)
    {
        try
        {
            _logger.Debug($"{nameof(GetPackagesWithInstallablesAsync)}({CultureInfo.CurrentUICulture.TwoLetterISOLanguageName})");
            return _mapper.Map<ICollection<InstallableVersionPackageInfoDto>>(await _apiClient.WithProviderAsync(
                   x => x.GetPackagesWithInstallablesAsync(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, cancellationToken),
                    cancellationToken))
                ;
        }
        catch (Exception e)
        {
            _logger.ErrorException($"Unable to load data from {_serverUrl}", e);
        }

        return null;
    }

    /// <summary>
    /// Unlike the package and path-group lookups, failures here reach the caller.
    /// </summary>
    public async Task<IEnumerable<InstallerNewsDto>> DownloadInstallerNewsAsync(CancellationToken cancellationToken)
    {
        _logger.Debug($"{nameof(DownloadInstallerNewsAsync)}()");
        return _mapper.Map<ICollection<InstallerNewsDto>>(await _apiClient.WithProviderAsync(
            x =>
                x.InstallerNewsGETAsync(cancellationToken), cancellationToken));
    }

    /// <summary>
    /// Any failure, cancellation included, is swallowed and yields null.
    /// </summary>
    public async Task<IEnumerable<InstallableExecutablePathGroupDto>?> GetInstallableExecutablePathGroupsAsync(CancellationToken cancellationToken)
    {
        try
        {
            _logger.Debug($"{nameof(GetInstallableExecutablePathGroupsAsync)}()");
            return _mapper.Map<ICollection<InstallableExecutablePathGroupDto>>(
                await _apiClient.WithProviderAsync(x => x.InstallableExecutablePathGroupsAllAsync(cancellationToken), cancellationToken));
        }
        catch
        {
            //ignore
        }
        return null;
    }

    /// <summary>
    /// If the API call fails for any reason, cancellation included, a direct file address on the
    /// server is built from the same id instead.
    /// </summary>
    public async Task<Uri> GetVersionSasAsync(long id, CancellationToken cancellationToken)
    {
        _logger.Debug($"{nameof(GetVersionSasAsync)}({id})");
        try
        {
            return await _apiClient.WithProviderAsync(x => x.InstallableVersionFilesAsync(id, cancellationToken), cancellationToken);
        }
        catch
        {
            return new Uri($"{_serverUrl}/api/InstallableQuery/GetFile/{id}");
        }
    }

    /// <summary>
    /// filePath is relative to the download directory. Transfer exceptions, cancellation included,
    /// are logged and not rethrown. The result is the number of bytes written, which a later call
    /// compares against the file length through proceedAtBytes.
    /// </summary>
    public async Task<long> DownloadFileAsync(InstallableVersionInfo version, string filePath, Action<DownloadReport> reportProgress, long proceedAtBytes, CancellationToken cancellationToken)
    {
        var destinationpath = Path.Combine(_downloadDirectory, filePath);
        DeleteDownloadPath(proceedAtBytes, destinationpath);

        // The resume offset is only kept when the file on disk has exactly that length. Example:
        // proceedAtBytes 500 with a 400-byte file deletes the file and starts at 0; proceedAtBytes
        // 0 with a leftover file (cleanup disabled) also deletes it; a missing file resets any
        // offset to 0.
        if (!File.Exists(destinationpath) && proceedAtBytes > 0)
        {
            proceedAtBytes = 0;
        }
        else if (File.Exists(destinationpath) && new FileInfo(destinationpath).Length != proceedAtBytes)
        {
            File.Delete(destinationpath);
            proceedAtBytes = 0;
        }

        // The file address is looked up by the version index, and the expected total length comes
        // from the version metadata.
        var downloader = new FileDownloader(
                    new HttpClient(),
                    await GetVersionSasAsync(version.VersionIndex, cancellationToken),
                    destinationpath,
                    contentLength: version.FileLength,
                    continueAtBytes: proceedAtBytes,
                    maximumBytesPerSecond: _maximumBytesPerSecond,
                    reportInterval: _reportInterval)
        {
            Logger = new InstallerLogger(_logger),
            ReportProcessAction = reportProgress
        };

        try
        {
            await downloader.StartAsync(cancellationToken);
        }
        catch (TaskCanceledException e)
        {
            _logger.WarnException("Download canceled by token ", e);
        }
        catch (Exception e)
        {
            _logger.ErrorException("Download error ", e);
        }

        return downloader.BytesWritten;
    }

    /// <summary>
    /// Drops sub-second ticks and adds one second unless the value is already whole. Example:
    /// 10:00:00.25 loses 2,500,000 ticks to become 10:00:00, then 10:00:01; 10:00:00.000 stays as
    /// it is.
    /// </summary>
    private static DateTime RoundUp(DateTime date)
    {
        return date.Ticks % TimeSpan.TicksPerSecond == 0 ?
            date :
            date.AddTicks(-date.Ticks % TimeSpan.TicksPerSecond).AddSeconds(1);
    }

    /// <summary>
    /// BitConverter yields uppercase pairs joined by dashes; removing the dashes gives 32 hex
    /// characters for the 16-byte hash.
    /// </summary>
    private static string GetMd5Hash(string filePath)
    {
        using var md5 = MD5.Create();
        using var stream = File.OpenRead(filePath);
        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
    }

    /// <summary>
    /// Runs only for a fresh start (offset 0) when the target already exists and cleanup is on. It
    /// deletes every file directly in the download directory, not only the target, and leaves
    /// subdirectories alone.
    /// </summary>
    private void DeleteDownloadPath(long proceedAtBytes, string destinationpath)
    {
        if (_cleanDownloadFolder && File.Exists(destinationpath) && proceedAtBytes == 0 /*Start new download*/)
        {
            foreach (var filePath in Directory.GetFiles(_downloadDirectory))
            {
                File.Delete(filePath);
            }
        }
    }
}
