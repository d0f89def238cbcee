/*
 * Popup that offers two actions. One opens the application download link from WeblinkCollection in
 * the default handler. The other closes the popup, firing the trigger stored by ShowPopup and then
 * clearing it.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Installer.Client.Core;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.Client.ViewModel.Popups;

public class UpdateErrorPopupViewModel : BasePopupViewModel
{
	public UpdateErrorPopupViewModel(ILogger logger, InstallerStateMachine installerMachine, WeblinkCollection webLinks) : base(logger, installerMachine)
	{
		_webLinks = webLinks ?? throw new ArgumentNullException(nameof(webLinks));
		CloseApplicationCommand = new AsyncCommand(async () =>
		{
			// With no trigger stored, CloseAsync fires Idle. The trigger is cleared after firing,
			// so a later opening does not reuse it.
			await CloseAsync(CloseAppTrigger);
			CloseAppTrigger = null;
		});
		OpenUpdateLinkCommand = new AsyncCommand(() =>
		{
			using var process = new Process();
			process.StartInfo.UseShellExecute = true;
			process.StartInfo.FileName = _webLinks.DownloadAppLink;
			process.Start();

			return Task.CompletedTask;
		});
	}

	private InstallerTriggers? _closeAppTrigger;
	private WeblinkCollection _webLinks;

	public InstallerTriggers? CloseAppTrigger
	{
		get => _closeAppTrigger;
		set
		{
			_closeAppTrigger = value;
			OnPropertyChanged(nameof(CloseAppTrigger));
		}
	}

	public ICommand CloseApplicationCommand { get; set; }
	public ICommand OpenUpdateLinkCommand { get; set; }

	/// <summary>
	/// Leaves AllowCancel as it was, which is true unless it was changed earlier.
	/// </summary>
	public void ShowPopup(InstallerTriggers? closeAppTrigger)
	{
		CloseAppTrigger = closeAppTrigger;
		PopupDisplayed = true;
	}
}
