/*
 * Exercises InstallationDbContext on a SQLite file and InstallationManager on top of it. The cases
 * are the schema a new file gets, installation status, which offered versions count as updates,
 * read-only mode, equality of InstalledPackage graphs, the text of an empty InstallationResult and
 * waiting on exited processes. Manager builds the manager with a logger that drops everything, and
 * other test classes reuse it with their own context.
 */
using System.IO;
using Installer.Client.Core.Installing;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.FileLocking;
using Installer.Client.Core.Installing.Data.Models;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Core.Installing.Data.Result;
using Installer.Core.DTO;
using Microsoft.EntityFrameworkCore;
using Ninject.Extensions.Logging;
using Xunit;

namespace Installer.Tests;

public sealed class InstallationDbTests : IDisposable
{
    /// <summary>
    /// xUnit creates the class once per test, so each test gets its own folder, and Dispose deletes
    /// it with the database inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("installer-db-").FullName;
    private string DbPath => Path.Combine(_dir, "installation.db");

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The installer-info file named here is expected not to exist, so there is no legacy file for
    /// the manager to move into the database.
    /// </summary>
    internal static InstallationManager Manager(InstallationDbContext db) =>
        new(new NullLogger(), null, "missing-installer-info.xml", "redirect", "scripts", new FileLockInspector(), db);

    [Fact]
    public async Task NewFileGetsEveryTableAndOpensAgain()
    {
        using (var db = new InstallationDbContext(DbPath))
        {
            var tables = db.Database.SqlQueryRaw<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
            var expected = db.Model.GetEntityTypes().Select(e => e.GetTableName()).Where(t => t != "Logs"); // Logs: the log sink's, kept out of migrations
            // Except leaves the model's tables that are missing from the file, so an empty result
            // means every one of them was created.
            Assert.Empty(expected.Except(tables));
            await Manager(db).SetInstallDirAsync("install-dir");
        }

        // Reopening the file checks that the install dir was written to disk and not only kept in
        // the first context.
        using var reopened = new InstallationDbContext(DbPath);
        Assert.Equal("install-dir", Manager(reopened).InstallDir);
    }

    [Fact]
    public async Task StatusTellsMissingInterruptedAndInstalledApart()
    {
        using var db = new InstallationDbContext(DbPath);
        // Package 1 has a record but did not succeed, package 2 succeeded and package 3 has none,
        // which gives the three statuses.
        db.Packages.Add(new InstalledPackage { Id = 1, Package = new PackageInfo { Id = 1 }, HasSucceded = false });
        db.Packages.Add(new InstalledPackage { Id = 2, Package = new PackageInfo { Id = 2 }, HasSucceded = true });
        await db.SaveChangesAsync();
        var manager = Manager(db);

        Assert.Equal(InstallationStatus.NotInstalled, await manager.GetInstallationStatusAsync(3));
        Assert.Equal(InstallationStatus.SetupInterrupted, await manager.GetInstallationStatusAsync(1));
        Assert.Equal(InstallationStatus.Installed, await manager.GetInstallationStatusAsync(2));
    }

    [Fact]
    public async Task UpdatesAreOnlyVersionsNewerThanInstalledOnes()
    {
        using var db = new InstallationDbContext(DbPath);
        // Installable 7 is installed at version 5; of the offered 4, 5 and 6 only 6 is newer, and
        // installable 8 has no record, so its version 1 counts as an update too.
        var installed = new InstalledInstallableInfo { Id = 7, InstalledInstallableVersion = 5, FileInfo = new(), Users = new() };
        db.Packages.Add(new InstalledPackage { Id = 1, Package = new PackageInfo { Id = 1 }, HasSucceded = true, InstalledInstallables = new() { installed } });
        await db.SaveChangesAsync();
        var offered = new[] { 4L, 5, 6 }.Select(v => new InstallableVersionInfo { Id = 7, VersionIndex = v })
            .Append(new InstallableVersionInfo { Id = 8, VersionIndex = 1 }).ToList();

        var updates = await Manager(db).GetUpdatesAsync(1, offered);

        Assert.Equal(new[] { (7L, 6L), (8L, 1L) }, updates.Select(x => (x.Id, x.VersionIndex)));
    }

    [Fact]
    public async Task UpdatesOfAllPackagesAreVersionsNewerThanInstalledOnes()
    {
        using var db = new InstallationDbContext(DbPath);
        // The installable record stands without a package here, and the overload without a package
        // id still compares against it: 5 equals the installed version, so only 6 remains.
        db.InstalledInstallableInfo.Add(new InstalledInstallableInfo { Id = 7, InstalledInstallableVersion = 5, FileInfo = new(), Users = new() });
        await db.SaveChangesAsync();
        var offered = new[] { 5L, 6 }.Select(v => new InstallableVersionInfo { Id = 7, VersionIndex = v });

        var updates = await Manager(db).GetUpdatesAsync(offered);

        Assert.Equal(new[] { 6L }, updates.Select(x => x.VersionIndex));
    }

    [Fact]
    public async Task ReadOnlyContextRefusesWrites()
    {
        // A writable context is created and disposed first so the file exists with its tables; the
        // second context opens it read-only, and the save must fail with DbUpdateException or a
        // subtype.
        new InstallationDbContext(DbPath).Dispose();
        using var db = new InstallationDbContext(DbPath, true);
        db.Users.Add(new User { Username = "user" });

        await Assert.ThrowsAnyAsync<DbUpdateException>(() => db.SaveChangesAsync());
    }

    [Fact]
    public void PackagesCompareWithTheirParentAndUnloadedLists()
    {
        // Each call builds a new parent and child that point at each other, and the two separate
        // graphs must come out equal with equal hash codes. Id 3 checks packages whose lists were
        // never set.
        InstalledPackage parent() { var p = new InstalledPackage { Id = 1 }; p.Children = new() { new InstalledPackage { Id = 2, Parent = p } }; return p; }
        var (left, right) = (parent(), parent());

        Assert.Equal(left.Children[0], right.Children[0]);
        Assert.Equal(left, right);
        Assert.Equal(left.GetHashCode(), right.GetHashCode());
        Assert.Equal(new InstalledPackage { Id = 3 }, new InstalledPackage { Id = 3 });
    }

    [Fact]
    public void ResultWithoutMessageOrLockingFilesReadsEmpty() => Assert.Equal(string.Empty, new InstallationResult().ToString());

    [Fact]
    public async Task WaitingForLockingProcessesPassesOneThatHasExited()
    {
        // The true command exits at once, and waiting for it first means its id no longer names a
        // running process; the wait on it must still return.
        using var exited = System.Diagnostics.Process.Start("true")!;
        exited.WaitForExit();

        await new FileLockInspector().WaitForProcessesAsync(new[] { exited.Id });
    }

    /// <summary>
    /// Discards every message, so the manager can be built without any logging set up.
    /// </summary>
    internal sealed class NullLogger : ILogger
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Warn(string message, Exception exception) { }
        public void WarnException(string message, Exception exception) { }
        public void Error(string message) { }
        public void Error(string message, Exception exception) { }
        public void ErrorException(string message, Exception exception) { }
    }
}
