/*
 * Base for the installer's popups. It tracks whether a popup is shown and whether the user may
 * cancel it. Closing hides the popup and fires a trigger on the shared installer state machine.
 * The cancel command goes through ClosePopupAsync, which does nothing while AllowCancel is false.
 * Subclasses override ShowPopup to fill their own fields and may replace CloseAsync or the cancel
 * command.
 */
using EngineeringSoftwareCommon.WpfStyles.Base;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.Client.ViewModel.Popups;

public class BasePopupViewModel : BaseViewModel
{
	public BasePopupViewModel(ILogger logger, InstallerStateMachine installerMachine)
	{
		Logger = logger ?? throw new ArgumentNullException(nameof(logger));
		InstallerMachine = installerMachine ?? throw new ArgumentNullException(nameof(installerMachine));

		AllowCancel = true;

		CancelPopupCommand = new AsyncCommand(async () =>
		{
			await ClosePopupAsync();
		});
	}

	private bool _popupDisplayed;
	public InstallerStateMachine InstallerMachine { get; set; }

	public ILogger Logger { get; set; }

	public ICommand CancelPopupCommand { get; set; }

	public bool PopupDisplayed
	{
		get => _popupDisplayed;
		set
		{
			_popupDisplayed = value;
			OnPropertyChanged(nameof(PopupDisplayed));
		}
	}

	private bool _allowCancel;
	public bool AllowCancel
	{
		get => _allowCancel;
		set
		{
			_allowCancel = value;
			OnPropertyChanged(nameof(AllowCancel));
		}
	}
	
	/// <summary>
	/// This is the cancel path, so a popup opened with AllowCancel false stays open when the user
	/// tries to cancel it.
	/// </summary>
	public async Task ClosePopupAsync()
	{
		if (AllowCancel)
		{
			await CloseAsync();
		}
	}

	public virtual void ShowPopup(bool allowCancel = true)
	{

	}

	/// <summary>
	/// Hides the popup before firing, so PopupDisplayed is already false if the transition throws.
	/// With no trigger given, Idle is both logged and fired.
	/// </summary>
	internal virtual async Task CloseAsync(InstallerTriggers? nextTrigger = null)
	{
		PopupDisplayed = false;
		Logger.Info($"trigger {nextTrigger.GetValueOrDefault(InstallerTriggers.Idle)} from {InstallerMachine.State}.");

		await InstallerMachine.FireAsync(nextTrigger.GetValueOrDefault(InstallerTriggers.Idle));
	}
}
