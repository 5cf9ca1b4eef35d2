/*
 * Resolves where machining plugin files live under a Rhino install, backs them up, checks and
 * copies install files, and reads version data from the installed binaries. Per-plugin folders are
 * the shared prefix plus the plugin name under Plug-ins, backups mirror that under
 * MachiningPluginBackup, and GetInstalledMachiningPluginNames reverses the naming. Backup runs in
 * two steps: BackupChangedFiles moves current files into the fresh staging folder from
 * GetNewBackupFolder, then ReplaceBackup renames that staging folder over the old backup.
 * CheckLocalFiles validates an offline package against its filelist.txt, and the Extract methods
 * split dotted version strings into version, build time, hash and job id.
 */
using MwLoggingService;
using PluginInstaller.Objects;
using PluginUtilities;
using static PluginUtilities.DownloadServer;
using PluginUtilities.Objects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PluginInstaller.Helpers
{
    // FileManager contains useful functions for handling of files and version checking among other things.
    internal class FileManager
    {
        #region Private Fields

        /// <summary>
        /// Logger named after the declaring type, shared by every static method here.
        /// </summary>
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used both to build folder names and to parse them back in
        /// GetInstalledMachiningPluginNames, so changing it stops already installed plugins from
        /// being found.
        /// </summary>
        private static string MachiningPluginFolderPrefix = "MachiningPlugin_";

        #endregion Private Fields

        #region Internal Properties

        /// <summary>
        /// Resolves against Rhino.RhinoBaseFolder rather than a caller-supplied base folder, so it
        /// cannot point at a different Rhino install.
        /// </summary>
        [System.Obsolete("Use GetMachiningPluginFolder(string pluginName) instead")]
        internal static string MachiningPluginFolder
        {
            get
            {
                // Multiple Plugin Support, Files are stored in diferent folders, There is a master machining plugin in the Plug-ins folder
                // And Each plugin version can be stored in a different folder MachiningPlugin_{PluginName}.
                // In this case you don't need the individual pluginname, but just return the master machining plugin.
                return Path.Combine(Rhino.RhinoBaseFolder, "Plug-ins", "MachiningPlugin");
            }
        }

        /// <summary>
        /// The backup root sits directly under the Rhino base folder, not under Plug-ins, matching
        /// the root GetBackupFolder uses.
        /// </summary>
        [System.Obsolete("Use GetBackupFolder(string pluginName) instead")]
        internal static string BackupFolder
        {
            get
            {
                // Multiple Plugin Support, Files are stored in diferent folders, There is a master machining plugin backup in the Plug-ins/MachiningPluginBackup folder
                // And Each plugin version backup can be stored in a different folder Plug-ins/MachiningPluginBackup/MachiningPlugin_{PluginName}.
                // In this case you don't need the individual pluginname, but just return the master machining plugin backup.
                return Path.Combine(Rhino.RhinoBaseFolder, "MachiningPluginBackup");
            }
        }

        #endregion Internal Properties

        #region Internal Methods

        /// <summary>
        /// Staging folder that BackupChangedFiles empties and refills and that ReplaceBackup later
        /// renames into the real backup location.
        /// </summary>
        internal static string GetNewBackupFolder(string baseFolder)
        {
            return Path.Combine(baseFolder, "MachiningPluginNewBackup");
        }

        /// <summary>
        /// Retrieves the names of the installed machining plugins for a specific Rhino version.
        /// </summary>
        /// <param name="version">The Rhino version info.</param>
        /// <returns>The machining plugin names.</returns>
        internal static List<string> GetInstalledMachiningPluginNames(RhinoVersionInfo version)
        {
            // Directory Plug-ins only exists with installed plugins, so it is save to use Directory.Plug-ins
            string pluginsFolder = Path.Combine(version.GetRhinoPath(), "Plug-ins");

            List<string> ret = new List<string>();

            // Only direct subfolders are scanned, and Directory.GetDirectories throws rather than
            // returning nothing if the Plug-ins folder is absent.
            foreach (var dir in Directory.GetDirectories(pluginsFolder))
            {
                string name = Path.GetFileName(dir);
                // Case-sensitive prefix match, so folders that only differ in letter case from the
                // prefix are not listed.
                if (name.StartsWith(MachiningPluginFolderPrefix))
                {
                    // Strips the prefix, e.g. folder "MachiningPlugin_3_Axis" yields the name
                    // "3_Axis", the value GetMachiningPluginFolder expects back.
                    ret.Add(name.Substring(MachiningPluginFolderPrefix.Length));
                }
            }

            return ret;
        }

        internal static string GetMachiningPluginFolder(string baseFolder, string pluginName)
        {
            // Inverse of the name parsing above, e.g. plugin "3_Axis" maps to
            // baseFolder\Plug-ins\MachiningPlugin_3_Axis.
            return Path.Combine(baseFolder, "Plug-ins", MachiningPluginFolderPrefix + pluginName);
        }

        internal static string GetBackupFolder(string baseFolder, string pluginName)
        {
            // Per-plugin backup target, e.g.
            // baseFolder\MachiningPluginBackup\MachiningPlugin_3_Axis, which ReplaceBackup
            // receives as its destination.
            return Path.Combine(baseFolder, "MachiningPluginBackup", MachiningPluginFolderPrefix + pluginName);
        }

        // Return false if filelist.txt doesn't exist
        // Return null if any of the files in filelist.txt don't exist
        // Return true if all files in filelist.txt are there
        internal static bool? CheckLocalFiles(string currentDirectory, RhinoVersionInfo selectedRhinoVersion)
        {
            string file_list_file_name = "filelist.txt";

            // The package is expected at currentDirectory\Version\Platform, with filelist.txt at
            // its top.
            string file_list_path = Path.Combine(currentDirectory, selectedRhinoVersion.Version, selectedRhinoVersion.Platform, file_list_file_name);

            if (!File.Exists(file_list_path))
            {
                return false;
            }

            string file_list = File.ReadAllText(file_list_path);
            // Parses the list into entries; only UploadFileName and FullPath are read below.
            List<FileItem> items = Utility.GetFileItems(string.Empty, file_list);

            // Starts true and is cleared by any missing entry; the loop does not stop early, so
            // every missing file gets its own warning.
            bool ret = true;
            foreach (FileItem item in items)
            {
                // Support filelist from MWCore (with the upload_filename in a flat structure and the files in subfolders)
                string path = Path.Combine(currentDirectory, selectedRhinoVersion.Version, selectedRhinoVersion.Platform, item.UploadFileName);

                // Support filelist with subfolders from SOAP (as they are structured in the files directory)
                string path2 = Path.Combine(currentDirectory, selectedRhinoVersion.Version, selectedRhinoVersion.Platform, item.FullPath);

                // An entry counts as present if either the flat upload name or the subfolder path
                // exists.
                if (!File.Exists(path) && !File.Exists(path2))
                {
                    log.Warn("File for local installation is missing: " + path + " or " + path2);
                    ret = false;
                }
            }

            if (ret)
            {
                return true;
            }

            // Null rather than false tells callers the package exists but is incomplete, as
            // opposed to no package at all.
            return null;
        }

        internal static void BackupChangedFiles(string machiningPluginNewBackupFolder, List<FileItem> items)
        {
            log.Debug("Create backup");

            // Wipes leftovers from an earlier run so the staging folder holds only this run's
            // files.
            if (Directory.Exists(machiningPluginNewBackupFolder))
            {
                Directory.Delete(machiningPluginNewBackupFolder, true);
            }

            Directory.CreateDirectory(machiningPluginNewBackupFolder);

            foreach (var item in items)
            {
                // Items with no existing file are skipped, since there is nothing to preserve for
                // newly added files.
                if (File.Exists(item.FullPath))
                {
                    // e.g. \Program Files\Rhino 6\Plug-ins\MachiningPlugin_3_Axis_Rhino_6\5axcore.dll
                    // ->   \Program Files\Rhino 6\MachiningPluginBackup\MachiningPlugin_3_Axis_Rhino_6\Plug-ins\MachiningPlugin_3_Axis_Rhino_6\5axcore.dll

                    string newName = Path.Combine(machiningPluginNewBackupFolder, "Plug-ins", "MachiningPlugin", item.RelativePath);

                    // Creates any subfolders implied by RelativePath so the move has a parent
                    // directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(newName));

                    // A move, not a copy: after this the original is gone from the install, so the
                    // caller has to place the new file there.
                    File.Move(item.FullPath, newName);
                }
            }
        }

        internal static void ReplaceBackup(string machiningPluginBackupFolder, string machiningPluginNewBackupFolder)
        {
            log.Debug("Replace old backup with new");

            // Directory.Move fails when the destination exists, so the old backup is removed
            // first.
            if (Directory.Exists(machiningPluginBackupFolder))
            {
                Directory.Delete(machiningPluginBackupFolder, true);
            }

            // Up to three attempts with every exception swallowed; if all fail the method returns
            // quietly, with the old backup already deleted and the staging folder still in place.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    Directory.Move(machiningPluginNewBackupFolder, machiningPluginBackupFolder);
                    break;
                }
                catch
                {
                    continue;
                }
            }
        }

        internal static void DeleteFiles(string rhinoPath, List<string> deleteFileList)
        {
            foreach (var file in deleteFileList)
            {
                try
                {
                    // Entries containing '*' are search patterns matched against files in
                    // rhinoPath itself only, not subfolders and not directories.
                    if (file.Contains("*"))
                    {
                        log.Debug("Delete files that match \"" + file + "\"");

                        foreach (var match in Directory.GetFiles(rhinoPath, file))
                        {
                            log.Debug("Delete file \"" + match + "\"");
                            File.Delete(match);
                        }
                    }
                    else
                    {
                        // Plain entries are relative to rhinoPath and may name a file or a
                        // directory; directories are removed with all their contents.
                        string path = Path.Combine(rhinoPath, file);
                        if (File.Exists(path))
                        {
                            log.Debug("Delete file \"" + path + "\"");
                            File.Delete(path);
                        }
                        else if (Directory.Exists(path))
                        {
                            log.Debug("Delete directory \"" + path + "\"");
                            Directory.Delete(path, true);
                        }
                        else
                        {
                            log.Debug("File or directory \"" + path + "\" doesn't exist, couldn't delete it");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Each entry has its own try, so one failing delete is logged and the
                    // remaining entries are still processed.
                    log.Error("Exception when deleting file \"" + file + "\"", ex);
                }
            }
        }

        internal static void CopyFileIfNotExists(string rhinoBaseFolderPath, string rhinoSpecificFolderPath, string filename)
        {
            string oldFilename = Path.Combine(rhinoBaseFolderPath, filename);
            string newFilename = Path.Combine(rhinoSpecificFolderPath, filename);
            // Never overwrites an existing target and does nothing when the source is absent; the
            // target folder must already exist for File.Copy to succeed.
            if (File.Exists(oldFilename) && !File.Exists(newFilename))
            {
                File.Copy(oldFilename, newFilename);
            }
        }

        internal static bool CopyFolderIfNotExists(string rhinoBaseFolderPath, string rhinoSpecificFolderPath, string folderName)
        {
            string oldFolderPath = Path.Combine(rhinoBaseFolderPath, folderName);
            string newFolderPath = Path.Combine(rhinoSpecificFolderPath, folderName);

            // Returns true only when it copied; an existing target folder, even a partial one, is
            // left untouched and gives false.
            if (Directory.Exists(oldFolderPath) && !Directory.Exists(newFolderPath))
            {
                // Copy folder
                Directory.CreateDirectory(newFolderPath);

                // Copy dirs
                foreach (string dirPath in Directory.GetDirectories(oldFolderPath, "*", SearchOption.AllDirectories))
                {
                    // Directories are created before files so every file copy below has its parent
                    // folder.
                    Directory.CreateDirectory(dirPath.Replace(oldFolderPath, newFolderPath));
                }

                // Copy files
                foreach (string filePath in Directory.GetFiles(oldFolderPath, "*", SearchOption.AllDirectories))
                {
                    string target = filePath.Replace(oldFolderPath, newFolderPath);
                    // No overwrite flag, so this relies on the target tree having been empty.
                    File.Copy(filePath, target);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike CopyFolderIfNotExists this merges into an existing target: same-named files are
        /// replaced and extra files already in the target remain.
        /// </summary>
        internal static bool CopyFolderAndOverrideFiles(string rhinoBaseFolderPath, string rhinoSpecificFolderPath, string folderName)
        {
            string oldFolderPath = Path.Combine(rhinoBaseFolderPath, folderName);
            string newFolderPath = Path.Combine(rhinoSpecificFolderPath, folderName);

            // False only when the source folder is missing; otherwise the copy is attempted and
            // true returned.
            if (!Directory.Exists(oldFolderPath))
            {
                return false;
            }

            if (!Directory.Exists(newFolderPath))
            {
                Directory.CreateDirectory(newFolderPath);
            }

            // Create dirs
            foreach (string dirPath in Directory.GetDirectories(oldFolderPath, "*", SearchOption.AllDirectories))
            {
                string target = dirPath.Replace(oldFolderPath, newFolderPath);
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
            }

            // Copy files
            foreach (string filePath in Directory.GetFiles(oldFolderPath, "*", SearchOption.AllDirectories))
            {
                string target = filePath.Replace(oldFolderPath, newFolderPath);
                File.Copy(filePath, target, true);
            }

            return true;
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to build.
        /// </summary>
        [System.Obsolete("This copies the executing exe to the Rhino directory - this was only useful for the old installers", true)]
        internal static void CopyInstaller(RhinoVersionInfo rhinoVersionInfo)
        {
            log.Debug("Copy the PluginInstaller to the ProgramData directory...");
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var target = Path.Combine(Rhino.GetSpecificAppDataRhinoFolder(rhinoVersionInfo), "PluginInstaller.exe");

            log.Debug("Source: " + assemblyLocation);
            log.Debug("Target: " + target);

            try
            {
                // Plain string comparison; copying a file onto itself would otherwise fail in
                // File.Copy.
                if (assemblyLocation == target)
                {
                    log.Debug("Source and target are equal, no need to copy.");
                    return;
                }
                File.Copy(assemblyLocation, target, true);
                log.Debug("Copied the current PluginInstaller successfully!");
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level only and not rethrown.
                log.Debug("Could not copy the the current PluginInstaller:");
                log.Debug(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when 5axcore.dll is absent; with useMultiplePluginsPath false it reads the
        /// single legacy MachiningPlugin folder under baseFolder.
        /// </summary>
        internal static FileVersionInfo GetCoreVersionInfo(string baseFolder, string pluginName, bool useMultiplePluginsPath = true)
        {
            string machiningPluginFolder;
            if (useMultiplePluginsPath)
            {
                machiningPluginFolder = GetMachiningPluginFolder(baseFolder, pluginName);
            }
            else
            {
                machiningPluginFolder = Path.Combine(baseFolder, "Plug-ins", "MachiningPlugin");
            }

            var dll = Path.Combine(machiningPluginFolder, "5axcore.dll");
            if (File.Exists(dll))
            {
                return FileVersionInfo.GetVersionInfo(dll);
            }

            return null;
        }

        /// <summary>
        /// Returns null when MachiningPlugin.rhp is absent from the chosen folder.
        /// </summary>
        internal static FileVersionInfo GetPluginVersionInfo(string baseFolder, string pluginName, bool useMultiplePluginsPath = true)
        {
            var machiningPluginFolder = "";

            if (useMultiplePluginsPath)
            {
                machiningPluginFolder = GetMachiningPluginFolder(baseFolder, pluginName);
            }
            else
            {
                machiningPluginFolder = Path.Combine(Rhino.RhinoBaseFolder, "Plug-ins", "MachiningPlugin");
            }

            var rhp = Path.Combine(machiningPluginFolder, "MachiningPlugin.rhp");
            if (File.Exists(rhp))
            {
                return FileVersionInfo.GetVersionInfo(rhp);
            }

            return null;
        }

        /// <summary>
        /// Function to seperate core version, core dll compile date and core commit hash
        /// </summary>
        /// <param name="versionString"> Product Version that should be Extracted</param>
        /// <param name="coreVersion">Core DLL Version</param>
        /// <param name="coreDate">Core DLL Compile Date</param>
        /// <param name="coreHash">Core Commit Hash</param>
        /// <exception cref="FormatException">thrown when input string is formated wrongly </exception>
        internal static void ExtractCoreVersionInfo(string versionString, out string coreVersion, out DateTime coreDate, out string coreHash)
        {
            // A null versionString throws here, unlike ExtractPluginVersionInfo, which accepts
            // null and empty input.
            string[] coreString = versionString.Split('.');

            // Exactly five dot-separated parts are required, e.g. "1.2.3" has three parts and
            // throws.
            if (coreString.Length != 5)
            {
                throw new FormatException("Product Version of the supplied info is not valid!");
            }

            // The first three parts form the version, e.g. "1.2.3.<stamp>.abc" gives "1.2.3".
            coreVersion = string.Join(".", coreString[0], coreString[1], coreString[2]);

            coreHash = coreString[4];

            // The fourth part must be exactly ten digits, two-digit year, month, day, hour,
            // minute, read as UTC; any other shape makes ParseExact throw FormatException.
            coreDate = DateTime.ParseExact(coreString[3], "yyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        ///  Function to seperate the rhp compile date, commit hash and build job id
        /// </summary>
        /// <param name="versionString"> Product Version that should be Extracted</param>
        /// <param name="pluginDate">Plugin DLL Compile Date</param>
        /// <param name="pluginHash">Commit Hash</param>
        /// <param name="pluginJobId">Build Job Id</param>
        /// <exception cref="FormatException">thrown when input string is formated wrongly </exception>
        internal static void ExtractPluginVersionInfo(string versionString, out DateTime pluginDate, out string pluginHash, out string pluginJobId)
        {
            // Missing input yields DateTime.MinValue and empty strings instead of an exception, so
            // callers can treat an unversioned plugin as oldest.
            if (String.IsNullOrEmpty(versionString))
            {
                pluginDate = DateTime.MinValue;
                pluginHash = string.Empty;
                pluginJobId = "";

                return;
            }

            string[] rhpString = versionString.Split('.');

            // Exactly three parts are required, in the order stamp, hash, job id.
            if (rhpString.Length != 3)
            {
                throw new FormatException("Product Name of the supplied info is not valid!");
            }

            pluginHash = rhpString[1];

            pluginJobId = rhpString[2];

            // Uses the same ten-digit UTC stamp format as the core version, with the same
            // FormatException on mismatch.
            pluginDate = DateTime.ParseExact(rhpString[0], "yyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        internal static string GetPluginSpecificSettingsFile(string pluginName, int rhinoVersion)
        {
            // Machine-wide per-version file, e.g. plugin "X" and version 7 give
            // CommonApplicationData\MW\Rhino\Rhino7\plugin_settings_X.json.
            var filename = "plugin_settings_" + pluginName + ".json";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "MW", "Rhino", $"Rhino{rhinoVersion}", filename);
        }

        internal static string GetGlobalSettingsFile()
        {
            // Sits one level above the per-version Rhino folders, so all Rhino versions share it.
            var filename = "global_plugin_settings.json";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "MW", "Rhino", filename);
        }

        #endregion Internal Methods
    }
}
