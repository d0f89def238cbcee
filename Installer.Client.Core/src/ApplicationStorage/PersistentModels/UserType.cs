/*
 * User categories whose Display descriptions are resource keys localized through Resources.
 * Normal's empty description makes GetDescription return an empty string for it.
 */
using System.ComponentModel.DataAnnotations;
using Installer.i18n;

namespace Installer.Client.Core.ApplicationStorage.PersistentModels;

public enum UserType
{
    [Display(Description = "")]
    Normal = 0,
    [Display(Description = nameof(Resources.type_user_private), ResourceType = typeof(Resources))]
    Private = 1,
    [Display(Description = nameof(Resources.type_user_school), ResourceType = typeof(Resources))]
    School = 2,
    [Display(Description = nameof(Resources.type_user_company), ResourceType = typeof(Resources))]
    Company = 3

}
