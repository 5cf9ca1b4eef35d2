/*
 * Runs a license server check from the console in two stages against the same host:port. First a
 * Client tests the connection, connects and calls AuthenticateUser2. Then a ServiceManager loads
 * saved credentials, tries them only if loading succeeded, and opens the login form. The exit code
 * is 2 for too few arguments, 1 when the connection test fails, and 0 otherwise.
 */
using System;
using System.Reflection;
using LicenseClient;

namespace LicenseClientExample
{
    /// <summary>
    /// Tests the connection to a license server, connects and signs in with AuthenticateUser2;
    /// then signs in as the installer does: a ServiceManager, the saved credentials, and the login form.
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
            // The error text is shown only when TestConnection returned one; an unreachable server
            // ends the run before Connect is called.
            bool reachable = client.TestConnection(out var error);
            Console.WriteLine("TestConnection: " + reachable + (error == null ? string.Empty : " (" + error.Message + ")"));
            if (!reachable)
            {
                return 1;
            }

            client.Connect();
            Console.WriteLine("Connected.");
            // A server refusal surfaces as InvalidOperationException and is only printed, so the
            // ServiceManager stage still runs; any other exception ends the program.
            try
            {
                Console.WriteLine("AuthenticateUser2: " + client.AuthenticateUser2(args[1], args[2]));
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("AuthenticateUser2 refused by the server: " + ex.Message);
            }

            var serviceManager = new ServiceManager(Assembly.GetExecutingAssembly(), "PluginInstaller", args[0]);
            Console.WriteLine("ServiceManager connected: " + serviceManager.IsConnected);
            serviceManager.LoadSavedCredentials();
            Console.WriteLine("Saved credentials loaded: " + serviceManager.SavedCredentialsLoaded);
            // AuthenticateWithSavedCredentials2 is attempted only when LoadSavedCredentials
            // reported success.
            if (serviceManager.SavedCredentialsLoaded)
            {
                Console.WriteLine("AuthenticateWithSavedCredentials2: " + serviceManager.AuthenticateWithSavedCredentials2());
            }

            Console.WriteLine("Opening the login form...");
            serviceManager.ShowLoginForm("Rhino Plugin", null);
            // Prints both authentication states as they stand once ShowLoginForm has returned.
            Console.WriteLine($"After the login form: user {serviceManager.UserAuthentication}, system {serviceManager.SystemAuthentication}");
            return 0;
        }
    }
}
