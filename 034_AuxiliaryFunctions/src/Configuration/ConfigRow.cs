/*
 * Plain string record of one stored configuration folder, filled by SettingsControl for listing.
 */
namespace AuxiliaryFunctions.Configuration
{
    public class ConfigRow
    {
        public string Path { get; set; }
        public string DateTime { get; set; }
        public string Version { get; set; }
        public string Type { get; set; }
    }
}
