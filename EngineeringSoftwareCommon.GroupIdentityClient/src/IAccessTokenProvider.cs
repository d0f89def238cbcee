/*
 * Common contract for token sources, so callers can request an access token whatever sign-in flow
 * lies behind it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.GroupIdentityClient
{
    public interface IAccessTokenProvider
    {
        BrowserLoginProvider BrowserLoginProvider { get; set; }

        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken);
    }
}
