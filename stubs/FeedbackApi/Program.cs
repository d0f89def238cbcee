// Stand-in for the feedback server (the API that EngineeringSoftwareCommon.Feedback's FeedbackApiClient calls). For each
// upload it hands out a blob-level SAS URL (create/write) for a new blob on the storage emulator; on send it checks the
// uploaded blob's size and MD5 (upper-case hex, as FeedbackManager sends it) and keeps the feedback as a JSON file.
// Every call but GET / needs a Bearer token of the sign-in service named in appsettings.json.
using System.Security.Cryptography;
using System.Text.Json;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication().AddJwtBearer(o =>
{
    o.Authority = builder.Configuration["SignInAuthority"];
    o.RequireHttpsMetadata = false;
    o.TokenValidationParameters.ValidateAudience = false;
});
builder.Services.AddAuthorization();
var app = builder.Build();

var container = new BlobContainerClient(app.Configuration["StorageConnectionString"], app.Configuration["StorageContainer"]);
var feedbackDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), app.Configuration["FeedbackFolder"]!)).FullName;

app.MapGet("/", () => "feedback server stand-in");
var api = app.MapGroup("/api/Feedback").RequireAuthorization();

api.MapPost("/RequestUpload", async () =>
{
    await container.CreateIfNotExistsAsync();
    var blob = container.GetBlobClient($"{Guid.NewGuid():N}.zip");
    return new SasForFeedbackUploadDto(blob.GenerateSasUri(BlobSasPermissions.Create | BlobSasPermissions.Write, DateTimeOffset.UtcNow.AddHours(1)), blob.Name);
});

api.MapPost("/SendFeedback", async (FeedbackDto feedback) =>
{
    byte[] content;
    try
    {
        content = (await container.GetBlobClient(feedback.BlobName).DownloadContentAsync()).Value.Content.ToArray();
    }
    catch (RequestFailedException e) when (e.Status == 404)
    {
        return Results.BadRequest($"No uploaded blob {feedback.BlobName}.");
    }
    if (content.Length != feedback.FileLength || !string.Equals(Convert.ToHexString(MD5.HashData(content)), feedback.Md5Hash, StringComparison.OrdinalIgnoreCase))
    {
        return Results.BadRequest("File length or MD5 differ from the uploaded blob.");
    }
    await File.WriteAllTextAsync(Path.Combine(feedbackDir, Path.GetFileName(feedback.BlobName) + ".json"), JsonSerializer.Serialize(feedback, JsonSerializerOptions.Web));
    return Results.Ok(true);
});

app.Run();

record SasForFeedbackUploadDto(Uri BlobSas, string BlobName);
record FeedbackDto(string FeedbackText, string SubjectText, string BlobName, long FileLength, string Md5Hash, string ApplicationName);
