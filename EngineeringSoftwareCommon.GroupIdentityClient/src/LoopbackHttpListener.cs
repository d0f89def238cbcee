/*
 * Hosts a minimal ASP.NET Core endpoint on a loopback URL to catch the identity provider's
 * redirect and pass its parameters to a waiting caller. The host is built in the constructor but
 * only listens after StartAsync; DisposeAsync stops and disposes it. GET and POST on the root path
 * feed the query string or form body into one TaskCompletionSource, which WaitForCallbackAsync
 * awaits against a timeout and the caller's cancellation token.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.GroupIdentityClient;

public class LoopbackHttpListener : IAsyncDisposable
{
    /// <summary>
    /// The value is in seconds and is multiplied by 1000 for Task.Delay, so the default wait is
    /// 300000 ms, or five minutes.
    /// </summary>
    private const int DefaultTimeout = 300;
    private readonly string _failureRedirectUri;
    private readonly IHost _host;
    private readonly string _successRedirectUri;
    /// <summary>
    /// Completed by the first callback; later callbacks still get a response, but TrySetResult
    /// keeps the first value.
    /// </summary>
    private readonly TaskCompletionSource<string> _source = new();

    public LoopbackHttpListener(string url, string successRedirectUri = default, string failureRedirectUri = default)
    {
        Url = url;
        _successRedirectUri = successRedirectUri;
        _failureRedirectUri = failureRedirectUri;

        _host = Host.CreateDefaultBuilder()
            .ConfigureWebHostDefaults(webBuilder => { _ = webBuilder.Configure(Configure).UseUrls(Url); }).Build();
    }

    public string Url { get; }

    public async ValueTask DisposeAsync()
    {
        try
        {
            await _host.StopAsync();
        }
        finally
        {
            _host.Dispose();
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await _host.StartAsync(cancellationToken);
    }

    public async Task<string> WaitForCallbackAsync(CancellationToken cancellationToken, int timeoutInSeconds = DefaultTimeout)
    {
        // Cancelling the token also cancels the completion source, so awaiting it throws instead
        // of waiting out the delay.
        using var registration = cancellationToken.Register(() => _source.TrySetCanceled());
        var task = await Task.WhenAny(Task.Delay(timeoutInSeconds * 1000, cancellationToken), _source.Task);
        if (task == _source.Task) return await _source.Task;
        // Reached when the delay task completed first: a cancelled token is rethrown as
        // OperationCanceledException, otherwise the wait timed out.
        cancellationToken.ThrowIfCancellationRequested();
        throw new TimeoutException();
    }

    private void Configure(IApplicationBuilder app)
    {
        _ = app.UseRouting();

        _ = app.UseEndpoints(builder =>
        {
            _ = builder.MapGet("/", OnGetAsync);
            _ = builder.MapPost("/", OnPostAsync);
        });
    }

    private async Task OnPostAsync(HttpContext context)
    {
        // Only form-encoded posts are accepted; any other content type gets 415 and does not
        // complete the wait.
        if (!context.Request.ContentType.Equals("application/x-www-form-urlencoded",
                StringComparison.OrdinalIgnoreCase))
        {
            context.Response.StatusCode = 415;
        }
        else
        {
            using var sr = new StreamReader(context.Request.Body, Encoding.UTF8);
            var body = await sr.ReadToEndAsync();
            await SetResultAsync(body, context);
        }
    }

    private async Task OnGetAsync(HttpContext context)
    {
        await SetResultAsync(context.Request.QueryString.Value, context);
    }

    private async Task SetResultAsync(string value, HttpContext ctx)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_successRedirectUri))
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync("<h1>You can now return to the application.</h1>");
                await ctx.Response.Body.FlushAsync();
            }
            else
            {
                ctx.Response.Redirect(_successRedirectUri);
            }

            // The result is set only after the response is prepared, so if writing fails, the
            // catch sends the failure response and the wait continues.
            _ = _source.TrySetResult(value);
        }
        catch
        {
            if (string.IsNullOrWhiteSpace(_failureRedirectUri))
            {
                ctx.Response.StatusCode = 400;
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync("<h1>Invalid request.</h1>");
                await ctx.Response.Body.FlushAsync();
            }
            else
            {
                ctx.Response.Redirect(_failureRedirectUri);
            }
        }
    }
}
