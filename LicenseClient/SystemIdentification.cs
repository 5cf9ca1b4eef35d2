using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace LicenseClient
{
    /// <summary>
    /// Identifies this machine to the license server.
    /// </summary>
    public static class SystemIdentification
    {
        /// <summary>
        /// A stable id of this machine: the SHA-256 hex of what identifies it.
        /// </summary>
        public static string GenerateSystemId()
        {
            // Loopback interfaces and empty addresses are left out. Sorting keeps the id from
            // depending on the order in which adapters are listed.
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(mac => mac.Length > 0)
                .OrderBy(mac => mac);
            // A new machine name, processor count, OS bitness or adapter set gives a new id. For
            // example, PC1 with 8 processors on 64-bit and two adapters gives "PC1|8|True|A1,B2".
            var identity = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.Is64BitOperatingSystem, string.Join(",", macs));
            using (var sha = SHA256.Create())
            {
                // The 32 hash bytes become 64 lowercase hex characters.
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(identity)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// A readable description of this machine (sent with RegisterSystem).
        /// </summary>
        public static string GetSystemInfo()
        {
            return $"Machine: {Environment.MachineName}; OS: {Environment.OSVersion}; 64-bit: {Environment.Is64BitOperatingSystem}; Processors: {Environment.ProcessorCount}; User: {Environment.UserName}";
        }
    }
}
