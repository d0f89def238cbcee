/*
 * Builds WPF context-menu controls that launch installed programs from the taskbar.
 * GenerateInstallableExecutableContextMenuAsync loads executable-path groups, which may be freshly
 * downloaded ones that replace the saved set when persist is set. It keeps the entries whose
 * executable exists and whose installable is installed, and turns each into a MenuItem with an
 * icon and a launch command, with a separator after each group. Entries flagged for settings are
 * collected in DisplayInSettings as a side result of that call. A second path turns installed
 * package view models and their children into nested menu items with last-update tooltips.
 */
using System.Collections.ObjectModel;
using System.Runtime.Versioning;
using System.Windows.Controls;
using System.Windows.Input;
using AutoMapper;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Installer.Client.Core.ApiClient;
using Installer.Client.Core.Installing;
using Installer.Client.Core.ViewModel.Installation;
using Installer.Client.StartMenu.ViewModel.SettingButton;

namespace Installer.Client.Core.Taskbar;

/// <summary>
/// Windows-only because the menu is built from WPF controls and System.Drawing icons.
/// </summary>
[SupportedOSPlatform("windows")]
public class TaskBarContextMenuFactory
{
    private readonly IMapper _mapper;

    /// <summary>
    /// Source of installation dates and of the saved executable-path groups, which it also
    /// overwrites.
    /// </summary>
    private readonly InstallationManager _installableManager;
    /// <summary>
    /// Fetches the current executable-path groups when a call asks for persisting.
    /// </summary>
    private readonly InstallableDownloadManager _downloadManager;

    public TaskBarContextMenuFactory(IMapper mapper,
        InstallationManager installableManager,
        InstallableDownloadManager downloadManager)
    {
        _mapper           = mapper;
        _installableManager = installableManager ?? throw new ArgumentNullException(nameof(installableManager));
        _downloadManager    = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));

        DisplayInSettings = new List<SettingButtonViewModel>();
    }

    /// <summary>
    /// Settings buttons gathered by the last executable-menu build; each shares the command and
    /// icon of its menu item.
    /// </summary>
    public List<SettingButtonViewModel> DisplayInSettings { get; set; }

    public async Task<Collection<Control>> GenerateInstallableExecutableContextMenuAsync(
        List<long> installedInstallableIds,
        IEnumerable<Control>? controls,
        string installationPath,
        bool persist,
        CancellationToken cancellationToken)
    {
        // Reset on every call so buttons from an earlier build are not kept or duplicated.
        DisplayInSettings = new List<SettingButtonViewModel>();

        if (string.IsNullOrEmpty(installationPath) && Directory.Exists(installationPath))
        {
            throw new DirectoryNotFoundException(installationPath);
        }

        var items = await GetMenuItemsForInstallableExecutablesAsync(installedInstallableIds, installationPath, persist, cancellationToken);

        if (controls != null)
        {
            // Caller-supplied controls go after the generated items, so they follow the separator
            // that closes the last non-empty group.
            items.AddRange(controls);
        }

        return new Collection<Control>(items);
    }

    public async Task<IEnumerable<Control>> GetMenuItemsForPackagesAsync(
        IEnumerable<InstallableVersionPackageViewModel> allInstallableVersionPackages,
        string installationPath)
    {
        var items = new List<Control>();

        // Only top-level packages that are installed or have an update get an item; children are
        // filtered by the same two statuses and nested below their parent.
        foreach (var package in allInstallableVersionPackages
                     .Where(x => !x.HasParent && (x.InstallationStatus == Installing.Data.InstallationStatus.Installed || x.InstallationStatus == Installing.Data.InstallationStatus.UpdateAvailable)))
        {
            var newMenuitem = await CreateMenuItemFromPackageAsync(package.PackageInfo, installationPath);

            if (newMenuitem != null)
            {
                await AddMenuItemsForChildrenAsync(newMenuitem.Items,
                    package.Children?.Where(x => x.InstallationStatus == Installing.Data.InstallationStatus.Installed || x.InstallationStatus == Installing.Data.InstallationStatus.UpdateAvailable)
                        .Select(x => x.PackageInfo), installationPath);

                items.Add(newMenuitem);
            }
        }

        return items;
    }

    public async Task AddMenuItemsForChildrenAsync(
        ItemCollection items,
        IEnumerable<Installing.Data.Models.Entities.PackageInfo>? children,
        string installationPath)
    {
        // A null children sequence adds nothing; otherwise children keep their input order.
        if (children != null)
        {
            foreach (var item in children)
            {
                var childMenuItem = await CreateMenuItemFromPackageAsync(item, installationPath);

                if (childMenuItem != null)
                {
                    items.Add(childMenuItem);
                }
            }
        }
    }


    public async Task<MenuItem> CreateMenuItemFromPackageAsync(Installing.Data.Models.Entities.PackageInfo package, string installationPath)
    {
        var dateOfInstallation = await _installableManager.GetInstallationDateAsync(package.Id);

        // The header prefers ContextMenuApplicationName over Name. An unset date (default
        // DateTime) gives no tooltip; otherwise the date is shown in local time with the culture's
        // short date and time pattern.
        return await CreateMenuItemAsync(package.ContextMenuApplicationName ?? package.Name,
            installationPath,
            package.StartPath,
            package.StartArguments,
            package.IconUrl,
            dateOfInstallation == default ? null : string.Format(i18n.Resources.tooltip_last_update, dateOfInstallation.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture)));
    }

    public static void AddSeperator(List<Control> items)
    {
        // Adds nothing to an empty list, so this method never puts a separator first.
        if (items.Count != 0) items.Add(new Separator());
    }


    /// <summary>
    /// Returns null when iconUrl is null or names a missing non-.exe file. Absolute http or https
    /// URLs are downloaded; anything else is treated as a path under installationPath.
    /// </summary>
    private static async Task<Image?> ExtractIconAsync(string? iconUrl, string installationPath)
    {
        if (iconUrl != null)
        {
            var isUrl = Uri.TryCreate(iconUrl, UriKind.Absolute, out var uriResult) && uriResult != null
                                                                                    && (uriResult.Scheme == Uri.UriSchemeHttp ||
                                                                                        uriResult.Scheme == Uri.UriSchemeHttps);

            if (!isUrl)
            {
                // Path.Combine returns iconUrl unchanged when it is already rooted, so absolute
                // file paths bypass installationPath.
                var filePath = new FileInfo(Path.Combine(installationPath, iconUrl)).FullName;
                System.Drawing.Icon? icon;

                // The suffix test is case-sensitive, so a name ending in .EXE takes the icon-file
                // branch.
                if (iconUrl.EndsWith(".exe"))
                {
                    icon = IconExtractor.ExtractIconFromShortCut(filePath);
                }
                else
                {
                    if (File.Exists(filePath))
                    {
                        icon = new System.Drawing.Icon(filePath);
                    }
                    else
                    {
                        return null;
                    }
                }

                return IconExtractor.ConvertIconToControlsImage(icon);
            }

            return IconExtractor.ConvertIconToControlsImage(await IconExtractor.DownloadIconFromUrlAsync(iconUrl));
        }

        return null;
    }

    /// <summary>
    /// The file check happens once, when the command is built: a missing start file gives a command
    /// that does nothing. A null startPath tests the installation directory itself, which
    /// File.Exists reports as false.
    /// </summary>
    private static AsyncCommand CreateExecutingCommand(string installationPath, string? startPath, string? arguments)
    {
        return File.Exists(Path.Combine(installationPath, startPath ?? string.Empty))
            ? new AsyncCommand(() =>
            {
                ApplicationProcess.Run(installationPath, startPath, arguments);
                return Task.CompletedTask;
            })
            : new AsyncCommand(() => Task.CompletedTask);
    }                 
 
    private static MenuItem CreateMenuItem(string? applicationName, Image? image, ICommand command)
    {
        return new MenuItem
        {
            Header  = applicationName,
            Icon    = image,
            Command = command
        };
    }

    /// <summary>
    /// Package items are created disabled even though their command and icon are filled in.
    /// </summary>
    private static async Task<MenuItem> CreateMenuItemAsync(string? applicationName, string installationPath, string startPath, string? arguments, string? iconUrl, string? tooltip)
    {
        return new MenuItem
        {
            Header    = applicationName,
            Icon      = await ExtractIconAsync(iconUrl, installationPath),
            Command   = CreateExecutingCommand(installationPath, startPath, arguments),
            ToolTip   = tooltip,
            IsEnabled = false
        };
    }

    /// <summary>
    /// Groups and the paths inside them are ordered by SortOrder. A path is listed only if its
    /// executable exists under installationPath, it belongs to an installed installable id and it
    /// has an icon path. For example groups adding 2, 0 and 1 items yield item, item, separator,
    /// item, separator.
    /// </summary>
    private async Task<List<Control>> GetMenuItemsForInstallableExecutablesAsync(List<long> installedInstallableIds, string installationPath, bool persist, CancellationToken cancellationToken)
    {
        var items = new List<Control>();

        var installableExecutablePathGroups = await GetLatestInstallableExecutablePathGroupsAsync(persist, cancellationToken);

        foreach (var installableExecutablePathGroup in installableExecutablePathGroups.OrderBy(x => x.SortOrder))
        {
            // previousCount lets the loop tell whether this group contributed any items.
            var previousCount = items.Count;

            if (installableExecutablePathGroup.InstallableExecutablePaths != null)
            {
                foreach (var installableExecutablePath in installableExecutablePathGroup.InstallableExecutablePaths.OrderBy(x => x.SortOrder))
                {
                    if (installableExecutablePath.ExecutablePath != null
                        && File.Exists(Path.Combine(installationPath, installableExecutablePath.ExecutablePath))
                        && installedInstallableIds.Contains(installableExecutablePath.InstallableId)
                        && installableExecutablePath.IconPath != null)
                    {
                        var image   = await ExtractIconAsync(installableExecutablePath?.IconPath, installationPath);
                        // Executables from groups are started without arguments.
                        var command = CreateExecutingCommand(installationPath, installableExecutablePath?.ExecutablePath, string.Empty);

                        items.Add(CreateMenuItem(installableExecutablePath?.ApplicationName, image, command));

                        // The settings button reuses the same command instance and the icon's
                        // ImageSource, which is null when no icon could be loaded.
                        if (installableExecutablePath.ShowInSettings)
                        {
                            DisplayInSettings.Add(new SettingButtonViewModel() { Command = command, ImageSource = image?.Source, Name = installableExecutablePath.ApplicationName });
                        }
                    }
                }
            }

            if (items.Count > previousCount)
            {
                AddSeperator(items);
            }
        }

        return items;
    }

    /// <summary>
    /// The saved groups are always read. With persist set, downloaded groups are saved and returned
    /// only when the download is non-empty, a saved set exists and the two sequences differ element
    /// by element; in every other case the saved set is returned.
    /// </summary>
    private async Task<IEnumerable<Installing.Data.Models.Entities.InstallableExecutablePathGroup>> GetLatestInstallableExecutablePathGroupsAsync(bool persist, CancellationToken cancellationToken)
    {
        var savedInstallableExecutablePathGroups = await _installableManager.GetSavedInstallableExecutablePathGroupsAsync();

        if (persist)
        {
            // Downloaded groups are mapped to entity types so they can be compared with and stored
            // as the saved ones.
            var installableExecutablePathGroups = _mapper.Map<List<Installing.Data.Models.Entities.InstallableExecutablePathGroup>>(await _downloadManager.GetInstallableExecutablePathGroupsAsync(cancellationToken));

            if (installableExecutablePathGroups.Count > 0
                && savedInstallableExecutablePathGroups != null
                && !savedInstallableExecutablePathGroups.SequenceEqual(installableExecutablePathGroups))
            {
                await _installableManager.SaveInstallableExecutablePathGroupsAsync(installableExecutablePathGroups);

                return installableExecutablePathGroups;
            }
        }

        return savedInstallableExecutablePathGroups;
    }
}
