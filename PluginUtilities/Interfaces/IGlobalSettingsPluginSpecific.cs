namespace PluginUtilities.Interfaces
{
	/// <summary>
	/// key properties that identify the "environment" (plugin & working paths) for this application
	/// </summary>
    public interface IGlobalSettingsPluginSpecific
    {
        /// <summary>
        /// global setting for python path
        /// </summary>
        string PythonPath { get; set; }

		/// <summary>
		/// a list of the folder containing the post
		/// </summary>
		string PostFolder { get; set; }

		/// <summary>
		/// the folder where the post should write its output
		/// </summary>
		string PostOutputFolder { get; set; }

        /// <summary>
        /// the subfolder containing the post lib and including merged custom scripts
        /// </summary>
        string CustomerPostPath { get; set; }

        /// <summary>
        /// Remember folder in which last machine file has been taken from
        /// </summary>
        string MachineFolder { get; set; }

        /// <summary>
        /// Contains the Id of the plugin
        /// </summary>
        string PluginName { get; set; }
	}
}
