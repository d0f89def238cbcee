using System.IO;
using System.Net.Http;
using EngineeringSoftwareCommon.GroupIdentityClient;
using Ninject.Extensions.Logging.Serilog;
using Xunit;

namespace Installer.Tests;

// Signs in to the sign-in stand-in (stubs/start.sh, 127.0.0.1:5090) with the settings of Installer.Client App.config; the browser is an
// HttpClient following the authorize URL, as MainViewModel hands one in. Saved credentials go to a temp folder, the
// credential stand-in's LocalApplicationData; classes that sign in share one collection so they never overlap.
[Collection("SignIn")]
public abstract class SignInTestBase : IDisposable
{
    protected const string Authority = "http://127.0.0.1:5090";
    protected readonly string _dir = Directory.CreateTempSubdirectory("installer-tests-").FullName;
    private readonly string? _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly HttpClient _browser = new();
    protected int _opened;

    protected SignInTestBase() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);

    public virtual void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
        Directory.Delete(_dir, true);
    }

    protected BrowserLoginProvider Browser() => new(url => { _opened++; _ = _browser.GetAsync(url); return true; }, () => true);

    protected GroupIdentityProvider Identity(BrowserLoginProvider? browser = null) => new(new SerilogLogger(), Authority, "Installer.Client",
        "openid profile email offline_access", new[] { 5091, 5092, 5093 }, "") { BrowserLoginProvider = browser ?? Browser() };
}
