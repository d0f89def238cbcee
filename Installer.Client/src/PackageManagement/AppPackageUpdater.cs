/*
 * Checks for updates to the running app and installs them, but only when the process runs as a
 * packaged app. CheckForUpdatesAsync first tests for package identity through a Windows call. It
 * then finds this app's own package and maps the availability result into an AppUpdateResult. The
 * package and package manager it finds are kept in fields, so UpdatePackageAsync does nothing
 * unless a check in a packaged process has run first. The update registers a restart and then asks
 * Windows to reinstall from the package's App Installer file, forcing the app to shut down.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Ninject.Extensions.Logging;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace Installer.Client.PackageManagement
{
    public class AppPackageUpdater
    {
        /// <summary>
        /// The error GetCurrentPackageFullName returns when the calling process has no package
        /// identity.
        /// </summary>
        private const int AppModelErrorNoPackage = 15700;

        private readonly ILogger _logger;
        private Package _package;


        private PackageManager _packageManager;

        public AppPackageUpdater(ILogger logger)
        {
            _logger = logger;
        }

        public async Task<AppUpdateResult> CheckForUpdatesAsync()
        {
            var updateResult = new AppUpdateResult();

            // Created again on every check and kept for a later UpdatePackageAsync.
            _packageManager = new PackageManager();

            // Package.Current works only in a packaged process, so this check must come before it.
            if (IsUwpApp())
            {
                _logger.Info("Check for app updates");

                // An empty user security id means the current user.
                _package = _packageManager.FindPackageForUser(string.Empty,
                    Package.Current.Id.FullName);
                var result = await _package.CheckUpdateAvailabilityAsync();
                _logger.Info($"{_package.Id.Name} - {_package.Id.Version.Build}");

                // Any other result, such as no update, leaves UpdateAvailable false and Error
                // null.
                switch (result.Availability)
                {
                    case PackageUpdateAvailability.Available:
                        updateResult.UpdateAvailable = true;
                        _logger.Info("update available");
                        break;
                    case PackageUpdateAvailability.Required:
                        updateResult.UpdateAvailable = true;
                        _logger.Info("update required");
                        break;
                    case PackageUpdateAvailability.Error:
                        updateResult.Error = result.ExtendedError;
                        _logger.Info($"could not update app: {result.ExtendedError}");
                        _logger.ErrorException(result.ExtendedError.ToString(), result.ExtendedError);
                        break;
                }
            }

            return updateResult;
        }

        public async Task UpdatePackageAsync()
        {
            // Null when no check ran or the process is not packaged, and then nothing is done.
            if (_package != null)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Registered before the request, because forcing the app to shut down can end this
                // process before the await returns.
                RelaunchHelper.RegisterApplicationRestart("show", RelaunchHelper.RestartFlags.NONE);
                try
                {
                    await _packageManager
                        .RequestAddPackageByAppInstallerFileAsync(_package.GetAppInstallerInfo().Uri,
                            AddPackageByAppInstallerOptions.ForceTargetAppShutdown,
                            _packageManager.GetDefaultPackageVolume());
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }

        private static bool IsUwpApp()
        {
            var packageFullNameLength = 0;

            // A zero-length buffer is passed on purpose; a packaged process gets a buffer-size
            // error rather than the no-package code, so any result except 15700 counts as
            // packaged.
            var result =
                NativeMethods.GetCurrentPackageFullName(ref packageFullNameLength, new StringBuilder(packageFullNameLength));

            return result != AppModelErrorNoPackage;
        }
    }

    public class AppUpdateResult
    {
        public bool UpdateAvailable { get; set; }

        public Exception Error { get; set; }
    }

    public class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        internal static extern int GetCurrentPackageFullName(ref int packageFullNameLength, System.Text.StringBuilder packageFullName);
    }
}
