using LicenseClient;
using LicenseEntities;
using Microsoft.Win32;
using MwLoggingService;
using PluginInstaller.Objects;
using PluginUtilities;
using static PluginUtilities.DownloadServer;
using PluginUtilities.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PluginInstaller.Helpers
{
    /// <summary>
    /// Static access to the license service. Public operations are queued as unstarted Tasks and
    /// run one after another on a single background worker, and each queued operation authenticates
    /// before it talks to the service.
    /// </summary>
    internal class LicenseServer
    {
        #region Private Fields

        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The MW_LICENSE_SERVER environment variable, when set, takes precedence over the built-in
        /// host.
        /// </summary>
        private static readonly string licenseServer = Environment.GetEnvironmentVariable("MW_LICENSE_SERVER") ?? "licensing.pluginvendor.example";
        private static readonly string licensePath = @"SOFTWARE\MWRhino\Licensing\RhinoPlugin";
        private static ServiceManager serviceManager;
        /// <summary>
        /// Evaluated on every access, so a token file placed next to the executable is picked up
        /// without a restart.
        /// </summary>
        private static string tokenPath => GetTokenPath();

        // Private variables for managing tasks
        private static List<Task> tasks = new List<Task>();
        /// <summary>
        /// Set while the worker loop runs; ExecuteTasks starts a new worker only when this is
        /// false.
        /// </summary>
        private static bool tasksExecuting = false;

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// Drains the queue in order on one thread-pool thread. A queued task finishes only after
        /// every task queued before it has finished. RunSynchronously keeps exceptions inside the
        /// faulted task, so one failure does not stop the loop.
        /// </summary>
        private static void ExecuteTasks()
        {
            if (tasksExecuting == false)
            {
                tasksExecuting = true;
                Task.Run(() =>
                {
                    while (tasks.Count > 0)
                    {
                        var task = tasks.First();
                        task.RunSynchronously();
                        tasks.Remove(task);
                    }
                    tasksExecuting = false;
                });
            }
        }

        /// <summary>
        /// This function returns the filepath of the token to be used by either the installer or the WebAgent - these need/may be located in different folders.
        /// The function is looking for the `plugins.lic` file in the exe directory first, for use by the WebAgent - in this case the file can be bundled with the WebAgentFolder
        /// If this is not found, it returns the path in the user's application data folder, for use by the installer.
        /// </summary>
        /// <returns></returns>
        private static string GetTokenPath()
        {
            string local_token_path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "plugins.lic");
            string appdata_token_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MeldeRix", "plugins.lic");
            if (File.Exists(local_token_path))
            {
                return local_token_path;
            }
            else
            {
                return appdata_token_path;
            }
        }

        private static void SetServiceManager()
        {
            var availableServiceManager = new ServiceManager(Assembly.GetExecutingAssembly(), "PluginInstaller", licenseServer);
            // A new manager replaces the stored one only if it connected, or if none exists yet. A
            // failed reconnect therefore keeps the last connected manager.
            if (availableServiceManager.IsConnected || serviceManager == null)
            {
                serviceManager = availableServiceManager;
            }
        }

        private static bool Authenticate()
        {
            SetServiceManager();

            if (!serviceManager.IsConnected)
            {
                return false;
            }

            serviceManager.LoadSavedCredentials();

            try
            {
                // This is a security fix --- its required or else the lower permissions users can't pass the Authenticate stage
                RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                baseRegistryKey.CreateSubKey(licensePath);
            }
            catch (Exception e)
            {
                log.Trace("Authenticate - CreateSubKey Failed: " + e.ToString());
            }

            var subkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(licensePath, true);

            bool authResult = false;

            try
            {
                if (serviceManager.SavedCredentialsLoaded)
                {
                    authResult = serviceManager.AuthenticateWithSavedCredentials2();
                    // The user was accepted but the server does not know this machine. Register
                    // it, authenticate the system, then retry the user login once.
                    if (serviceManager.UserAuthentication.Equals(UserAuthenticationLevel.Success)
                        && serviceManager.SystemAuthentication.Equals(SystemAuthenticationLevel.UnknownSystemId))
                    {
                        var info = SystemIdentification.GetSystemInfo();
                        var systemHash = SystemIdentification.GenerateSystemId();

                        // Register system, authenticate system, authenticate user again
                        if (serviceManager.LicenseService.RegisterSystem(systemHash, info).Equals(SystemRegistrationResult.Success))
                        {
                            serviceManager.AuthenticateSystem();
                            authResult = serviceManager.AuthenticateWithSavedCredentials2();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Trace("Authenticate - AuthenticateWithSavedCredentials Failed: " + e.ToString());
            }

            // The login form appears only when saved credentials fail. The result below is read
            // from the manager afterwards, so a successful login in the form counts.
            if (!authResult)
            {
                ShowLoginWindow();
            }

            // Both user and system must be Success. A valid user on an unregistered machine still
            // fails.
            return serviceManager.UserAuthentication.Equals(UserAuthenticationLevel.Success)
                && serviceManager.SystemAuthentication.Equals(SystemAuthenticationLevel.Success);
        }

        private static void ShowLoginWindow()
        {
            try
            {
                NativeWindow nativeWindow = new NativeWindow();
                serviceManager.ShowLoginForm("Rhino Plugin", nativeWindow);
            }
            catch (Exception e)
            {
                log.Error("Login Window threw exceptions", e);
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// True only means the URL answered a download. The downloaded content is discarded.
        /// </summary>
        private static bool TryDownloadInstallerVersionFile(string url)
        {
            try
            {
                WebClient wc = WebHelper.GetWebClient(null);
                Encoding.ASCII.GetString(wc.DownloadData(url));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string GetDownloadUrl(string pluginName)
        {
            var specialVersion = DownloadServerUnencrypted.GetSpecialVersion(pluginName, CommunicationDirection.Download);
            var url = specialVersion + "PluginInstaller.exe";
            if (TryDownloadInstallerVersionFile(url))
            {
                return url;
            }
            else
            {
                return DownloadServerUnencrypted.GetSpecialVersion(pluginName, CommunicationDirection.Download) + "PluginInstaller.exe";
            }
        }

        /// <summary>
        /// Format is the prefix v10mw followed by fixed 30-character tokens. For example, the
        /// prefix plus 60 characters gives two tokens. A trailing partial token is logged and
        /// dropped, and text without the prefix throws FileFormatException.
        /// </summary>
        internal static IEnumerable<string> ExtractPluginTokens(string text)
        {
            // converts token text into a list of tokens
            string versionFlag = "v10mw";
            List<string> tokens = new List<string>();
            if (text.StartsWith(versionFlag))
            {
                int tokenLength = 30;
                string remainder = text.Substring(versionFlag.Length);
                if (remainder.Length % tokenLength != 0)
                {
                    log.Warn("Malformed plugin token string!");
                }
                while (remainder.Length >= tokenLength)
                {
                    tokens.Add(remainder.Substring(0, tokenLength));
                    remainder = remainder.Substring(tokenLength);
                }
            }
            else
            {
                throw new System.IO.FileFormatException("Unrecognized format for plugin file");
            }

            return tokens;
        }

        /// <summary>
        /// Get the plugins that are allowed for the user in a separate task to keep the UI alive.
        /// Task<T>
        /// .Result - waits for the task to complete in the async method, and return the result (of type T)
        /// .Wait() - can be used to wait for the task to complete without caring about the return value
        /// .ContinueWith(addToQueue => funcOrLambdaToRunAfter(addToQueue.Result)) - can queue up a task to start when a task is done
        /// </summary>
        /// <returns>IEnumerable<PluginVersion></returns>
        internal static Task<IEnumerable<PluginVersion>> GetPlugins(bool simulateExternalUser = false)
        {
            // The task is not started here. It runs when the worker reaches it, possibly behind
            // earlier queued work.
            var getPluginsTask = new Task<IEnumerable<PluginVersion>>(() => GetPluginsTask(simulateExternalUser));
            tasks.Add(getPluginsTask);
            ExecuteTasks();
            return getPluginsTask;
        }

        /// <summary>
        /// Get the plugins that are allowed for the user into a PluginVersion class.
        /// </summary>
        /// <returns>IEnumerable<PluginVersion></returns>
        /// <exception cref="UnauthorizedAccessException">Thrown if not authorized to connect to the License Server - typically should show login form and retry</exception>
        private static IEnumerable<PluginVersion> GetPluginsTask(bool simulateExternalUser = false)
        {
            if (!Authenticate())
            {
                throw new UnauthorizedAccessException("Unable to Authorize user when connecting to License Server!");
            }

            List<PluginVersion> plugins = new List<PluginVersion>();

            IEnumerable<string> tokens = null;
            // Internal users read the token file only when simulating an external user. Internal
            // users not simulating pass null tokens. Each IsUserInternalTask call authenticates
            // again and may show the login form.
            if (System.IO.File.Exists(tokenPath) && (!IsUserInternalTask() || simulateExternalUser))
            {
                tokens = ExtractPluginTokens(System.IO.File.ReadAllText(tokenPath));
            }
            else if (IsUserInternalTask() && simulateExternalUser)
            {
                tokens = new List<string>(); // empty means getCurrentBuilds will only return public builds
            }
            var currentRhinoBuilds = serviceManager.LicenseService.GetCurrentRhinoBuildsRestricted(null, null, true, null, tokens);

            foreach (var build in currentRhinoBuilds)
            {
                plugins.Add(new PluginVersion()
                {
                    Name = build.Name,
                    PluginInstallerSVNRevision = build.RhinoSvnVersion,
                    RhinoVersion = build.RhinoVersion,
                    JobID = build.BuildJob,
                    LastLogin = DateTime.MinValue, // This is really only relevant to admins and is set separately (when required)
                    LastUpdated = build.PublishTime,
                    SourceControlRevision = build.CommitHash
                });
            }

            // Sort by Name and RhinoVersion
            return plugins.OrderBy(p => p.Name).ThenBy(p => p.RhinoVersion);
        }

        /// <summary>
        /// Update the plugins to add additional info for the plugins that requires the user to login
        /// </summary>
        /// <param name="plugins"></param>
        internal static Task UpdatePluginsWithInternalData(IEnumerable<PluginVersion> plugins)
        {
            var insertPluginsTask = new Task(() => UpdatePluginsWithInternalDataTask(plugins));
            tasks.Add(insertPluginsTask);
            ExecuteTasks();
            return insertPluginsTask;
        }

        /// <summary>
        /// Update the plugins to add additional info that requires the user to login
        /// </summary>
        /// <param name="plugins"></param>
        /// <exception cref="UnauthorizedAccessException">Thrown if not authorized to connect to the License Server - typically should show login form and retry</exception>
        private static void UpdatePluginsWithInternalDataTask(IEnumerable<PluginVersion> plugins)
        {
            if (!Authenticate())
            {
                throw new UnauthorizedAccessException("Unable to Authorize user when connecting to License Server!");
            }

            List<SpecialVersionLastUsageDate> svLastUsageDates = serviceManager.LicenseService.GetSpecialVersionsWithLastUsageDate();
            foreach (var plugin in plugins)
            {
                // Matches on name and on the Rhino version as a string, and entries with a null
                // RhinoVersion are skipped. With no match, LastLogin stays MinValue.
                var lastUsage = svLastUsageDates.FirstOrDefault(sv => sv != null && sv.RhinoVersion != null && sv.Name.Equals(plugin.Name) && sv.RhinoVersion.Equals(plugin.RhinoVersion.ToString()));
                // GetDownloadUrl performs a download to test the URL, so this loop makes at least
                // one network request per plugin.
                plugin.InstallerLink = GetDownloadUrl(plugin.Name);
                plugin.LastLogin = lastUsage == null ? DateTime.MinValue : Convert.ToDateTime(lastUsage.Date, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Check if the user is a member of the Mw Internal Vendor Group
        /// </summary>
        /// <returns>True or False - based on membership</returns>
        internal static Task<bool> IsUserInternal()
        {
            Task<bool> vendorCodeTask = new Task<bool>(IsUserInternalTask);
            tasks.Add(vendorCodeTask);
            ExecuteTasks();
            return vendorCodeTask;
        }

        /// <summary>
        /// Check if the user is a member of the Mw Internal Vendor Group
        /// </summary>
        /// <returns>True or False - based on membership</returns>
        /// <exception cref="UnauthorizedAccessException">Thrown if not authorized to connect to the License Server - typically should show login form and retry</exception>
        private static bool IsUserInternalTask()
        {
            if (!Authenticate())
            {
                throw new UnauthorizedAccessException("Unable to Authorize user when connecting to License Server!");
            }
            // Any vendor code other than these two counts as an external user.
            return (serviceManager.LicenseService.GetVendorCodeOfUser() == "mw_internal" || serviceManager.LicenseService.GetVendorCodeOfUser() == "mw_rhino_admin");
        }

        #endregion Private Methods
    }
}
