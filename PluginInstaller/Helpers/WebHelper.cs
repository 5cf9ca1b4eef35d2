/*
 * Builds web clients with a five-minute request timeout and an optional proxy. It uses them to
 * fetch the installer's version text or the installer file from addresses supplied by
 * DownloadServerUnencrypted. Every download method gets its client from GetWebClient, usually with
 * a proxy made by CreateWebProxy. The download methods log and rethrow any failure, so callers
 * must handle the exception. CopyInstaller copies the running assembly into a Rhino app-data
 * folder and only logs its own failures.
 */
using PluginInstaller.Objects;
using PluginUtilities;
using static PluginUtilities.DownloadServer;
using PluginUtilities.Objects;
using MwLoggingService;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;

namespace PluginInstaller.Helpers
{
    static class WebHelper
    {
        /// <summary>
        /// Logger named after the declaring type, shared by every method here.
        /// </summary>
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A null proxy leaves the client's default proxy in place. A non-null one replaces it for
        /// every request this client makes.
        /// </summary>
        internal static WebClient GetWebClient(WebProxy proxy)
        {
            var client = new TimeoutWebClient();
            if (proxy != null)
                client.Proxy = proxy;
            return client;
        }

        /// <summary>
        /// WebClient has no timeout property, so the timeout is set on each request the client
        /// creates.
        /// </summary>
        class TimeoutWebClient : WebClient
        {
            /// <summary>
            /// Overriding the get web request method to change timeout
            /// </summary>
            /// <param name="address"></param>
            /// <returns></returns>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest web = base.GetWebRequest(address);
                // Five minutes is 300000 milliseconds. It applies to each request separately, not
                // to a whole sequence of calls.
                web.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
                return web;
            }
        }

        /// <summary>
        /// Copies the current executing installer assembly into ProgramData folder for further use in silent update
        /// </summary>
        /// <param name="rhinoVersionInfo"></param>
        [Obsolete("Not needed in new version")]
        internal static void CopyInstaller(RhinoVersionInfo rhinoVersionInfo)
        {
            log.Debug("Copy the PluginInstaller to the ProgramData directory...");
            // The full path of the running installer's own file, used as the copy source.
            var currentInstallerPath = Assembly.GetExecutingAssembly().Location;
            var targetPath = Path.Combine(Rhino.GetSpecificAppDataRhinoFolder(rhinoVersionInfo), "PluginInstaller.exe");
            log.Debug("Source: " + currentInstallerPath);
            log.Debug("Target: " + targetPath);

            try
            {
                // Plain string comparison: the same file spelled with different case or a relative
                // form counts as different, and the copy is attempted.
                if (currentInstallerPath == targetPath)
                    log.Debug("Source and target are equal, no need to copy.");
                else
                {
                    // The true argument overwrites an existing installer at the target.
                    File.Copy(currentInstallerPath, targetPath, true);
                    log.Debug("Copied the current PluginInstaller successfully!");
                }
            }
            catch(Exception ex)
            {
                // Failures are only logged, so the caller continues as if the copy had happened.
                log.Debug("Could not copy the the current PluginInstaller:");
                log.Debug(ex.Message);
            }
        }

        /// <summary>
        /// Downloads latest installer version from server.
        /// </summary>
        /// <returns>Latest installer version</returns>
        internal static string DownloadLatestInstallerVersion(WebProxy proxy)
        {
            try
            {
                var location = DownloadServerUnencrypted.GetRhinoInstallerCurrentVersion(CommunicationDirection.Download);

                var client = GetWebClient(proxy);

                var data = client.DownloadData(location);

                // Bytes outside ASCII decode as '?'. Nothing is trimmed, so a trailing newline
                // from the server stays in the returned version.
                return Encoding.ASCII.GetString(data);
            }
            catch (Exception exc)
            {
                log.Error("Failed to Get Latest Installer Version", exc);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Downloads latest installer from server.
        /// </summary>
        /// <returns>Path to the downloaded installer</returns>
        internal static string DownloadLatestInstaller(WebProxy proxy)
        {
            try
            {
                var client = GetWebClient(proxy);
                // GetTempFileName creates an empty file to reserve a name. It is deleted and
                // ".msi" is appended, so a temp name ending in tmpAB12.tmp becomes
                // tmpAB12.tmp.msi, which DownloadFile then creates.
                var tempFileLocation = Path.GetTempFileName();
                File.Delete(tempFileLocation);
                tempFileLocation += ".msi";

                var location = DownloadServerUnencrypted.GetRhinoInstallerCurrentMsi(CommunicationDirection.Download);
                log.Debug("Download new installer from \"" + location + "\"");
                // The downloaded file is left in the temp folder, and the caller receives its path
                // and is responsible for it.
                client.DownloadFile(location, tempFileLocation);
                return tempFileLocation;
            }
            catch (Exception exc)
            {
                log.Error("Failed to Download Latest Installer", exc);
                throw;
            }
        }

        /// <summary>
        /// Downloads latest installer version from server.
        /// </summary>
        /// <returns>Latest installer version</returns>
        [Obsolete("This retrieves the old, SpecialVersion specific version of the installer")]
        internal static string DownloadLatestInstallerVersion(WebProxy proxy, bool isSilentMode, string specialVersionName)
        {
            // Only the successful path returns this value, because every failure rethrows.
            var latestInstallerVersion = string.Empty;

            try
            {

                var client = GetWebClient(proxy);

                // The version file name is appended directly to the returned base address.
                var address = DownloadServerUnencrypted.GetSpecialVersion(specialVersionName, CommunicationDirection.Download, Hashing.None) + "plugininstaller_version.txt";

                var data = client.DownloadData(address);

                latestInstallerVersion = Encoding.ASCII.GetString(data);
            }
            catch (Exception exc)
            {
                log.Error("Failed to Download Latest Installer Version", exc);
                throw;
            }

            return latestInstallerVersion;
        }

        /// <summary>
        /// Downloads latest installer from server.
        /// </summary>
        /// <returns>Path to the downloaded installer</returns>
        [Obsolete("This retrieves the old, SpecialVersion specific version of the installer")]
        internal static string DownloadLatestInstaller(WebProxy proxy, bool isSilentMode, string specialVersionName)
        {
            var latestInstaller = string.Empty;

            try
            {
                var client = GetWebClient(proxy);

                latestInstaller = Path.GetTempFileName();
                File.Delete(latestInstaller);
                // Same temp-name handling as the MSI download, but with ".exe" appended.
                latestInstaller += ".exe";
                string address = DownloadServerUnencrypted.GetSpecialVersion(specialVersionName, CommunicationDirection.Download, Hashing.Sha1) + "PluginInstaller.exe";

                log.Debug("Download new installer from \"" + address + "\"");
                client.DownloadFile(address, latestInstaller);
            }
            catch (Exception exc)
            {
                log.Error("Failed to Download Latest Installer", exc);
                throw;
            }

            return latestInstaller;
        }

        /// <summary>
        /// Creates the web proxy.
        /// </summary>
        /// <param name="proxySettings">Proxy settings</param>
        /// <returns>Web proxy</returns>
        internal static WebProxy CreateWebProxy(ProxySettings proxySettings)
        {
            // Server and port come directly from the settings and are not validated here.
            var webProxy = new WebProxy(proxySettings.Server, proxySettings.Port);

            // Credentials are set when either field is non-empty. A user name with an empty
            // password still yields a credential with an empty password. If both are empty, the
            // proxy is left without credentials.
            if (!string.IsNullOrEmpty(proxySettings.UserName) || !string.IsNullOrEmpty(proxySettings.Password))
            {
                webProxy.Credentials = new NetworkCredential(proxySettings.UserName, proxySettings.Password);
            }

            return webProxy;
        }
    }
}
