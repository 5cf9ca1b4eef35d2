using System.ComponentModel;

namespace PluginInstaller
{
    /// <summary>
    ///   Base of the tab view models: tells the view which property changed.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///   Tells the view that one property changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing happens when no view has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///   Tells the view that all properties changed.
        /// </summary>
        protected void UpdateAllProperties()
        {
            // An empty property name tells WPF bindings that every property of the object changed.
            OnPropertyChanged(string.Empty);
        }
    }
}
