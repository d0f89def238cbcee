/*
 * Exposes the interactive identity provider to the UI layer, turning its claim lists into
 * UserInformation objects through AutoMapper. Token, identity, login and logout calls are
 * forwarded unchanged. The service owns the provider, so disposing the service disposes the
 * provider.
 */
using AutoMapper;
using EngineeringSoftwareCommon.Wpf.Identity;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.GroupIdentityClient.Service.User;

/// <summary>
/// Provides the methods for retrieving the current user and login and logout
/// </summary>
public class UserService
{
    private readonly GroupIdentityProvider _identity;
    private readonly IMapper _mapper;
    private bool _disposedValue;

    /// <summary>
    /// .ctor
    /// </summary>
    public UserService(GroupIdentityProvider identity, IMapper mapper)
    {
        _identity = identity ?? throw new ArgumentNullException(nameof(identity));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    /// <summary>
    /// Forwarded to the provider, which reads it only when its client is first built, so it should
    /// be set before the first login or token request.
    /// </summary>
    public BrowserLoginProvider BrowserLoginProvider { 
        set => _identity.BrowserLoginProvider = value;
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method            
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {        
        return await _identity.GetAccessTokenAsync(cancellationToken);
    }

    public async Task<UserInformation> GetIdentityAsync(CancellationToken cancellationToken)
    {
        var claim = await _identity.GetIdentityAsync(cancellationToken);
        // When the provider returns null because no token was obtained, the mapper receives null.
        return _mapper.Map<UserInformation>(claim);
    }

    /// <summary>
    /// Performs the login as an async function
    /// </summary>
    public async Task<UserInformation> LoginAsync(CancellationToken cancellationToken)
    {
        // An empty hint opens the sign-in page without a pre-filled account, and the provider
        // remembers it for later fallback logins.
        var claim = await _identity.LoginAsync("", cancellationToken);
        return _mapper.Map<UserInformation>(claim);
    }

    public async Task<bool> LogoutAsync()
    {
        // Uses the default cancellation token, so the logout cannot be cancelled from here.
        return await _identity.LogoutAsync();
    }
    
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _identity.Dispose();
            }
            _disposedValue = true;
        }
    }
}
