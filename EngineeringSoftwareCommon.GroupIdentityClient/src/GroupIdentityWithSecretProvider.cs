/*
 * Obtains access tokens with the OAuth client-credentials grant, with no user or browser involved,
 * and caches the token response until its lifetime runs out. The request settings come either from
 * a JSON file deserialized into RequestToken or from a ready-made request, optionally sent through
 * a proxy. Each GetAccessTokenAsync call goes through RequestAccessTokenAsync, which contacts the
 * token endpoint only when nothing is cached or the cached token has expired.
 */
using IdentityModel.Client;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.GroupIdentityClient
{
    public class GroupIdentityWithSecretProvider : IAccessTokenProvider, IDisposable
    {
        private DateTime ExpiryTime { get; set; }
        private readonly ClientCredentialsTokenRequest _clientCredentials;
        private readonly Uri _proxyUrl;
        private TokenResponse _tokenresponse;

        public GroupIdentityWithSecretProvider(string accessTokenFile)
        {
            accessTokenFile = accessTokenFile ?? throw new ArgumentNullException(nameof(accessTokenFile));
            // Throws if the file cannot be read. System.Text.Json matches property names
            // case-sensitively by default, so the JSON keys must be Scope, Address, ClientId and
            // ClientSecret.
            var requestTokenJson = File.ReadAllText(accessTokenFile);
            var requestToken = JsonSerializer.Deserialize<RequestToken>(requestTokenJson);

            _clientCredentials = new ClientCredentialsTokenRequest
            {                
                Address = requestToken.Address,
                ClientId = requestToken.ClientId,
                ClientSecret = requestToken.ClientSecret,
                Scope = requestToken.Scope
            };
        }

        public GroupIdentityWithSecretProvider(ClientCredentialsTokenRequest clientCredentials)
        {
            _clientCredentials = clientCredentials ?? throw new ArgumentNullException(nameof(clientCredentials));            
        }

        public GroupIdentityWithSecretProvider(ClientCredentialsTokenRequest clientCredentials, Uri proxyUrl)
        {
            _clientCredentials = clientCredentials ?? throw new ArgumentNullException(nameof(clientCredentials));
            _proxyUrl = proxyUrl ?? throw new ArgumentNullException(nameof(proxyUrl));
        }

        /// <summary>
        /// Client credentials need no browser, so this always returns null and ignores assignments.
        /// </summary>
        public BrowserLoginProvider BrowserLoginProvider { get => null; set { } }

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            var token = await RequestAccessTokenAsync();
            return token.AccessToken;
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method            
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_clientCredentials != null)
                {
                    // Disposing the provider also disposes the request passed to the constructor,
                    // so the caller should not reuse it afterwards.
                    _clientCredentials.Dispose();
                }
            }
        }

        private async Task<TokenResponse> RequestAccessTokenAsync()
        {
            // An ExpiresIn of 3600 seconds means calls within the next hour reuse the same
            // response; an ExpiresIn of 0 makes every call request a new token.
            if (_tokenresponse is null || ExpiryTime <= DateTime.UtcNow)
            {
                var clientHandler = new HttpClientHandler();
                if (_proxyUrl != null)
                {
                    clientHandler.Proxy = new WebProxy(_proxyUrl);
                }

                using var client = new HttpClient(clientHandler);

                var response = await client.RequestClientCredentialsTokenAsync(_clientCredentials);
                // Errors are thrown rather than returned, and GetAccessTokenAsync does not catch
                // them.
                if (response.IsError) throw new Exception("Could not retrieve token. " + response.Error);
                _tokenresponse = response;
                ExpiryTime = DateTime.UtcNow.AddSeconds(_tokenresponse.ExpiresIn);
            }

            return _tokenresponse;
        }
    }
}
