/*
 * Plugin entry pairing a name with its installer link, both as strings.
 */
namespace LicenseEntities
{
    [System.Serializable]
    public class PluginRelease
    {
        public string Name { get; set; }
        public string InstallerLink { get; set; }
    }
}
