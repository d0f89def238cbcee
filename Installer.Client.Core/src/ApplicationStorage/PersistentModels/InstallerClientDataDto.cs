/*
 * Client data record: last update-check time, optional user details and an installer version
 * string.
 */
using System;

namespace Installer.Client.Core.ApplicationStorage.PersistentModels;

public class InstallerClientDataDto
{
    public DateTime LastUpdateCheckTimestamp { get; set; }

    public UserDataDto? User { get; set; }

    public string? InstallerVersion { get; set; }
}
