using System;

using Microsoft.Win32;

using PluginUtilities.Serialization;

namespace PluginUtilities {
    public static class RegistryUtility {
        /// <summary>
        /// The machining plugin's settings (current user, 32-bit view).
        /// </summary>
        public const string MachiningPluginRegistryPath = @"SOFTWARE\MWRhino\MachiningPlugin";

        /// <summary>
        /// Where the installer's setup writes the value PluginInstallerVersion (local machine, 64-bit view).
        /// </summary>
        public const string PluginInstallerRegistryPath = @"SOFTWARE\MWRhino\PluginInstaller";

        public const string SimulateUserEmailOrVendorCodeSettingsRegistryPath = @"SOFTWARE\MWRhino\MachiningPlugin\SimulateUserEmailOrVendorCode";

        private static readonly MwSerializerBase serializer = new();

        /// <summary>
        /// Stores the value serialized (JSON in a binary value), not as a string value.
        /// </summary>
        public static void SerializeObject(RegistryKey key, string name, object value) {
            // DeserializeObject reads only binary values, so a value stored as a string is
            // invisible to it; DeserializeString reads those.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(serializer.SerializeText(value, TextSerializationMethod.Json));
            // The key must be non-null and opened writable, or this throws.
            key.SetValue(name, data, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Reads back what <see cref="SerializeObject"/> stored; the default when it is absent or unreadable.
        /// </summary>
        public static T DeserializeObject<T>(RegistryKey key, string name, T defaultValue) {
            try {
                // A null key, an absent value or a value of another kind falls through to the
                // default.
                if (key?.GetValue(name) is byte[] data) {
                    return serializer.DeserializeText<T>(System.Text.Encoding.UTF8.GetString(data), TextSerializationMethod.Json);
                }
            }
            catch (Exception) {
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads a plain string value; the default when it is absent.
        /// </summary>
        public static string DeserializeString(RegistryKey key, string name, string defaultValue) {
            // A value of another kind, such as binary, also yields the default.
            return key?.GetValue(name) as string ?? defaultValue;
        }

        /// <summary>
        /// Opens a current-user key (32-bit view); null when it is absent.
        /// </summary>
        public static RegistryKey OpenSubKey(string path) {
            // Opened read-only, so writing through the returned key throws.
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(path);
        }
    }
}
