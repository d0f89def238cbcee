using System.IO;
using AutoMapper;
using EngineeringSoftwareCommon.GroupIdentityClient;
using Installer.Client.ApiClient;
using Installer.Client.Core;
using Installer.Client.Core.ApiClient;
using Installer.Client.Core.ApplicationStorage;
using Installer.Client.Core.ApplicationStorage.PersistentModels;
using Installer.Client.Core.Helpers;
using Installer.Client.Core.Installing;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.FileLocking;
using Installer.Client.Core.Installing.Data.Models;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.Installing.Data.Serializable;
using Installer.Client.Core.ProgressReporting;
using Installer.Client.Core.Tracking;
using Installer.Client.Core.WindowsSecurity;
using Installer.Client.MapperProfiles;
using Installer.Client.Services.Download;
using Installer.Client.Services.Installation;
using Installer.Client.Services.Persistence;
using Installer.Client.ViewModel.News;
using Installer.Core.DTO;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Ninject.Extensions.Logging.Serilog;
using Xunit;

namespace Installer.Tests;

// Needs the sign-in (5090) and installer server (5080) stand-ins. The objects are built as Installer.Client App.ConfigureContainer
// binds them, with the values of its App.config and temp folders for the program's own ones.
public sealed class InstallerEndToEndTests : SignInTestBase
{
    private const string ServerUrl = "http://127.0.0.1:5080";
    private readonly IMapper _mapper = new MapperConfiguration(c => c.AddProfile<InstallerClientMappingProfile>()).CreateMapper();
    /// <summary>
    /// Logs through Serilog's static logger as it is configured at each call.
    /// </summary>
    private readonly SerilogLogger _logger = new();
    private readonly GroupIdentityProvider _identity;
    private readonly InstallationDbContext _db;
    private readonly InstallationManager _manager;
    private readonly DownloadService _download;
    private readonly InstallationService _install;
    private string Downloads => Path.Combine(_dir, "Downloads");
    private string InstallDir => Path.Combine(_dir, "Packages");

    /// <summary>
    /// Built in order: the identity gives the download service its token, the database context
    /// feeds the manager, and the manager feeds the installation service.
    /// </summary>
    public InstallerEndToEndTests()
    {
        _identity = Identity();
        _download = Download(_identity);
        _db = new InstallationDbContext(Path.Combine(_dir, "installation.db"));
        _manager = Manager(_db, Path.Combine(_dir, "InstallerInfo.xml"));
        _install = new InstallationService(_manager);
    }

    /// <summary>
    /// The identity and the database context are created by this class, so they are released here
    /// before base.Dispose runs.
    /// </summary>
    public override void Dispose()
    {
        _identity.Dispose();
        _db.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Takes the token provider as an argument so a test can pair the service with a signed-out
    /// identity; downloads land in the Downloads folder.
    /// </summary>
    private DownloadService Download(IAccessTokenProvider identity) => new(new InstallableDownloadManager(ServerUrl, Downloads,
        new InstallerDataProviderFactory(ServerUrl, identity), _mapper, identity, _logger, new DirectoryAccessGrant(_logger)));

    private InstallationManager Manager(InstallationDbContext db, string installerInfoFile) => new(_logger, _mapper, installerInfoFile,
        Path.Combine(_dir, "script_output.txt"), "UninstallScripts", new FileLockInspector(), db, string.Empty);

    /// <summary>
    /// The server's packages hold one category, and package 10 among its children is the one
    /// carrying installable 100.
    /// </summary>
    private async Task<InstallableVersionPackageInfoDto> PackageAAsync() =>
        (await _download.QueryVersionAsync(default)).Single().Children.Single(x => x.PackageInfo.Id == 10);

    private async Task<List<InstallableVersionInfo>> VersionsAsync(DateTime after) =>
        (await _download.GetLatestInstallableVersionsAsync(100, after, default)).ToList();

    // As the repository's InstallInstallableAsync: download into the download folder, check it, install it.
    private async Task<InstallationResult> InstallAsync(long versionIndex)
    {
        // Maps the package DTO to the entity type the installation service records.
        var package = _mapper.Map<PackageInfo>((await PackageAAsync()).PackageInfo);
        var version = (await VersionsAsync(DateTime.MinValue)).Single(x => x.VersionIndex == versionIndex);
        var path = Path.Combine(Downloads, version.FileName);
        await _download.DownloadVersionAsync(version, path, _ => { }, 0, default);
        Assert.True(_download.IsFileValid(path, version));
        await _install.SetInstallDirAsync(InstallDir);
        // IsFull tells the service whether to install the zip as a complete version or as a delta
        // on top of the installed files.
        return await _install.InstallInstallableVersionAsync(package, version, version.IsFull, path, new InstallReportingAction(_ => { }));
    }

    /// <summary>
    /// Paths relative to the install folder and sorted, so they compare with the expected arrays
    /// whatever order the directory listing gives.
    /// </summary>
    private string[] InstalledFiles() => Directory.GetFiles(InstallDir, "*", SearchOption.AllDirectories)
        .Select(x => Path.GetRelativePath(InstallDir, x)).Order().ToArray();

    [Fact]
    public async Task BrowseGivesSectionsNewsAndPathGroupsToTheSignedInUserOnly()
    {
        // Cancelling when the browser login is asked for stands in for the user closing the
        // sign-in page.
        var cancel = new CancellationTokenSource(); // the user closes the sign-in page
        using var signedOut = Identity(new BrowserLoginProvider(_ => { cancel.Cancel(); return true; }, () => true));
        // Without a sign-in the query gives null rather than throwing.
        Assert.Null(await Download(signedOut).QueryVersionAsync(cancel.Token));

        var section = Assert.Single(await _download.QueryVersionAsync(default));
        Assert.Equal(("Tools", PackageType.Category), (section.PackageInfo.Name, section.PackageInfo.Type));
        Assert.Equal(new[] { (10L, 100L), (20L, 200L) }, section.Children.Select(x => (x.PackageInfo.Id, Assert.Single(x.Installables).Id)));
        Assert.Equal($"{ServerUrl}/icons/blank.ico", section.Children[0].PackageInfo.IconUrl);

        var news = (await new NewsRepository(_mapper, _download).GetLatestNewsAsync(default)).ToList();
        Assert.Equal(new[] { "https://example.com/news/1", "https://example.com/news/2" }, news.Select(x => x.Hyperlink.AbsoluteUri));
        // News dates come out as short date strings in the current culture.
        Assert.Equal(new DateTime(2024, 1, 1).ToShortDateString(), news[0].DateTime);

        // as TaskBarContextMenuFactory maps them (its methods return WPF controls)
        var groups = _mapper.Map<List<InstallableExecutablePathGroup>>(await _download.GetInstallableExecutablePathGroupsAsync(default));
        var path = Assert.Single(Assert.Single(groups).InstallableExecutablePaths);
        Assert.Equal((100L, "PackageA/app.cmd"), (path.InstallableId, path.ExecutablePath));
    }

    [Fact]
    public async Task DownloadGivesAValidFileAndResumesAStoppedOne()
    {
        var version = (await VersionsAsync(DateTime.MinValue)).First();
        var path = Path.Combine(Downloads, version.FileName);
        // The download must report a byte count equal to the zip's length from the server.
        Assert.Equal(version.FileLength, await _download.DownloadVersionAsync(version, path, _ => { }, 0, default));
        Assert.True(_download.IsFileValid(path, version));

        // Cutting the file to half its length makes the validity check fail; resuming at that
        // offset must bring it back to the full, valid file.
        var stoppedAt = version.FileLength / 2;
        File.WriteAllBytes(path, File.ReadAllBytes(path)[..(int)stoppedAt]);
        Assert.False(_download.IsFileValid(path, version));
        Assert.Equal(version.FileLength, await _download.DownloadVersionAsync(version, path, _ => { }, stoppedAt, default));
        Assert.True(_download.IsFileValid(path, version));
    }

    [Fact]
    public async Task InstallExtractsTheFullVersionAndRecordsIt()
    {
        Assert.Equal(InstallationState.Success, (await InstallAsync(1)).InstallationState);

        // Version 1 is the full zip: it brings both app.cmd and app.sh, plus old.txt, which the
        // delta later removes.
        var files = new[] { "PackageA/app.cmd", "PackageA/app.ico", "PackageA/app.sh", "PackageA/old.txt", "PackageA/readme.txt" };
        Assert.Equal(files, InstalledFiles());
        var installable = Assert.Single(await _install.GetInstalledInstallablesAsync());
        Assert.Equal((100L, 1L), (installable.Id, installable.InstalledInstallableVersion));
        Assert.Equal(files, installable.FileInfo.Select(x => x.Path).Order());
        Assert.Equal(10, Assert.Single(await _install.GetInstalledPackagesAsync()).Package.Id);
        Assert.Equal(InstallationStatus.Installed, await _install.GetInstallationStatusAsync(10));
        Assert.Equal(InstallationStatus.NotInstalled, await _install.GetInstallationStatusAsync(20));
    }

    [Fact]
    public async Task DeltaUpdateAddsAndDeletesFilesAndLeavesNoUpdate()
    {
        await InstallAsync(1);
        // as MainViewModel's check for updates: versions after the installed one's date, then those not yet installed
        async Task<IEnumerable<long>> UpdatesAsync() => (await _install.GetUpdatesAsync(10,
            await VersionsAsync(Assert.Single(await _install.GetInstalledInstallablesAsync()).LastUpdateDate))).Select(x => x.VersionIndex);
        Assert.Equal(new[] { 2L }, await UpdatesAsync());

        Assert.Equal(InstallationState.Success, (await InstallAsync(2)).InstallationState);

        // Version 2 replaced old.txt with new.txt, both on disk and in the recorded file list.
        var files = new[] { "PackageA/app.cmd", "PackageA/app.ico", "PackageA/app.sh", "PackageA/new.txt", "PackageA/readme.txt" };
        Assert.Equal(files, InstalledFiles());
        Assert.Equal(files, Assert.Single(await _install.GetInstalledInstallablesAsync()).FileInfo.Select(x => x.Path).Order());
        Assert.Empty(await UpdatesAsync());
    }

    [Fact]
    public async Task UninstallRemovesFilesAndRecordsAndRefusesAPackageNeverInstalled()
    {
        await InstallAsync(1);

        Assert.Equal(InstallationState.Success, (await _install.UninstallPackageAsync(10, new InstallReportingAction(_ => { }))).InstallationState);
        // Uninstalling leaves the install folder empty and removes both the package record and the
        // installable record.
        Assert.Empty(Directory.GetFileSystemEntries(InstallDir));
        Assert.Empty(await _install.GetInstalledPackagesAsync());
        Assert.Empty(await _install.GetInstalledInstallablesAsync());

        // Package 20 was never installed, so the result carries UninstallationError and the
        // not-installed resource text rather than an exception.
        var result = await _install.UninstallPackageAsync(20, new InstallReportingAction(_ => { }));
        Assert.Equal((InstallationState.UninstallationError, Installer.i18n.Resources.error_package_not_installed), (result.InstallationState, result.Message));
    }

    [Fact]
    public async Task StartRunsTheInstalledFileWithTheStartArguments()
    {
        await InstallAsync(1);
        var package = Assert.Single(await _install.GetInstalledPackagesAsync()).Package;

        using var process = ApplicationProcess.Run(_install.GetInstallDir(), package.StartPath, package.StartArguments);
        await process.WaitForExitAsync();

        Assert.Equal("started", File.ReadAllText(Path.Combine(InstallDir, "PackageA", "started.txt")).Trim());
    }

    [Fact]
    public async Task LegacyInstallerInfoFileMovesIntoTheDatabase()
    {
        // The legacy file gets its own folder and database, so the move runs on a manager of its
        // own.
        var file = Path.Combine(_dir, "Legacy", "InstallerInfo.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var date = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        XmlSerializeHelper.SerializeToXmlFile(new InstallerInfo
        {
            InstallDir = InstallDir, LastUpdateDate = date,
            Installables = { new() { InstallableId = 100, InstalledInstallableVersion = 1, LastUpdateDate = date, FilePaths = new() { "PackageA/app.sh" }, Users = new() { "someone" } } },
            InstalledPackages =
            {
                new() { Data = new() { Id = 10, Name = "Package A", StartPath = "PackageA/app.sh" }, InstallationSucceded = true, Installables = { 100 } },
                new() { Data = new() { Id = 11, Name = "Part of A", Type = PackageType.Subpackage }, InstallationSucceded = true, ParentId = 10 },
            },
        }, file);

        using var db = new InstallationDbContext(Path.Combine(_dir, "Legacy", "installation.db"));
        // Nothing but building the manager comes before these checks, so by then the legacy data
        // must already be in the database.
        var manager = Manager(db, file);

        Assert.Equal(InstallDir, manager.InstallDir);
        var installable = Assert.Single(await manager.GetInstalledInstallablesAsync());
        Assert.Equal((100L, 1L, date, "PackageA/app.sh", "someone"), (installable.Id, installable.InstalledInstallableVersion,
            installable.LastUpdateDate, Assert.Single(installable.FileInfo).Path, Assert.Single(installable.Users).Username));
        var packages = (await manager.GetInstalledPackagesAsync()).OrderBy(x => x.Id).ToList();
        // Package 11 is a subpackage: its ParentId 10 becomes a Parent link, and it has no start
        // path.
        Assert.Equal(new[] { (10L, "PackageA/app.sh", (long?)null), (11L, null, 10L) }, packages.Select(x => (x.Id, x.Package.StartPath, x.Parent?.Id)));
        Assert.Equal(100, Assert.Single(packages[0].InstalledInstallables).Id);
        Assert.Equal(InstallationStatus.Installed, await manager.GetInstallationStatusAsync(10));
        // The legacy file is renamed to InstallerInfo_deprecated.xml rather than left in place.
        Assert.Equal((false, true), (File.Exists(file), File.Exists(Path.Combine(_dir, "Legacy", "InstallerInfo_deprecated.xml"))));
    }

    [Fact]
    public void SavedPrivacyDataLoadsBackAndReachesTelemetryOnlyWithAnalyticsAllowed()
    {
        // Settings go through an XML file in the temp folder, and a second service instance reads
        // them back, so the values really come from the file.
        var repository = new ApplicationFileRepository(Path.Combine(_dir, "InstallerClientData.xml"));
        new PersistentStorageService(repository).SaveMainApplicationsSettings(new InstallerClientDataDto
        {
            User = new UserDataDto { UserType = UserType.Company, Country = "AUT", DataAnalyticsEnabled = true },
        });
        var data = new PersistentStorageService(repository).LoadMainApplicationsSettings();
        Assert.Equal((UserType.Company, "AUT", true), (data.User!.UserType, data.User.Country, data.User.DataAnalyticsEnabled));

        // Points telemetry at a local endpoint; the test reads only the context's global
        // properties.
        using var configuration = new TelemetryConfiguration { ConnectionString = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=http://127.0.0.1:9/" };
        var telemetry = new TelemetryClient(configuration);
        // With analytics allowed in the saved settings, creating the tracker sets the user type
        // and the country as global properties.
        var tracker = new PackageTracker(_manager, telemetry, repository);
        Assert.Equal(("Company", "AUT"), (telemetry.Context.GlobalProperties["UserType"], telemetry.Context.GlobalProperties["SelectedCountry"]));

        // Once analytics are turned off, SetPrivacyInformation must remove both properties.
        data.User.DataAnalyticsEnabled = false;
        tracker.SetPrivacyInformation(data);
        Assert.DoesNotContain("UserType", telemetry.Context.GlobalProperties.Keys);
        Assert.DoesNotContain("SelectedCountry", telemetry.Context.GlobalProperties.Keys);
    }
}
