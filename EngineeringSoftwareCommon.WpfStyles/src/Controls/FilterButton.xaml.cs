/*
 * User control for one filter toggle: a label, a bool Filter state, and a command with its
 * parameter. Each is held in a read-only static dependency property field so that markup can bind
 * it. The class only stores these values; nothing here executes the command or reacts to the
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public partial class FilterButton : UserControl
    {

        private static readonly DependencyProperty _filterCommandProperty = DependencyProperty.Register(nameof(FilterCommand), typeof(ICommand), typeof(FilterButton));
        /// <summary>
        /// Typed as object, so any value, including null, can be passed along with FilterCommand.
        /// </summary>
        private static readonly DependencyProperty _filterCommandParameterProperty = DependencyProperty.Register(nameof(FilterCommandParameter), typeof(object), typeof(FilterButton));
        /// <summary>
        /// No default value is given, so Filter starts at false and Label, registered next, starts
        /// as null.
        /// </summary>
        private static readonly DependencyProperty _filterProperty = DependencyProperty.Register(nameof(Filter), typeof(bool), typeof(FilterButton));
        private static readonly DependencyProperty _labelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(FilterButton));

        public FilterButton()
        {
            InitializeComponent();
        }

        public string Label
        {
            get => (string)GetValue(_labelProperty);
            set
            {
                SetValue(_labelProperty, value);

            }
        }

        public object FilterCommandParameter
        {
            get => GetValue(_filterCommandParameterProperty);
            set
            {
                SetValue(_filterCommandParameterProperty, value);
            }
        }

        public ICommand FilterCommand
        {
            get => (ICommand)GetValue(_filterCommandProperty);
            set
            {
                SetValue(_filterCommandProperty, value);
            }
        }

        public bool Filter
        {
            get => (bool)GetValue(_filterProperty);
            set
            {
                SetValue(_filterProperty, value);
            }
        }
    }
}
