/*
 * Backs the plugin list tab: it tracks which Rhino major versions are installed, fetches the
 * available plugins from LicenseServer, and builds a list of the plugins found on disk, each
 * compared with the server entry of the same name and version. The constructor reads the user's
 * internal status, attaches Filter to the Plugins view, records the installed versions and starts
 * RefreshList without waiting for it. RefreshList fills BackupPlugins and Plugins, then
 * InstalledPlugins, and clears CurrentlyRefreshingPlugins; for internal users it also adds
 * internal data before clearing FullyRefreshingPlugins. The two Wait methods poll those flags, and
 * installedRhinoVersions must be filled before any refresh because the filter and both derived
 * lists read it.
 */
using MwLoggingService;
using PluginInstaller.Helpers;
using PluginInstaller.Objects;
using PluginUtilities;
using PluginUtilities.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Forms;

namespace PluginInstaller.InstallerTabViewModels
{
    public class InstallerSettingsTab : ViewModelBase
    {
        #region Vars

        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Plugin items is the items that are displayed in the plugin list. 
        /// </summary>
        public ObservableCollection<PluginVersion> Plugins { get; } = new ObservableCollection<PluginVersion>();

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Backup items is the items that are displayed in the backup plugin list. 
        /// </summary>
        public ObservableCollection<PluginVersion> BackupPlugins { get; } = new ObservableCollection<PluginVersion>();

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Installed items is the items that are displayed in the installed plugin list. 
        /// </summary>
        public ObservableCollection<PluginVersion> InstalledPlugins { get; } = new ObservableCollection<PluginVersion>();

        /// <summary>
        /// Major version numbers of the detected Rhino installs, e.g. [7, 8] when only Rhino 7 and
        /// 8 are present. It is filled only by SetInstalledRhinoVersions and read by Filter,
        /// PopulateBackupPlugins and PopulateInstalledPlugins.
        /// </summary>
        private readonly List<int> installedRhinoVersions = new List<int>();

        /// <summary>
        /// When false, Filter hides plugins built for Rhino versions that are not in
        /// installedRhinoVersions.
        /// </summary>
        private bool showUninstalledRhinoVersions;
        /// <summary>
        /// Setting NameFilter doesn't refresh the view; the new text takes effect the next time
        /// UpdatePluginView runs.
        /// </summary>
        private string nameFilter;

        // defautl value is set to false
        private bool canShowInternalColumns = false;
        /// <summary>
        /// The user's own toggle; the columns appear only when both this and canShowInternalColumns
        /// are true.
        /// </summary>
        private bool userShowInternalColumns = false;
        private PluginVersion selectedPlugin;
        private PluginVersion selectedPluginBackup;
        private PluginVersion selectedPluginLocal;
        private bool installFromBackup;
        private bool installFromLocal;

        /// <summary>
        /// Passed to LicenseServer.GetPlugins; changing it has no effect until the next
        /// RefreshList.
        /// </summary>
        private bool simulateNonInternalUser;

        /// <summary>
        /// True from the start of RefreshList until Plugins and InstalledPlugins are filled.
        /// </summary>
        private bool currentlyRefreshingPlugins;
        /// <summary>
        /// Stays true after that, until the internal-data step finishes or is skipped.
        /// </summary>
        private bool fullyRefreshingPlugins;

        #endregion

        #region Properties

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Show all rhino versions in the plugin list
        /// </summary>
        public bool ShowUninstalledRhinoVersions
        {
            get => showUninstalledRhinoVersions;
            set
            {
                showUninstalledRhinoVersions = value;
                OnPropertyChanged(nameof(ShowUninstalledRhinoVersions));
                // The view is refreshed so that Filter runs again with the new setting.
                UpdatePluginView();
            }
        }

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Name filter used to filter the plugin list
        /// </summary>
        public string NameFilter
        {
            get => nameFilter;
            set
            {
                nameFilter = value;
                OnPropertyChanged(nameof(NameFilter));
            }
        }


        public PluginVersion SelectedPlugin
        {
            get => selectedPlugin;
            set
            {
                selectedPlugin = value;
                OnPropertyChanged(nameof(SelectedPlugin));
            }
        }

        public PluginVersion SelectedPluginLocal
        {
            get => selectedPluginLocal;
            set
            {
                selectedPluginLocal = value;
                OnPropertyChanged(nameof(SelectedPluginLocal));
            }
        }

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Show internal columns in the plugin list
        /// </summary>
        public bool UserShowInternalColumns
        {
            get => userShowInternalColumns;
            set
            {
                userShowInternalColumns = value;
                OnPropertyChanged(nameof(UserShowInternalColumns));
                // ShowInternalColumns is derived from this field, so its bindings are notified
                // too.
                OnPropertyChanged(nameof(ShowInternalColumns));
            }
        }

        //-------------------------------------------------------------------------------------------------
        public bool CanShowInternalColumns => canShowInternalColumns;

        //-------------------------------------------------------------------------------------------------
        public bool ShowInternalColumns => canShowInternalColumns && userShowInternalColumns;

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Install the plugin from its backup
        /// </summary>
        public bool InstallFromBackup
        {
            get => installFromBackup;
            set
            {
                installFromBackup = value;
                OnPropertyChanged(nameof(InstallFromBackup));
            }
        }

        //-------------------------------------------------------------------------------------------------
        public bool InstallFromLocal
        {
            get => installFromLocal;
            set
            {
                installFromLocal = value;
                OnPropertyChanged(nameof(InstallFromLocal));
            }

        }

        //-------------------------------------------------------------------------------------------------
        public bool SimulateNonInternalUser
        {
            get => simulateNonInternalUser;
            set
            {
                simulateNonInternalUser = value;
                OnPropertyChanged(nameof(SimulateNonInternalUser));
            }
        }

        //-------------------------------------------------------------------------------------------------
        public bool CurrentlyRefreshingPlugins
        {
            get => currentlyRefreshingPlugins;
            // The setters are private, so only RefreshList changes the refresh flags.
            private set
            {
                currentlyRefreshingPlugins = value;
                OnPropertyChanged(nameof(CurrentlyRefreshingPlugins));
            }
        }

        //-------------------------------------------------------------------------------------------------
        public bool FullyRefreshingPlugins
        {
            get => fullyRefreshingPlugins;
            private set
            {
                fullyRefreshingPlugins = value;
                OnPropertyChanged(nameof(FullyRefreshingPlugins));
            }
        }
        #endregion

        #region Constructor
        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Initializes the InstallerSettingsTab.
        /// </summary>
        internal InstallerSettingsTab()
        { 
            log.Debug("Loading Installer Settings Tab object");
            try
            {
                // Check if we can show internal columns
                // This is based on the user's license.
                canShowInternalColumns = LicenseServer.IsUserInternal().Result;

                // Set through the property so that ShowInternalColumns bindings are notified;
                // internal users start with the columns shown.
                UserShowInternalColumns = canShowInternalColumns;
               
                // The filter is attached once, and each later Refresh of this view runs it again;
                // the cast fails if the default view of Plugins isn't a ListCollectionView.
                ListCollectionView itemCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(Plugins);
                itemCollectionView.Filter = Filter;

                // Must run before RefreshList, which reads installedRhinoVersions for the backup
                // and installed lists.
                SetInstalledRhinoVersions();

                // RefreshList is async void: the constructor continues once RefreshList reaches
                // its first await, and exceptions it raises are not caught by this try block.
                RefreshList();

            }
            catch (Exception e)
            {
                // On failure the error is logged and shown, and the object is still constructed
                // with whatever steps had completed.
                log.Error(@"Failed to Load Installer Settings Tab", e);
                MessageBox.Show($@"Failed to Load Installer Settings Tab: {e.Message}");
            }
        }

        #endregion 

        #region Internal 
        //-------------------------------------------------------------------------------------------------
        internal async Task WaitForRefreshingPlugins()
        {
            // Returns at once if no refresh is running; otherwise it polls every 100 ms until
            // RefreshList has filled both lists.
            while (CurrentlyRefreshingPlugins)
            {
                await Task.Delay(100);
            }
        }

        //-------------------------------------------------------------------------------------------------
        internal async Task WaitForFullyRefreshedPlugins()
        {
            // Polls the same way, but also waits for the optional internal-data step.
            while (FullyRefreshingPlugins)
            {
                await Task.Delay(100);
            }
        }

        #endregion

        #region Methods

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Fill in the <see cref="installedRhinoVersions"/> list based off
        ///   the different versions of Rhino that are installed on the users
        ///   machine. 
        /// </summary>
        private void SetInstalledRhinoVersions()
        {
            // Only these five x64 releases are checked, so any other Rhino version is never
            // detected.
            RhinoVersionInfo[] rhinoVersions =
            {
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_5_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_6_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_7_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_8_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_9_x64)
            };

            // Cleared first so that a repeat call doesn't add duplicates.
            installedRhinoVersions.Clear();

            foreach (RhinoVersionInfo rv in rhinoVersions)
            {
                if (rv.IsInstalled)
                {
                    installedRhinoVersions.Add(rv.MajorVersion);
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Populates the <see cref="BackupPlugins"/> list with one entry per installed Rhino version. 
        /// </summary>
        private void PopulateBackupPlugins()
        {
            // Rebuilt from scratch with one placeholder per installed version; only RhinoVersion
            // carries information, and the other fields are empty strings or DateTime.MinValue.
            BackupPlugins.Clear();

            foreach (int majVersion in installedRhinoVersions)
            {
                BackupPlugins.Add(new PluginVersion
                {
                    InstallerLink = string.Empty,
                    JobID = string.Empty,
                    LastLogin = DateTime.MinValue,
                    LastUpdated = DateTime.MinValue,
                    Name = string.Empty,
                    PluginInstallerSVNRevision = string.Empty,
                    RhinoVersion = majVersion,
                    SourceControlRevision = string.Empty
                });
            }
        }

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Finds all the plugins that are currently installed and populates
        ///   the <see cref="InstalledPlugins"/> list with the plugins. 
        /// </summary>
        private void PopulateInstalledPlugins()
        {
            // The same fixed set as in SetInstalledRhinoVersions, narrowed below to the versions
            // found installed.
            RhinoVersionInfo[] rhinoVersions =
            {
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_5_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_6_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_7_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_8_x64),
                new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_9_x64)
            };

            InstalledPlugins.Clear();

            // Only versions recorded in installedRhinoVersions are scanned, so a refresh before
            // SetInstalledRhinoVersions would list nothing.
            foreach (RhinoVersionInfo rv in rhinoVersions.Where(v => installedRhinoVersions.Contains(v.MajorVersion)))
            {

                string rhinoPath = rv.GetRhinoPath();

                foreach (string pluginName in FileManager.GetInstalledMachiningPluginNames(rv))
                {
                    // Server data is looked up by exact name and major version, so Plugins must
                    // already be filled; plugins with no server entry still appear, with empty
                    // server fields.
                    PluginVersion matchingPlugin =
                        Plugins.FirstOrDefault(mp => mp.Name == pluginName && mp.RhinoVersion == rv.MajorVersion);

                    // Figure out local versions, used to compare with the latest versions 

                    string locCoreVersion = string.Empty;
                    DateTime locCoreDate = DateTime.MinValue;
                    string locCoreHash = string.Empty;

                    DateTime locPluginDate = DateTime.MinValue;
                    string locPluginVersion = string.Empty;
                    string locPluginHash = string.Empty;

                    // A failure in either extraction is logged and leaves the empty or MinValue
                    // defaults above, so the plugin is still listed.
                    try
                    {
                        FileManager.ExtractCoreVersionInfo(FileManager.GetCoreVersionInfo(rhinoPath, pluginName, true).ProductVersion,
                            out locCoreVersion, out locCoreDate, out locCoreHash);
                    }
                    catch (Exception e)
                    {
                        log.Error("Failed to extract core version info!", e);
                    }

                    try
                    {
                        FileManager.ExtractPluginVersionInfo(
                            FileManager.GetPluginVersionInfo(rhinoPath, pluginName, true).ProductName,
                            out locPluginDate, out locPluginHash, out locPluginVersion);
                    }
                    catch (Exception e)
                    {
                        log.Error("Failed to extract plugin version info!", e);
                    }


                    // HasBackup only checks that the backup folder exists. IsLatestVersion first
                    // compares the local core hash with the server's SourceControlRevision,
                    // trimmed and case-insensitive; e.g. " a1b2 " and "A1B2" match.
                    PluginVersion newPlugin = new PluginVersion
                    {
                        InstallerLink = matchingPlugin == null ? string.Empty : matchingPlugin.InstallerLink,
                        JobID = matchingPlugin == null ? string.Empty : matchingPlugin.JobID,
                        LastLogin = matchingPlugin == null ? DateTime.MinValue : matchingPlugin.LastLogin,
                        LastUpdated = matchingPlugin == null ? DateTime.MinValue : matchingPlugin.LastUpdated,
                        Name = pluginName,
                        PluginInstallerSVNRevision = matchingPlugin == null ? string.Empty : matchingPlugin.PluginInstallerSVNRevision,
                        RhinoVersion = rv.MajorVersion,
                        SourceControlRevision = matchingPlugin == null ? string.Empty : matchingPlugin.SourceControlRevision,
                        LocalCoreHash = locCoreHash,
                        LocalCoreDate = locCoreDate,
                        LocalCoreVersion = locCoreVersion,
                        LocalPluginHash = locPluginHash,
                        LocalPluginDate = locPluginDate,
                        HasBackup = Directory.Exists(FileManager.GetBackupFolder(rhinoPath, pluginName)),
                        IsLatestVersion = matchingPlugin != null && locCoreHash.Trim().Equals(matchingPlugin.SourceControlRevision.Trim(), StringComparison.OrdinalIgnoreCase),
                    };

                    // When a local plugin hash exists, it overrides that result by comparing with
                    // PluginInstallerSVNRevision instead; e.g. a matching core hash with plugin
                    // hash "c3" against "c4" gives false. Without a server match, IsLatestVersion
                    // stays false.
                    if (!string.IsNullOrEmpty(locPluginHash) && matchingPlugin != null)
                    {
                        newPlugin.IsLatestVersion = locPluginHash.Trim().Equals(matchingPlugin.PluginInstallerSVNRevision.Trim(), StringComparison.OrdinalIgnoreCase);
                    }

                    InstalledPlugins.Add(newPlugin);
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Refreshes the plugin list by first finding all plugins on the website using the Web API and
        ///   then filtering them based off the supported rhino versions that are installed as well as
        ///   where the plugin exists in the installed rhino folder. 
        /// </summary>
        public async void RefreshList()
        {
            // Both lists are cleared before the fetch so that stale entries don't remain while it
            // runs.
            Plugins.Clear();
            InstalledPlugins.Clear();

            // Both flags are set before the first await, so a caller that awaits a Wait method
            // right after starting a refresh sees them set.
            CurrentlyRefreshingPlugins = true;
            FullyRefreshingPlugins = true;

            // Backup placeholders depend only on installedRhinoVersions, so they are rebuilt
            // before the network call.
            PopulateBackupPlugins();

            // The blocking LicenseServer calls run on a worker thread; code after the await
            // resumes on the captured context (the UI thread when started from it), where the
            // observable collections are changed.
            var plugins = await Task.Run(() =>
            {
                // Up to three attempts with 400 ms between them. Attempts 1 and 2 fail, so tries
                // becomes 2 and then 3 with a wait each time; attempt 3 fails, 3 < 3 is false, and
                // the loop breaks after about 800 ms of waiting in total.
                Exception lastException = new Exception();
                int tries = 1;
                int maxTries = 3;

                while (true)
                {
                    try
                    {
                        return LicenseServer.GetPlugins(simulateNonInternalUser).Result;
                    }
                    catch (Exception e)
                    {
                        log.Debug($@"Error Populating Plugins, attempt {tries}", e);
                        lastException = e;

                        if (tries < maxTries)
                        {
                            tries++;
                            Task.Delay(400).Wait();
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // After the last failure the user is told and an empty array is returned, so the
                // rest of the refresh still runs, leaving Plugins empty and every installed plugin
                // without server data.
                log.Error("Error populating plugins", lastException);
                MessageBox.Show($@"Failed to populate plugins, you may need to hit refresh: {lastException.Message}");
                return new PluginVersion[] { };
            });

            foreach (PluginVersion p in plugins)
            {
                Plugins.Add(p);
            }

            // Runs only after Plugins is filled, because it matches installed plugins against it.
            PopulateInstalledPlugins();

            UpdatePluginView();
            // Cleared after the view refresh, so code waiting in WaitForRefreshingPlugins resumes
            // with an up-to-date filtered list.
            CurrentlyRefreshingPlugins = false;

            // Only internal users get the extra step; it receives the same PluginVersion objects
            // that were added to Plugins.
            if (canShowInternalColumns)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Failures are logged and shown but don't stop the refresh.
                        LicenseServer.UpdatePluginsWithInternalData(plugins).Wait();
                    }
                    catch (Exception e)
                    {
                        log.Error("Error adding internal data to plugins", e);
                        MessageBox.Show($@"Failed to update plugins with internal data: {e.Message}");
                    }
                });
            }

            // Cleared whether the internal step ran, succeeded or failed.
            FullyRefreshingPlugins = false;

        }


        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Refresh the plugins view
        /// </summary>
        public void UpdatePluginView()
        {
            // Refresh applies again any filter attached to each default view; this class attaches
            // Filter only to the Plugins view.
            CollectionViewSource.GetDefaultView(Plugins).Refresh();
            CollectionViewSource.GetDefaultView(BackupPlugins).Refresh();
        }

        //-------------------------------------------------------------------------------------------------
        /// <summary>
        ///   Filter function that handles what plugins are shown based off the
        ///   <see cref="ShowUninstalledRhinoVersions"/> and <see cref="NameFilter"/> variables. 
        /// </summary>
        /// <param name="item">Plugin we are trying to filter in 
        /// <remarks> This plugin item is received from the <see cref="Plugins"/> list.</remarks></param>
        public bool Filter(object item)
        {
            // Any exception, e.g. from an item that isn't a PluginVersion, is logged and rethrown
            // to the view.
            try
            {
                // The version check comes before the name check, so a plugin for an uninstalled
                // version stays hidden whatever the name filter says.
                PluginVersion ver = (PluginVersion)item;

                // maj version filter
                if (!showUninstalledRhinoVersions && !installedRhinoVersions.Contains(ver.RhinoVersion))
                {
                    return false;
                }

                // name filter
                if (string.IsNullOrEmpty(NameFilter))
                {
                    // An empty or null name filter shows every item that passed the version check.
                    return true;
                }

                // Case-insensitive substring match: the filter "mill" shows a plugin named
                // "Milling".
                return ver.Name.ToLower().Contains(NameFilter.ToLower());
            }
            catch (Exception e)
            {
                log.Error("Filter threw an exception", e);
                throw;
            }
        }
        #endregion
    }
}
