/*
 * Binds the window to itself so the four tab view models serve as the binding sources, and turns
 * button and text events into calls on the settings tab, proxy tab and InstallerModel. An install
 * takes the selected plugin from the installed list or from the server list, remembers it in
 * installingPlugin, and starts the model's asynchronous work without awaiting it. Progress comes
 * back through ProgressReported and is marshalled to the UI thread. Completion arrives through
 * InstallerFinished, which uses the remembered plugin.
 */
using PluginInstaller.Helpers;
using PluginInstaller.InstallerTabViewModels;
using PluginInstaller.Objects;
using PluginUtilities;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PluginInstaller
{
    /// <summary>
    ///   The main window: one tab for each of the four view models.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Vars

        private readonly InstallerModel model;
        /// <summary>
        /// OnInstall sets this, OnInstallerFinished reads it, and nothing clears it after an
        /// install finishes.
        /// </summary>
        private PluginVersion installingPlugin;

        #endregion

        #region Properties

        public InstallerSettingsTab SettingsTab { get; }
        public InstallerStatusTab StatusTab { get; } = new InstallerStatusTab();
        public ProxyTab ProxyTab { get; } = new ProxyTab();
        public LaunchRhinoTab LaunchTab { get; } = new LaunchRhinoTab();

        #endregion

        #region Constructor

        internal MainWindow(InstallerModel model)
        {
            this.model = model;
            // The settings tab must exist before DataContext is set and before ShowInternalColumns
            // reads it below.
            SettingsTab = new InstallerSettingsTab();
            InitializeComponent();
            DataContext = this;

            // Backup versions are left out; ToList fixes the list at construction, so later
            // changes to the model's versions do not show.
            RhinoVersions.ItemsSource = model.SelectableRhinoVersions.Where(v => !v.IsBackup).ToList();
            SettingsTab.PropertyChanged += OnSettingsChanged;
            // Applies the initial column visibility, since OnSettingsChanged runs only on later
            // changes.
            ShowInternalColumns();

            // Progress can be raised on a worker thread, so it is passed through the Dispatcher
            // before it touches the status tab.
            model.ProgressReported += (sender, args) => Dispatcher.Invoke(() => StatusTab.Report(args));
            model.InstallerFinished += OnInstallerFinished;
        }

        #endregion

        #region Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ProxyTab.LoadFromRegistry();
        }

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name means that all properties changed (see UpdateAllProperties),
            // so it also reapplies the column visibility.
            if (e.PropertyName == nameof(InstallerSettingsTab.ShowInternalColumns) || string.IsNullOrEmpty(e.PropertyName))
            {
                ShowInternalColumns();
            }

            // The internal data (installer link, last login) fills the shown plugins late: draw the rows again.
            if (e.PropertyName == nameof(InstallerSettingsTab.FullyRefreshingPlugins) && !SettingsTab.FullyRefreshingPlugins)
            {
                // Only the change to false redraws, so the view refreshes once, when the full
                // refresh ends.
                SettingsTab.UpdatePluginView();
            }
        }

        private void ShowInternalColumns()
        {
            var visibility = SettingsTab.ShowInternalColumns ? Visibility.Visible : Visibility.Collapsed;
            // The chained assignment gives all four internal columns one visibility; Collapsed
            // also frees their width.
            JobColumn.Visibility = RevisionColumn.Visibility = LastLoginColumn.Visibility = InstallerLinkColumn.Visibility = visibility;
        }

        private void OnNameFilterChanged(object sender, TextChangedEventArgs e)
        {
            SettingsTab.UpdatePluginView();
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            SettingsTab.RefreshList();
        }

        private void OnInstall(object sender, RoutedEventArgs e)
        {
            // Backup and local installs both select from the installed list; otherwise the server
            // list is used.
            bool fromInstalled = SettingsTab.InstallFromBackup || SettingsTab.InstallFromLocal;
            installingPlugin = fromInstalled ? SettingsTab.SelectedPluginLocal : SettingsTab.SelectedPlugin;
            if (installingPlugin == null)
            {
                // Nothing starts, and installingPlugin stays null, so a later finish event does
                // not prompt.
                MessageBox.Show(fromInstalled ? "Select an installed plugin first." : "Select a plugin first.");
                return;
            }

            StatusTabItem.IsSelected = true;
            if (SettingsTab.InstallFromLocal)
            {
                // Local takes precedence: when both flags are set, a switch runs and the backup
                // flag is ignored.
                model.SwitchLocalInstallationAsync(ProxyTab.GetProxy(), installingPlugin);
            }
            else
            {
                model.InstallAsync(ProxyTab.GetProxy(), installingPlugin, SettingsTab.InstallFromBackup);
            }
        }

        private void OnInstallerFinished(object sender, bool success)
        {
            if (installingPlugin != null)
            {
                // The prompt is offered whether success is true or false.
                MwConverterSetup.PromptSetPluginAsMwConverterDir(Rhino.RhinoBaseFolder, installingPlugin);
            }
        }

        private void OnSaveProxy(object sender, RoutedEventArgs e)
        {
            ProxyTab.SaveToRegistry();
        }

        private void OnLaunchRhino(object sender, RoutedEventArgs e)
        {
            if (LaunchTab.InstalledVersion != null)
            {
                // Does nothing when no installed version is selected.
                model.RunRhino(LaunchTab.InstalledVersion.GetRhinoPath());
            }
        }

        #endregion
    }
}
