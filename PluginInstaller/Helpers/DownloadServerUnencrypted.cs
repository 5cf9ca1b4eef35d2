/*
 * Each public method forwards its arguments to the matching _Protected method of DownloadServer
 * and decrypts the returned string with Encryption.DecryptString and the key held in this class,
 * returning the plain value. Nothing is cached, so every call decrypts again, and any failure in
 * the protected lookup or in decryption reaches the caller.
 */
using PluginUtilities;

namespace PluginInstaller.Helpers
{
    class DownloadServerUnencrypted
    {
        /// <summary>
        /// The one key that every method here passes to DecryptString; all values returned by the
        /// _Protected methods used below must decrypt with it.
        /// </summary>
        static readonly string key = "<DECRYPTION_KEY>";

        public static string GetRoot(DownloadServer.CommunicationDirection direction)
        {
            return Encryption.DecryptString(DownloadServer.GetRoot_Protected(direction), key);
        }

        /// <summary>
        /// Unlike GetRhinoVersionFolder, hashing is optional here and defaults to Hashed.
        /// </summary>
        public static string GetSpecialVersion(string specialVersionName, DownloadServer.CommunicationDirection direction, DownloadServer.Hashing hashing = DownloadServer.Hashing.Hashed)
        {
            return Encryption.DecryptString(DownloadServer.GetSpecialVersion_Protected(specialVersionName, direction, hashing), key);
        }

        public static string GetRhinoVersionFolder(string specialVersionName, int rhinoMajorVersion, DownloadServer.CommunicationDirection direction, DownloadServer.Hashing hashing)
        {
            return Encryption.DecryptString(DownloadServer.GetRhinoVersionFolder_Protected(specialVersionName, rhinoMajorVersion, direction, hashing), key);
        }

        public static string GetRhinoInstallerFolder(DownloadServer.CommunicationDirection direction)
        {
            return Encryption.DecryptString(DownloadServer.GetRhinoInstallerFolder_Protected(direction), key);
        }

        public static string GetRhinoInstallerCurrentVersion(DownloadServer.CommunicationDirection direction)
        {
            return Encryption.DecryptString(DownloadServer.GetRhinoInstallerCurrentVersion_Protected(direction), key);
        }

        public static string GetRhinoInstallerCurrentMsi(DownloadServer.CommunicationDirection direction)
        {
            return Encryption.DecryptString(DownloadServer.GetRhinoInstallerCurrentMsi_Protected(direction), key);
        }

        public static string GetRhinoInstallerSpecificVersion(string version, DownloadServer.CommunicationDirection direction)
        {
            return Encryption.DecryptString(DownloadServer.GetRhinoInstallerSpecificVersion_Protected(version, direction), key);
        }
    }
}
