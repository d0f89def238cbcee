using System;

namespace EngineeringSoftwareCommon.GroupIdentityClient;

public class BrowserLoginProvider
{
    public Func<string, bool> OpenBrowserFunction { get; private set; }

    public Func<bool> CloseBrowserFunction { get; private set; }
}
