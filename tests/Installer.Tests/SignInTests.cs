using System.IO;
using System.Net.Http;
using AutoMapper;
using CredentialManagement;
using EngineeringSoftwareCommon.GroupIdentityClient;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using Installer.Client.MapperProfiles;
using Ninject.Extensions.Logging.Serilog;
using Xunit;

namespace Installer.Tests;

// Needs the sign-in stand-in (stubs/start.sh) on 127.0.0.1:5090; settings as in 005 App.config.
[Collection("SignIn")]
public sealed class SignInTests : IDisposable
{
    private const string Authority = "http://127.0.0.1:5090";
    private readonly string _dataHome = Directory.CreateTempSubdirectory("installer-signin-").FullName;
    private readonly string? _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly IMapper _mapper = new MapperConfiguration(c => c.AddProfile<InstallerClientMappingProfile>()).CreateMapper();
    private readonly HttpClient _browser = new();
    private int _opened;

    public SignInTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome); // credential stand-in's folder

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
        Directory.Delete(_dataHome, true);
    }

    private UserService NewUserService() => new(new GroupIdentityProvider(new SerilogLogger(), Authority, "Installer.Client",
        "openid profile email offline_access", new[] { 5091, 5092, 5093 }, ""), _mapper)
    {
        BrowserLoginProvider = new BrowserLoginProvider(url => { _opened++; _ = _browser.GetAsync(url); return true; }, () => true)
    };

    private static Credential Saved() { var c = new Credential { Target = Authority }; return c.Load() ? c : null; }

    [Fact]
    public async Task LoginKeepsTheUserForTheNextStartUntilLogout()
    {
        var user = await NewUserService().LoginAsync(CancellationToken.None);
        Assert.Equal(("Test User", "test.user@example.com", "Installer.User"), (user.Name, user.Email, Assert.Single(user.Roles)));
        Assert.False(string.IsNullOrEmpty(Saved()?.Password));

        var nextStart = NewUserService();
        var again = await nextStart.GetIdentityAsync(CancellationToken.None);
        Assert.Equal((user.Id, 1), (again.Id, _opened));

        Assert.True(await nextStart.LogoutAsync());
        Assert.Null(Saved());
    }

    [Fact]
    public async Task RejectedRefreshTokenFallsBackToBrowserLogin()
    {
        new Credential { Target = Authority, Username = "test.user@example.com", Password = "stale" }.Save();
        var user = await NewUserService().GetIdentityAsync(CancellationToken.None);
        Assert.Equal(("test.user@example.com", 1), (user.Email, _opened));
        Assert.NotEqual("stale", Saved()?.Password);
    }

    [Fact]
    public async Task SecretProviderGetsTokenWithItsRequestFile()
    {
        var file = Path.Combine(_dataHome, "token-request.json");
        File.WriteAllText(file, $$"""{"Address":"{{Authority}}/token","ClientId":"installer-service","ClientSecret":"secret","Scope":"api"}""");
        using var provider = new GroupIdentityWithSecretProvider(file);
        Assert.False(string.IsNullOrEmpty(await provider.GetAccessTokenAsync(CancellationToken.None)));
    }
}
