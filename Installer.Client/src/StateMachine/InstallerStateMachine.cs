/*
 * Defines the installer's Stateless state machine over installer states and triggers. The
 * constructor only attaches typed parameters to six triggers and sets no transitions. Install,
 * uninstall request, start and sub-package selection carry a package view model. Success carries a
 * string and an installer state, and error carries an installation result and an optional trigger.
 * Callers fire these typed trigger objects so the arguments reach the configured handlers.
 */
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.ViewModel.Installation;
using Stateless;

namespace Installer.Client.StateMachine
{
    public class InstallerStateMachine : StateMachine<InstallerStates, InstallerTriggers>
    {
        public InstallerStateMachine(InstallerStates initialState)
            : base(initialState)
        {
            // Stateless allows parameters to be set only once per trigger, so each trigger is
            // bound once, here, and firing it later needs arguments of exactly these types.
            InstallPackageTrigger = SetTriggerParameters<InstallableVersionPackageViewModel>(InstallerTriggers.Install);
            RequestUninstallationPackageTrigger =
                SetTriggerParameters<InstallableVersionPackageViewModel>(InstallerTriggers.RequestUninstallation);
            StartApplicationPackageTrigger =
                SetTriggerParameters<InstallableVersionPackageViewModel>(InstallerTriggers.Start);
            SuccessTrigger =
                SetTriggerParameters<string, InstallerStates>(InstallerTriggers.Success);
            ErrorTrigger = SetTriggerParameters<InstallationResult, InstallerTriggers?>(InstallerTriggers.Error);
            SelectSubPackageTrigger =
                SetTriggerParameters<InstallableVersionPackageViewModel>(InstallerTriggers.SelectSubPackage);
        }

        public TriggerWithParameters<InstallableVersionPackageViewModel> InstallPackageTrigger { get; }

        public TriggerWithParameters<InstallableVersionPackageViewModel> SelectSubPackageTrigger { get; }

        public TriggerWithParameters<InstallableVersionPackageViewModel> RequestUninstallationPackageTrigger
        {
            get;
        }

        public TriggerWithParameters<InstallableVersionPackageViewModel> StartApplicationPackageTrigger { get; }

        public TriggerWithParameters<string, InstallerStates> SuccessTrigger { get; }

        public TriggerWithParameters<InstallationResult, InstallerTriggers?> ErrorTrigger { get; }
    }
}
