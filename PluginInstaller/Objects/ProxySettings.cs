/*
 * Stores five proxy values as named entries under a Proxy subkey of the installer's registry path,
 * through RegistryUtility. SaveToRegistry writes the current instance. LoadFromRegistry builds a
 * fresh instance and overwrites each default with the stored value, so the defaults set here
 * matter for loading too.
 */
using Microsoft.Win32;
using PluginUtilities;

namespace PluginInstaller.Objects
{
    /// <summary>
    ///   The proxy the installer downloads through, kept under the installer's current-user key.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// A compile-time concatenation, so the proxy key always sits directly under the
        /// installer's key.
        /// </summary>
        private const string ProxyRegistryPath = RegistryUtility.PluginInstallerRegistryPath + @"\Proxy";

        #region Properties

        public bool UseProxy { get; set; }
        public string Server { get; set; } = string.Empty;
        /// <summary>
        /// 8080 is the port handed to LoadFromRegistry as Port's fallback.
        /// </summary>
        public int Port { get; set; } = 8080;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;

        #endregion

        #region Registry

        /// <summary>
        ///   Saves the settings under the installer's current-user key.
        /// </summary>
        public void SaveToRegistry()
        {
            // CreateSubKey opens the key or creates it along with any missing parents, so saving
            // also works on a first run.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(ProxyRegistryPath))
            {
                RegistryUtility.SerializeObject(key, nameof(UseProxy), UseProxy);
                RegistryUtility.SerializeObject(key, nameof(Server), Server);
                RegistryUtility.SerializeObject(key, nameof(Port), Port);
                RegistryUtility.SerializeObject(key, nameof(UserName), UserName);
                RegistryUtility.SerializeObject(key, nameof(Password), Password);
            }
        }

        /// <summary>
        ///   Loads the saved settings; the defaults when none are saved.
        /// </summary>
        public static ProxySettings LoadFromRegistry()
        {
            var settings = new ProxySettings();
            // Reading goes through RegistryUtility.OpenSubKey, while writing uses the explicit
            // 32-bit view; both must resolve to the same key for values to round-trip.
            using (var key = RegistryUtility.OpenSubKey(ProxyRegistryPath))
            {
                // Each read is given the newly constructed default (false, empty text or 8080) as
                // its fallback.
                settings.UseProxy = RegistryUtility.DeserializeObject(key, nameof(UseProxy), settings.UseProxy);
                settings.Server = RegistryUtility.DeserializeObject(key, nameof(Server), settings.Server);
                settings.Port = RegistryUtility.DeserializeObject(key, nameof(Port), settings.Port);
                settings.UserName = RegistryUtility.DeserializeObject(key, nameof(UserName), settings.UserName);
                settings.Password = RegistryUtility.DeserializeObject(key, nameof(Password), settings.Password);
            }
            return settings;
        }

        #endregion
    }
}
