/*
 * Rounds a window's corners only on builds numbered 22000 or higher. It does this by removing the
 * outline of an element named "windowBorder" and, when given a nonzero native handle, asking the
 * desktop window manager through DwmSetWindowAttribute to round the frame. On lower builds the
 * method does nothing. The two enums carry the numeric ids that the native call expects.
 */
using EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace EngineeringSoftwareCommon.WpfStyles.Window
{
    public static class WindowBorderHandling
    {
        /// <summary>
        /// Provides rounded borders for Win11 and above. Others will remain normal.
        /// </summary>
        /// <typeparam name="T">Base type of the current window/dialog.</typeparam>
        /// <param name="activeWindow"> Current active window/dialog.</param>
        /// <param name="hwnd">Specific unique window handle from parent control.</param>
        public static void SetRoundedCorners<T>(T activeWindow, IntPtr hwnd)
            where T : System.Windows.Window
        {
            // A null window or a lower build skips both steps, and the build is checked again on
            // every call.
            if (activeWindow != null && IsWindows11OrGreater())
            {
                // FindName finds only an element named exactly "windowBorder" in the window's name
                // scope; if there is none, the native step still runs.
                if (activeWindow.FindName("windowBorder") is Border border)
                {
                    border?.SetValue(Border.BorderThicknessProperty, new Thickness(0));
                    border?.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Colors.Transparent));
                }

                if (hwnd != IntPtr.Zero)
                {
                    DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
                    DWM_WINDOW_CORNER_PREFERENCE preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;

                    // Passes 4 bytes, the size of the int-backed preference enum, so the call
                    // reads DWMWCP_ROUND as the value 2.
                    NativeMethods.DwmSetWindowAttribute(hwnd, attribute, ref preference, sizeof(uint));
                }

            }
        }

        public static bool IsWindows11OrGreater()
        {
            // Only the build number is compared: build 19045 gives false, while 22000 or 22631
            // gives true.
            return System.Environment.OSVersion.Version.Build >= 22000;
        }

        public enum DWM_WINDOW_CORNER_PREFERENCE
        {
            DWMWCP_DEFAULT = 0,

            DWMWCP_DONOTROUND = 1,

            DWMWCP_ROUND = 2,

            DWMWCP_ROUNDSMALL = 3
        }

        // WINDOW ATTRIBUTES FOR Win11 ROUNDED BORDERS
        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33
        }
    }
}
