/*
 * Popup that shows an embedded browser at Url. Cancelling or closing hides the popup and the
 * browser and cancels the CancellationTokenSource held in CancelationToken, without firing any
 * state-machine trigger.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Client.ViewModel.Popups;

public class BrowserPopupViewModel : BasePopupViewModel
{
	private bool _showBrowser;
	private string _url;

	public CancellationTokenSource CancelationToken { get; set; }

	public BrowserPopupViewModel(ILogger logger, InstallerStateMachine installerMachine) : base(logger, installerMachine)
	{
		PopupDisplayed = false;

		// Replaces the base cancel command, so cancelling here ignores AllowCancel and does not go
		// through CloseAsync's trigger.
		CancelPopupCommand = new AsyncCommand(async () =>
		{
			await CancelAsync();
		});
	}

	public bool ShowBrowser
	{
		get => _showBrowser;
		set
		{
			_showBrowser = value;
			OnPropertyChanged(nameof(ShowBrowser));
		}
	}

	public string Url
	{
		get => _url;
		set
		{
			_url = value;
			OnPropertyChanged(nameof(Url));
		}
	}

	public override void ShowPopup(bool allowCancel = true)
	{
		AllowCancel = allowCancel;
		PopupDisplayed = true;
	}

	/// <summary>
	/// Any trigger passed in is ignored; closing behaves exactly like cancelling.
	/// </summary>
	internal override async Task CloseAsync(InstallerTriggers? nextTrigger = null)
	{
		await CancelAsync();
	}

	private async Task CancelAsync()
	{
		PopupDisplayed = false;
		ShowBrowser = false;

		// CancelationToken must be assigned before this runs.
		await CancelationToken.CancelAsync();
	}
}
