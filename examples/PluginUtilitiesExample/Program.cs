using System;
using System.IO;
using PluginUtilities;
using PluginUtilities.Objects;

namespace PluginUtilitiesExample
{
    /// <summary>
    /// Prints what a parameter file sets, the items of a server file list (and which are already there with the server's hash)
    /// and the Rhino installations found.
    /// Usage: PluginUtilitiesExample.exe parameterFile filelist.txt folder
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: PluginUtilitiesExample.exe parameterFile filelist.txt folder");
                return 2;
            }

            Console.WriteLine("Parameters set by " + args[0] + ":");
            Console.Write(new ParameterFromFile(args[0]).ToString());

            Console.WriteLine("File items:");
            foreach (FileItem item in Utility.GetFileItems(args[2], File.ReadAllText(args[1])))
            {
                string state = item.LocalHashCode == null ? "missing" : item.LocalHashCode == item.ServerHashCode ? "up to date" : "changed";
                Console.WriteLine($"  {item.RelativePath} ({state})");
            }

            Console.WriteLine("Rhino installations:");
            try
            {
                foreach (RhinoVersionInfo rhino in Rhino.GetRhinoInstallations())
                {
                    Console.WriteLine($"  {rhino.RhinoVersionEnum} in {rhino.GetRhinoPath()}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("  " + ex.Message);
            }
            return 0;
        }
    }
}
