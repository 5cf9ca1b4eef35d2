using Microsoft.Win32;
using MwLoggingService;
using PluginUtilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;

namespace PluginInstaller.Helpers
{
    /// <summary>
    /// Runs deploy_ppf.exe from a plugin folder to install or update the PPFramework. The exe
    /// version and file hashes are stored in the 32-bit current-user registry view so that
    /// unchanged runs are skipped.
    /// </summary>
    public class PPFramework
    {
        const string DeployPPFIniFileName = "deploy_ppf.ini";

        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Start the functionality to check if a update is required and than start the update
        /// </summary>
        /// <param name="machiningPluginFolder">path to the machining plugin folder</param>
        /// <param name="isSilentMode">does a prompt needs to be shown or not</param>
        public static void InstallOrUpdatePPFramework(string machiningPluginFolder, bool isSilentMode)
        {
            log.Debug("Called InstallOrUpdatePPFramework");

            // An empty version means deploy_ppf.exe is absent or unversioned. Such folders are
            // skipped entirely, with no registry changes.
            if (IsOldDeployPPF(machiningPluginFolder))
            {
                log.Debug("Found old version of deploy_ppf. Abort installation");
                return;
            }

            using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(RegistryUtility.MachiningPluginRegistryPath, true);
            if (key == null) log.Debug("Could not open the registry key. Installation can't proceed.");

            // String-kind values are removed before any comparison. The later reads then fall back
            // to their empty defaults and count as changed, which forces one update run.
            DeleteStringRegistryKeys(key);

            //check if update is disabled via registry setting
            if (!RegistryUtility.DeserializeObject(key, "AutomaticPPFUpdate", true))
            {
                log.Debug("Automatic PPF update is turned off by the registry setting.");
                return;
            }

            //check if the PPFramework exists to start the update
            bool ppfFolderExists = Directory.Exists(Path.Combine(machiningPluginFolder, "PPFramework"));
            log.Debug("PPFramework folder exists - " + ppfFolderExists.ToString());

            //check if a update is required -> check if ini file has changed
            //no -> no update
            //yes -> update
            bool needsUpdate = NeedsUpdate(machiningPluginFolder);
            log.Debug("NeedsUpdate - " + needsUpdate.ToString());

            // A missing PPFramework folder forces a run even when the stored version and hashes
            // all match.
            if (needsUpdate || !ppfFolderExists)
            {
                log.Debug("Start executing the update");
                int deployExitCode = ExecuteDeployPPF(machiningPluginFolder, isSilentMode);

                log.Debug("Finished executing the update");

                // Only exit code 0 stores the new version and hashes. After a failed run the old
                // values stay, so the next start tries again.
                if (deployExitCode == 0)  //on success save exe version and ini hash in the registry
                    UpdateRegistryValues(machiningPluginFolder);
            }

            log.Debug("Finished InstallOrUpdatePPFramework");
        }

        /// <summary>
        /// Delete registry keys that were serialized as string
        /// </summary>
        /// <param name="key"></param>
        private static void DeleteStringRegistryKeys(RegistryKey key)
        {
            // Registry errors here are ignored, so this cleanup never stops the installation.
            try
            {
                if (key.GetValueNames().Contains("DeployPPFIniHash"))
                {
                    if (key.GetValueKind("DeployPPFIniHash") == RegistryValueKind.String)
                    {
                        key.DeleteValue("DeployPPFIniHash");
                    }
                }
                if (key.GetValueNames().Contains("DeployPPFExeVersion"))
                {
                    if (key.GetValueKind("DeployPPFExeVersion") == RegistryValueKind.String)
                    {
                        key.DeleteValue("DeployPPFExeVersion");
                    }
                }
                if (key.GetValueNames().Contains("WhlHash"))
                {
                    if (key.GetValueKind("WhlHash") == RegistryValueKind.String)
                    {
                        key.DeleteValue("WhlHash");
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Update the registry with current deploy_ppf.exe version
        /// </summary>
        /// <param name="machiningPluginFolder"></param>
        private static void UpdateRegistryValues(string machiningPluginFolder)
        {
            using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(RegistryUtility.MachiningPluginRegistryPath, true);
            if (key == null) return;

            // saving deploy_ppf.exe version in the registry for later comparison
            string exeVersion = GetDeployPPFVersion(machiningPluginFolder);
            RegistryUtility.SerializeObject(key, "DeployPPFExeVersion", exeVersion);

            // saving the deploy_ppf.ini hash in the registry to decide if an update is necessary
            string iniFilePath = Path.Combine(machiningPluginFolder, DeployPPFIniFileName);
            if (File.Exists(iniFilePath))
            {
                string iniMD5 = Encryption.ComputeMD5(iniFilePath);
                RegistryUtility.SerializeObject(key, "DeployPPFIniHash", iniMD5);

                // saving .../plugin_name/TempFiles/*.whl hash 
                var iniEntry = File.ReadAllLines(iniFilePath).ToList();
                var whlEntry = iniEntry.Where(x => x.StartsWith("WHEEL")).FirstOrDefault();
                // Without a usable wheel entry, any WhlHash stored earlier stays in the registry.
                if (!string.IsNullOrEmpty(whlEntry) && whlEntry.EndsWith(".whl") && File.Exists(whlEntry.Replace("WHEEL = ", string.Empty)))
                {
                    string whlMD5 = Encryption.ComputeMD5(whlEntry.Replace("WHEEL = ", string.Empty));
                    RegistryUtility.SerializeObject(key, "WhlHash", whlMD5);
                }
            }
        }

        /// <summary>
        /// Create and start the Process to execute the deploy_ppf.exe file
        /// </summary>
        /// <param name="machiningPluginFolder"></param>
        private static int ExecuteDeployPPF(string machiningPluginFolder, bool isSilentMode)
        {


            var machiningPluginFolderDirInfo = new DirectoryInfo(machiningPluginFolder);
            var programDataFolderDirInfo = new DirectoryInfo(Directory.GetCurrentDirectory());

            var commandArguments = "/c ";

            // In cmd, cd alone does not switch drives. When the plugin folder is on a different
            // drive, that drive is issued first, e.g. root "D:\" becomes "D:".
            if (machiningPluginFolderDirInfo.Root.FullName != programDataFolderDirInfo.Root.FullName) // is disk change necessary
            {
                commandArguments = commandArguments + machiningPluginFolderDirInfo.Root.FullName.Replace("\\", "") + " & ";
            }

            string requirementFileArgument = string.Empty;
            // Checking if there are additional dependencies
            string requirementsPath = Path.Combine(Path.Combine(machiningPluginFolder, "TempFiles"), "requirements.txt");
            if (File.Exists(requirementsPath)) // additional dependencies are needed
            {
                log.Debug($"Use {requirementsPath} for deploy_ppf.exe");
                requirementFileArgument = $"--Config.REQUIREMENTS_FILE \"{requirementsPath}\"";
            }

            // Example: /c D: & cd "D:\R\Plug" & deploy_ppf.exe --no-Config.GUI
            // --Config.DEFAULT_INSTALL_DIR .\PPFramework. The install dir is relative, so after
            // the cd it resolves inside the plugin folder.
            commandArguments = commandArguments + "cd \"" + machiningPluginFolder + "\" & deploy_ppf.exe --no-Config.GUI --Config.DEFAULT_INSTALL_DIR .\\PPFramework " + requirementFileArgument;
            log.Debug("Call deploy_ppf.exe in CMD:");
            log.Debug(commandArguments);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            // runas only takes effect when UseShellExecute is true. Silent mode sets it to false
            // for redirection, so deploy_ppf.exe then runs with this process's rights.
            startInfo.Verb = "runas";
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = commandArguments;
            if (isSilentMode)
            {
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.ErrorDialog = false;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
            }
            using var process = Process.Start(startInfo);
            string errorList = string.Empty;
            if (isSilentMode)
            {
                // see https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process.beginerrorreadline?view=net-5.0
                // and https://stackoverflow.com/questions/19604630/handle-2-lines-of-event-args-data

                process.ErrorDataReceived += new DataReceivedEventHandler(
                (object sendingProcess, DataReceivedEventArgs errorLine) =>
                {
                    log.Debug(errorLine.Data);
                    errorList += errorLine.Data + "\n";
                });

                process.OutputDataReceived += new DataReceivedEventHandler(
               (object sendingProcess, DataReceivedEventArgs dataLine) =>
               {
                   log.Debug(dataLine.Data);
               });

                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
            }

            // Waits at most 10 minutes (600000 ms). This timed overload does not wait for the
            // redirected output to drain, unlike the parameterless WaitForExit.
            if (!process.WaitForExit((int)TimeSpan.FromMinutes(10).TotalMilliseconds))
            {
                // Kill ends only cmd.exe. deploy_ppf.exe, started by cmd, is a separate process.
                process.Kill();
                process.WaitForExit(); // lets the error lines still being read arrive before errorList is read
                throw new TimeoutException("PPF Installation exceeded timeout. Check logs for errors:\n" + errorList);
            }

            // Runs that are not silent have no redirection, so only the exit code reports the
            // result.
            return process.ExitCode;
        }


        /// <summary>
        /// Check if the installer still is the old version and therefore doesnt contain the .ini files
        /// </summary>
        /// <returns></returns>
        private static bool IsOldDeployPPF(string machiningPluginFolder)
        {
            if (string.IsNullOrEmpty(GetDeployPPFVersion(machiningPluginFolder)))
                return true;
            return false;
        }

        /// <summary>
        /// Check all conditions to decide if a update is required
        /// 
        /// Case 1: deploy_ppf.exe version in the registry is NOT equal to the actual version -> UPDATE
        /// Case 2: The hash of deploy_ppf.ini is not stored OR is not equal to the new one   -> UPDATE
        /// Case 3: The WHEEL Entry in the .ini file contains a .whl file AND the .whl file has changed/is new 
        /// </summary>
        /// <param name="machiningPluginFolder"></param>
        /// <returns></returns>
        private static bool NeedsUpdate(string machiningPluginFolder)
        {
            log.Debug("Check if an update is necessary");

            // The checks stop at the first change, so later hashes are not computed once an update
            // is already decided.
            bool exeVersionChanged = DeployPPFExeVersionChanged(machiningPluginFolder);
            log.Debug("DeployPPFExeVersionChanged - " + exeVersionChanged.ToString());
            if (exeVersionChanged)
                return true;

            bool iniHashChanged = DeployPPFIniHashChanged(machiningPluginFolder);
            log.Debug("DeployPPFIniHashChanged - " + iniHashChanged.ToString());
            if (iniHashChanged)
                return true;

            bool iniContainsWHLAndHashChanged = IniContainsWHLAndHashChanged(machiningPluginFolder);
            log.Debug("IniContainsWHLAndHashChanged - " + iniContainsWHLAndHashChanged.ToString());
            if (iniContainsWHLAndHashChanged)
                return true;

            return false;
        }

        /// <summary>
        /// Check if the deploy_ppf.exe version changed for a plugin further comparing it to the version that was stored previously in the registry
        /// </summary>
        /// <returns></returns>
        private static bool DeployPPFExeVersionChanged(string machiningPluginFolder)
        {
            log.Debug("DeployPPFExeVersionChanged");

            using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(RegistryUtility.MachiningPluginRegistryPath);
            if (key == null) return true;

            string exeVersion = GetDeployPPFVersion(machiningPluginFolder);
            string registryExeVersion = RegistryUtility.DeserializeObject(key, "DeployPPFExeVersion", string.Empty);
            log.Debug("Stored version: " + registryExeVersion + " | New version: " + exeVersion);

            // A version that was never stored reads as empty and counts as changed.
            return !exeVersion.Equals(registryExeVersion);
        }

        /// <summary>
        /// check if the deploy_ppf.ini hash changed for a plugin further comparing it to the hash that was stored previously in the registry
        /// </summary>
        /// <returns></returns>
        private static bool DeployPPFIniHashChanged(string machiningPluginFolder)
        {
            log.Debug("DeployPPFIniHashChanged");

            using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(RegistryUtility.MachiningPluginRegistryPath);
            if (key == null) return true;

            string iniFilePath = Path.Combine(machiningPluginFolder, DeployPPFIniFileName);
            var iniFileExists = File.Exists(iniFilePath);
            log.Debug("Ini file exists - " + iniFileExists);
            // A missing ini counts as a change, so deploy_ppf.exe runs anyway.
            if (!iniFileExists) return true;

            string iniMD5 = Encryption.ComputeMD5(iniFilePath);
            string registryMD5 = RegistryUtility.DeserializeObject(key, "DeployPPFIniHash", string.Empty);
            log.Debug("Stored hash: " + registryMD5 + " | New hash: " + iniMD5);

            return !iniMD5.Equals(registryMD5);
        }

        /// <summary>
        /// Check if the WHEEL entry contains an .whl file and if so, check if it has changed
        /// </summary>
        /// <param name="machiningPluginFolder"></param>
        /// <returns></returns>
        private static bool IniContainsWHLAndHashChanged(string machiningPluginFolder)
        {
            log.Debug("IniContainsWHLAndHashChanged");

            using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(RegistryUtility.MachiningPluginRegistryPath);
            if (key == null) return true;

            string iniFilePath = Path.Combine(machiningPluginFolder, DeployPPFIniFileName);
            var iniFileExists = File.Exists(iniFilePath);
            log.Debug("Ini file exists - " + iniFileExists);
            if (!iniFileExists) return true;

            var iniEntry = File.ReadAllLines(iniFilePath).ToList();
            string whlEntry = iniEntry.Where(x => x.StartsWith("WHEEL")).FirstOrDefault();
            var entryIsNullOrEmpty = string.IsNullOrEmpty(whlEntry);
            var entryContainsWhl = !entryIsNullOrEmpty && whlEntry.EndsWith(".whl");
            log.Debug("WHEEL entry is null or empty - " + entryIsNullOrEmpty.ToString());
            log.Debug("WHEEL line ends with .whl - " + entryContainsWhl.ToString());
            // A missing WHEEL line, or one not ending in .whl, never triggers an update on its
            // own.
            if (entryIsNullOrEmpty) return false;
            if (!entryContainsWhl) return false;

            string whlFilePath = whlEntry.Replace("WHEEL = ", string.Empty);
            var whlFileExists = File.Exists(whlFilePath);
            log.Debug("WHL path exists - " + whlFileExists.ToString());
            if (!whlFileExists) return false;//some error occurred because .ini points to not existing .whl file. We do not want to trigger update to same error

            string whlMD5 = Encryption.ComputeMD5(whlFilePath);
            string registryMD5 = RegistryUtility.DeserializeObject(key, "WhlHash", string.Empty);
            log.Debug("Stored hash: " + registryMD5 + " | New hash: " + whlMD5);

            // A wheel with no stored hash reads as empty and counts as changed.
            return !whlMD5.Equals(registryMD5);

        }

        /// <summary>
        /// Method to retrieve the current deploy_ppf.exe version
        /// </summary>
        /// <param name="machiningPluginFolder"></param>
        /// <returns></returns>
        private static string GetDeployPPFVersion(string machiningPluginFolder)
        {
            // FileVersion is null for a file without a version resource. IsOldDeployPPF treats
            // that the same as a missing exe.
            var deployPpfFilePath = Path.Combine(machiningPluginFolder, "deploy_ppf.exe");
            if (File.Exists(deployPpfFilePath))
                return FileVersionInfo.GetVersionInfo(deployPpfFilePath).FileVersion;

            return string.Empty;
        }

    }
}
