namespace PluginUtilities.Interfaces
{
    /// <summary>
    /// Six members (PythonPath, PostFolder, PostOutputFolder, CustomerPostPath, MachineFolder,
    /// PluginName) repeat IGlobalSettingsPluginSpecific with the same names and types. A class
    /// implementing both interfaces satisfies each pair with one public property, so both views
    /// read and write the same value. Renaming or retyping one of them in only one interface breaks
    /// that sharing: the class then needs a separate or explicit member, and the two views can hold
    /// different values. Every member has a public setter, so any holder of this interface can
    /// change any setting. Related settings are not tied together here. UsePostOutputFolder and
    /// PostOutputFolder are set separately. IsSamplesFromServerChecked and
    /// IsSamplesFromFileSystemChecked may both be true or both false. SimulateUserEmailSelected is
    /// independent of the values in SimulateUserEmail and SimulateVendorCode. Any pairing rules are
    /// left to the code that reads them.
    /// </summary>
    public interface IGlobalSettingsFileGlobal
    {
        /// <summary>
        /// default name control for NC template
        /// </summary>
        string DefaultNCTemplate { get; set; }

		/// <summary>
		/// should cloud server be used
		/// </summary>
		bool UseCloudServer { get; set; }

		/// <summary>
		/// whether the new posting framework should be used
		/// </summary>
		bool UseNewPostingFramework { get; set; }

        /// <summary>
        /// whether post output should show in debug mode
        /// </summary>
        bool DebugPost { get; set; }

        /// <summary>
        /// whether post should serialize output with special syntax
        /// </summary>
        bool SerializePost { get; set; }
		/// <summary>
		/// whether post should use Python Posting
		/// </summary>
		bool StreamPost { get; set; }

		/// <summary>
		/// global setting for python path
		/// </summary>
		string PythonPath { get; set; }

        /// <summary>
        /// a list of the folder containing the post lib
        /// </summary>
        string PostFolder { get; set; }

        /// <summary>
        /// the subfolder containing the post lib and including merged custom scripts
        /// </summary>
        string CustomerPostPath { get; set; }

        /// <summary>
        ///  IMachSim version to which we posted.
        /// </summary>
        int MachSimSimulationVerison { get; set; }

		/// <summary>
		/// the folder where the post should write its output
		/// </summary>
		string PostOutputFolder { get; set; }
		/// <summary>
		/// Whether the post output folder should be used for post processing the nc data
		/// </summary>
		bool UsePostOutputFolder { get; set; }

        /// <summary>
        /// a setting to determine whether samples should be automatically loaded from server
        /// </summary>
        bool IsSamplesFromServerChecked { get; set; }

        /// <summary>
        /// a setting to determine whether samples should be automatically loaded from filesystem
        /// </summary>
        bool IsSamplesFromFileSystemChecked { get; set; }

        /// <summary>
        /// a folder that contains all samples
        /// </summary>
        string SamplesFolder { get; set; }

        /// <summary>
        /// an explicit path to a text exe
        /// </summary>
        string NCEditorExePath { get; set; }

		/// <summary>
		/// whether opening the NC file in Visual NC Player should automatically convert the geometries to solid
		/// </summary>
		bool UseUnweldOnImport { get; set; }

        /// <summary>
        /// whether opening in Visual NC Player will try to reuse existing geometries from geometry library
        /// </summary>
        bool ReuseGeometriesOnImport { get; set; }

        /// <summary>
        /// whether to use the prototype upgraded to the "actual" comment syntax that is parsed by the machine
        /// </summary>
        bool UseMachSimCommentColumns { get; set; }

        /// <summary>
        /// Contains the Id of the plugin
        /// </summary>
        string PluginName { get; set; }

        /// <summary>
        /// stores the selected nc language for initialization process
        /// </summary>
        string Language { get; set; }

        /// <summary>
        /// Remember folder in which last machine file has been taken from
        /// </summary>
        string MachineFolder { get; set; }

        /// <summary>
        /// Name of the VisualTwin host as selected by user in option and settings tab
        /// </summary>
        string VisualTwinHost { get; set; }

        /// <summary>
        /// Username to be used for the VisualTwin host
        /// </summary>
        string VisualTwinUserName { get; set; }

        /// <summary>
        /// Password to be used for the VisualTwin host
        /// </summary>
        string VisualTwinPassword { get; set; }

        /// <summary>
        /// Determines whether parts whose geometry has been changed will show the message box for dependent machine definitions
        /// </summary>
        bool HideGeometriesChangedMessageBox { get; set; }

        /// <summary>
        /// Should the post change the section in the setup automatically when the program type changes?
        /// </summary>
        bool AutomaticPostSectionChange { get; set; }

        /// <summary>
        /// MAL folder where PostprocessorIncludes/PostprocessorAdditions is stored
        /// </summary>
        string MalFolder { get; set; }

        /// <summary>
        /// Enable/Disable default behavior to import mal files
        /// </summary>
        bool EnableMALImport { get; set; }

        /// <summary>
        /// Holds value of the Vendor Code if simulated
        /// </summary>
        string SimulateVendorCode { get; set; }

        /// <summary>
        /// Holds value of the User Email if simulated
        /// </summary>
        string SimulateUserEmail { get; set; }

        /// <summary>
        /// Determines which of the two/three textboxes (email, vendor code) is selected
        /// </summary>
        bool SimulateUserEmailSelected { get; set; }

        /// <summary>
        /// Determines whether the two/three textboxes (email, vendor code) are active
        /// </summary>
        bool SimulateUserEmailOrVendorCodeActive { get; set; }

        /// <summary>
        /// Tool Library toggle for imperial/metric tools
        /// </summary>
        bool IsToolLibraryUnitless { get; set; }
        /// <summary>
        /// Toggles whether folders in the sample window expand on a single click.
        /// </summary>
        bool ExpandFoldersOnSingleClickInSampleWindow { get; set; }

        /// <summary>
        /// Toggles if toolpath needs to be copied into geolib when putting in into rhino paths folder
        /// </summary>
        bool CopyToolpathIntoGeolib { get; set; }
	}
}
