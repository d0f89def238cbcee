using EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle;

namespace Installer.Client.WindowHandle
{
    /// <summary>
    /// Min max info struct for MinMaxHandler signal.
    /// </summary>
    public struct MinMaxInfo
    {
        /// <summary>
        /// Reserved x and y coordinates.
        /// Reserved; do not use.
        /// </summary>
        public Point Reserved;

        /// <summary>
        /// Size of the maximized window.
        /// </summary>
        public Point MaxSize;

        /// <summary>
        /// Position of the maximized window.
        /// </summary>
        public Point MaxPosition;

        /// <summary>
        /// Minimum tracking size.
        /// The minimum tracking size prevents the user from resizing a window to a cumbersome size.
        /// </summary>
        public Point MinTrackSize;

        /// <summary>
        /// Maximum tracking size.
        /// The maximum tracking size prevents the user from resizing a window to a cumbersome size.
        /// </summary>
        public Point MaxTrackSize;
    }
}
