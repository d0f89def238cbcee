/*
 * Feedback form control that keeps its visible state in bindable dependency properties: popup
 * visibility, subject and feedback text, and header text. Other flags say whether cancelling is
 * allowed and whether the subject and an error are shown, alongside the error's short and full
 * text. Three commands (cancel, send and open disclaimer) are supplied from outside and are not
 * executed here. The two editable text properties register change callbacks that write the new
 * value back through the CLR setters. ErrorImageSource is the only member not backed by a
 * dependency property.
 */
using EngineeringSoftwareCommon.WpfStyles.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EngineeringSoftwareCommon.WpfStyles.Components
{
    public partial class SendFeedback : ContentControl
    {
        /// <summary>
        /// None of the properties below is given a default value, so the bools start at false and
        /// the strings and commands start as null.
        /// </summary>
        private static DependencyProperty _showPopupProperty = DependencyProperty.Register(nameof(ShowPopup), typeof(bool), typeof(SendFeedback));
        private static DependencyProperty _cancelFeedbackCommand = DependencyProperty.Register(nameof(CancelFeedbackCommand), typeof(ICommand), typeof(SendFeedback));
        private static DependencyProperty _sendFeedbackCommand = DependencyProperty.Register(nameof(SendFeedbackCommand), typeof(ICommand), typeof(SendFeedback));
        private static DependencyProperty _openDisclaimerCommand = DependencyProperty.Register(nameof(OpenDisclaimerCommand), typeof(ICommand), typeof(SendFeedback));
        private static DependencyProperty _allowCancel = DependencyProperty.Register(nameof(AllowCancel), typeof(bool), typeof(SendFeedback));
        /// <summary>
        /// Only the two editable texts get a change callback; FeedbackHeaderText and the exception
        /// texts have none.
        /// </summary>
        private static DependencyProperty _feedbackText = DependencyProperty.Register(nameof(FeedbackText), typeof(string), typeof(SendFeedback), new PropertyMetadata(FeedbackTextChanged));
        private static DependencyProperty _subjectText = DependencyProperty.Register(nameof(SubjectText), typeof(string), typeof(SendFeedback), new PropertyMetadata(SubjectTextChanged));
        private static DependencyProperty _feedbackHeaderText = DependencyProperty.Register(nameof(FeedbackHeaderText), typeof(string), typeof(SendFeedback));
        private static DependencyProperty _showSubject = DependencyProperty.Register(nameof(ShowSubject), typeof(bool), typeof(SendFeedback));
        private static DependencyProperty _showError = DependencyProperty.Register(nameof(ShowError), typeof(bool), typeof(SendFeedback));
        private static DependencyProperty _exceptionText = DependencyProperty.Register(nameof(ExceptionText), typeof(string), typeof(SendFeedback));
        private static DependencyProperty _fullException = DependencyProperty.Register(nameof(FullException), typeof(string), typeof(SendFeedback));

        public SendFeedback()
        {
            InitializeComponent();
        }

        public bool AllowCancel
        {
            get => (bool)GetValue(_allowCancel);
            set
            {
                base.SetValue(_allowCancel, value);
            }
        }

        public bool ShowSubject
        {
            get => (bool)GetValue(_showSubject);
            set
            {
                base.SetValue(_showSubject, value);
            }
        }

        public bool ShowError
        {
            get => (bool)GetValue(_showError);
            set
            {
                base.SetValue(_showError, value);
            }
        }

        /// <summary>
        /// Builds a new BitmapImage on every read, from a Uri made from StatusImagePaths.Error. The
        /// Uri(string) constructor throws UriFormatException unless that path is an absolute URI.
        /// As a plain property, it raises no change notification for bindings.
        /// </summary>
        public BitmapSource ErrorImageSource => new BitmapImage(new Uri(StatusImagePaths.Error));
        public bool ShowPopup
        {
            get => (bool)GetValue(_showPopupProperty);
            set
            {
                base.SetValue(_showPopupProperty, value);
            }
        }

        public string FeedbackText
        {
            get => (string)GetValue(_feedbackText);
            set
            {
                base.SetValue(_feedbackText, value);
            }
        }

        public string SubjectText
        {
            get => (string)GetValue(_subjectText);
            set
            {
                base.SetValue(_subjectText, value);
            }
        }

        public string FeedbackHeaderText
        {
            get => (string)GetValue(_feedbackHeaderText);
            set
            {
                base.SetValue(_feedbackHeaderText, value);
            }
        }

        public string ExceptionText
        {
            get => (string)GetValue(_exceptionText);
            set
            {
                base.SetValue(_exceptionText, value);
            }
        }

        public string FullException
        {
            get => (string)GetValue(_fullException);
            set
            {
                base.SetValue(_fullException, value);
            }
        }

        /// <summary>
        /// Starts as null until a host binds or sets it, as do the other two commands.
        /// </summary>
        public ICommand CancelFeedbackCommand
        {
            get => (ICommand)GetValue(_cancelFeedbackCommand);
            set
            {
                base.SetValue(_cancelFeedbackCommand, value);
            }
        }

        public ICommand SendFeedbackCommand
        {
            get => (ICommand)GetValue(_sendFeedbackCommand);
            set
            {
                base.SetValue(_sendFeedbackCommand, value);
            }
        }

        public ICommand OpenDisclaimerCommand
        {
            get => (ICommand)GetValue(_openDisclaimerCommand);
            set
            {
                base.SetValue(_openDisclaimerCommand, value);
            }
        }

        /// <summary>
        /// Ignores senders that are not a SendFeedback. The new value goes back through the
        /// FeedbackText setter into SetValue. Because it equals the value just applied, WPF reports
        /// no change and the callback does not run again.
        /// </summary>
        private static void FeedbackTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            var sendFeedback = dependencyObject as SendFeedback;
            if (sendFeedback != null)
            {
                sendFeedback.FeedbackText = ea.NewValue as string;
            }
        }

        /// <summary>
        /// Mirrors FeedbackTextChanged for SubjectText; a null new value is written back as null.
        /// </summary>
        private static void SubjectTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            var sendFeedback = dependencyObject as SendFeedback;
            if (sendFeedback != null)
            {
                sendFeedback.SubjectText = ea.NewValue as string;
            }
        }
    }
}
