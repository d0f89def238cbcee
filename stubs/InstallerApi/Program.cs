// Stand-in for the installer server (the API that Installer.Client.Core's InstallerApiClient calls). It serves packages,
// installable versions, version files, news and executable path groups from the plain files in data/. Each version's folder
// data/versions/{versionIndex} is zipped once at start into a temp folder; the zip's bytes give its length and MD5.
// Every call but the file download and the icons needs a Bearer token of the sign-in service named in appsettings.json.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Installer.Core.DTO;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication().AddJwtBearer(o =>
{
    o.Authority = builder.Configuration["SignInAuthority"];
    o.RequireHttpsMetadata = false;
    o.TokenValidationParameters.ValidateAudience = false;
});
builder.Services.AddAuthorization();
var app = builder.Build();

var dataDir = Path.Combine(app.Environment.ContentRootPath, "data");
var readOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip, Converters = { new JsonStringEnumConverter() } };
T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, name)), readOptions)!;

var zipDir = Directory.CreateTempSubdirectory("InstallerApi").FullName;
app.Lifetime.ApplicationStopped.Register(() => Directory.Delete(zipDir, true));
var versions = Read<List<InstallableVersionInfo>>("versions.json");
foreach (var version in versions)
{
    version.FileName = $"{version.VersionIndex}.zip";
    var zipPath = Path.Combine(zipDir, version.FileName);
    ZipFile.CreateFromDirectory(Path.Combine(dataDir, "versions", version.VersionIndex.ToString()), zipPath);
    version.FileLength = new FileInfo(zipPath).Length;
    using var zip = File.OpenRead(zipPath);
    version.Md5Hash = Convert.ToHexString(MD5.HashData(zip));
}

app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(dataDir, "icons")), RequestPath = "/icons" });

var api = app.MapGroup("/api").RequireAuthorization();
api.MapGet("/InstallablePackage/GetPackagesWithInstallables", (HttpRequest request, string? culture) =>
{
    var packages = Read<List<InstallableVersionPackageInfoDto>>("packages.json");
    void Complete(InstallableVersionPackageInfoDto package)
    {
        package.Installables ??= [];
        package.Children ??= [];
        if (package.PackageInfo.IconUrl != null)
        {
            package.PackageInfo.IconUrl = new Uri(new Uri($"{request.Scheme}://{request.Host}"), package.PackageInfo.IconUrl).ToString();
        }
        // A start file is a .cmd, which only Windows starts; elsewhere (the tests on Linux) hand out its .sh twin.
        if (!OperatingSystem.IsWindows() && package.PackageInfo.StartPath?.EndsWith(".cmd") == true)
        {
            package.PackageInfo.StartPath = Path.ChangeExtension(package.PackageInfo.StartPath, ".sh");
        }
        package.Children.ForEach(Complete);
    }
    packages.ForEach(Complete);
    return packages;
});
api.MapGet("/InstallableQuery/GetLatestInstallableVersions", (long installableId, string date) =>
{
    var after = DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
    return versions.Where(x => x.Id == installableId && x.VersionDate.ToUniversalTime() > after).OrderBy(x => x.VersionIndex);
});
api.MapGet("/InstallableQuery/InstallableVersionFiles/{id}", (HttpRequest request, long id) => versions.Any(x => x.VersionIndex == id)
    ? Results.Json($"{request.Scheme}://{request.Host}/api/InstallableQuery/GetFile/{id}")
    : Results.NotFound());
api.MapGet("/InstallerNews", () => Read<List<InstallerNewsDto>>("news.json"));
api.MapGet("/InstallableExecutablePathGroups", () => Read<List<InstallableExecutablePathGroupDto>>("executablePathGroups.json"));
app.MapGet("/api/InstallableQuery/GetFile/{id}", (long id) => versions.FirstOrDefault(x => x.VersionIndex == id) is { } version
    ? Results.File(Path.Combine(zipDir, version.FileName), "application/zip", version.FileName, enableRangeProcessing: true)
    : Results.NotFound());

app.Run();
