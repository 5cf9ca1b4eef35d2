/*
 * Finds the Rhino installations present on the machine and maps one of them to its per-version
 * application data folder. GetRhinoInstallations probes a fixed set of RhinoVersionInfo variants,
 * a main entry and a backup entry for each major version from 5 to 9.
 * GetSpecificAppDataRhinoFolder turns one returned entry into its major version number and passes
 * it to AppDataUtils to resolve the folder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PluginUtilities.Objects;

namespace PluginUtilities {
    public class Rhino {
        private static readonly MwLoggingService.ILogger log = MwLoggingService.LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string RhinoBaseFolder { get; set; }

        /// <summary>
        /// Returns the installed variants in a fixed order: 5, 5 backup, 6, 6 backup and so on up
        /// to 9 backup. Whether a variant counts as installed is decided by
        /// RhinoVersionInfo.IsInstalled. The method throws instead of returning an empty list, so
        /// callers can rely on at least one entry.
        /// </summary>
        public static List<RhinoVersionInfo> GetRhinoInstallations() {
            List<RhinoVersionInfo> returnList = new();

            // Rhino 5
            RhinoVersionInfo rhino5_x64 = new(RhinoVersionEnum.Rhinoceros_5_x64);
            RhinoVersionInfo rhino5_backup_x64 = new(RhinoVersionEnum.Rhinoceros_5_Backup_x64);

            // Rhino 6
            RhinoVersionInfo rhino6_x64 = new(RhinoVersionEnum.Rhinoceros_6_x64);
            RhinoVersionInfo rhino6_backup_x64 = new(RhinoVersionEnum.Rhinoceros_6_Backup_x64);

            // Rhino 7
            RhinoVersionInfo rhino7_x64 = new(RhinoVersionEnum.Rhinoceros_7_x64);
            RhinoVersionInfo rhino7_backup_x64 = new(RhinoVersionEnum.Rhinoceros_7_Backup_x64);

            // Rhino 8
            RhinoVersionInfo rhino8_x64 = new(RhinoVersionEnum.Rhinoceros_8_x64);
            RhinoVersionInfo rhino8_backup_x64 = new(RhinoVersionEnum.Rhinoceros_8_Backup_x64);

            // Rhino 9
            RhinoVersionInfo rhino9_x64 = new(RhinoVersionEnum.Rhinoceros_9_x64);
            RhinoVersionInfo rhino9_backup_x64 = new(RhinoVersionEnum.Rhinoceros_9_Backup_x64);

            if (rhino5_x64.IsInstalled) {
                returnList.Add(rhino5_x64);
            }
            if (rhino5_backup_x64.IsInstalled) {
                returnList.Add(rhino5_backup_x64);
            }

            if (rhino6_x64.IsInstalled) {
                returnList.Add(rhino6_x64);
            }
            if (rhino6_backup_x64.IsInstalled) {
                returnList.Add(rhino6_backup_x64);
            }

            if (rhino7_x64.IsInstalled) {
                returnList.Add(rhino7_x64);
            }
            if (rhino7_backup_x64.IsInstalled) {
                returnList.Add(rhino7_backup_x64);
            }

            if (rhino8_x64.IsInstalled) {
                returnList.Add(rhino8_x64);
            }
            if (rhino8_backup_x64.IsInstalled) {
                returnList.Add(rhino8_backup_x64);
            }

            if (rhino9_x64.IsInstalled) {
                returnList.Add(rhino9_x64);
            }
            if (rhino9_backup_x64.IsInstalled) {
                returnList.Add(rhino9_backup_x64);
            }

            if (returnList.Count == 0) {
                throw new Exception("Could not find any Rhino installation.");
            }

            // Each found variant is logged at debug level by its enum name, for diagnosing which
            // installations were detected.
            foreach (RhinoVersionInfo? item in returnList) {
                if (item != null) {
                    log.Debug("Found Rhino installation: " + item.RhinoVersionEnum.ToString());
                }
            }

            return returnList;
        }

        /// <summary>
        /// The main and backup variants of a major version map to the same folder; for example,
        /// Rhinoceros_7_Backup_x64 yields AppDataUtils.GetSpecificRhinoFolder(7).
        /// </summary>
        public static string GetSpecificAppDataRhinoFolder(RhinoVersionInfo rhinoVersionInfo) {
            switch (rhinoVersionInfo.RhinoVersionEnum) {
                case RhinoVersionEnum.Rhinoceros_5_x64:
                case RhinoVersionEnum.Rhinoceros_5_Backup_x64:
                    return AppDataUtils.GetSpecificRhinoFolder(5);
                case RhinoVersionEnum.Rhinoceros_6_x64:
                case RhinoVersionEnum.Rhinoceros_6_Backup_x64:
                    return AppDataUtils.GetSpecificRhinoFolder(6);
                case RhinoVersionEnum.Rhinoceros_7_x64:
                case RhinoVersionEnum.Rhinoceros_7_Backup_x64:
                    return AppDataUtils.GetSpecificRhinoFolder(7);
                case RhinoVersionEnum.Rhinoceros_8_x64:
                case RhinoVersionEnum.Rhinoceros_8_Backup_x64:
                    return AppDataUtils.GetSpecificRhinoFolder(8);
                case RhinoVersionEnum.Rhinoceros_9_x64:
                case RhinoVersionEnum.Rhinoceros_9_Backup_x64:
                    return AppDataUtils.GetSpecificRhinoFolder(9);
                // Rhinoceros_4 and any enum value not listed above throw ArgumentException, naming
                // the rejected value in the message.
                case RhinoVersionEnum.Rhinoceros_4:
                default:
                    throw new ArgumentException("The selected Rhino version is not supported: " + rhinoVersionInfo.RhinoVersionEnum.ToString());
            }
        }
    }
}
