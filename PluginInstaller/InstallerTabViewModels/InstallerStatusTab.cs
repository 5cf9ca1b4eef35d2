namespace PluginInstaller.InstallerTabViewModels
{
    /// <summary>
    /// View model behind the status tab. Each stage has a text status and a StateType, and Report
    /// is the one place that maps a progress message onto them. Every setter raises PropertyChanged
    /// on each assignment, even when the value is unchanged.
    /// </summary>
    public class InstallerStatusTab : ViewModelBase
    {
        #region Vars

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the finding Rhino locations stage. <br />
        ///   Set to 'Finding Rhino Locations...' by default.
        /// </summary>
        private string rhinoLocationStatus = "Finding Rhino Locations...";

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the file download stage. <br />
        ///   Set to 'Downloading Files...' by default.
        /// </summary>
        private string fileDownloadStatus = "Downloading Files...";

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the kill rhino stage. <br />
        ///   Set to 'Stopping Rhino...' by default.
        /// </summary>
        private string rhinoStoppingStatus = "Stopping Rhino...";

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the installer's stage. <br />
        ///   Set to 'Overall Status...' by default.
        /// </summary>
        private string overallStatus = "Overall Status...";

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the percent of the installing that has been completed.
        /// </summary>
        private double installationPercent = 1;

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the find rhino locations stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        private StateType rhinoLocationState = StateType.NotStarted;

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the file download stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        private StateType fileDownloadState = StateType.NotStarted;

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the kill rhino stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        private StateType rhinoStoppingState = StateType.NotStarted;

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the installer's stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        private StateType overallState = StateType.NotStarted;

        #endregion

        #region Enum

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   The five states that a stage can be in.
        /// </summary>
        public enum StateType
        {
            /// <summary>
            /// The numbers are explicit, so reordering the members keeps their values. Report only
            /// ever produces Started, Completed or Failed; NotStarted is just the initial value of
            /// each stage.
            /// </summary>
            NotStarted = 0,
            Started = 1,
            Cancelled = 2,
            Completed = 3,
            Failed = 4
        }

        #endregion

        #region Properties

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the finding Rhino locations stage. <br />
        ///   Set to 'Finding Rhino Locations...' by default.
        /// </summary>
        public string RhinoLocationStatus
        {
            get => rhinoLocationStatus;
            
            set
            {
                // There is no equality check here or in the other setters, so assigning the same
                // text still notifies the view.
                rhinoLocationStatus = value;
                OnPropertyChanged(nameof(RhinoLocationStatus));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the file download stage. <br />
        ///   Set to 'Downloading Files...' by default.
        /// </summary>
        public string FileDownloadStatus
        {
            get => fileDownloadStatus;
            
            set
            {
                fileDownloadStatus = value;
                OnPropertyChanged(nameof(FileDownloadStatus));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the kill rhino stage. <br />
        ///   Set to 'Stopping Rhino...' by default.
        /// </summary>
        public string RhinoStoppingStatus
        {
            get => rhinoStoppingStatus;
            
            set
            {
                rhinoStoppingStatus = value;
                OnPropertyChanged(nameof(RhinoStoppingStatus));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the status of the installer's stage. <br />
        ///   Set to 'Overall Status...' by default.
        /// </summary>
        public string OverallStatus
        {
            get => overallStatus;
            
            set
            {
                overallStatus = value;
                OnPropertyChanged(nameof(OverallStatus));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the percent of the installing that has been completed.
        /// </summary>
        public double InstallationPercent
        {
            get => installationPercent;
            
            set
            {
                installationPercent = value;
                OnPropertyChanged(nameof(InstallationPercent));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the find rhino locations stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        public StateType RhinoLocationState
        {
            get => rhinoLocationState;
            
            set
            {
                rhinoLocationState = value;
                OnPropertyChanged(nameof(RhinoLocationState));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the file download stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        public StateType FileDownloadState
        {
            get => fileDownloadState;
            
            set
            {
                fileDownloadState = value;
                OnPropertyChanged(nameof(FileDownloadState));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the kill rhino stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        public StateType RhinoStoppingState
        {
            get => rhinoStoppingState;
            
            set
            {
                rhinoStoppingState = value;
                OnPropertyChanged(nameof(RhinoStoppingState));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Holds the state of the installer's stage. <br />
        ///   Used to know when to gray out the stage, and stop the timer for the stage.
        /// </summary>
        public StateType OverallState
        {
            get => overallState;
            
            set
            {
                // Store the new state before notifying, because ProgressBarIndeterminate reads
                // OverallState when the view asks for it.
                overallState = value;
                OnPropertyChanged(nameof(OverallState));
                // ProgressBarIndeterminate is computed from OverallState and has no setter of its
                // own. Without this extra notification the bar would stay indeterminate after the
                // overall stage starts.
                OnPropertyChanged(nameof(ProgressBarIndeterminate));
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Determines if the progress bar's state (value/indeterminate).
        /// </summary>
        /// <remarks>Used in the <see cref="BoolToIndeterminateConverter"/></remarks>
        public bool ProgressBarIndeterminate => OverallState == StateType.NotStarted;
        #endregion

        #region Methods

        //------------------------------------------------------------------------------------------
        /// <summary>
        ///   Shows a progress report of the installer in the status and state of its stage.
        /// </summary>
        internal void Report(PluginInstaller.Objects.ReportProgressArgs args)
        {
            // Completed takes priority over Failed, so args with both flags set count as
            // Completed. Args with neither flag set count as Started.
            var state = args.Completed ? StateType.Completed : args.Failed ? StateType.Failed : StateType.Started;
            // Stage names must match the reporter's strings exactly, since the switch compares
            // them case-sensitively. An unknown stage falls through with no effect and no error.
            switch (args.Stage)
            {
                case "Find Rhino Location":
                    RhinoLocationStatus = args.Message;
                    RhinoLocationState = state;
                    break;
                case "Download File List":
                    FileDownloadStatus = args.Message;
                    FileDownloadState = state;
                    break;
                case "Stop Rhino":
                    RhinoStoppingStatus = args.Message;
                    RhinoStoppingState = state;
                    break;
                // Only the overall stage moves the progress bar; Progress from the other stages is
                // ignored.
                case "Overall":
                    OverallStatus = args.Message;
                    OverallState = state;
                    // The value is copied as given, with no clamping. For example, a Progress of
                    // 0.5 shows as 0.5 on a bar whose range must match what the reporter sends.
                    InstallationPercent = args.Progress;
                    break;
            }
        }
        #endregion
    }
}
