using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using PluginUtilities;
using PluginUtilities.Objects;

namespace PluginInstaller.Objects
{
    /// <summary>
    ///   The command line of the installer: the first argument names its parameter file.
    /// </summary>
    public class StartupArguments
    {
        /// <summary>
        /// The value name under the installer's key that holds the arguments from
        /// SetTemporaryRegistryArgs until the next start.
        /// </summary>
        private const string TemporaryArgsValueName = "TemporaryStartupArgs";

        #region Constructor

        /// <summary>
        ///   Reads the command line; without arguments, takes back (and deletes) those kept across an installer update.
        /// </summary>
        public StartupArguments(string[] args)
        {
            // A start with no arguments is taken as the restart after an installer update.
            if (args == null || args.Length == 0)
            {
                args = TakeTemporaryRegistryArgs();
            }

            OriginalCommandLineArguments = args.ToList();
            // Surrounding quotes are trimmed from the path; with no argument at all, a new empty
            // temp file becomes the parameter file.
            ParameterFromFile = args.Length > 0 ? new ParameterFromFile(args[0].Trim('"')) : new ParameterFromFile();
        }

        #endregion

        #region Properties

        public ParameterFromFile ParameterFromFile { get; }

        public List<string> OriginalCommandLineArguments { get; }

        #endregion

        #region Methods

        /// <summary>
        ///   Writes the parameter file and returns its path.
        /// </summary>
        public string GetParameterFilePath()
        {
            // The file is rewritten on every call, so changes made to ParameterFromFile after
            // startup reach it.
            ParameterFromFile.WriteParameterFile();
            return ParameterFromFile.Path;
        }

        /// <summary>
        ///   Keeps the arguments in the registry across the MSI update; the next start without arguments takes them back.
        /// </summary>
        public static void SetTemporaryRegistryArgs(string[] args)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(RegistryUtility.PluginInstallerRegistryPath))
            {
                RegistryUtility.SerializeObject(key, TemporaryArgsValueName, args);
            }
        }

        private static string[] TakeTemporaryRegistryArgs()
        {
            // Opened writable (true) because the value is deleted after reading; the key is null
            // when the installer key does not exist.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(RegistryUtility.PluginInstallerRegistryPath, true))
            {
                var args = RegistryUtility.DeserializeObject(key, TemporaryArgsValueName, new string[0]);
                // Deleted at once so the arguments serve one start only; false means no error when
                // the value is already absent.
                key?.DeleteValue(TemporaryArgsValueName, false);
                return args;
            }
        }

        #endregion
    }
}
