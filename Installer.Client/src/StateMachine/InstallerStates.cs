/*
 * States of the installer state machine with fixed integer values; converters switch on them, for
 * example mapping Failing to the error icon and taskbar error state.
 */
namespace Installer.Client.StateMachine
{
    /// <summary>
    /// Contains the possible states of the installer statemachine.
    /// </summary>
    public enum InstallerStates : int
    {
        SelectingInstallDir = 0,

        Idling = 1,

        Installing = 2,

        Uninstalling = 3,

        /// <summary>
        /// Requesting removal is a separate state from Uninstalling.
        /// </summary>
        RequestingUninstallation = 4,

        Starting = 5,

        Canceling = 6,

        Succeeding = 7,

        Failing = 8,

        UpdatingApplication = 9,

        ForceClosing = 10,

        EditingPrivacy = 11,

        CreatingFeedback = 12,

        SelectingSubPackage = 13,

        LoggingIn = 14
    }
}
