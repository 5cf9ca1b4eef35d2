using System;
using LicenseClient;

namespace LicenseClientExample
{
    /// <summary>
    /// Tests the connection to a license server, connects and signs in with AuthenticateUser2.
    /// Usage: LicenseClientExample.exe host:port email password
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: LicenseClientExample.exe host:port email password");
                return 2;
            }

            var client = new Client(args[0], true);
            bool reachable = client.TestConnection(out var error);
            Console.WriteLine("TestConnection: " + reachable + (error == null ? string.Empty : " (" + error.Message + ")"));
            if (!reachable)
            {
                return 1;
            }

            client.Connect();
            Console.WriteLine("Connected.");
            try
            {
                Console.WriteLine("AuthenticateUser2: " + client.AuthenticateUser2(args[1], args[2]));
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("AuthenticateUser2 refused by the server: " + ex.Message);
            }
            return 0;
        }
    }
}
