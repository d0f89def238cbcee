/*
 * Handles the message that asks a window for its maximized size and position, and replaces them
 * with the work area of the monitor nearest the window. GetWinMaxInfo has the HwndSource hook
 * signature: it reads the native struct from lParam, edits it, writes it back in place and copies
 * the new size into MaxWidth and MaxHeight.
 */
using System;
using System.Runtime.InteropServices;

namespace EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle
{
    public class Hook
    {
        public Hook(double maxWidth, double maxHeight)
        {
            this.MaxWidth = maxWidth;
            this.MaxHeight = maxHeight;
        }

        public double MaxWidth { get; set; }

        public double MaxHeight { get; set; }

        private const int WMGetMinMaxInfo = 0x24;

        private const uint MonitorDefaultToNearest = 0x00000002;

        public IntPtr GetWinMaxInfo(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WMGetMinMaxInfo)
            {
                MinMaxInfo minMaxInfo = (MinMaxInfo)Marshal.PtrToStructure(lParam, typeof(MinMaxInfo));
                IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MonitorDefaultToNearest);

                if (monitor != IntPtr.Zero)
                {
                    MonitorInfo monitorInfo = new MonitorInfo { CbSize = Marshal.SizeOf(typeof(MonitorInfo)) };
                    NativeMethods.GetMonitorInfo(monitor, ref monitorInfo);
                    Rect workArea = monitorInfo.Work;
                    Rect monitorArea = monitorInfo.Monitor;

                    // Position is relative to the monitor and size is the work area: a 1920x1080
                    // monitor with a 48-pixel taskbar on the left has work area 48,0,1920,1080,
                    // which gives position 48,0 and size 1872x1080.
                    minMaxInfo.MaxPosition.X = Math.Abs(workArea.Left - monitorArea.Left);
                    minMaxInfo.MaxPosition.Y = Math.Abs(workArea.Top - monitorArea.Top);
                    minMaxInfo.MaxSize.X = Math.Abs(workArea.Right - workArea.Left);
                    minMaxInfo.MaxSize.Y = Math.Abs(workArea.Bottom - workArea.Top);
                    this.MaxWidth = minMaxInfo.MaxSize.X;
                    this.MaxHeight = minMaxInfo.MaxSize.Y;
                }

                Marshal.StructureToPtr(minMaxInfo, lParam, true);
            }

            // handled stays false, so the message still goes on to later hooks and default
            // handling.
            return IntPtr.Zero;
        }
    }
}
