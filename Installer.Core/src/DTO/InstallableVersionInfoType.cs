/*
 * Full or Delta version kind; implicit values make Full 0 and Delta 1.
 */
namespace Installer.Core.DTO
{
    public enum InstallableVersionInfoType
    {
        Full,
        Delta
    }
}
