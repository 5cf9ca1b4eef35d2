using MwLoggingService;
using Newtonsoft.Json;
using PluginInstaller.Helpers;
using PluginInstaller.Objects;
using PluginUtilities;
using PluginUtilities.Interfaces;
using PluginUtilities.Objects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace PluginInstaller
{
    internal class InstallerModel
    {
        /// <summary>
        /// Static so the static helpers below (GetHttpBasePath, the settings and registry helpers)
        /// can log through the same logger as the instance steps.
        /// </summary>
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name of the subkey under Rhino's "Plug-ins" registry key: RegisterPlugin recreates it
        /// and UnregisterPlugin deletes it. Changing it would leave entries made under the previous
        /// value untouched by both.
        /// </summary>
        private const string PluginGuid = @"724805d6-f04f-4453-ac48-a2b17822f213";
        private const string PluginInstallerBaseUrl = @"https://downloads.melderix.example/public/Rhino/PluginInstaller";
        private const string PluginInstallerManifestUrl = @"https://downloads.melderix.example/public/Rhino/PluginInstaller/CurrentVersion.txt";

        /// <summary>
        /// When true, Run and RunAsync skip the real step, report a fake progress message and wait
        /// three seconds; the install methods then raise InstallerFinished themselves because
        /// LaunchRhino never really runs.
        /// </summary>
        private readonly bool SimulateInstall;
        /// <summary>
        /// Shared failure flag: some steps set it to FailedWithError instead of throwing
        /// (CreateSymbolicLinks, CreateLocalLicenseFileAndItsSymbolicLink,
        /// CheckRequirementsAreInstalled), and CheckApplicationExitCode turns any non-Success value
        /// into an application shutdown with that code.
        /// </summary>
        internal static ApplicationExitCode ApplicationExitCode = ApplicationExitCode.Success;
        /// <summary>
        /// Null until an install method assigns it; every web request in this class (server folder
        /// probe, file lists, downloads, installer update) goes through the value held here.
        /// </summary>
        private WebProxy Proxy;

        internal StartupArguments StartupArgs { get; set; }
        /// <summary>
        /// Plugin name used to pick the plugin folder, backup folder and server folder.
        /// InterpretStartupArgs may set it from the parameter file, and the install methods
        /// overwrite it with plugin.Name.
        /// </summary>
        internal string SpecialVersion { get; set; }
        /// <summary>
        /// True once ExePath has been pointed away from the running assembly; StartNewProcess then
        /// relaunches even when the current process is already an administrator.
        /// </summary>
        internal bool DownloadedNewInstaller { get { return ExePath != Assembly.GetExecutingAssembly().Location; } }
        internal string ExePath { get; set; } = Assembly.GetExecutingAssembly().Location;

        public RhinoVersionInfo SelectedRhinoVersion { get; set; }
        /// <summary>
        /// Versions whose support has ended are dropped here, so the install methods can only pick
        /// from the remaining ones, while InterpretStartupArgs looks in the full
        /// InstalledRhinoVersions list.
        /// </summary>
        public IEnumerable<RhinoVersionInfo> SelectableRhinoVersions => InstalledRhinoVersions.Where(rv => !rv.SupportEnded);

        /// <summary>
        /// Read once when the model is created; Rhino installations that change afterwards are not
        /// seen by this instance.
        /// </summary>
        public List<RhinoVersionInfo> InstalledRhinoVersions { get; private set; } = Rhino.GetRhinoInstallations();
        /// <summary>
        /// Server folder resolved by GetHttpBasePath; file list, delete list and file downloads
        /// build their URLs as "{httpBasePath}/{file}", so it must be resolved before any of them
        /// run.
        /// </summary>
        private string httpBasePath = string.Empty;

        /// <summary>
        /// Local folder for offline installs, set by SetInitialDirectory; offline files are looked
        /// up beneath it in a "Version\Platform" subfolder of the selected Rhino version.
        /// </summary>
        internal string CurrentDirectory = string.Empty;

        internal event EventHandler<ReportProgressArgs> ProgressReported;
        internal event EventHandler<bool> InstallerFinished;

        public InstallerModel()
        {
            // Attaching a handler to each event here means neither event is ever null, which is
            // why the rest of the class invokes ProgressReported and InstallerFinished directly
            // without null checks.
            ProgressReported += (object o, ReportProgressArgs args) => log.Trace($"Progress Update: {args.Message}");
            InstallerFinished += (object o, bool b) => log.Trace($"Installer Finished Raised: {b}");
        }

        private string GetHttpBasePath()
        {
            // Needs SelectedRhinoVersion to be set first; the plugin name passed down is
            // SpecialVersion.
            return GetHttpBasePath(SpecialVersion, SelectedRhinoVersion, Proxy);
        }

        /// <summary>
        /// Backup installs get a fixed relative folder with no network access. Otherwise the hashed
        /// folder URL for the plugin name and Rhino major version is probed, then the unhashed one;
        /// the first reachable URL is returned, and if both fail a WebException wrapping the second
        /// failure is thrown.
        /// </summary>
        internal static string GetHttpBasePath(string pluginName, RhinoVersionInfo selectedRhinoVersion, WebProxy proxy)
        {
            if (selectedRhinoVersion.IsBackup)
            {
                return @"MachiningPluginBackup/";
            }

            var path = Helpers.DownloadServerUnencrypted.GetRhinoVersionFolder(pluginName, selectedRhinoVersion.MajorVersion, PluginUtilities.DownloadServer.CommunicationDirection.PluginInstallerToClient, PluginUtilities.DownloadServer.Hashing.Hashed);
            var client = WebHelper.GetWebClient(proxy);

            try
            {
                // The downloaded content is discarded; the call only tests reachability, and any
                // WebException (for example a missing folder) sends control to the unhashed
                // fallback.
                client.DownloadString(path);
                return path;
            }
            catch (WebException e)
            {
                log.Warn("Hashed resource can't be reached - trying the unhashed version", e);
            }

            path = Helpers.DownloadServerUnencrypted.GetRhinoVersionFolder(pluginName, selectedRhinoVersion.MajorVersion, PluginUtilities.DownloadServer.CommunicationDirection.PluginInstallerToClient, PluginUtilities.DownloadServer.Hashing.UnHashed);
            try
            {
                client.DownloadString(path);
                return path;
            }
            catch (WebException e)
            {
                log.Error("Cannot find the Rhino version folder in either hashed or unhashed format!!", e);

                throw new WebException("Failed to access Download folder!", e);
            }
        }

        /// <summary>
        /// Full install flow: selects the Rhino version matching plugin.RhinoVersion and the backup
        /// flag, resolves the server folder, checks offline files, locates Rhino, then either
        /// restores the backup or downloads changed files, and finally runs the shared tail
        /// (PPFramework, registration, registry parameters, cleanup, config merge, requirements,
        /// launch). Normal completion is signalled by LaunchRhino raising InstallerFinished; early
        /// exits raise it directly. Any exception is logged, shown unless in silent mode, and ends
        /// the application with FailedWithError.
        /// </summary>
        internal async void InstallAsync(WebProxy proxy, PluginVersion plugin, bool installFromBackup)
        {
            Proxy = proxy;

            if (plugin == null)
            {
                throw new ArgumentNullException(@"Plugin cannot be null!");
            }

            var autoLaunchRhino = false;
            // Filled only in the download branch; stays null there when the delete list could not
            // be read, because DownloadFileList swallows that failure.
            var deleteFileList = new List<string>();

            try
            {
                log.Info("Starting Installation...");

                // Both major version and backup flag must match: with plugin.RhinoVersion 7 and
                // installFromBackup true, only the backup entry for Rhino 7 qualifies, and only if
                // its support has not ended.
                SelectedRhinoVersion = SelectableRhinoVersions.FirstOrDefault(rv => rv.MajorVersion == plugin.RhinoVersion && rv.IsBackup == installFromBackup);
                if (SelectedRhinoVersion == null)
                {
                    log.Error($"SelectedRhinoVersion is null. Printing Installed Rhino Versions");
                    InstalledRhinoVersions.ForEach(v => log.Debug($"{v.MajorVersion}: {v.IsInstalled}, {v.IsBackup}, {v.LocalMachineKey}, {v.RhinoVersionEnum}"));
                    throw new System.NullReferenceException("Selected Rhino Version is null. Ensure that the Rhino version you are attempting to install the plugin for is installed");
                }

                SpecialVersion = plugin.Name;
                // The resolved folder is kept for the file list and file downloads later in this
                // method.
                httpBasePath = Run(GetHttpBasePath);

                if (!SelectedRhinoVersion.IsBackup)
                {
                    // Only the side effects are used here: a message when the offline set is
                    // incomplete, or a progress report when it is complete.
                    Run(AllFilesPresentLocally);
                }
                // Every later step builds its paths from this static folder, so locating Rhino has
                // to come before backup, download and registration.
                Rhino.RhinoBaseFolder = Run(LocateRhino);

                if (SelectedRhinoVersion.IsBackup) // Install from backup
                {
                    log.Debug("Backup will be loaded from: " + FileManager.GetBackupFolder(Rhino.RhinoBaseFolder, SpecialVersion));
                    // A backup folder for this plugin counts as "files changed"; without one
                    // StopRhino is told nothing changed, returns false, and the install only
                    // registers the plugin and finishes.
                    var filesChanged = Directory.Exists(FileManager.GetBackupFolder(Rhino.RhinoBaseFolder, SpecialVersion));

                    // When StopRhino returns false the running Rhino processes are left open, and
                    // autoLaunchRhino just records whether any were found.
                    if (!Run(() => { return StopRhino(!filesChanged, out autoLaunchRhino); }, @"Stop Rhino (Backup)"))
                    {
                        log.Info("No files changed, finishing install");
                        autoLaunchRhino = Run(() => CheckRequirementsAreInstalled(autoLaunchRhino), @"CheckRequirementsAreInstalled (Backup)");
                        await RunAsync(RegisterPlugin);
                        InstallerFinished(this, true);
                        return;
                    }

                    await RunAsync(InstallBackup);
                    // InstallBackup moves the files out, so only the emptied folder tree remains
                    // and is removed here.
                    Directory.Delete(FileManager.GetBackupFolder(Rhino.RhinoBaseFolder, SpecialVersion), true);
                }
                else // Download from server
                {
                    // Returns only items whose local hash differs from the server hash, so an
                    // empty list means the plugin is already current.
                    var items = Run(() => { return DownloadFileList(out deleteFileList); }, @"Download File List");
                    // An empty item list makes StopRhino return false without closing Rhino,
                    // leading to the short path below; in simulation the Stop Rhino step is
                    // skipped entirely.
                    if (!SimulateInstall && !Run(() => { return StopRhino(items.Count() == 0, out autoLaunchRhino); }, @"Stop Rhino (Download)"))
                    {
                        log.Info("No files changed, finishing install");
                        autoLaunchRhino = Run(() => CheckRequirementsAreInstalled(autoLaunchRhino), @"CheckRequirementsAreInstalled (Download)");
                        await RunAsync(RegisterPlugin);

                        // Fix for TFS-16635. Clean up 17.46.6 assembly binding entries - but this must NOT be executed for Rhino 5 or Rhino 6
                        if (SelectedRhinoVersion.MajorVersion != 5 && SelectedRhinoVersion.MajorVersion != 6)
                        {
                            await RunAsync(MergeAppConfigFiles);
                        }
                        InstallerFinished(this, true);
                        return;
                    }

                    // Changed files are backed up before the link and download steps overwrite
                    // them; ReplaceMachiningPluginBackup at the end of this branch then passes the
                    // existing backup folder and this new backup folder to
                    // FileManager.ReplaceBackup.
                    await RunAsync(() => { FileManager.BackupChangedFiles(FileManager.GetNewBackupFolder(Rhino.RhinoBaseFolder),  items); }, @"Backup Changed Files");
                    await RunAsync(CreateSymbolicLinks);

                    await RunAsync(CreateLocalLicenseFileAndItsSymbolicLink);

                    await RunAsync(CreateNewSettingsFileIfNotExist);
                    await RunAsync(() => { DownloadFiles(deleteFileList, items); }, @"Download Files");
                    // The .reg files are read from TempFiles\REGFiles in the plugin folder, and
                    // DeleteTempFolder later removes TempFiles, so this step must stay before that
                    // one.
                    await RunAsync(InstallRegistryFilesAsync);
                    await RunAsync(ReplaceMachiningPluginBackup);
                }

                // Tail shared by the backup and download branches.
                await RunAsync(InstallPPF);
                await RunAsync(RegisterPlugin);
                await RunAsync(SetRegistryParametersFromStartupArgs);
                await RunAsync(DeleteTempFolder);

                // Fix for TFS-16635. Clean up 17.46.6 assembly binding entries - but this must NOT be executed for Rhino 5 or Rhino 6
                if (SelectedRhinoVersion.MajorVersion != 5 && SelectedRhinoVersion.MajorVersion != 6)
                {
                    await RunAsync(MergeAppConfigFiles);
                }

                // The requirement check can reset autoLaunchRhino and set the exit code, which Run
                // inspects right after the check returns.
                autoLaunchRhino = Run(() => CheckRequirementsAreInstalled(autoLaunchRhino), @"CheckRequirementsAreInstalled (Final)");
                await RunAsync(() => { LaunchRhino(autoLaunchRhino, Rhino.RhinoBaseFolder); }, @"LaunchRhino");

                // In simulation LaunchRhino is only simulated, so completion is raised here
                // instead.
                if (SimulateInstall)
                {
                    InstallerFinished(this, true);
                }
            }
            catch (Exception ex)
            {
                log.Error("Installation Failed!", ex);

                // StartupArgs must be set before installing, or this handler itself fails on the
                // null reference.
                if (!StartupArgs.ParameterFromFile.SilentMode)
                {
                    MessageBox.Show($"Install Failed!\nYou can contact support at support-rhino@melderix.example for assistance.\n{ex.ToString()}");
                }
                Application.Current.Shutdown((int)ApplicationExitCode.FailedWithError);
            }

            // Runs the step on a thread-pool thread and checks the exit code on that same thread
            // once the step returns. In simulation it reports the step name with Progress set to
            // the current second (0 to 59) and only waits three seconds.
            Task RunAsync(Action action, string actionName = null)
            {
                log.Info("Install Action: " + (actionName ?? action.Method.Name));

                if (!SimulateInstall)
                {
                    return Task.Run(() =>
                    {
                        action();
                        CheckApplicationExitCode();
                    });
                }

                ProgressReported(this, new ReportProgressArgs { Message = actionName ?? action.Method.Name, Progress = DateTime.Now.Second, Stage = @"Overall" });
                return Task.Delay(3000);
            }

            // Runs the step synchronously on the caller and logs its result. In simulation it
            // returns default(T), so for example Run(GetHttpBasePath) yields null and a StopRhino
            // call yields false.
            T Run<T>(Func<T> action, string actionName = null)
            {
                log.Info("Install Action: " + (actionName ?? action.Method.Name));

                if (!SimulateInstall)
                {
                    var result = action();
                    log.Trace("Action returned: " + (result != null ? result.ToString() : null));
                    CheckApplicationExitCode();
                    return result;
                }

                ProgressReported(this, new ReportProgressArgs { Message = actionName ?? action.Method.Name, Progress = DateTime.Now.Second, Stage = @"Download File List" });
                Task.Delay(3000).Wait();
                return default(T);
            }
        }

        /// <summary>
        /// Re-links and re-registers an already present plugin folder for a non-backup Rhino
        /// version without downloading anything. If no selectable version matches,
        /// SelectedRhinoVersion stays null and the first step throws, which ends in the catch block
        /// below.
        /// </summary>
        internal async void SwitchLocalInstallationAsync(WebProxy proxy, PluginVersion plugin)
        {
            Proxy = proxy;

            if (plugin == null)
            {
                throw new ArgumentNullException(@"Plugin cannot be null!");
            }

            var autoLaunchRhino = false;

            try
            {
                log.Info("Starting Installation...");

                SelectedRhinoVersion = SelectableRhinoVersions.FirstOrDefault(rv => rv.MajorVersion == plugin.RhinoVersion && !rv.IsBackup);
                SpecialVersion = plugin.Name;
                httpBasePath = Run(GetHttpBasePath);
                Rhino.RhinoBaseFolder = Run(LocateRhino);

                // StopRhino is passed false, so it closes running Rhino processes and returns
                // true; the early branch is reached only in simulation, where Run returns false.
                if (!Run(() => { return StopRhino(false, out autoLaunchRhino); }, @"Stop Rhino"))
                {
                    await RunAsync(RegisterPlugin);
                    InstallerFinished(this, true);
                    return;
                }

                await RunAsync(CreateSymbolicLinks);
                await RunAsync(CreateLocalLicenseFileAndItsSymbolicLink);
                await RunAsync(RegisterPlugin);

                // Fix for TFS-16635. Clean up 17.46.6 assembly binding entries - but this must NOT be executed for Rhino 5 or Rhino 6
                if (SelectedRhinoVersion.MajorVersion != 5 && SelectedRhinoVersion.MajorVersion != 6)
                {
                    await RunAsync(MergeAppConfigFiles);
                }

                autoLaunchRhino = Run(() => CheckRequirementsAreInstalled(autoLaunchRhino), @"CheckRequirementsAreInstalled (Final)");
                await RunAsync(() => { LaunchRhino(autoLaunchRhino, Rhino.RhinoBaseFolder); }, @"LaunchRhino");

                if (SimulateInstall)
                {
                    InstallerFinished(this, true);
                }
            }
            catch (Exception ex)
            {
                log.Error("Installation Failed!", ex);

                if (!StartupArgs.ParameterFromFile.SilentMode)
                {
                    MessageBox.Show($"Install Failed!\nYou can contact support at support-rhino@melderix.example for assistance.\n{ex.ToString()}");
                }
                Application.Current.Shutdown((int)ApplicationExitCode.FailedWithError);
            }

            // Same wrappers as in InstallAsync, kept local so they capture this method's context.
            Task RunAsync(Action action, string actionName = null)
            {
                log.Info("Install Action: " + (actionName ?? action.Method.Name));

                if (!SimulateInstall)
                {
                    return Task.Run(() =>
                    {
                        action();
                        CheckApplicationExitCode();
                    });
                }

                ProgressReported(this, new ReportProgressArgs { Message = actionName ?? action.Method.Name, Progress = DateTime.Now.Second, Stage = @"Overall" });
                return Task.Delay(3000);
            }

            T Run<T>(Func<T> action, string actionName = null)
            {
                log.Info("Install Action: " + (actionName ?? action.Method.Name));

                if (!SimulateInstall)
                {
                    var result = action();
                    log.Trace("Action returned: " + (result != null ? result.ToString() : null));
                    CheckApplicationExitCode();
                    return result;
                }

                ProgressReported(this, new ReportProgressArgs { Message = actionName ?? action.Method.Name, Progress = DateTime.Now.Second, Stage = @"Download File List" });
                Task.Delay(3000).Wait();
                return default(T);
            }
        }

        /// <summary>
        /// Applies the parameter file before an install. Returns true when a selection mode names
        /// an installed, still supported Rhino version (and no unregister is requested), and false
        /// when no selection mode is given. Throws when the selected version is not installed or no
        /// longer supported; after an unregister it shuts the application down and falls through to
        /// return false.
        /// </summary>
        internal bool InterpretStartupArgs()
        {
            //
            // Prepare plugin selection
            //
            if (StartupArgs.ParameterFromFile.HasSpecialVersion) { SpecialVersion = StartupArgs.ParameterFromFile.SpecialVersion; }
            if (StartupArgs.ParameterFromFile.HasSelectionMode)
            {
                // The numeric selection mode is cast straight to RhinoVersionEnum, so any integer
                // is accepted here and rejected only by the lookup below.
                var mode = (RhinoVersionEnum)StartupArgs.ParameterFromFile.SelectionMode;
                if (InstalledRhinoVersions.Exists(x => x.RhinoVersionEnum == mode))
                {
                    SelectedRhinoVersion = InstalledRhinoVersions.First(x => x.RhinoVersionEnum == mode);

                    // The version is installed but has ended support; the file list lookup only
                    // decides which of the two exceptions is thrown, and the method throws either
                    // way.
                    if (!SelectableRhinoVersions.ToList().Exists(x => x.RhinoVersionEnum == mode))
                    {
                        // It could be that the installed version is a backed-up version - in that case, not finding
                        // the un-backed-up version won't indicate that it doesn't exist
                        try
                        {
                            GetFileList(); // try also to grab the filelist in order try all fallbacks that handle end of support;
                        }
                        catch (Exception ex)
                        {
                            log.Warn("InterpretStartupArgs Exit State 2", ex);
                            throw new Exception($"The version {mode} ({StartupArgs.ParameterFromFile.SelectionMode}) is not maintained anymore and there is no old version available to be installed.");
                        }

                        log.Warn("InterpretStartupArgs Exit State 1");
                        // Reached when the file list could still be read, meaning an older build
                        // is available for that version.
                        throw new Exception($"The version {mode} ({StartupArgs.ParameterFromFile.SelectionMode}) is not maintained anymore but it can still be updated to the last available version.");
                    }
                }
                else
                {
                    log.Warn("InterpretStartupArgs Exit State 3");
                    throw new Exception($"The index {StartupArgs.ParameterFromFile.SelectionMode} ({mode}) could not be selected. Is this Rhino version installed?");
                }

                // Removes registration from both the machine and the current-user Rhino keys, then
                // starts shutdown; execution continues to the final SetInitialDirectory and
                // returns false.
                if (StartupArgs.ParameterFromFile.HasUnregisterPlugin && StartupArgs.ParameterFromFile.UnregisterPlugin)
                {
                    UnregisterPlugin();
                    Application.Current.Shutdown();
                }
                else
                {
                    SetInitialDirectory();
                    return true;
                }
            }

            SetInitialDirectory();

            return false;
        }

        /// <summary>
        /// The "runas" verb asks Windows for elevation; ProcessStartInfo honours Verb only when
        /// UseShellExecute is true, and the silent branch sets it to false together with
        /// CreateNoWindow.
        /// </summary>
        internal static void StartProcessAsAdmin(string exePath, string args, bool silentMode)
        {
            var startInfo = new ProcessStartInfo()
            {
                Verb = @"runas",
                FileName = exePath,
                Arguments = args ?? "",
            };

            if (silentMode)
            {
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
            }

            log.Debug($"Running executable with arguments: {exePath} \"{startInfo.Arguments}\"");
            Process.Start(startInfo);
        }

        /// <summary>
        /// Returns false to keep working in this process when a debugger is attached, or when
        /// already running as administrator from the original executable. Otherwise it starts
        /// ExePath elevated with the parameter file path as its argument and returns true, even
        /// when the start failed and was only logged.
        /// </summary>
        internal bool StartNewProcess()
        {
            log.Debug("Checking if a new Process should be launched");

            if (Debugger.IsAttached)
            {
                return false;
            }

            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator) && !DownloadedNewInstaller)
            {
                return false;
            }

            // Quoted so a path containing spaces reaches the new process as one argument.
            var filePath = "\"" + StartupArgs.GetParameterFilePath() + "\"";
            log.Debug($"Run newest installer with arguments \"{filePath}\"");
            log.Debug($"Content of the parameter file:{Environment.NewLine}{StartupArgs.ParameterFromFile}");

            try
            {
                StartProcessAsAdmin(ExePath, filePath, StartupArgs.ParameterFromFile.SilentMode);
            }
            catch (SystemException ex)
            {
                log.Warn(@"Exception starting process", ex);
            }
            return true;
        }

        /// <summary>
        /// Skipped when the parameter file prevents installer downloads. Otherwise the trimmed
        /// local and server version strings are compared; silent mode decides without asking, and
        /// in interactive mode the question is only shown when the strings differ, because
        /// &amp;&amp; stops at the first false operand.
        /// </summary>
        internal bool ShouldUpdateInstaller()
        {
            log.Info(@"Checking if new version of installer exists");

            if (StartupArgs.ParameterFromFile.HasPreventLatestInstallerDownload && StartupArgs.ParameterFromFile.PreventLatestInstallerDownload)
            {
                return false;
            }

            var localVersion = GetLocalInstallerVersion().Trim();
            var serverVersion = WebHelper.DownloadLatestInstallerVersion(Proxy).Trim();

            if (StartupArgs.ParameterFromFile.HasSilentMode && StartupArgs.ParameterFromFile.SilentMode)
            {
                return ShouldUpdateInstaller(localVersion, serverVersion);
            }

            return ShouldUpdateInstaller(localVersion, serverVersion) &&
                   MessageBox.Show($"A new installer version is available, would you like to update now?\nLocal Version: {localVersion}\nServer Version: {serverVersion}", "New Installer Version", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Plain ordinal string inequality, not a version ordering: local "2.0.1" against server
        /// "2.0.0" still returns true, as does any difference in spelling or case.
        /// </summary>
        internal static bool ShouldUpdateInstaller(string localVersion, string serverVersion)
        {
            return !localVersion.Equals(serverVersion);
        }

        /// <summary>
        /// Reads the PluginInstallerVersion value from the 64-bit view of HKEY_LOCAL_MACHINE;
        /// throws when the installer key is missing and returns null when the key has no such
        /// value.
        /// </summary>
        internal static string GetLocalInstallerVersion()
        {
            using var plugins = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using var installer = plugins.OpenSubKey(RegistryUtility.PluginInstallerRegistryPath);

            if (installer == null)
            {
                throw new InvalidOperationException(@"Current Version key not found - verify you have installed the Plugin Installer");
            }

            return (string)installer.GetValue(@"PluginInstallerVersion");
        }

        /// <summary>
        /// Passes the original command-line arguments to StartupArguments.SetTemporaryRegistryArgs
        /// first, then downloads the newest installer package, runs it through msiexec /i with the
        /// path quoted, and shuts down with ShutdownForUpdate.
        /// </summary>
        internal void UpdateInstaller()
        {
            log.Info(@"Updating Installer");

            StartupArguments.SetTemporaryRegistryArgs(StartupArgs.OriginalCommandLineArguments.ToArray());

            var file = WebHelper.DownloadLatestInstaller(Proxy);
            Task.Delay(500).Wait();
            StartProcessAsAdmin("msiexec", "/i \"" + file + "\"", StartupArgs.ParameterFromFile.SilentMode);

            log.Info(@"Shutting down program");
            App.Current.Shutdown((int)ApplicationExitCode.ShutdownForUpdate);
        }

        /// <summary>
        /// Merges the plugin's MachiningPlugin.rhp.config into Rhino's System\Rhino.exe.config.
        /// When the plugin config is absent only the Rhino config is validated. The install methods
        /// call this only for Rhino major versions other than 5 and 6.
        /// </summary>
        private void MergeAppConfigFiles()
        {
            var mpAppConfigPath = Path.Combine(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), "MachiningPlugin.rhp.config");
            var rhinoAppConfig = Path.Combine(Rhino.RhinoBaseFolder, "System", "Rhino.exe.config");

            if (!File.Exists(mpAppConfigPath))
            {
                log.Warn("Maching Plugin Config file not found!");
                ConfigFileMerger.ValidateFile(rhinoAppConfig);
                return;
            }

            ConfigFileMerger.MergeConfigFiles(mpAppConfigPath, rhinoAppConfig);
        }

        private void CheckApplicationExitCode()
        {
            // Shutdown receives the stored code itself, so a step that failed with FailedWithError
            // ends the process with that code.
            if (ApplicationExitCode != ApplicationExitCode.Success) { Application.Current.Shutdown((int)ApplicationExitCode); }
        }

        /// <summary>
        /// Reached from RunRhino, which runs inside LaunchRhino on a thread-pool thread; after the
        /// 2.5 second delay the continuation is therefore not on the UI thread, so Shutdown is sent
        /// through the dispatcher. It always exits with Success.
        /// </summary>
        private async void StartShutdownDelay()
        {
            log.Info(@"Starting shutdown delay");
            await Task.Delay(2500);
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown((int)ApplicationExitCode.Success));
        }

        #region Handle Installation

        /// <summary>
        /// A working directory from the parameter file has surrounding quotes trimmed and is used
        /// as given, without being created; otherwise a fixed folder under the roaming
        /// application-data folder is used and created if needed.
        /// </summary>
        internal void SetInitialDirectory()
        {
            if (StartupArgs.ParameterFromFile.HasInitialWorkingDirectory)
            {
                CurrentDirectory = StartupArgs.ParameterFromFile.InitialWorkingDirectory.Trim('\"');
                return;
            }

            var folder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            CurrentDirectory = Path.Combine(folder, @"Melderix", @"PluginInstaller");
            Directory.CreateDirectory(CurrentDirectory);
        }

        internal string GetFileList()
        {
            return GetFileList(CurrentDirectory, SelectedRhinoVersion, Proxy, httpBasePath);
        }

        /// <summary>
        /// An offline filelist.txt in currentDirectory\Version\Platform takes precedence; otherwise
        /// it is downloaded from httpBasePath. The bytes are decoded as ASCII, so any non-ASCII
        /// byte becomes '?'.
        /// </summary>
        internal static string GetFileList(string currentDirectory, RhinoVersionInfo rhinoVersion, WebProxy proxy, string httpBasePath)
        {
            var filelistFileName = @"filelist.txt";
            var localFileList = Path.Combine(currentDirectory, rhinoVersion.Version, rhinoVersion.Platform, filelistFileName);
            if (File.Exists(localFileList))
            {
                Trace.WriteLine(@"Using local filelist.txt {fileListFilePath}");
                return File.ReadAllText(localFileList);
            }

            Trace.WriteLine(@"Downloading filelist.txt");

            var client = WebHelper.GetWebClient(proxy);

            var value = client.DownloadData(string.Format(@"{0}/{1}", httpBasePath, filelistFileName));
            return Encoding.ASCII.GetString(value);
        }

        /// <summary>
        /// FileManager.CheckLocalFiles returns a nullable result: null means the offline set is
        /// incomplete (message, then false for online mode), true means everything is present (an
        /// offline progress report is raised), and false is returned as is with no message.
        /// </summary>
        internal bool AllFilesPresentLocally()
        {
            var success = FileManager.CheckLocalFiles(CurrentDirectory, SelectedRhinoVersion);

            if (success == null)
            {
                MessageBox.Show("Offline Installer is missing some files. Trying fallback to online mode.");
                return false;
            }

            if (success.Value)
            {
                ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Copying Files (Offline)...", Progress = 0 });
            }

            return success.Value;
        }

        /// <summary>
        /// Reports Pending, then Done or Failed on the "Find Rhino Location" stage, and rethrows so
        /// the install method's handler ends the install.
        /// </summary>
        internal string LocateRhino()
        {
            ProgressReported(this, new ReportProgressArgs { Stage = @"Find Rhino Location", Message = @"Pending" });

            try
            {
                var rhinoPath = SelectedRhinoVersion.GetRhinoPath();
                ProgressReported(this, new ReportProgressArgs { Stage = @"Find Rhino Location", Message = @"Done", Completed = true });

                log.Debug("Located Rhino in " + rhinoPath);

                return rhinoPath;
            }
            catch (Exception ex)
            {
                log.Error(@"Failed to locate Rhino", ex);
                ProgressReported(this, new ReportProgressArgs { Stage = @"Find Rhino Location", Message = @"Failed", Failed = true });

                throw;
            }
        }

        internal List<string> GetDeleteFileList()
        {
            return GetDeleteFileList(CurrentDirectory, SelectedRhinoVersion, Proxy, httpBasePath);
        }
        /// <summary>
        /// Same source order as GetFileList (offline copy first, then download). The text is split
        /// into lines and empty lines are skipped, so "a.dll", "", "b.dll" gives two entries;
        /// whitespace-only lines and duplicates are kept.
        /// </summary>
        internal static List<string> GetDeleteFileList(string currentDirectory, RhinoVersionInfo rhinoVersion, WebProxy proxy, string httpBasePath)
        {
            var content = string.Empty;
            var fileName = "filestodelete.txt";
            var localDeleteFileList = Path.Combine(currentDirectory, rhinoVersion.Version, rhinoVersion.Platform, fileName);

            if (File.Exists(localDeleteFileList))
            {
                Trace.WriteLine(@"Using local filestodelete.txt {fileListFilePath}");
                content = File.ReadAllText(localDeleteFileList);
            }
            else
            {
                Trace.WriteLine(@"Downloading filestodelete.txt");
                var client = WebHelper.GetWebClient(proxy);
                var value = client.DownloadData(string.Format(@"{0}/{1}", httpBasePath, fileName));
                content = Encoding.ASCII.GetString(value);
            }

            var deleteFileList = new List<string>();

            using (var reader = new StringReader(content))
            {
                while (true)
                {
                    var line = reader.ReadLine();

                    if (line == null)
                    {
                        break;
                    }
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    deleteFileList.Add(line);
                }
            }
            return deleteFileList;
        }

        /// <summary>
        /// A failure to get the file list marks the stage Failed and is rethrown; a failure to get
        /// the delete list is swallowed and leaves deleteFileList null. The list is then filtered
        /// down to the files that need writing.
        /// </summary>
        internal List<FileItem> DownloadFileList(out List<string> deleteFileList)
        {
            deleteFileList = null;
            ProgressReported(this, new ReportProgressArgs { Stage = @"Download File List", Message = @"Pending" });

            string fileList;
            try
            {
                fileList = GetFileList();

                try
                {
                    deleteFileList = GetDeleteFileList();
                }
                catch { }

                ProgressReported(this, new ReportProgressArgs { Stage = @"Download File List", Message = @"Done", Completed = true });
            }
            catch (Exception ex)
            {
                log.Error(@"Failed to download File list", ex);
                ProgressReported(this, new ReportProgressArgs { Stage = @"Download File List", Message = @"Failed", Failed = true });

                throw;
            }

            // Local paths are resolved inside the plugin folder, so Rhino.RhinoBaseFolder must
            // already be set by LocateRhino.
            var fileItems = Utility.GetFileItems(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), fileList);
            log.Debug(string.Format("Found items in server file list: {0}", fileItems.Count));
            // Drops files already matching the server hash: with 10 listed and 7 matching, 3
            // remain.
            fileItems.RemoveAll(x => x.LocalHashCode == x.ServerHashCode);
            log.Debug(string.Format("Found items that differ to server file list: {0}", fileItems.Count));
            // PPFramework files that already exist are kept even when their hash differs, so this
            // step never overwrites them; of the 3 above, one existing PPFramework file would
            // leave 2.
            fileItems.RemoveAll(x => x.RelativePath.Contains("PPFramework") && File.Exists(x.FullPath));
            log.Debug(string.Format("Removed PPFramework items that already existed: {0}", fileItems.Count));

            return fileItems;
        }

        /// <summary>
        /// autoLaunchRhino becomes true whenever a blocking Rhino process was found, even when
        /// nothing is closed, so Rhino is relaunched later only if it was running. With no changed
        /// files it returns false and leaves Rhino open; otherwise it asks each process to close
        /// and returns true. Any exception marks the stage Failed and is rethrown.
        /// </summary>
        internal bool StopRhino(bool filesUnchanged, out bool autoLaunchRhino)
        {
            autoLaunchRhino = false;

            ProgressReported(this, new ReportProgressArgs { Stage = @"Stop Rhino", Message = @"Pending" });

            try
            {
                var blockingProcesses = Utility.GetBlockingProcesses(SelectedRhinoVersion);
                autoLaunchRhino = blockingProcesses.Count > 0;

                if (filesUnchanged)
                {
                    log.Info("No files were found to be changed: shutting down installer");
                    return false;
                }

                log.Debug(string.Format("Found Rhino {0} processes:", blockingProcesses.Count));
                foreach (var process in blockingProcesses) 
                {
                    log.Debug($"Process name: {process.ProcessName}  |  Window title: {process.MainWindowTitle}  |  File path: {process.MainModule.FileVersionInfo.FileName}  |  ");
                }

                // Each process gets a close request and is then waited on with no timeout, so a
                // window that does not close keeps the install waiting here.
                foreach (var process in blockingProcesses) 
                {
                    process.CloseMainWindow();
                    process.WaitForExit();
                }
                
                log.Debug("Successfully stopped all Rhino instances");

                ProgressReported(this, new ReportProgressArgs { Stage = @"Stop Rhino", Message = @"Done", Completed = true });
            }
            catch (Exception)
            {
                ProgressReported(this, new ReportProgressArgs { Stage = @"Stop Rhino", Message = @"Failed", Failed = true });

                throw;
            }

            return true;
        }

        /// <summary>
        /// Receives a copy of the flag and returns false if either check fails, or the input
        /// unchanged when both pass. A failure sets ApplicationExitCode to FailedWithError; outside
        /// silent mode it also shows a warning and opens the download page. Both are run through
        /// the UI dispatcher so they work from thread-pool steps as well.
        /// </summary>
        internal bool CheckRequirementsAreInstalled(bool autoLaunchRhino)
        {
            if (!Utility.CheckNETFramework472())
            {
                autoLaunchRhino = false;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ApplicationExitCode = ApplicationExitCode.FailedWithError;
                    var message = "Microsoft .NET Framework 4.7.2 is not installed! Please install it before launching Rhino!";
                    var url = "https://dotnet.microsoft.com/download/dotnet-framework/net472";
                    log.Warn(message);
                    log.Warn(url);

                    if (!StartupArgs.ParameterFromFile.SilentMode)
                    {
                        System.Windows.MessageBox.Show(message, ".NET Framework 4.7.2 missing!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Process.Start(url);
                    }
                });
            }

            // Checked independently of the framework check, so both failing produces two warnings
            // and two opened pages.
            if (!Utility.CheckVCRedistributable())
            {
                autoLaunchRhino = false;
                
                Application.Current.Dispatcher.Invoke(() =>
                { 
                    ApplicationExitCode = ApplicationExitCode.FailedWithError;
                    var message = "Microsoft VC++ Redistributable Package is not installed or the version is too old. Please install the latest version before launching Rhino.";
                    var url = "https://docs.microsoft.com/en-us/cpp/windows/latest-supported-vc-redist?view=msvc-170";
                    log.Warn(message);
                    log.Warn(url);

                    if (!StartupArgs.ParameterFromFile.SilentMode)
                    {
                        System.Windows.MessageBox.Show(message, "VC++ Redistributable Package issue!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Process.Start(url);
                    }
                });
            }

            return autoLaunchRhino;
        }

        /// <summary>
        /// Moves every file from the plugin's backup folder to the same relative path under the
        /// Rhino base folder, replacing any existing file. Progress is the share of files done:
        /// with 4 files it reports 25, 50, 75 and 100.
        /// </summary>
        internal void InstallBackup()
        {
            var files = Directory.GetFiles(FileManager.GetBackupFolder(Rhino.RhinoBaseFolder, SpecialVersion), "*.*", SearchOption.AllDirectories);
            int index = 0;

            foreach (var fromFile in files)
            {
                var file = new FileInfo(fromFile);
                var progress = 100.0 * ++index / files.Length;

                ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = file.Name, Progress = progress });

                // The relative path is obtained by removing the backup folder prefix: for backup
                // folder B, "B\sub\a.dll" becomes "\sub\a.dll" and, after the leading backslash is
                // cut, "sub\a.dll".
                var relativePath = fromFile.Replace(FileManager.GetBackupFolder(Rhino.RhinoBaseFolder, SpecialVersion), string.Empty);
                if (relativePath.StartsWith("\\"))
                {
                    relativePath = relativePath.Substring(1);
                }
                var toFile = Path.Combine(Rhino.RhinoBaseFolder, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(toFile));

                if (File.Exists(toFile))
                {
                    File.Delete(toFile);
                }
                File.Move(fromFile, toFile);
            }

            ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Backup Installed", Completed = true, Progress = 100 });
        }

        /// <summary>
        /// Skipped only when the parameter file both contains DisablePPFInstallation and sets it to
        /// true. Errors are logged and swallowed, and completion is reported either way.
        /// </summary>
        internal void InstallPPF()
        {
            if (!StartupArgs.ParameterFromFile.HasDisablePPFInstallation || !StartupArgs.ParameterFromFile.DisablePPFInstallation)
            {
                try
                {
                    ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Installing PPFramework", Progress = 20 });

                    PPFramework.InstallOrUpdatePPFramework(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), true);
                }
                catch (Exception e)
                {
                    log.Error($"An exception was caught while trying to install or update PPFramework: {e.Message}");
                }

                ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"PPFramework Installed", Progress = 100, Completed = true });
            }
        }

        internal void CreateNewSettingsFileIfNotExist() { CreateNewSettingsFileIfNotExist(StartupArgs,SelectedRhinoVersion, SpecialVersion); }
        /// <summary>
        /// Plugin name comes from overridePluginName, else from the parameter file; with neither
        /// the method does nothing. An existing plugin-specific settings file is left untouched.
        /// Otherwise the global settings file is created from registry values if missing, read
        /// back, overridden with parameter-file values, and written as the plugin-specific file;
        /// the global file itself is not changed after creation.
        /// </summary>
        internal static void CreateNewSettingsFileIfNotExist(StartupArguments startupArgs, RhinoVersionInfo rhinoVersion, string overridePluginName = null)
        {
            string pluginName;
            if (!string.IsNullOrEmpty(overridePluginName)) pluginName = overridePluginName;
            else if (startupArgs.ParameterFromFile.HasPluginName) pluginName = startupArgs.ParameterFromFile.PluginName;
            else return;

            var basePluginPath = FileManager.GetMachiningPluginFolder(rhinoVersion.GetRhinoPath(), pluginName);
            var pluginSettingsFile = FileManager.GetPluginSpecificSettingsFile(pluginName, rhinoVersion.MajorVersion);
            var globalSettingsFile = FileManager.GetGlobalSettingsFile();

            // Only the plugin-specific file's folder is created here; the global settings file is
            // written to its path as returned.
            Directory.CreateDirectory(Path.GetDirectoryName(pluginSettingsFile));

            log.Trace("Plugin Name: " + pluginName);
            log.Trace("Base Plugin Folder: " + basePluginPath);
            log.Trace("Plugin Settings File: " + pluginSettingsFile);
            log.Trace("Global Settings File: " + globalSettingsFile);

            if (File.Exists(pluginSettingsFile))
            {
                log.Debug("Plugin settings file already exists - skipping step");
                return;
            }

            if (!File.Exists(globalSettingsFile))
            {
                log.Debug("Creating new Global Settings file");
                var settingsText = JsonConvert.SerializeObject(CreateNewDefaultGlobalSettingsFileObject());

                File.WriteAllText(globalSettingsFile, settingsText);
            }

            // Read the existing Global Settings file to copy the settings from it
            log.Debug("Creating plugin settings file.");
            var existingGlobalSettingsText = File.ReadAllText(globalSettingsFile);
            // The global JSON is read into the plugin-specific type, so shared properties carry
            // over and the rest keep that type's defaults; Json.NET ignores JSON members the type
            // lacks.
            var globalSettingsPluginData = JsonConvert.DeserializeObject<DefaultGlobalSettingsPluginSpecific>(existingGlobalSettingsText);

            if (startupArgs.ParameterFromFile.HasPPFPythonPath) globalSettingsPluginData.PythonPath = startupArgs.ParameterFromFile.PPFPythonPath;

            // Without a value from the parameter file, the post folders default to PPFramework and
            // PPFramework\Output inside the plugin folder, replacing whatever the global file
            // held.
            if (startupArgs.ParameterFromFile.HasPPFParentFolder) globalSettingsPluginData.PostFolder = startupArgs.ParameterFromFile.PPFParentFolder;
            else globalSettingsPluginData.PostFolder = Path.Combine(basePluginPath, "PPFramework");

            if (startupArgs.ParameterFromFile.HasPPFOutputFolder) globalSettingsPluginData.PostOutputFolder = startupArgs.ParameterFromFile.PPFOutputFolder;
            else globalSettingsPluginData.PostOutputFolder = Path.Combine(basePluginPath, "PPFramework", "Output");

            if (startupArgs.ParameterFromFile.HasPPFCustomerPostPath) globalSettingsPluginData.CustomerPostPath = startupArgs.ParameterFromFile.PPFCustomerPostPath;

            if (startupArgs.ParameterFromFile.HasMachineFolder)
            {
                globalSettingsPluginData.MachineFolder = startupArgs.ParameterFromFile.MachineFolder;
            }

            globalSettingsPluginData.PluginName = pluginName;

            var pluginSpecificSettings = JsonConvert.SerializeObject(globalSettingsPluginData);
            File.WriteAllText(pluginSettingsFile, pluginSpecificSettings);
        }

        /// <summary>
        /// Starts from default values and, if the machining plugin key exists in the 32-bit view of
        /// HKEY_CURRENT_USER, copies each known value across; each read passes the current default
        /// as its fallback. A second key adds the user-simulation values and CustomerPostPath, and
        /// the object is returned after the first part when that key is missing.
        /// </summary>
        internal static IGlobalSettingsFileGlobal CreateNewDefaultGlobalSettingsFileObject()
        {
            var globalSettingsFileData = new DefaultGlobalSettingsFileGlobal();
            var existingRegistryPath = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
            var existingSettings = existingRegistryPath.OpenSubKey(RegistryUtility.MachiningPluginRegistryPath);

            if (existingSettings == null)
            {
                return globalSettingsFileData;
            }

            log.Debug("Reading registry to copy settings to global settings file");
            globalSettingsFileData.DefaultNCTemplate = RegistryUtility.DeserializeObject(existingSettings, "DefaultNCTemplate", globalSettingsFileData.DefaultNCTemplate);
            globalSettingsFileData.UseNewPostingFramework = RegistryUtility.DeserializeObject(existingSettings, "UseNewPostingFramework", globalSettingsFileData.UseNewPostingFramework);
            globalSettingsFileData.PythonPath = RegistryUtility.DeserializeObject(existingSettings, "PythonPath", globalSettingsFileData.PythonPath);
            globalSettingsFileData.DebugPost = RegistryUtility.DeserializeObject(existingSettings, "DebugPost", globalSettingsFileData.DebugPost);
            globalSettingsFileData.SerializePost = RegistryUtility.DeserializeObject(existingSettings, "SerializePost", globalSettingsFileData.SerializePost);
            globalSettingsFileData.StreamPost = RegistryUtility.DeserializeObject(existingSettings, "StreamPost", globalSettingsFileData.StreamPost);
            globalSettingsFileData.IsSamplesFromServerChecked = RegistryUtility.DeserializeObject(existingSettings, "IsSamplesFromServerChecked", globalSettingsFileData.IsSamplesFromServerChecked);
            globalSettingsFileData.IsSamplesFromFileSystemChecked = RegistryUtility.DeserializeObject(existingSettings, "IsSamplesFromFileSystemChecked", globalSettingsFileData.IsSamplesFromFileSystemChecked);
            globalSettingsFileData.SamplesFolder = RegistryUtility.DeserializeObject(existingSettings, "SamplesFolder", globalSettingsFileData.SamplesFolder);
            globalSettingsFileData.PostFolder = RegistryUtility.DeserializeObject(existingSettings, "PostFolder", globalSettingsFileData.PostFolder);
            globalSettingsFileData.PostOutputFolder = RegistryUtility.DeserializeObject(existingSettings, "PostOutputFolder", globalSettingsFileData.PostOutputFolder);
            globalSettingsFileData.UsePostOutputFolder = RegistryUtility.DeserializeObject(existingSettings, "UsePostOutputFolder", globalSettingsFileData.UsePostOutputFolder);
            globalSettingsFileData.NCEditorExePath = RegistryUtility.DeserializeObject(existingSettings, "NCEditorExePath", globalSettingsFileData.NCEditorExePath);
            globalSettingsFileData.UseCloudServer = RegistryUtility.DeserializeObject(existingSettings, "UseCloudServer", globalSettingsFileData.UseCloudServer);
            globalSettingsFileData.UseUnweldOnImport = RegistryUtility.DeserializeObject(existingSettings, "UseUnweldOnImport", globalSettingsFileData.UseUnweldOnImport);
            globalSettingsFileData.ReuseGeometriesOnImport = RegistryUtility.DeserializeObject(existingSettings, "ReuseGeometriesOnImport", globalSettingsFileData.ReuseGeometriesOnImport);
            globalSettingsFileData.UseMachSimCommentColumns = RegistryUtility.DeserializeObject(existingSettings, "UseMachSimCommentColumns", globalSettingsFileData.UseMachSimCommentColumns);
            globalSettingsFileData.Language = RegistryUtility.DeserializeObject(existingSettings, "Language", globalSettingsFileData.Language);
            globalSettingsFileData.PluginName = RegistryUtility.DeserializeObject(existingSettings, "PluginName", globalSettingsFileData.PluginName);
            globalSettingsFileData.MachineFolder = RegistryUtility.DeserializeObject(existingSettings, "MachineFolder", globalSettingsFileData.MachineFolder);
            // These three values are read with DeserializeString rather than DeserializeObject.
            globalSettingsFileData.VisualTwinHost = RegistryUtility.DeserializeString(existingSettings, "VisualTwinHost", globalSettingsFileData.VisualTwinHost);
            globalSettingsFileData.VisualTwinUserName = RegistryUtility.DeserializeString(existingSettings, "VisualTwinUserName", globalSettingsFileData.VisualTwinUserName);
            globalSettingsFileData.VisualTwinPassword = RegistryUtility.DeserializeString(existingSettings, "VisualTwinPassword", globalSettingsFileData.VisualTwinPassword);
            globalSettingsFileData.HideGeometriesChangedMessageBox = RegistryUtility.DeserializeObject(existingSettings, "HideGeometriesChangedMessageBox", globalSettingsFileData.HideGeometriesChangedMessageBox);
            globalSettingsFileData.AutomaticPostSectionChange = RegistryUtility.DeserializeObject(existingSettings, "AutomaticPostSectionChange", globalSettingsFileData.AutomaticPostSectionChange);
            globalSettingsFileData.EnableMALImport = RegistryUtility.DeserializeObject(existingSettings, "EnableMALImport", globalSettingsFileData.EnableMALImport);
            globalSettingsFileData.MalFolder = RegistryUtility.DeserializeObject(existingSettings, "MalFolder", globalSettingsFileData.MalFolder);
            globalSettingsFileData.MachSimSimulationVerison = RegistryUtility.DeserializeObject(existingSettings, "MachSimSimulationVerison", globalSettingsFileData.MachSimSimulationVerison);
            globalSettingsFileData.IsToolLibraryUnitless = RegistryUtility.DeserializeObject(existingSettings, "IsToolLibraryUnitless", globalSettingsFileData.IsToolLibraryUnitless);
            globalSettingsFileData.ExpandFoldersOnSingleClickInSampleWindow = RegistryUtility.DeserializeObject(existingSettings, "ExpandFoldersOnSingleClickInSampleWindow", globalSettingsFileData.ExpandFoldersOnSingleClickInSampleWindow);
            globalSettingsFileData.CopyToolpathIntoGeolib = RegistryUtility.DeserializeObject(existingSettings, "CopyToolpathIntoGeolib", globalSettingsFileData.CopyToolpathIntoGeolib);


            // Opened through RegistryUtility.OpenSubKey instead of the base key above; four of the
            // value names read from it end in "Name".
            existingSettings = RegistryUtility.OpenSubKey(RegistryUtility.SimulateUserEmailOrVendorCodeSettingsRegistryPath);
            if (existingSettings == null)
            {
                return globalSettingsFileData;
            }
            log.Debug("Reading registry to copy user simulation to global settings file");
            globalSettingsFileData.SimulateVendorCode = RegistryUtility.DeserializeObject(existingSettings, "SimulateVendorCodeName", globalSettingsFileData.SimulateVendorCode);
            globalSettingsFileData.SimulateUserEmail = RegistryUtility.DeserializeObject(existingSettings, "SimulateUserEmailName", globalSettingsFileData.SimulateUserEmail);
            globalSettingsFileData.SimulateUserEmailSelected = RegistryUtility.DeserializeObject(existingSettings, "SimulateUserEmailSelectedName", globalSettingsFileData.SimulateUserEmailSelected);
            globalSettingsFileData.SimulateUserEmailOrVendorCodeActive = RegistryUtility.DeserializeObject(existingSettings, "SimulateUserEmailOrVendorCodeActiveName", globalSettingsFileData.SimulateUserEmailOrVendorCodeActive);
            globalSettingsFileData.CustomerPostPath = RegistryUtility.DeserializeObject(existingSettings, "CustomerPostPath", globalSettingsFileData.CustomerPostPath);

            return globalSettingsFileData;
        }

        internal void SetRegistryParametersFromStartupArgs() { SetRegistryParametersFromStartupArgs(StartupArgs, SpecialVersion); }
        /// <summary>
        /// Writes parameter-file values into the machining plugin key in the 32-bit view of
        /// HKEY_CURRENT_USER, opened writable. A missing key means nothing is written; the key is
        /// not created. PluginName follows the same precedence as the settings file: override
        /// first, then the parameter file.
        /// </summary>
        internal static void SetRegistryParametersFromStartupArgs(StartupArguments startupArgs, string overridePluginName = null)
        {
            var registryPath = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
            var settings = registryPath.OpenSubKey(RegistryUtility.MachiningPluginRegistryPath, true);

            if (settings != null)
            {
                if (startupArgs.ParameterFromFile.HasPPFPythonPath)
                {
                    RegistryUtility.SerializeObject(settings, "PythonPath", startupArgs.ParameterFromFile.PPFPythonPath);
                }

                if (startupArgs.ParameterFromFile.HasPPFParentFolder)
                {
                    RegistryUtility.SerializeObject(settings, "PostFolder", startupArgs.ParameterFromFile.PPFParentFolder);
                }

                if (startupArgs.ParameterFromFile.HasPPFOutputFolder)
                {
                    RegistryUtility.SerializeObject(settings, "PostOutputFolder", startupArgs.ParameterFromFile.PPFOutputFolder);
                }

                if (startupArgs.ParameterFromFile.HasPPFCustomerPostPath)
                {
                    RegistryUtility.SerializeObject(settings, "CustomerPostPath", startupArgs.ParameterFromFile.PPFCustomerPostPath);
                }

                if (startupArgs.ParameterFromFile.HasMachineFolder)
                {
                    RegistryUtility.SerializeObject(settings, "MachineFolder", startupArgs.ParameterFromFile.MachineFolder);
                }

                if (!string.IsNullOrEmpty(overridePluginName))
                {
                    RegistryUtility.SerializeObject(settings, "PluginName", overridePluginName);
                }
                else if (startupArgs.ParameterFromFile.HasPluginName)
                {
                    RegistryUtility.SerializeObject(settings, "PluginName", startupArgs.ParameterFromFile.PluginName);
                }
            }
        }

        internal void DeleteTempFolder()
        {
            // TempFiles in the plugin folder holds the .reg files handled by
            // InstallRegistryFilesAsync, so this deletion must run after that step.
            var tempFolder = Path.Combine(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), "TempFiles");
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }
        }

        /// <summary>
        /// Hands System\Rhino.exe to explorer.exe instead of starting it directly, reports Done,
        /// and by default schedules the delayed shutdown.
        /// </summary>
        internal async void RunRhino(string rhinoPath, bool shutdownAfter = true)
        {
            var rhinoExe = Path.Combine(Path.Combine(rhinoPath, "System"), "Rhino.exe");
            Process.Start("explorer.exe", rhinoExe);

            ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Done", Completed = true, Progress = 100 });

            if (shutdownAfter)
            {
                StartShutdownDelay();
            }
        }

        /// <summary>
        /// Reports progress, starts Rhino only when autoLaunchRhino is true, and then raises
        /// InstallerFinished on the UI thread with !autoLaunchRhino: true when Rhino was not
        /// launched, false when it was launched and the delayed shutdown is running.
        /// </summary>
        internal void LaunchRhino(bool autoLaunchRhino, string rhinoPath)
        {
            ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Launching Rhino", Progress = 20 });

            if (!autoLaunchRhino)
            {
                ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Skipped Launching Rhino", Progress = 100 });
            }
            else
            {
                try
                {
                    RunRhino(rhinoPath);
                    ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Done", Completed = true, Progress = 100 });
                }
                catch
                {
                    ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Failed", Failed = true, Progress = 100 });
                    throw;
                }
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                InstallerFinished(this, !autoLaunchRhino);
            });
        }

        /// <summary>
        /// Creates mwSupport.lic in the application-data Rhino folder, truncating an existing file
        /// to zero length, then links it with the plugin folder through
        /// SymbolicLinks.CreateSymbolicFile. Errors do not throw; they set FailedWithError, which
        /// RunAsync's exit-code check then acts on.
        /// </summary>
        internal void CreateLocalLicenseFileAndItsSymbolicLink()
        {
            try
            {
                var AppData_RhinoBaseFolder = AppDataUtils.AppDataRhinoBaseFolderPath;
                File.Create(AppData_RhinoBaseFolder + "\\mwSupport.lic");
                
                SymbolicLinks.CreateSymbolicFile(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), AppData_RhinoBaseFolder, "mwSupport.lic");
            }
            catch (Exception err)
            {
                ApplicationExitCode = ApplicationExitCode.FailedWithError;
                log.Error("Exception when trying to create symbolic links", err);
                if (!StartupArgs.ParameterFromFile.SilentMode)
                {
                    MessageBox.Show(err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Writes one item to its full path, decompressing gzip data in 4096-byte chunks when
        /// IsCompressed is set, then compares the file's hash from Encryption.ComputeMD5 with
        /// ServerHashCode. A mismatch throws and leaves the written file in place.
        /// </summary>
        internal void Write(FileItem item)
        {
            var fileName = item.FullPath;

            var info = new FileInfo(fileName);
            Directory.CreateDirectory(info.DirectoryName);

            log.Debug($"Is Compressed: { item.IsCompressed}");

            if (item.IsCompressed)
            {
                log.Debug($"Data length: { item.Data.Length}");
                using (var zip = new GZipStream(new MemoryStream(item.Data), CompressionMode.Decompress))
                {
                    log.Debug("Successfully opened GZipStream");
                    var buffer = new byte[4096];
                    using (var writer = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        while (true)
                        {
                            // The last read returns 0 and that empty write happens before the loop
                            // exits; writing zero bytes changes nothing.
                            var byteCount = zip.Read(buffer, 0, buffer.Length);
                            writer.Write(buffer, 0, byteCount);

                            if (byteCount == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                using (var writer = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    writer.Write(item.Data, 0, item.Data.Length);
                }
            }

            var crc = Encryption.ComputeMD5(fileName);
            if (item.ServerHashCode != crc)
            {
                throw new Exception($"CRC Failed for {fileName}. Expected: {item.ServerHashCode} Actual: {crc}");
            }
        }

        /// <summary>
        /// Removes the files named in the delete list first, then writes each item. Data comes from
        /// the packed offline file, else the unpacked offline file (marked uncompressed), else a
        /// download from httpBasePath. Progress is the share of items done: with 3 items it reports
        /// about 33.3, 66.7 and 100.
        /// </summary>
        internal void DownloadFiles(List<string> deleteFileList, List<FileItem> items)
        {
            ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = @"Downloading Files", Progress = 0 });
            FileManager.DeleteFiles(Rhino.RhinoBaseFolder, deleteFileList);
            var client = WebHelper.GetWebClient(Proxy);
            int index = 0;

            foreach (var item in items)
            {
                log.Debug($"Download item \"{item.UploadFileName}\"");

                if (item.RelativePath.EndsWith(".whl"))
                {
                    // A new wheel package removes every ppframework*.whl anywhere under the Rhino
                    // base folder first, so only the newly written wheel remains.
                    foreach (var fileToDelete in Directory.GetFiles(Rhino.RhinoBaseFolder, "ppframework*.whl", SearchOption.AllDirectories))
                    {
                        File.Delete(fileToDelete);
                    }
                }
                var info = new FileInfo(item.FullPath);
                var progress = ((double)++index / items.Count);
                ProgressReported(this, new ReportProgressArgs { Stage = @"Overall", Message = info.Name, Progress = progress * 100 });

                var packedLocalFile = Path.Combine(CurrentDirectory, SelectedRhinoVersion.Version, SelectedRhinoVersion.Platform, item.UploadFileName);
                var unpackedLocalFile = Path.Combine(CurrentDirectory, SelectedRhinoVersion.Version, SelectedRhinoVersion.Platform, item.RelativePath);

                if (File.Exists(packedLocalFile))
                {
                    item.Data = File.ReadAllBytes(packedLocalFile);
                }
                else if (File.Exists(unpackedLocalFile))
                {
                    item.Data = File.ReadAllBytes(unpackedLocalFile);
                    item.IsCompressed = false;
                }
                else
                {
                    var path = $"{httpBasePath}/{item.UploadFileName}";
                    item.Data = client.DownloadData(path);
                }

                Write(item);
            }
        }

        /// <summary>
        /// Prepares the application-data folders, copies seed files and the Machines folder from
        /// the shared Rhino folder into the version-specific one when missing, and links them with
        /// the plugin folder. Errors do not throw; they set FailedWithError and are shown unless in
        /// silent mode.
        /// </summary>
        internal void CreateSymbolicLinks()
        {
            try
            {
                var AppData_MW = AppDataUtils.AppDataMWFolderPath;
                var AppData_RhinoBaseFolder = AppDataUtils.AppDataRhinoBaseFolderPath;
                var pluginFolder = FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion);
                var specificAppData_RhinoFolder = Rhino.GetSpecificAppDataRhinoFolder(SelectedRhinoVersion);
                var rhinoSystemFolder = Path.Combine(SelectedRhinoVersion.GetRhinoPath(), "System");

                Directory.CreateDirectory(AppData_RhinoBaseFolder);
                Directory.CreateDirectory(specificAppData_RhinoFolder);

               
                // Gives modify permissions to all users, for the Melderix folder and its subfolders.
                DirectoryInfo dInfo = new DirectoryInfo(AppData_MW);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Object and container inheritance make the rule apply to files as well as
                // subfolders.
                dSecurity.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.Modify |FileSystemRights.Synchronize | FileSystemRights.ExecuteFile,
                 InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);

                //Copy folders/files
                FileManager.CopyFileIfNotExists(AppData_RhinoBaseFolder, specificAppData_RhinoFolder, "gui_settings.ini");
                FileManager.CopyFileIfNotExists(AppData_RhinoBaseFolder, specificAppData_RhinoFolder, "mwVerifierGui.ini");
                FileManager.CopyFileIfNotExists(AppData_RhinoBaseFolder, specificAppData_RhinoFolder, "deploy_ppf.ini");
                FileManager.CopyFolderIfNotExists(AppData_RhinoBaseFolder, specificAppData_RhinoFolder, "Machines");

                //Symlinks
                SymbolicLinks.CreateSymbolicFolder(pluginFolder, specificAppData_RhinoFolder, "Machines");
                SymbolicLinks.CreateSymbolicFolder(pluginFolder, specificAppData_RhinoFolder, "SpindleSamples");
                SymbolicLinks.CreateSymbolicFile(pluginFolder, specificAppData_RhinoFolder, "gui_settings.ini");
                SymbolicLinks.CreateSymbolicFile(pluginFolder, specificAppData_RhinoFolder, "mwVerifierGui.ini");
                SymbolicLinks.CreateSymbolicFile(pluginFolder, specificAppData_RhinoFolder, "deploy_ppf.ini");


                // When the copy from Rhino's System folder into the plugin folder happens, the
                // System copy is deleted and replaced with a link between the two folders, leaving
                // one physical PPFramework folder.
                if (FileManager.CopyFolderIfNotExists(rhinoSystemFolder, pluginFolder, "PPFramework"))
                {
                    Directory.Delete(Path.Combine(rhinoSystemFolder, "PPFramework"), true);
                    SymbolicLinks.CreateSymbolicFolder(rhinoSystemFolder, pluginFolder, "PPFramework");
                }

            }
            catch (Exception err)
            {
                ApplicationExitCode = ApplicationExitCode.FailedWithError;
                log.Error("Exception when trying to create symbolic links", err);
                if (!StartupArgs.ParameterFromFile.SilentMode)
                {
                    MessageBox.Show(err.Message, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion inside RunAsync's task. Each .reg file is
        /// imported silently through regedit /s, one at a time, waiting for each to finish.
        /// </summary>
        internal async void InstallRegistryFilesAsync()
        {
            var temp = Path.Combine(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), "TempFiles");
            var regFiles = Path.Combine(temp, "REGFiles");

            if (!Directory.Exists(regFiles))
            {
                log.Debug("No .reg files need to be installed");
                return;
            }

            log.Debug("Install .reg files...");
            foreach (var regFile in Directory.GetFiles(regFiles, "*.reg"))
            {
                log.Debug("Executing REG file: " + regFile);
                var registry = Process.Start("regedit.exe", "/s \"" + regFile + "\"");
                registry.WaitForExit();
            }
        }

        /// <summary>
        /// Passes the plugin's current backup folder and the backup folder just filled by this run
        /// to FileManager.ReplaceBackup.
        /// </summary>
        private void ReplaceMachiningPluginBackup() => FileManager.ReplaceBackup(FileManager.GetBackupFolder(Rhino.RhinoBaseFolder, SpecialVersion), FileManager.GetNewBackupFolder(Rhino.RhinoBaseFolder));

        #endregion

        #region Register & Unregister

        private void RegisterPlugin()
        {
            RegisterPlugin(Rhino.RhinoBaseFolder);
        }

        /// <summary>
        /// Does nothing when the Rhino machine key or its "Plug-ins" subkey is missing. Otherwise
        /// it deletes any earlier entry under PluginGuid, so no stale values remain, and recreates
        /// it with the display name and the path of MachiningPlugin.rhp, built from
        /// Rhino.RhinoBaseFolder and SpecialVersion.
        /// </summary>
        internal void RegisterPlugin(string rhinoPath)
        {
            if (SelectedRhinoVersion.LocalMachineKey == null)
            {
                log.Debug("Couldn't find Rhino registry info");
                return;
            }
            else
            {
                log.Debug(SelectedRhinoVersion.LocalMachineKey.ToString());
            }

            log.Debug($"Following path to Rhino is used: {rhinoPath}");
            log.Debug($"Open Rhino registry: {SelectedRhinoVersion.LocalMachineKey}");

            var plugIns = SelectedRhinoVersion.LocalMachineKey.OpenSubKey("Plug-ins", true);
            if (plugIns == null)
            {
                log.Debug("Couldn't locate \"Plug-ins\" registry folder. Unable to register plugin.");
                return;
            }
            log.Debug($"Found Rhino registry entries: {plugIns}");

            var name = "Rhino Machining Plugin";
            var dll = Path.Combine(FileManager.GetMachiningPluginFolder(Rhino.RhinoBaseFolder, SpecialVersion), "MachiningPlugin.rhp");

            log.Debug("Set registry key to register plugin.");
            plugIns.DeleteSubKeyTree(PluginGuid, false);
            var entry = plugIns.CreateSubKey(PluginGuid);
            entry.SetValue("Name", name);
            entry.SetValue("FileName", dll);

            log.Info("Plugin was registered successfully.");
        }

        /// <summary>
        /// Both the machine and the current-user registrations are removed, as either may hold the
        /// plugin entry.
        /// </summary>
        private void UnregisterPlugin()
        {
            UnregisterPlugin(SelectedRhinoVersion.LocalMachineKey);
            UnregisterPlugin(SelectedRhinoVersion.CurrentUserKey);
        }

        /// <summary>
        /// A null key or missing "Plug-ins" subkey is logged and skipped. DeleteSubKeyTree is
        /// called with throwOnMissingSubKey true, so a plugin that is not registered throws, and
        /// that failure is logged as an error and swallowed.
        /// </summary>
        internal void UnregisterPlugin(Microsoft.Win32.RegistryKey registryKey)
        {

            if (registryKey == null)
            {
                log.Debug($"Couldn't find Rhino registry info {registryKey}");
                return;
            }
            log.Debug($"Found Rhino registry info {registryKey}");

            log.Debug($"Try open Rhino Plug-ins key: {registryKey}\\Plug-ins");
            var plugIns = registryKey.OpenSubKey("Plug-ins", true);

            if (plugIns == null)
            {
                log.Debug("Couldn't find \"Plug-ins\" registry folder. Unable to unregister plugin.");
                return;
            }
            log.Debug($"Found \"Plug-ins\" registry folder {plugIns}");

            try
            {
                log.Debug("Delete plugin folder " + PluginGuid);
                plugIns.DeleteSubKeyTree(PluginGuid, true);
                log.Debug("Plugin was unregistered successfully.");
            }
            catch (Exception ex)
            {
                log.Error("Plugin folder could not be deleted", ex);
            }
        }

        #endregion

    }
}
