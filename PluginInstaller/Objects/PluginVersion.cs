using System;

namespace PluginInstaller.Objects
{
    /// <summary>
    ///   One plugin build for one Rhino version, as the license server lists it, with what is installed locally.
    /// </summary>
    public class PluginVersion
    {
        #region Server

        /// <summary>
        /// Properties in the Server region come from the license server's listing; those in the
        /// Local region describe the install and backup found on this machine.
        /// </summary>
        public string Name { get; set; }
        public int RhinoVersion { get; set; }
        public string InstallerLink { get; set; }
        public string JobID { get; set; }
        public DateTime LastLogin { get; set; }
        public DateTime LastUpdated { get; set; }
        public string PluginInstallerSVNRevision { get; set; }
        public string SourceControlRevision { get; set; }

        #endregion

        #region Local

        public string LocalCoreHash { get; set; }
        public DateTime LocalCoreDate { get; set; }
        public string LocalCoreVersion { get; set; }
        public string LocalPluginHash { get; set; }
        public DateTime LocalPluginDate { get; set; }
        public bool HasBackup { get; set; }
        public bool IsLatestVersion { get; set; }

        #endregion
    }
}
