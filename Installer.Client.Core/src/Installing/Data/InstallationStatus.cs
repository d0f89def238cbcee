/*
 * Installation states, each with a localized Display description resource. Values are numbered 0
 * to 5 by declaration order, so reordering changes them. NotInstallable has no attribute, so
 * GetDescription returns an empty string for it.
 */
using System.ComponentModel.DataAnnotations;
using Installer.i18n;

namespace Installer.Client.Core.Installing.Data;

public enum InstallationStatus
{
    [Display(Description = nameof(Resources.info_installation_status_interrupted), ResourceType = typeof(Resources))]
    SetupInterrupted,

    [Display(Description = nameof(Resources.info_installation_status_new_update), ResourceType = typeof(Resources))]
    UpdateAvailable,

    [Display(Description = nameof(Resources.info_installation_status_installed), ResourceType = typeof(Resources))]
    Installed,

    [Display(Description = nameof(Resources.info_installation_status_available), ResourceType = typeof(Resources))]
    NotInstalled,

    [Display(Description = nameof(Resources.info_installation_status_browseable), ResourceType = typeof(Resources))]
    Browseable,

    NotInstallable
}
