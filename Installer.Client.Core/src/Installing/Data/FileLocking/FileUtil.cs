/*
 * Finds the processes that hold a file open, using the Windows Restart Manager through P/Invoke.
 * GetLockingProcesses starts a session and registers the single path. It then asks RmGetList how
 * many entries are needed, calls it again with a buffer of that size and turns each process id
 * into a Process. Once the session has started it is ended in a finally block, and each native
 * failure becomes an Exception with a localized message. The structs and the enum mirror the
 * native Restart Manager layouts and must keep their field order and sizes for marshalling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Installer.i18n;

namespace Installer.Client.Core.Installing.Data.FileLocking;

public static class FileUtil
{
    private const int RebootReasonNone = 0;

    public static List<Process> GetLockingProcesses(string path)
    {
        uint sessionHandle;
        var key = Guid.NewGuid().ToString();
        var processes = new List<Process>();
        int res;
        try
        {
            res = NativeMethods.StartSession(out sessionHandle, 0, key);
            if (res != 0)
                throw new Exception(Resources.error_file_locker);
        }
        catch
        {
            throw new Exception(Resources.error_file_locker);
        }

        try
        {
            var pnProcInfoNeeded = 0u;
            uint lpdwRebootReasons = RebootReasonNone;
            var pnProcInfo = 0u;
            var resources = new[] { path };

            res = NativeMethods.RegisterResources(
                sessionHandle,
                (uint)resources.Length,
                resources,
                nApplications: 0u,
                rgApplications: null,
                nServices: 0u,
                rgsServiceNames: null); // 0 indicates no services

            if (res != 0)
                throw new Exception(Resources.error_register_resource);

            // The first call passes no buffer and a capacity of zero. It returns 0 when no process
            // locks the file, which gives the empty list, or ERROR_MORE_DATA (234) together with
            // the needed count.
            res = NativeMethods.GetList(
                sessionHandle,
                out pnProcInfoNeeded,
                ref pnProcInfo,
                null,
                ref lpdwRebootReasons);

            if (res == 234)
            {
                var processInfos = new ProcessInfo[pnProcInfoNeeded];

                pnProcInfo = pnProcInfoNeeded;
                // If more lockers appear between the two calls, this call can again report too
                // little room, and the method then throws.
                res = NativeMethods.GetList(
                    sessionHandle,
                    out pnProcInfoNeeded,
                    ref pnProcInfo,
                    processInfos,
                    ref lpdwRebootReasons);
                if (res == 0)
                {
                    // Only processes still running at this point are added, so the list can be
                    // shorter than pnProcInfo.
                    processes = new List<Process>((int)pnProcInfo);

                    // Enumerate all of the results and add them to the 
                    // list to be returned
                    for (var i = 0; i < pnProcInfo; i++)
                        try
                        {
                            processes.Add(Process.GetProcessById(processInfos[i].Process.DwProcessId));
                        }
                        // catch the error -- in case the process is no longer running
                        catch (ArgumentException)
                        {
                        }

                    return processes;
                }

                throw new Exception(Resources.error_list_locked_resource);
            }

            if (res != 0)
                throw new Exception(Resources.error_locked_result);

            return processes;
        }
        finally
        {
            NativeMethods.EndSession(sessionHandle);
        }
    }
}

/// <summary>
/// Mirrors RM_APP_TYPE; here it is only filled in by marshalling.
/// </summary>
internal enum AppType
{
    RmUnknownApp = 0,
    RmMainWindow = 1,
    RmOtherWindow = 2,
    RmService = 3,
    RmExplorer = 4,
    RmConsole = 5,
    RmCritical = 1000
}

/// <summary>
/// Mirrors RM_PROCESS_INFO; the name fields are inline fixed-size Unicode buffers of 256 and 64
/// characters, terminator included.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct ProcessInfo
{
    private const int MaxAppName = 255;
    private const int MaxSvcName = 63;

    public UniqueProcess Process;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxAppName + 1)]
    public string AppName;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxSvcName + 1)]
    public string ServiceShortName;

    public AppType ApplicationType;
    public uint AppStatus;
    public uint TSSessionId;

    [MarshalAs(UnmanagedType.Bool)] public bool Restartable;
}

/// <summary>
/// Entry points in rstrtmgr.dll; each returns a Win32 error code, where 0 means success.
/// </summary>
internal static class NativeMethods
{
    [DllImport("rstrtmgr.dll", EntryPoint = "RmRegisterResources", CharSet = CharSet.Unicode)]
    internal static extern int RegisterResources(
        uint pSessionHandle,
        uint nFiles,
        string[] rgsFilenames,
        uint nApplications,
        [In] UniqueProcess[] rgApplications,
        uint nServices,
        string[] rgsServiceNames);

    [DllImport("rstrtmgr.dll", EntryPoint = "RmStartSession", CharSet = CharSet.Unicode)]
    internal static extern int StartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

    [DllImport("rstrtmgr.dll", EntryPoint = "RmEndSession")]
    internal static extern int EndSession(uint pSessionHandle);

    [DllImport("rstrtmgr.dll", EntryPoint = "RmGetList")]
    internal static extern int GetList(
        uint dwSessionHandle,
        out uint pnProcInfoNeeded,
        ref uint pnProcInfo,
        [In] [Out] ProcessInfo[] rgAffectedApps,
        ref uint lpdwRebootReasons);
}

/// <summary>
/// Mirrors RM_UNIQUE_PROCESS: the start time next to the id tells a process apart from a later one
/// that reuses the id.
/// </summary>
internal struct UniqueProcess
{
    public int DwProcessId;
    public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
}
