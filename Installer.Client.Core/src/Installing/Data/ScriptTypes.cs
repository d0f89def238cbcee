/*
 * Combinable flag bits for script kinds, e.g. Pre | Install is 9. Display Name holds a label,
 * which is empty for Elevated and absent for None.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Installer.Client.Core.Installing.Data;

[Flags]
public enum ScriptTypes
{
    None = 0,
    [Display(Name = "Pre")] Pre = 1,
    [Display(Name = "Post")] Post = 1 << 1,
    [Display(Name = "User")] User = 1 << 2,

    [Display(Name = "InstallationScript")] Install = 1 << 3,
    [Display(Name = "UninstallationScript")] Uninstall = 1 << 4,

    [Display(Name = "")] Elevated = 1 << 5,
    [Display(Name = "Unelevated")] Unelevated = 1 << 6
}
