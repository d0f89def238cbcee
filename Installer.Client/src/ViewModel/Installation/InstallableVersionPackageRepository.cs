/*
 * Turns the version catalogue queried through the download service into sections of package view
 * models, tracks which of them are installed, and drives installing and uninstalling a package
 * while reporting outcomes to the installer state machine. Loading runs QueryAllVersionsAsync,
 * CreateSectionsWithPackagesAsync and CreatePackagesAsync, then
 * PrepareInstallableVersionPackagesAsync flattens the result, adds installed packages missing from
 * the catalogue, evaluates statuses and rebinds CurrentPackage. Installing runs
 * InstallPackageAsync, InstallAsync, InstallInstallableAsync and DownloadVersionAsync, keeping
 * progress counters and display state on CurrentPackage, so it must be set before an install
 * starts. Completed or failed operations usually reload the package list, which rebuilds the view
 * models, and then fire a success or error trigger.
 */
using Installer.Client.StateMachine;
using Installer.Core.DTO;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Ninject.Extensions.Logging;
using AutoMapper;
using Installer.Client.Core.ViewModel.Installation;
using Installer.Client.Services.Installation;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.Installing.Data.FileLocking;
using Installer.Client.Core.Installing.Data.Models.Entities;
using System.IO;
using Installer.i18n;
using Installer.Client.Core;
using Installer.Client.Core.ProgressReporting;
using Installer.Client.Extensions;
using System.Configuration;
using Installer.Client.Services.Download;
using Installer.Client.Services.Tracking;
using Installer.Client.ViewModel.Popups;
using System.Runtime.CompilerServices;
using Installer.Client.Core.Extensions;

namespace Installer.Client.ViewModel.Installation
{
    public class InstallableVersionPackageRepository
    {
        private readonly IInstallationService _installationService;
        private readonly IDownloadService _downloadService;
        private readonly InstallerStateMachine _machine;
        private readonly SubPackageSelectionViewModel _subPackageSelectionViewModel;
        private readonly StaticImageDictionary _staticImages;
        private readonly Configuration _configuration;
        private readonly ILogger _logger;
        /// <summary>
        /// Set by CreateTempDowloadDirectory from configuration. Each downloaded version file is
        /// written here under its own file name and deleted after its install attempt.
        /// </summary>
        private string _tempDownloadDirectory;
        private readonly ITrackingService _trackingService;
        private readonly IMapper _mapper;

        public InstallableVersionPackageRepository(SubPackageSelectionViewModel subPackageSelectionViewModel, IInstallationService installationService, IDownloadService downloadService, ILogger logger, IMapper mapper, 
            InstallerStateMachine machine, StaticImageDictionary staticImages, ITrackingService trackingService, Configuration configuration)
        {
            _mapper = mapper;
            // Every dependency except the mapper is rejected when null.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _installationService = installationService ?? throw new ArgumentNullException(nameof(installationService));
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            _machine = machine ?? throw new ArgumentNullException(nameof(machine));
            _subPackageSelectionViewModel = subPackageSelectionViewModel ?? throw new ArgumentNullException(nameof(subPackageSelectionViewModel));
            _staticImages = staticImages ?? throw new ArgumentNullException(nameof(staticImages));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _trackingService = trackingService ?? throw new ArgumentNullException(nameof(trackingService));
            // Starts empty so the UI can bind before the first catalogue load.
            Sections = Array.Empty<PackageSection>();
            // Runs at construction, so files left in the download folder by an earlier run are
            // removed before any new download.
            CreateTempDowloadDirectory();
        }

        /// <summary>
        /// InstallableVersionPackageViewModels, which are already installed or partially installed
        /// </summary>
        public IEnumerable<InstallableVersionPackageViewModel> InstalledInstallableVersionPackages { get; private set; }

        /// <summary>
        /// All InstallableVersionPackageViewModels, that are grouped in sections, which are fetched from the API
        /// </summary>
        public IEnumerable<PackageSection> Sections { get; private set; }

        /// <summary>
        /// Flat representation of all InstallableVersionPackageViewModels, which are fetched from the API (without Sections)
        /// This list will be used in the process and not to represent the Packages in the UI
        /// </summary>
        public IEnumerable<InstallableVersionPackageViewModel> AllInstallableVersionPackages { get; private set; }

        /// <summary>
        /// The currently active InstallableVersionPackageViewModel
        /// This package will be used for either installation or uninstallation
        /// </summary>
        public InstallableVersionPackageViewModel CurrentPackage { get; set; }

        /// <summary>
        /// Installs CurrentPackage and returns true only when the whole install succeeded. A
        /// package with children installs each eligible child in turn. A package without children
        /// installs its own installables, and EvaluateInstallationAsync decides the result. Errors
        /// and cancellation are reported by firing the machine's error trigger with nextTrigger
        /// rather than by throwing.
        /// </summary>
        public async Task<bool> InstallPackageAsync(InstallerTriggers nextTrigger, CancellationToken cancellationToken)
        {
            if (CurrentPackage.HasChildren)
            {
                CurrentPackage.DisplayInstalling();
                // Only children whose status is something other than NotInstalled are installed.
                // The query is lazy and is evaluated again by Any and by the loop.
                var installedChildren = CurrentPackage.Children.Where(x => x.InstallationStatus != InstallationStatus.NotInstalled);
                var exceptions = new List<Exception>();
                // Starts as true only when at least one child qualifies. With no qualifying
                // children the method skips every branch below and returns false at the end
                // without firing a trigger.
                var installed = installedChildren.Any();

                foreach (var package in installedChildren)
                {
                    try
                    {
                        // The AND keeps one failed child from being hidden by later successes. For
                        // example, children returning true then false leave installed false.
                        installed &= await InstallAsync(package, package.Installables.ToList(), nextTrigger, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        // An exception from one child is collected so the remaining children are
                        // still attempted. Any collected exception turns the whole run into a
                        // download error below.
                        exceptions.Add(e);
                        _logger.ErrorException("Exception: ", e);
                    }
                    // InstallAsync resets ProgressCount and TotalCount on CurrentPackage for each
                    // child, so this compares the counters of the child just processed. A child
                    // whose version list was empty leaves TotalCount at 0 and is not marked here.
                    if (package is not null && CurrentPackage is not null && CurrentPackage.TotalCount != 0 && 
                        CurrentPackage.TotalCount == CurrentPackage.ProgressCount)
                    {
                        await _installationService.SetPackageAsInstalledAsync(package.PackageInfo);
                        await _installationService.SetInstallationAsSuccededAsync(package.PackageInfo.Id, CurrentPackage.PackageInfo.Id);
                    }
                }
                if (CurrentPackage is not null)
                {
                    // Hides progress before the outcome is decided, so the UI is reset whichever
                    // branch fires.
                    CurrentPackage.ShowProgress = false;
                    CurrentPackage.ShowCancelButton = false;
                }
                // Cancellation takes precedence over collected exceptions.
                if (cancellationToken.IsCancellationRequested)
                {
                    await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.info_setup_interrupted), nextTrigger);
                    return false;
                }
                else if (exceptions.Any())
                {
                    await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.error_download_file), nextTrigger);
                    return false;
                }
                else if (installed)
                {
                    // The parent is marked installed only after every qualifying child installed
                    // without exception. The reload then rebuilds the view models and fires the
                    // success trigger.
                    await _installationService.SetPackageAsInstalledAsync(CurrentPackage.PackageInfo);
                    await ReloadPackageAfterInstallationAsync(cancellationToken);
                    return true;
                }
            }
            else
            {
                string installationBasePath = _installationService.GetInstallDir();

                // A null Installables list does not match this check, because null compared with 0
                // is false.
                if (CurrentPackage.Installables?.Count == 0)
                {
                    await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.error_internet_connection), nextTrigger);
                    return false;
                }
                else if (!Directory.Exists(installationBasePath))
                {
                    await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(string.Format(Resources.error_permission_for_path,
                         Resources.error_install_path, installationBasePath)), nextTrigger);
                    return false;
                }

                CurrentPackage.DisplayInstalling();
                var installed = false;
                Exception? exception = null;
                try
                {
                    installed = await InstallAsync(CurrentPackage, CurrentPackage.Installables.ToList(), nextTrigger, cancellationToken);
                }
                catch (Exception e)
                {
                    exception = e;
                    _logger.ErrorException("Exception: ", e);
                }
                // Control passes to EvaluateInstallationAsync, which also handles a null
                // CurrentPackage, cancellation and an incomplete counter.
                return await EvaluateInstallationAsync(installed, nextTrigger, exception, cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Uninstalls the given package, or each child of it that is not NotInstalled. Every
        /// attempt is tracked before it starts, and the collected results decide the trigger that
        /// is fired.
        /// </summary>
        public async Task UninstallPackageAsync(InstallableVersionPackageViewModel package, InstallerTriggers nextTrigger, CancellationToken cancellationToken)
        {
            List<InstallationResult> results = new List<InstallationResult>();
            // Progress reports go to the package passed in, not to CurrentPackage, so uninstalling
            // a package other than the current one still shows its progress.
            InstallReportingAction reportingAction = new InstallReportingAction(report =>
            {
                package.DownloadPercentage = report.Percentage;
                package.InstallInfo = report.Info;
            });

            await _trackingService.TrackAsync(_machine.State, package.PackageInfo);
            package.DisplayUninstalling();
            if (package.HasChildren)
            {
                foreach (var item in package.Children.Where(x => x.InstallationStatus != InstallationStatus.NotInstalled))
                {
                    await _trackingService.TrackAsync(_machine.State, item.PackageInfo);
                    // Runs the service call off the calling thread and blocks that worker until
                    // the result arrives. The children are uninstalled one after another, not in
                    // parallel.
                    results.Add(await Task.Factory.StartNew(() => _installationService.UninstallPackageAsync(item.PackageInfo.Id, 
                        reportingAction).Result));
                }
            }
            else
            {
                results.Add(await Task.Factory.StartNew(() => _installationService.UninstallPackageAsync(package.PackageInfo.Id, 
                    reportingAction).Result));
            }
            // Empty folders are cleaned only after every uninstall attempt has finished.
            _installationService.RemoveEmptyFolders();

            await CheckIfInstallationResultsAsync(package, nextTrigger, results, cancellationToken);
        }

        /// <summary>
        /// Creates a directory on the local file system (if not already existing) in which files will be downloaded before being installed
        /// </summary>
        public void CreateTempDowloadDirectory()
        {
            // The folder path comes from the downloadDirectory application setting.
            _tempDownloadDirectory = _configuration.AppSettings.Settings["downloadDirectory"].Value;

            if (Directory.Exists(_tempDownloadDirectory))
            {
                // Only files directly in the folder are deleted. Subfolders and their contents are
                // left in place.
                foreach (var file in Directory.GetFiles(_tempDownloadDirectory))
                {
                    File.Delete(file);
                }
            }
            else
            {
                Directory.CreateDirectory(_tempDownloadDirectory);
            }
        }

        /// <summary>
        /// Queries the API to get all InstallableVersionPackages together with Metadata
        /// </summary>
        public async Task<IEnumerable<PackageSection>> QueryAllVersionsAsync(CancellationToken cancellationToken)
        {
            var info = await _downloadService.QueryVersionAsync(cancellationToken);

            // Materializes the async sequence, so every section and its packages are built before
            // this returns.
            return await CreateSectionsWithPackagesAsync(info, cancellationToken).ToListAsync();
        }

        /// <summary>
        /// Based on the given InstallationResult information is gathered, which address issues leading to an error
        /// </summary>
        /// <param name="result">InstallationResult within which is stored information about potential issues</param>
        /// <returns>Error string
        /// If no Errors occurs an empty string is returned
        /// Null is never returned</returns>
        public string EvaluateInstallationProcess(InstallationResult result)
        {
            // The message is chosen in order of precedence: an explicit Message first, then
            // locking processes, then locked file paths. When none of these apply the empty string
            // is returned.
            var messageError = string.Empty;

            if (!string.IsNullOrEmpty(result.Message))
            {
                messageError = result.Message;
            }
            else if (result.LockingFiles.Any())
            {
                // Collects distinct processes over all locked files. For example, two locked files
                // where only one names processes yield a message about those processes only, and
                // the file list is not shown.
                var lockingProcesses = result.LockingFiles
                    .Where(x => x.LockingProcesses.Count != 0)
                    .SelectMany(x => x.LockingProcesses)
                    .Distinct()
                    .ToList();
                if (lockingProcesses.Count != 0)
                {
                    messageError = string.Format(Resources.error_processes_locking, new FileLockInformation { LockingProcesses = lockingProcesses });
                }
                else
                {
                    // Reached only when no locked file names a process, so every listed path is
                    // shown, one per line.
                    var lockedFiles = result.LockingFiles.Where(x => x.LockingProcesses.Count == 0).Select(x => x.FilePath).Distinct().ToList();
                    messageError = string.Format(Resources.error_files_locked, string.Join("\n", lockedFiles));
                }
            }

            // The alert is shown on CurrentPackage even when the result belongs to another
            // package.
            if (!string.IsNullOrEmpty(messageError) && CurrentPackage is not null)
            {
                CurrentPackage.DisplayAlert(messageError);
            }

            return messageError;
        }

        /// <summary>
        /// Evaluates the installation atatus of a certain InstallableVersionPackageViewModel depending on
        /// - whether the selected and inspected package is the currently selected
        /// - whether the package is a delta installation
        /// </summary>
        /// <param name="item">The InstallableVersionPackageViewModel to be inspected</param>
        /// <param name="selectedPackage">The currently selected InstallableVersionPackageViewModel in the UI</param>
        public async Task EvaluateInstallationStatusAsync(InstallableVersionPackageViewModel item, InstallableVersionPackageViewModel selectedPackage = null)
        {
            // Only Installed, SetupInterrupted and NotInstalled lead to a display change. Any
            // other status leaves the item as it is.
            var installationStatus = await _installationService.GetInstallationStatusAsync(item.PackageInfo.Id);
            // A null delta list counts as installables left, because null compared with 0 yields
            // true for the inequality. An empty list means nothing remains to install.
            var installablesLeft = item.InstallableDeltaVersions?.Count != 0;

            if (installationStatus == InstallationStatus.Installed && installablesLeft)
            {
                item.DisplayUpdateAvailable();
            }
            else if (installationStatus == InstallationStatus.Installed && !installablesLeft)
            {
                item.DisplayInstalled(selectedPackage);
            }
            else if (installationStatus == InstallationStatus.SetupInterrupted)
            {
                item.DisplaySetupInterrupted();
            }
            else if (installationStatus == InstallationStatus.NotInstalled && installablesLeft)
            {
                // A NotInstalled item with an empty delta list is left in its current display
                // state.
                item.DisplayNotInstalled(selectedPackage);
            }
        }

        /// <summary>
        /// Removes all InstallableVersionPackageViewModels
        /// </summary>
        public void ResetPackages()
        {
            // Only the sections are cleared. InstalledInstallableVersionPackages,
            // AllInstallableVersionPackages and CurrentPackage keep their values.
            Sections = Array.Empty<PackageSection>();
        }

        /// <summary>
        /// Starts the Installable Package application on Windows
        /// </summary>
        public void StartPackageApplication()
        {
            // The start path and arguments of CurrentPackage are resolved against the install base
            // directory.
            ApplicationProcess.Run(_installationService.GetInstallDir(),
                CurrentPackage.PackageInfo.StartPath, CurrentPackage.PackageInfo.StartArguments);
        }

        public async Task LoadInstalledPackagesAsync()
        {
            var installedPackages = await _installationService.GetInstalledPackagesAsync();

            // Only top-level installed packages are turned into view models here. Their children
            // are built recursively by CreatePackages.
            InstalledInstallableVersionPackages = CreatePackages(installedPackages.Where(x => x.Parent is null)).ToList();
        }

        /// <summary>
        /// Returns the result of PrepareInstallableVersionPackagesAsync, which is false when a
        /// previously current package is no longer found or is a top-level package.
        /// </summary>
        public async Task<bool> LoadInstallableVersionPackagesAsync(CancellationToken cancellationToken = default)
        {
            var data = await QueryAllVersionsAsync(cancellationToken);

            return await PrepareInstallableVersionPackagesAsync(data);
        }

        /// <summary>
        /// Links each child to its parent one level deep. Grandchildren keep whatever parent their
        /// own parent was given.
        /// </summary>
        private static void SetParentPackage(List<InstallableVersionPackageViewModel> data)
        {
            foreach (var package in data.Where(x => x.HasChildren))
            {
                foreach (var child in package.Children)
                {
                    child.Parent = package;
                }
            }
        }

        /// <summary>
        /// Builds a DTO tree whose delta list for each package holds every grouped version matching
        /// one of its installables' ids. Installables with no matching group contribute nothing,
        /// and children are processed the same way recursively.
        /// </summary>
        private static InstallableVersionPackageDto AddDeltasForPackageRecursively(InstallableVersionPackageInfoDto package, IEnumerable<IGrouping<long, InstallableVersionInfo>> deltas)
        {
            var infos = package.Installables.SelectMany(x =>
            {
                var versions = deltas.FirstOrDefault(c => c.Key == x.Id)?.ToList();
                return versions ?? new List<InstallableVersionInfo>();
            }).ToList();
            return new InstallableVersionPackageDto
            {
                PackageInfo = package.PackageInfo,
                InstallableDeltaVersions = infos,
                Children = package?.Children?.Select(x => AddDeltasForPackageRecursively(x, deltas)).ToList()
            };
        }

        /// <summary>
        /// Lazy iterator that builds view models for packages read from the local install records.
        /// Each enumeration creates new instances, which is why callers materialize it once with
        /// ToList.
        /// </summary>
        private IEnumerable<InstallableVersionPackageViewModel> CreatePackages(IEnumerable<InstalledPackage> installedPackages, 
            InstallableVersionPackageViewModel parent = null)
        {
            string installationPath = _installationService.GetInstallDir();

            foreach (var installedPackage in installedPackages)
            {
                var model = new InstallableVersionPackageViewModel(_staticImages, installationPath)
                {
                    PackageInfo = installedPackage.Package,
                    InstallUpdateButtonName = Resources.button_install,
                    InstallActive = false,
                    InstallableDeltaVersions = new List<InstallableVersionInfo>(),
                    ShowPackageDescription = true,
                    Parent = parent
                };
                // Children are materialized right away so HasChildren and the menu items below see
                // the complete list. A null child list stays null.
                model.Children = installedPackage.Children != null ? CreatePackages(installedPackage.Children, model).ToList() : null;

                if (model.HasChildren)
                {
                    model.CreateMenutItems();
                }

                // Commands are bound to the machine after the children exist, for every model
                // including children.
                model.SetCommands(_machine);

                yield return model;
            }
        }

        /// <summary>
        /// Builds a single view model and recursively builds a new view model for each ancestor in
        /// the installed record's Parent chain. No Children are set on the ancestors.
        /// </summary>
        private InstallableVersionPackageViewModel CreatePackage(InstalledPackage installedPackage, string installationPath)
        {
            var model = new InstallableVersionPackageViewModel(_staticImages, installationPath)
            {
                PackageInfo = installedPackage.Package,
                InstallUpdateButtonName = Resources.button_install,
                InstallActive = false,
                InstallableDeltaVersions = new List<InstallableVersionInfo>(),
                ShowPackageDescription = true,
                Parent = installedPackage.Parent != null ? CreatePackage(installedPackage.Parent, installationPath) : null
            };

            return model;
        }

        /// <summary>
        /// Builds view models from catalogue DTOs, recursing into children. Delta versions are
        /// attached only when the install service reports the package as Installed.
        /// </summary>
        private async IAsyncEnumerable<InstallableVersionPackageViewModel> CreatePackagesAsync(List<InstallableVersionPackageInfoDto> packageDtos, List<IGrouping<long, InstallableVersionInfo>> deltas, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            string installationPath = _installationService.GetInstallDir();

            foreach (var packageInfoDto in packageDtos)
            {
                var model = new InstallableVersionPackageViewModel(_staticImages, installationPath)
                {
                    PackageInfo = _mapper.Map<PackageInfo>(packageInfoDto.PackageInfo),
                    InstallUpdateButtonName = Resources.button_install,
                    InstallActive = false,
                    Installables = packageInfoDto.Installables.ToList(),
                    ShowPackageDescription = true
                };
                // A package with no children gets an empty list rather than null.
                model.Children = packageInfoDto.Children.Count != 0 ? await CreatePackagesAsync(packageInfoDto.Children, deltas, cancellationToken).ToListAsync() : new();

                var installationStatus = await _installationService.GetInstallationStatusAsync(packageInfoDto.PackageInfo.Id);
                if (installationStatus == InstallationStatus.Installed)
                {
                    model.InstallableDeltaVersions = new List<InstallableVersionInfo>();
                    // Collects, for each installable of the package, the delta versions grouped
                    // under that installable's id. When no group exists for an id, nothing is
                    // added for it.
                    foreach (var installable in packageInfoDto.Installables)
                    {
                        var version = deltas.FirstOrDefault(x => x.Key == installable.Id);
                        if (version != null)
                        {
                            model.InstallableDeltaVersions.AddRange(version);
                        }
                    }
                }

                model.SetCommands(_machine);

                yield return model;
            }
        }

        /// <summary>
        /// Yields one section per top-level Category entry. Before that it collects the delta
        /// versions for every installable of successfully completed local installs, so that
        /// CreatePackagesAsync can attach them.
        /// </summary>
        private async IAsyncEnumerable<PackageSection> CreateSectionsWithPackagesAsync(IEnumerable<InstallableVersionPackageInfoDto> packages, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // A null catalogue yields no sections, and in that case no local install records are
            // read.
            if (packages is null)
            {
                yield break;
            }
            var installedPackages = await _installationService.GetInstalledPackagesAsync();
            // Only installs marked as succeeded with a non-null installable list count. Distinct
            // uses the installable type's own equality, and a null result becomes an empty list.
            var installedInstallables = installedPackages?.Where(x => x.HasSucceded && x.InstalledInstallables != null).SelectMany(x => x.InstalledInstallables).Distinct().ToList() ?? new();
            var deltas = new List<IGrouping<long, InstallableVersionInfo>>();
            foreach (var installedInstallable in installedInstallables)
            {
                // One service query per installed installable, passing that installable's last
                // update date.
                var packageVersions = await _downloadService.GetLatestInstallableVersionsAsync(installedInstallable.Id, installedInstallable.LastUpdateDate, cancellationToken);
                // Both branches add groups. An empty or null result adds nothing, and each
                // returned version falls into a group keyed by its id.
                deltas.AddRange(packageVersions is not null && packageVersions.Any() ? packageVersions.GroupBy(x => x.Id) : new List<InstallableVersionInfo>().GroupBy(x => x.Id));
            }
            foreach (var package in packages.Where(x => x.PackageInfo.Type == PackageType.Category).ToList())
            {
                // Category children of a category are skipped. Only non-Category children become
                // packages of the section.
                var installableVersionModels = await CreatePackagesAsync(package.Children.Where(x => x.PackageInfo.Type != PackageType.Category).ToList(), deltas, cancellationToken).ToListAsync();
                SetParentPackage(installableVersionModels);

                yield return new PackageSection
                {
                    Id = package.PackageInfo.Id,
                    Description = package.PackageInfo.Description,
                    SortOrder = package.PackageInfo.SortOrder,
                    Packages = installableVersionModels
                };
            }
        }

        /// <summary>
        /// Replaces Sections and rebuilds the flat and installed lists from the given sections. It
        /// then evaluates statuses, overrides Software entries, creates menus and rebinds
        /// CurrentPackage to the matching new instance. Passing an empty array clears the catalogue
        /// while still listing locally installed packages.
        /// </summary>
        private async Task<bool> PrepareInstallableVersionPackagesAsync(IEnumerable<PackageSection> data)
        {
            // Get all InstallableVersionPackageViewModels (flat without sections)
            Sections = data.ToList();
            List<InstallableVersionPackageViewModel> allInstallableVersionPackagesCombined = Sections.SelectMany(x => x.Packages).ToList();
            // Adds one level of children to the flat list. Deeper descendants are not included.
            allInstallableVersionPackagesCombined.AddRange(allInstallableVersionPackagesCombined.SelectMany(x => x.Children).ToList());

            // Check if some packages are installed offline - "Offline" is only displayed if not contained in data
            IEnumerable<InstalledPackage> installedPackages = await _installationService.GetInstalledPackagesAsync();
            // Packages from the catalogue whose id appears among the local install records.
            var installedInstallableVersionPackagesList = allInstallableVersionPackagesCombined.Where(x => installedPackages.Select(c => c.Package.Id).Contains(x.PackageInfo.Id)).ToList();
            // Top-level install records that have no counterpart in the catalogue. These become
            // view models built only from local data, so they still appear, for example when the
            // catalogue could not be loaded.
            var installedOffline = installedPackages.Where(x => x.Parent is null && !installedInstallableVersionPackagesList.Select(c => c.PackageInfo.Id).Contains(x.Package.Id)).ToList();
            if (installedOffline.Count != 0)
            {
                var installedOfflinePackages = CreatePackages(installedOffline).ToList();
                installedInstallableVersionPackagesList.AddRange(installedOfflinePackages);
                allInstallableVersionPackagesCombined.AddRange(installedOfflinePackages);
            }
            InstalledInstallableVersionPackages = installedInstallableVersionPackagesList;

            // Check installation State for given InstallableVersionPackageViewModel
            await SetInstallationStatusForPackageAsync(allInstallableVersionPackagesCombined, CurrentPackage);

	        // Set all Installed Softwares to not Installable -> we only want to display them, no other action
            foreach (var item in allInstallableVersionPackagesCombined.Where(x => x.PackageInfo.Type == PackageType.Software))
            {
                // Set after status evaluation, so it overrides whatever status was computed for
                // Software entries.
                item.InstallationStatus = InstallationStatus.NotInstallable;
                item.ShowPackageDescription = true;
            }

            foreach (var item in allInstallableVersionPackagesCombined.Where(x => x.HasChildren))
            {
                // Menu items are created after statuses are set and after the offline packages are
                // added.
                item.CreateMenutItems();
            }

            // Filter out child entries from main list
            AllInstallableVersionPackages = allInstallableVersionPackagesCombined.Where(x => !x.HasParent);

            // Reset currenctly selected package to not override new UI changes
            if (CurrentPackage is not null)
            {
                // Rebinds CurrentPackage to the new instance with the same id, or to null if it is
                // gone. Because reloads replace the instances, references to the old
                // CurrentPackage held elsewhere no longer receive updates.
                CurrentPackage = allInstallableVersionPackagesCombined?.FirstOrDefault(x => x.PackageInfo.Id == CurrentPackage.PackageInfo.Id);
                // Check if needed to prevent error after not checking process kill but triggering a refresh
                if (CurrentPackage is not null && CurrentPackage.HasParent)
                {
                    // The sub-package list is pointed at the new sibling instances of the current
                    // package.
                    _subPackageSelectionViewModel.Packages = CurrentPackage.Parent.Children;
                }
                else
                {
                    // Reached when the package disappeared or is a top-level package. For example,
                    // a current package without a parent makes a reload return false.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides the outcome of a single-package install in order: a missing package,
        /// cancellation, an exception, full success, partial success. When installed is false with
        /// no exception and no cancellation, InstallInstallableAsync has already fired the error,
        /// so nothing is fired here.
        /// </summary>
        private async Task<bool> EvaluateInstallationAsync(bool installed, InstallerTriggers nextTrigger, Exception exception, CancellationToken cancellationToken)
        {
            if (CurrentPackage is null)
            {
                await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.info_setup_interrupted), nextTrigger);
                return false;
            }
            else if (cancellationToken.IsCancellationRequested)
            {
                // Unlike the null case, this branch falls through to the final return false.
                await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.info_setup_interrupted), nextTrigger);
            }
            else if (exception is not null)
            {
                await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.error_download_file), nextTrigger);
            }
            else if (installed && CurrentPackage.ProgressCount == CurrentPackage.TotalCount)
            {
                if (CurrentPackage.Parent is not null)
                {
                    // The parent is marked installed before the child, and the success record
                    // links the child to the parent's id when there is one.
                    await _installationService.SetPackageAsInstalledAsync(CurrentPackage.Parent.PackageInfo);
                }
                await _installationService.SetPackageAsInstalledAsync(CurrentPackage.PackageInfo);
                await _installationService.SetInstallationAsSuccededAsync(CurrentPackage.PackageInfo.Id, CurrentPackage.Parent?.PackageInfo?.Id);
                CurrentPackage.ShowProgress = false;
                CurrentPackage.ShowCancelButton = false;
                await ReloadPackageAfterInstallationAsync(cancellationToken);
                return true;
            }
            else if (installed)
            {
                CurrentPackage.ShowProgress = false;
                CurrentPackage.ShowCancelButton = false;
                // installed was true but fewer versions were counted than expected, which is
                // reported as a download error.
                await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.error_download_file), nextTrigger);
            }

            return false;
        }

        private async Task ReloadPackageAfterInstallationAsync(CancellationToken cancellationToken)
        {
            // The reload replaces the view models and rebinds CurrentPackage. The success trigger
            // fires only when the package was found again.
            await LoadInstallableVersionPackagesAsync(cancellationToken);
            if (CurrentPackage is not null)
            {
                _machine.Fire(_machine.SuccessTrigger, Resources.info_package_installed, _machine.State);
            }
        }

        /// <summary>
        /// Marks a parent package as uninstalled when none of its children's ids appears among the
        /// ids of the local install records. A package without children is left unchanged.
        /// </summary>
        private async Task CheckIfParentIsUninstalledAsync(InstallableVersionPackageViewModel package)
        {
            var packages = await _installationService.GetInstalledPackagesAsync();
            var packageIds = packages.Select(c => c.Id);
            if (package.HasChildren && package.Children.FirstOrDefault(x => packageIds.Contains(x.PackageInfo.Id)) is null)
            {
                await _installationService.SetPackageAsUninstalledAsync(package.PackageInfo.Id);
                package.DisplayNotInstalled(null);
            }
        }

        /// <summary>
        /// Based on the API update information it is evaluated in which InstallationStatus a given package and its children are
        /// </summary>
        private async Task SetInstallationStatusForPackageAsync(List<InstallableVersionPackageViewModel> packages, InstallableVersionPackageViewModel selectedPackage)
        {
            // Children are evaluated before their parent, so the aggregate checks below see their
            // current statuses.
            foreach (var item in packages)
            {
                // Only Package and SetupFile entries with children are evaluated as groups. Every
                // other entry is evaluated on its own update list.
                if (item.HasChildren && (item.PackageInfo.Type == PackageType.Package || item.PackageInfo.Type == PackageType.SetupFile))
                {
                    await SetInstallationStatusForPackageAsync(item.Children, selectedPackage);

                    var installationStatus = await _installationService.GetInstallationStatusAsync(item.PackageInfo.Id);

                    if (installationStatus == InstallationStatus.Installed)
                    {
                        item.DisplayInstalled(selectedPackage);
                    }
                    else if (installationStatus == InstallationStatus.NotInstalled)
                    {
                        item.InstallActive = false;
                        if (item != selectedPackage)
                        {
                            item.ShowPackageDescription = true;
                        }
                        item.InstallUpdateButtonName = Resources.button_install;
                        item.UninstallActive = false;
                        item.InstallationStatus = InstallationStatus.NotInstalled;
                    }

                    // Child states override the parent's own status in the order UpdateAvailable,
                    // SetupInterrupted, Installed. For example, one interrupted child and one
                    // installed child make the parent show SetupInterrupted.
                    if (item.Children.FirstOrDefault(x => x.InstallationStatus == InstallationStatus.UpdateAvailable) is not null)
                    {
                        item.DisplayUpdateAvailable();
                    }
                    else if (item.Children.FirstOrDefault(x => x.InstallationStatus == InstallationStatus.SetupInterrupted) is not null)
                    {
                        item.DisplaySetupInterrupted();
                    }
                    else if (item.Children.FirstOrDefault(x => x.InstallationStatus == InstallationStatus.Installed) is not null)
                    {
                        item.DisplayInstalled(selectedPackage);
                    }
                }
                else
                {
                    // The delta list is replaced by the service's update list, and a null result
                    // stays null. EvaluateInstallationStatusAsync then treats that null as
                    // installables left.
                    var updates = await _installationService.GetUpdatesAsync(item.PackageInfo.Id, item.InstallableDeltaVersions);
                    item.InstallableDeltaVersions = updates?.ToList();
                    item.LastModifiedDate = await _installationService.GetInstallationDateAsync(item.PackageInfo.Id);
                    await EvaluateInstallationStatusAsync(item, selectedPackage);
                }
            }
        }

        /// <summary>
        /// After an uninstall, updates the parent's installed flag, reloads the catalogue, and
        /// fires an error for the first result that carries information, or success when no result
        /// does.
        /// </summary>
        private async Task CheckIfInstallationResultsAsync(InstallableVersionPackageViewModel package, InstallerTriggers nextTrigger, List<InstallationResult> results, CancellationToken cancellationToken)
        {
            // For a non-Category child, its parent may now have no installed children left. For a
            // package with children, the package itself is checked.
            if (package.HasParent && package.PackageInfo.Type != PackageType.Category)
            {
                await CheckIfParentIsUninstalledAsync(package.Parent);
            }
            else if (package.HasChildren)
            {
                await CheckIfParentIsUninstalledAsync(package);
            }

            // The reload runs before the trigger fires, so the state that follows sees the
            // refreshed list.
            await LoadInstallableVersionPackagesAsync(cancellationToken);

            if (package is not null)
            {
                var result = results.FirstOrDefault(x => x.HasInformation);
                if (result is not null)
                {
                    _machine.Fire(_machine.ErrorTrigger, result, nextTrigger);
                }
                else
                {
                    _machine.Fire(_machine.SuccessTrigger, Resources.info_package_uninstalled, _machine.State);
                }

                package.ShowProgress = false;
            }
            else
            {
                _machine.Fire(_machine.SuccessTrigger, Resources.info_package_uninstalled, _machine.State);
            }
        }

        /// <summary>
        /// First records delta versions for every installable, registering installables already
        /// present with this package. Then installs them in Priority order, stopping after the
        /// first failure. Progress counters live on CurrentPackage even when packageToInstall is a
        /// child.
        /// </summary>
        private async Task<bool> InstallAsync(InstallableVersionPackageViewModel packageToInstall, List<InstallableDto> installables, InstallerTriggers nextTrigger, CancellationToken cancellationToken)
        {
            bool installed = true;
            IEnumerable<InstalledInstallableInfo> installedInstallables = await _installationService.GetInstalledInstallablesAsync();

            packageToInstall.InstallableDeltaVersions = new List<InstallableVersionInfo>();
            foreach (InstallableDto installable in installables)
            {
                var installedInstallable = installedInstallables.FirstOrDefault(x => x.Id == installable.Id);
                if (installedInstallable is not null)
                {
                    await _installationService.SetInstallableAsInstalledAsync(installable.Id, packageToInstall.PackageInfo);
                }

                // An installable never installed uses DateTime.MinValue as its last update date. A
                // null version list from the service is treated as empty.
                DateTime installableInstallDate = installedInstallable?.LastUpdateDate ?? DateTime.MinValue;
                IEnumerable<InstallableVersionInfo> installableVersions = await _downloadService.GetLatestInstallableVersionsAsync(installable.Id, installableInstallDate, cancellationToken) ?? Array.Empty<InstallableVersionInfo>();
                if (installableVersions.Any())
                {
                    packageToInstall.InstallableDeltaVersions.AddRange(installableVersions);
                }
            }
            // TotalCount equals the number of collected versions. With none, both counters stay 0
            // and the method returns true.
            CurrentPackage.ProgressCount = 0;
            CurrentPackage.TotalCount = packageToInstall.InstallableDeltaVersions.Count;

            foreach (var versionInfo in packageToInstall.InstallableDeltaVersions.OrderBy(x => x.Priority))
            {
                // Once one version fails, the remaining versions are skipped. For example, with
                // three versions and the second failing, the third is not attempted and
                // ProgressCount ends at 1.
                if (installed)
                {
                    installed &= await InstallInstallableAsync(packageToInstall.PackageInfo, versionInfo, nextTrigger, cancellationToken);
                }
            }

            return installed;
        }

        /// <summary>
        /// Downloads and installs one version unless the service already reports it installed.
        /// Success increments ProgressCount on CurrentPackage. Failure reloads the packages and
        /// fires the error trigger itself, so callers only see false.
        /// </summary>
        private async Task<bool> InstallInstallableAsync(PackageInfo packageInfo, InstallableVersionInfo version, InstallerTriggers nextTrigger, CancellationToken cancellationToken)
        {
            var installed = await _installationService.CheckIfInstalledAsync(version, packageInfo);
            var installResult = new InstallationResult();
            // A version already installed counts as success without downloading. If cancellation
            // was requested before the download, installed stays false and the failure path below
            // runs with an empty result.
            if (!cancellationToken.IsCancellationRequested && !installed)
            {
                var tempDownloadPath = Path.Combine(_tempDownloadDirectory, version.FileName);
                try
                {
                    // A failed download has already updated the display inside
                    // DownloadVersionAsync. The error trigger is skipped when the failure came
                    // from cancellation.
                    if (!(await DownloadVersionAsync(version, tempDownloadPath, cancellationToken)))
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(Resources.error_download_file), nextTrigger);
                        }
                        return false;
                    }
                    InstallReportingAction reportingAction = new InstallReportingAction(report =>
                    {
                        CurrentPackage.DownloadPercentage = report.Percentage;
                        CurrentPackage.InstallInfo = report.Info;
                    });

                    // Task.Run with the token throws OperationCanceledException if cancellation is
                    // already requested before the work starts. That is caught below, and
                    // installed keeps its earlier false value.
                    await Task.Run(async () =>
                    {
                        installResult = await _installationService.InstallInstallableVersionAsync(packageInfo, version, version.IsFull, tempDownloadPath, reportingAction);
                        installed = installResult.InstallationState == InstallationState.Success;
                    }, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
                // The temporary file is removed whether the install succeeded, failed or was
                // cancelled.
                if (File.Exists(tempDownloadPath))
                {
                    File.Delete(tempDownloadPath);
                }
            }
            if (installed)
            {
                CurrentPackage.ProgressCount++;
            }
            else
            {
                // The reload has no cancellation token, so it completes even when the install was
                // cancelled.
                await LoadInstallableVersionPackagesAsync();
                // Check needed if reloading of packages fails
                if (CurrentPackage is not null)
                {
                    await _machine.FireAsync(_machine.ErrorTrigger, installResult, nextTrigger);
                    CurrentPackage.InstallUpdateButtonName = Resources.button_install;
                }
                else
                {
                    // When the reload dropped the current package, only the message of the result
                    // is passed on in a new result.
                    await _machine.FireAsync(_machine.ErrorTrigger, new InstallationResult(installResult.Message), nextTrigger);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads one version file while showing progress on CurrentPackage and resumes from the
        /// stored DownloadedBytes. It returns true only when the download service accepts the file
        /// as valid. An invalid file leaves the package in a resumable "continue" state.
        /// </summary>
        private async Task<bool> DownloadVersionAsync(InstallableVersionInfo version, string tempDownloadPath, CancellationToken cancellationToken)
        {
            CurrentPackage.InstallInfoFontWeight = "Normal";
            CurrentPackage.InstallInfo = string.Format(Resources.info_fetching_data, version.InstallableName);
            CurrentPackage.StatusImageSource = null;
            CurrentPackage.InstallInfo = string.Format(Resources.info_downloading, version.InstallableName);
            var client = new System.Net.Http.HttpClient();


            try
            {
                CurrentPackage.ShowProgress = true;
                CurrentPackage.ShowCancelButton = true;
                string downloadProgressStringFormat = Resources.info_download_progress;
                string downloadSpeedStringFormat = Resources.info_download_speed;

                var downloadedBytes = await _downloadService.DownloadVersionAsync(version, tempDownloadPath, progress =>
                    {
                        // The callback may run off the UI thread, so the view-model updates are
                        // marshalled through the WPF dispatcher.
                        App.Current.Dispatcher.Invoke(delegate
                        {
                            // For example, 52428800 bytes received of a 104857600-byte file give a
                            // ratio of 0.5 and 50 percent. Divided by 1048576 bytes per megabyte
                            // that shows 50.0 of 100.0.
                            var receivedBytesRatio = (double)progress.ReceivedBytes / version.FileLength;
                            var percentage = ((receivedBytesRatio) * 100);
                            var receivedMBs = Math.Round(progress.ReceivedBytes / 1048576.0, 1);
                            var lengthMBs = Math.Round(version.FileLength / 1048576.0, 1);
                            var speedMBs = Math.Round(progress.BytesPerSecond / 1048576.0, 1);

                            CurrentPackage.InstallInfoFontWeight = "Normal";
                            CurrentPackage.DownloadPercentage = int.Parse(Math.Truncate(percentage).ToString());
                            CurrentPackage.InstallInfo = string.Format(downloadProgressStringFormat, receivedMBs, lengthMBs);
                            CurrentPackage.InstallSpeedInfo = string.Format(downloadSpeedStringFormat, speedMBs);
                        });
                    }, CurrentPackage.DownloadedBytes, cancellationToken);

                if (_downloadService.IsFileValid(tempDownloadPath, version))
                {
                    CurrentPackage.InstallUpdateButtonName = Resources.button_install;
                    // A valid file clears the resume offset so the next version starts from zero.
                    CurrentPackage.DownloadedBytes = 0;
                }
                else
                {
                    _logger.Error("File " + tempDownloadPath + " could not be downloaded!");
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Without cancellation, the catalogue is cleared and only local packages
                        // are listed.
                        await PrepareInstallableVersionPackagesAsync(Array.Empty<PackageSection>());
                    }
                    else
                    {
                        // The caller's token is already cancelled, so a fresh token lets the
                        // reload run before the Cancel trigger fires.
                        cancellationToken = new CancellationTokenSource().Token;
                        await LoadInstallableVersionPackagesAsync(cancellationToken);
                        await _machine.FireAsync(InstallerTriggers.Cancel);
                    }
                    // Check needed if reloading of packages fails
                    if (CurrentPackage is not null)
                    {
                        CurrentPackage.InstallInfo = Resources.info_download_interrupted;
                        CurrentPackage.InstallInfoFontWeight = "Bold";
                        CurrentPackage.StatusImageSource = _staticImages[StatusImagePaths.Alert];
                        CurrentPackage.InstallUpdateButtonName = Resources.button_continue;
                        // The byte count returned by this attempt is stored so the next attempt
                        // can resume from it, and the button offers to continue.
                        CurrentPackage.DownloadedBytes = downloadedBytes;
                    }
                    return false;
                }
                // Reached only for a valid file, resetting the progress display for the next
                // version.
                CurrentPackage.DownloadPercentage = 0;
                CurrentPackage.InstallSpeedInfo = null;
            }
            finally
            {
                client.Dispose();
            }
            return true;
        }
    }
}
