/*
 * User details record: identifier, country, user type and whether data analytics is enabled.
 */
namespace Installer.Client.Core.ApplicationStorage.PersistentModels;

public class UserDataDto
{
    public string? UserId { get; set; }

    public string? Country { get; set; }

    public UserType UserType { get; set; }

    public bool DataAnalyticsEnabled { get; set; }
}
