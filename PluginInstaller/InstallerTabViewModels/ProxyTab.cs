/*
 * Exposes proxy settings to the view: each property reads and writes straight through to one
 * ProxySettings object and raises change notification. Edits stay in memory until SaveToRegistry
 * is called. LoadFromRegistry replaces the whole object with the stored one and then calls
 * UpdateAllProperties. GetProxy turns the current settings into a WebProxy through WebHelper only
 * when UseProxy is set.
 */
using PluginInstaller.Helpers;
using PluginInstaller.Objects;
using System.Net;

namespace PluginInstaller.InstallerTabViewModels
{
    public class ProxyTab : ViewModelBase
    {
        /// <summary>
        /// Replaced rather than updated by LoadFromRegistry, so it can't be readonly; every
        /// property reads whichever object is current.
        /// </summary>
        private ProxySettings Settings = new ProxySettings();

        public bool UseProxy
        {
            get => Settings.UseProxy;
            set
            {
                Settings.UseProxy = value;
                OnPropertyChanged(nameof(UseProxy));
            }
        }

        public string Server
        {
            get => Settings.Server;
            set
            {
                Settings.Server = value;
                OnPropertyChanged(nameof(Server));
            }
        }

        public int Port
        {
            get => Settings.Port;
            set
            {
                Settings.Port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        public string Username
        {
            get => Settings.UserName;
            set
            {
                Settings.UserName = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get => Settings.Password;
            set
            {
                Settings.Password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public void SaveToRegistry()
        {
            Settings.SaveToRegistry();
        }

        public void LoadFromRegistry()
        {
            // Unsaved edits to the previous object are discarded.
            Settings = ProxySettings.LoadFromRegistry();
            UpdateAllProperties();
        }

        public WebProxy GetProxy()
        {
            // Returns null when the proxy is switched off, so callers must handle null.
            return UseProxy ? WebHelper.CreateWebProxy(Settings) : null;
        }
    }
}
