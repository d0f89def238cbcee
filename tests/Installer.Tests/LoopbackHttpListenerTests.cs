/*
 * Checks that a loopback listener, started on a free local port, hands the query string of an
 * incoming redirect request to the caller already waiting for it, and still answers that request
 * with a success status.
 */
using System.Net.Http;
using System.Net;
using System.Net.Sockets;
using EngineeringSoftwareCommon.GroupIdentityClient;
using Xunit;

namespace Installer.Tests;

public class LoopbackHttpListenerTests
{
    [Fact]
    public async Task RedirectQueryReachesTheWaitingCaller()
    {
        // Port 0 lets the system pick a free port; the socket is stopped again so the listener can
        // bind that same port.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        await using var listener = new LoopbackHttpListener($"http://localhost:{port}");
        await listener.StartAsync(CancellationToken.None);

        var callback = listener.WaitForCallbackAsync(CancellationToken.None, 30);
        using var http = new HttpClient();
        var response = await http.GetAsync($"http://localhost:{port}/?code=c1&state=s1");

        Assert.Equal("?code=c1&state=s1", await callback);
        Assert.True(response.IsSuccessStatusCode);
    }
}
