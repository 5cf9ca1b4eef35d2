using System;
using System.IO;

namespace PluginUtilities {
    /// <summary>
    /// The common application data folders of the plugin (…\MW, …\MW\Rhino, …\MW\Rhino\Rhino{major}).
    /// </summary>
    public static class AppDataUtils {
        /// <summary>
        /// CommonApplicationData is machine-wide and shared by all users; on a default Windows
        /// install this gives C:\ProgramData\MW.
        /// </summary>
        public static string AppDataMWFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MW");

        public static string AppDataRhinoBaseFolderPath => Path.Combine(AppDataMWFolderPath, "Rhino");

        public static string GetSpecificRhinoFolder(int majorVersion) {
            return Path.Combine(AppDataRhinoBaseFolderPath, $"Rhino{majorVersion}");
        }
    }
}
