/*
 * Flag values for SHGetFileInfo's uFlags, combined with bitwise OR; LargeIcon is zero, so it
 * applies whenever SmallIcon is left out.
 */
namespace EngineeringSoftwareCommon.WpfStyles.Shell32Invokes
{
    public enum Shgfi
    {
        SmallIcon = 0x000000001,
        OpenIcon =  0x000000002,
        LargeIcon = 0x000000000,
        Icon      = 0x000000100,
        DisplayName = 0x000000200,
        Typename = 0x000000400,
        SysIconIndex = 0x000004000,
        LinkOverlay = 0x000008000,
        UseFileAttributes = 0x000000010,
    }
}
