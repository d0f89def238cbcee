/*
 * Wraps the installer server's GET endpoints. Each method builds a URL under _baseUrl, fetches it
 * with GetFromJsonAsync and returns the deserialized JSON, throwing HttpRequestException on a
 * non-success status. The lists come back as ICollection, and a JSON body of null gives null.
 */
using System.Net.Http.Json;
using Installer.Core.DTO;

namespace Installer.Client.Core.ApiClient.OpenApi;

/// <summary>
/// Client of the installer server's API.
/// </summary>
public class InstallerApiClient
{
    private readonly string _baseUrl;
    private readonly HttpClient _httpClient;

    public InstallerApiClient(string baseUrl, HttpClient httpClient)
    {
        _baseUrl = baseUrl;
        _httpClient = httpClient;
    }

    /// <summary>
    /// The culture is escaped because it goes into the query string.
    /// </summary>
    public async Task<ICollection<InstallableVersionPackageInfoDto>> GetPackagesWithInstallablesAsync(string culture, CancellationToken cancellationToken)
        => await _httpClient.GetFromJsonAsync<List<InstallableVersionPackageInfoDto>>($"{_baseUrl}/api/InstallablePackage/GetPackagesWithInstallables?culture={Uri.EscapeDataString(culture)}", cancellationToken);

    /// <summary>
    /// The date is sent in round-trip "o" format and escaped, since that text holds colons and may
    /// hold a plus sign for the offset.
    /// </summary>
    public async Task<ICollection<InstallableVersionInfo>> GetLatestInstallableVersionsAsync(long installableId, DateTime date, CancellationToken cancellationToken)
        => await _httpClient.GetFromJsonAsync<List<InstallableVersionInfo>>($"{_baseUrl}/api/InstallableQuery/GetLatestInstallableVersions?installableId={installableId}&date={Uri.EscapeDataString(date.ToString("o"))}", cancellationToken);

    public async Task<ICollection<InstallerNewsDto>> InstallerNewsGETAsync(CancellationToken cancellationToken)
        => await _httpClient.GetFromJsonAsync<List<InstallerNewsDto>>($"{_baseUrl}/api/InstallerNews", cancellationToken);

    public async Task<ICollection<InstallableExecutablePathGroupDto>> InstallableExecutablePathGroupsAllAsync(CancellationToken cancellationToken)
        => await _httpClient.GetFromJsonAsync<List<InstallableExecutablePathGroupDto>>($"{_baseUrl}/api/InstallableExecutablePathGroups", cancellationToken);

    /// <summary>
    /// The response body is a JSON string that is read as a Uri.
    /// </summary>
    public async Task<Uri> InstallableVersionFilesAsync(long id, CancellationToken cancellationToken)
        => await _httpClient.GetFromJsonAsync<Uri>($"{_baseUrl}/api/InstallableQuery/InstallableVersionFiles/{id}", cancellationToken);
}
