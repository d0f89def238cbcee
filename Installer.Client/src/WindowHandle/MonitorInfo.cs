using EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle;

namespace Installer.Client.WindowHandle
{
    /// <summary>
    /// Structure for gathering monitor infos.
    /// </summary>
    public struct MonitorInfo
    {
        /// <summary>
        /// Minimal size of <see cref="MonitorInfo"/> itself. Set this to Marshal.SizeOf(typeof(MONITORINFO)).
        /// </summary>
        public int CbSize;

        /// <summary>
        /// Monitor <see cref="Rect"/> size.
        /// </summary>
        public Rect Monitor;

        /// <summary>
        /// Work area size of the monitor.
        /// </summary>
        public Rect Work;

        /// <summary>
        /// Monitoring flags.
        /// </summary>
        public uint DwFlags;
    }
}
