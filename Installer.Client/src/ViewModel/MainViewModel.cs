/*
 * Runs the installer client's main window. It holds the bindable state (signed-in user, news,
 * package sections, hint text, popups, tray menu) and reacts to an injected installer state
 * machine. InitializeAsync runs once after construction: it signs in or loads installed packages,
 * builds the tray menu, attaches entry actions to the machine states through
 * ConfigurateMachineActions, starts a recurring update check and fires the first trigger. Those
 * entry actions call the package repository to install, uninstall or start packages, then fire the
 * next trigger, which is usually Idle or SelectSubPackage depending on whether the sub-package
 * popup is open. Commands built in SetCommands are the UI entry points and mostly fire triggers or
 * re-query the repository. The field _cancellationTokenSource is shared by all long-running calls
 * and is replaced before each new operation, so a cancel reaches whichever operation started last.
 */
#region

using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EngineeringSoftwareCommon.GroupIdentityClient;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using EngineeringSoftwareCommon.Wpf.Identity.ViewModel;
using EngineeringSoftwareCommon.Wpf.Themes.ViewModel;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Hardcodet.Wpf.TaskbarNotification;
using Installer.Client.Core.ApplicationStorage.PersistentModels;
using Installer.Client.Core.ViewModel.Installation;
using Installer.Client.PackageManagement;
using Installer.Client.Services.Installation;
using Installer.Client.Services.Persistence;
using Installer.Client.Services.Tracking;
using Installer.Client.StartMenu.ViewModel.SettingButton;
using Installer.Client.StateMachine;
using Installer.Client.Core;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.Taskbar;
using Installer.Client.ViewModel.Installation;
using Installer.Client.ViewModel.News;
using Installer.Client.ViewModel.Popups;
using Installer.Core;
using Installer.Core.DTO;
using Ninject.Extensions.Logging;
using Stateless;

#endregion

namespace Installer.Client.ViewModel;

public class MainViewModel : EngineeringSoftwareCommon.WpfStyles.Base.BaseViewModel, IDisposable
{
    /// <summary>
    /// The popups whose PopupDisplayed flags make up PopupDisplayed and which CancelPopupCommand
    /// closes. UpdateErrorPopupViewModel is not in this list, so it neither counts as an open popup
    /// nor is closed by that command.
    /// </summary>
    private readonly List<BasePopupViewModel> _popups;
    private readonly ILogger _logger;
    private readonly IInstallationService _installationService;
    private readonly UserService _userService;
    private readonly IPersistentStorageService _persistentStorageService;
    private readonly InstallableVersionPackageRepository _packageRepository;
    private readonly NewsRepository _newsRepository;
    private readonly StaticImageDictionary _staticImages;
    private readonly System.Configuration.Configuration _configuration;
    private readonly ITrackingService _trackingService;
    /// <summary>
    /// Path of the file HideCommand writes the main window handle into. It is built in the
    /// constructor from the common application data folder and two app settings.
    /// </summary>
    private readonly string _windowHandleFile;
    private readonly WeblinkCollection _webLinks;
    private readonly AppPackageUpdater _appPackageUpdater;
    private readonly TaskBarContextMenuFactory _taskBarContextMenuFactory;
    /// <summary>
    /// Token source for the current long-running operation. It is reassigned before each install,
    /// uninstall, login or refresh, so cancelling it reaches the most recent one. It is null after
    /// CancelOperation until the next operation creates a new one.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private string? _installerVersion;
        
    /// <summary>
    /// Kept apart from the shared source, so cancelling a user operation does not stop the periodic
    /// update check.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSourceRecurringTask;
    /// <summary>
    /// Persisted client settings. A null User routes startup and login into EditPrivacy. The field
    /// is reloaded from storage at several points, which replaces any in-memory changes that were
    /// not saved.
    /// </summary>
    private InstallerClientDataDto? _data;
        
    private IEnumerable<NewsFeedViewModel>? _newsFeed;
    private EngineeringSoftwareCommon.Wpf.Identity.UserInformation? _userInformation;
    private bool _updateAvailable;
    private bool _needUac;
    private bool _installablePackagesToDisplay;
    private ObservableCollection<InstallableVersionPackageViewModel>? _installableVersionPackages;
    private BitmapSource? _busyImageSource;
    private string? _hintText;
    private bool _queryVersions;
    private Collection<System.Windows.Controls.Control>? _menuItems;
    private bool _disposedValue;
    private bool _showConfigMenu;
    private bool _connectionInterrupted;
    private long? _selectedSectionId;
    private ObservableCollection<PackageSection>? _sections;
    private List<SettingButtonViewModel>? _displayedInSettings;
    private string? _applicationName;
    private bool _showBrowser;
    private bool _showLoginButton;
    /// <summary>
    /// Starts true and is cleared at the first hide, so the running-in-background balloon appears
    /// once per instance.
    /// </summary>
    private bool _showRunningInBackgroundNotification = true;

    public MainViewModel(ThemeViewModel themeViewModel,
        IInstallationService installationService,
        UserService userService,
        IPersistentStorageService persistentStorageService,
        ILogger logger,
        AppPackageUpdater appPackageUpdater,
        PopupMessageViewModel popupMessageViewModel,
        BrowserPopupViewModel browserViewModel,
        SetInstallPathViewModel setInstallPathViewModel,
        PrivacyPopupViewModel privacyPopupViewModel,
        FeedbackPopupViewModel feedbackPopupViewModel,
        SubPackageSelectionViewModel subPackageSelectionViewModel,
        System.Configuration.Configuration configuration,
        InstallerStateMachine installerMachine,
        StaticImageDictionary staticImages,
        ITrackingService trackingService,
        TaskBarContextMenuFactory taskBarContextMenuFactory,
        NewsRepository newsRepository,
        InstallableVersionPackageRepository installableVesionPackageRepository,
        WeblinkCollection webLinks,
        UpdateErrorPopupViewModel updateErrorPopupViewModel,
        IdentityViewModel identityViewModel)
    {
        // Every dependency except themeViewModel, configuration and installerMachine is
        // null-checked, and a missing one throws ArgumentNullException.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _newsRepository = newsRepository ?? throw new ArgumentNullException(nameof(newsRepository));
        _installationService = installationService ?? throw new ArgumentNullException(nameof(installationService));
        _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        _persistentStorageService = persistentStorageService ?? throw new ArgumentNullException(nameof(persistentStorageService));
        _staticImages = staticImages ?? throw new ArgumentNullException(nameof(staticImages));
        _trackingService = trackingService ?? throw new ArgumentNullException(nameof(trackingService));
        _taskBarContextMenuFactory = taskBarContextMenuFactory ?? throw new ArgumentNullException(nameof(taskBarContextMenuFactory));
        _packageRepository = installableVesionPackageRepository ?? throw new ArgumentNullException(nameof(installableVesionPackageRepository));
        _appPackageUpdater = appPackageUpdater ?? throw new ArgumentNullException(nameof(appPackageUpdater));
        _webLinks = webLinks ?? throw new ArgumentNullException(nameof(webLinks));
        PopupMessageViewModel = popupMessageViewModel ?? throw new ArgumentNullException(nameof(popupMessageViewModel));
        BrowserPopupViewModel = browserViewModel ?? throw new ArgumentNullException(nameof(browserViewModel));
        PrivacyPopupViewModel = privacyPopupViewModel ?? throw new ArgumentNullException(nameof(privacyPopupViewModel));
        SetInstallPathViewModel = setInstallPathViewModel ?? throw new ArgumentNullException(nameof(setInstallPathViewModel));
        FeedbackPopupViewModel = feedbackPopupViewModel ?? throw new ArgumentNullException(nameof(feedbackPopupViewModel));
        SubPackageSelectionViewModel = subPackageSelectionViewModel ?? throw new ArgumentNullException(nameof(subPackageSelectionViewModel));
        UpdateErrorPopupViewModel = updateErrorPopupViewModel?? throw new ArgumentNullException(nameof(updateErrorPopupViewModel));
        IdentityViewModel = identityViewModel?? throw new ArgumentNullException(nameof(identityViewModel));

        // Built after the popup properties are assigned, so the list holds the checked instances.
        _popups =
        [
            BrowserPopupViewModel, PopupMessageViewModel, PrivacyPopupViewModel, SetInstallPathViewModel, FeedbackPopupViewModel,
            SubPackageSelectionViewModel
        ];
        _configuration = configuration;
        // Loaded before anything sets UserInformation, because that setter writes the user id into
        // _data and saves it.
        _data = _persistentStorageService.LoadMainApplicationsSettings();
        // Example: with installerFolderPath set to Installer and currentWindowsHandlerFileName set
        // to handle.txt, the result is CommonApplicationData\Installer\handle.txt. A missing key
        // makes the indexer return null, and reading Value then throws NullReferenceException.
        _windowHandleFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            _configuration.AppSettings.Settings["installerFolderPath"].Value!), _configuration.AppSettings.Settings["currentWindowsHandlerFileName"].Value!);
        // The machine is only stored here. Its entry actions are attached later by
        // ConfigurateMachineActions, called from InitializeAsync.
        Machine = installerMachine;
        OnPropertyChanged(nameof(Machine));

        // Creates the commands before the view binds to them. SetCommands also assigns
        // IdentityViewModel.LogoutEvent.
        SetCommands();

        BusyImageSource = _staticImages[StatusImagePaths.LoadingIndicator];
        UacImageSource = _staticImages[StatusImagePaths.Uac];
        // The null-forgiving Version assumes the executing assembly carries a version number.
        InstallerVersion = Assembly.GetExecutingAssembly().GetName().Version!.ToString();
        ThemeViewModel = themeViewModel;
    }

    public ThemeViewModel ThemeViewModel { get; set; }

    public FeedbackPopupViewModel FeedbackPopupViewModel { get; set; }
    public SubPackageSelectionViewModel SubPackageSelectionViewModel { get; set; }
    public UpdateErrorPopupViewModel UpdateErrorPopupViewModel { get; set; }
    public SetInstallPathViewModel SetInstallPathViewModel { get; set; }
    public PopupMessageViewModel PopupMessageViewModel { get; set; }
    public BrowserPopupViewModel BrowserPopupViewModel { get; set; }
    public IdentityViewModel IdentityViewModel { get; set; }
    public PrivacyPopupViewModel PrivacyPopupViewModel { get; set; }
    /// <summary>
    /// Read through the installation service on every access, so it reflects directory changes
    /// without raising a notification. Null or empty means no install directory is set, and
    /// EditingPrivacy then picks SelectInstallDir as the next trigger.
    /// </summary>
    public string? InstallationBasePath => _installationService.GetInstallDir();
    public InstallerStateMachine Machine { get; set; }
    public ICommand? OpenNewsHyperlinkCommand { get; set; }
    public ICommand? OpenFaqHyperlinkCommand { get; set; }
    public ICommand? QueryVersionCommand { get; set; }
    public ICommand? DeleteCommand { get; set; }
    public ICommand? InstallDirSelectedCommand { get; set; }
    public ICommand? SelectInstallDirCommand { get; set; }
    public ICommand? ShowConfigMenuCommand { get; set; }
    public ICommand? LoginCommand { get; set; }
    public ICommand? HideCommand { get; set; }
    public ICommand? CloseCommand { get; set; }
    public ICommand? OpenDisclaimerCommand { get; set; }
    public ICommand? InstallDirCommand { get; set; }
    public ICommand? PickInstallDirCommand { get; set; }
    public ICommand? ShowUserInformationCommand { get; set; }
    public ICommand? CancelReportCommand { get; set; }
    public ICommand? ShowFeedbackPopupCommand { get; set; }
    public ICommand? AcceptPopupCommand { get; set; }
    public ICommand? ShowSectionCommand { get; set; }
    public ICommand? ShowMobileCommand { get; set; }
    public ICommand? ShowUICommand { get; set; }
    public ICommand? CheckForUpdatesCommand { get; set; }
    public ICommand? ShowPrivacyDataPopupCommand { get; set; }
    public ICommand? CancelPopupCommand { get; set; }
    public ICommand? CancellationCommand { get; set; }

    public string? ApplicationName
    {
        // Falls back to the displayName app setting until a value is set. Setting null brings the
        // fallback back.
        get => _applicationName ?? _configuration.AppSettings.Settings["displayName"].Value;
        set
        {
            _applicationName = value;
            OnPropertyChanged(nameof(ApplicationName));
        }
    } 

    public bool ConnectionInterrupted
    {
        get => _connectionInterrupted;
        set
        {
            // A value is accepted only while idling. In any other state the assignment is dropped
            // without notification, so setting it from the InstallableVersionPackages setter
            // during an operation has no effect.
            if (Machine.State == InstallerStates.Idling)
            {
                _connectionInterrupted = value;
                OnPropertyChanged(nameof(ConnectionInterrupted));
            }
        }
    }

    public string? InstallerVersion
    {
        get => _installerVersion;
        set
        {
            _installerVersion = value;
            OnPropertyChanged(nameof(InstallerVersion));
        }
    }

    public ObservableCollection<PackageSection>? Sections
    {
        get => _sections;
        set
        {
            _sections = value;
            OnPropertyChanged(nameof(Sections));
        }
    }

    public IEnumerable<NewsFeedViewModel>? NewsFeed
    {
        get => _newsFeed;
        set
        {
            _newsFeed = value;
            OnPropertyChanged(nameof(NewsFeed));
        }
    }

    /// <summary>
    /// Assigning a user drives the login-dependent state: login button visibility, the repository
    /// reset, the telemetry id, the identity view and the persisted user id.
    /// </summary>
    public EngineeringSoftwareCommon.Wpf.Identity.UserInformation? UserInformation
    {
        get => _userInformation;
        set
        {
            _userInformation = value;
            // A null value (logged out) shows the login button, calls ResetPackages on the
            // repository and asks the view to re-read the package list and hint text.
            if (_userInformation == null)
            {
                ShowLoginButton = true;
                _packageRepository.ResetPackages();
                OnPropertyChanged(nameof(InstallableVersionPackages));
                OnPropertyChanged(nameof(HintText));
            }
            else
            {
                ShowLoginButton = false;
                // A user without pictures gets the default small and medium user images.
                _userInformation.PictureXS ??= StatusImagePaths.UserSmall;
                _userInformation.PictureS ??= StatusImagePaths.UserMedium;
            }
            // Receives null when logged out.
            _trackingService.SetTelemetryId(_userInformation?.Id);
            IdentityViewModel.UserInformation = value;
            // The id is saved only when settings exist, they hold a User entry and the new user
            // has an id.
            if(_data is not null && _data.User is not null && _userInformation is not null && _userInformation.Id is not null)
            {
                _data.User.UserId = _userInformation.Id;
                _persistentStorageService.SaveMainApplicationsSettings(_data);
            }
            OnPropertyChanged(nameof(UserInformation));
        }
    }

    public bool UpdateAvailable
    {
        get => _updateAvailable;
        set
        {
            _updateAvailable = value;
            // The display runs through the dispatcher, so DisplayUpdateAsync touches the window on
            // the UI thread even when the recurring check sets this. Setting false only raises the
            // notification.
            if (value)
            {
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    await DisplayUpdateAsync();
                });
            }
            OnPropertyChanged(nameof(UpdateAvailable));
        }
    }

    public bool ShowConfigMenu {
        get => _showConfigMenu;
        set
        {
            // Raises a notification only when the value actually changes.
            if (!_showConfigMenu.Equals(value))
            {
                _showConfigMenu = value;
                OnPropertyChanged(nameof(ShowConfigMenu));
            }
        }
    }
    public bool ShowLoginButton
    {
        get => _showLoginButton;
        // A signed-in user overrides the requested value: the login button is hidden and the
        // browser popup closed. Otherwise the browser popup is shown exactly when the login button
        // is hidden; for example, true shows the button and hides the browser.
        private set {
            if (UserInformation is not null)
            {
                _showLoginButton = false;
                BrowserPopupViewModel.PopupDisplayed = false;
            }
            else
            {
                _showLoginButton = value;
                BrowserPopupViewModel.PopupDisplayed = !_showLoginButton;
            }
            OnPropertyChanged(nameof(ShowLoginButton));
            OnPropertyChanged(nameof(PopupDisplayed));
        }
    }

    /// <summary>
    /// Computed on each read. ShowLoginButton and ShowBrowser announce changes to it after they
    /// change the browser popup.
    /// </summary>
    public bool PopupDisplayed => _popups.Any(p => p.PopupDisplayed);

    public bool NeedsUac
    {
        get => _needUac;
#pragma warning disable CA1822 // Markiere Member als statisch
        private set
#pragma warning restore CA1822 // Markiere Member als statisch
        {
            _needUac = value;
            OnPropertyChanged(nameof(NeedsUac));
        }
    }

    public bool InstallablePackagesToDisplay
    {
        get => _installablePackagesToDisplay;
        private set
        {
            _installablePackagesToDisplay = value;
            OnPropertyChanged(nameof(InstallablePackagesToDisplay));
        }
    }

    public ObservableCollection<InstallableVersionPackageViewModel>? InstallableVersionPackages
    {
        get => _installableVersionPackages;
        set
        {
            _installableVersionPackages = value;

            // True only for a non-null collection with at least one item.
            InstallablePackagesToDisplay = _installableVersionPackages is not null && _installableVersionPackages.Any();

            // Picks the hint when nothing is listed. A logged-out user gets the login hint;
            // otherwise the branches below choose between everything installed, no connection and
            // no hint.
            if (!InstallablePackagesToDisplay)
            {
                if (UserInformation == null)
                    HintText = Installer.i18n.Resources.hint_login;
                else
                {
                    // When some packages are installed and the list holds no software package, the
                    // hint says everything is installed.
                    if (_packageRepository.InstalledInstallableVersionPackages.Any() &&
                        !InstallableVersionPackages.Where(x=>x.PackageInfo.Type == Installer.Core.DTO.PackageType.Software).Any())
                    {
                        HintText = Installer.i18n.Resources.hint_everything_installed;
                    }
                    else
                    {
                        // Getting no sections from the repository is treated as a lost connection.
                        // ConnectionInterrupted only takes the value while idling.
                        if (!_packageRepository.Sections.Any())
                        {
                            HintText = Installer.i18n.Resources.hint_internet_connection;
                            ConnectionInterrupted = true;
                        }
                        else
                        {
                            HintText = null;
                        }
                    }
                }
            }
            else
            {
                // When packages are shown but there are installed packages and no sections, the
                // connection is flagged and HintText keeps its previous value.
                if(_packageRepository.InstalledInstallableVersionPackages.Any() && !_packageRepository.Sections.Any())
                {
                    ConnectionInterrupted = true;
                }
                else
                {
                    ConnectionInterrupted = false;
                    HintText = null;
                }
            }   

            OnPropertyChanged(nameof(InstallableVersionPackages));
        }
    }

    /// <summary>
    /// Stored in the repository rather than here. InstallPackageAsync and StartPackageApplication
    /// take no package argument, so the state actions set this before calling them. Notifying
    /// InstallableVersionPackages lets the item bindings refresh.
    /// </summary>
    public InstallableVersionPackageViewModel CurrentPackage
    {
        get => _packageRepository.CurrentPackage;
        set
        {
            _packageRepository.CurrentPackage = value;
            OnPropertyChanged(nameof(CurrentPackage));
            OnPropertyChanged(nameof(InstallableVersionPackages));
        }
    }

    public BitmapSource BusyImageSource {
        get => _busyImageSource;
        set
        {
            _busyImageSource = value;
            OnPropertyChanged(nameof(BusyImageSource));
        }
    }

    public string? HintText {
        get => _hintText;
        set
        {
            _hintText = value;
            OnPropertyChanged(nameof(HintText));
        }
    }

    /// <summary>
    /// Set once in the constructor from the static image dictionary.
    /// </summary>
    public BitmapSource UacImageSource { get; }

    /// <summary>
    /// True while startup or an update query runs. InitializeAsync and CheckForUpdatesAsync set it
    /// back to false when they finish.
    /// </summary>
    public bool QueryVersions
    {
        get => _queryVersions;
        set
        {
            _queryVersions = value;
            OnPropertyChanged(nameof(QueryVersions));            
        }
    }

    /// <summary>
    /// Tray context menu entries. CreateMenuItemsAsync replaces the whole collection.
    /// </summary>
    public Collection<System.Windows.Controls.Control>? MenuItems
    {
        get => _menuItems; 
        set
        {
            _menuItems = value; 
            OnPropertyChanged(nameof(MenuItems));
        }
    }

    public List<SettingButtonViewModel>? DisplayedInSettings
    {
        get => _displayedInSettings; 
        set
        {
            _displayedInSettings = value; 
            OnPropertyChanged(nameof (DisplayedInSettings));
        }
    }

    /// <summary>
    /// Startup sequence. If the identity lookup or the client update check throws, the exception is
    /// logged and reported to the machine as an error, and the rest of the sequence still runs.
    /// </summary>
    public async Task InitializeAsync()
    {
        QueryVersions = true;

        _logger.Info("Init Mainviewmodel");

        var clientUpdateAvailable = false;

        try
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // The login provider opens the sign-in URL in the browser popup and hands the popup
            // the token source current at that moment, which LoginCommand can cancel. The second
            // callback hides the popup again.
            _userService.BrowserLoginProvider = new BrowserLoginProvider(url =>
            {
                ShowBrowser(true);

                BrowserPopupViewModel.ShowPopup(allowCancel: true);
                BrowserPopupViewModel.Url = url;
                BrowserPopupViewModel.CancelationToken = _cancellationTokenSource;
                return true;
            }, () =>
            {
                ShowBrowser(false);
                return true;
            });
            // May start the browser flow above. The result decides below whether online packages
            // or only installed packages are loaded.
            UserInformation = await _userService.GetIdentityAsync(_cancellationTokenSource.Token);

            _logger.Info("check for client updates");
            var appPackageUpdateResult = await _appPackageUpdater.CheckForUpdatesAsync();

            // Update check failures come back in the result instead of being thrown. The window is
            // shown so the error popup, whose trigger is ForceClose, can be seen.
            if (appPackageUpdateResult.Error is not null)
            {
                Application.Current.MainWindow.Show();
                UpdateErrorPopupViewModel.ShowPopup(InstallerTriggers.ForceClose);
                _logger.ErrorException("Unable to update app.", appPackageUpdateResult.Error);
            }
            
            // Kept until the end of the method, after the machine is configured, because the
            // update popup fires UpdatingApp.
            clientUpdateAvailable = appPackageUpdateResult.UpdateAvailable;

        }
        catch (Exception ex)
        {
            ShowInternetConnectionError(ex);
        }

        // Signed in: news and all installable packages are loaded, and the tray menu is built from
        // all of them.
        if (UserInformation != null)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            NewsFeed = await _newsRepository.GetLatestNewsAsync(_cancellationTokenSource.Token);
            await _packageRepository.LoadInstallableVersionPackagesAsync(_cancellationTokenSource.Token);

            // Without an install directory the tray menu is not built.
            if (_installationService.GetInstallDir() is not null)
            {
                _logger.Info("Create MenuItems");
                await CreateMenuItemsAsync(_packageRepository.AllInstallableVersionPackages);
            }

            ShowFirstSection();
        }
        else
        {
            // Not signed in: the locally installed packages are loaded, and each one's
            // installation status is evaluated against CurrentPackage.
            _logger.Info("Load Packages");
            await _packageRepository.LoadInstalledPackagesAsync();

            _logger.Info("Evaluate InstallationStatus");
            foreach (var package in _packageRepository.InstalledInstallableVersionPackages) 
                await _packageRepository.EvaluateInstallationStatusAsync(package, CurrentPackage);

            OnPropertyChanged(nameof(InstallableVersionPackages));

            if (_installationService.GetInstallDir() is not null)
            {
                _logger.Info("Generate Taskbar");
                await CreateMenuItemsAsync(_packageRepository.InstalledInstallableVersionPackages);
            }
        }

        // Entry actions are attached here, after the initial load. The triggers fired at the end
        // of this method depend on them.
        ConfigurateMachineActions();

        // In a non-idle state the first section is selected now, so the list is populated without
        // waiting for Idling's entry refresh.
        if (Machine.State != InstallerStates.Idling)
        {
            ShowFirstSection();
        }

        // New sources: the shared one for later operations, and the recurring one owned by the
        // periodic check.
        _cancellationTokenSource = new CancellationTokenSource();
        _cancellationTokenSourceRecurringTask = new CancellationTokenSource();
        // The minutes value is multiplied by 60 before it is passed on; for example, 30 becomes
        // 1800. A missing or non-numeric setting starts no periodic check.
        if(int.TryParse(_configuration.AppSettings.Settings["checkForUpdatesIntervalInMinutes"].Value, out var minutes))
        {
            RecurringTask.Run(async () =>
            {
                // Each tick does nothing outside Idling, so packages are not re-queried during an
                // install or while a popup state is active.
                if (Machine.State == InstallerStates.Idling)
                {
                    _logger.Info("check for package update");
                    await CheckForUpdatesAsync(_cancellationTokenSourceRecurringTask.Token);
                }

                await Task.CompletedTask;
            }, minutes * 60, _cancellationTokenSourceRecurringTask.Token);
        }

        // Reloaded because the UserInformation setter may have saved a user id. The decision below
        // reads User from this copy.
        _data = _persistentStorageService.LoadMainApplicationsSettings();

        _logger.Info("Init Mainviewmodel completed");

        QueryVersions = false;

        // Chooses the first trigger in this order: a client update first, then missing stored user
        // data (EditPrivacy), otherwise Idle, which tries a login when no user is known.
        if (clientUpdateAvailable)
        {
            PopupMessageViewModel.ShowPopup(Installer.i18n.Resources.button_update, Installer.i18n.Resources.info_new_app_update, Installer.i18n.Resources.button_install, InstallerTriggers.UpdatingApp, false);
        }
        else if (_data?.User == null)
        {
            await Machine.FireAsync(InstallerTriggers.EditPrivacy);
        }
        else
        {
            await Machine.FireAsync(InstallerTriggers.Idle);
        }
    }

    /// <summary>
    /// Cancels and discards the shared token source, then fires Cancel synchronously. A second call
    /// finds null and only fires the trigger.
    /// </summary>
    public void CancelOperation()
    {
        if (_cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
        }

        Machine.Fire(InstallerTriggers.Cancel);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _disposedValue is set only when disposing is true, so a call with false changes nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSourceRecurringTask?.Dispose();
                _disposedValue = true;
            }
        }
    }

    /// <summary>
    /// Static, so the handler registered by any earlier call is found and detached before the next
    /// balloon. The tray icon therefore carries at most one click handler from this class.
    /// </summary>
    private static RoutedEventHandler? _balloonTipClickedHandler;

    private static void ShowBalloonTip(string message, RoutedEventHandler? clickedEventHandler = null)
    {
        // Looks up the element named TrayIcon in the main window. If it is missing, FindName gives
        // null and the next call throws NullReferenceException.
        var taskBarNotifierIcon = (TaskbarIcon)Application.Current.MainWindow.FindName("TrayIcon");
                                        
        taskBarNotifierIcon.ShowBalloonTip(Installer.i18n.Resources.info_program_name, message, BalloonIcon.Info);
        
        // The old handler is detached before the new one is stored. Passing null leaves the
        // balloon with no click action, as for the background-running tip.
        if (_balloonTipClickedHandler != null)
            taskBarNotifierIcon.TrayBalloonTipClicked -= _balloonTipClickedHandler;
        _balloonTipClickedHandler = clickedEventHandler;
        if (clickedEventHandler != null)
            taskBarNotifierIcon.TrayBalloonTipClicked += clickedEventHandler;

    }

    /// <summary>
    /// Applies the same rule as the ShowLoginButton setter by writing the backing field. A known
    /// user hides both the browser and the login button; otherwise the button is visible exactly
    /// when the browser popup is hidden.
    /// </summary>
    private void ShowBrowser(bool value)
    {
        if (UserInformation is not null)
        {
            BrowserPopupViewModel.PopupDisplayed = false;
            _showLoginButton = false;
        }
        else
        {
            BrowserPopupViewModel.PopupDisplayed = value;
            _showLoginButton = !BrowserPopupViewModel.PopupDisplayed;
        }

        OnPropertyChanged(nameof(PopupDisplayed));
        OnPropertyChanged(nameof(ShowLoginButton));
    }

    /// <summary>
    /// Builds the tray menu from the given packages and the installed ids reported by the
    /// installation service, using the shared token source.
    /// </summary>
    private async Task CreateMenuItemsAsync(IEnumerable<InstallableVersionPackageViewModel> packages)
    {
        var installationPath = _installationService.GetInstallDir()!;

        var installedInstallableIds = await _installationService.GetInstalledInstallableIdsAsync();

        // An empty install directory skips the menu, but DisplayedInSettings is still refreshed
        // from the factory.
        if (!string.IsNullOrEmpty(installationPath))
        {
            MenuItems = await _taskBarContextMenuFactory.GenerateInstallableExecutableContextMenuAsync(installedInstallableIds,
                await _taskBarContextMenuFactory.GetMenuItemsForPackagesAsync(packages, installationPath), installationPath, true, _cancellationTokenSource.Token);

            // Every generated top-level item and each of its direct children is enabled after
            // generation.
            foreach (var control in MenuItems)
            {
                if (control is System.Windows.Controls.MenuItem menuItem)
                {
                    menuItem.IsEnabled = true;
                    if (menuItem.HasItems)
                    {
                        foreach (System.Windows.Controls.MenuItem subItem in menuItem.Items)
                        {
                            subItem.IsEnabled = true;
                        }
                    }
                }
            }
        }

        DisplayedInSettings = _taskBarContextMenuFactory.DisplayInSettings;
    }

    /// <summary>
    /// If the window is visible, the package list is reloaded and shown directly. If it is hidden,
    /// the user is told through a balloon that is throttled by notifyUpdateIntervalInDays.
    /// </summary>
    private async Task DisplayUpdateAsync()
    {
        if (Application.Current.MainWindow.IsVisible)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            await _packageRepository.LoadInstallableVersionPackagesAsync(_cancellationTokenSource.Token);
            ShowFirstSection();
        }
        else
        {
            // Example: a setting of 3 and a last notification four days ago gives 4 > 3, so the
            // balloon shows and the timestamp is reset. Two days ago shows nothing, and so does an
            // unparsable setting while settings exist.
            if (_data is not null && 
                int.TryParse(_configuration.AppSettings.Settings["notifyUpdateIntervalInDays"].Value, out var days) &&
                (DateTime.Now - _data.LastUpdateCheckTimestamp) > TimeSpan.FromDays(days))
            {
                NotifyForNewUpdates();
            }
            else if (_data is null)
            {
                _data = new InstallerClientDataDto();
                NotifyForNewUpdates();
            }
        }
    }

    /// <summary>
    /// Selects the first section's id, or null when the repository has no sections, in which case
    /// the refresh falls back to installed packages.
    /// </summary>
    private void ShowFirstSection()
    {
        _selectedSectionId = _packageRepository.Sections.FirstOrDefault()?.Id;
        RefreshInstallableVersionPackages();
    }

    private void RefreshInstallableVersionPackages()
    {
        // A new collection is assigned on each refresh so the view gets a Sections notification.
        // The section objects are the repository's own, so IsSelected is set on them.
        Sections = new ObservableCollection<PackageSection>(_packageRepository.Sections);

        foreach (var packageSection in Sections)
        {
            packageSection.IsSelected = packageSection.Id == _selectedSectionId;
        }

        // Signed in with a matching section: that section's packages are listed. Logged out, no
        // sections, or an id that is not found: the installed packages are listed instead. The
        // assignment goes through the setter, which recomputes the hint and the connection flag.
        InstallableVersionPackages = UserInformation != null && _packageRepository.Sections.FirstOrDefault(x => x.Id == _selectedSectionId)?.Packages is not null
            ? new ObservableCollection<InstallableVersionPackageViewModel>(_packageRepository.Sections.FirstOrDefault(x => x.Id == _selectedSectionId)!.Packages)
            : new ObservableCollection<InstallableVersionPackageViewModel>(_packageRepository.InstalledInstallableVersionPackages);
    }

    /// <summary>
    /// Attaches an entry action to each state. The OnEntryFromAsync variants run only when the
    /// state is entered through that parameterised trigger, and they receive its arguments.
    /// </summary>
    private void ConfigurateMachineActions()
    {
        Machine
            .Configure(InstallerStates.Idling)
            .OnEntry(async () =>
            {
                OnPropertyChanged(nameof(Machine));
                IdentityViewModel.ShowLogoutButton = true;
                // Entering idle without a user attempts a login. A failure is only logged, and the
                // refresh then lists installed packages.
                if (UserInformation == null)
                {
                    try
                    {
                        UserInformation = await _userService.LoginAsync(_cancellationTokenSource!.Token);
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorException("Login failed.", ex);
                    }
                }

                RefreshInstallableVersionPackages();
                _logger.Info($"{Machine.State}");
            });

        Machine
            .Configure(InstallerStates.Installing)
            .OnEntryFromAsync(Machine.InstallPackageTrigger, async (package) =>
            {
                OnPropertyChanged(nameof(Machine));
                CurrentPackage = package;
                _logger.Info($"{Machine.State} {CurrentPackage.PackageInfo}");
                IdentityViewModel.ShowLogoutButton = false;
                var nextTrigger = InstallerTriggers.Idle;
                // If the sub-package popup is open, it is locked against cancel and the next
                // trigger handed to the repository becomes SelectSubPackage instead of Idle.
                if (SubPackageSelectionViewModel.PopupDisplayed)
                {
                    SubPackageSelectionViewModel.AllowCancel = false;
                    nextTrigger = InstallerTriggers.SelectSubPackage;
                }
                await _trackingService.TrackAsync(Machine.State, CurrentPackage.PackageInfo);
                // A new source before the install lets CancellationCommand stop this install. The
                // source created afterwards gives the later calls a token that is not already
                // cancelled.
                _cancellationTokenSource = new CancellationTokenSource();
                var installed = await _packageRepository.InstallPackageAsync(nextTrigger, _cancellationTokenSource.Token);
                _cancellationTokenSource = new CancellationTokenSource();
                // On success the list returns to the first section and the tray menu is rebuilt
                // from all packages.
                if (installed)
                {
                    ShowFirstSection();
                    await CreateMenuItemsAsync(_packageRepository.AllInstallableVersionPackages);
                }
            });

        Machine
            .Configure(InstallerStates.RequestingUninstallation)
            .OnEntryFromAsync(Machine.RequestUninstallationPackageTrigger, async (package) =>
            {
                CurrentPackage = package;
                _logger.Info($"{Machine.State} {CurrentPackage.PackageInfo}");
                // A package with children asks for confirmation first, through a popup carrying
                // the Uninstall trigger. A package without children goes straight to Uninstalling.
                if (CurrentPackage.HasChildren)
                {
                    PopupMessageViewModel.ShowPopup(Installer.i18n.Resources.info_request_uninstalling, InstallerTriggers.Uninstall, true);
                }
                else
                {
                    await Machine.FireAsync(InstallerTriggers.Uninstall);
                }
            });

        Machine
            .Configure(InstallerStates.Uninstalling)
            .OnEntryAsync(async () =>
            {
                OnPropertyChanged(nameof(Machine));
                _logger.Info($"{Machine.State} {CurrentPackage.PackageInfo}");

                var nextTrigger = InstallerTriggers.Idle;
                if (SubPackageSelectionViewModel.PopupDisplayed)
                {
                    SubPackageSelectionViewModel.AllowCancel = false;
                    nextTrigger = InstallerTriggers.SelectSubPackage;
                }
                _cancellationTokenSource = new CancellationTokenSource();
                // No result is checked here. Whenever the uninstall call returns, the list and the
                // tray menu are refreshed.
                await _packageRepository.UninstallPackageAsync(CurrentPackage, nextTrigger, _cancellationTokenSource.Token);
                ShowFirstSection();
                _cancellationTokenSource = new CancellationTokenSource();
                await CreateMenuItemsAsync(_packageRepository.AllInstallableVersionPackages);
            });

        Machine
            .Configure(InstallerStates.Starting)
            .OnEntryFromAsync(Machine.StartApplicationPackageTrigger, async (package) =>
            {
                CurrentPackage = package;
                OnPropertyChanged(nameof(Machine));
                _logger.Info($"{Machine.State} {package.PackageInfo.StartPath} {package.PackageInfo.StartArguments}");
                // Uses the package just stored in CurrentPackage. The machine moves on straight
                // away and does not wait for the started application.
                _packageRepository.StartPackageApplication();
                await _trackingService.TrackAsync(Machine.State, CurrentPackage.PackageInfo);
                var nextTrigger = SubPackageSelectionViewModel.PopupDisplayed ? InstallerTriggers.SelectSubPackage : InstallerTriggers.Idle;
                await Machine.FireAsync(nextTrigger);
            });

        Machine
            .Configure(InstallerStates.SelectingSubPackage)
            .OnEntryFromAsync(Machine.SelectSubPackageTrigger, async (package) =>
            {
                OnPropertyChanged(nameof(InstallableVersionPackages));
                OnPropertyChanged(nameof(Machine));
                // A null argument keeps the previous CurrentPackage, so the popup can reopen for
                // the package last worked on.
                if (package is not null)
                {
                    CurrentPackage = package;
                }

                if (CurrentPackage is not null)
                {

                    // A standalone package (no children, no parent) closes the popup. Otherwise
                    // the popup shows the family: a child shows its parent and siblings, and a
                    // parent shows itself and its children.
                    if (!CurrentPackage.HasChildren && CurrentPackage.Parent is null)
                    {
                        await SubPackageSelectionViewModel.CloseAsync();
                    }
                    else
                    {
                        SubPackageSelectionViewModel.Package = CurrentPackage.HasParent ? CurrentPackage.Parent! : CurrentPackage;
                        SubPackageSelectionViewModel.Packages = CurrentPackage.HasChildren ? CurrentPackage.Children! : CurrentPackage.Parent!.Children!;
                        _logger.Info($"{Machine.State} {CurrentPackage.PackageInfo}");
                        SubPackageSelectionViewModel.ShowPopup(true);
                    }
                }
                else
                {
                    // With no package at all, the machine returns to Idle.
                    await Machine.FireAsync(InstallerTriggers.Idle);
                }
            });

        Machine
            .Configure(InstallerStates.Succeeding)
            .OnEntryFromAsync(Machine.SuccessTrigger, async (string message, InstallerStates previousState) =>
            {
                OnPropertyChanged(nameof(Machine));
                _logger.Info($"{Machine.State} Message: {message}");
                if (CurrentPackage is not null)
                {
                    CurrentPackage.ShowPackageDescription = false;
                    CurrentPackage.InstallInfo = message;
                    CurrentPackage.StatusImageSource = _staticImages[StatusImagePaths.Check];
                    await _trackingService.TrackAsync(Machine.State, CurrentPackage.PackageInfo, previousState);
                    OnPropertyChanged(nameof(InstallableVersionPackages));
                }

                var nextTrigger = SubPackageSelectionViewModel.PopupDisplayed ? InstallerTriggers.SelectSubPackage : InstallerTriggers.Idle;
                await Machine.FireAsync(nextTrigger);
            });

        Machine
            .Configure(InstallerStates.Failing)
            .OnEntryFromAsync(Machine.ErrorTrigger, async (InstallationResult result, InstallerTriggers? nextTrigger) =>
            {
                OnPropertyChanged(nameof(Machine));
                var message = _packageRepository.EvaluateInstallationProcess(result);

                _logger.Info($"{Machine.State} Message: {message}");
                if (CurrentPackage is not null)
                {
                    CurrentPackage.StartButtonActive = false;
                    if (nextTrigger is not null)
                    {
                        await Machine.FireAsync(nextTrigger.Value);
                    }
                }
                else
                {
                    PopupMessageViewModel.ShowPopup(message, nextTrigger, true);
                }

                OnPropertyChanged(nameof(InstallableVersionPackages));
            });

        // On failure the update message popup is closed and the error popup offers ForceClose. On
        // success no trigger is fired here.
        Machine
            .Configure(InstallerStates.UpdatingApplication)
            .OnEntryAsync(async () =>
            {
                OnPropertyChanged(nameof(Machine));
                _logger.Info($"{Machine.State}");
                try
                {
                    await _appPackageUpdater.UpdatePackageAsync();
                }
                catch (Exception ex) {
                    _logger.ErrorException("Error while updating application.", ex);
                    await PopupMessageViewModel.ClosePopupAsync();
                    UpdateErrorPopupViewModel.ShowPopup(InstallerTriggers.ForceClose);
                }
            });

        Machine
            .Configure(InstallerStates.ForceClosing)
            .OnEntry(() =>
            {
                OnPropertyChanged(nameof(Machine));
                _logger.Info($"{Machine.State}");
                Application.Current.MainWindow.Close();
            });

        Machine
            .Configure(InstallerStates.Canceling)
            .OnEntryAsync(async () =>
            {
                OnPropertyChanged(nameof(Machine));
                _logger.Info($"{Machine.State}");
                // Disables the start button of the interrupted package, then returns to Idle.
                if (CurrentPackage is not null)
                {
                    CurrentPackage.StartButtonActive = false;
                    OnPropertyChanged(nameof(InstallableVersionPackages));
                }

                await Machine.FireAsync(InstallerTriggers.Idle);
            });

        Machine
            .Configure(InstallerStates.LoggingIn)
            .OnEntryAsync(async () =>
            {
                OnPropertyChanged(nameof(Machine));
                try
                {
                    // This source times out after 15 minutes, which bounds the browser login and
                    // the loads that follow. The login provider hands this same source to the
                    // browser popup, where LoginCommand can cancel it.
                    _cancellationTokenSource = new CancellationTokenSource(new TimeSpan(0,15,0));
                    UserInformation = await _userService.LoginAsync(_cancellationTokenSource.Token);
                    NewsFeed = await _newsRepository.GetLatestNewsAsync(_cancellationTokenSource.Token);
                    await _packageRepository.LoadInstallableVersionPackagesAsync(_cancellationTokenSource.Token);
                    await CreateMenuItemsAsync(_packageRepository.AllInstallableVersionPackages);
                    ShowFirstSection();
                    _data = _persistentStorageService.LoadMainApplicationsSettings();
                    // As at startup, missing stored user data leads to the privacy popup;
                    // otherwise the machine goes to Idle.
                    if (_data?.User == null)
                    {
                        await Machine.FireAsync(InstallerTriggers.EditPrivacy);
                    }
                    else
                    {
                        await Machine.FireAsync(InstallerTriggers.Idle);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a timeout or a cancelled login, refreshes the list
                    // from what is known and fires an error with Idle as its follow-up.
                    // CheckForUpdatesCommand then does nothing unless the machine is idle with a
                    // user.
                    _logger.ErrorException(ex.InnerException?.ToString(), ex);
                    RefreshInstallableVersionPackages();
                    await Machine.FireAsync(Machine.ErrorTrigger, new InstallationResult(Installer.i18n.Resources.error_connection_login), InstallerTriggers.Idle);
                    CheckForUpdatesCommand?.Execute(null);
                }
            });

        Machine
            .Configure(InstallerStates.EditingPrivacy)
            .OnEntry(() =>
            {
                OnPropertyChanged(nameof(Machine));
                _data = _persistentStorageService.LoadMainApplicationsSettings();
                // The privacy popup cannot be dismissed until a user entry is stored; after that,
                // cancel is allowed.
                if (_data?.User == null)
                {
                    PrivacyPopupViewModel.AllowCancel = false;
                }
                else
                {
                    PrivacyPopupViewModel.AllowCancel = true;
                }

                // With no install directory yet, the privacy step continues to directory
                // selection; otherwise it continues to Idle.
                PrivacyPopupViewModel.NextTrigger = string.IsNullOrEmpty(InstallationBasePath) ? InstallerTriggers.SelectInstallDir : InstallerTriggers.Idle;
                PrivacyPopupViewModel.ShowPopup(PrivacyPopupViewModel.AllowCancel);
            });

        Machine
            .Configure(InstallerStates.CreatingFeedback)
            .OnEntry(() =>
            {
                OnPropertyChanged(nameof(Machine));
                FeedbackPopupViewModel.ShowPopup(true); // Allow cancel
            });

        Machine
            .Configure(InstallerStates.SelectingInstallDir)
            .OnEntryAsync(async () =>
            {
                OnPropertyChanged(nameof(Machine));

                var packages = await _installationService.GetInstalledPackagesAsync();
                // A directory change is refused while any package is installed. CurrentPackage is
                // cleared so that Failing shows the error popup, with a null next trigger.
                if (packages.Any())
                {
                    CurrentPackage = null;
                    Machine.Fire(Machine.ErrorTrigger, new InstallationResult(Installer.i18n.Resources.error_installdir_change), null);
                }
                else
                {
                    // Opens the path popup without a cancel option.
                    SetInstallPathViewModel.ShowPopup(false);
                }

                _logger.Info($"{Machine.State} started");
            })
            .OnExit(() => _logger.Info($"{Machine.State} done"));
    }

    /// <summary>
    /// Logs the exception and sends a generic connection error through the machine with Idle as the
    /// follow-up.
    /// </summary>
    private void ShowInternetConnectionError(Exception ex)
    {
        _logger.ErrorException($"{ex}", ex);
        Machine.Fire(Machine.ErrorTrigger, new InstallationResult(Installer.i18n.Resources.error_internet_connection), InstallerTriggers.Idle);
    }

    /// <summary>
    /// Its one caller, DisplayUpdateAsync, ensures _data is non-null first. Clicking the balloon
    /// shows the window and reloads, and the timestamp saved here drives the day-based throttle.
    /// </summary>
    private void NotifyForNewUpdates()
    {
        ShowBalloonTip(Installer.i18n.Resources.info_update_available, async (_, _) =>
        {
            await ShowWindowAndRefreshAsync();
        });
        _data.LastUpdateCheckTimestamp = DateTime.Now;
        _persistentStorageService.SaveMainApplicationsSettings(_data);
    }

    /// <summary>
    /// Creates every command and the logout handler; none of them runs here.
    /// </summary>
    private void SetCommands()
    {
        // Shows the window and reloads the list when idle.
        ShowUICommand = new AsyncCommand(async() => await ShowWindowAndRefreshAsync());

        CancellationCommand = new AsyncCommand(async () =>
        {
            // Cancels the shared source without disposing or replacing it. Further presses are
            // ignored once cancellation has been requested.
            if (_cancellationTokenSource is not null && !_cancellationTokenSource.IsCancellationRequested)
            {
                await _cancellationTokenSource.CancelAsync();
            }
            await Task.FromResult(0);
        });

        HideCommand = new AsyncCommand(() =>
        {
            // Writes the main window handle as decimal text to _windowHandleFile before hiding the
            // window. It then adds a full-control allow rule for the world SID to that path.
            var wih = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow);
            File.WriteAllText(_windowHandleFile, wih.Handle.ToInt32().ToString());
            var directoryInfo = new DirectoryInfo(_windowHandleFile);
            var security = directoryInfo.GetAccessControl();
            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.NoPropagateInherit, System.Security.AccessControl.AccessControlType.Allow));
            directoryInfo.SetAccessControl(security);

            Application.Current.MainWindow.Hide();

            if (_showRunningInBackgroundNotification)
            {
                ShowBalloonTip(Installer.i18n.Resources.info_closing_minimizing, null);
                _showRunningInBackgroundNotification = false;
            }

            return Task.CompletedTask;
        });

        CloseCommand = new AsyncCommand(() =>
        {
            // Outside Idling, closing needs a Yes in a warning box; when idle, the window closes
            // directly.
            if (Machine.State != InstallerStates.Idling)
            {
                var result = System.Windows.MessageBox.Show(Installer.i18n.Resources.prompt_closing, Installer.i18n.Resources.info_program_name, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Close();
                }
            }
            else
            {
                Application.Current.MainWindow.Close();
            }


            return Task.CompletedTask;
        });

        ShowUserInformationCommand = new AsyncCommand(() =>
        {
            // Shown only when idle. The format placeholders receive, in order, the user object,
            // the assembly version and the install path.
            if (Machine.State.Equals(InstallerStates.Idling))
            {
                PopupMessageViewModel.ShowPopup(string.Format(Installer.i18n.Resources.info_userInformation_message, UserInformation, Assembly.GetExecutingAssembly().GetName().Version, InstallationBasePath), true);
            }

            return Task.CompletedTask;
        });


        CancelPopupCommand = new AsyncCommand(async () =>
        {
            // Closes each open popup in _popups; popups outside that list stay open.
            foreach (var popup in _popups.Where(x => x.PopupDisplayed == true))
            {
                await popup.ClosePopupAsync();
            }
        });

        ShowFeedbackPopupCommand = new AsyncCommand(async () =>
        {
            await Machine.FireAsync(InstallerTriggers.CreateFeedback);
        }); 

        ShowPrivacyDataPopupCommand = new AsyncCommand(async () =>
        {
            ShowConfigMenu = false;
            await Machine.FireAsync(InstallerTriggers.EditPrivacy);
        });


        // Acts as a toggle. When idle it opens the browser and fires Login; in any other state it
        // hides the browser and cancels the source the login provider handed to the popup.
        LoginCommand = new AsyncCommand(async () =>
        {
            if (Machine.State == InstallerStates.Idling)
            {
                ShowBrowser(true);
                await Machine.FireAsync(InstallerTriggers.Login);
            }
            else
            {
                ShowBrowser(false);
                await BrowserPopupViewModel.CancelationToken!.CancelAsync();
            }
        });

        // Logout clears the user (which resets packages and shows the login button), clears the
        // news, refreshes to the installed packages and returns the service's result to the
        // identity view.
        IdentityViewModel.LogoutEvent = async () =>
        {
            var success = await _userService.LogoutAsync();
            UserInformation = null;
            NewsFeed = null;
            RefreshInstallableVersionPackages();
            return success;
        };

        // The section id arrives as the command parameter and is handled in ShowSectionAsync.
        ShowSectionCommand = new AsyncCommand(ShowSectionAsync);

        ShowMobileCommand = new AsyncCommand(() => Task.CompletedTask); //Unused at the moment

        SelectInstallDirCommand = new AsyncCommand(async () =>
        {
             ShowConfigMenu = false;
             await Machine.FireAsync(InstallerTriggers.SelectInstallDir);
        }
        );

        // Selecting a directory closes the main window.
        InstallDirSelectedCommand = new AsyncCommand(async () =>
        {
            Application.Current.MainWindow.Close();
            await Task.CompletedTask;
        }
        );

        ShowConfigMenuCommand = new AsyncCommand(() =>
        {
            ShowConfigMenu = true;
            return Task.CompletedTask;
        });

        OpenNewsHyperlinkCommand = new AsyncCommand(() =>
        {
            // Opened through the shell so the system's default handler for the link is used. The
            // returned Process is disposed at once.
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = _webLinks.NewsHyperlink
            };
            Process.Start(startInfo)?.Dispose();
            return Task.CompletedTask;
        });

        OpenFaqHyperlinkCommand = new AsyncCommand(() =>
        {
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = _webLinks.FaqHyperlink
            };
            Process.Start(startInfo)?.Dispose();
            return Task.CompletedTask;
        });

        // Runs only when idle and signed in. It queries updates, brings the window forward,
        // reloads news and packages, then either reports that everything is up to date or shows
        // the first section.
        CheckForUpdatesCommand = new AsyncCommand(async () =>
        {
            if (Machine.State == InstallerStates.Idling && UserInformation != null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                var newUpdates = await CheckForUpdatesAsync(_cancellationTokenSource.Token);

                Application.Current.MainWindow.Show();
                Application.Current.MainWindow.Focus();

                // Reuses the same token source as the update check, so one CancellationCommand
                // press stops the check and both loads.
                NewsFeed = await _newsRepository.GetLatestNewsAsync(_cancellationTokenSource.Token);
                await _packageRepository.LoadInstallableVersionPackagesAsync(_cancellationTokenSource.Token);
                OnPropertyChanged(nameof(InstallableVersionPackages));

                // Without updates a popup reports that everything is current. With updates the
                // first section is shown, and the UpdateAvailable setter has already queued
                // DisplayUpdateAsync.
                if (!newUpdates)
                {
                    PopupMessageViewModel.ShowPopup(Installer.i18n.Resources.info_up_to_date, true);
                    OnPropertyChanged(nameof(InstallableVersionPackages));
                }
                else
                {
                    ShowFirstSection();
                }
            }
        });
    }

    /// <summary>
    /// Any parameter that is not a boxed long, including null or a boxed int, is ignored.
    /// </summary>
    private Task ShowSectionAsync(object arg)
    {
        if(arg is long id)
        {
            _selectedSectionId = id;
            RefreshInstallableVersionPackages();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows, restores and activates the window. Toggling Topmost on and off raises it above other
    /// windows without leaving it pinned. The package list is reloaded only when idle.
    /// </summary>
    private async Task ShowWindowAndRefreshAsync()
    {
        var appMainWindow = Application.Current.MainWindow;
        appMainWindow.Show();
        if (appMainWindow.WindowState == WindowState.Minimized)
        {
            appMainWindow.WindowState = WindowState.Normal;
        }

        appMainWindow.Activate();
        appMainWindow.Topmost = true;
        appMainWindow.Topmost = false;
        appMainWindow.Focus();
        if (Machine.State == InstallerStates.Idling)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            await _packageRepository.LoadInstallableVersionPackagesAsync(_cancellationTokenSource.Token);
            ShowFirstSection();
        }
    }

    /// <summary>
    /// Returns true when any installed package has delta versions available. A package with updates
    /// that is not installed gets its delta list replaced but does not count.
    /// </summary>
    private async Task<bool> CheckForUpdatesAsync(CancellationToken cancellationToken) 
    {
        QueryVersions = true;
        var applicationHidden = false;

        // Needs to run on the UI thread because we've to access UI elements and all that binding stuff can only be accessed on the thread that created the objects
        await Application.Current.Dispatcher.BeginInvoke(() =>
        {
            applicationHidden = !Application.Current.MainWindow.IsVisible;
        });

        // Reset first, so the later assignment of true raises the update display again.
        UpdateAvailable = false;
        var allInstallableVersionPackages = await _packageRepository.QueryAllVersionsAsync(cancellationToken);
        var newUpdateAvailable = false;

        // Flattens every section's packages into one list. ToList takes a snapshot before the
        // awaits below.
        foreach (var package in allInstallableVersionPackages.SelectMany(x => x.Packages!).ToList())
        {
            // Each package's delta list is replaced by the service's answer; a null answer becomes
            // an empty list.
            var updates = await _installationService.GetUpdatesAsync(package.PackageInfo.Id, package.InstallableDeltaVersions);
            package.InstallableDeltaVersions = updates?.ToList() ?? new List<InstallableVersionInfo>();

            if (package.InstallableDeltaVersions.Count != 0)
            {
                var installationStatus = await _installationService.GetInstallationStatusAsync(package.PackageInfo.Id);
                // Example: package A has two deltas and is installed, package B has one delta and
                // is not installed. A sets the flag to true, B leaves it as it is, and the result
                // is true.
                newUpdateAvailable |= installationStatus == InstallationStatus.Installed;
            }
        }

        // Assigned through the setter, so a true result queues DisplayUpdateAsync on the
        // dispatcher before the value is returned.
        UpdateAvailable = newUpdateAvailable;
        QueryVersions = false;
        return UpdateAvailable;
    }
}
