/*
 * Plugin entry like PluginRelease, adding a Released flag beside the name and link.
 */
namespace LicenseEntities
{
    [System.Serializable]
    public class PluginRelease2
    {
        public string Name { get; set; }
        public string InstallerLink { get; set; }
        public bool Released { get; set; }
    }
}
