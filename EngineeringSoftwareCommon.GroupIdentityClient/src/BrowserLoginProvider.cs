/*
 * Bundles two caller-supplied callbacks that LoginBrowser uses to open the sign-in URL and to
 * close the browser once the redirect has arrived.
 */
using System;

namespace EngineeringSoftwareCommon.GroupIdentityClient;

public class BrowserLoginProvider
{
    public BrowserLoginProvider(Func<string, bool> openBrowserFunction, Func<bool> closeBrowserFunction)
    {
        OpenBrowserFunction = openBrowserFunction;
        CloseBrowserFunction = closeBrowserFunction;
    }

    public Func<string, bool> OpenBrowserFunction { get; private set; }

    public Func<bool> CloseBrowserFunction { get; private set; }
}
