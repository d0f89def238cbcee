/*
 * Holds the view-model state for a feedback form: text, subject and header fields, plus flags and
 * a progress value for sending and uploading. Each of these raises a property-change notification
 * through BaseViewModel when it is set. The constructor wires a command that opens the disclaimer
 * link from the localized resources in the system's default handler.
 */
using EngineeringSoftwareCommon.WpfStyles.Base;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using EngineeringSoftwareCommon.i18n;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.Feedback.Core.ViewModel
{
    public class BaseFeedbackViewModel : BaseViewModel
    {
        private string _feedbackText;
        private string _subjectText;
        private string _feedbackHeaderText;
        private bool _sendingFeedback;
        private bool _uploading;
        private double _uploadProgress;

        public BaseFeedbackViewModel()
        {
            // The work runs synchronously and returns a completed task; a malformed link throws
            // from the Uri constructor.
            OpenDisclaimerCommand = new AsyncCommand(() =>
            {
                var target = new Uri(Resource.prompt_feedback_disclaimer_hyperlink);
                // UseShellExecute lets the shell open the URL; Process.Start can return null,
                // which is why Dispose is called conditionally.
                Process.Start(new ProcessStartInfo(target.AbsoluteUri) { UseShellExecute = true })?.Dispose();
                return Task.CompletedTask;
            });
        }

        public ICommand OpenDisclaimerCommand { get; set; }

        /// <summary>
        /// The setters below notify on every assignment, even when the value has not changed.
        /// </summary>
        public double UploadProgress
        {
            get { return _uploadProgress; }
            set { _uploadProgress = value; OnPropertyChanged(nameof(UploadProgress)); }
        }

        public bool Uploading
        {
            get { return _uploading; }
            set { _uploading = value; OnPropertyChanged(nameof(Uploading)); }
        }

        public bool SendingFeedback
        {
            get { return _sendingFeedback; }
            set { _sendingFeedback = value; OnPropertyChanged(nameof(SendingFeedback)); }
        }

        public string FeedbackText
        {
            get { return _feedbackText; }
            set { _feedbackText = value; OnPropertyChanged(nameof(FeedbackText)); }
        }

        public string SubjectText
        {
            get { return _subjectText; }
            set { _subjectText = value; OnPropertyChanged(nameof(SubjectText)); }
        }

        public string FeedbackHeaderText
        {
            get { return _feedbackHeaderText; }
            set { _feedbackHeaderText = value; OnPropertyChanged(nameof(FeedbackHeaderText)); }
        }
    }
}
