/*
 * User32 and DWM platform-invoke declarations: send a window message, find a window's monitor,
 * read that monitor's information and set a DWM window attribute.
 */
using System;
using System.Runtime.InteropServices;

namespace EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle
{
    public static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after the call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, uint flags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo lpmi);

        /// <summary>
        /// PreserveSig false turns a failing HRESULT into a thrown exception instead of a return
        /// value.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        public static extern void DwmSetWindowAttribute(IntPtr hwnd, WindowBorderHandling.DWMWINDOWATTRIBUTE attribute, ref WindowBorderHandling.DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);
    }
}
