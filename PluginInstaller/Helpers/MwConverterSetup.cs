using MwLoggingService;
using PluginInstaller.Objects;
using PluginUtilities.Objects;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace PluginInstaller.Helpers
{
    public static class MwConverterSetup
    {
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These values mirror MessageBoxResult, so the dialog result can be cast straight to this
        /// enum: Yes sets up, No never asks again, Cancel asks again later.
        /// </summary>
        public enum PromptResult
        {
            SetUpNow = (int)MessageBoxResult.Yes, // 6
            DisableNotifications = (int)MessageBoxResult.No, // 7
            DoNothing = (int)MessageBoxResult.Cancel // 2
        }

        public const string BinConverterEnvironmentVarName = "MW_BINCONVERTER_DIR";
        public const string BinConverterConfirmedEnvironmentVarName = "MW_BINCONVERTER_CONFIRMED";

        /// <summary>
        /// Only whether this variable exists is checked, never its text. Deleting the variable
        /// brings the prompt back.
        /// </summary>
        public const string BinConverterConfirmedString = "MW_BINCONVERTER_DIR Confirmed. Delete this var to reprompt.";

        /// <summary>
        /// Main public function that will check if the setup is needed, check for the internal user role, prompt, and act on prompt
        /// </summary>
        public async static void PromptSetPluginAsMwConverterDir(string rhinoBaseFolder, PluginVersion plugin)
        {
            // Being async void, this method returns to the caller at the first await. Callers can
            // neither wait for the prompt nor observe its exceptions.
            log.Debug("Checking whether to set up MwConverter.");

            // This block performs the typical check to see if setting up an MwConverter is needed for this plugin, and also that its an internal user.
            if (await LicenseServer.IsUserInternal())
            {
                string pluginFolder = FileManager.GetMachiningPluginFolder(rhinoBaseFolder, plugin.Name);

                if (ShouldPromptSetPluginAsMwConverterDir(pluginFolder, plugin, out var message))
                {
                    // This block displays the prompt and changes the actual system variables according to the decision.
                    PromptResult mbresult = PromptResult.DoNothing;
                    // MessageBox has to run on the UI thread. Dispatcher.Invoke blocks until the
                    // dialog closes, so mbresult already holds the user's answer when
                    // InterpretDialogResult runs.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        mbresult = (PromptResult)MessageBox.Show(message,
                            "Set up Bin Converter?",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question);
                    });

                    InterpretDialogResult(pluginFolder, mbresult);
                }
            }
        }

        /// <summary>
        /// Determines whether to prompt the user if they would like to set up the MwConverter now.
        /// </summary>
        /// <param name="pluginFolder">The folder of the target plugin.</param>
        /// <param name="message">An output string explaining the reason for the plugin's response.</param>
        /// <returns>True - if a prompt should show. False - if we can skip this.</returns>
        internal static bool ShouldPromptSetPluginAsMwConverterDir(string pluginFolder, PluginVersion plugin, out string message)
        {
            // We have to have a file to display the prompt.
            if (!File.Exists(Path.Combine(pluginFolder, "binconverter.exe")))
            {
                // Without binconverter.exe in the plugin folder there is nothing to point the
                // variable at, so no prompt is shown.
                message = "Plugin does not contain BinConverter.exe";
                log.Trace(message);
                log.Trace("Expected in: " + Path.Combine(pluginFolder, "binconverter.exe"));
                return false;
            }

            // Both variables are read from the Machine scope, the same scope InterpretDialogResult
            // writes to. User and process values are not considered.
            string mwBinConverter = Environment.GetEnvironmentVariable(BinConverterEnvironmentVarName,
                    EnvironmentVariableTarget.Machine);
            string confirmedBinConverter = Environment.GetEnvironmentVariable(BinConverterConfirmedEnvironmentVarName,
                EnvironmentVariableTarget.Machine);

            // Set MwBinConverterDir already exists -- we don't want to prompt if the binconverter variable is already set
            // This is checked before the other confirmed conditions since if the variable is directly deleted after being set,
            // we still should not show the prompt
            bool differentMwBinConverterExists = (mwBinConverter != null);

            // "confirmed" is already set
            if (confirmedBinConverter != null)
            {
                // The confirmed marker is checked before anything else. Once Yes or No has set it,
                // the prompt never returns, even if the directory variable is later deleted.
                message = "Binconverter is already set up";
                log.Trace(message);
                return false;
            }

            // An existing directory variable only changes the wording. The user is still asked
            // whether to repoint it at this plugin.
            if (differentMwBinConverterExists)
            {
                message = $"It looks like you already have the Bin Converter environment variable set up to allow bin and 3dm file downgrading. " +
                    $"However, would you like to change this to instead use this plugin version ({plugin.Name}, v{plugin.RhinoVersion}) instead? "
                    + "You will need to make sure to keep this plugin version up to date for the downgrading to function. \n\n"
                    + $"Yes - set this up using this plugin's binconverter\n" +
                    $"No - don't change anything and never ask again\n" +
                    $"Cancel - don't set this up now, but ask again later\n";
            }
            else
            {
                message = $"You have not set up the Bin Converter environment variable yet to allow bin and 3dm file downgrading. " +
                    $"Would you like to set this up now using this plugin version ({plugin.Name}, v{plugin.RhinoVersion})? "
                    + "You will need to make sure to keep this plugin version up to date for the downgrading to function. \n\n"
                    + $"Yes - set this up using this plugin's binconverter\n" +
                    $"No - don't set this up and never ask again\n" +
                    $"Cancel - don't set this up now, but ask again later\n";
            }

            log.Trace("A prompt to set up should appear");
            return true;
        }

        /// <summary>
        /// Performs the correct action based on the prompt result. Sets the environment variables accordingly.
        /// </summary>
        /// <param name="pluginFolder">The plugin folder to write as the bin converter directory if the user selects this.</param>
        /// <param name="result">The result of the dialog prompt.</param>
        internal static void InterpretDialogResult(string pluginFolder, PromptResult result)
        {
            // Writing Machine-scope variables needs administrator rights. Without them
            // SetEnvironmentVariable throws out of this method.
            switch (result)
            {
                case PromptResult.DoNothing:
                    return;
                // No only sets the marker and leaves any existing directory variable untouched.
                case PromptResult.DisableNotifications:
                    Environment.SetEnvironmentVariable(BinConverterConfirmedEnvironmentVarName,
                        BinConverterConfirmedString,
                        EnvironmentVariableTarget.Machine);
                    return;
                // The directory is written before the confirmed marker. If setting the marker
                // fails, the prompt still appears on the next run.
                case PromptResult.SetUpNow:
                    Environment.SetEnvironmentVariable(BinConverterEnvironmentVarName,
                        pluginFolder,
                        EnvironmentVariableTarget.Machine);
                    Environment.SetEnvironmentVariable(BinConverterConfirmedEnvironmentVarName,
                        BinConverterConfirmedString,
                        EnvironmentVariableTarget.Machine);
                    return;
                // Any other value is handled like Cancel.
                default:
                    return;
            }
        }
    }
}
