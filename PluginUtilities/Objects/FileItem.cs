/*
 * Carries one entry of a server file list with its paths, upload name, compression flag, server
 * and local hashes and contents; ToString returns FullPath.
 */
namespace PluginUtilities.Objects {
    public class FileItem {
        public string RelativePath { get; set; }
        public string FullPath { get; set; }
        public string UploadFileName { get; set; }
        public string ServerHashCode { get; set; }
        public string LocalHashCode { get; set; }
        public byte[] Data { get; set; }
        public bool IsCompressed { get; set; }

        public override string ToString() {
            return FullPath;
        }
    }
}
