/*
 * Runs the license client against a LicenseServerStandIn on a loopback port and checks three
 * things. Commands come back refused in both wire formats. TestConnection reports success or the
 * error. A command sent before Connect fails.
 */
using System;
using LicenseClient;
using Xunit;

namespace PluginInstaller.Tests
{
    public class LicenseClientTests : IDisposable
    {
        private readonly string address = "127.0.0.1:" + TestSetup.FreePort();
        private readonly LicenseServerStandIn.LicenseServerStandIn server;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own port and a running
        /// server, and Dispose stops that server afterwards.
        /// </summary>
        public LicenseClientTests()
        {
            server = new LicenseServerStandIn.LicenseServerStandIn(address);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HandshakeAndCommandRoundTripComeBackRefused(bool useJson)
        {
            var client = new Client(address, useJson);
            client.Connect();

            var error = Assert.Throws<InvalidOperationException>(() => client.AuthenticateUser2("user@example.com", "secret"));
            Assert.Contains("AuthenticateUser2Command", error.Message);
            Assert.Contains("refused", error.Message);

            var second = Assert.Throws<InvalidOperationException>(() => client.GetLicense("7.0"));
            Assert.Contains("GetLicenseCommand", second.Message);
            Assert.Contains("refused", second.Message);
        }

        [Fact]
        public void TestConnectionAnswersTrueAgainstTheStandInAndFalseWithTheErrorWhenNothingListens()
        {
            Assert.True(new Client(address, true).TestConnection(out var none));
            Assert.Null(none);

            // A second free port has no listener, so TestConnection returns false and fills the
            // out error instead of throwing.
            Assert.False(new Client("127.0.0.1:" + TestSetup.FreePort(), true).TestConnection(out var error));
            Assert.NotNull(error);
        }

        [Fact]
        public void CommandBeforeConnectFails()
        {
            var error = Assert.Throws<InvalidOperationException>(() => new Client(address, true).GetVendorCodeOfUser());
            Assert.Equal("No connection!", error.Message);
        }
    }
}
