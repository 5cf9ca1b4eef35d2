/*
 * Builds download-server URLs from a root and returns them only in encrypted form. Each public
 * method composes a path from Root, InstallerFolder or SpecialVersion and passes it to
 * Encryption.EncryptString with the fixed key text. Root rereads the environment variable on every
 * call, so a change affects the next URL built.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PluginUtilities {
    /// <summary>
    /// The URLs of the download server, handed out encrypted (DownloadServerUnencrypted decrypts them).
    /// The environment variable MW_DOWNLOAD_SERVER replaces the root.
    /// </summary>
    public static class DownloadServer {
        public enum CommunicationDirection {
            PluginInstallerToClient,
            Download
        }

        public enum Hashing {
            None,
            Hashed,
            UnHashed,
            Sha1
        }

        /// <summary>
        /// EncryptString derives the AES key from this text; decryption needs the same text.
        /// </summary>
        private const string Key = "<DECRYPTION_KEY>";
        private const string DefaultRoot = "https://downloads.melderix.example/public/Rhino/";

        public static string GetRoot_Protected(CommunicationDirection direction) {
            // A fresh random IV is used on every call, so two calls for the same URL return
            // different text; compare the decrypted values.
            return Encryption.EncryptString(Root(), Key);
        }

        public static string GetSpecialVersion_Protected(string specialVersionName, CommunicationDirection direction, Hashing hashing) {
            return Encryption.EncryptString(SpecialVersion(specialVersionName, hashing), Key);
        }

        public static string GetRhinoVersionFolder_Protected(string specialVersionName, int rhinoMajorVersion, CommunicationDirection direction, Hashing hashing) {
            // No slash follows the Rhino folder: an unhashed name "beta" with major version 8
            // gives root + "beta/Rhino8".
            return Encryption.EncryptString(SpecialVersion(specialVersionName, hashing) + "Rhino" + rhinoMajorVersion, Key);
        }

        public static string GetRhinoInstallerFolder_Protected(CommunicationDirection direction) {
            return Encryption.EncryptString(InstallerFolder(), Key);
        }

        public static string GetRhinoInstallerCurrentVersion_Protected(CommunicationDirection direction) {
            return Encryption.EncryptString(InstallerFolder() + "CurrentVersion.txt", Key);
        }

        public static string GetRhinoInstallerCurrentMsi_Protected(CommunicationDirection direction) {
            return Encryption.EncryptString(InstallerFolder() + "PluginInstaller.msi", Key);
        }

        public static string GetRhinoInstallerSpecificVersion_Protected(string version, CommunicationDirection direction) {
            // For example, version "2.1" gives root + "PluginInstaller/2.1/PluginInstaller.msi".
            return Encryption.EncryptString(InstallerFolder() + version + "/PluginInstaller.msi", Key);
        }

        private static string Root() {
            string root = Environment.GetEnvironmentVariable("MW_DOWNLOAD_SERVER");
            // A set variable ends with exactly one slash: "abc//" becomes "abc/"; an unset or
            // empty variable falls back to the default root.
            return string.IsNullOrEmpty(root) ? DefaultRoot : root.TrimEnd('/') + "/";
        }

        private static string InstallerFolder() {
            return Root() + "PluginInstaller/";
        }

        private static string SpecialVersion(string name, Hashing hashing) {
            // Hashed and Sha1 both replace the name with 40 lowercase hex characters of its SHA-1;
            // None and UnHashed keep the name as it is.
            if (hashing == Hashing.Hashed || hashing == Hashing.Sha1) {
                using (SHA1 sha1 = SHA1.Create()) {
                    name = Encryption.ToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(name)));
                }
            }
            return Root() + name + "/";
        }
    }
}
