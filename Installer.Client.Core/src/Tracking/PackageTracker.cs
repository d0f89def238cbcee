using Installer.Client.Core.ApplicationStorage;
using Installer.Client.Core.ApplicationStorage.PersistentModels;
using Installer.Client.Core.Installing;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Microsoft.ApplicationInsights;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Installer.Client.Core.Tracking;



[SupportedOSPlatform("windows")]
public class PackageTracker
{
    private readonly InstallationManager _installableManager;
    private readonly TelemetryClient _telemetryClient;
    private readonly ApplicationFileRepository _applicationFileRepository;

    public PackageTracker(InstallationManager installableManager, TelemetryClient telemetryClient)
    {
        _installableManager = installableManager ?? throw new ArgumentNullException(nameof(installableManager));
        _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public PackageTracker(InstallationManager installableManager, TelemetryClient telemetryClient, ApplicationFileRepository applicationFileRepository)
    {
        _installableManager = installableManager ?? throw new ArgumentNullException(nameof(installableManager));
        _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
        _applicationFileRepository = applicationFileRepository ?? throw new ArgumentNullException(nameof(applicationFileRepository));
        var data = _applicationFileRepository.Load<InstallerClientDataDto>();

        SetPrivacyInformation(data);

    }
    public void AddAdditionalParameter(List<string> insightparameter)
    {
        if (insightparameter.Count != 0)
        {
            foreach (var property in insightparameter)
            {
                var propertyArray = property.Split("=");
                if(propertyArray.Length > 1)
                _telemetryClient.Context.GlobalProperties.Add(propertyArray[0], propertyArray[1]);
            }
        }
    }

    public void SetPrivacyInformation(InstallerClientDataDto data)
    {
        if(_telemetryClient.Context.GlobalProperties.ContainsKey("UserType"))
        {
            _telemetryClient.Context.GlobalProperties.Remove("UserType");
        }

        if(_telemetryClient.Context.GlobalProperties.ContainsKey("SelectedCountry"))
        {
            _telemetryClient.Context.GlobalProperties.Remove("SelectedCountry");
        }

        if (data?.User != null  && data.User.DataAnalyticsEnabled)
        {
            _telemetryClient.Context.GlobalProperties.Add("UserType", data.User.UserType.ToString());
            _telemetryClient.Context.GlobalProperties.Add("SelectedCountry", data.User.Country);
        }

    }

    public async Task TrackAsync(string state, PackageInfo package, string? previousState = null)
    {
        var properties = new Dictionary<string, string>
        {
            { "Name", package.Name },
            { "PackageId", package.Id.ToString() }
        };
        var lastInstalledVersion = await _installableManager.GetLastInstalledInstallableVersionsAsync(package.Id);
        if(lastInstalledVersion !=null && lastInstalledVersion.Any())
        {
            properties.Add("LastInstallableVersions", JsonSerializer.Serialize(lastInstalledVersion.Select(x => new
            {
                x.Id,
                x.InstalledInstallableVersion
            })));
        }
        

        if (previousState != null)
            properties.Add("PreviousState", previousState);

        _telemetryClient?.TrackEvent(state, properties);
    }

    public void SetTelemetryId(string id, bool salt = true)
    {
        if (!string.IsNullOrWhiteSpace(id))
        {
            var combinedSalted = id;
            if (salt)
            {
                //Salt string id because we cannot use api keys
                combinedSalted = id + "TELEMETRY_SALT_PLACEHOLDER";
                var crypted = SHA256.HashData(Encoding.UTF8.GetBytes(combinedSalted));
                combinedSalted = Convert.ToBase64String(crypted);
            }
            _telemetryClient.Context.User.AuthenticatedUserId = combinedSalted;
            return;
        }

        _telemetryClient.Context.User.AuthenticatedUserId = string.Empty;
    }
}
