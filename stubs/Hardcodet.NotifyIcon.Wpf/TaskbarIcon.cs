// Stand-in for Hardcodet.NotifyIcon.Wpf (not served here): the TaskbarIcon members this code base uses,
// shown in the notification area through the Windows Forms NotifyIcon.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The enum holds only Info here, unlike the library's BalloonIcon, which also has None,
    /// Warning and Error.
    /// </summary>
    public enum BalloonIcon
    {
        Info = 1
    }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d)._notifyIcon.Text = (string)e.NewValue));

        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(nameof(DoubleClickCommand), typeof(ICommand), typeof(TaskbarIcon));

        public static readonly RoutedEvent TrayBalloonTipClickedEvent = EventManager.RegisterRoutedEvent(nameof(TrayBalloonTipClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon _notifyIcon = new();

        public TaskbarIcon()
        {
            _notifyIcon.DoubleClick += (_, _) => DoubleClickCommand?.Execute(null);
            _notifyIcon.BalloonTipClicked += (_, _) => RaiseEvent(new RoutedEventArgs(TrayBalloonTipClickedEvent));
            _notifyIcon.MouseUp += (_, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.DataContext ??= DataContext;
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                    // the menu closes on a click elsewhere only if its window is in the foreground
                    if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                        SetForegroundWindow(source.Handle);
                }
            };
            Dispatcher.ShutdownStarted += (_, _) => Dispose();
        }

        public event RoutedEventHandler TrayBalloonTipClicked
        {
            add => AddHandler(TrayBalloonTipClickedEvent, value);
            remove => RemoveHandler(TrayBalloonTipClickedEvent, value);
        }

        public System.Drawing.Icon Icon
        {
            get => _notifyIcon.Icon;
            set
            {
                _notifyIcon.Icon = value;
                _notifyIcon.Visible = value != null;
            }
        }

        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            set => SetValue(ToolTipTextProperty, value);
        }

        public ICommand DoubleClickCommand
        {
            get => (ICommand)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _notifyIcon.ShowBalloonTip(10000, title, message, (Forms.ToolTipIcon)symbol);
        }

        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
