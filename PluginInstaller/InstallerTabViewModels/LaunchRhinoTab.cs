/*
 * Holds a single settable RhinoVersionInfo, with no change notification.
 */
using PluginUtilities.Objects;

namespace PluginInstaller.InstallerTabViewModels
{
    public class LaunchRhinoTab
    {
        public RhinoVersionInfo InstalledVersion { get; set; }
    }
}
