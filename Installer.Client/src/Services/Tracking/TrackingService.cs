/*
 * Forwards privacy data, the telemetry id and state tracking calls to the package tracker.
 * Installer states are passed on as their enum names.
 */
using Installer.Client.Core.ApplicationStorage.PersistentModels;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Core.Tracking;
using Installer.Client.StateMachine;

namespace Installer.Client.Services.Tracking
{
    public class TrackingService : ITrackingService
    {
        private readonly PackageTracker _packageTracker;

        public TrackingService(PackageTracker packageTracker)
        {
            _packageTracker = packageTracker;
        }

        public void SetPrivacyInformation(InstallerClientDataDto data)
        {
            _packageTracker.SetPrivacyInformation(data);
        }

        public void SetTelemetryId(string id)
        {
            // Always passes true as the tracker's second argument.
            _packageTracker.SetTelemetryId(id, true);
        }

        public async Task TrackAsync(InstallerStates state, PackageInfo package, InstallerStates? previousState = null)
        {
            // A missing previous state is sent as an empty string rather than null.
            await _packageTracker.TrackAsync(state.ToString(), package, previousState?.ToString() ?? string.Empty);
        }
    }
}
