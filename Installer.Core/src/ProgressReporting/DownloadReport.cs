/*
 * Progress snapshot for a download callback: bytes received and bytes per second; the rate-only
 * constructor leaves ReceivedBytes at 0.
 */
namespace Installer.Core.ProgressReporting
{
    public class DownloadReport
    {
        public DownloadReport(double receivedBytes, double speed)
        {
            ReceivedBytes = receivedBytes;
            BytesPerSecond = speed;
        }

        public DownloadReport(double bytesPerSecond)
        {
            BytesPerSecond = bytesPerSecond;
        }

        public double ReceivedBytes { get; set; }
        public double BytesPerSecond { get; set; }
    }
}
