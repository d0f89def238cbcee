/*
 * Acts as the OIDC client's browser. For each sign-in or sign-out it starts a loopback HTTP
 * listener, opens the authority's URL, and hands back whatever the redirect delivers to that
 * listener. The port is fixed at construction, so RedirectUri matches what the client was
 * configured with on every call. Opening and closing the browser can be delegated to a
 * BrowserLoginProvider; without one, the URL goes to the operating system's default handler.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using UAG.Extensions.GroupIdentity.Client;

namespace EngineeringSoftwareCommon.GroupIdentityClient;

internal class LoginBrowser : IBrowser
{
    private readonly int _port;
    private readonly SystemBrowserOptions _options;
    private readonly BrowserLoginProvider _browserLoginProvider;

    public LoginBrowser(SystemBrowserOptions options = null)
    {
        _options = options ?? new SystemBrowserOptions();
        // Port is nullable, and only a missing value triggers picking a random free port.
        _port = _options.Port ?? GetRandomUnusedPort();
    }

    public LoginBrowser(BrowserLoginProvider browserLoginProvider, SystemBrowserOptions options = null)
    {
            _browserLoginProvider = browserLoginProvider;
            _options = options ?? new SystemBrowserOptions();
            _port = _options.Port ?? GetRandomUnusedPort();
        }

    public string RedirectUri => $"http://localhost:{_port}";

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options,
        CancellationToken cancellationToken)
    {
        // Each invocation gets a fresh listener host, which the finally block disposes to free the
        // port.
        var listener = new LoopbackHttpListener(RedirectUri, _options.SuccessRedirectUri,_options.FailureRedirectUri);
        try
        {
            // The listener is started before the browser opens so that the redirect cannot arrive
            // before anything is listening. Failures here or in OpenBrowser propagate to the
            // caller after the listener is disposed.
            await listener.StartAsync(cancellationToken);

            OpenBrowser(options.StartUrl);

            try
            {
                // Waits up to the listener's default of 300 seconds; the close callback runs only
                // after a callback has been received.
                var result = await listener.WaitForCallbackAsync(cancellationToken);
                    
                //close browser
                if (this._browserLoginProvider?.CloseBrowserFunction != null)
                {
                    this._browserLoginProvider.CloseBrowserFunction();
                }
                return new BrowserResult { Response = result, ResultType = BrowserResultType.Success };
            }
            catch (TimeoutException ex)
            {
                // Failures become result types rather than exceptions, and the OIDC client reports
                // them as login errors.
                return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = ex.Message };
            }
            catch (TaskCanceledException ex)
            {
                return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = ex.Message };
            }
            catch (Exception ex)
            {
                return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = ex.Message };
            }
        }
        finally
        {
            if (listener is not null) await listener.DisposeAsync();
        }
    }

    private static int GetRandomUnusedPort()
    {
        // Binding port 0 lets the operating system choose a free loopback port, which is read back
        // and released at once.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void OpenBrowser(string url)
    {
        try
        {
            // Exceptions from the custom open callback also land in the catch below and trigger
            // the platform fallback; the callback's boolean result is ignored.
            if (this._browserLoginProvider?.OpenBrowserFunction != null)
            {
                this._browserLoginProvider.OpenBrowserFunction(url);
            }
            else
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };

                Process.Start(psi);
            }
            
        }

        catch
        {
            // hack because of this: https://github.com/dotnet/corefx/issues/10361
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // cmd treats these characters as operators, so each one is prefixed with a caret.
                // For example, "a?x=1&y=2" becomes "a?x=1^&y=2", which keeps the whole query in
                // one argument to start.
                url = url.Replace("^", "^^", StringComparison.OrdinalIgnoreCase)
                    .Replace("&", "^&", StringComparison.OrdinalIgnoreCase)
                    .Replace("|", "^|", StringComparison.OrdinalIgnoreCase)
                    .Replace("<", "^<", StringComparison.OrdinalIgnoreCase)
                    .Replace(">", "^>", StringComparison.OrdinalIgnoreCase);
                var psi = new ProcessStartInfo("cmd", $"/c start {url}")
                {
                    CreateNoWindow = true
                };
                Process.Start(psi);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
            else
                throw;
        }
    }
}
