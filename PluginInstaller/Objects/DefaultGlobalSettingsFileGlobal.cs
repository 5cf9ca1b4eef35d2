/*
 * Provides the global settings interface with starting values. All sixteen string properties begin
 * as empty text rather than null, the single int begins at 0, and all nineteen bools begin false.
 * Nothing here reads or writes a file; callers fill or serialize the instance.
 */
using PluginUtilities.Interfaces;

namespace PluginInstaller.Objects
{
    /// <summary>
    ///   The global settings file's content with its default values, written by CreateNewSettingsFileIfNotExist.
    /// </summary>
    public class DefaultGlobalSettingsFileGlobal : IGlobalSettingsFileGlobal
    {
        /// <summary>
        /// Every string gets this empty initializer, so none reads as null unless a caller assigns
        /// null.
        /// </summary>
        public string DefaultNCTemplate { get; set; } = string.Empty;
        public bool UseCloudServer { get; set; }
        public bool UseNewPostingFramework { get; set; }
        public bool DebugPost { get; set; }
        public bool SerializePost { get; set; }
        public bool StreamPost { get; set; }
        public string PythonPath { get; set; } = string.Empty;
        public string PostFolder { get; set; } = string.Empty;
        public string CustomerPostPath { get; set; } = string.Empty;
        /// <summary>
        /// The only numeric property, left at 0.
        /// </summary>
        public int MachSimSimulationVerison { get; set; }
        public string PostOutputFolder { get; set; } = string.Empty;
        public bool UsePostOutputFolder { get; set; }
        /// <summary>
        /// Both sample-source flags start false, as does every bool here.
        /// </summary>
        public bool IsSamplesFromServerChecked { get; set; }
        public bool IsSamplesFromFileSystemChecked { get; set; }
        public string SamplesFolder { get; set; } = string.Empty;
        public string NCEditorExePath { get; set; } = string.Empty;
        public bool UseUnweldOnImport { get; set; }
        public bool ReuseGeometriesOnImport { get; set; }
        public bool UseMachSimCommentColumns { get; set; }
        public string PluginName { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
        public string MachineFolder { get; set; } = string.Empty;
        public string VisualTwinHost { get; set; } = string.Empty;
        public string VisualTwinUserName { get; set; } = string.Empty;
        public string VisualTwinPassword { get; set; } = string.Empty;
        public bool HideGeometriesChangedMessageBox { get; set; }
        public bool AutomaticPostSectionChange { get; set; }
        public string MalFolder { get; set; } = string.Empty;
        public bool EnableMALImport { get; set; }
        public string SimulateVendorCode { get; set; } = string.Empty;
        public string SimulateUserEmail { get; set; } = string.Empty;
        public bool SimulateUserEmailSelected { get; set; }
        public bool SimulateUserEmailOrVendorCodeActive { get; set; }
        public bool IsToolLibraryUnitless { get; set; }
        public bool ExpandFoldersOnSingleClickInSampleWindow { get; set; }
        public bool CopyToolpathIntoGeolib { get; set; }
    }
}
