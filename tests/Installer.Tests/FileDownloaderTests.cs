/*
 * Drives FileDownloader against a local HttpListener that serves a fixed 50,000-byte array by
 * range. The tests cover resuming from a partial file, starting over when the file already has
 * full length, and going on after a connection breaks mid-response. Serve answers requests on a
 * background loop and records each requested start offset, which the tests compare with what the
 * downloader asked for.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Installer.Core.Downloading;
using Installer.Core.ProgressReporting;
using Xunit;

namespace Installer.Tests;

public class FileDownloaderTests
{
    private static readonly byte[] Source = Enumerable.Range(0, 50_000).Select(i => (byte)(i * 7)).ToArray();

    // Serves Source from 127.0.0.1 honouring "Range: bytes=from-[to]"; records each range start.
    // broken: the first response sends half of its range and then breaks the connection.
    private static (HttpListener, Uri, List<long>) Serve(bool broken = false)
    {
        // Binding to port 0 lets the system pick a free port, which is released again and handed
        // to HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var starts = new List<long>();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var ctx = await listener.GetContextAsync();
                // For example "bytes=12345-" splits into "12345" and "", and an empty end means up
                // to the last byte, 49,999.
                var range = ctx.Request.Headers["Range"]!.Replace("bytes=", "").Split('-');
                long from = long.Parse(range[0]);
                long to = range[1] == "" ? Source.Length - 1 : Math.Min(long.Parse(range[1]), Source.Length - 1);
                starts.Add(from);
                ctx.Response.StatusCode = 206;
                ctx.Response.ContentLength64 = to - from + 1;
                ctx.Response.Headers["Content-Range"] = $"bytes {from}-{to}/{Source.Length}";
                // Each response sends half its range, flushes and pauses 30 ms, so the client has
                // data before any abort; for 0-49999 that is 25,000 bytes.
                var half = (int)(to - from + 1) / 2;
                await ctx.Response.OutputStream.WriteAsync(Source.AsMemory((int)from, half));
                await ctx.Response.OutputStream.FlushAsync();
                await Task.Delay(30);
                // Only the first response aborts, so the retry gets the rest of its range in full.
                if (broken && starts.Count == 1) { ctx.Response.Abort(); continue; }
                await ctx.Response.OutputStream.WriteAsync(Source.AsMemory((int)from + half, (int)(to - from + 1) - half));
                ctx.Response.Close();
            }
        });
        return (listener, new Uri($"http://127.0.0.1:{port}/file.zip"), starts);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1_000_000_000)] // a rate limit that is not reached
    public async Task ResumesFromOffsetAndReportsBytesWritten(long maximumBytesPerSecond)
    {
        var (listener, uri, starts) = Serve();
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        // The file already holds the first 12,345 bytes and the downloader is told that offset, so
        // a single request starting there must complete it.
        File.WriteAllBytes(path, Source[..12_345]);
        var reports = new List<DownloadReport>();
        var downloader = new FileDownloader(new HttpClient(), uri, path, Source.Length, 12_345, maximumBytesPerSecond, reportInterval: 0)
        {
            ReportProcessAction = reports.Add
        };

        await downloader.StartAsync(CancellationToken.None);
        listener.Stop();

        Assert.Equal(new long[] { 12_345 }, starts);
        Assert.Equal(Source, File.ReadAllBytes(path));
        Assert.Equal(Source.Length, downloader.BytesWritten);
        Assert.True(downloader.Done);
        Assert.NotEmpty(reports);
        // Reports count the bytes already on disk, so even the first one is above the 12,345
        // offset.
        Assert.All(reports, r => Assert.InRange(r.ReceivedBytes, 12_345 + 1, Source.Length));
        File.Delete(path);
    }

    [Fact]
    public async Task FileOfFullLengthIsDownloadedAnewNotAppendedTo()
    {
        var (listener, uri, starts) = Serve();
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        // A zero-filled file as long as the source, given as the offset; the bytes must still end
        // up equal to Source, so the downloader has to fetch the file anew.
        File.WriteAllBytes(path, new byte[Source.Length]);
        var downloader = new FileDownloader(new HttpClient(), uri, path, Source.Length, Source.Length);

        await downloader.StartAsync(CancellationToken.None);
        listener.Stop();

        Assert.Equal(Source, File.ReadAllBytes(path));
        File.Delete(path);
    }

    [Fact]
    public async Task BrokenTransferIsResumedWhereItStopped()
    {
        var (listener, uri, starts) = Serve(broken: true);
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        // The first response breaks after 25,000 bytes; with 1000-byte chunks the second request
        // must start somewhere from 1 up to that point, depending on what was written before the
        // break.
        var downloader = new FileDownloader(new HttpClient(), uri, path, Source.Length, chunkSizeInBytes: 1000);

        await downloader.StartAsync(CancellationToken.None);
        listener.Stop();

        Assert.Equal(2, starts.Count);
        Assert.InRange(starts[1], 1, Source.Length / 2);
        Assert.Equal(Source, File.ReadAllBytes(path));
        Assert.True(downloader.Done);
        File.Delete(path);
    }
}
