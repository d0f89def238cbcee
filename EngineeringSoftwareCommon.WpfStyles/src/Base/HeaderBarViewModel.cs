/*
 * Exposes window-chrome commands for a custom header bar, all acting on the one WPF window passed
 * to the constructor. The maximize, restore, move and double-click commands raise PropertyChanged
 * for ShowMaximizeButton after changing the window state, since that property is computed from the
 * window's state and nothing else notifies bindings. The move command also pulls a maximized
 * window off its monitor by restoring it under the pointer before starting DragMove.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using System;
using System.Drawing.Text;
using System.Reflection.Metadata;
using System.Windows;
using System.Windows.Forms;

namespace EngineeringSoftwareCommon.WpfStyles.Base
{
    public class HeaderBarViewModel : BaseViewModel
    {
        private System.Windows.Window _activeWindow;

        public HeaderBarViewModel(System.Windows.Window activeWindow)
        {
            // Every command closes over this window, so a null window is rejected here rather than
            // failing later inside a command.
            _activeWindow = activeWindow ?? throw new ArgumentNullException(nameof(activeWindow));

            CloseWindowCommand = new RelayCommand(() =>
            {
                _activeWindow.Close();
            });

            MinimizeWindowCommand = new RelayCommand(() => { _activeWindow.WindowState = WindowState.Minimized; });

            MaximizeWindowCommand = new RelayCommand(() =>
            {
                _activeWindow.WindowState = WindowState.Maximized;
                OnPropertyChanged(nameof(ShowMaximizeButton));
            });

            RestoreWindowSizeCommand = new RelayCommand(() =>
            {
                _activeWindow.WindowState = WindowState.Normal;
                OnPropertyChanged(nameof(ShowMaximizeButton));
            });

            MoveWindowCommand = new RelayCommand(() =>
            {
                if (_activeWindow.WindowState == WindowState.Maximized)
                {
                    _activeWindow.WindowStartupLocation = WindowStartupLocation.Manual;

                    // Screen needs the native handle to find the window's monitor; when the window
                    // has no HwndSource, the repositioning is skipped and only the drag runs.
                    var hwndSource = System.Windows.PresentationSource.FromVisual(_activeWindow) as System.Windows.Interop.HwndSource;
                    if (hwndSource != null)
                    {
                        // Left keeps the pointer at the same relative horizontal spot: X 960 in a
                        // 1920-wide maximized window gives 0.5, so after restoring to width 800,
                        // Left becomes workingArea.Left + 960 − 400.
                        var hwnd = hwndSource.Handle;

                        // Get the working area of the monitor where the window is
                        var workingArea = Screen.FromHandle(hwnd).WorkingArea;

                        // Get the mouse position relative to the window
                        var mousePosition = System.Windows.Input.Mouse.GetPosition(_activeWindow);

                        // Calculate the relative position of the mouse within the maximized window
                        var relativeWindowPosition = mousePosition.X / _activeWindow.ActualWidth;

                        // Restore the window size
                        _activeWindow.WindowState = WindowState.Normal;

                        // Update the position of the window to match the working area of the new monitor
                        _activeWindow.Left = workingArea.Left + (mousePosition.X - _activeWindow.Width * relativeWindowPosition);
                        // Top is the pointer's Y from Mouse.GetPosition(null) less 10, offset by
                        // the working area's top.
                        _activeWindow.Top = workingArea.Top + (System.Windows.Input.Mouse.GetPosition(null).Y - 10);
                    }
                }
                OnPropertyChanged(nameof(ShowMaximizeButton));
                // DragMove throws InvalidOperationException unless the left mouse button is down,
                // so this command must run from a left-button press.
                _activeWindow.DragMove();
            },null);

            DoubleClickOnWindowCommand = new RelayCommand(() =>
            {
                // Normal becomes Maximized; any other state, including Minimized, becomes Normal.
                _activeWindow.WindowState = _activeWindow.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
                OnPropertyChanged(nameof(ShowMaximizeButton));
            });
        }

        public System.Windows.Input.ICommand? CloseWindowCommand { get; set; }
        public System.Windows.Input.ICommand? MinimizeWindowCommand { get; set; }
        public System.Windows.Input.ICommand? MaximizeWindowCommand { get; set; }
        public System.Windows.Input.ICommand? RestoreWindowSizeCommand { get; set; }
        public System.Windows.Input.ICommand? MoveWindowCommand { get; set; }
        public System.Windows.Input.ICommand DoubleClickOnWindowCommand { get; set; }

        /// <summary>
        /// True whenever the window is not maximized, including while it is minimized.
        /// </summary>
        public bool ShowMaximizeButton
        {
            get { return !(_activeWindow.WindowState == WindowState.Maximized); }
        }

    }
}
