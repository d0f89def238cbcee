/*
 * Base for the window-chrome buttons: a content control that carries a command, a Geometry for its
 * icon and its own bubbling Click routed event. Button_Click is a public handler that re-raises
 * any click it receives as this control's Click. Ancestors can then handle that Click as it
 * bubbles up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public class WindowButton : ContentControl
    {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(
                "Click",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(WindowButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// RaiseEvent sets this control as Source. The sender and the incoming args are dropped, so
        /// handlers never see the inner element's own event.
        /// </summary>
        public void Button_Click(object sender, RoutedEventArgs e) => RaiseEvent(new RoutedEventArgs(ClickEvent));


        private static DependencyProperty _command = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(WindowButton));

        public ICommand Command
        {
            get => (ICommand)GetValue(_command);
            set
            {
                base.SetValue(_command, value);
            }
        }


        private static DependencyProperty _imagePath = DependencyProperty.Register(nameof(ImagePath), typeof(Geometry), typeof(WindowButton));

        public Geometry ImagePath
        {
            get => (Geometry)GetValue(_imagePath);
            set
            {
                base.SetValue(_imagePath, value);
            }
        }
    }
}
