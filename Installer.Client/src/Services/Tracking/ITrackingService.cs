using System.Threading.Tasks;
using Installer.Client.Core.ApplicationStorage.PersistentModels;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.StateMachine;

namespace Installer.Client.Services.Tracking
{
    /// <summary>
    /// Service for tracking events.
    /// </summary>
    public interface ITrackingService
    {
        /// <summary>
        /// Tracks the state asynchronous.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="package">The package.</param>
        /// <param name="previousState">The previous state.</param>
        /// <returns>The awaitable task.</returns>
        Task TrackAsync(InstallerStates state, PackageInfo package, InstallerStates? previousState = null);

        /// <summary>
        /// Sets the privacy information. Also initializes. If the privacy does not accept any information will be send.
        /// </summary>
        /// <param name="data">The client data holding the privacy information.</param>
        void SetPrivacyInformation(InstallerClientDataDto data);

        /// <summary>
        /// Sets the identifier for telemetry purposes.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void SetTelemetryId(string id);
    }
}
