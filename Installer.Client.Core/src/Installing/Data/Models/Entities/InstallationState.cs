/*
 * Lists the states an installation can be in, covering both finished outcomes and steps still
 * under way, and attaches a localized description to each. Every member's Display attribute names
 * a key that is looked up in the Resources class, so the text shown comes from that key rather
 * than from the member name.
 */
using System.ComponentModel.DataAnnotations;
using Installer.i18n;

namespace Installer.Client.Core.Installing.Data.Models.Entities;

public enum InstallationState
{
    /// <summary>
    /// Success is described with the up-to-date key.
    /// </summary>
    [Display(Description = "info_up_to_date",
        ResourceType = typeof(Resources))]
    Success,

    [Display(Description = "type_state_installation_error",
        ResourceType = typeof(Resources))]
    InstallationError,

    [Display(Description = "type_state_uninstallation_error",
        ResourceType = typeof(Resources))]
    UninstallationError,

    [Display(Description = "type_state_executing_script_error",
        ResourceType = typeof(Resources))]
    ExecutingScriptError,

    [Display(Description = "type_state_download_error",
        ResourceType = typeof(Resources))]
    DownloadError,

    [Display(Description = "type_state_extracting_file_error",
        ResourceType = typeof(Resources))]
    ExtractingFileError,

    [Display(Description = "type_state_api_exception",
        ResourceType = typeof(Resources))]
    ApiException,

    /// <summary>
    /// Updating, Downloading, Uninstalling, Checking and UpdatingDatabase describe steps in
    /// progress rather than outcomes.
    /// </summary>
    [Display(Description = "type_state_updating",
        ResourceType = typeof(Resources))]
    Updating,

    [Display(Description = "type_state_downloading",
        ResourceType = typeof(Resources))]
    Downloading,

    [Display(Description = "error_database",
        ResourceType = typeof(Resources))]
    DatabaseError,

    /// <summary>
    /// Described with the path-permission key, so the text shown concerns access to a path.
    /// </summary>
    [Display(Description = "error_permission_for_path",
        ResourceType = typeof(Resources))]
    AuthorizationError,

    [Display(Description = "type_state_uninstalling",
        ResourceType = typeof(Resources))]
    Uninstalling,

    [Display(Description = "type_state_checking",
        ResourceType = typeof(Resources))]
    Checking,

    [Display(Description = "type_updating_database",
        ResourceType = typeof(Resources))]
    UpdatingDatabase,

    /// <summary>
    /// Uses the same key as InstallationError, so both states display identical text.
    /// </summary>
    [Display(Description = "type_state_installation_error",
        ResourceType = typeof(Resources))]
    ProcessesStillRunning,
}
