/*
 * Ties the generic ApiDataProviderFactory to the installer API: the base receives the server URL
 * and token provider, and CreateClient wraps a given HttpClient in an InstallerApiClient for that
 * URL.
 */
using EngineeringSoftwareCommon.ApiClient;
using EngineeringSoftwareCommon.GroupIdentityClient;
using Installer.Client.Core.ApiClient.OpenApi;
using System.Net.Http;

namespace Installer.Client.ApiClient
{
    public class InstallerDataProviderFactory : ApiDataProviderFactory<InstallerApiClient>
    {
        public InstallerDataProviderFactory(string serverUrl, IAccessTokenProvider identityProvider) : base(serverUrl, identityProvider)
        {
        }

        public override InstallerApiClient CreateClient(string serverUrl, HttpClient httpClient)
        {
            return new InstallerApiClient(serverUrl, httpClient);
        }
    }
}
