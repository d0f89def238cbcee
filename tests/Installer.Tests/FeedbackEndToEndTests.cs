using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using AutoMapper;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using EngineeringSoftwareCommon.Feedback.FeedbackApiClient;
using EngineeringSoftwareCommon.Feedback.MapperProfiles;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using Installer.Client.Core.Installing.Data.Models;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.MapperProfiles;
using Installer.Client.Services.Installation;
using Installer.Client.TicketReport;
using Xunit;

namespace Installer.Tests;

// Needs the stand-ins for sign-in (5090), blob storage (azurite, 10000) and the feedback server (5081, keeping each
// feedback under <temp>/FeedbackApi as its default settings say).
// ReportFactory.ReportInformationAsync always ends in FeedbackManager.SendFeedbackAsync, whose upload progress calls
// UploadStatusAction.Report; that method reads WPF's Application.Current, so it fails to load here whatever the action
// and ends the test host from the thread pool. So this sends one layer lower, as SendFeedbackAsync does, with
// ReportFactory's message text, the signed-in user and the installed packages.
public sealed class FeedbackEndToEndTests : SignInTestBase
{

    [Fact]
    public async Task ReportTextAndZipReachTheFeedbackServer()
    {
        var mapper = new MapperConfiguration(c => { c.AddProfile<InstallerClientMappingProfile>(); c.AddProfile<FeedbackMappingProfile>(); }).CreateMapper();
        var identity = Identity();
        var user = await new UserService(identity, mapper) { BrowserLoginProvider = Browser() }.GetIdentityAsync(CancellationToken.None);
        var dataFolder = Directory.CreateDirectory(Path.Combine(_dir, "data")).FullName;
        File.WriteAllText(Path.Combine(dataFolder, "settings.json"), "{\"theme\":\"dark\"}");
        using var db = new InstallationDbContext(Path.Combine(dataFolder, "installation.db"));
        db.Packages.Add(new InstalledPackage { Id = 1, Package = new PackageInfo { Id = 42, Name = "Word" }, HasSucceded = true });
        await db.SaveChangesAsync();
        var packages = await new InstallationService(InstallationDbTests.Manager(db)).GetInstalledPackagesAsync();
        var text = (string)typeof(ReportFactory).GetMethod("CreateMessageText", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { user, "Crashes\r\nat start", packages })!;
        var zipPath = Path.Combine(_dir, "report.zip");
        ZipFile.CreateFromDirectory(dataFolder, zipPath);
        var zip = File.ReadAllBytes(zipPath);

        var api = new FeedbackDataProviderFactory("http://127.0.0.1:5081", identity);
        var sas = mapper.Map<SasForFeedbackUpload>(await api.WithProviderAsync(x => x.RequestUploadAsync(CancellationToken.None)));
        var progress = new LastProgress();
        await new BlobClient(sas.BlobSas).UploadAsync(zipPath, new BlobUploadOptions { ProgressHandler = progress });
        Assert.True(await api.WithProviderAsync(x => x.SendFeedbackAsync(text, "Feedback", sas.BlobName, zip.Length, Convert.ToHexString(MD5.HashData(zip)), "Installer")));

        var kept = Path.Combine(Path.GetTempPath(), "FeedbackApi", sas.BlobName + ".json");
        var feedback = JsonDocument.Parse(File.ReadAllText(kept)).RootElement;
        File.Delete(kept);
        foreach (var part in new[] { "Crashes<br />at start", "Name : Test User<br />", "E-Mail : test.user@example.com<br />", "Installer.User", "Word (Id: 42)" })
            Assert.Contains(part, feedback.GetProperty("feedbackText").GetString());
        Assert.Equal(("Feedback", "Installer"), (feedback.GetProperty("subjectText").GetString(), feedback.GetProperty("applicationName").GetString()));
        var blob = await new BlobContainerClient("UseDevelopmentStorage=true", "feedback").GetBlobClient(sas.BlobName).DownloadContentAsync();
        Assert.Equal(zip, blob.Value.Content.ToArray());
        Assert.Equal(zip.Length, progress.Bytes); // what FeedbackManager hands UploadStatusAction.Report with the file size
    }

    private sealed class LastProgress : IProgress<long>
    {
        public long Bytes;
        public void Report(long value) => Bytes = value;
    }
}
