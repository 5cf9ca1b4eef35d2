/*
 * Shared test helpers provide an unused loopback port, a Rhino installation laid out in the
 * registry and a temporary folder, and a small HTTP server over a folder. The two disposable
 * helpers undo their setup in Dispose.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The tests touch the registry, environment variables, ports and static state: none runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PluginInstaller.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// A free port on loopback.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; stopping the probe releases it
            // for the caller to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    /// <summary>
    /// A Rhino installation as the code finds it: Rhino's registry key with Install\InstallPath, and that folder.
    /// Removed again on Dispose.
    /// </summary>
    internal sealed class StandInRhino : IDisposable
    {
        public string KeyPath { get; }
        public string Folder { get; }

        public StandInRhino(int majorVersion, bool withBackup = false)
        {
            // For example, 7 gives SOFTWARE\McNeel\Rhinoceros\7.0.
            KeyPath = $@"SOFTWARE\McNeel\Rhinoceros\{majorVersion}.0";
            Folder = Path.Combine(Path.GetTempPath(), "StandInRhino" + majorVersion + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Plug-ins"));
            if (withBackup)
            {
                Directory.CreateDirectory(Path.Combine(Folder, "MachiningPluginBackup"));
            }
            using (var install = LocalMachine().CreateSubKey(KeyPath + @"\Install"))
            {
                install.SetValue("InstallPath", Folder);
            }
            LocalMachine().CreateSubKey(KeyPath + @"\Plug-ins").Dispose();
        }

        /// <summary>
        /// Creating and deleting both go through this 64-bit view, so Dispose removes exactly the
        /// keys the constructor made.
        /// </summary>
        public static RegistryKey LocalMachine()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }

        public void Dispose()
        {
            LocalMachine().DeleteSubKeyTree(KeyPath, false);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// A plain static file server on loopback over a folder, as the download server is stood in.
    /// </summary>
    internal sealed class StaticFileServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;

        public string Url { get; }

        public StaticFileServer(string root)
        {
            this.root = root;
            // HttpListener prefixes must end with a slash.
            Url = $"http://127.0.0.1:{TestSetup.FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread keeps the server from holding the test process open.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // The leading slash is trimmed because Path.Combine would otherwise treat the path
                // as rooted and drop root; for example, /Plugin_A/Rhino7 maps to
                // root\Plugin_A/Rhino7.
                var path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(path))
                {
                    var data = File.ReadAllBytes(path);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else if (!Directory.Exists(path))
                {
                    // A file is sent with the default status 200, a directory gets an empty 200,
                    // and anything else gets a 404.
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing makes the blocked GetContext throw, which ends Serve and its thread.
            listener.Close();
        }
    }
}
