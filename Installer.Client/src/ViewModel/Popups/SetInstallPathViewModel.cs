/*
 * Popup for choosing the install directory. ShowPopup preloads the stored directory. When none is
 * stored, it uses a default under Program Files and makes the popup impossible to cancel. The user
 * can browse with the Windows folder picker. Confirming turns a bare drive root into a folder
 * under that root, asks DirectoryAccessGrant for access, stores the directory and fires Idle.
 * Failures fire the machine's error trigger with a message and SelectInstallDir as the follow-up
 * trigger.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Installer.Client.Core.WindowsSecurity;
using Installer.Client.Services.Installation;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Path = System.IO.Path;

namespace Installer.Client.ViewModel.Popups;

public class SetInstallPathViewModel : BasePopupViewModel
{
	private readonly IInstallationService _installationService;
	private readonly Configuration _configuration;
	private readonly string _defaultInstallationFolderName;
	private readonly StaticImageDictionary _staticImages;
	private readonly DirectoryAccessGrant _directoryAccessGrant;
	private readonly string _previewPath;
	private readonly string _programFolder;

	public SetInstallPathViewModel(ILogger logger, InstallerStateMachine installerMachine,
		IInstallationService installationService, Configuration configuration, StaticImageDictionary staticImages,
		DirectoryAccessGrant directoryAccessGrant) : base(logger, installerMachine)
	{
		_installationService = installationService ?? throw new ArgumentNullException(nameof(installationService));
		_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		_staticImages = staticImages ?? throw new ArgumentNullException(nameof(staticImages));
		_directoryAccessGrant = directoryAccessGrant;
		// The defaultInstallationFolderName app setting must exist, or reading its Value throws
		// here.
		_defaultInstallationFolderName = _configuration.AppSettings.Settings["defaultInstallationFolderName"].Value;

		UacImageSource = _staticImages[StatusImagePaths.Uac];

		_programFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
		// Default target: the Program Files folder with the configured folder name appended.
		_previewPath = Path.Combine(_programFolder, _defaultInstallationFolderName);

		InstallDirSelectedCommand = new AsyncCommand(async () =>
		{
			// The wait cursor spans the access check and the storing step, and is reset after both
			// catch blocks.
			Mouse.OverrideCursor = Cursors.Wait;
			// Path.GetPathRoot("D:\\") returns "D:\\", equal to the input, so the configured
			// folder name is appended; for "D:\\Apps" the root differs and the path is kept as
			// chosen.
			if (Path.GetPathRoot(InstallationBasePath) == InstallationBasePath) // in case user has selected C:/, D:/, etc.
			{
				InstallationBasePath = Path.Combine(InstallationBasePath, _defaultInstallationFolderName);
			}

			try
			{
				// If access is not granted, nothing is stored and the popup stays open.
				if (_directoryAccessGrant.GrantAccess(InstallationBasePath))
				{
					await _installationService.SetInstallDirAsync(InstallationBasePath);
					await CloseAsync(InstallerTriggers.Idle);
				}
			}
			catch (UnauthorizedAccessException e)
			{
				// The exception text is placed into the localized admin-rights message, and
				// SelectInstallDir is given as the trigger to follow the error.
				await InstallerMachine.FireAsync(InstallerMachine.ErrorTrigger,
					new Core.Installing.Data.Result.InstallationResult(string.Format(
						Installer.i18n.Resources.error_admin_rights, e.Message)), InstallerTriggers.SelectInstallDir);
			}
			catch (Exception e)
			{
				await InstallerMachine.FireAsync(InstallerMachine.ErrorTrigger,
					new Core.Installing.Data.Result.InstallationResult(e.Message), InstallerTriggers.SelectInstallDir);
			}
			Mouse.OverrideCursor = null;
		});

		PickInstallDirCommand = new AsyncCommand(async () =>
		{
			await PickAFolderUwpAsync();
		});
	}

	private async Task PickAFolderUwpAsync()
	{
		var oldPath = InstallationBasePath;
		var folderPicker = new FolderPicker { SuggestedStartLocation = PickerLocationId.ComputerFolder };
		folderPicker.FileTypeFilter.Add("*");
		folderPicker.ViewMode = PickerViewMode.List;

		// A desktop process must tie a WinRT picker to a window handle before showing it; here
		// that is the main WPF window.
		var mainWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
		InitializeWithWindow.Initialize(folderPicker, mainWindowHandle);

		var folder = await folderPicker.PickSingleFolderAsync();

		// A cancelled pick returns null, and the previous path is kept.
		if (folder != null)
		{
			InstallationBasePath = folder.Path;
		}
		else
		{
			InstallationBasePath = oldPath;
		}
	}

	private bool _needUac;
	private bool _showInstallDirPopup;
	private string _installationBasePath;

	public BitmapSource UacImageSource { get; private set; }
	public ICommand InstallDirSelectedCommand { get; set; }
	public ICommand PickInstallDirCommand { get; set; }

	public bool NeedsUac
	{
		get => _needUac;
		private set
		{
			_needUac = value;
			OnPropertyChanged(nameof(NeedsUac));
		}
	}

	public bool ShowInstallDirPopup
	{
		get => _showInstallDirPopup;
		set
		{
			if (value)
			{
				// Recomputed each time the popup is shown; true when the process is not running as
				// admin, so the view can show the UAC image.
				NeedsUac = !DirectoryAccessGrant.IsAdmin;
			}

			_showInstallDirPopup = value;
			OnPropertyChanged(nameof(ShowInstallDirPopup));
		}
	}

	public string InstallationBasePath
	{
		get => _installationBasePath;
		set
		{
			_installationBasePath = value;
			OnPropertyChanged(nameof(InstallationBasePath));
		}
	}

	/// <summary>
	/// The allowCancel argument is not used: cancelling is allowed only when an install directory
	/// is already stored.
	/// </summary>
	public override void ShowPopup(bool allowCancel = false)
	{
		InstallationBasePath = _installationService.GetInstallDir();
		if (string.IsNullOrEmpty(InstallationBasePath))
		{
			InstallationBasePath = _previewPath;
			AllowCancel = false;
		}
		else
		{
			AllowCancel = true;
		}

		PopupDisplayed = true;
		ShowInstallDirPopup = true;
	}
}
