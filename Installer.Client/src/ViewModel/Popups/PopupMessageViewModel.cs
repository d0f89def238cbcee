/*
 * General message popup whose title, icon, message, button texts and accept trigger are set
 * through the ShowPopup overloads. When no title is given, or the title is null, it comes from the
 * installer machine's current state. The icon always comes from that state. The overloads that
 * take a trigger store it first, then chain into the title-less or the titled form. Both of those
 * end in ShowPopupInternal. Accepting closes the popup and fires the stored trigger (Idle if
 * none). It then clears the message, trigger, title and accept text so the next call starts fresh.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using System.Windows.Input;

namespace Installer.Client.ViewModel.Popups;

public class PopupMessageViewModel : BasePopupViewModel
{
	public PopupMessageViewModel(ILogger logger, InstallerStateMachine installerMachine) : base(logger, installerMachine)
	{
		// Accept does not check AllowCancel, unlike the inherited cancel command.
		AcceptPopupCommand = new AsyncCommand(async () =>
		{
			Message = null;
			// The stored trigger is cleared only after CloseAsync has fired it. Setting Title to
			// null below makes the setter store the title for the state reached after the
			// transition.
			await CloseAsync(AcceptButtonStateTrigger);
			AcceptButtonStateTrigger = null;
			Title = null;
			AcceptButtonText = null;
		});
	}

	private string _title;
	private string _message;
	private string _acceptButtonText;
	private string _cancelButtonText;
	private InstallerTriggers? _acceptButtonStateTrigger;

	private string _iconPath;

	public string Message
	{
		get => _message;
		set
		{
			_message = value;
			OnPropertyChanged(nameof(Message));
		}
	}

	public string Title
	{
		get => _title;
		set
		{
			// A null value falls back to the state-based title; for example, while the machine is
			// in Failing the title becomes "Error".
			_title = value ?? GetTitleForCurrentState();
			OnPropertyChanged(nameof(Title));
		}
	}

	public string AcceptButtonText
	{
		get
		{
			// Null or empty falls back to the localized OK text, so setting this to null restores
			// the default label.
			return string.IsNullOrEmpty(_acceptButtonText)
				? Installer.i18n.Resources.button_ok
				: _acceptButtonText;
		}
		set
		{
			_acceptButtonText = value;
			OnPropertyChanged(nameof(AcceptButtonText));
		}
	}

	public string CancelButtonText
	{
		get
		{
			return string.IsNullOrEmpty(_cancelButtonText)
				? Installer.i18n.Resources.button_cancel
				: _cancelButtonText;
		}
		set
		{
			_cancelButtonText = value;
			OnPropertyChanged(nameof(CancelButtonText));
		}
	}

	public InstallerTriggers? AcceptButtonStateTrigger
	{
		get => _acceptButtonStateTrigger;
		set
		{
			_acceptButtonStateTrigger = value;
			OnPropertyChanged(nameof(AcceptButtonStateTrigger));
		}
	}

	public string IconPath
	{
		get => _iconPath;
		set
		{
			_iconPath = value;
			OnPropertyChanged(nameof(IconPath));
		}
	}

	public ICommand AcceptPopupCommand { get; set; }

	/// <summary>
	/// Uses the state-based title and keeps whatever accept trigger and button text are already
	/// stored.
	/// </summary>
	public void ShowPopup(string message, bool allowCancel = true)
	{
		Title = GetTitleForCurrentState();
		ShowPopupInternal(message, allowCancel);
	}

	public void ShowPopup(string title, string message, string acceptButtonName, InstallerTriggers? acceptButtonStateTrigger, bool allowCancel = true)
	{
		// A null or empty acceptButtonName leaves the button showing the default OK text.
		AcceptButtonText = acceptButtonName;
		AcceptButtonStateTrigger = acceptButtonStateTrigger;

		ShowPopup(title, message, allowCancel);
	}

	public void ShowPopup(string message, InstallerTriggers? acceptButtonStateTrigger, bool allowCancel = true)
	{
		AcceptButtonStateTrigger = acceptButtonStateTrigger;
		ShowPopup(message, allowCancel);
	}

	public void ShowPopup(string title, string message, bool allowCancel = true)
	{
		Title = title;
		ShowPopupInternal(message, allowCancel);
	}

	public void ShowPopup(string title, string message, InstallerTriggers? acceptButtonStateTrigger, bool allowCancel = true)
	{
		AcceptButtonStateTrigger = acceptButtonStateTrigger;
		ShowPopup(title, message, allowCancel);
	}

	/// <summary>
	/// The icon is picked from the machine state at the moment of the call, not when the popup is
	/// accepted.
	/// </summary>
	private void ShowPopupInternal(string message, bool allowCancel)
	{
		IconPath = GetIconPathForCurrentState();

		Message = message;
		AllowCancel = allowCancel;
		PopupDisplayed = true;
	}

	/// <summary>
	/// Only RequestingUninstallation and Canceling map to Alert, and Succeeding, Failing and
	/// UpdatingApplication get their own icons; every other state, listed or not, shows Update.
	/// </summary>
	private string GetIconPathForCurrentState()
	{
		return InstallerMachine.State switch
		{
			InstallerStates.SelectingInstallDir => StatusImagePaths.Update,
			InstallerStates.Idling => StatusImagePaths.Update,
			InstallerStates.Installing => StatusImagePaths.Update,
			InstallerStates.Uninstalling => StatusImagePaths.Update,
			InstallerStates.RequestingUninstallation => StatusImagePaths.Alert,
			InstallerStates.Starting => StatusImagePaths.Update,
			InstallerStates.Canceling => StatusImagePaths.Alert,
			InstallerStates.Succeeding => StatusImagePaths.Check,
			InstallerStates.Failing => StatusImagePaths.Error,
			InstallerStates.UpdatingApplication => StatusImagePaths.NewUpdate,
			_ => StatusImagePaths.Update
		};
	}

	private string GetTitleForCurrentState()
	{
		return InstallerMachine.State switch
		{
			InstallerStates.Canceling => "Canceled",
			InstallerStates.Failing => "Error",
			_ => "Info"
		};
	}
}
