/*
 * Drives ServiceManager and LoginForm against a LicenseServerStandIn that refuses authentication,
 * and checks that credentials reach the registry only through SaveCredentials. Each test gets a
 * fresh server. Dispose stops that server and deletes the credentials key so no test sees
 * another's login. The last test checks that the system id repeats and has a fixed format.
 */
using System;
using System.Reflection;
using LicenseClient;
using LicenseEntities;
using Microsoft.Win32;
using Xunit;

namespace PluginInstaller.Tests
{
    public class ServiceManagerTests : IDisposable
    {
        /// <summary>
        /// Key in the 32-bit current-user view where SaveCredentials writes; a false throw flag in
        /// Dispose makes a missing key no error.
        /// </summary>
        private const string CredentialsPath = @"SOFTWARE\MWRhino\Licensing\RhinoPlugin";
        private readonly string address = "127.0.0.1:" + TestSetup.FreePort();
        private readonly LicenseServerStandIn.LicenseServerStandIn server;

        public ServiceManagerTests()
        {
            server = new LicenseServerStandIn.LicenseServerStandIn(address);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).DeleteSubKeyTree(CredentialsPath, false);
        }

        [Fact]
        public void ConnectsToTheStandInAndNotWhenNothingListens()
        {
            // IsConnected is read right after construction, so the constructor itself tries the
            // address, and an unused port gives false.
            Assert.True(new ServiceManager(Assembly.GetExecutingAssembly(), "PluginInstaller", address).IsConnected);
            Assert.False(new ServiceManager(Assembly.GetExecutingAssembly(), "PluginInstaller", "127.0.0.1:" + TestSetup.FreePort()).IsConnected);
        }

        [Fact]
        public void SavedCredentialsAreLoadedAndRefusedByTheStandIn()
        {
            var manager = new ServiceManager(Assembly.GetExecutingAssembly(), "PluginInstaller", address);
            manager.LoadSavedCredentials();
            Assert.False(manager.SavedCredentialsLoaded);

            manager.SaveCredentials("user@example.com", "secret");
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(CredentialsPath))
            {
                // The password is stored as binary data, not as a registry string.
                Assert.IsType<byte[]>(key.GetValue("Password"));
            }
            manager.LoadSavedCredentials();
            Assert.True(manager.SavedCredentialsLoaded);

            // The server refuses the command, so authentication returns false and neither level
            // reaches Success.
            Assert.False(manager.AuthenticateWithSavedCredentials2());
            Assert.NotEqual(UserAuthenticationLevel.Success, manager.UserAuthentication);
            Assert.NotEqual(SystemAuthenticationLevel.Success, manager.SystemAuthentication);
        }

        [Fact]
        public void LoginFormShowsTheRefusalAndSavesNothing()
        {
            var manager = new ServiceManager(Assembly.GetExecutingAssembly(), "PluginInstaller", address);
            using (var form = new LoginForm(manager))
            {
                // Show makes the button visible, which PerformClick needs before it raises Click.
                form.Show();
                form.EmailBox.Text = "user@example.com";
                form.PasswordBox.Text = "secret";
                form.LoginButton.PerformClick();

                Assert.Contains("refused the command AuthenticateUser2Command", form.StatusLabel.Text);
                Assert.True(form.Visible);
            }
            // A refused login saves nothing, so loading still finds no credentials.
            manager.LoadSavedCredentials();
            Assert.False(manager.SavedCredentialsLoaded);
        }

        [Fact]
        public void SystemIdIsStable()
        {
            Assert.Equal(SystemIdentification.GenerateSystemId(), SystemIdentification.GenerateSystemId());
            Assert.Matches("^[0-9a-f]{64}$", SystemIdentification.GenerateSystemId());
        }
    }
}
