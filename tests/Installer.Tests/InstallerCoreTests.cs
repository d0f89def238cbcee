/*
 * Checks that DTOs built twice from the same values collapse to one under Distinct, so they behave
 * as keys in hashed collections, including groups that hold lists and packages that hold arrays.
 * It also checks that RecurringTask runs its action again after a run throws. That test sets an
 * interval of 0, waits at most ten seconds for the second run and then cancels the loop.
 */
using Installer.Core;
using Installer.Core.DTO;
using Xunit;

namespace Installer.Tests;

public class InstallerCoreTests
{
    [Fact]
    public void EqualPackageDataCountsOnceInHashedCollections()
    {
        InstallableExecutablePathDto path() => new() { Id = 1, InstallableId = 2, ApplicationName = "App", ExecutablePath = "a.exe" };
        InstallableVersionPackageInfoDto package() => new() { PackageInfo = new() { Id = 3, Name = "Package" }, Installables = new[] { new InstallableDto { Id = 2 } }, Children = new() };

        Assert.Single(new[] { path(), path() }.Distinct());
        Assert.Single(new[] { new InstallableExecutablePathGroupDto { Id = 4, InstallableExecutablePaths = new() { path() } },
            new InstallableExecutablePathGroupDto { Id = 4, InstallableExecutablePaths = new() { path() } } }.Distinct());
        Assert.Single(new[] { package(), package() }.Distinct());
        Assert.Single(new[] { package().PackageInfo, package().PackageInfo }.Distinct());
    }

    [Fact]
    public async Task RecurringTaskRunsAgainAfterAFailedRun()
    {
        using var cancellation = new CancellationTokenSource();
        var runs = 0;
        var secondRun = new TaskCompletionSource();
        RecurringTask.Run(() =>
        {
            // The first run throws, as a run that cannot reach the server would; only a later run
            // completes the wait.
            if (++runs == 1) throw new InvalidOperationException("server not reached");
            secondRun.TrySetResult();
            return Task.CompletedTask;
        }, 0, cancellation.Token);

        await secondRun.Task.WaitAsync(TimeSpan.FromSeconds(10));
        cancellation.Cancel();
    }
}
