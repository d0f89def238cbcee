/*
 * Triggers that move the state machine between InstallerStates; their numbers need not match the
 * states, for example Start is 4 while Starting is 5.
 */
namespace Installer.Client.StateMachine
{
    /// <summary>
    /// Contains installer triggers.
    /// </summary>
    public enum InstallerTriggers : int
    {
        SelectInstallDir = 0,

        Idle = 1,

        Install = 2,

        Uninstall = 3,

        Start = 4,

        Cancel = 5,

        Success = 6,

        Error = 7,

        UpdatingApp = 8,

        ForceClose = 9,

        EditPrivacy = 10,

        CreateFeedback = 11,

        SelectSubPackage = 12,

        RequestUninstallation = 13,

        Login = 14
    }
}
