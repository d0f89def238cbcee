/*
 * Title-bar control whose window actions are all supplied from outside as commands: cancel,
 * minimize, maximize, restore, move and double-click. Each is a dependency property that markup
 * can bind and the owner fills in. The class runs only the move command itself, from a mouse
 * handler while the left button is down. The other commands are held for binding and are not
 * executed here. ShowMaximizeButton is a plain flag that starts at false, since no metadata gives
 * it another default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Components
{
    public partial class BaseHeaderBar : ContentControl
    {
        private static DependencyProperty _showMaximizeButton = DependencyProperty.Register(nameof(ShowMaximizeButton), typeof(bool), typeof(BaseHeaderBar));
        public bool ShowMaximizeButton
        {
            get => (bool)GetValue(_showMaximizeButton);
            set
            {
                base.SetValue(_showMaximizeButton, value);
            }
        }

        /// <summary>
        /// Command properties are registered without metadata, so each starts as null. A host that
        /// never sets or binds one leaves that action with no command attached.
        /// </summary>
        private static DependencyProperty _cancelWindowCommand = DependencyProperty.Register(nameof(CancelWindowCommand), typeof(ICommand), typeof(BaseHeaderBar));
        public ICommand CancelWindowCommand
        {
            get => (ICommand)GetValue(_cancelWindowCommand);
            set
            {
                base.SetValue(_cancelWindowCommand, value);
            }
        }

        private static DependencyProperty _minimizeWindowCommand = DependencyProperty.Register(nameof(MinimizeWindowCommand), typeof(ICommand), typeof(BaseHeaderBar));
        public ICommand MinimizeWindowCommand
        {
            get => (ICommand)GetValue(_minimizeWindowCommand);
            set
            {
                base.SetValue(_minimizeWindowCommand, value);
            }
        }

        private static DependencyProperty _maximizeWindowCommand = DependencyProperty.Register(nameof(MaximizeWindowCommand), typeof(ICommand), typeof(BaseHeaderBar));
        public ICommand MaximizeWindowCommand
        {
            get => (ICommand)GetValue(_maximizeWindowCommand);
            set
            {
                base.SetValue(_maximizeWindowCommand, value);
            }
        }

        private static DependencyProperty _restoreWindowSizeCommand = DependencyProperty.Register(nameof(RestoreWindowSizeCommand), typeof(ICommand), typeof(BaseHeaderBar));
        public ICommand RestoreWindowSizeCommand
        {
            get => (ICommand)GetValue(_restoreWindowSizeCommand);
            set
            {
                base.SetValue(_restoreWindowSizeCommand, value);
            }
        }

        private static DependencyProperty _moveWindowCommand = DependencyProperty.Register(nameof(MoveWindowCommand), typeof(ICommand), typeof(BaseHeaderBar));
        public ICommand MoveWindowCommand
        {
            get => (ICommand)GetValue(_moveWindowCommand);
            set
            {
                base.SetValue(_moveWindowCommand, value);
            }
        }

        /// <summary>
        /// Held for binding like the other commands; no code in this class executes it.
        /// </summary>
        private static DependencyProperty _doubleClickOnWindowCommand = DependencyProperty.Register(nameof(DoubleClickOnWindowCommand), typeof(ICommand), typeof(BaseHeaderBar));
        public ICommand DoubleClickOnWindowCommand
        {
            get => (ICommand)GetValue(_doubleClickOnWindowCommand);
            set
            {
                base.SetValue(_doubleClickOnWindowCommand, value);
            }
        }

        public BaseHeaderBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts only while the left button reports Pressed, so mouse events that arrive with the
        /// button released do nothing. The command receives this header bar as its parameter. A
        /// null MoveWindowCommand is skipped by the null-conditional call rather than throwing.
        /// </summary>
        private void MoveWindow(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MoveWindowCommand?.Execute(this);
            }
        }
    }
}
