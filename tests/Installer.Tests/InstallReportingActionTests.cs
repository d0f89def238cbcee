/*
 * Checks InstallReportingAction's range rules: a negative start, an end over 100 and a start above
 * the end are rejected. It also checks that 0 to 100 of 100 files, mapped onto 20 to 30, reports
 * each percentage once, and that a 0-of-0 call adds nothing.
 */
using Installer.Client.Core.ProgressReporting;
using Xunit;

namespace Installer.Tests;

public class InstallReportingActionTests
{
    [Theory]
    [InlineData(-1, 50)]
    [InlineData(0, 101)]
    [InlineData(60, 40)]
    public void RejectsBadPercentageRange(int start, int end) =>
        Assert.Throws<ArgumentException>(() => new InstallReportingAction(_ => { }, start, end));

    [Fact]
    public void ReportsEachChangeOfProgressOnce()
    {
        var reports = new List<int>();
        var action = new InstallReportingAction(r => reports.Add(r.Percentage), 20, 30);

        for (var file = 0; file <= 100; file++)
        {
            action.Report(file, 100, "extracting");
        }
        action.Report(0, 0, "extracting");

        Assert.Equal(Enumerable.Range(20, 11), reports);
    }
}
