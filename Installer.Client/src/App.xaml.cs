/*
 * Runs the installer as a single-instance WPF application. On startup it looks for another process
 * with the same name. If one exists, it sends that process a window message to bring its window
 * forward and then shuts down. Otherwise it builds a Ninject container from app.config settings,
 * configures the installer state machine when that singleton is first resolved, and composes the
 * main window and view model asynchronously. After the main view model initializes, a window hook
 * answers the same message by restoring and activating the window. The container is disposed once,
 * on exit.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using AutoMapper;
using EngineeringSoftwareCommon.ApiClient;
using EngineeringSoftwareCommon.Feedback.FeedbackApiClient;
using EngineeringSoftwareCommon.Feedback.MapperProfiles;
using EngineeringSoftwareCommon.GroupIdentityClient;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using EngineeringSoftwareCommon.Wpf.Identity.ViewModel;
using EngineeringSoftwareCommon.Wpf.Themes;
using EngineeringSoftwareCommon.Wpf.Themes.ViewModel;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Installer.Client.ApiClient;
using Installer.Client.Core;
using Installer.Client.Core.ApiClient;
using Installer.Client.Core.ApiClient.OpenApi;
using Installer.Client.Core.ApplicationStorage;
using Installer.Client.Core.Installing;
using Installer.Client.Core.NinjectModules;
using Installer.Client.PackageManagement;
using Installer.Client.Services.Download;
using Installer.Client.Services.Installation;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.FileLocking;
using Installer.Client.Core.Installing.Data.Models;
using Installer.Client.Core.Tracking;
using Installer.Client.Core.Taskbar;
using Installer.Client.Core.WindowsSecurity;
using Installer.Client.MapperProfiles;
using Installer.Client.Services.Persistence;
using Installer.Client.Services.Tracking;
using Installer.Client.StateMachine;
using Installer.Client.TicketReport;
using Installer.Client.View;
using Installer.Client.ViewModel;
using Installer.Client.ViewModel.Installation;
using Installer.Client.ViewModel.News;
using Installer.Client.ViewModel.Popups;
using Installer.Client.WindowHandle;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.VisualStudio.Threading;
using Ninject;
using Ninject.Extensions.Logging.Serilog;
using Ninject.Modules;
using Serilog;

namespace Installer.Client;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
[SupportedOSPlatform("windows")]
public partial class App : Application, IDisposable
{
    /// <summary>
    /// Custom window message id shared by both sides of the single-instance handshake. A second
    /// process sends it in OnStartup, and WndProc in the running process matches against it, so
    /// both uses must keep the same value.
    /// </summary>
    private const int RefTextmessage = 41251;
    /// <summary>
    /// App config opened in OnStartup and read by ConfigureContainer and ComposeObjectsAsync. Every
    /// setting lookup assumes its key exists; a missing key returns null, and reading .Value on it
    /// throws.
    /// </summary>
    private Configuration _configuration;
    /// <summary>
    /// Shared program-data folder, made of CommonApplicationData plus installerFolderPath. The
    /// database, installer info file, persistence file and reports are all placed under it.
    /// </summary>
    private DirectoryInfo _directoryInfo;
    private string _windowHandleFile;

    private StandardKernel _container;
    private bool _disposedValue;

    /// <summary>
    /// First merged dictionary of the application resources. ChangeTheme swaps this dictionary's
    /// own first entry, and ThemeManager receives the same instance, so both depend on this
    /// ordering in App.xaml.
    /// </summary>
    public ResourceDictionary ThemeDictionary => Resources.MergedDictionaries[0];
    
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public void ChangeTheme(string uri)
    {
        // Replacing index 0 keeps a single theme dictionary in place instead of stacking themes.
        // The uri must be absolute, otherwise the Uri constructor throws UriFormatException.
        ThemeDictionary.MergedDictionaries[0] = new ResourceDictionary { Source = new Uri(uri, UriKind.Absolute) };
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated calls harmless. OnExit and any explicit Dispose call both arrive
        // here, and only the first one disposes the container.
        if (!_disposedValue)
        {
            if (disposing)
            {
                // The container is null when startup ended before ConfigureContainer ran, for
                // example in the second-instance branch, so the null-conditional call is needed.
                _container?.Dispose();
            }

            _disposedValue = true;
        }
    }

    /// <summary>
    /// Startup function where it is validated whether the installer is already running; if so, the running instance is brought to the front via its window handle.
    /// </summary>
    /// <param name="e"></param>

    protected override void OnStartup(StartupEventArgs e){
        try{
            _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var commonApplicationFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Directory.CreateDirectory leaves an existing folder untouched and still returns its
            // info, so every start can call it.
            _directoryInfo = Directory.CreateDirectory(Path.Combine(commonApplicationFolder, _configuration.AppSettings.Settings["installerFolderPath"].Value));
            _windowHandleFile = Path.Combine(_directoryInfo.FullName, _configuration.AppSettings.Settings["currentWindowsHandlerFileName"].Value);
            // Installer already running?
            var currentProc = Process.GetCurrentProcess().ProcessName;
            // The list includes this process itself, so a count above one means another instance
            // with the same process name is running.
            var procs = Process.GetProcessesByName(currentProc).ToList();

            if(procs.Count > 1){
                var currentProcess = Process.GetCurrentProcess();
                // Takes the first process whose Id differs from this one. With three or more
                // instances running, only one of them is signalled.
                var process = procs.FirstOrDefault(x => !x.Id.Equals(currentProcess.Id));
                if (process != null){
                    // A zero main window handle means the other process reports no main window,
                    // for instance when its window was hidden at an autostart launch. In that case
                    // the handle stored in the handle file is used instead.
                    if(process.MainWindowHandle.ToInt32()==0)
                    {
                        if (File.Exists(_windowHandleFile)){
                            var winHandleVal = File.ReadAllText(_windowHandleFile);
                            // If the file text is not an integer, nothing is sent and this
                            // instance still shuts down.
                            if (int.TryParse(winHandleVal, out var winHandleAsInt)){
                                EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle.NativeMethods.SendMessage(winHandleAsInt, (uint)RefTextmessage, IntPtr.Zero, IntPtr.Zero);
                            }
                        }
                    }
                    else{
                        EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle.NativeMethods.SendMessage(process.MainWindowHandle, (uint)RefTextmessage, IntPtr.Zero, IntPtr.Zero);
                    }
                }

                // In this branch the new instance always shuts down, whether or not a message was
                // sent.
                Current.Shutdown();
            }
            else{
                // App.xaml resources must be loaded first, because ConfigureContainer passes
                // Resources.MergedDictionaries[0] to ThemeManager.
                InitializeComponent();
                base.OnStartup(e);
                
                ConfigureContainer();

                // The window is shown unless the first argument is exactly "autostart". No
                // arguments gives true, "autostart" gives false (hidden start), and "AutoStart"
                // gives true because string comparison is case-sensitive. The task is not awaited:
                // faults are only logged by the continuation, and the app keeps running.
                ComposeObjectsAsync(e.Args.Length == 0 || e.Args[0] != "autostart")
                    .ContinueWith(task => Log.Error(task.Exception, "Installer could not start."), TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        catch (Exception ex){
            // Failures in reading settings, creating the folder or building the container end up
            // here, such as a missing app setting key causing a NullReferenceException on .Value.
            // The app then shuts down.
            Log.Error(ex, "Installer could not start.");
            Current.Shutdown();
        }
    }

    /// <summary>
    /// Disposes the application objects
    /// </summary>
    /// <param name="e"></param>
    protected override void OnExit(ExitEventArgs e)
    {
        // Frees the container before the base exit handling runs.
        Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Added as a hook in ComposeObjectsAsync. It reacts only to RefTextmessage and leaves handled
    /// false for every other message, so normal window processing continues.
    /// </summary>
    private static nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == RefTextmessage)
        {
            // Show comes first because the window may have been hidden at an autostart launch.
            // Restoring the minimized state follows, so both hidden and minimized windows end up
            // visible.
            Current.MainWindow.Show();

            if (Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Current.MainWindow.WindowState = WindowState.Normal;
            }

            Current.MainWindow.Activate();
            // Setting Topmost to true and then false pulls the window above other applications
            // without leaving it pinned on top.
            Current.MainWindow.Topmost = true;
            Current.MainWindow.Topmost = false;
            Current.MainWindow.Focus();

            handled = true;
        }

        return IntPtr.Zero;
    }
    
    /// <summary>
    /// Called through OnActivation when the singleton InstallerStateMachine is first resolved; the
    /// machine starts in Starting. Each Configure lists a state's transitions. PermitReentry
    /// re-enters the same state, and Ignore drops a trigger silently. A trigger not listed for the
    /// current state is unhandled, which Stateless reports by throwing InvalidOperationException
    /// unless the machine sets its own handler. Example: in Installing, firing Start is ignored,
    /// while firing Idle is not listed and so is unhandled. Installing can be left only via Cancel,
    /// Success or Error.
    /// </summary>
    private static void ConfigStateMachine(Stateless.StateMachine<InstallerStates, InstallerTriggers> machine)
    {
        // Idling is the hub: most user actions start from here, and most other states return here
        // through Idle.
        machine.Configure(InstallerStates.Idling)
            .PermitReentry(InstallerTriggers.Idle)
            .Permit(InstallerTriggers.Install, InstallerStates.Installing)
            .Permit(InstallerTriggers.Uninstall, InstallerStates.Uninstalling)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.Start, InstallerStates.Starting)
            .Permit(InstallerTriggers.Login, InstallerStates.LoggingIn)
            .Permit(InstallerTriggers.EditPrivacy, InstallerStates.EditingPrivacy)
            .Permit(InstallerTriggers.CreateFeedback, InstallerStates.CreatingFeedback)
            .Permit(InstallerTriggers.UpdatingApp, InstallerStates.UpdatingApplication)
            .Permit(InstallerTriggers.SelectInstallDir, InstallerStates.SelectingInstallDir)
            .Permit(InstallerTriggers.RequestUninstallation, InstallerStates.RequestingUninstallation)
            .Permit(InstallerTriggers.ForceClose, InstallerStates.ForceClosing)
            .Permit(InstallerTriggers.SelectSubPackage, InstallerStates.SelectingSubPackage);

        machine.Configure(InstallerStates.LoggingIn)
            .Permit(InstallerTriggers.EditPrivacy, InstallerStates.EditingPrivacy)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing);

        // Uninstalling is reached from Idling, from SelectingSubPackage via this state, or from
        // here directly. Install, SelectInstallDir and Start are ignored while the request is
        // pending.
        machine.Configure(InstallerStates.RequestingUninstallation)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.Uninstall, InstallerStates.Uninstalling)
            .Ignore(InstallerTriggers.Install)
            .Ignore(InstallerTriggers.SelectInstallDir)
            .Ignore(InstallerTriggers.Start);

        machine.Configure(InstallerStates.Uninstalling)
            .Permit(InstallerTriggers.Cancel, InstallerStates.Canceling)
            .Permit(InstallerTriggers.Success, InstallerStates.Succeeding)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Ignore(InstallerTriggers.Install)
            .Ignore(InstallerTriggers.SelectInstallDir)
            .Ignore(InstallerTriggers.Start);

        machine.Configure(InstallerStates.Starting)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.SelectInstallDir, InstallerStates.SelectingInstallDir)
            .Permit(InstallerTriggers.SelectSubPackage, InstallerStates.SelectingSubPackage)
            .Permit(InstallerTriggers.EditPrivacy, InstallerStates.EditingPrivacy)
            .Permit(InstallerTriggers.UpdatingApp, InstallerStates.UpdatingApplication)
            .Permit(InstallerTriggers.ForceClose, InstallerStates.ForceClosing)
            .Ignore(InstallerTriggers.Install)
            .Ignore(InstallerTriggers.Uninstall);

        machine.Configure(InstallerStates.Installing)
            .Permit(InstallerTriggers.Cancel, InstallerStates.Canceling)
            .Permit(InstallerTriggers.Success, InstallerStates.Succeeding)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Ignore(InstallerTriggers.Start)
            .Ignore(InstallerTriggers.SelectInstallDir)
            .Ignore(InstallerTriggers.Uninstall);

        // A repeated Cancel re-enters Canceling, so further cancel requests during cancellation
        // are accepted instead of being unhandled.
        machine.Configure(InstallerStates.Canceling)
            .PermitReentry(InstallerTriggers.Cancel)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.SelectSubPackage, InstallerStates.SelectingSubPackage)
            .Ignore(InstallerTriggers.SelectInstallDir);

        machine.Configure(InstallerStates.Succeeding)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.SelectSubPackage, InstallerStates.SelectingSubPackage)
            .Ignore(InstallerTriggers.SelectInstallDir);

        // Another Error re-enters Failing, which runs its exit and entry actions again rather than
        // leaving the trigger unhandled.
        machine.Configure(InstallerStates.Failing)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.SelectInstallDir, InstallerStates.SelectingInstallDir)
            .Permit(InstallerTriggers.ForceClose, InstallerStates.ForceClosing)
            .Permit(InstallerTriggers.SelectSubPackage, InstallerStates.SelectingSubPackage)
            .PermitReentry(InstallerTriggers.Error);

        machine.Configure(InstallerStates.SelectingInstallDir)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling);

        machine.Configure(InstallerStates.UpdatingApplication)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.ForceClose, InstallerStates.ForceClosing)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling);

        machine.Configure(InstallerStates.EditingPrivacy)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.SelectInstallDir, InstallerStates.SelectingInstallDir);
        
        machine.Configure(InstallerStates.CreatingFeedback)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling);
        
        // SelectingSubPackage is the branching point toward Installing, Starting or
        // RequestingUninstallation. Canceling, Succeeding and Failing can all return here.
        machine.Configure(InstallerStates.SelectingSubPackage)
            .PermitReentry(InstallerTriggers.SelectSubPackage)
            .Permit(InstallerTriggers.Error, InstallerStates.Failing)
            .Permit(InstallerTriggers.Idle, InstallerStates.Idling)
            .Permit(InstallerTriggers.Cancel, InstallerStates.Canceling)
            .Permit(InstallerTriggers.RequestUninstallation, InstallerStates.RequestingUninstallation)
            .Permit(InstallerTriggers.Install, InstallerStates.Installing)
            .Permit(InstallerTriggers.Start, InstallerStates.Starting);
    }
    /// <summary>
    /// configures and composes the container for the Dependency Injection
    /// </summary>
    private void ConfigureContainer()
    {
        // LoadExtensions false stops Ninject from scanning for extension assemblies, so only the
        // Serilog module and the AutoMapper module with these two profiles are loaded.
        _container = new StandardKernel(new NinjectSettings { LoadExtensions = false },
            new INinjectModule[] { new SerilogModule(),
                new AutoMapperModule(new Profile[]
                {
                    new InstallerClientMappingProfile(),
                    new FeedbackMappingProfile()
                })});

        // Services setup
        _container.Bind<IAccessTokenProvider, GroupIdentityProvider>().To<GroupIdentityProvider>().InSingletonScope()
            .WithConstructorArgument("authority", _configuration.AppSettings.Settings["authority"].Value)
            .WithConstructorArgument("clientId", _configuration.AppSettings.Settings["clientId"].Value)
            .WithConstructorArgument("clientScopes", _configuration.AppSettings.Settings["clientScopes"].Value)
            .WithConstructorArgument("ports", _configuration.AppSettings.Settings["clientPorts"].Value.Split(" ").Select(x => int.Parse(x)))
            .WithConstructorArgument("redirectPage", _configuration.AppSettings.Settings["redirectUrl"].Value);

        // No scope is given, so each request gets a new context, all pointing at installation.db
        // in the shared folder.
        _container.Bind<InstallationDbContext>()
            .ToSelf()
            .WithConstructorArgument("dbPath", System.IO.Path.Combine(_directoryInfo.FullName, "installation.db"));

        _container.Bind<InstallationManager>().ToSelf().InSingletonScope()
            .WithConstructorArgument("userName", string.Empty)
            .WithConstructorArgument("installerInfoFile", System.IO.Path.Combine(_directoryInfo.FullName, _configuration.AppSettings.Settings["installerFileName"].Value))
            .WithConstructorArgument("redirectFilePath", _configuration.AppSettings.Settings["redirectFilePath"].Value)
            .WithConstructorArgument("installScriptFolderName", _configuration.AppSettings.Settings["uninstallScriptFolderName"].Value);

        _container.Bind<InstallableDownloadManager>().ToSelf().InSingletonScope()
            .WithConstructorArgument("serverUrl", _configuration.AppSettings.Settings["serverUrl"].Value)
            .WithConstructorArgument("downloadDirectory", _configuration.AppSettings.Settings["downloadDirectory"].Value);

        _container.Bind<ApplicationFileRepository>().ToSelf().InSingletonScope()
            .WithConstructorArgument("filePath", System.IO.Path.Combine(_directoryInfo.FullName, _configuration.AppSettings.Settings["persistenceFilePath"].Value));

        _container.Bind<IdentityViewModel>().ToSelf().InSingletonScope()
            .WithConstructorArgument("authority", _configuration.AppSettings.Settings["authority"].Value)
            .WithConstructorArgument("showLogoutButton", true);

        // Transient binding: each resolution creates a new factory, all using the same serverUrl
        // setting.
        _container.Bind<IApiDataProviderFactory<InstallerApiClient>>().To<InstallerDataProviderFactory>()
            .WithConstructorArgument("serverUrl", _configuration.AppSettings.Settings["serverUrl"].Value);

        _container.Bind<IDownloadService>().To<DownloadService>().InSingletonScope();
        _container.Bind<IInstallationService>().To<InstallationService>().InSingletonScope();
        _container.Bind<FileLockInspector>().ToSelf();

        _container.Bind<UserService>().To<UserService>().InSingletonScope();
        _container.Bind<IPersistentStorageService>().To<PersistentStorageService>().InSingletonScope();
        _container.Bind<ITrackingService>().To<TrackingService>().InSingletonScope();
        // Singleton scope means OnActivation runs once, so the transitions are configured exactly
        // once on the single machine, which begins in Starting.
        _container.Bind<InstallerStateMachine>().ToSelf().InSingletonScope().WithConstructorArgument(InstallerStates.Starting)
            .OnActivation(x => ConfigStateMachine(x));
        _container.Bind<StaticImageDictionary>().ToSelf().InSingletonScope();
        _container.Bind<ReportFactory>().ToSelf().InSingletonScope()
            .WithConstructorArgument("programDataFolder", _directoryInfo.FullName);

        // Models and ViewModels setup
        _container.Bind<PopupMessageViewModel>().ToSelf().InSingletonScope();
        _container.Bind<SetInstallPathViewModel>().ToSelf().InSingletonScope();
        _container.Bind<PrivacyPopupViewModel>().ToSelf().InSingletonScope();
        _container.Bind<FeedbackPopupViewModel>().ToSelf().InSingletonScope();
        _container.Bind<BrowserPopupViewModel>().ToSelf().InSingletonScope();
        _container.Bind<UpdateErrorPopupViewModel>().ToSelf().InSingletonScope();
        _container.Bind<SubPackageSelectionViewModel>().ToSelf().InSingletonScope();

        // Bound as a constant, so every consumer receives this same Configuration instance.
        _container.Bind<Configuration>().ToConstant(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None))
            .InSingletonScope();
        _container.Bind<TaskBarContextMenuFactory>().ToSelf().InSingletonScope();

        // The same dictionary that ThemeDictionary returns, so ThemeManager and ChangeTheme act on
        // one resource dictionary.
        _container.Bind<ThemeManager>().ToSelf().InSingletonScope()
            .WithConstructorArgument("themeDictionary", Resources.MergedDictionaries[0]);

        _container.Bind<ThemeViewModel>().ToSelf().InSingletonScope();

        _container.Bind<MainViewModel>().ToSelf().InSingletonScope();

        _container.Bind<TelemetryClient>().ToSelf().InSingletonScope();
        _container.Bind<InstallableVersionPackageRepository>().ToSelf().InSingletonScope();
        _container.Bind<NewsRepository>().ToSelf().InSingletonScope();

        _container.Bind<PackageTracker>().ToSelf().InSingletonScope();
        _container.Bind<AppPackageUpdater>().ToSelf().InSingletonScope();
        _container.Bind<DirectoryAccessGrant>().ToSelf().InSingletonScope();

        _container.Bind<IApiDataProviderFactory<FeedbackApiClient>>()
            .To<FeedbackDataProviderFactory>()
            .WithConstructorArgument("serverUrl", _configuration.AppSettings.Settings["feedbackServerUrl"].Value);
        
        // Not a singleton. OnActivation sets the connection string on each new instance the
        // container creates.
        _container.Bind<TelemetryConfiguration>()
            .ToSelf()
            .OnActivation(x => x.ConnectionString = _configuration.AppSettings.Settings["connectionString"].Value);

        _container.Bind<WeblinkCollection>()
            .ToSelf()
            .InSingletonScope()
            .WithConstructorArgument("faqHyperlink", _configuration.AppSettings.Settings["faqHyperlink"].Value)
            .WithConstructorArgument("newsHyperlink", _configuration.AppSettings.Settings["newsHyperlink"].Value)
            .WithConstructorArgument("downloadAppLink", _configuration.AppSettings.Settings["appDownloadLink"].Value);

        _container.Bind<FeedbackManager>().ToSelf().InSingletonScope();
    }

    private async Task ComposeObjectsAsync(bool showWindow){
            var installerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var telemetryClient = _container.Get<TelemetryClient>();

            
            telemetryClient.Context.GlobalProperties.Add(new KeyValuePair<string, string>("SoftwareComponent", "Installer.Client"));
            telemetryClient.Context.GlobalProperties.Add(new KeyValuePair<string, string>("Installer.Client.Version", installerVersion));
            
            var persistentService = _container.Get<IPersistentStorageService>();
            // When no settings are stored, data is null; no update event is tracked and nothing is
            // saved.
            var data = persistentService.LoadMainApplicationsSettings();
            if (data != null)
            {
                if (string.IsNullOrEmpty(data.InstallerVersion) || data.InstallerVersion != installerVersion)
                {
                    telemetryClient.TrackEvent("InstallerUpdate");

                    data.InstallerVersion = installerVersion;
                    persistentService.SaveMainApplicationsSettings(data);
                }
            }

            // The global logger is replaced only here, after the telemetry client exists. The file
            // sink uses the logger's default minimum level, while Application Insights receives
            // only Error and above.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(_configuration.AppSettings.Settings["logfilePath"].Value)
                .WriteTo.ApplicationInsights(telemetryClient, TelemetryConverter.Traces, Serilog.Events.LogEventLevel.Error)
                .CreateLogger();

            // The main window is resolved through the container so its constructor dependencies
            // are injected; Ninject can build an unbound concrete class itself.
            Current.MainWindow = _container.Get<MainWindow>();

            if (showWindow)
            {
                Current.MainWindow.Show();
                Current.MainWindow.Activate();
            }
            else
            {
                Current.MainWindow.Hide();
            }

            var mainViewModel = _container.Get<MainViewModel>();
            // DataContext is set before InitializeAsync, so bindings already see the view model
            // while it loads.
            Current.MainWindow.DataContext = mainViewModel;
            await mainViewModel.InitializeAsync();

            // The hook is attached only after initialization completes. An activation message from
            // a second instance that arrives earlier is not handled by WndProc.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(Current.MainWindow).Handle);
            source.AddHook(WndProc);
    }
}
