/*
 * Code-behind for a feedback popup control. It registers dependency properties for visibility
 * flags, the subject and feedback text, a header text and three commands, and wraps each one in a
 * CLR property. A hosting view can bind these to control when the popup shows and to supply the
 * actions for sending, cancelling and opening the disclaimer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Components
{
    /// <summary>
    /// Interaction logic for SendFeedbackPopup.xaml
    /// </summary>
    public partial class SendFeedbackPopup : ContentControl
    {
        /// <summary>
        /// Registered without metadata, so the bool properties default to false, and the string and
        /// command properties default to null until set.
        /// </summary>
        private static DependencyProperty _showPopupProperty = DependencyProperty.Register(nameof(ShowPopup), typeof(bool), typeof(SendFeedbackPopup));
        private static DependencyProperty _cancelFeedbackCommand = DependencyProperty.Register(nameof(CancelFeedbackCommand), typeof(ICommand), typeof(SendFeedbackPopup));
        private static DependencyProperty _sendFeedbackCommand = DependencyProperty.Register(nameof(SendFeedbackCommand), typeof(ICommand), typeof(SendFeedbackPopup));
        private static DependencyProperty _openDisclaimerCommand = DependencyProperty.Register(nameof(OpenDisclaimerCommand), typeof(ICommand), typeof(SendFeedbackPopup));
        private static DependencyProperty _allowCancel = DependencyProperty.Register(nameof(AllowCancel), typeof(bool), typeof(SendFeedbackPopup));
        /// <summary>
        /// FeedbackText and SubjectText are the only properties here that are registered with a
        /// change callback.
        /// </summary>
        private static DependencyProperty _feedbackText = DependencyProperty.Register(nameof(FeedbackText), typeof(string), typeof(SendFeedbackPopup), new PropertyMetadata(FeedbackTextChanged));
        private static DependencyProperty _subjectText = DependencyProperty.Register(nameof(SubjectText), typeof(string), typeof(SendFeedbackPopup), new PropertyMetadata(SubjectTextChanged));

        private static DependencyProperty _feedbackHeaderText = DependencyProperty.Register(nameof(FeedbackHeaderText), typeof(string), typeof(SendFeedbackPopup));
        private static DependencyProperty _showSubject = DependencyProperty.Register(nameof(ShowSubject), typeof(bool), typeof(SendFeedbackPopup));
        private static DependencyProperty _showError = DependencyProperty.Register(nameof(ShowError), typeof(bool), typeof(SendFeedbackPopup));

        /// <summary>
        /// InitializeComponent loads the compiled XAML that defines the popup's content.
        /// </summary>
        public SendFeedbackPopup()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Each wrapper only forwards to GetValue and SetValue; bindings and styles write the
        /// dependency property directly and bypass these setters, so logic placed in a setter would
        /// not run for them.
        /// </summary>
        public bool AllowCancel { get => (bool)GetValue(_allowCancel); set => SetValue(_allowCancel, value); }
        public bool ShowPopup { get => (bool)GetValue(_showPopupProperty); set => SetValue(_showPopupProperty, value); }
        public bool ShowSubject { get => (bool)GetValue(_showSubject); set => SetValue(_showSubject, value); }
        public bool ShowError { get => (bool)GetValue(_showError); set => SetValue(_showError, value); }
        public String FeedbackText { get => (String)GetValue(_feedbackText); set => SetValue(_feedbackText, value); }
        public String SubjectText { get => (String)GetValue(_subjectText); set => SetValue(_subjectText, value); }
        public String FeedbackHeaderText { get => (String)GetValue(_feedbackHeaderText); set => SetValue(_feedbackHeaderText, value); }

        /// <summary>
        /// These hold ICommand values supplied by the host; the getters' casts return null when
        /// nothing has been set.
        /// </summary>
        public ICommand CancelFeedbackCommand { get => (ICommand)GetValue(_cancelFeedbackCommand); set => SetValue(_cancelFeedbackCommand, value); }
        public ICommand SendFeedbackCommand { get => (ICommand)GetValue(_sendFeedbackCommand); set => SetValue(_sendFeedbackCommand, value); }
        public ICommand OpenDisclaimerCommand { get => (ICommand)GetValue(_openDisclaimerCommand); set => SetValue(_openDisclaimerCommand, value); }

        /// <summary>
        /// Callback for changes to FeedbackText; its body acts only on SendFeedbackPopup instances.
        /// </summary>
        static void FeedbackTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            var myPopup = dependencyObject as SendFeedbackPopup;

            if (myPopup != null)
            {
                myPopup.FeedbackText = ea.NewValue as String;
            }
        }

        static void SubjectTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            var myPopup = dependencyObject as SendFeedback;

            if (myPopup != null)
            {
                myPopup.SubjectText = ea.NewValue as String;
            }
        }
    }
}
