/*
 * Checks that ApiDataProviderFactory puts the token from its IAccessTokenProvider on the client as
 * a Bearer authorization header, and that it throws AuthenticationException when the provider
 * gives no token.
 */
using System.Net.Http;
using System.Security.Authentication;
using EngineeringSoftwareCommon.ApiClient;
using EngineeringSoftwareCommon.GroupIdentityClient;
using Xunit;

namespace Installer.Tests;

public class ApiDataProviderFactoryTests
{
    /// <summary>
    /// Hands out a fixed token, null included, so one class drives both the header case and the
    /// missing-token case.
    /// </summary>
    private sealed class TokenProvider(string? token) : IAccessTokenProvider
    {
        public BrowserLoginProvider BrowserLoginProvider { get; set; }
        public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken) => Task.FromResult(token!);
    }

    private sealed class Factory(IAccessTokenProvider provider) : ApiDataProviderFactory<HttpClient>("http://127.0.0.1:5080", provider)
    {
        /// <summary>
        /// Returning the factory's HttpClient as the client lets the test read the headers the
        /// factory set on it.
        /// </summary>
        public override HttpClient CreateClient(string serverUrl, HttpClient httpClient) => httpClient;
    }

    [Fact]
    public async Task ClientCarriesTheAccessTokenAsBearer()
    {
        var client = await new Factory(new TokenProvider("abc")).CreateClientAsync();
        Assert.Equal("Bearer abc", client.DefaultRequestHeaders.Authorization!.ToString());
    }

    [Fact]
    public async Task NoTokenThrowsAuthenticationException() =>
        await Assert.ThrowsAsync<AuthenticationException>(() => new Factory(new TokenProvider(null)).CreateClientAsync());
}
