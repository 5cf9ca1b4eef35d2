using PluginUtilities.Interfaces;

namespace PluginInstaller.Objects
{
    /// <summary>
    ///   A plugin's own settings file's content with its default values, written by CreateNewSettingsFileIfNotExist.
    /// </summary>
    public class DefaultGlobalSettingsPluginSpecific : IGlobalSettingsPluginSpecific
    {
        /// <summary>
        /// Every value starts as an empty string, never null, so code reading a freshly written
        /// default file need not check for null.
        /// </summary>
        public string PythonPath { get; set; } = string.Empty;
        public string PostFolder { get; set; } = string.Empty;
        public string PostOutputFolder { get; set; } = string.Empty;
        public string CustomerPostPath { get; set; } = string.Empty;
        public string MachineFolder { get; set; } = string.Empty;
        public string PluginName { get; set; } = string.Empty;
    }
}
