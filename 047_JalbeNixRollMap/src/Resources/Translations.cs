namespace JalbeNix.RollMap.Resources
{
    /// <summary>
    /// Texts of the roll map, read from the embedded Translations.resx.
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
                    resourceMan = new global::System.Resources.ResourceManager("JalbeNix.RollMap.Resources.Translations", typeof(Translations).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Looks up a localized string similar to Roll map colors.
        /// </summary>
        public static string COLORSSETTINGSTITLE
        {
            get { return ResourceManager.GetString("COLORSSETTINGSTITLE", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Roll map.
        /// </summary>
        public static string SETTINGSWINDOWTITLE
        {
            get { return ResourceManager.GetString("SETTINGSWINDOWTITLE", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Green.
        /// </summary>
        public static string GREEN
        {
            get { return ResourceManager.GetString("GREEN", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Yellow.
        /// </summary>
        public static string YELLOW
        {
            get { return ResourceManager.GetString("YELLOW", Culture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Red.
        /// </summary>
        public static string RED
        {
            get { return ResourceManager.GetString("RED", Culture); }
        }
    }
}
