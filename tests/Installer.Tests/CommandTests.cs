/*
 * Checks that a GenericRelayCommand<int> asked with a null parameter, as before its binding is
 * set, answers false.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Xunit;

namespace Installer.Tests;

public class CommandTests
{
    [Fact]
    public void ValueTypeCommandIsQueriedBeforeItsParameterIsBound() =>
        Assert.False(new GenericRelayCommand<int>(_ => { }, id => id > 0).CanExecute(null));
}
