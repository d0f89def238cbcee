/*
 * Content control that exposes an enable flag and the command that opens the feedback popup, both
 * as bindable dependency properties. The flag starts at false and the command as null. The class
 * itself runs neither.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public partial class FeedbackButton : ContentControl
    {
        private static DependencyProperty _feedbackEnabled = DependencyProperty.Register(nameof(FeedbackEnabled), typeof(bool), typeof(FeedbackButton));

        public bool FeedbackEnabled
        {
            get => (bool)GetValue(_feedbackEnabled);
            set
            {
                base.SetValue(_feedbackEnabled, value);
            }
        }

        /// <summary>
        /// Null until bound or set; while null, the control has no action to run.
        /// </summary>
        private static DependencyProperty _showFeedbackPopupCommand = DependencyProperty.Register(nameof(ShowFeedbackPopupCommand), typeof(ICommand), typeof(FeedbackButton));

        public ICommand ShowFeedbackPopupCommand
        {
            get => (ICommand)GetValue(_showFeedbackPopupCommand);
            set
            {
                base.SetValue(_showFeedbackPopupCommand, value);
            }
        }

        public FeedbackButton()
        {
            InitializeComponent();
        }
    }
}
