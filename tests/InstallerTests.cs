using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using PluginInstaller.Helpers;
using PluginInstaller.InstallerTabViewModels;
using PluginInstaller.Objects;
using PluginUtilities;
using PluginUtilities.Objects;
using Xunit;

namespace PluginInstaller.Tests
{
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// The hash given to the item that unpacks to "hello"; DownloadFiles accepts this value and
        /// rejects "0123", so it is what the check compares against.
        /// </summary>
        private const string HelloMd5 = "5d41402abc4b2a76b9719d911017c592";
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes) gives each instance its own folder, so
        /// concurrent or leftover runs never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "InstallerTests_" + Guid.NewGuid().ToString("N"));
        private readonly StandInRhino rhino = new StandInRhino(7);
        private readonly RhinoVersionInfo rhino7 = new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_7_x64);
        /// <summary>
        /// Captured before any test changes the variable so Dispose can put it back; if it was
        /// unset, this is null and SetEnvironmentVariable with null removes it again.
        /// </summary>
        private readonly string previousDownloadServer = Environment.GetEnvironmentVariable("MW_DOWNLOAD_SERVER");

        public InstallerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MW_DOWNLOAD_SERVER", previousDownloadServer);
            rhino.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Creates any missing parent folders, then writes the text and returns the full path. The
        /// '/' separators in the callers' relative paths are accepted by the Windows file APIs.
        /// </summary>
        private string Write(string relativePath, string text)
        {
            var path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Serves the files under folder/server and points the installer at it. Callers dispose the
        /// server through using, while Dispose resets the variable.
        /// </summary>
        private StaticFileServer ServeDownloads()
        {
            var server = new StaticFileServer(Path.Combine(folder, "server"));
            Environment.SetEnvironmentVariable("MW_DOWNLOAD_SERVER", server.Url);
            return server;
        }

        /// <summary>
        /// The inner using closes the GZipStream before ToArray, which flushes the gzip footer into
        /// ms. ToArray still works after that close also disposes the MemoryStream.
        /// </summary>
        private static byte[] Gzip(string text)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    var data = Encoding.ASCII.GetBytes(text);
                    zip.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        #region Download server

        /// <summary>
        /// Lookup order: with neither folder on the server a WebException is thrown; the plain
        /// Plugin_A folder is used once it exists; the hashed folder wins once both exist. A backup
        /// Rhino version gives a fixed relative path instead of a server URL.
        /// </summary>
        [Fact]
        public void GetHttpBasePathTakesTheHashedFolderThenTheUnhashedOneElseFails()
        {
            using (var server = ServeDownloads())
            {
                Assert.Throws<WebException>(() => InstallerModel.GetHttpBasePath("Plugin_A", rhino7, null));

                Directory.CreateDirectory(Path.Combine(folder, "server", "Plugin_A", "Rhino7"));
                Assert.Equal(server.Url + "Plugin_A/Rhino7", InstallerModel.GetHttpBasePath("Plugin_A", rhino7, null));

                Directory.CreateDirectory(Path.Combine(folder, "server", "ac23969816aebe7b5b0bae43423c58f550c92263", "Rhino7"));
                Assert.Equal(server.Url + "ac23969816aebe7b5b0bae43423c58f550c92263/Rhino7", InstallerModel.GetHttpBasePath("Plugin_A", rhino7, null));

                Assert.Equal("MachiningPluginBackup/", InstallerModel.GetHttpBasePath("Plugin_A", new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_7_Backup_x64), null));
            }
        }

        /// <summary>
        /// The URLs are built from the variable alone, with no request made. The root gains a
        /// trailing slash, folder URLs end in '/' and the Rhino version folder (Plugin_A/Rhino8
        /// with Hashing.None) does not.
        /// </summary>
        [Fact]
        public void DownloadServerUnencryptedReadsDownloadServersUrls()
        {
            Environment.SetEnvironmentVariable("MW_DOWNLOAD_SERVER", "http://127.0.0.1:9/root");
            var dir = DownloadServer.CommunicationDirection.Download;
            Assert.Equal("http://127.0.0.1:9/root/", DownloadServerUnencrypted.GetRoot(dir));
            Assert.Equal("http://127.0.0.1:9/root/ac23969816aebe7b5b0bae43423c58f550c92263/", DownloadServerUnencrypted.GetSpecialVersion("Plugin_A", dir));
            Assert.Equal("http://127.0.0.1:9/root/Plugin_A/Rhino8", DownloadServerUnencrypted.GetRhinoVersionFolder("Plugin_A", 8, dir, DownloadServer.Hashing.None));
            Assert.Equal("http://127.0.0.1:9/root/PluginInstaller/", DownloadServerUnencrypted.GetRhinoInstallerFolder(dir));
            Assert.Equal("http://127.0.0.1:9/root/PluginInstaller/CurrentVersion.txt", DownloadServerUnencrypted.GetRhinoInstallerCurrentVersion(dir));
            Assert.Equal("http://127.0.0.1:9/root/PluginInstaller/PluginInstaller.msi", DownloadServerUnencrypted.GetRhinoInstallerCurrentMsi(dir));
            Assert.Equal("http://127.0.0.1:9/root/PluginInstaller/2.0/PluginInstaller.msi", DownloadServerUnencrypted.GetRhinoInstallerSpecificVersion("2.0", dir));
        }

        [Fact]
        public void FileListsComeFromALocalCopyFirstElseFromTheServer()
        {
            using (var server = ServeDownloads())
            {
                Write("server/Plugin_A/Rhino7/filelist.txt", "server list");
                Write("server/Plugin_A/Rhino7/filestodelete.txt", "a.dll\n\nb/*.tmp\n");
                var basePath = server.Url + "Plugin_A/Rhino7";
                var local = Path.Combine(folder, "local");

                Assert.Equal("server list", InstallerModel.GetFileList(local, rhino7, null, basePath));
                Assert.Equal(new[] { "a.dll", "b/*.tmp" }, InstallerModel.GetDeleteFileList(local, rhino7, null, basePath));

                Write("local/7.0/x64/filelist.txt", "local list");
                Write("local/7.0/x64/filestodelete.txt", "c.dll");
                Assert.Equal("local list", InstallerModel.GetFileList(local, rhino7, null, basePath));
                Assert.Equal(new[] { "c.dll" }, InstallerModel.GetDeleteFileList(local, rhino7, null, basePath));
            }
        }

        #endregion

        #region Install of the files

        [Fact]
        public void DownloadFilesWritesGzippedItemsChecksTheirHashAndDeletesListedFiles()
        {
            // CurrentDirectory is where DownloadFiles looks for UploadFileName, under the 7.0/x64
            // subfolder that the next lines create.
            var model = new InstallerModel { CurrentDirectory = Path.Combine(folder, "offline"), SelectedRhinoVersion = rhino7 };
            var reports = new List<ReportProgressArgs>();
            model.ProgressReported += (sender, args) => reports.Add(args);
            Rhino.RhinoBaseFolder = rhino.Folder;
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "offline", "7.0", "x64")).FullName, "a.gz"), Gzip("hello"));
            var old = Path.Combine(rhino.Folder, "old.tmp");
            File.WriteAllText(old, "old");
            var target = Path.Combine(rhino.Folder, "Plug-ins", "MachiningPlugin_A", "a.dll");
            // IsCompressed makes the file be gunzipped before it is written to FullPath, so the
            // target ends up holding "hello" and not the gzip bytes.
            var item = new FileItem { UploadFileName = "a.gz", RelativePath = "a.dll", FullPath = target, IsCompressed = true, ServerHashCode = HelloMd5 };

            model.DownloadFiles(new List<string> { "*.tmp" }, new List<FileItem> { item });

            Assert.Equal("hello", File.ReadAllText(target));
            Assert.False(File.Exists(old));
            // The last progress report must reach 100 once all items and deletions are done.
            Assert.Equal(100, reports.Last().Progress);

            item.ServerHashCode = "0123";
            // Assert.Throws requires exactly System.Exception, not a subclass, so the mismatch
            // must be raised as a plain Exception whose message starts with "CRC Failed".
            var error = Assert.Throws<Exception>(() => model.DownloadFiles(new List<string>(), new List<FileItem> { item }));
            Assert.StartsWith("CRC Failed", error.Message);
        }

        [Fact]
        public void CheckLocalFilesTellsMissingListMissingFilesAndComplete()
        {
            var offline = Path.Combine(folder, "offline");
            Assert.False(FileManager.CheckLocalFiles(offline, rhino7));

            Write("offline/7.0/x64/filelist.txt", "a.gz:1:a.dll:" + HelloMd5 + "\n");
            Assert.Null(FileManager.CheckLocalFiles(offline, rhino7));

            Write("offline/7.0/x64/a.gz", "packed");
            Assert.True(FileManager.CheckLocalFiles(offline, rhino7));
        }

        [Fact]
        public void BackupIsMadeOfChangedFilesAndReplacesTheOldOne()
        {
            var installed = Write("rhino/Plug-ins/MachiningPlugin_A/a.dll", "installed");
            var items = new List<FileItem>
            {
                new FileItem { FullPath = installed, RelativePath = "a.dll" },
                new FileItem { FullPath = Path.Combine(folder, "rhino", "missing.dll"), RelativePath = "missing.dll" }
            };
            var newBackup = FileManager.GetNewBackupFolder(Path.Combine(folder, "rhino"));
            var backup = FileManager.GetBackupFolder(Path.Combine(folder, "rhino"), "A");
            // A leftover file is written before the swap so the test can check that ReplaceBackup
            // does not carry it into the new backup.
            Write("rhino/MachiningPluginBackup/MachiningPlugin_A/stale.dll", "stale");

            FileManager.BackupChangedFiles(newBackup, items);
            FileManager.ReplaceBackup(backup, newBackup);

            Assert.False(File.Exists(installed));
            Assert.False(Directory.Exists(newBackup));
            // Inside the backup, the file sits under Plug-ins/MachiningPlugin, without the
            // plugin-name suffix that the installed folder had.
            Assert.Equal("installed", File.ReadAllText(Path.Combine(backup, "Plug-ins", "MachiningPlugin", "a.dll")));
            Assert.False(File.Exists(Path.Combine(backup, "stale.dll")));
        }

        [Fact]
        public void DeleteFilesTakesWildcardsFilesAndFolders()
        {
            Write("rhino/x.tmp", "");
            Write("rhino/y.tmp", "");
            Write("rhino/keep.dll", "");
            Write("rhino/gone.dll", "");
            Write("rhino/sub/inner.txt", "");

            FileManager.DeleteFiles(Path.Combine(folder, "rhino"), new List<string> { "*.tmp", "gone.dll", "sub", "absent.dll" });

            Assert.Equal(new[] { "keep.dll" }, Directory.GetFileSystemEntries(Path.Combine(folder, "rhino")).Select(Path.GetFileName));
        }

        [Fact]
        public void VersionInfoIsSplitIntoItsPartsAndMalformedOnesAreRejected()
        {
            FileManager.ExtractCoreVersionInfo("1.2.3.2301021530.abc123", out var coreVersion, out var coreDate, out var coreHash);
            Assert.Equal("1.2.3", coreVersion);
            Assert.Equal("abc123", coreHash);
            Assert.Equal(new DateTime(2023, 1, 2, 15, 30, 0, DateTimeKind.Utc), coreDate.ToUniversalTime());
            Assert.Throws<FormatException>(() => FileManager.ExtractCoreVersionInfo("1.2.3", out _, out _, out _));

            // Plugin strings have three fields: stamp, hash, job id. Null gives DateTime.MinValue
            // with empty strings, while two fields throw FormatException.
            FileManager.ExtractPluginVersionInfo("2301021530.def456.789", out var pluginDate, out var pluginHash, out var jobId);
            Assert.Equal(("def456", "789"), (pluginHash, jobId));
            Assert.Equal(coreDate, pluginDate);
            FileManager.ExtractPluginVersionInfo(null, out pluginDate, out pluginHash, out jobId);
            Assert.Equal((DateTime.MinValue, "", ""), (pluginDate, pluginHash, jobId));
            Assert.Throws<FormatException>(() => FileManager.ExtractPluginVersionInfo("2301021530.def456", out _, out _, out _));

            var core = Write("rhino/Plug-ins/MachiningPlugin/5axcore.dll", "");
            // The test assembly is copied over the empty 5axcore.dll so the file carries real
            // version information for GetCoreVersionInfo to read.
            File.Copy(typeof(FileManager).Assembly.Location, core, true);
            Assert.Equal(core, FileManager.GetCoreVersionInfo(Path.Combine(folder, "rhino"), "A", false).FileName);
        }

        [Fact]
        public void MergeConfigFilesAddsReplacesAndStripsInvalidEntries()
        {
            const string ns = "urn:schemas-microsoft-com:asm.v1";
            string Assembly(string name, string version) =>
                $"<dependentAssembly><assemblyIdentity name=\"{name}\" publicKeyToken=\"1\" culture=\"neutral\" /><bindingRedirect oldVersion=\"0.0.0.0-{version}\" newVersion=\"{version}\" /></dependentAssembly>";
            var source = Write("plugin.config", $"<configuration><configSections /><startup><supportedRuntime version=\"v4.0\" /></startup><runtime><assemblyBinding xmlns=\"{ns}\">"
                + Assembly("A", "2.0.0.0") + Assembly("B", "1.0.0.0") + Assembly("Microsoft.Web.WebView2.Core", "1.0.0.0") + "</assemblyBinding></runtime>"
                + "<appSettings><add key=\"a\" value=\"1\" /><add key=\"b\" value=\"2\" /></appSettings></configuration>");
            var target = Write("Rhino.exe.config", $"<configuration><runtime><assemblyBinding xmlns=\"{ns}\">"
                + Assembly("A", "1.0.0.0") + Assembly("RhinoCommon", "7.0.0.0") + "</assemblyBinding></runtime><appSettings><add key=\"x\" value=\"0\" /></appSettings></configuration>");

            ConfigFileMerger.MergeConfigFiles(source, target);
            ConfigFileMerger.MergeConfigFiles(source, target);

            var doc = new XmlDocument();
            doc.Load(target);
            var names = new XmlNamespaceManager(doc.NameTable);
            names.AddNamespace("b", ns);
            var assemblies = doc.SelectNodes("//b:assemblyIdentity", names).Cast<XmlElement>().Select(e => e.GetAttribute("name")).ToArray();
            Assert.Equal(new[] { "A", "B" }, assemblies);
            // SelectSingleNode returns the first bindingRedirect, which belongs to A, since A
            // comes first in the expected name order.
            Assert.Equal("2.0.0.0", ((XmlElement)doc.SelectSingleNode("//b:bindingRedirect", names)).GetAttribute("newVersion"));
            Assert.NotNull(doc.SelectSingleNode("/configuration/startup"));
            Assert.Null(doc.SelectSingleNode("/configuration/configSections"));
            Assert.False(ConfigFileMerger.ConfigFileHasInvalidEntries(target));
            Assert.Equal(new[] { "x", "a", "b" }, doc.SelectNodes("/configuration/appSettings/add").Cast<XmlElement>().Select(e => e.GetAttribute("key")));
        }

        [Fact]
        public void SettingsFilesAreCreatedOnceForAPlugin()
        {
            var parameters = Write("params.txt", "PPFPythonPath=/py\nMachineFolder=/machines\n");
            var args = new StartupArguments(new[] { parameters });
            var pluginName = "Plugin_" + Guid.NewGuid().ToString("N");
            var pluginFile = FileManager.GetPluginSpecificSettingsFile(pluginName, 7);
            var globalFile = FileManager.GetGlobalSettingsFile();
            // The global file may already belong to the user, so finally deletes it only if this
            // test created it.
            bool globalExisted = File.Exists(globalFile);
            try
            {
                InstallerModel.CreateNewSettingsFileIfNotExist(args, rhino7, pluginName);

                var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<DefaultGlobalSettingsPluginSpecific>(File.ReadAllText(pluginFile));
                Assert.Equal(pluginName, settings.PluginName);
                Assert.Equal("/py", settings.PythonPath);
                Assert.Equal("/machines", settings.MachineFolder);
                Assert.Equal(Path.Combine(rhino.Folder, "Plug-ins", "MachiningPlugin_" + pluginName, "PPFramework"), settings.PostFolder);
                Assert.True(File.Exists(globalFile));

                File.WriteAllText(pluginFile, "kept");
                InstallerModel.CreateNewSettingsFileIfNotExist(args, rhino7, pluginName);
                Assert.Equal("kept", File.ReadAllText(pluginFile));
            }
            finally
            {
                File.Delete(pluginFile);
                if (!globalExisted)
                {
                    File.Delete(globalFile);
                }
            }
        }

        [Fact]
        public void PluginIsRegisteredAndUnregisteredUnderTheRhinoKey()
        {
            var model = new InstallerModel { SelectedRhinoVersion = rhino7, SpecialVersion = "Plugin_A" };
            Rhino.RhinoBaseFolder = rhino.Folder;

            model.RegisterPlugin(rhino.Folder);

            var entryPath = rhino.KeyPath + @"\Plug-ins\724805d6-f04f-4453-ac48-a2b17822f213";
            using (var entry = StandInRhino.LocalMachine().OpenSubKey(entryPath))
            {
                Assert.Equal("Rhino Machining Plugin", entry.GetValue("Name"));
                Assert.Equal(Path.Combine(rhino.Folder, "Plug-ins", "MachiningPlugin_Plugin_A", "MachiningPlugin.rhp"), entry.GetValue("FileName"));
            }

            model.UnregisterPlugin(rhino7.LocalMachineKey);
            Assert.Null(StandInRhino.LocalMachine().OpenSubKey(entryPath));

            // A Rhino version without its key: nothing to register, and no crash
            new InstallerModel { SelectedRhinoVersion = new RhinoVersionInfo(RhinoVersionEnum.Rhinoceros_6_x64) }.RegisterPlugin(rhino.Folder);
        }

        #endregion

        #region Start

        [Fact]
        public void StartupArgumentsKeptForTheUpdateAreTakenBackOnce()
        {
            var parameters = Write("params.txt", "AutoClose=true");
            StartupArguments.SetTemporaryRegistryArgs(new[] { parameters });

            var restored = new StartupArguments(new string[0]);
            Assert.Equal(new[] { parameters }, restored.OriginalCommandLineArguments);
            Assert.True(restored.ParameterFromFile.AutoClose);

            var next = new StartupArguments(new string[0]);
            Assert.Empty(next.OriginalCommandLineArguments);
            Assert.False(next.ParameterFromFile.HasAutoClose);
            Assert.True(File.Exists(next.GetParameterFilePath()));
        }

        #endregion

        #region License server and tabs

        [Fact]
        public void PluginTokensAreCutFromTheTokenFile()
        {
            var first = new string('a', 30);
            var second = new string('b', 30);
            Assert.Equal(new[] { first, second }, LicenseServer.ExtractPluginTokens("v10mw" + first + second));
            Assert.Equal(new[] { first }, LicenseServer.ExtractPluginTokens("v10mw" + first + "short"));
            Assert.ThrowsAny<Exception>(() => LicenseServer.ExtractPluginTokens("v9" + first));
        }

        [Fact]
        public void ProxyIsSavedLoadedAndMadeOnlyWhenUsed()
        {
            var path = RegistryUtility.PluginInstallerRegistryPath + @"\Proxy";
            var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            try
            {
                var loadedDefaults = new ProxyTab();
                loadedDefaults.LoadFromRegistry();
                Assert.False(loadedDefaults.UseProxy);
                Assert.Null(loadedDefaults.GetProxy());

                new ProxyTab { UseProxy = true, Server = "127.0.0.1", Port = 3128, Username = "u", Password = "p" }.SaveToRegistry();
                var loaded = new ProxyTab();
                loaded.LoadFromRegistry();

                // The saved server and port come back as an http URI, and the user name and
                // password as NetworkCredential.
                var proxy = loaded.GetProxy();
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
                Assert.Equal("u", ((NetworkCredential)proxy.Credentials).UserName);
                Assert.Equal("p", ((NetworkCredential)proxy.Credentials).Password);
            }
            finally
            {
                hkcu.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void BinConverterPromptNeedsTheConverterInThePlugin()
        {
            var plugin = new PluginVersion { Name = "Plugin_A", RhinoVersion = 7 };
            Assert.False(MwConverterSetup.ShouldPromptSetPluginAsMwConverterDir(folder, plugin, out var message));
            Assert.Equal("Plugin does not contain BinConverter.exe", message);

            Write("binconverter.exe", "");
            Assert.True(MwConverterSetup.ShouldPromptSetPluginAsMwConverterDir(folder, plugin, out message));
            Assert.Contains("(Plugin_A, v7)", message);
        }

        [Fact]
        public void StatusTabShowsEachStageOfTheProgress()
        {
            var tab = new InstallerStatusTab();
            tab.Report(new ReportProgressArgs { Stage = "Find Rhino Location", Message = "Done", Completed = true });
            tab.Report(new ReportProgressArgs { Stage = "Download File List", Message = "Failed", Failed = true });
            tab.Report(new ReportProgressArgs { Stage = "Overall", Message = "a.dll", Progress = 40 });

            Assert.Equal(("Done", InstallerStatusTab.StateType.Completed), (tab.RhinoLocationStatus, tab.RhinoLocationState));
            Assert.Equal(("Failed", InstallerStatusTab.StateType.Failed), (tab.FileDownloadStatus, tab.FileDownloadState));
            Assert.Equal(InstallerStatusTab.StateType.NotStarted, tab.RhinoStoppingState);
            Assert.Equal(("a.dll", InstallerStatusTab.StateType.Started, 40d), (tab.OverallStatus, tab.OverallState, tab.InstallationPercent));
            Assert.False(tab.ProgressBarIndeterminate);
        }

        #endregion
    }
}
