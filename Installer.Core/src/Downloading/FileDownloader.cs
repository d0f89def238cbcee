/*
 * Appends bytes from a stream or an HTTP URL to a destination file, counting BytesWritten so a
 * download can resume where an earlier one stopped. Both public constructors chain to the private
 * one, which fixes the starting offset; StartAsync then runs the copy loop for whichever source
 * was given. After each chunk ThrottleAndReportProgress measures the rate over the current window
 * and sleeps if a limit is exceeded; ReportAndReset closes the window and invokes
 * ReportProcessAction at most once per report interval.
 */
using Installer.Core.ProgressReporting;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Core.Downloading
{
    public class FileDownloader
    {
        private readonly Stream _sourceStream;
        private readonly Uri _sourceUrl;
        private readonly HttpClient _client;
        private readonly string _destination;
        private readonly int _chunkSizeInBytes;
        private readonly bool _disposeOnCompletion;
        private readonly long _contentLength;
        private readonly long _maximumBytesPerSecond;
        private readonly long _reportInterval;
        private CancellationToken _cancellationToken;
        private double _bytesPerSecond;
        /// <summary>
        /// TickCount at the start of the current measurement window; reset together with
        /// _bytesCountBetweenThrottle when a report fires.
        /// </summary>
        private long _startMiliSeconds;

        /// <summary>
        /// HTTP source; with a null client StartAsync returns without copying anything.
        /// </summary>
        public FileDownloader(
            HttpClient client,
            Uri sourceUrl,
            string destination,
            long contentLength,
            long continueAtBytes = 0, long maximumBytesPerSecond = 0,
            bool disposeOnCompletion = true,
            int chunkSizeInBytes = 10000,
            long reportInterval = 1000)
            : this(destination, contentLength, continueAtBytes, disposeOnCompletion, maximumBytesPerSecond, chunkSizeInBytes, reportInterval)
        {
            _sourceUrl = sourceUrl;
            _client = client;
        }

        /// <summary>
        /// Stream source; StartAsync reads it from its current position and never skips
        /// continueAtBytes, so a resumed stream must already be past the bytes on disk.
        /// </summary>
        public FileDownloader(
            Stream sourceStream, string destination,
            int contentLength,
            long continueAtBytes = 0, long maximumBytesPerSecond = 0,
            bool disposeOnCompletion = true,
            int chunkSizeInBytes = 10000,
            long reportInterval = 1000)
            : this(destination, contentLength, continueAtBytes, disposeOnCompletion, maximumBytesPerSecond, chunkSizeInBytes, reportInterval)
        {
            _sourceStream = sourceStream ?? throw new ArgumentNullException(nameof(sourceStream));
        }

        /// <summary>
        /// Bytes written since the window began; the rate is this count over the window's elapsed
        /// milliseconds.
        /// </summary>
        long _bytesCountBetweenThrottle = 0L;

        private FileDownloader(
            string destination,
            long contentLength,
            long continueAtBytes,
            bool disposeOnCompletion,
            long maximumBytesPerSecond,
            int chunkSizeInBytes,
            long reportInterval)
        {
            _destination = destination ?? throw new ArgumentNullException(nameof(destination));
            _chunkSizeInBytes = chunkSizeInBytes;
            _contentLength = contentLength;
            _disposeOnCompletion = disposeOnCompletion;
            _maximumBytesPerSecond = maximumBytesPerSecond;
            _reportInterval = reportInterval;

            // An offset equal to the full length means the file is complete: it is deleted and the
            // copy restarts, e.g. contentLength 500 with continueAtBytes 500 gives BytesWritten 0,
            // while 200 keeps 200 and later writes append after it. When both are 0 nothing is
            // deleted.
            if (contentLength == continueAtBytes)
            {
                if (continueAtBytes > 0)
                {
                    File.Delete(destination);
                }
                continueAtBytes = 0;
            }
            BytesWritten = continueAtBytes;
        }

        public long BytesWritten { get; private set; }

        /// <summary>
        /// True only when the count matches contentLength exactly; StartAsync can return with it
        /// false, for example after 20 failed HTTP attempts.
        /// </summary>
        public bool Done { get { return _contentLength == BytesWritten; } }

        /// <summary>
        /// Called from ReportAndReset; because reads use ConfigureAwait(false), it may run off the
        /// caller's synchronization context.
        /// </summary>
        public Action<DownloadReport> ReportProcessAction { get; set; }
        public IInstallerLogger Logger { get; set; }

        public async Task StartAsync(
            CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _startMiliSeconds = Environment.TickCount;
            if (_sourceStream != null)
            {
                // FileMode.Append creates a missing file and writes after existing bytes, which is
                // how the resume offset lines up with the file.
                using (var fileStream = new FileStream(
                    _destination,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite))
                {
                    var buffer = new byte[_chunkSizeInBytes];

                    var bytesRead = await _sourceStream
                        .ReadAsync(buffer, _cancellationToken)
                        .ConfigureAwait(false);

                    while (bytesRead != 0)
                    {
                        await fileStream
                            .WriteAsync(buffer, 0, bytesRead, _cancellationToken);

                        BytesWritten += bytesRead;
                        _bytesCountBetweenThrottle += bytesRead;

                        await ThrottleAndReportProgress(_cancellationToken);

                        bytesRead = await _sourceStream
                            .ReadAsync(buffer, _cancellationToken)
                            .ConfigureAwait(false);
                    }

                    await fileStream
                        .FlushAsync(_cancellationToken);

                    // The source is disposed only when the full length arrived; a short stream
                    // stays open.
                    if (BytesWritten == _contentLength && _disposeOnCompletion)
                    {
                        _sourceStream?.Dispose();
                    }
                }
            }
            else if (_client != null)
            {
                var i = 0;
                // i counts only attempts that reach a catch block; a response that ends early
                // loops again without using one, and each pass asks for the rest from the current
                // BytesWritten.
                while (i < 20 && BytesWritten < _contentLength)
                {
                    // Set on DefaultRequestHeaders, so it applies to every request sent through
                    // this client. E.g. contentLength 1000 after 400 bytes gives bytes=400-1000.
                    _client.DefaultRequestHeaders.Range = new RangeHeaderValue(BytesWritten, _contentLength);
                    
                    // This request, the directory creation and the file open lie outside the try,
                    // so their failures propagate to the caller instead of using an attempt.
                    using (var responseStream = await _client
                        .GetStreamAsync(_sourceUrl, _cancellationToken))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_destination) ?? string.Empty);
                        using (var fs = new FileStream(
                            _destination,
                            FileMode.Append,
                            FileAccess.Write,
                            FileShare.ReadWrite))
                        {
                            try
                            {
                                var buffer = new byte[_chunkSizeInBytes];

                                var bytesRead = await responseStream
                                    .ReadAsync(buffer, _cancellationToken)
                                    .ConfigureAwait(false);

                                while (bytesRead != 0 && !_cancellationToken.IsCancellationRequested)
                                {
                                    // Each write and read gets its own 15-second timeout, not
                                    // linked to the caller's token; the caller's cancellation is
                                    // checked between chunks and in the throttle delay.
                                    using var writeTimeout = new CancellationTokenSource(15000);
                                    await fs
                                        .WriteAsync(buffer, 0, bytesRead, writeTimeout.Token)
                                        .ConfigureAwait(false);

                                    BytesWritten += bytesRead;
                                    _bytesCountBetweenThrottle += bytesRead;

                                    await ThrottleAndReportProgress(_cancellationToken);

                                    using var readTimeout = new CancellationTokenSource(15000);
                                    bytesRead = await responseStream
                                        .ReadAsync(buffer, readTimeout.Token)
                                        .ConfigureAwait(false);
                                }

                                //Flush
                                await fs
                                    .FlushAsync(_cancellationToken);
                            }
                            catch (TaskCanceledException)
                            {
                                // Treated as a timeout unless the caller's token is cancelled,
                                // which rethrows; otherwise it uses one attempt and the outer loop
                                // sends a fresh range request.
                                Logger?.Warn("Download was canceled automatically due to a conflict.");
                                if (_cancellationToken.IsCancellationRequested)
                                {
                                    Logger?.Warn("Download was canceled manually.");
                                    throw;
                                }
                                i++;
                            }
                            catch (Exception ex)
                            {
                                // Any other failure is logged and uses one attempt; after 20 the
                                // method returns without throwing.
                                Logger?.Warn(ex.ToString());
                                i++;
                            }
                        }
                    }
                }
            }
        }

        private async Task ThrottleAndReportProgress(CancellationToken cancellationToken)
        {
            // A zero or negative difference skips throttling and reporting for this chunk.
            var elapsedMilliseconds = Environment.TickCount - _startMiliSeconds;
            if (elapsedMilliseconds > 0)
            {
                // Integer division gives whole bytes per second over the window: 50,000 bytes in
                // 200 ms is 250,000.
                _bytesPerSecond = _bytesCountBetweenThrottle * 1000 / elapsedMilliseconds;
                if (_maximumBytesPerSecond > 0)
                {
                    if (_bytesPerSecond > _maximumBytesPerSecond)
                    {
                        // How long the window's bytes should take at the limit: with 100,000,
                        // 50,000*1000/100,000 = 500 ms, so the delay is 500-200 = 300 ms; delays
                        // of 1 ms or less are skipped.
                        var wakeElapsed = _bytesCountBetweenThrottle * 1000 / _maximumBytesPerSecond;
                        var delay = (int)(wakeElapsed - elapsedMilliseconds);
                        if (delay > 1)
                        {
                            await Task.Delay(delay, cancellationToken);
                            // Passes the elapsed time from before the sleep, so the window resets
                            // only once that earlier value exceeds the report interval.
                            ReportAndReset(elapsedMilliseconds);
                        }
                    }
                    else
                    {
                        ReportAndReset(elapsedMilliseconds);
                    }
                }
                else if (ReportProcessAction != null)
                {
                    ReportAndReset(elapsedMilliseconds);
                }
            }
        }

        private void ReportAndReset(long elapsedMilliseconds)
        {
            // Reporting and resetting happen together, at most once per _reportInterval (1000 ms
            // by default) and only after a chunk is written; shorter windows keep accumulating.
            if (elapsedMilliseconds > _reportInterval)
            {
                _startMiliSeconds = Environment.TickCount;
                _bytesCountBetweenThrottle = 0;
                ReportProcessAction?.Invoke(new DownloadReport(BytesWritten, _bytesPerSecond));
            }
        }
    }
}
