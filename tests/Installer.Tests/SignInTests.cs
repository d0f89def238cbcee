/*
 * Signs in through UserService with the base class's HttpClient browser and checks the credential
 * saved under the authority's target. A login is saved and reused by a fresh service, and logout
 * removes it. A saved token that is rejected leads to one browser login that replaces it. A
 * client-secret provider gets a token from a request file.
 */
using System.IO;
using AutoMapper;
using CredentialManagement;
using EngineeringSoftwareCommon.GroupIdentityClient;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using Installer.Client.MapperProfiles;
using Xunit;

namespace Installer.Tests;

public sealed class SignInTests : SignInTestBase
{
    private readonly IMapper _mapper = new MapperConfiguration(c => c.AddProfile<InstallerClientMappingProfile>()).CreateMapper();

    private UserService NewUserService() => new(Identity(), _mapper) { BrowserLoginProvider = Browser() };

    /// <summary>
    /// Returns null when nothing is stored under the authority, so the tests can tell a removed
    /// credential from a saved one.
    /// </summary>
    private static Credential Saved() { var c = new Credential { Target = Authority }; return c.Load() ? c : null; }

    [Fact]
    public async Task LoginKeepsTheUserForTheNextStartUntilLogout()
    {
        var user = await NewUserService().LoginAsync(CancellationToken.None);
        Assert.Equal(("Test User", "test.user@example.com", "Installer.User"), (user.Name, user.Email, Assert.Single(user.Roles)));
        Assert.False(string.IsNullOrEmpty(Saved()?.Password));

        var nextStart = NewUserService();
        var again = await nextStart.GetIdentityAsync(CancellationToken.None);
        // _opened staying at 1 shows the second service got its identity from the saved credential
        // without opening the browser.
        Assert.Equal((user.Id, 1), (again.Id, _opened));

        Assert.True(await nextStart.LogoutAsync());
        Assert.Null(Saved());
    }

    [Fact]
    public async Task RejectedRefreshTokenFallsBackToBrowserLogin()
    {
        // Pre-saving an unusable password means the first identity lookup must fall back to the
        // browser.
        new Credential { Target = Authority, Username = "test.user@example.com", Password = "stale" }.Save();
        var user = await NewUserService().GetIdentityAsync(CancellationToken.None);
        Assert.Equal(("test.user@example.com", 1), (user.Email, _opened));
        Assert.NotEqual("stale", Saved()?.Password);
    }

    [Fact]
    public async Task SecretProviderGetsTokenWithItsRequestFile()
    {
        var file = Path.Combine(_dir, "token-request.json");
        File.WriteAllText(file, $$"""{"Address":"{{Authority}}/token","ClientId":"installer-service","ClientSecret":"secret","Scope":"api"}""");
        using var provider = new GroupIdentityWithSecretProvider(file);
        Assert.False(string.IsNullOrEmpty(await provider.GetAccessTokenAsync(CancellationToken.None)));
    }
}
