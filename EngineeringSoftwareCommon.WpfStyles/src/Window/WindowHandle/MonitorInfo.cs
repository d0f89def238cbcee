/*
 * Sequential struct filled by GetMonitorInfo; CbSize must be set to the struct's marshaled size
 * before that call.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MonitorInfo
    {
        public int CbSize;
        public Rect Monitor;
        public Rect Work;
        public uint DwFlags;
    }
}
