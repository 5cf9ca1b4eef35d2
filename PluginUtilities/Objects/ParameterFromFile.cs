/*
 * Reads and writes a plain-text parameter file of Name=value lines, and tracks which parameters
 * were actually given. Every public setter stores its value and then sets a matching HasX property
 * to true through reflection. Values assigned in code and values parsed from a file are therefore
 * both marked as present. ParseParameterFile sends each line through those same setters, and
 * ToString writes back only the marked parameters, so a round trip keeps absent parameters absent.
 * The path constructor loads an existing file; the parameterless one points Path at a new
 * temporary file that WriteParameterFile later overwrites.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PluginUtilities.Objects {
    public class ParameterFromFile {
        /// <summary>
        /// A missing file at path is not an error: parsing is skipped and every Has flag stays
        /// false, but Path still names the file that WriteParameterFile will create.
        /// </summary>
        public ParameterFromFile(string path) {
            Path = path;
            ParseParameterFile(path);
        }

        public ParameterFromFile() {
            // System.IO.Path is spelled out because the class's own Path property hides the type
            // name here. GetTempFileName creates an empty file, so the path exists before anything
            // is written to it.
            Path = System.IO.Path.GetTempFileName();
        }

        /// <summary>
        /// Path is left out of the written content by GetProperties, so it never appears as a
        /// Name=value line.
        /// </summary>
        public string Path { get; private set; }
        private int selectionMode;
        public int SelectionMode {
            get => selectionMode;
            set {
                selectionMode = value;
                SetHasFlag();
            }
        }

        private int dialogLocationX;
        public int DialogLocationX {
            get => dialogLocationX;
            set {
                dialogLocationX = value;
                SetHasFlag();
            }
        }

        private int dialogLocationY;
        public int DialogLocationY {
            get => dialogLocationY;
            set {
                dialogLocationY = value;
                SetHasFlag();
            }
        }

        private bool startMaximized;
        public bool StartMaximized {
            get => startMaximized;
            set {
                startMaximized = value;
                SetHasFlag();
            }
        }

        private string initialWorkingDirectory;
        public string InitialWorkingDirectory {
            get => initialWorkingDirectory;
            set {
                initialWorkingDirectory = value;
                SetHasFlag();
            }
        }

        private bool autoClose;
        public bool AutoClose {
            get => autoClose;
            set {
                autoClose = value;
                SetHasFlag();
            }
        }

        private bool silentMode;
        public bool SilentMode {
            get => silentMode;
            set {
                silentMode = value;
                SetHasFlag();
            }
        }

        private string pluginName;
        public string PluginName {
            get => pluginName;
            set {
                pluginName = value;
                SetHasFlag();
            }
        }

        private string specialVersion;
        public string SpecialVersion {
            get => specialVersion;
            set {
                specialVersion = value;
                SetHasFlag();
            }
        }

        private bool disablePPFInstallation;
        public bool DisablePPFInstallation {
            get => disablePPFInstallation;
            set {
                disablePPFInstallation = value;
                SetHasFlag();
            }
        }

        private string ppfParentFolder;
        public string PPFParentFolder {
            get => ppfParentFolder;
            set {
                ppfParentFolder = value;
                SetHasFlag();
            }
        }

        private string ppfCustomerPostPath;
        public string PPFCustomerPostPath {
            get => ppfCustomerPostPath;
            set {
                ppfCustomerPostPath = value;
                SetHasFlag();
            }
        }

        private string ppfPythonPath;
        public string PPFPythonPath {
            get => ppfPythonPath;
            set {
                ppfPythonPath = value;
                SetHasFlag();
            }
        }

        private string ppfOutputFolder;
        public string PPFOutputFolder {
            get => ppfOutputFolder;
            set {
                ppfOutputFolder = value;
                SetHasFlag();
            }
        }

        private string machineFolder;
        public string MachineFolder {
            get => machineFolder;
            set {
                machineFolder = value;
                SetHasFlag();
            }
        }

        private bool unregisterPlugin;
        public bool UnregisterPlugin {
            get => unregisterPlugin;
            set {
                unregisterPlugin = value;
                SetHasFlag();
            }
        }

        private bool preventLatestInstallerDownload;

        public bool PreventLatestInstallerDownload {
            get => preventLatestInstallerDownload;
            set {
                preventLatestInstallerDownload = value;
                SetHasFlag();
            }
        }

        /// <summary>
        /// Each Has flag starts false and becomes true on the first assignment to its property,
        /// from code or from the file; nothing in this class sets one back to false.
        /// </summary>
        public bool HasSelectionMode { get; private set; }
        public bool HasDialogLocationX { get; private set; }
        public bool HasDialogLocationY { get; private set; }
        public bool HasStartMaximized { get; private set; }
        public bool HasInitialWorkingDirectory { get; private set; }
        public bool HasAutoClose { get; private set; }
        public bool HasSilentMode { get; private set; }
        public bool HasDisablePPFInstallation { get; private set; }
        public bool HasPluginName { get; private set; }
        public bool HasSpecialVersion { get; private set; }
        public bool HasPPFParentFolder { get; private set; }
        public bool HasPPFCustomerPostPath { get; private set; }
        public bool HasPPFPythonPath { get; private set; }
        public bool HasPPFOutputFolder { get; private set; }
        public bool HasMachineFolder { get; private set; }
        public bool HasUnregisterPlugin { get; private set; }
        public bool HasPreventLatestInstallerDownload { get; private set; }

        /// <summary>
        /// The flag is found by name, as "Has" plus the property name, among the public instance
        /// properties.
        /// </summary>
        private System.Reflection.PropertyInfo GetHasProperty(string propertyName) {
            return GetType().GetProperty("Has" + propertyName);
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so a call from the SelectionMode
        /// setter sets HasSelectionMode. Any property whose setter calls this needs a matching Has
        /// property, otherwise GetHasProperty returns null and SetValue throws. Assigning a value
        /// equal to the default still marks the property.
        /// </summary>
        private void SetHasFlag([CallerMemberName] string propertyName = "") {
            GetHasProperty(propertyName).SetValue(this, true);
        }

        /// <summary>
        /// ToString uses this for every listed property, so a listed property without a Has
        /// counterpart makes the lookup return null and the call throw.
        /// </summary>
        private bool GetHasFlag(string propertyName) {
            return (bool)GetHasProperty(propertyName).GetValue(this);
        }

        /// <summary>
        /// Returns every public property except the Has flags and Path. A new public property whose
        /// name does not start with Has is therefore written by ToString and needs its own Has
        /// counterpart.
        /// </summary>
        private System.Reflection.PropertyInfo[] GetProperties() {
            System.Reflection.PropertyInfo[] properties = GetType().GetProperties();
            properties = properties.Where(x => !x.Name.StartsWith("Has") && x.Name != "Path").ToArray();
            return properties;
        }

        private void ParseParameterFile(string path) {
            if (!File.Exists(path)) return;

            string[] lines = File.ReadAllLines(path);

            foreach (string line in lines) {
                // The key is the text before the first '=' and must not be empty, so a line
                // starting with '=' is skipped. The value is everything after that '=', so
                // "MachineFolder=C:\a=b" gives the key MachineFolder and the value "C:\a=b".
                if (line.Contains("=")) {
                    int startIndex = line.IndexOf("=") + 1;
                    if (startIndex - 1 > 0) {
                        string propertyName = line.Substring(0, startIndex - 1);
                        // The key must match a property name exactly, including case and without
                        // surrounding spaces; lines with unknown keys are ignored.
                        System.Reflection.PropertyInfo propertyInfo = GetType().GetProperty(propertyName);
                        if (propertyInfo != null) {
                            string value = line.Substring(startIndex, line.Length - startIndex);
                            if (propertyInfo.PropertyType == typeof(string)) {
                                // Assigning through PropertyInfo runs the property's setter, so
                                // its Has flag is set as well.
                                propertyInfo.SetValue(this, value);
                            }
                            else if (propertyInfo.PropertyType == typeof(bool)) {
                                // bool.TryParse accepts True or False in any letter case; an
                                // unparsable value leaves both the property and its Has flag
                                // unchanged.
                                if (bool.TryParse(value, out bool parsedValue)) {
                                    propertyInfo.SetValue(this, parsedValue);
                                }
                            }
                            else if (propertyInfo.PropertyType == typeof(int)) {
                                // A value int.TryParse cannot read, such as "12a", is skipped in
                                // the same way.
                                if (int.TryParse(value, out int parsedValue)) {
                                    propertyInfo.SetValue(this, parsedValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line per flagged property, each ended with Environment.NewLine. Booleans and
        /// integers use the invariant culture, so they read back through TryParse. A null string is
        /// written as "Name=" and reads back as an empty string rather than null.
        /// </summary>
        public override string ToString() {
            string fileContent = string.Empty;
            System.Reflection.PropertyInfo[] properties = GetProperties();

            foreach (System.Reflection.PropertyInfo propertyInfo in properties) {
                if (GetHasFlag(propertyInfo.Name)) {
                    object value = propertyInfo.GetValue(this);
                    if (propertyInfo.PropertyType == typeof(string)) {
                        string parsedValue = (string)value;
                        fileContent += propertyInfo.Name + "=" + parsedValue + Environment.NewLine;
                    }
                    else if (propertyInfo.PropertyType == typeof(bool)) {
                        bool parsedValue = (bool)value;
                        fileContent += propertyInfo.Name + "=" + parsedValue.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                    }
                    else if (propertyInfo.PropertyType == typeof(int)) {
                        int parsedValue = (int)value;
                        fileContent += propertyInfo.Name + "=" + parsedValue.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                    }
                }
            }

            return fileContent;
        }

        /// <summary>
        /// Replaces the whole file at Path with the current flagged parameters and returns the same
        /// text it wrote.
        /// </summary>
        public string WriteParameterFile() {
            string fileContent = ToString();
            File.WriteAllText(Path, fileContent);
            return fileContent;
        }
    }
}
