using System;

namespace PluginInstaller.Objects
{
    /// <summary>
    ///   Progress of one stage of an installation.
    /// </summary>
    public class ReportProgressArgs : EventArgs
    {
        public string Stage { get; set; }
        public string Message { get; set; }
        public double Progress { get; set; }
        /// <summary>
        /// Completed and Failed are separate flags, so a stage can report either, both or neither.
        /// </summary>
        public bool Completed { get; set; }
        public bool Failed { get; set; }
    }
}
