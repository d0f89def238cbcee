/*
 * Gives typed access to localized strings: each static property looks up its key through one
 * ResourceManager, created on first use, for the culture in Culture.
 */
namespace EngineeringSoftwareCommon.i18n
{
    /// <summary>
    ///   The common libraries' strings, looked up in Resource.resx.
    /// </summary>
    public class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resource()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource's full name in this assembly,
                    // or every lookup throws MissingManifestResourceException.
                    resourceMan = new global::System.Resources.ResourceManager("EngineeringSoftwareCommon.i18n.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Null, the default, makes lookups use the current UI culture.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// A key missing from the resources of every culture gives null.
        /// </summary>
        public static string info_userInformation => ResourceManager.GetString("info_userInformation", Culture);

        public static string prompt_feedback_disclaimer_hyperlink => ResourceManager.GetString("prompt_feedback_disclaimer_hyperlink", Culture);

        public static string prompt_feedback_header => ResourceManager.GetString("prompt_feedback_header", Culture);

        public static string prompt_feedback_subjecttext => ResourceManager.GetString("prompt_feedback_subjecttext", Culture);
    }
}
