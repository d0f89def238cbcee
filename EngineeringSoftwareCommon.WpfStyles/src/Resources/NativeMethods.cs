/*
 * Platform-invoke declarations for SHGetFileInfo and for the user32 image functions LoadImage and
 * DestroyIcon, with Unicode marshaling for string paths.
 */
using EngineeringSoftwareCommon.WpfStyles.Shell32Invokes;
using System;
using System.Runtime.InteropServices;

namespace EngineeringSoftwareCommon.WpfStyles.Resources
{
    public static class NativeMethods
    {
        /// <summary>
        /// Pass Marshal.SizeOf of ShFileInfo as cbfileInfo; an icon handle returned in the struct
        /// must later be released with DestroyIcon.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, out ShFileInfo psfi, uint cbfileInfo, Shgfi uFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
