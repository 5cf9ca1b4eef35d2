/*
 * Checks the utility library piece by piece: parameter files, the colon-separated file list read
 * by GetFileItems, Rhino installs found through a StandInRhino, the .NET release check, JSON and
 * BSON serialization, serialized registry values and the encrypted download URLs built from
 * MW_DOWNLOAD_SERVER. Each instance gets its own temporary folder, made in the constructor and
 * deleted with its contents in Dispose. Tests that change the registry or the environment undo it
 * in finally or through a disposable helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using PluginUtilities;
using PluginUtilities.Objects;
using PluginUtilities.Serialization;
using Xunit;

namespace PluginInstaller.Tests
{
    public class PluginUtilitiesTests : IDisposable
    {
        /// <summary>
        /// GetFileItems must report this hash for the file below whose content is the text hello.
        /// </summary>
        private const string HelloMd5 = "5d41402abc4b2a76b9719d911017c592";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PluginUtilitiesTests_" + Guid.NewGuid().ToString("N"));

        public PluginUtilitiesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ParameterFileIsWrittenAndReadBack()
        {
            // Only three settings are set, so only their Has flags should come back true;
            // AutoClose stays unset to check that HasAutoClose is false.
            var written = new ParameterFromFile { SelectionMode = 7, SpecialVersion = "Plugin_A", SilentMode = true };
            // WriteParameterFile chooses Path itself, not the test folder, so the test deletes
            // that file at its end.
            written.WriteParameterFile();

            var read = new ParameterFromFile(written.Path);
            Assert.Equal(7, read.SelectionMode);
            Assert.Equal("Plugin_A", read.SpecialVersion);
            Assert.True(read.SilentMode && read.HasSilentMode && read.HasSelectionMode && read.HasSpecialVersion);
            Assert.False(read.HasAutoClose);
            Assert.Equal(written.ToString(), read.ToString());
            File.Delete(written.Path);
        }

        [Fact]
        public void ParameterFileIgnoresUnknownNamesBadValuesAndLinesWithoutName()
        {
            var path = Path.Combine(folder, "params.txt");
            // Each line probes one rule: an unknown name, a bool and an int that don't parse, an
            // empty name, a line with no equals sign, and a value that contains equals signs. Only
            // the last line is kept.
            File.WriteAllLines(path, new[] { "Unknown=1", "AutoClose=maybe", "SelectionMode=x", "=Plugin", "no equals sign", "PluginName=a=b" });

            var read = new ParameterFromFile(path);
            Assert.False(read.HasAutoClose);
            Assert.False(read.HasSelectionMode);
            Assert.Equal(path, read.Path);
            // The line is split at the first equals sign only, so PluginName=a=b gives the value
            // a=b.
            Assert.Equal("a=b", read.PluginName);
            // ToString writes only the accepted setting as name=value followed by
            // Environment.NewLine; the rejected lines leave no trace.
            Assert.Equal("PluginName=a=b" + Environment.NewLine, read.ToString());
        }

        [Fact]
        public void GetFileItemsReadsTheListAndFillsTheLocalHash()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "a.dll"), "hello");

            // Each line holds four colon-separated fields: upload name, compressed flag (1 or 0),
            // path relative to the folder, and hash. The trailing newline yields no third item.
            // a.dll exists and is hashed, while b.dll is never created, so its local hash stays
            // null.
            var items = Utility.GetFileItems(folder, "a.gz:1:sub/a.dll:" + HelloMd5 + "\nb.bin:0:b.dll:0123\n");

            Assert.Equal(2, items.Count);
            var a = items[0];
            Assert.Equal("a.gz", a.UploadFileName);
            Assert.True(a.IsCompressed);
            // The relative path is combined as written, forward slash included.
            Assert.Equal(Path.Combine(folder, "sub/a.dll"), a.FullPath);
            Assert.Equal(HelloMd5, a.LocalHashCode);
            Assert.False(items[1].IsCompressed);
            Assert.Null(items[1].LocalHashCode);
        }

        [Theory]
        [InlineData("a.gz:1:a.dll")]
        [InlineData("a.gz:1:a.dll:hash:extra")]
        [InlineData("a.gz:1:../outside.dll:hash")]
        public void GetFileItemsRejectsAWrongFieldCountAndPathsOutsideTheFolder(string line)
        {
            // Three fields and five fields both break the four-field format, and ../ would resolve
            // outside the folder. Each case must raise FormatException rather than yield an item.
            Assert.Throws<FormatException>(() => Utility.GetFileItems(folder, line));
        }

        [Fact]
        public void GetRhinoInstallationsFindsAStandInRhinoAndItsBackup()
        {
            // withBackup adds a MachiningPluginBackup folder next to Plug-ins, and the search is
            // expected to report it as a second, backup installation after the main one.
            using (var rhino = new StandInRhino(7, withBackup: true))
            {
                var found = Rhino.GetRhinoInstallations();
                Assert.Equal(new[] { RhinoVersionEnum.Rhinoceros_7_x64, RhinoVersionEnum.Rhinoceros_7_Backup_x64 }, found.Select(r => r.RhinoVersionEnum).ToArray());
                Assert.Equal(rhino.Folder, found[0].GetRhinoPath());
                Assert.Equal("7.0", found[0].Version);
                Assert.Equal("x64", found[0].Platform);
                Assert.False(found[0].SupportEnded);
                // The backup uses the same app data folder as Rhino 7 itself.
                Assert.Equal(AppDataUtils.GetSpecificRhinoFolder(7), Rhino.GetSpecificAppDataRhinoFolder(found[1]));
            }
        }

        [Fact]
        public void GetRhinoInstallationsThrowsWhenNoInstallFolderExists()
        {
            using (var rhino = new StandInRhino(6))
            {
                // The registry key now points at a folder that is gone, so the search finds no
                // installation and throws.
                Directory.Delete(rhino.Folder, true);
                // Assert.Throws matches the exact type, so this must be a plain Exception, not a
                // subclass.
                var error = Assert.Throws<Exception>(() => Rhino.GetRhinoInstallations());
                Assert.Equal("Could not find any Rhino installation.", error.Message);
                // Recreated so that Dispose can delete it; Directory.Delete throws when the folder
                // is missing.
                Directory.CreateDirectory(rhino.Folder);
            }
        }

        [Fact]
        public void CheckNETFramework472ComparesTheReleaseValue()
        {
            const string path = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            try
            {
                using (var key = hklm32.CreateSubKey(path))
                {
                    // The check accepts 461808 and rejects the value one below it, so the boundary
                    // sits exactly at 461808.
                    key.SetValue("Release", 461808, RegistryValueKind.DWord);
                    Assert.True(Utility.CheckNETFramework472());
                    key.SetValue("Release", 461807, RegistryValueKind.DWord);
                    Assert.False(Utility.CheckNETFramework472());
                }
            }
            finally
            {
                // false keeps DeleteSubKeyTree from throwing if the tree is already gone.
                hklm32.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false);
            }
        }

        /// <summary>
        /// One string, one enum and one list, so a single round trip covers all three kinds of
        /// member.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public RhinoVersionEnum Version { get; set; }
            public List<int> Numbers { get; set; }
        }

        [Fact]
        public void MwSerializerBaseRoundTripsJsonAndBson()
        {
            var serializer = new MwSerializerBase();
            var sample = new Sample { Name = "n", Version = RhinoVersionEnum.Rhinoceros_8_x64, Numbers = new List<int> { 1, 2 } };

            var json = serializer.SerializeText(sample, TextSerializationMethod.Json);
            // The enum is written by name as a quoted string, not as its number.
            Assert.Contains("\"Rhinoceros_8_x64\"", json);
            var fromJson = serializer.DeserializeText<Sample>(json, TextSerializationMethod.Json);
            var fromBson = serializer.DeserializeBinary<Sample>(serializer.SerializeBinary(sample, BinarySerializationMethod.Bson), BinarySerializationMethod.Bson);

            foreach (var copy in new[] { fromJson, fromBson })
            {
                Assert.Equal("n", copy.Name);
                Assert.Equal(RhinoVersionEnum.Rhinoceros_8_x64, copy.Version);
                Assert.Equal(new[] { 1, 2 }, copy.Numbers);
            }

            // A top-level list is read back both as List<Sample> and, through the Type overload,
            // as Sample[], with two elements each way.
            var list = serializer.SerializeBinary(new List<Sample> { sample, sample }, BinarySerializationMethod.Bson);
            Assert.Equal(2, serializer.DeserializeBinary<List<Sample>>(list, BinarySerializationMethod.Bson).Count);
            Assert.Equal(2, ((Sample[])serializer.DeserializeBinary(list, typeof(Sample[]), BinarySerializationMethod.Bson)).Length);
        }

        [Fact]
        public void RegistryUtilityRoundTripsSerializedValuesAndFallsBackToTheDefault()
        {
            // A Guid in the path gives each run its own key, which finally deletes together with
            // everything below it.
            var path = @"SOFTWARE\MWRhinoTests\" + Guid.NewGuid().ToString("N");
            var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            try
            {
                using (var key = hkcu.CreateSubKey(path))
                {
                    RegistryUtility.SerializeObject(key, "Flag", false);
                    RegistryUtility.SerializeObject(key, "Text", "value");
                    key.SetValue("Plain", "plain text");

                    // SerializeObject does not store a plain registry string, even when the value
                    // is a string.
                    Assert.NotEqual(RegistryValueKind.String, key.GetValueKind("Text"));
                    Assert.False(RegistryUtility.DeserializeObject(key, "Flag", true));
                    Assert.Equal("value", RegistryUtility.DeserializeObject(key, "Text", "default"));
                    Assert.Equal(5, RegistryUtility.DeserializeObject(key, "Missing", 5));
                    // Text holds a serialized string, so asking for an int there falls back to the
                    // default 5, just as a missing name does.
                    Assert.Equal(5, RegistryUtility.DeserializeObject(key, "Text", 5));
                    Assert.Equal("plain text", RegistryUtility.DeserializeString(key, "Plain", "default"));
                    Assert.Equal("default", RegistryUtility.DeserializeString(key, "Missing", "default"));
                }
                // A path that doesn't exist gives null rather than an exception.
                Assert.NotNull(RegistryUtility.OpenSubKey(path));
                Assert.Null(RegistryUtility.OpenSubKey(path + @"\missing"));
            }
            finally
            {
                hkcu.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void DownloadServerUrlsDecryptToTheLayoutUnderMwDownloadServer()
        {
            const string key = "<DECRYPTION_KEY>";
            var dir = DownloadServer.CommunicationDirection.Download;
            // The old value is kept so finally can restore it; restoring null removes the variable
            // again if it was absent.
            var previous = Environment.GetEnvironmentVariable("MW_DOWNLOAD_SERVER");
            Environment.SetEnvironmentVariable("MW_DOWNLOAD_SERVER", "http://127.0.0.1:9999/files");
            try
            {
                // The base URL comes back with a trailing slash added to the value set above.
                const string root = "http://127.0.0.1:9999/files/";
                Assert.Equal(root, Encryption.DecryptString(DownloadServer.GetRoot_Protected(dir), key));
                Assert.Equal(root + "Plugin_A/", Encryption.DecryptString(DownloadServer.GetSpecialVersion_Protected("Plugin_A", dir, DownloadServer.Hashing.None), key));
                var hashed = root + "ac23969816aebe7b5b0bae43423c58f550c92263/";
                // Hashed and Sha1 give the same folder name, while None and UnHashed keep Plugin_A
                // as it is.
                Assert.Equal(hashed, Encryption.DecryptString(DownloadServer.GetSpecialVersion_Protected("Plugin_A", dir, DownloadServer.Hashing.Hashed), key));
                Assert.Equal(hashed, Encryption.DecryptString(DownloadServer.GetSpecialVersion_Protected("Plugin_A", dir, DownloadServer.Hashing.Sha1), key));
                // The version folder is Rhino plus the major version, with no trailing slash.
                Assert.Equal(root + "Plugin_A/Rhino7", Encryption.DecryptString(DownloadServer.GetRhinoVersionFolder_Protected("Plugin_A", 7, DownloadServer.CommunicationDirection.PluginInstallerToClient, DownloadServer.Hashing.UnHashed), key));
                Assert.Equal(root + "PluginInstaller/", Encryption.DecryptString(DownloadServer.GetRhinoInstallerFolder_Protected(dir), key));
                Assert.Equal(root + "PluginInstaller/CurrentVersion.txt", Encryption.DecryptString(DownloadServer.GetRhinoInstallerCurrentVersion_Protected(dir), key));
                Assert.Equal(root + "PluginInstaller/PluginInstaller.msi", Encryption.DecryptString(DownloadServer.GetRhinoInstallerCurrentMsi_Protected(dir), key));
                Assert.Equal(root + "PluginInstaller/1.2.3/PluginInstaller.msi", Encryption.DecryptString(DownloadServer.GetRhinoInstallerSpecificVersion_Protected("1.2.3", dir), key));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MW_DOWNLOAD_SERVER", previous);
            }
        }
    }
}
