using System;
using System.IO;

using Microsoft.Win32;

namespace PluginUtilities.Objects {
    /// <summary>
    /// One Rhino version (or its backup) and where Rhino keeps it: its registry key and install folder.
    /// </summary>
    public class RhinoVersionInfo {
        public RhinoVersionInfo(RhinoVersionEnum rhinoVersionEnum) {
            RhinoVersionEnum = rhinoVersionEnum;
            string name = rhinoVersionEnum.ToString();
            // Relies on enum names shaped like Rhinoceros_8_x64 or Rhinoceros_8_Backup_x64: the
            // part after the first underscore is the major version, and a name not ending in
            // "_x86" counts as x64.
            MajorVersion = int.Parse(name.Split('_')[1]);
            Platform = name.EndsWith("_x86") ? "x86" : "x64";
            IsBackup = name.Contains("_Backup_");
        }

        public RhinoVersionEnum RhinoVersionEnum { get; }
        public int MajorVersion { get; }
        public string Version => $"{MajorVersion}.0";
        public string Platform { get; }
        public bool IsBackup { get; }
        /// <summary>
        /// Rhino 5 and older count as no longer supported.
        /// </summary>
        public bool SupportEnded => MajorVersion <= 5;

        /// <summary>
        /// Backup and normal entries of one major version share this key, e.g.
        /// SOFTWARE\McNeel\Rhinoceros\8.0.
        /// </summary>
        private string RhinoKeyPath => $@"SOFTWARE\McNeel\Rhinoceros\{Version}";

        /// <summary>
        /// Rhino's own key in the local machine hive (64-bit view), null when absent.
        /// </summary>
        public RegistryKey LocalMachineKey => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(RhinoKeyPath);

        /// <summary>
        /// Rhino's own key in the current user hive (64-bit view), null when absent.
        /// </summary>
        public RegistryKey CurrentUserKey => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(RhinoKeyPath);

        /// <summary>
        /// Rhino's install folder (the InstallPath value of the key's Install subkey).
        /// </summary>
        public string GetRhinoPath() {
            // Both keys are disposed here; a missing Rhino key gives a null Install key, which
            // leads to the exception.
            using (RegistryKey rhinoKey = LocalMachineKey)
            using (RegistryKey install = rhinoKey?.OpenSubKey("Install")) {
                return install?.GetValue("InstallPath") as string
                    ?? throw new InvalidOperationException($"Rhino {Version} is not installed: no InstallPath under {RhinoKeyPath}\\Install");
            }
        }

        public bool IsInstalled {
            get {
                try {
                    string path = GetRhinoPath();
                    // A backup counts as installed only when Rhino's folder exists and also holds
                    // a MachiningPluginBackup folder.
                    return Directory.Exists(path) && (!IsBackup || Directory.Exists(Path.Combine(path, "MachiningPluginBackup")));
                }
                catch (InvalidOperationException) {
                    // Only the missing-InstallPath case is caught; other registry errors, such as
                    // denied access, propagate.
                    return false;
                }
            }
        }
    }
}
