/*
 * Replaces a file or folder under a base folder with a symbolic link to the same name under an
 * application data path, moving any existing content there first. CreateSymbolicFolder and
 * CreateSymbolicFile follow the same sequence: move or merge real content into the target, delete
 * an existing link at the origin, make sure the base folder exists, create the link through the
 * Win32 CreateSymbolicLink function, then check the result with IsSymbolic. A link that could not
 * be created is only logged at trace level; neither method throws for it.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using MwLoggingService;

using PluginUtilities.Objects;

namespace PluginUtilities {
    public static class SymbolicLinks {
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the reason for a failure right after
        /// the call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CreateSymbolicLink(string? lpSymlinkFileName, string? lpTargetFileName, SymbolicLink dwFlags);

        /// <summary>
        /// Returns true when an existing file or directory carries the ReparsePoint attribute,
        /// which any reparse point has, not only symbolic links; a path that does not exist gives
        /// false.
        /// </summary>
        public static bool IsSymbolic(string path) {
            if (File.Exists(path)) {
                FileInfo file = new(path);
                return file.Attributes.HasFlag(FileAttributes.ReparsePoint);
            }
            if (Directory.Exists(path)) {
                DirectoryInfo directory = new(path);
                return directory.Attributes.HasFlag(FileAttributes.ReparsePoint);
            }

            return false;
        }

        public static void CreateSymbolicFolder(string baseFolder, string appDataPath, string folderName) {
            string origin = Path.Combine(baseFolder, folderName);
            string target = Path.Combine(appDataPath, folderName);

            if (!IsSymbolic(origin)) {
                if (Directory.Exists(origin)) {
                    // When both folders exist, every file under origin is copied into target,
                    // overwriting files with the same name, and origin is then deleted. Only files
                    // are copied, so empty subfolders are not carried over. For example,
                    // C:\R\Plug-ins\a\b.dll goes to D:\A\Plug-ins\a\b.dll through the path string
                    // replacement.
                    if (Directory.Exists(target)) {
                        foreach (string file in Directory.GetFiles(origin, "*.*", SearchOption.AllDirectories)) {
                            FileInfo sourceFileInfo = new(file);
                            FileInfo targetFileInfo = new(file.Replace(origin, target));

                            Directory.CreateDirectory(targetFileInfo.DirectoryName);
                            File.Copy(sourceFileInfo.FullName, targetFileInfo.FullName, overwrite: true);
                        }

                        Directory.Delete(origin, recursive: true);
                    }
                    else {
                        // With no target yet, the whole folder is moved in one step.
                        Directory.Move(origin, target);
                    }
                }

                if (!Directory.Exists(target)) {
                    Directory.CreateDirectory(target);
                }
            }
            else {
                // An existing link is removed so that a new one can be created at the same path.
                Directory.Delete(origin);
            }

            if (!Directory.Exists(baseFolder)) {
                Directory.CreateDirectory(baseFolder);
            }

            // Creating the link fails if origin still exists, which is why it was moved or deleted
            // above. The error code is read immediately, before other calls can overwrite it.
            bool linkSucceeded = CreateSymbolicLink(origin, target, SymbolicLink.Directory);
            int errorCode = Marshal.GetLastWin32Error();

            if (!IsSymbolic(origin)) {
                log.Trace("Creating symbolic link...");
                log.Trace("Origin: " + origin);
                log.Trace("Target: " + target);
                log.Trace($"Returned {linkSucceeded}, ErrorCode is {errorCode}");
                log.Trace(origin + " is NOT a symbolic link!");
            }
        }

        public static void CreateSymbolicFile(string baseFolder, string appDataPath, string fileName) {
            string origin = Path.Combine(baseFolder, fileName);
            string target = Path.Combine(appDataPath, fileName);

            if (!IsSymbolic(origin)) {
                if (File.Exists(origin)) {
                    // Real file content is moved to the target by copying over any existing target
                    // file and then deleting the origin.
                    File.Copy(origin, target, overwrite: true);
                    File.Delete(origin);
                }

                if (!File.Exists(target)) {
                    // Dispose closes the handle that File.Create opens, leaving an empty target
                    // for the link to point at.
                    File.Create(target).Dispose();
                }
            }
            else {
                File.Delete(origin);
            }

            if (!Directory.Exists(baseFolder)) {
                Directory.CreateDirectory(baseFolder);
            }

            bool linkSucceeded = CreateSymbolicLink(origin, target, SymbolicLink.File);
            int errorCode = Marshal.GetLastWin32Error();

            if (!IsSymbolic(origin)) {
                log.Trace("Creating symbolic link...");
                log.Trace("Origin: " + origin);
                log.Trace("Target: " + target);
                log.Trace($"Returned {linkSucceeded}, ErrorCode is {errorCode}");
                log.Trace(origin + " is NOT a symbolic link!");
            }
        }
    }
}
