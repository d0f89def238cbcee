/*
 * Five points laid out sequentially, so marshaling keeps their declaration order when the struct
 * is exchanged with native code.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MinMaxInfo
    {
        public Point Reserved;
        public Point MaxSize;
        public Point MaxPosition;
        public Point MinTrackSize;
        public Point MaxTrackSize;
    }
}
