/*
 * Popup that collects feedback text and sends it through ReportFactory, showing upload progress on
 * the shared BaseFeedbackViewModel. The constructor clears the text and sets the localized header
 * and subject. A successful send closes the popup through the base CloseAsync, which fires Idle.
 * It then clears the text and the sending flag, so the next opening starts with an empty form.
 */
using EngineeringSoftwareCommon.Feedback.Core.ViewModel;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Installer.Client.StateMachine;
using Installer.Client.TicketReport;
using Ninject.Extensions.Logging;
using System;
using System.Threading;
using System.Windows.Input;

namespace Installer.Client.ViewModel.Popups;

public class FeedbackPopupViewModel : BasePopupViewModel
{
	public FeedbackPopupViewModel(BaseFeedbackViewModel baseFeedbackViewModel,
		ReportFactory reportFactory,
		ILogger logger, InstallerStateMachine installerMachine) : base(logger, installerMachine)
	{
		BaseFeedbackViewModel = baseFeedbackViewModel ?? throw new ArgumentNullException(nameof(baseFeedbackViewModel));
		_reportFactory = reportFactory ?? throw new ArgumentNullException(nameof(reportFactory));

		BaseFeedbackViewModel.FeedbackText = string.Empty;
		BaseFeedbackViewModel.FeedbackHeaderText = EngineeringSoftwareCommon.i18n.Resource.prompt_feedback_header;
		BaseFeedbackViewModel.SubjectText = EngineeringSoftwareCommon.i18n.Resource.prompt_feedback_subjecttext;

		// Does nothing for empty text or while a send is running; SendingFeedback is the guard
		// that stops a second click from submitting twice.
		SendReportCommand = new AsyncCommand(async () =>
		{
			if (!string.IsNullOrEmpty(BaseFeedbackViewModel.FeedbackText) && !BaseFeedbackViewModel.SendingFeedback)
			{
				BaseFeedbackViewModel.SendingFeedback = true;

				// Progress callback: the first status switches Uploading on, and each status
				// updates the shown percentage.
				var reportingAction = new EngineeringSoftwareCommon.Feedback.FeedbackApiClient.UploadStatusAction(status =>
				{
					BaseFeedbackViewModel.Uploading = true;
					BaseFeedbackViewModel.UploadProgress = status.Percentage;
				});

				// The token comes from a new source that nothing else holds, so nothing in this
				// class can cancel the upload.
				await _reportFactory.ReportInformationAsync(BaseFeedbackViewModel.FeedbackText, BaseFeedbackViewModel.SubjectText, reportingAction, new CancellationTokenSource().Token);

				// The form is reset only after the report call and the close have both completed.
				await CloseAsync();

				BaseFeedbackViewModel.FeedbackText = string.Empty;
				BaseFeedbackViewModel.SendingFeedback = false;
			}
		});
	}

	public ICommand SendReportCommand { get; set; }
	private BaseFeedbackViewModel _baseFeedbackViewModel;
	private readonly ReportFactory _reportFactory;

	public BaseFeedbackViewModel BaseFeedbackViewModel
	{
		get => _baseFeedbackViewModel;
		set
		{
			_baseFeedbackViewModel = value;
			OnPropertyChanged(nameof(BaseFeedbackViewModel));
		}
	}

	/// <summary>
	/// Defaults to not cancellable, unlike the base default of true.
	/// </summary>
	public override void ShowPopup(bool allowCancel = false)
	{
		AllowCancel = allowCancel;
		PopupDisplayed = true;
	}
}
