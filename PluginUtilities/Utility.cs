/*
 * Groups helpers for an installer workflow: building the list of files to fetch from a server
 * listing, checking runtime prerequisites in the Windows registry, formatting exception chains and
 * finding running Rhino processes of a chosen installation. GetFileItems parses the listing into
 * FileItem objects and rejects entries that would resolve outside the root folder. It then fills
 * in local MD5 hashes so callers can compare them with the server hashes. The prerequisite checks
 * only read the registry and log what they find.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.Win32;

using MwLoggingService;

using PluginUtilities.Objects;

namespace PluginUtilities {
    public static class Utility {
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates all FileItems by using the serverFileList and by computing the hash code of the corresponding local files.
        /// </summary>
        /// <param name="rhinoPath">Root of all files (e.g. C:/Users/&lt;user&gt;/AppData/Roaming/McNeel/Rhinoceros/7.0/)</param>
        /// <param name="serverFileList">List of files and their properties that shall be downloaded and installed</param>
        /// <returns></returns>
        public static List<FileItem> GetFileItems(string rhinoPath, string serverFileList) {
            List<FileItem> fileItems = new();
            using (StringReader sr = new(serverFileList)) {
                while (true) {
                    string? line = sr.ReadLine();
                    if (string.IsNullOrEmpty(line)) {
                        break;
                    }

                    // Each line must have exactly four colon-separated fields: upload name,
                    // compression flag, relative path and server hash. A relative path containing
                    // a colon therefore makes the whole list fail. Reading stops at the first
                    // empty line.
                    string[] parts = line.Split(':');
                    if (parts.Length != 4) {
                        throw new FormatException("Incompatible Server File List!");
                    }

                    // Path.Combine keeps a rooted second part as it is, and '..' segments survive,
                    // so IsInsideFolder makes the decision; a part such as '..\x.dll' resolves
                    // outside rhinoPath, and the whole list is rejected.
                    string fullPath = Path.Combine(rhinoPath, parts[2]);
                    if (!IsInsideFolder(rhinoPath, fullPath)) {
                        throw new FormatException("Incompatible Server File List!");
                    }

                    // Any non-zero number in the second field means compressed; a non-numeric
                    // field makes int.Parse throw FormatException.
                    FileItem newitem = new() {
                        UploadFileName = parts[0],
                        IsCompressed = int.Parse(parts[1]) != 0,
                        RelativePath = parts[2],
                        ServerHashCode = parts[3], FullPath = fullPath
                    };
                    fileItems.Add(newitem);
                }
            }

            // Hashes are computed in parallel, and each iteration writes only to its own item.
            // Files missing locally keep LocalHashCode as null.
            Parallel.ForEach(fileItems, item => {
                if (File.Exists(item.FullPath)) {
                    item.LocalHashCode = Encryption.ComputeMD5(item.FullPath);
                }
            });

            return fileItems;
        }

        private static bool IsInsideFolder(string baseFolder, string path) {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling with a longer name from matching, so base
            // C:\R7 does not accept C:\R70\x. A path equal to the base itself also fails, which
            // rejects an empty relative part.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                baseFull += Path.DirectorySeparatorChar;
            }

            // GetFullPath resolves '..' segments before the prefix comparison, which ignores case.
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public static bool CheckVCRedistributable() {
            try {
                // This is the minimum 14.34.31931 with its dots removed. The installed value is
                // reduced the same way, so 14.36.32532 becomes 143632532 and passes.
                int expectedVersion = 143431931;

                log.Trace("Check for the installed redistributables...");
                log.Trace("Minimum expected version is: 14.34.31931");

                using RegistryKey registryKey =
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum", writable: false);
                // This is the only path that returns false.
                if (registryKey == null) {
                    log.Debug("Could not find the registry key to the 2015-20xx redistributables:" + Environment.NewLine +
                              @"Computer\HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum");
                    log.Debug("If you encounter any issues please try installing the latest redustributables:");
                    log.Debug(
                        "https://docs.microsoft.com/en-us/cpp/windows/latest-supported-vc-redist?view=msvc-170");

                    return false;
                }

                string? dottedVersion = registryKey.GetValue("Version").ToString();
                log.Debug("Installed version is: " + dottedVersion);

                string numberStr = dottedVersion.Replace(".", string.Empty);
                int installedVersion = int.Parse(numberStr);

                // A lower version is only logged and the method still returns true. It also
                // returns true after any exception, such as a missing Version value.
                if (installedVersion < expectedVersion) {
                    log.Debug("The installed version is smaller than the expected one.");
                    log.Debug("If you encounter any issues please try installing the latest redustributables:");
                    log.Debug(
                        "https://docs.microsoft.com/en-us/cpp/windows/latest-supported-vc-redist?view=msvc-170");
                }
            }
            catch (Exception ex) {
                log.Debug("An exception occurred while checking the redistributables:");
                log.Debug(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Reads the 32-bit registry view and returns true only when the Release value exists and
        /// is at least 461808; a missing key or value gives false.
        /// </summary>
        public static bool CheckNETFramework472() {
            using RegistryKey? hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using RegistryKey? subkey = hklm32.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
            if (subkey != null) {
                object? releaseKey = subkey.GetValue("Release");
                if (releaseKey != null && (int)releaseKey >= 461808) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends each inner exception below its outer one, recursing down the whole chain.
        /// </summary>
        public static string ExceptionToStringRecursive(Exception exception) {
            string result = exception.ToString();

            if (exception.InnerException != null) {
                result += $"\r\n\r\nInner Exception:\r\n{ExceptionToStringRecursive(exception.InnerException)}";
            }

            return result;
        }

        /// <summary>
        /// Returns the running processes that belong to the selected installation, for callers that
        /// must stop them first. The caller owns the returned Process objects and disposes them.
        /// </summary>
        public static List<Process> GetBlockingProcesses(RhinoVersionInfo selectedRhinoVersion) {
            log.Debug("Called GetBlockingProcesses()");
            if (!Environment.Is64BitProcess) {
                log.Warn("The current process is 32 bit. It will not be able to stop 64 bit processes!");
            }

            Process[] allProcesses = Process.GetProcesses();
            List<Process> runningProcesses = new(allProcesses);
            log.Debug($"Found {runningProcesses.Count} processes");

            // Contains is case-sensitive, so only names with "Rhino" written exactly this way are
            // kept.
            runningProcesses = runningProcesses.Where(p => p.ProcessName.Contains("Rhino")).ToList();
            log.Debug($"Found {runningProcesses.Count} processes called \"Rhino\"");
            foreach (Process process in runningProcesses) {
                log.Debug("#########################################");
                log.Debug("ProcessName: " + process.ProcessName);
                log.Debug("MainWindowTitle: " + process.MainWindowTitle);
                // Reading MainModule can throw, for example for processes the caller may not
                // inspect; such a failure only skips the detail lines.
                try {
                    log.Debug("FileName: " + process.MainModule.FileVersionInfo.FileName);
                    log.Debug("FileDescription: " + process.MainModule.FileVersionInfo.FileDescription);
                    log.Debug("CompanyName: " + process.MainModule.FileVersionInfo.CompanyName);
                }
                catch {
                }
                log.Debug("#########################################");
            }

            // Try to filter further to only include Rhino processes from the selected installation
            runningProcesses = runningProcesses.FindAll(p => {
                try {
                    FileVersionInfo processInfo = p.MainModule?.FileVersionInfo;
                    if (processInfo == null) {
                        return false;
                    }

                    if (!processInfo.FileName.Contains(selectedRhinoVersion.GetRhinoPath())) {
                        return false;
                    }

                    if (processInfo.FileDescription.Contains("Rhino") && processInfo.CompanyName.Contains("McNeel")) {
                        return true;
                    }
                }
                catch {
                }

                return false;
            });

            log.Debug($"Found {runningProcesses.Count} processes that have to be stopped");
            // Processes that are not returned are disposed here, so that only the returned ones
            // stay open.
            foreach (Process process in allProcesses.Except(runningProcesses)) {
                process.Dispose();
            }

            return runningProcesses;
        }
    }
}
