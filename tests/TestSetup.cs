using System.Net;
using System.Net.Sockets;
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
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}

namespace PluginInstaller.Tests
{
    /// <summary>
    /// A Rhino installation as the code finds it: Rhino's registry key with Install\InstallPath, and that folder.
    /// Removed again on Dispose.
    /// </summary>
    internal sealed class StandInRhino : System.IDisposable
    {
        public string KeyPath { get; }
        public string Folder { get; }

        public StandInRhino(int majorVersion, bool withBackup = false)
        {
            KeyPath = $@"SOFTWARE\McNeel\Rhinoceros\{majorVersion}.0";
            Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "StandInRhino" + majorVersion + "_" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Folder, "Plug-ins"));
            if (withBackup)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Folder, "MachiningPluginBackup"));
            }
            using (var install = LocalMachine().CreateSubKey(KeyPath + @"\Install"))
            {
                install.SetValue("InstallPath", Folder);
            }
            LocalMachine().CreateSubKey(KeyPath + @"\Plug-ins").Dispose();
        }

        public static Microsoft.Win32.RegistryKey LocalMachine()
        {
            return Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
        }

        public void Dispose()
        {
            LocalMachine().DeleteSubKeyTree(KeyPath, false);
            System.IO.Directory.Delete(Folder, true);
        }
    }
}

namespace PluginInstaller.Tests
{
    /// <summary>
    /// A plain static file server on loopback over a folder, as the download server is stood in.
    /// </summary>
    internal sealed class StaticFileServer : System.IDisposable
    {
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
        private readonly string root;

        public string Url { get; }

        public StaticFileServer(string root)
        {
            this.root = root;
            Url = $"http://127.0.0.1:{TestSetup.FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new System.Threading.Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                System.Net.HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (System.Exception)
                {
                    return;
                }
                var path = System.IO.Path.Combine(root, System.Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (System.IO.File.Exists(path))
                {
                    var data = System.IO.File.ReadAllBytes(path);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else if (!System.IO.Directory.Exists(path))
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
