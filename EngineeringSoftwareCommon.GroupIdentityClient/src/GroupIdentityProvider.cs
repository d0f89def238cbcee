/*
 * Signs a user in interactively through OpenID Connect and keeps the tokens: the access and ID
 * tokens in fields, and the refresh token and email in a credential store entry whose target is
 * the authority. GetAccessTokenAsync and GetIdentityAsync share one path when the cached access
 * token is missing or expired: load the stored entry, redeem its refresh token, and fall back to
 * an interactive browser login. Successful logins and refreshes go through SaveToken, while failed
 * ones and logouts go through DeleteToken. The OIDC client is built lazily on first use, so
 * BrowserLoginProvider has to be set before then to take effect.
 */
using CredentialManagement;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using UAG.Extensions.GroupIdentity.Client;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace EngineeringSoftwareCommon.GroupIdentityClient;

public class GroupIdentityProvider : IDisposable, IAccessTokenProvider
{
    private readonly ILogger _logger;

    private readonly string _authority;
    private readonly string _clientId;
    private readonly string _redirectPage;
    private readonly string _clientScopes;
    private readonly IEnumerable<int> _ports;
    /// <summary>
    /// Hint from the latest LoginAsync call, kept even if that login fails, so the fallback login
    /// in GetIdentityAsync retries with it.
    /// </summary>
    private string _previousEmail;

    private string _accessToken;
    private string _idToken;
    private DateTime _expiryTime;

    private OidcClient _client;

    private bool _disposedValue;

    private BrowserLoginProvider _browserLoginProvider;

    public GroupIdentityProvider(ILogger logger, string authority, string clientId,
        string clientScopes, IEnumerable<int> ports, string redirectPage)
    {
        _logger = logger;
        _authority = authority;
        _clientId = clientId;
        _redirectPage = redirectPage;
        _clientScopes = clientScopes;
        _ports = ports.ToList();
    }

    public BrowserLoginProvider BrowserLoginProvider
    {
        get => _browserLoginProvider;
        set => _browserLoginProvider = value;
    }

    private OidcClient Client => _client ?? (_client = GetClient());

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method            
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public IEnumerable<Claim> GetIdentity()
    {
        // Blocks the caller until the async path finishes and cancels it after 15 minutes;
        // exceptions surface through Result wrapped in an AggregateException.
        using var cts = new CancellationTokenSource(new TimeSpan(0, 15, 0));
        var task = GetIdentityAsync(cts.Token);
        return task.Result;
    }

    public async Task<IEnumerable<Claim>> GetIdentityAsync(CancellationToken cancellationToken)
    {
        // With no usable cached token, try the stored refresh token; if there is no entry or the
        // refresh (including its own login fallback) fails, log in interactively with the last
        // hint.
        if (_accessToken == null || _expiryTime <= DateTime.Now)
            if (!TryLoadCredential(out var credential) || !await RefreshTokenAsync(credential, cancellationToken))
            {
                _logger.Warn("Unable to read token from Credential manager.");
                _ = await LoginAsync(_previousEmail, cancellationToken);
            }

        if (_accessToken != null)
        {
            // Claims come from the user-info endpoint for the current access token, not from the
            // ID token.
            var user = await Client.GetUserInfoAsync(_accessToken, cancellationToken);
            return user.Claims;
        }

        return null;
    }

    public async Task<bool> LogoutAsync(CancellationToken cancellationToken = default)
    {
        _logger.Info("User Logout out manually.");
        var logoutRequest = new LogoutRequest
        {
            IdTokenHint = _idToken,
            BrowserDisplayMode = DisplayMode.Hidden
        };
        var result = await Client.LogoutAsync(logoutRequest, cancellationToken);
        // Local tokens and the stored entry are removed whether or not logout reported an error,
        // so the next token request has to sign in again.
        _ = DeleteToken();

        if (result.IsError)
        {
            _logger.Error($"Could not Logout: {result.Error} {result.ErrorDescription}.");
            return false;
        }

        return true;
    }

    public async Task<IEnumerable<Claim>> LoginAsync(string email = "", CancellationToken cancellationToken = default)
    {
        LoginRequest loginRequest = new()
        {
            FrontChannelExtraParameters = new Parameters(new Dictionary<string, string>
            {
                { "login_hint", email ?? string.Empty }
            })
        };

        _previousEmail = email;

        loginRequest.BackChannelExtraParameters = new Parameters(new Dictionary<string, string>
        {
            { "post_signup_redirect_uri", Client.Options.RedirectUri },
        });

        loginRequest.BrowserDisplayMode = DisplayMode.Hidden;

        // Browser timeouts and cancellations reported by LoginBrowser come back here as an error
        // result rather than as exceptions.
        var result = await Client.LoginAsync(loginRequest, cancellationToken);
        if (result.TokenResponse != null && !result.IsError)
        {
            // The email claim becomes the stored entry's user name, which RefreshTokenAsync later
            // reuses as a login hint.
            SaveToken(result.TokenResponse.AccessToken, result.TokenResponse.IdentityToken,
                result.TokenResponse.RefreshToken,
                result.User.Claims.FirstOrDefault(x => x.Type == "email")?.Value,
                result.AccessTokenExpiration);
            return result.User.Claims;
        }

        _logger.Error($"Invalid token at LoginAsync {result.Error} {result.ErrorDescription}.");
        _ = DeleteToken();
        return null;
    }

    public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        if (_accessToken == null || _expiryTime <= DateTime.Now)
            try
            {
                // Called only to refresh or log in. Any exception on that path, including from the
                // user-info call, is logged and yields a null token.
                _ = await GetIdentityAsync(cancellationToken);
            }
            catch (Exception e)
            {
                _logger.Error($"Exception at GetAccessTokenAsync: {e.Message} {e.InnerException}.");
                return null;
            }

        return _accessToken;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            _client = null;
            _disposedValue = true;
        }
    }

    /// <summary>
    /// Deletes the token of the current user by the authority if found in the credential manager.
    /// </summary>
    /// <returns>True if the token was deleted. Otherwise false.</returns>
    private bool DeleteToken()
    {
        _accessToken = null;
        _idToken = null;
        var credential = new Credential
        {
            Target = _authority
        };

        return credential.Delete();
    }

    private bool TryLoadCredential(out Credential credential)
    {
        credential = new Credential
        {
            Target = _authority
        };

        return credential.Load();
    }

    private async Task<bool> RefreshTokenAsync(Credential credential, CancellationToken cancellationToken)
    {
        // Password holds the refresh token written by SaveToken; an empty one counts as failure.
        if (!string.IsNullOrEmpty(credential.Password))
        {
            var result = await UpdateAccessTokenWithRefreshTokenAsync(credential, cancellationToken);
            // When the refresh is rejected and the stored user name contains '@', an interactive
            // login is tried with that name as hint, and the result becomes whether that login
            // produced claims. A null user name makes the method return false instead.
            if (!result && credential.Username?.Contains('@') == true)
                if (!string.IsNullOrEmpty(credential.Username))
                {
                    return await LoginAsync(credential.Username, cancellationToken) != null;
                }

            return result;
        }

        return false;
    }

    private async Task<bool> UpdateAccessTokenWithRefreshTokenAsync(Credential credential,
        CancellationToken cancellationToken)
    {
        var refreshResult = await Client.RefreshTokenAsync(credential.Password, cancellationToken: cancellationToken);
        if (!refreshResult.IsError)
        {
            var user = await Client.GetUserInfoAsync(refreshResult.AccessToken, cancellationToken);
            var email = user.Claims.FirstOrDefault(x => x.Type == "email")?.Value;

            // A refresh token returned in the response replaces the stored one through SaveToken.
            SaveToken(refreshResult.AccessToken, refreshResult.IdentityToken, refreshResult.RefreshToken, email,
                refreshResult.AccessTokenExpiration);
            return true;
        }

        _logger.Error(
            $"Invalid token at RefreshTokenAsync {refreshResult.Error} {refreshResult?.ErrorDescription ?? string.Empty}. Refresh token might be invalid.");
        // Deleting the entry stops later calls from retrying the same refresh token, so they go
        // straight to interactive login.
        _ = DeleteToken();
        return false;
    }

    /// <summary>
    /// Keeps the tokens of the current user and stores the refresh token in the credential manager.
    /// </summary>
    private void SaveToken(string accessToken, string idToken, string refreshToken, string email,
        DateTimeOffset expiresIn)
    {
        _accessToken = accessToken;
        _idToken = idToken;
        // DateTimeOffset.DateTime keeps the clock time and drops the offset; the getters compare
        // the result with DateTime.Now.
        _expiryTime = expiresIn.DateTime;

        // A refresh token is persisted with the email under the authority. With neither a refresh
        // nor an access token, everything is deleted. With only an access token, it stays in
        // memory and the stored entry is left unchanged.
        if (!string.IsNullOrEmpty(refreshToken))
        {
            var credential = new Credential
            {
                PersistanceType = PersistanceType.LocalComputer,
                Username = email,
                Password = refreshToken,
                Target = _authority,
                Type = CredentialType.Generic
            };

            _ = credential.Save();
        }
        else if (_accessToken == null)
        {
            _ = DeleteToken();
        }
        else
        {
            _logger.Error("Invalid token at SaveToken: refreshToken is empty.");
        }
    }

    /// <summary>
    /// gets an OIDC Client with options for the given authority.
    /// </summary>
    /// <returns>an OIDC Client with options.</returns>
    private OidcClient GetClient()
    {
        // Ports that have an active TCP or UDP listener are excluded, so the redirect listener
        // avoids ports that are already taken.
        var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
        var usedPorts = new List<int>();
        usedPorts.AddRange(ipGlobalProperties.GetActiveTcpListeners().Select(c => c.Port));
        usedPorts.AddRange(ipGlobalProperties.GetActiveUdpListeners().Select(c => c.Port));

        // Takes the first free port in configured order. For example, with ports 5000, 5001 and
        // 5002 and 5000 in use, 5001 is chosen; if none is free, FirstOrDefault yields 0.
        var port = _ports.Except(usedPorts).FirstOrDefault();
        SystemBrowserOptions browserOptions = new()
        {
            Port = port,
            SuccessRedirectUri = _redirectPage,
        };

        // Browser callbacks are captured only here, because the client built by this method is
        // cached.
        LoginBrowser browser = this.BrowserLoginProvider != null ? new LoginBrowser(this.BrowserLoginProvider, browserOptions) : new LoginBrowser(browserOptions);

        // Both the redirect and the post-logout redirect use the loopback listener URL.
        // FilterClaims = false keeps every claim, and LoadProfile = true adds user-info claims at
        // login.
        OidcClientOptions options = new()
        {
            ClientId = _clientId,
            Authority = _authority,
            Browser = browser,
            Scope = _clientScopes,
            RedirectUri = browser.RedirectUri,
            PostLogoutRedirectUri = browser.RedirectUri,
            RefreshDiscoveryOnSignatureFailure = true,
            RefreshDiscoveryDocumentForLogin = true,
            FilterClaims = false,
            LoadProfile = true
        };

        return new OidcClient(options);
    }
}
