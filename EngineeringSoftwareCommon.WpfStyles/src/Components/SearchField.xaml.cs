/*
 * Search box control that exposes its input text, placeholder text and a cancel command as
 * bindable dependency properties. Both text properties register a change callback. Each callback
 * writes the new value back onto the same instance with SetCurrentValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Components
{
    public partial class SearchField : ContentControl
    {
        private static DependencyProperty _cancelSearchCommand = DependencyProperty.Register(nameof(CancelSearchCommand), typeof(ICommand), typeof(SearchField));
        /// <summary>
        /// The callback runs after each effective change of SearchInputText, whether the change
        /// comes from code or from a binding.
        /// </summary>
        private static DependencyProperty _searchInputText = DependencyProperty.Register(nameof(SearchInputText), typeof(string), typeof(SearchField), new PropertyMetadata(SearchInputTextChanged));
        private static DependencyProperty _searchPlaceholderText = DependencyProperty.Register(nameof(SearchPlaceholderText), typeof(string), typeof(SearchField), new PropertyMetadata(SearchPlaceholderTextChanged));

        public SearchField()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as-cast gives null for a sender that is not a SearchField, and that sender is
        /// ignored. The value written back equals the one just applied, so WPF sees no change and
        /// does not call this callback again.
        /// </summary>
        private static void SearchPlaceholderTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            var searchField = dependencyObject as SearchField;
            if (searchField != null)
            {
                searchField.SetCurrentValue(_searchPlaceholderText, ea.NewValue as string);
            }
        }

        /// <summary>
        /// Follows the same pattern as the placeholder callback. A null new value stays null, and
        /// writing the unchanged value back raises no further change.
        /// </summary>
        private static void SearchInputTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            var searchField = dependencyObject as SearchField;
            if (searchField != null)
            {
                searchField.SetCurrentValue(_searchInputText, ea.NewValue as string);
            }
        }

        public string SearchInputText
        {
            get => (string)GetValue(_searchInputText);
            set
            {
                base.SetValue(_searchInputText, value);
            }
        }

        public string SearchPlaceholderText
        {
            get => (string)GetValue(_searchPlaceholderText);
            set
            {
                base.SetValue(_searchPlaceholderText, value);
            }
        }

        public ICommand CancelSearchCommand
        {
            get => (ICommand)GetValue(_cancelSearchCommand);
            set
            {
                base.SetValue(_cancelSearchCommand, value);
            }
        }

    }
}
