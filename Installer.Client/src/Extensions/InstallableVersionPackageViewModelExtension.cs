/*
 * Extension methods that drive the package view model from the installer state machine.
 * SetCommands binds the model's commands to machine triggers. The Display methods each write one
 * group of UI properties for a situation such as installing, alert, update available or not
 * installed. Each Display method writes only some properties, and every other property keeps its
 * last value, so the order of calls decides the final look. CreateMenutItems builds start menu
 * entries from the model's children, using each child's StartApplicationCommand as it is at that
 * moment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Installer.Client.Core.ViewModel.Installation;
using Installer.Client.StateMachine;
using Installer.i18n;
using Stateless;
using EngineeringSoftwareCommon.WpfStyles;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Installer.Client.Core.Installing.Data;

namespace Installer.Client.Extensions
{
    /// <summary>
    /// Extends the installer controller view model.
    /// </summary>
    public static class InstallableVersionPackageViewModelExtension
    {
        /// <summary>
        /// Sets the commands.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="machine">The state machine.</param>
        public static void SetCommands(this InstallableVersionPackageViewModel model, InstallerStateMachine machine)
        {
            // Each command is built from the same machine and model but fires a different trigger:
            // install, sub-package selection, uninstall request or application start.
            model.InstallUpdateCommand = CommandExtension.CreateAsyncCommand(machine, machine.InstallPackageTrigger, model);
            model.SelectSubPackageCommand = CommandExtension.CreateAsyncCommand(machine, machine.SelectSubPackageTrigger, model);
            model.UninstallCommand = CommandExtension.CreateAsyncCommand(machine, machine.RequestUninstallationPackageTrigger, model);
            model.StartApplicationCommand = CommandExtension.CreateAsyncCommand(machine, machine.StartApplicationPackageTrigger, model);
        }

        /// <summary>
        /// Displays a uninstalling message.
        /// </summary>
        /// <param name="model">The model.</param>
        public static void DisplayUninstalling(this InstallableVersionPackageViewModel model)
        {
            model.ShowPackageDescription = false;
            model.ShowProgress = true;
            // The status icon is cleared while progress is shown; DisplayAlert,
            // DisplayUpdateAvailable and DisplaySetupInterrupted set it again from StaticImages.
            model.StatusImageSource = null;
            model.InstallInfoFontWeight = "Normal";
            model.InstallInfo = Resources.info_uninstalling;
            // The status stays Installed during removal, and CreateMenutItems filters children by
            // this value.
            model.InstallationStatus = InstallationStatus.Installed;
        }

        /// <summary>
        /// Shows the installing ui state.
        /// </summary>
        /// <param name="model">The model.</param>
        public static void DisplayInstalling(this InstallableVersionPackageViewModel model)
        {
            model.ShowPackageDescription = false;
            model.ShowProgress = true;
            model.StatusImageSource = null;
            model.InstallInfoFontWeight = "Normal";
            // The progress counter restarts at zero for each installation run.
            model.ProgressCount = 0;
            model.InstallInfo = string.Empty;
            model.ShowCancelButton = true;
            // The package is marked Installed as soon as installing begins; DisplayAlert later
            // switches it to SetupInterrupted.
            model.InstallationStatus = InstallationStatus.Installed;
        }

        /// <summary>
        /// Shows the alert message.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="message">The message.</param>
        public static void DisplayAlert(this InstallableVersionPackageViewModel model, string message)
        {
            model.ShowPackageDescription = false;
            model.InstallInfo = message;
            model.InstallInfoFontWeight = "Bold";
            // The icon is looked up in the model's StaticImages by its path constant.
            model.StatusImageSource = model.StaticImages[StatusImagePaths.Alert];
            model.InstallationStatus = InstallationStatus.SetupInterrupted;
            // Only progress is hidden; ShowCancelButton, InstallActive and UninstallActive keep
            // their previous values.
            model.ShowProgress = false;
        }

        /// <summary>
        /// Show if installed.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="selectedPackage">The selected package.</param>
        public static void DisplayInstalled(this InstallableVersionPackageViewModel model, InstallableVersionPackageViewModel selectedPackage)
        {
            // The selected package's description flag is left as it was; every other package shows
            // its description.
            if (model != selectedPackage)
            {
                model.ShowPackageDescription = true;
            }

            // The label reads install, but the button is disabled because the package is already
            // installed.
            model.InstallUpdateButtonName = Resources.button_install;
            model.InstallActive = false;
            model.UninstallActive = true;
        }

        /// <summary>
        /// Show if update is available.
        /// </summary>
        /// <param name="model">The model.</param>
        public static void DisplayUpdateAvailable(this InstallableVersionPackageViewModel model)
        {
            model.ShowPackageDescription = false;
            model.StatusImageSource = model.StaticImages[StatusImagePaths.Update];
            model.InstallInfo = Resources.info_update_available;
            model.InstallInfoFontWeight = "Bold";
            model.ShowProgress = false;

            // The same button switches to an update label, and both install and uninstall stay
            // enabled.
            model.InstallUpdateButtonName = Resources.button_update;
            model.UninstallActive = true;
            model.InstallActive = true;

            model.InstallationStatus = InstallationStatus.UpdateAvailable;
        }

        /// <summary>
        /// The setup seems to be interrupted
        /// </summary>
        /// <param name="model">The model.</param>
        public static void DisplaySetupInterrupted(this InstallableVersionPackageViewModel model)
        {
            model.StatusImageSource = model.StaticImages[StatusImagePaths.Alert];
            model.InstallInfo = Resources.info_setup_interrupted;
            model.InstallInfoFontWeight = "Bold";
            // The button offers to continue the interrupted setup; ShowProgress is not touched
            // here.
            model.InstallUpdateButtonName = Resources.button_continue;
            model.ShowPackageDescription = false;
            model.UninstallActive = true;
            model.InstallActive = true;
            model.InstallationStatus = InstallationStatus.SetupInterrupted;
        }

        /// <summary>
        /// Tells that the package is not installed.
        /// </summary>
        /// <param name="model">The installer state.</param>
        /// <param name="selectedPackage">The selected installer state</param>
        public static void DisplayNotInstalled(this InstallableVersionPackageViewModel model, InstallableVersionPackageViewModel selectedPackage = null)
        {
            // With the default null selectedPackage, any non-null model differs from it, so the
            // description is shown.
            if (model != selectedPackage)
            {
                model.ShowPackageDescription = true;
            }

            model.InstallUpdateButtonName = Resources.button_install;
            model.InstallActive = true;
            model.UninstallActive = false;
            model.InstallationStatus = InstallationStatus.NotInstalled;
            // InstallInfo is set to null here, while DisplayInstalling uses an empty string.
            model.InstallInfo = null;
            model.ShowProgress = false;
        }

        /// <summary>
        /// Creates the menu items.
        /// </summary>
        public static void CreateMenutItems(this InstallableVersionPackageViewModel model)
        {
            // Only children that are Installed and have an active start button qualify; for
            // example, three children with one not installed give two menu items.
            List<InstallableVersionPackageViewModel> children = model.Children.Where(x => x.InstallationStatus == InstallationStatus.Installed && x.StartButtonActive).ToList();

            if (children.Count > 0)
            {
                // A new collection replaces the old one on each call, so items from earlier calls
                // do not pile up.
                model.MenuItems = new Collection<System.Windows.Controls.Control>();

                foreach (InstallableVersionPackageViewModel child in children)
                {
                    // If building an item throws, the error is swallowed and that child is left
                    // out of the menu.
                    try
                    {
                        // The negative left padding moves the header to the left inside the menu
                        // item.
                        model.MenuItems.Add(new MenuItem { Header = child.PackageInfo.Name, Command = child.StartApplicationCommand, Padding = new System.Windows.Thickness(-30, 0, 0, 0) });
                    }
                    catch
                    {

                    }
                }
            }
            else
            {
                // With no qualifying children, MenuItems is null rather than an empty collection.
                model.MenuItems = null;
            }

            // The notification is raised by hand because Collection does not report added items,
            // and assigning the property alone gives no change event.
            model.OnPropertyChanged(nameof(model.MenuItems));
        }
    }
}
