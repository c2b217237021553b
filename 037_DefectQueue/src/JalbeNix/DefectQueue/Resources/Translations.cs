namespace JalbeNix.DefectQueue.Resources
{
    /// <summary>
    /// Texts of the defect queue, read from the embedded Translations.resx.
    /// </summary>
    public class Translations
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Translations()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("JalbeNix.DefectQueue.Resources.Translations", typeof(Translations).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Looks up a localized string similar to Release.
        /// </summary>
        public static string RELEASE
        {
            get { return ResourceManager.GetString("RELEASE", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Defect queue.
        /// </summary>
        public static string SETTINGSVIEWTITLE
        {
            get { return ResourceManager.GetString("SETTINGSVIEWTITLE", Culture); }
        }
    }
}
