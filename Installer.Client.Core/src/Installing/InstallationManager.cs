/*
 * Records installed packages, their installables and per-installable file lists in an Entity
 * Framework context, and performs the matching install, update and uninstall work under the
 * install directory. The constructor imports an XML installer-info file into the database if one
 * exists, then renames it. InstallVersionAsync opens a zip archive, runs pre-install scripts taken
 * from it, extracts the remaining entries, moves the other scripts into a per-installable script
 * folder, deletes files named in a per-version delete list, runs post-install scripts, and finally
 * records version and files. UninstallPackageAsync calls RemoveInstallableVersionAsync for each
 * installable, which runs uninstall scripts around TryDeleteFiles. Scripts run through cmd, either
 * as a direct or elevated process or as a Task Scheduler task for another user, and non-empty
 * redirected error output counts as failure. The context and the cached InstallationInfo row,
 * which InstallDir reads lazily, are shared by every method.
 */
namespace Installer.Client.Core.Installing;

using AutoMapper;
using Installer.Client.Core.Helpers;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.FileLocking;
using Installer.Client.Core.Installing.Data.Models;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Client.Core.ProgressReporting;
using Installer.Client.Core.ViewModel.Installation;
using Installer.Core.DTO;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32.TaskScheduler;
using Ninject;
using Ninject.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using InstallerInfo = Installer.Client.Core.Installing.Data.Serializable.InstallerInfo;
using Task = System.Threading.Tasks.Task;
using User = Installer.Client.Core.Installing.Data.Models.Entities.User;

 
/// <summary>
/// Every public operation goes through the one InstallationDbContext passed in, so entities loaded
/// by one call stay tracked and are seen by later calls until ClearDbCache detaches them.
/// </summary>
[SupportedOSPlatform("windows")]
public class InstallationManager
{
    /// <summary>
    /// Name that a delete list has at the archive root; TryExtractFile writes it under
    /// GetDeleteFileName instead, so each version keeps its own list.
    /// </summary>
    private const string _deleteInfoFilename = "filesToDelete.txt";
    /// <summary>
    /// Per-version delete-list name; for version 7 this yields "filesToDelete_7.txt", which
    /// TryToDeleteDeltaFiles then looks up in InstallDir.
    /// </summary>
    private static string GetDeleteFileName(long installedInstallableVersion) => $"filesToDelete_{installedInstallableVersion}.txt";

    /// <summary>
    /// Script file names for each combination of pre/post, install/uninstall and elevation, fetched
    /// once per instance; the same strings serve as archive entry names and as file names inside a
    /// per-installable script folder.
    /// </summary>
    private readonly string _installScriptPostUninstallElevated = InstallScripts.Get(ScriptTypes.Post | ScriptTypes.Uninstall | ScriptTypes.Elevated);
    private readonly string _installScriptPostUninstallUnelevated = InstallScripts.Get(ScriptTypes.Post | ScriptTypes.Uninstall | ScriptTypes.Unelevated);
    private readonly string _installScriptPostInstallElevated = InstallScripts.Get(ScriptTypes.Post | ScriptTypes.Install | ScriptTypes.Elevated);
    private readonly string _installScriptPostInstallUnelevated = InstallScripts.Get(ScriptTypes.Post | ScriptTypes.Install | ScriptTypes.Unelevated);
    private readonly string _installScriptPreInstallElevated = InstallScripts.Get(ScriptTypes.Pre | ScriptTypes.Install | ScriptTypes.Elevated);
    private readonly string _installScriptPreInstallUnelevated = InstallScripts.Get(ScriptTypes.Pre | ScriptTypes.Install | ScriptTypes.Unelevated);
    private readonly string _installScriptPreUninstallElevated = InstallScripts.Get(ScriptTypes.Pre | ScriptTypes.Uninstall | ScriptTypes.Elevated);
    private readonly string _installScriptPreUninstallUnelevated = InstallScripts.Get(ScriptTypes.Pre | ScriptTypes.Uninstall | ScriptTypes.Unelevated);
    /// <summary>
    /// Base path of the file that receives script error output; unelevated runs use this path with
    /// "_unelevated" appended, so elevated and unelevated runs never read each other's output.
    /// </summary>
    private readonly string _redirectFilePath;
    /// <summary>
    /// Asked for the processes holding files open before files or script folders are deleted.
    /// </summary>
    private readonly FileLockInspector _fileLockInspector;
    /// <summary>
    /// Folder name, combined with InstallDir by InstallScriptFolderPath; RemoveEmptyFolders also
    /// uses it as a filter so script folders are never pruned.
    /// </summary>
    private readonly string _installScriptFolderName;
    private readonly ILogger _logger;
    /// <summary>
    /// User whose per-user activation is tracked in each installable's Users list and for whom
    /// unelevated scripts may be scheduled.
    /// </summary>
    private readonly string _userName;
    private readonly InstallationDbContext _installationDbContext;
    private readonly IMapper _mapper;
    /// <summary>
    /// First InstallationInfo row, cached; InstallDir fills it only while it is null, and several
    /// methods reassign it with a fresh query.
    /// </summary>
    private InstallationInfo? _installationInfo;

    /// <summary>
    /// Stores the dependencies, then, if the XML installer-info file exists, copies it into the
    /// database in stages: installables, package data, top-level packages, child packages and the
    /// installation row, saving between stages so each later stage can query what the earlier one
    /// stored.
    /// </summary>
    public InstallationManager(
        ILogger logger,
        IMapper mapper,
        string installerInfoFile,
        string redirectFilePath,
        string installScriptFolderName,
        FileLockInspector fileLockInspector,
        InstallationDbContext installationDbContext,
        string? userName = null)
    {
        // A null or empty userName falls back to the user running this process.
        _userName = !string.IsNullOrEmpty(userName)
            ? userName
            : Environment.UserName;
        _redirectFilePath = redirectFilePath;
        _installScriptFolderName = installScriptFolderName;
        _fileLockInspector = fileLockInspector;
        // Only the logger is checked for null; the other arguments are stored as given.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _installationDbContext = installationDbContext;
        _mapper = mapper;

        if (File.Exists(installerInfoFile))
        {
            // Each installable becomes a record whose file entries all carry the installable's
            // version and its last update date as a UTC string, since the XML file keeps one date
            // per installable rather than per file.
            var info = LoadDeprecatedInstallerInfo(installerInfoFile);
            _installationDbContext.InstalledInstallableInfo.AddRange(info.Installables.Select((x) =>
                new InstalledInstallableInfo
                {
                    FileInfo = x.FilePaths
                        .Select(c => new FileData
                        {
                            LastWriteTimeUtc = x
                                .LastUpdateDate.ToUniversalTime().ToString(),
                            Version = x.InstalledInstallableVersion,
                            Path = c,
                        })
                        .ToList(),
                    InstalledInstallableVersion = x.InstalledInstallableVersion,
                    LastUpdateDate = x.LastUpdateDate.ToUniversalTime(),
                    Users = x.Users.Select(u => new User { Username = u })
                        .ToList(),
                    Id = x.InstallableId
                }));

            // Distinct removes repeated package data before mapping, by the equality that type
            // defines, so each package's data is stored once.
            _installationDbContext.PackageInfo.AddRange(_mapper.Map<List<PackageInfo>>(info.InstalledPackages.Select(x => x.Data).Distinct()));
            // Saving here lets the queries just below return the stored installables and package
            // data, which the package records need as references.
            _installationDbContext.SaveChanges();

            var installedInstallables = _installationDbContext.InstalledInstallableInfo.ToList();
            var packages = _installationDbContext.PackageInfo.ToList();
            // Top-level packages, those with no ParentId, are stored first so the second pass can
            // find them as parents.
            _installationDbContext.Packages.AddRange(info.InstalledPackages
                .Where((x) => !x.ParentId.HasValue)
                .Select(x =>
                    new InstalledPackage
                    {
                        Id = packages.FirstOrDefault(p => p.Id == x.Data.Id).Id,
                        Package = packages.FirstOrDefault(p => p.Id == x.Data.Id),
                        InstalledInstallables = installedInstallables
                            .Where(i => x.Installables.Contains(i.Id))
                            .ToList(),
                        HasSucceded = x.InstallationSucceded,
                    })
                .ToList());

            // This save makes the top-level packages visible to the query that the child pass
            // reads parents from.
            _installationDbContext.SaveChanges();

            var installedPackages = _installationDbContext.Packages.ToList();
            // Child packages look up their parent by the parent's package id among the saved
            // packages; with no match, FirstOrDefault leaves Parent null.
            _installationDbContext.Packages.AddRange(info.InstalledPackages
                .Where((x) => x.ParentId.HasValue)
                .Select(x =>
                    new InstalledPackage
                    {
                        Id = packages.FirstOrDefault(p => p.Id == x.Data.Id).Id,
                        Package = packages.FirstOrDefault(p => p.Id == x.Data.Id),
                        InstalledInstallables = installedInstallables
                            .Where(i => x.Installables.Contains(i.Id))
                            .ToList(),
                        HasSucceded = x.InstallationSucceded,
                        Parent = installedPackages
                            .FirstOrDefault(p => p.Package.Id == x.ParentId),
                    })
                .ToList());

            // An empty state string in the XML file becomes Success; any other text becomes
            // InstallationError.
            _installationDbContext.InstallationInfo.Add(new InstallationInfo
            {
                InstallationState = string.IsNullOrEmpty(info.InstallationState) ? InstallationState.Success : InstallationState.InstallationError,
                InstallDir = info.InstallDir,
                LastUpdateDate = info.LastUpdateDate.ToUniversalTime()
            });
            _installationDbContext.SaveChanges();
            // Renames the file in its folder, for example "info.xml" to "info_deprecated.xml",
            // overwriting an existing target, so the File.Exists check above fails on the next
            // construction and the import is not repeated.
            File.Move(installerInfoFile, Path.Combine(Path.GetDirectoryName(installerInfoFile), Path.GetFileNameWithoutExtension(installerInfoFile) + "_deprecated.xml"), true);
        }
    }

    /// <summary>
    /// Reads InstallDir from the cached InstallationInfo row, loading the first row on first use;
    /// returns null while no row exists.
    /// </summary>
    public string? InstallDir
    {
        get
        {
            // The query runs only while the cache is empty, so after a row is cached, changes to
            // it made elsewhere show here only when another method refreshes _installationInfo.
            if (_installationInfo == null)
            {
                _installationInfo = _installationDbContext.InstallationInfo.FirstOrDefault();
            }

            return _installationInfo?.InstallDir;
        }
    }

    /// <summary>
    /// Folder holding one subfolder of scripts per installable id; when InstallDir is unset or
    /// missing on disk, the bare folder name is returned and resolves against the current
    /// directory.
    /// </summary>
    private string InstallScriptFolderPath
    {
        get
        {
            if (InstallDir != null && !string.IsNullOrEmpty(InstallDir) && Directory.Exists(InstallDir))
            {
                return Path.Combine(InstallDir, _installScriptFolderName);
            }

            return _installScriptFolderName;
        }
    }

    /// <summary>
    /// Walks the tree depth first in input order: a node with children is replaced by its flattened
    /// descendants, and a leaf is kept unless its type is Module, Executable or Script. Example: A
    /// with children B (Module) and C (other), followed by leaf D (other), yields C, D. Nothing is
    /// reordered.
    /// </summary>
    public static IEnumerable<InstallableVersionPackageInfoDto> FlattenAndSortPackagesRecursively(
        IEnumerable<InstallableVersionPackageInfoDto> packages)
    {
        List<InstallableVersionPackageInfoDto> sortedPackageList = new List<InstallableVersionPackageInfoDto>();

        if (packages != null && packages.Any())
        {
            foreach (var item in packages)
            {
                if (item.Children != null && item.Children.Any())
                {
                    // Only nodes with at least one child recurse, so the recursive call always
                    // gets a non-empty list.
                    sortedPackageList.AddRange(FlattenAndSortPackagesRecursively(item.Children) ?? throw new NullReferenceException("Children"));
                }
                else
                {
                    // A leaf with null PackageInfo passes all three comparisons, since null
                    // differs from each type, and is kept.
                    if (item.PackageInfo?.Type != PackageType.Module
                        && item.PackageInfo?.Type != PackageType.Executable
                        && item.PackageInfo?.Type != PackageType.Script)
                    {
                        sortedPackageList.Add(item);
                    }
                }
            }

            return sortedPackageList;
        }

        // Null or empty input returns null rather than an empty list, so callers must check for
        // null.
        return null;
    }

    /// <summary>
    /// Yields lazily, so no process query runs until the result is enumerated; each name is
    /// lower-cased and passed to Process.GetProcessesByName, which expects names without the ".exe"
    /// extension.
    /// </summary>
    public static IEnumerable<Process> GetProcesses(IEnumerable<string> processList)
    {
        foreach (var item in processList)
        {
            var processes = Process.GetProcessesByName(item.ToLowerInvariant());
            if (processes.Any())
            {
                foreach (var process in processes)
                {
                    yield return process;
                }
            }
        }
    }

    /// <summary>
    /// Requires an InstallationInfo row; with none, FirstOrDefaultAsync returns null and the
    /// assignment throws. The update time is stamped in UTC and saved at once.
    /// </summary>
    public async Task SetInstallStateAsync(InstallationState installationState)
    {
        _installationInfo = await _installationDbContext.InstallationInfo.FirstOrDefaultAsync();
        _installationInfo.InstallationState = installationState;
        _installationInfo.LastUpdateDate = DateTime.UtcNow;

        await _installationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// A query returns an entity already tracked by the context without overwriting its values, so
    /// ReloadAsync is needed to pick up changes written to the database by another context.
    /// </summary>
    public async Task<InstallationInfo?> GetInstallationInfoAsync()
    {
        _installationInfo = await _installationDbContext.InstallationInfo.FirstOrDefaultAsync();

        if (_installationInfo != null)
        {
            await _installationDbContext.Entry(_installationInfo).ReloadAsync();
        }

        return _installationInfo;
    }

    /// <summary>
    /// Returns a detached snapshot that is not cached in _installationInfo; changes made to it are
    /// not saved.
    /// </summary>
    public async Task<InstallationInfo?> GetInstallationInfoWithoutTrackingAsync()
    {
        return await _installationDbContext.InstallationInfo.AsNoTracking().FirstOrDefaultAsync();
    }

    /// <summary>
    /// Detaches every tracked entity and drops unsaved changes, so the next queries read from the
    /// database; the entity cached in _installationInfo stays cached but detached.
    /// </summary>
    public void ClearDbCache()
    {
        _installationDbContext.ChangeTracker.Clear();
    }

    /// <summary>
    /// For each group, a stored group with the same Id that is not Equal to it is deleted with its
    /// paths and replaced; an equal stored group is left alone; a new group is added with its
    /// paths. Each group is saved on its own, so an exception keeps the groups saved before it, and
    /// it is logged and not rethrown.
    /// </summary>
    public async Task SaveInstallableExecutablePathGroupsAsync(IEnumerable<InstallableExecutablePathGroup> installedExecutablePathGroups)
    {
        try
        {
            foreach (var group in installedExecutablePathGroups)
            {
                var savedGroup = _installationDbContext.ExecutablePathGroups
                    .Include(x => x.InstallableExecutablePaths)
                    .FirstOrDefault(x => x.Id == group.Id);

                if (savedGroup != null)
                {
                    // A stored group whose path list is null is left as it is, even if it differs.
                    if (savedGroup.InstallableExecutablePaths != null
                        && !group.Equals(savedGroup))
                    {
                        _installationDbContext.ExecutablePaths.RemoveRange(savedGroup.InstallableExecutablePaths);
                        _installationDbContext.ExecutablePathGroups.Remove(savedGroup);
                        // Committing the delete first detaches the old entity, so adding the
                        // replacement with the same key does not clash with an entity still
                        // tracked as Deleted.
                        await _installationDbContext.SaveChangesAsync();
                        _installationDbContext.ExecutablePathGroups.Add(group);
                    }
                }
                else
                {
                    // Paths are added explicitly as well as the group.
                    _installationDbContext.ExecutablePaths.AddRange(group.InstallableExecutablePaths);
                    _installationDbContext.ExecutablePathGroups.Add(group);
                }

                await _installationDbContext.SaveChangesAsync();
            }
        }
        catch (Exception e)
        {
            _logger.ErrorException(e.Message, e);
        }
    }

    /// <summary>
    /// Returns detached groups with their paths loaded; edits to them are not saved.
    /// </summary>
    public async Task<List<InstallableExecutablePathGroup>> GetSavedInstallableExecutablePathGroupsAsync()
        => await _installationDbContext.ExecutablePathGroups.AsNoTracking()
            .Include(x => x.InstallableExecutablePaths)
            .ToListAsync();

    /// <summary>
    /// Resumes on the captured synchronization context after the query.
    /// </summary>
    public async Task<List<long>> GetInstalledInstallableIdsAsync()
        => await _installationDbContext.InstalledInstallableInfo
            .Select(x => x.Id)
            .ToListAsync()
            .ConfigureAwait(true);

    /// <summary>
    /// Finds the package record by its package data id, creating one that references packageData if
    /// none exists, and marks it succeeded.
    /// </summary>
    public async Task SetPackageAsInstalledAsync(PackageInfo packageData)
    {
        var package = await GetInstalledPackageAsync(packageData.Id);
        if (package == null)
        {
            package = new InstalledPackage { Id = packageData.Id, Package = packageData };
            _installationDbContext.Packages.Add(package);
        }

        package.HasSucceded = true;
        await _installationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Requires an existing package record; with none, the assignment throws. With a parentId,
    /// Parent is set to the record whose package id matches, or to null if there is none.
    /// </summary>
    public async Task SetInstallationAsSuccededAsync(long? packageId, long? parentId)
    {
        var package = await GetInstalledPackageAsync(packageId);
        if (parentId.HasValue)
        {
            package.Parent = await _installationDbContext.Packages.FirstOrDefaultAsync(x => x.Package.Id == parentId.Value);
        }

        package.HasSucceded = true;
        await _installationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Returns null, not an empty list, when no record exists for the package.
    /// </summary>
    public async Task<IEnumerable<InstalledInstallableInfo>> GetLastInstalledInstallableVersionsAsync(long packageId)
    {
        var installedPackage = await GetInstalledPackageAsync(packageId);
        if (installedPackage != null)
        {
            return installedPackage.InstalledInstallables;
        }

        return null;
    }

    /// <summary>
    /// Counts as installed when a record has the same id and a version at least as high; with
    /// version 5 installed, index 4 gives true and index 6 gives false.
    /// </summary>
    public async Task<bool> CheckIfInstalledAsync(InstallableVersionInfo info, CancellationToken cancellationToken)
    {
        var installedInstallable = await _installationDbContext.InstalledInstallableInfo.FirstOrDefaultAsync(x => x.Id == info.Id && x.InstalledInstallableVersion >= info.VersionIndex, cancellationToken);
        return installedInstallable != null;
    }

    /// <summary>
    /// Makes the same version check, and when it passes, links the installed installable to the
    /// package, creating the package record if needed, so an installable already present through
    /// another package is tracked for this one as well.
    /// </summary>
    public async Task<bool> CheckIfInstalledAsync(long id, long version, PackageInfo packageData)
    {
        var installedInstallable = await _installationDbContext.InstalledInstallableInfo.FirstOrDefaultAsync(x => x.Id == id && x.InstalledInstallableVersion >= version);
        var package = await GetInstalledPackageAsync(packageData.Id);
        if (installedInstallable != null)
        {
            if (package == null)
            {
                package = new InstalledPackage
                {
                    Id = packageData.Id,
                    InstalledInstallables = new List<InstalledInstallableInfo>(1) { installedInstallable },
                    Package = packageData,
                };

                _installationDbContext.Packages.Add(package);
            }
            else if (package.InstalledInstallables.FirstOrDefault(x => x.Id == installedInstallable.Id) == null)
            {
                package.InstalledInstallables.Add(installedInstallable);
            }

            // Saves only in the installed case; a false result changes nothing.
            await _installationDbContext.SaveChangesAsync();
            return true;
        }

        return false;
    }

    public async Task<IEnumerable<InstalledInstallableInfo>> GetInstalledInstallablesAsync()
    {
        return await _installationDbContext.InstalledInstallableInfo.ToListAsync();
    }

    /// <summary>
    /// Returns the installed version numbers, not the installable ids.
    /// </summary>
    public async Task<List<long>> GetInstalledInstallablesAsCopyAsync()
    {
        return await _installationDbContext.InstalledInstallableInfo.Select((x) => x.InstalledInstallableVersion).ToListAsync();
    }

    /// <summary>
    /// Loads each package with its children, its parent and the parent's package data, its own
    /// package data and its installables.
    /// </summary>
    public async Task<IEnumerable<InstalledPackage>> GetInstalledPackagesAsync()
    {
        return await _installationDbContext.Packages
            .Include(x => x.Children)
            .Include(x => x.Parent)
            .ThenInclude(x => x.Package)
            .Include(x => x.Package)
            .Include(x => x.InstalledInstallables)
            .ToListAsync();
    }

    /// <summary>
    /// Projects top-level packages that have package data, ordered by SortOrder, into view models;
    /// children carry only their package data, and the status comes from HasSucceded. The
    /// projection runs in the database query.
    /// </summary>
    public async Task<List<InstallableVersionPackageViewModel>> GetInstalledPackagesAsProjectionAsync()
    {
        return await _installationDbContext.Packages
            .Where((x) => x.Parent == null && x.Package != null)
            .OrderBy((x) => x.Package.SortOrder)
            .Select((x) => new InstallableVersionPackageViewModel
            {
                Children = x.Children.Select((c) => new InstallableVersionPackageViewModel
                {
                    PackageInfo = c.Package,
                }).ToList(),
                PackageInfo = x.Package,
                InstallationStatus = x.HasSucceded ? InstallationStatus.Installed : InstallationStatus.NotInstalled,
            })
            .ToListAsync();
    }

    /// <summary>
    /// Copies the sort and display fields from the entry with the same package id onto each tracked
    /// package's data; packages without an entry keep their values, and entries for packages not
    /// installed are ignored.
    /// </summary>
    public async Task RefreshPackagesAsync(List<InstallableVersionPackageInfoDto> sortedInfo)
    {
        var installedPackages = await GetInstalledPackagesAsync();
        foreach (var package in installedPackages)
        {
            var sortedInfoItem = sortedInfo.FirstOrDefault(x => x.PackageInfo.Id == package.Package.Id);
            if (sortedInfoItem != null)
            {
                package.Package.SortOrder = sortedInfoItem.PackageInfo.SortOrder;
                package.Package.StartPath = sortedInfoItem.PackageInfo.StartPath;
                package.Package.StartArguments = sortedInfoItem.PackageInfo.StartArguments;
                package.Package.Name = sortedInfoItem.PackageInfo.Name;
                package.Package.Description = sortedInfoItem.PackageInfo.Description;
                package.Package.ContextMenuApplicationName = sortedInfoItem.PackageInfo.ContextMenuApplicationName;
                package.Package.IconUrl = sortedInfoItem.PackageInfo.IconUrl;
            }
        }

        await _installationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// No record gives NotInstalled, a succeeded record Installed, and a record that exists without
    /// success SetupInterrupted.
    /// </summary>
    public async Task<InstallationStatus> GetInstallationStatusAsync(long packageId)
    {
        var package = await GetInstalledPackageAsync(packageId);
        return package == null ? InstallationStatus.NotInstalled : package.HasSucceded ? InstallationStatus.Installed : InstallationStatus.SetupInterrupted;
    }

    /// <summary>
    /// When the package has installables, keeps offered versions that the package does not list yet
    /// or that are newer than an installed record with the same id; otherwise returns the input
    /// unchanged. Example: the package lists installable 3 at version 5, and (3,6) and (4,1) are
    /// kept while (3,5) is dropped.
    /// </summary>
    public async Task<IEnumerable<InstallableVersionInfo>> GetUpdatesAsync(long packageId, IEnumerable<InstallableVersionInfo> installableVersions)
    {
        var package = await GetInstalledPackageAsync(packageId);
        // Versions are compared against every installed record, not only those linked to this
        // package.
        var installedInstallables = await _installationDbContext.InstalledInstallableInfo.ToListAsync();
        if (package != null && package.InstalledInstallables.Count != 0)
        {
            return installableVersions
                ?.Where((x) => !package.InstalledInstallables.Any((c) => c.Id == x.Id)
                                || installedInstallables.Any((c) => c.Id == x.Id && x.VersionIndex > c.InstalledInstallableVersion));
        }

        return installableVersions;
    }

    /// <summary>
    /// Unlike the overload above, only already-installed installables with a newer offered version
    /// are returned; installables not installed at all are left out.
    /// </summary>
    public async Task<IEnumerable<InstallableVersionInfo>> GetUpdatesAsync(IEnumerable<InstallableVersionInfo> installableVersions)
    {
        var installedInstallables = await _installationDbContext.InstalledInstallableInfo.ToListAsync();
        return installableVersions
            .Where((x) => installedInstallables.Any((c) => c.Id == x.Id && x.VersionIndex > c.InstalledInstallableVersion));
    }

    /// <summary>
    /// Creates the InstallationInfo row with state Success when none exists, otherwise updates the
    /// directory of the first row.
    /// </summary>
    public async Task SetInstallDirAsync(string installDir)
    {
        _installationInfo = await _installationDbContext.InstallationInfo.FirstOrDefaultAsync();
        if (_installationInfo == null)
        {
            _installationDbContext.InstallationInfo.Add(new InstallationInfo { InstallDir = installDir, InstallationState = InstallationState.Success });
        }
        else
        {
            _installationInfo.InstallDir = installDir;
        }

        await _installationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Removes installables used by no package or by this package alone, except those in
    /// installablesToRemain, then deletes the package records and the installable records. The
    /// first failing removal returns its result at once, leaving the package records in place.
    /// </summary>
    public async Task<InstallationResult> UninstallPackageAsync(long id, List<long> installablesToRemain, InstallReportingAction reportingAction, bool skipScripts = false)
    {
        var result = new InstallationResult();

        if (!string.IsNullOrEmpty(InstallDir))
        {
            var package = await GetInstalledPackageAsync(id);
            if (package != null)
            {
                // Uninstall installables
                var installables = await _installationDbContext.InstalledInstallableInfo
                    .Where((x) => x.Packages.Count == 0
                                || (x.Packages.Count == 1
                                    && x.Packages.FirstOrDefault((c) => c.Id == package.Id) != null))
                    .ToListAsync();

                if (installablesToRemain != null)
                {
                    installables = installables.Where(x => !installablesToRemain.Contains(x.Id)).ToList();
                }

                var counter = installables.Count; // count for percentage
                var index = 0; // index of counter loop
                foreach (var installableInfo in installables)
                {
                    // Each installable gets an equal slice of the progress range; with 4
                    // installables, index 1 reports 25 to 50. With none, the loop does not run, so
                    // the division never happens.
                    reportingAction.SetPercentages((int)Math.Truncate((double)index / counter * 100d), (int)Math.Truncate((double)(index + 1) / counter * 100d));

                    var uninstallResult = await RemoveInstallableVersionAsync(installableInfo, reportingAction);
                    if (uninstallResult.InstallationState != InstallationState.Success)
                    {
                        return uninstallResult;
                    }

                    index++;
                }

                package.InstalledInstallables = null;
                _installationDbContext.PackageInfo.Remove(package.Package);
                package.Package = null;
                await _installationDbContext.SaveChangesAsync();

                _installationDbContext.Packages.Remove(package);
                _installationDbContext.InstalledInstallableInfo.RemoveRange(installables);
                await _installationDbContext.SaveChangesAsync();

                // The script root folder is removed only once no subfolders or files remain in it.
                if (IsDirectoryEmpty(InstallScriptFolderPath))
                {
                    Directory.Delete(InstallScriptFolderPath);
                }
            }
            else
            {
                result.Message = Installer.i18n.Resources.error_package_not_installed;
                result.InstallationState = InstallationState.UninstallationError;
            }
        }
        else
        {
            result.Message = Installer.i18n.Resources.error_install_path;
            result.InstallationState = InstallationState.UninstallationError;
        }

        return result;
    }

    /// <summary>
    /// Resets the version to 0 and the date to MinValue and saves before touching files, so an
    /// interrupted removal leaves the installable failing the version check in
    /// CheckIfInstalledAsync. Then runs pre-uninstall scripts, deletes files, runs post-uninstall
    /// scripts, removes the script folder, drops file records and deactivates the current user.
    /// Without file records the result is returned untouched.
    /// </summary>
    public async Task<InstallationResult> RemoveInstallableVersionAsync(InstalledInstallableInfo installableInfo, InstallReportingAction reportingAction, bool checkForLockedFiles = true)
    {
        var result = new InstallationResult();
        if (installableInfo?.FileInfo != null)
        {
            // Descending ordinal order puts a path before any path that is its prefix, for example
            // "a/b/c" before "a/b". The sequence is lazy and is read when TryDeleteFiles calls
            // ToArray.
            IEnumerable<string> filePaths = installableInfo.FileInfo.OrderByDescending((x) => x.Path).Select((x) => Path.Combine(InstallDir, x.Path));
            string uninstallDirectoryScriptPath = Path.Combine(InstallScriptFolderPath, installableInfo.Id.ToString());
            installableInfo.LastUpdateDate = DateTime.MinValue;
            installableInfo.InstalledInstallableVersion = 0;
            await _installationDbContext.SaveChangesAsync();

            // Scripts run from the installable's folder under the script root; a missing script
            // counts as success.
            if (!TryRunScripts(uninstallDirectoryScriptPath, _installScriptPreUninstallElevated, _installScriptPreUninstallUnelevated, ref result))
            {
                return result;
            }

            if (!TryDeleteFiles(filePaths, reportingAction, checkForLockedFiles, ref result))
            {
                return result;
            }

            if (!TryRunScripts(uninstallDirectoryScriptPath, _installScriptPostUninstallElevated, _installScriptPostUninstallUnelevated, ref result))
            {
                return result;
            }

            // The script folder is deleted only if it exists and none of its files is reported as
            // locked.
            if (Directory.Exists(uninstallDirectoryScriptPath)
                && !_fileLockInspector.GetLockingFileInformation(Directory.GetFiles(uninstallDirectoryScriptPath)).Any())
            {
                Directory.Delete(uninstallDirectoryScriptPath, true);
            }

            // File records are removed and the list cleared; deactivation then runs the user
            // pre-uninstall script if the current user is recorded, and saves.
            _installationDbContext.FileData.RemoveRange(installableInfo.FileInfo);
            installableInfo.FileInfo = null;
            await DeactivateInstallationForUserAsync(installableInfo);

            await _installationDbContext.SaveChangesAsync();
        }

        return result;
    }

    /// <summary>
    /// Removes only the package record and its package data; no files are touched.
    /// </summary>
    public async Task SetPackageAsUninstalledAsync(long packageId)
    {
        var package = await GetInstalledPackageAsync(packageId);
        if (package != null)
        {
            _installationDbContext.PackageInfo.Remove(package.Package);
            _installationDbContext.Packages.Remove(package);
            await _installationDbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Links the installable to the package and marks it succeeded, creating the package record
    /// from a mapped copy of packageData when missing; Contains compares tracked entity references,
    /// so an installable already linked is not added twice.
    /// </summary>
    public async Task TrackPackageAsync(PackageInfo packageData, long installableId)
    {
        var package = await GetInstalledPackageAsync(packageData.Id);
        var installedInstallable = await _installationDbContext.InstalledInstallableInfo.FirstOrDefaultAsync((x) => x.Id == installableId);
        if (package == null)
        {
            package = new InstalledPackage
            {
                Package = _mapper.Map<PackageInfo>(packageData),
                Id = packageData.Id,
                HasSucceded = true,
                InstalledInstallables = new List<InstalledInstallableInfo>(1) { installedInstallable },
            };

            _installationDbContext.Packages.Add(package);
        }
        else
        {
            if (!package.InstalledInstallables.Contains(installedInstallable))
            {
                package.InstalledInstallables.Add(installedInstallable);
            }

            package.HasSucceded = true;
        }

        await _installationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Installs only when no record exists or the installed version is lower; with version 4
    /// installed, index 4 skips straight to user activation and index 5 installs. Extraction,
    /// script runs and deletions happen before the new version is recorded. Any failed step returns
    /// its result before the version is updated, so a retry repeats the whole installation.
    /// </summary>
    public async Task<InstallationResult> InstallVersionAsync(long installableId, long versionIndex, DateTime versionDate, bool deletePrevious, string filePath, InstallReportingAction reportingAction)
    {
        var result = new InstallationResult();

        if (!string.IsNullOrEmpty(InstallDir))
        {
            var installableInfo = await _installationDbContext.InstalledInstallableInfo.Include((x) => x.Users).FirstOrDefaultAsync((x) => x.Id == installableId);
            if (installableInfo == null || installableInfo.InstalledInstallableVersion < versionIndex)
            {
                _logger.Debug($"Install installable: {installableId} ({versionIndex})");
                if (installableInfo != null)
                {
                    // Without deletePrevious, the new files are written over the old ones, and the
                    // old file records stay and are appended to below.
                    if (deletePrevious)
                    {
                        _logger.Debug($"Deleting previous version ({installableInfo.InstalledInstallableVersion})");
                        result = await DeletePreviousVersionAsync(installableId, reportingAction, installableInfo);
                        if (result.InstallationState != InstallationState.Success)
                        {
                            return result;
                        }
                    }
                }
                else
                {
                    // A new record is saved before extraction, so it exists even if a later step
                    // fails.
                    installableInfo = new InstalledInstallableInfo { FileInfo = new List<FileData>(), Id = installableId };
                    _installationDbContext.InstalledInstallableInfo.Add(installableInfo);
                    await _installationDbContext.SaveChangesAsync();
                }

                // extracting
                var fileDataList = new List<FileData>();
                _logger.Debug($"Reading {filePath}");
                // The archive is disposed before scripts are moved, so no entry stream remains
                // open.
                using (var archive = ZipFile.OpenRead(filePath))
                {
                    var entries = archive.Entries;

                    // Each pre-install script is extracted from the archive into the script folder
                    // and run before any other file is written, elevated first and unelevated
                    // second.
                    if (!TryRunPreInstallScriptFromArchive(archive, _installScriptPreInstallElevated, fileDataList, installableId, versionIndex, true, ref result))
                    {
                        return result;
                    }

                    if (!TryRunPreInstallScriptFromArchive(archive, _installScriptPreInstallUnelevated, fileDataList, installableId, versionIndex, false, ref result))
                    {
                        return result;
                    }

                    // Extracts the other entries; the pre-install scripts already handled are
                    // skipped there.
                    if (!TryToExtractFiles(versionIndex, reportingAction, ref result, fileDataList, entries))
                    {
                        return result;
                    }
                }

                // Scripts extracted into the root of InstallDir are moved into this installable's
                // script folder, so later runs find them there.
                MoveInstallScripts(installableId, versionIndex, fileDataList);

                // The delta pass works on the records of earlier versions, empty for a new
                // installable, and drops records of files it deletes.
                if (!TryToDeleteDeltaFiles(installableInfo.FileInfo, reportingAction, versionIndex, ref result))
                {
                    return result;
                }

                // Post-install scripts run only after the files are in place and the delta files
                // are gone.
                if (!TryRunScripts(Path.Combine(InstallScriptFolderPath, installableId.ToString()), _installScriptPostInstallElevated, _installScriptPostInstallUnelevated, ref result))
                {
                    return result;
                }

                // Version, date and file records are written only after every step above has
                // succeeded.
                installableInfo.InstalledInstallableVersion = versionIndex;
                installableInfo.LastUpdateDate = versionDate;
                installableInfo.FileInfo.AddRange(fileDataList);
                await _installationDbContext.SaveChangesAsync();
            }

            // Runs for an up-to-date installable as well, so a user not yet recorded still gets
            // the user install script.
            if (!await ActivateInstallationForUserAsync(installableInfo))
            {
                result.Message = "Could not run user installation script";
                result.InstallationState = InstallationState.ExecutingScriptError;
                return result;
            }
            // The row exists here because InstallDir was just read from it; its update time is
            // stamped in UTC.
            _installationInfo = await _installationDbContext.InstallationInfo.FirstOrDefaultAsync();
            _installationInfo.LastUpdateDate = DateTime.UtcNow;
            await _installationDbContext.SaveChangesAsync();

            result.InstallationState = InstallationState.Success;
        }
        else
        {
            result.Message = Installer.i18n.Resources.error_install_path;
            result.InstallationState = InstallationState.InstallationError;
        }

        return result;
    }

    /// <summary>
    /// Returns true when the path is empty or the file does not exist, since there is nothing to
    /// run. Otherwise runs the script either as a scheduled task or as a direct process, then
    /// treats any text in the redirect file as failure, storing it in result.
    /// </summary>
    public bool TryRunScript(string scriptPath, ref InstallationResult result, bool runAsAdmin, bool deleteAfterRun = true)
    {
        // Elevated and unelevated runs write to different files.
        string redirectFilePath = runAsAdmin ? _redirectFilePath : _redirectFilePath + "_unelevated";
        if (!string.IsNullOrEmpty(scriptPath) && File.Exists(scriptPath))
        {
            // The scheduled-task branch is taken only for unelevated scripts when _userName is set
            // and does not contain the current user name as a substring; a domain-qualified form
            // of the current user's name contains it and takes the direct branch.
            if (!runAsAdmin && !string.IsNullOrEmpty(_userName) && !_userName.Contains(Environment.UserName))
            {
                _logger.Debug("Run script with TaskScheduler: " + scriptPath);
                using TaskService ts = new TaskService();
                // The task name depends only on _userName, and the task is deleted again after the
                // run.
                string taskName = "Calleto User Install Task for " + _userName;

                // Create a new task
                TaskDefinition td = ts.NewTask();

                // Add a trigger (e.g., daily)
                td.Triggers.Add(new DailyTrigger { DaysInterval = 2 });

                // Add an action (e.g., run a program)
                td.Actions.Add(new ExecAction("RunHidden.exe", $"cmd /c \"{scriptPath.Replace(@" ", "^ ")}\" \"{InstallDir.Replace(@" ", "^ ")}\" >> {redirectFilePath} 2>&1", Directory.GetCurrentDirectory()));

                // Set the task to run as soon as possible
                td.Settings.StartWhenAvailable = true;
                // In the action above, cmd escapes spaces with "^ ", the install directory is
                // passed as the script's first argument, and stdout with stderr is appended to the
                // redirect file. UserId makes the task run as _userName, and StartWhenAvailable
                // together with the explicit Run starts it without waiting for the daily trigger.
                td.Principal.UserId = _userName;

                // Register the task
                Microsoft.Win32.TaskScheduler.Task task = ts.RootFolder.RegisterTaskDefinition(taskName, td);

                // Run the task immediately
                task.Run();

                // Wait until the task is not running
                System.Threading.Thread.Sleep(1000);
                // Polls once a second after a first one-second pause and blocks the calling
                // thread; the loop ends only when the task leaves the Running state.
                while (task.State == TaskState.Running)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                ts.RootFolder.DeleteTask(taskName, false);
                // The script is deleted only if the task is confirmed gone and deleteAfterRun is
                // set.
                if (ts.GetTask(taskName) == null && deleteAfterRun)
                {
                    File.Delete(scriptPath);
                }
            }
            else
            {
                // The direct branch runs cmd with the script and InstallDir as arguments, sending
                // stderr to the redirect file. UseShellExecute is required for the "runas" verb to
                // trigger elevation.
                _logger.Debug("Run script as admin: " + scriptPath);
                using Process installProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo(scriptPath)
                    {
                        FileName = @"C:\Windows\System32\cmd.exe",
                        Arguments = $@"/c """"{scriptPath}"" ""{InstallDir}"" 1>&2 2> ""{redirectFilePath}""""",
                        WorkingDirectory = InstallDir,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        UseShellExecute = true,
                    },
                    EnableRaisingEvents = true,
                };

                if (runAsAdmin)
                {
                    installProcess.StartInfo.Verb = "runas";
                }

                // The Exited handler, enabled by EnableRaisingEvents, deletes the script only when
                // no error output was written, so a failing script stays on disk.
                installProcess.Exited += new EventHandler((s, e) =>
                {
                    if (deleteAfterRun)
                    {
                        var redirectFileContent = File.Exists(redirectFilePath) ? File.ReadAllText(redirectFilePath) : string.Empty;
                        if (string.IsNullOrEmpty(redirectFileContent))
                        {
                            File.Delete(scriptPath);
                        }
                    }
                });

                try
                {
                    installProcess.Start();
                    // Start throws when the process cannot be launched, for example when elevation
                    // is declined, and that failure is reported as ExecutingScriptError.
                    installProcess.WaitForExit();
                }
                catch (Exception e)
                {
                    _logger.ErrorException("Could not execute script!", e);
                    result.Message = e.Message;
                    result.InstallationState = InstallationState.ExecutingScriptError;
                    return false;
                }
            }

            // Both branches end here; the redirect file is deleted after reading so the next run
            // starts with no output.
            if (File.Exists(redirectFilePath))
            {
                string errorMessage = File.ReadAllText(redirectFilePath);
                File.Delete(redirectFilePath);

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _logger.Warn(errorMessage);
                    result.Message = errorMessage;
                    result.InstallationState = InstallationState.ExecutingScriptError;
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Deletes empty subfolders of InstallDir from the bottom up, skipping any whose path contains
    /// the script folder name; InstallDir itself is kept.
    /// </summary>
    public void RemoveEmptyFolders()
    {
        RemoveEmptyFoldersRecursively(InstallDir, new string[] { _installScriptFolderName });
    }

    /// <summary>
    /// Activates the current user for every installed installable; the non-short-circuit &amp;
    /// keeps processing the rest after a failure and returns false if any failed.
    /// </summary>
    public async Task<bool> ActivateInstallationForUserAsync()
    {
        var result = true;
        var installedInstallables = await _installationDbContext.InstalledInstallableInfo.Include((x) => x.Users).ToListAsync();
        foreach (var installableInfo in installedInstallables)
        {
            result = result & await ChangeInstallationForUserAsync(installableInfo, InstallScripts.Get(ScriptTypes.Post | ScriptTypes.User | ScriptTypes.Install | ScriptTypes.Unelevated), true);
        }

        return result;
    }

    /// <summary>
    /// Newest log entry by TimeStamp, tracked by the context; null when there are none.
    /// </summary>
    public async Task<Log> GetLatestLogAsync()
        => await _installationDbContext.Logs.OrderByDescending(x => x.TimeStamp).FirstOrDefaultAsync();

    public async Task<Log> GetLatestLogWithoutTrackingAsync()
        => await _installationDbContext.Logs.AsNoTracking().OrderByDescending(x => x.TimeStamp).FirstOrDefaultAsync();

    /// <summary>
    /// Runs the user pre-uninstall script and drops the current user from the installable's Users,
    /// only if that user is recorded there.
    /// </summary>
    public async Task<bool> DeactivateInstallationForUserAsync(InstalledInstallableInfo installableInfo)
    {
        return await ChangeInstallationForUserAsync(installableInfo, InstallScripts.Get(ScriptTypes.Pre | ScriptTypes.User | ScriptTypes.Uninstall | ScriptTypes.Unelevated), false);
    }

    /// <summary>
    /// Newest LastUpdateDate among installables linked to the package, or default(DateTime) when
    /// there are none; packageId must have a value.
    /// </summary>
    public async Task<DateTime> GetInstallationDateAsync(long? packageId)
    {
        return await _installationDbContext.InstalledInstallableInfo.Where((x) => x.Packages.Select((x) => x.Id).Contains(packageId.Value)).OrderByDescending((x) => x.LastUpdateDate).Select((x) => x.LastUpdateDate).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Ids of installables linked to the package; packageId must have a value.
    /// </summary>
    public async Task<List<long>> GetInstallablesOfPackageAsync(long? packageId)
    {
        return await _installationDbContext.InstalledInstallableInfo.Where((x) => x.Packages.Select((x) => x.Id).Contains(packageId.Value)).Select((x) => x.Id).ToListAsync();
    }

    /// <summary>
    /// A missing directory counts as not empty, so callers never try to delete it.
    /// </summary>
    private static bool IsDirectoryEmpty(string item)
        => Directory.Exists(item)
            && Directory.GetDirectories(item).Length == 0 && Directory.GetFiles(item).Length == 0;

    /// <summary>
    /// Resolves the path against the current directory and strips a trailing separator; combined
    /// with GetRelativePath against the same directory, "bin/app.dll" becomes "bin\app.dll" on
    /// Windows and "dir/" becomes "dir".
    /// </summary>
    private static string NormalizePath(string path)
    {
        return new DirectoryInfo(path).FullName.TrimEnd(Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// GetFullPath resolves ".." segments, and the appended separator keeps a sibling with the same
    /// prefix out. With base C:\App, C:\App\x is inside, C:\App2\x is not and C:\App\..\x resolves
    /// to C:\x, which is not. The comparison ignores case.
    /// </summary>
    private static bool IsPathInsideDirectory(string baseDirectory, string path)
    {
        var basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    private static InstallerInfo LoadDeprecatedInstallerInfo(string filePath)
    {
        return XmlSerializeHelper.DeserializeFromXmlFile<InstallerInfo>(filePath);
    }

    /// <summary>
    /// Recurses first so a folder whose subfolders were all deleted can itself be deleted; any
    /// exception is swallowed, leaving the remaining folders of that level unvisited.
    /// </summary>
    private static void RemoveEmptyFoldersRecursively(string baseDirectory, string[] filter)
    {
        try
        {
            string[] subfolders = Directory.GetDirectories(baseDirectory);
            for (int index = 0; index < subfolders.Length; ++index)
            {
                string directory = subfolders[index];
                RemoveEmptyFoldersRecursively(directory, filter);
                // The filter is a substring test on the whole path, so any folder below a script
                // folder is kept as well.
                if (Directory.GetFiles(directory).Length == 0 && Directory.GetDirectories(directory).Length == 0 && !filter.Any(x => directory.Contains(x)))
                {
                    Directory.Delete(directory, false);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Extracts each entry to its path under InstallDir, stopping at the first entry that resolves
    /// outside InstallDir or fails to extract. Progress is reported every 20 entries and at the
    /// last; with 45 entries, at 0, 20, 40 and 44.
    /// </summary>
    private bool TryToExtractFiles(long versionIndex, InstallReportingAction reportingAction, ref InstallationResult result, List<FileData> fileDataList, ReadOnlyCollection<ZipArchiveEntry> entries)
    {
        _logger.Debug($"extracting {entries.Count} files ({versionIndex})");

        for (var i = 0; i < entries.Count; i++)
        {
            // Pre-install scripts were already extracted into the script folder and run, so they
            // are not written into InstallDir.
            if (entries[i].FullName == _installScriptPreInstallElevated
                || entries[i].FullName == _installScriptPreInstallUnelevated)
            {
                continue;
            }

            var targetPath = Path.Combine(InstallDir, entries[i].FullName);
            if (!IsPathInsideDirectory(InstallDir, targetPath))
            {
                result.Message = "Archive entry points outside the install directory: " + entries[i].FullName;
                result.InstallationState = InstallationState.ExtractingFileError;
                _logger.Error(result.Message);
                return false;
            }

            if (!TryExtractFile(entries[i], fileDataList, versionIndex, targetPath, ref result))
            {
                return false;
            }

            if (i % 20 == 0 || i == (entries.Count - 1))
            {
                reportingAction.Report(i, entries.Count, Installer.i18n.Resources.info_extracting_data);
            }
        }

        return true;
    }

    /// <summary>
    /// Creates the installable's script folder if needed and moves each known script type from
    /// InstallDir into it, recording the scripts in fileDataList.
    /// </summary>
    private void MoveInstallScripts(long installableId, long versionIndex, List<FileData> fileDataList)
    {
        // Move install scripts
        var installScriptFolderPath = Path.Combine(InstallScriptFolderPath, installableId.ToString());

        if (!Directory.Exists(installScriptFolderPath))
        {
            new DirectoryInfo(installScriptFolderPath).Create();
        }

        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Post | ScriptTypes.Uninstall | ScriptTypes.Elevated, fileDataList, versionIndex, true, false);
        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Post | ScriptTypes.Uninstall | ScriptTypes.Unelevated, fileDataList, versionIndex, true, false);
        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Pre | ScriptTypes.Uninstall | ScriptTypes.Elevated, fileDataList, versionIndex, true, true);
        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Pre | ScriptTypes.Uninstall | ScriptTypes.Unelevated, fileDataList, versionIndex, true, true);
        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Post | ScriptTypes.User | ScriptTypes.Install | ScriptTypes.Unelevated, fileDataList, versionIndex, true, true);
        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Post | ScriptTypes.Install | ScriptTypes.Unelevated, fileDataList, versionIndex, true, true);
        InstallScripts.MoveFileIfExists(InstallDir, installScriptFolderPath, ScriptTypes.Post | ScriptTypes.Install | ScriptTypes.Elevated, fileDataList, versionIndex, true, true);
    }

    /// <summary>
    /// Runs the pre-uninstall scripts and deletes every file of the previous version, then removes
    /// its file records. Unlike RemoveInstallableVersionAsync, it keeps the script folder and the
    /// version number and runs no post-uninstall or user scripts. The result starts as Success so
    /// the caller's check passes when nothing fails.
    /// </summary>
    private async Task<InstallationResult> DeletePreviousVersionAsync(long installableId, InstallReportingAction reportingAction, InstalledInstallableInfo installableInfo)
    {
        var result = new InstallationResult { InstallationState = InstallationState.Success };
        // Files are deleted in record order here, not sorted.
        IEnumerable<string> filePaths = installableInfo.FileInfo.Select((x) => Path.Combine(InstallDir, x.Path));

        if (!TryRunScripts(Path.Combine(InstallScriptFolderPath, installableId.ToString()), _installScriptPreUninstallElevated, _installScriptPreUninstallUnelevated, ref result))
        {
            return result;
        }

        if (!TryDeleteFiles(filePaths, reportingAction, true, ref result))
        {
            return result;
        }

        _installationDbContext.FileData.RemoveRange(installableInfo.FileInfo);
        await _installationDbContext.SaveChangesAsync();

        return result;
    }

    /// <summary>
    /// Acts only when the user's recorded state differs from the target: listed XOR activate is
    /// true for an unlisted user being activated or a listed user being deactivated. Activation
    /// records the user only if the script succeeds, while deactivation removes the user whatever
    /// the script returns. Scripts run unelevated and are kept on disk.
    /// </summary>
    private async Task<bool> ChangeInstallationForUserAsync(InstalledInstallableInfo installableInfo, string scriptFileName, bool activate)
    {
        if ((installableInfo?.Users?.FirstOrDefault((x) => x != null && x.Username == _userName) != null) ^ activate)
        {
            var scriptPath = Path.Combine(InstallScriptFolderPath, installableInfo.Id.ToString(), scriptFileName);
            // One User row per username is shared by all installables.
            var user = await _installationDbContext.Users.FirstOrDefaultAsync((x) => x.Username == _userName);
            if (activate)
            {
                var result = new InstallationResult();
                if (TryRunScript(scriptPath, ref result, false, false))
                {
                    if (user == null)
                    {
                        user = new User { Username = _userName };
                        _installationDbContext.Users.Add(user);
                        // The new user is saved first so the link added below refers to a stored
                        // row.
                        await _installationDbContext.SaveChangesAsync();
                    }

                    if (installableInfo.Users == null)
                    {
                        _logger.Debug("installableInfo.Users empty");
                        installableInfo.Users = new List<User>();
                    }

                    installableInfo.Users.Add(user);
                }
                else
                {
                    return false;
                }
            }
            else if (user != null)
            {
                var result = new InstallationResult();
                TryRunScript(scriptPath, ref result, false, false);
                installableInfo.Users.Remove(user);
            }
        }

        await _installationDbContext.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Activates _userName for this installable using the user post-install script.
    /// </summary>
    private async Task<bool> ActivateInstallationForUserAsync(InstalledInstallableInfo installableInfo)
    {
        return await ChangeInstallationForUserAsync(installableInfo, InstallScripts.Get(ScriptTypes.Post | ScriptTypes.User | ScriptTypes.Install | ScriptTypes.Unelevated), true);
    }

    /// <summary>
    /// Returns true when the archive has no such entry; otherwise extracts the script into the
    /// installable's script folder and runs it, deleting it afterwards unless it reports errors.
    /// </summary>
    private bool TryRunPreInstallScriptFromArchive(
        ZipArchive archive,
        string scriptName,
        List<FileData> fileDataList,
        long installableId,
        long versionIndex,
        bool elevated,
        ref InstallationResult result)
    {
        var scriptEntry = archive.Entries.FirstOrDefault((x) => x.FullName == scriptName);
        if (scriptEntry != null)
        {
            var installScriptFolderPath = Path.Combine(InstallScriptFolderPath, installableId.ToString());

            if (!Directory.Exists(installScriptFolderPath))
            {
                new DirectoryInfo(installScriptFolderPath).Create();
            }

            var tempScriptFullName = Path.Combine(installScriptFolderPath, scriptName);
            if (!TryExtractFile(scriptEntry, fileDataList, versionIndex, tempScriptFullName, ref result))
            {
                return false;
            }

            if (!TryRunScript(tempScriptFullName, ref result, elevated))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Entries with no file name, such as folder entries ending in a separator, are skipped and
    /// count as success. A root-level delete list is written under its per-version name in
    /// InstallDir. Each extracted file is recorded with its entry path made relative, except files
    /// whose name starts with "InstallerApi" and delete lists.
    /// </summary>
    private bool TryExtractFile(ZipArchiveEntry entry, List<FileData> fileDataList, long versionIndex, string copyPath, ref InstallationResult result)
    {
        if (!string.IsNullOrEmpty(Path.GetFileName(entry.FullName)))
        {
            // Only a delete list at the archive root is redirected, since FullName is compared;
            // the record check below compares Name, so a delete list at any depth is left
            // unrecorded.
            if (entry.FullName.Equals(_deleteInfoFilename))
            {
                copyPath = Path.Combine(InstallDir, GetDeleteFileName(versionIndex));
            }

            try
            {
                // Parent folders are created first, because ExtractToFile does not create them.
                Directory.CreateDirectory(Path.GetDirectoryName(copyPath));
                // Existing files are overwritten.
                entry.ExtractToFile(copyPath, true);

                if (!entry.Name.StartsWith("InstallerApi")
                    && !entry.Name.Equals(_deleteInfoFilename))
                {
                    fileDataList.Add(new FileData
                    {
                        Path = Path.GetRelativePath(Environment.CurrentDirectory, NormalizePath(entry.FullName)),
                        Version = versionIndex,
                        LastWriteTimeUtc = new FileInfo(copyPath).LastWriteTimeUtc.ToString(),
                    });
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                result.Message = string.Format(Installer.i18n.Resources.error_permission_for_path, uae.Message, InstallDir);
                result.InstallationState = InstallationState.AuthorizationError;
                _logger.ErrorException(result.Message, uae);
                return false;
            }
            catch (FileNotFoundException fnfe)
            {
                result.Message = string.Format(Installer.i18n.Resources.error_folder_protected, fnfe.Message);
                _logger.ErrorException(result.Message, fnfe);
                result.InstallationState = InstallationState.ExtractingFileError;
                return false;
            }
            catch (IOException ioe)
            {
                result.Message = ioe.Message ?? "";
                _logger.ErrorException(result.Message, ioe);
                result.InstallationState = InstallationState.ExtractingFileError;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs the elevated script, then the unelevated one, from scriptBasePath; a missing script
    /// counts as success, and the first failure stops the sequence.
    /// </summary>
    private bool TryRunScripts(string scriptBasePath, string elevatedScriptName, string unelevatedScriptName, ref InstallationResult result)
    {
        if (!TryRunScript(Path.Combine(scriptBasePath, elevatedScriptName), ref result, true))
        {
            return false;
        }

        if (!TryRunScript(Path.Combine(scriptBasePath, unelevatedScriptName), ref result, false))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches on the package data id, not the record's own key, and loads the package data,
    /// installables and parent.
    /// </summary>
    private async Task<InstalledPackage?> GetInstalledPackageAsync(long? packageId)
        => await _installationDbContext.Packages.Include((x) => x.Package)
            .Include((x) => x.Package)
            .Include((x) => x.InstalledInstallables)
            .Include((x) => x.Parent)
            .FirstOrDefaultAsync((x) => x.Package.Id == packageId);

    /// <summary>
    /// Splits the progress range in half: lock checking reports over the first half and deletion
    /// over the second. With a 20 to 60 range, locks report 20 to 40 and deletion 40 to 60. Any
    /// locked file fails the whole call before anything is deleted.
    /// </summary>
    private bool TryDeleteFiles(IEnumerable<string> files, InstallReportingAction? reportingAction, bool checkForLockedFiles, ref InstallationResult result)
    {
        var filesToDelete = files.ToArray();

        // The midpoint is truncated, so a 41-point range gives a 20-point first half;
        // reportingAction is dereferenced and must not be null.
        var reportingCheckForLocksAction = new InstallReportingAction(
                reportingAction.Action,
                reportingAction.ProgressStartValue,
                reportingAction.ProgressStartValue + int.Parse(Math.Truncate((float)(reportingAction.ProgressEndValue - reportingAction.ProgressStartValue) / 2).ToString()));

        var lockedFiles = checkForLockedFiles
            ? _fileLockInspector.GetLockingFileInformation(filesToDelete, reportingCheckForLocksAction).ToList()
            : new List<FileLockInformation>();

        var reportingDirectoryAction = new InstallReportingAction(reportingAction.Action, reportingCheckForLocksAction.ProgressEndValue, reportingAction.ProgressEndValue);
        // The caller's action has its percentages changed here as well.
        reportingAction.SetPercentages(reportingCheckForLocksAction.ProgressEndValue, 100);

        if (lockedFiles.Count != 0)
        {
            result.LockingFiles = lockedFiles;
            result.InstallationState = InstallationState.UninstallationError;
            return false;
        }
        else
        {
            var directoriesToDelete = new List<string>();
            var count = 0;
            for (int i = 0; i < filesToDelete.Length; i++)
            {
                // Missing files are skipped, but their folders still become candidates for
                // deletion.
                if (File.Exists(filesToDelete[i]))
                {
                    try
                    {
                        File.Delete(filesToDelete[i]);
                    }
                    catch
                    {
                        // A file that cannot be deleted is reported as the locking file and stops
                        // the loop, leaving earlier deletions in place.
                        result.LockingFiles = new List<FileLockInformation> { new FileLockInformation { FilePath = filesToDelete[i] } };
                        result.InstallationState = InstallationState.UninstallationError;
                        return false;
                    }
                }

                var deletingDirectory = Path.GetDirectoryName(filesToDelete[i]);
                // Only consecutive repeats are collapsed, so a folder can appear twice; the second
                // IsDirectoryEmpty check then finds it gone and skips it.
                if (count == 0 || directoriesToDelete[count - 1] != deletingDirectory)
                {
                    directoriesToDelete.Add(deletingDirectory);
                    count++;
                }

                if (i % 50 == 0 || i == (filesToDelete.Length - 1))
                {
                    reportingDirectoryAction.Report(i, filesToDelete.Length, Installer.i18n.Resources.info_cleaning_files);
                }
            }

            // Longer paths go first so a subfolder is removed before its parent is checked; only
            // folders that directly held a listed file are considered.
            foreach (var directory in directoriesToDelete.OrderByDescending((x) => x.Length))
            {
                if (IsDirectoryEmpty(directory))
                {
                    try
                    {
                        Directory.Delete(directory);
                    }
                    catch
                    {
                        result.LockingFiles = new List<FileLockInformation> { new FileLockInformation { FilePath = directory } };
                        result.InstallationState = InstallationState.UninstallationError;
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reads this version's delete list from InstallDir, deletes each listed path that resolves
    /// inside InstallDir, expanding folders through a recursive GetFileSystemEntries, and deletes
    /// the list file itself. It then drops the matching file records. Without a list file it
    /// returns true.
    /// </summary>
    private bool TryToDeleteDeltaFiles(List<FileData> filePaths, InstallReportingAction reportingAction, long installableVersion, ref InstallationResult result)
    {
        // Delete files for update
        string deleteFileName = GetDeleteFileName(installableVersion);
        string deleteFilePath = Path.Combine(InstallDir, deleteFileName);

        if (File.Exists(deleteFilePath))
        {
            // Each line is normalized as in TryExtractFile, so "bin/old.dll" becomes "bin\old.dll"
            // and matches the stored record path.
            var lines = File.ReadAllLines(deleteFilePath)
                .Select((x) => Path.GetRelativePath(Environment.CurrentDirectory, NormalizePath(x)))
                .ToList();
            // The list file's own name is added so it is deleted along with the listed files.
            lines.Add(deleteFileName);

            if (lines != null && lines.Count != 0)
            {
                var filesToDelete = new List<string>();
                // Lines that resolve outside InstallDir are not deleted, though their records are
                // still compared below.
                foreach (var fullPath in lines.Select((x) => Path.Combine(InstallDir, x)).Where((x) => IsPathInsideDirectory(InstallDir, x)).ToList())
                {
                    if (Directory.Exists(fullPath))
                    {
                        filesToDelete.AddRange(Directory.GetFileSystemEntries(fullPath, string.Empty, SearchOption.AllDirectories));
                    }
                    else
                    {
                        filesToDelete.Add(fullPath);
                    }
                }

                if (!TryDeleteFiles(filesToDelete, reportingAction, true, ref result))
                {
                    return false;
                }

                foreach (var path in lines)
                {
                    // Paths are compared exactly, so a record is dropped only when it was stored
                    // in the same normalized form.
                    var fileData = filePaths.FirstOrDefault((x) => x.Path.Equals(path));
                    if (fileData != null)
                    {
                        filePaths.Remove(fileData);
                        _installationDbContext.FileData.Remove(fileData);
                    }
                }
            }
            else
            {
                _logger.Error("Could not delete files in " + deleteFileName + ".");
                result.Message = string.Format(Installer.i18n.Resources.error_delete_files_in, deleteFileName);
                return false;
            }
        }

        return true;
    }
}
