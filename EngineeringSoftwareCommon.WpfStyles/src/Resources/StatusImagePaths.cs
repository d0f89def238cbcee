/*
 * Builds full paths to the status images in a Resources folder next to the assembly that contains
 * this class, and supplies "UAC" as a plain key for the shield icon.
 */
using System.IO;
using System.Reflection;

namespace EngineeringSoftwareCommon.WpfStyles.Resources
{
    /// <summary>
    /// Contains static common images file paths for use with updating/error status etc.
    /// </summary>
    public class StatusImagePaths
    {
        /// <summary>
        /// Computed once, when the class is first used. Each getter then combines it again, so
        /// C:\Apps\Lib.dll gives C:\Apps\Resources\check.png.
        /// </summary>
        private static string executingLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string Check
        {
            get { return Path.Combine(executingLocation, @"Resources", "check.png"); }
        }

        public static string Alert
        {
            get { return Path.Combine(executingLocation, @"Resources", "alert.png"); }
        }

        public static string Error
        {
            get { return Path.Combine(executingLocation, @"Resources", "error.png"); }
        }

        public static string Update
        {
            get { return Path.Combine(executingLocation, @"Resources", "update.png"); }
        }

        public static string NewUpdate
        {
            get { return Path.Combine(executingLocation, @"Resources", "newupdate.png"); }
        }

        public static string UserSmall
        {
            get { return Path.Combine(executingLocation, @"Resources", "user_small.png"); }
        }

        public static string UserMedium
        {
            get { return Path.Combine(executingLocation, @"Resources", "user_medium.png"); }
        }

        public static string LoadingIndicator
        {
            get { return Path.Combine(executingLocation, @"Resources", "loading_indicator.gif"); }
        }

        public static string Uac
        {
            // Not a file path: StaticImageDictionary uses it only as the key for the icon it loads
            // from the system.
            get { return "UAC"; }
        }
    }
}
