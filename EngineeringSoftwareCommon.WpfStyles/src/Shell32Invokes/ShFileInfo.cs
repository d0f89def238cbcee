/*
 * Mirrors the shell's file-information record: icon handle and index, attribute flags, display
 * name and type name.
 */
using System;

namespace EngineeringSoftwareCommon.WpfStyles.Shell32Invokes
{
    public struct ShFileInfo
    {
        public IntPtr HIcon;

        public int IIcon;

        public uint DwAttributes;

        public string SzDisplayName;

        public string SzTypeName;

        /// <summary>
        /// Sets the handle and numbers to zero and both names to empty strings rather than null.
        /// </summary>
        public ShFileInfo(bool b)
        {
            this.HIcon = IntPtr.Zero;
            this.IIcon = 0;
            this.DwAttributes = 0;
            this.SzDisplayName = String.Empty;
            this.SzTypeName = String.Empty;
        }
    }
}
