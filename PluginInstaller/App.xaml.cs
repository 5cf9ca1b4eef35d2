using MwLoggingService;
using PluginInstaller.InstallerTabViewModels;
using PluginInstaller.Objects;
using System;
using System.Reflection;
using System.Windows;

namespace PluginInstaller
{
    /// <summary>
    ///   The start of the installer: <c>PluginInstaller.exe [parameter file]</c>.
    /// </summary>
    public partial class App : Application
    {
        #region Vars

        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Properties

        internal InstallerModel Model { get; private set; }

        #endregion

        #region Startup

        /// <summary>
        ///   Restarts elevated when needed, updates the installer when a newer one is served, then installs at once when the
        ///   parameter file selects the Rhino version, unregisters the plugin without a window when it asks to, and opens the
        ///   main window otherwise.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                Model = new InstallerModel { StartupArgs = new StartupArguments(e.Args) };

                // When StartNewProcess reports a restart, this instance exits with
                // RestartedForAdmin and does nothing else.
                if (Model.StartNewProcess())
                {
                    Shutdown((int)ApplicationExitCode.RestartedForAdmin);
                    return;
                }

                // The update check comes before any install. When an update is served, startup
                // returns at once without opening a window.
                if (UpdateAvailable())
                {
                    Model.UpdateInstaller();
                    return;
                }

                // The handler is subscribed before InstallAsync starts, so a finish that comes
                // quickly is not missed.
                Model.InstallerFinished += OnInstallerFinished;

                if (Model.InterpretStartupArgs())
                {
                    var proxyTab = new ProxyTab();
                    proxyTab.LoadFromRegistry();
                    // The plugin to install takes its name from SpecialVersion and its Rhino major
                    // version from the selected version.
                    var plugin = new PluginVersion { Name = Model.SpecialVersion, RhinoVersion = Model.SelectedRhinoVersion.MajorVersion };
                    Model.InstallAsync(proxyTab.GetProxy(), plugin, Model.SelectedRhinoVersion.IsBackup);
                    return;
                }

                // The parameter file unregistered the plugin and shut down: no window, so no login either.
                var parameters = Model.StartupArgs.ParameterFromFile;
                if (parameters.HasSelectionMode && parameters.HasUnregisterPlugin && parameters.UnregisterPlugin)
                {
                    return;
                }

                new MainWindow(Model).Show();
            }
            catch (Exception ex)
            {
                log.Error("The installer could not start", ex);
                // The message box is shown unless the parameter file asks for silent mode. A
                // failure before StartupArgs exists is always shown.
                if (Model?.StartupArgs == null || !Model.StartupArgs.ParameterFromFile.SilentMode)
                {
                    MessageBox.Show(ex.Message, "Plugin Installer", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                Shutdown((int)ApplicationExitCode.FailedWithError);
            }
        }

        /// <summary>
        /// A failed check is logged and treated as no update, so startup carries on.
        /// </summary>
        private bool UpdateAvailable()
        {
            try
            {
                return Model.ShouldUpdateInstaller();
            }
            catch (Exception ex)
            {
                log.Warn("Could not check for a new installer version", ex);
                return false;
            }
        }

        /// <summary>
        ///   Shuts down when the install has finished and the parameter file says so, or when no window is open.
        /// </summary>
        private void OnInstallerFinished(object sender, bool success)
        {
            var parameters = Model.StartupArgs.ParameterFromFile;
            // Shutdown must run on the dispatcher thread, and the event may be raised from the
            // install's own thread.
            Dispatcher.Invoke(() =>
            {
                // A null MainWindow means no window was opened, so nothing else would end the app.
                if (parameters.AutoClose || parameters.SilentMode || MainWindow == null)
                {
                    Shutdown((int)InstallerModel.ApplicationExitCode);
                }
            });
        }

        #endregion
    }
}
