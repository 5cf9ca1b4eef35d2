/*
 * Connects a license Client once, in the constructor, and then signs in the user and the machine
 * through it. LoadSavedCredentials fills the private e-mail and password fields from the current
 * user's registry, and AuthenticateWithSavedCredentials2 sends them, so it must be called after
 * loading. Authenticate always runs the user check first and the system check second, and it
 * stores both levels in properties. The login dialog reads those properties back after each
 * attempt.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using MwLoggingService;

using LicenseEntities;

namespace LicenseClient
{
    /// <summary>
    /// Connects a product to the license server and signs its user and system in, with the credentials that a successful login saved.
    /// </summary>
    public class ServiceManager
    {
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The reader and the writer both open this path in the 32-bit registry view, so they
        /// resolve to the same key.
        /// </summary>
        private const string CredentialsPath = @"SOFTWARE\MWRhino\Licensing\RhinoPlugin";

        /// <summary>
        /// Filled only by LoadSavedCredentials; null until then, or when the value is missing or
        /// unreadable.
        /// </summary>
        private string savedEmail;
        private string savedPassword;

        public ServiceManager(Assembly assembly, string productName, string hostName)
        {
            // The Client exists even when connecting fails, so LicenseService is never null after
            // construction.
            LicenseService = new Client(hostName, true);
            try
            {
                LicenseService.Connect();
                IsConnected = true;
            }
            catch (Exception ex)
            {
                // A failed connection is logged, not thrown; IsConnected stays false and callers
                // can check it.
                log.Warn($"{productName} ({assembly?.GetName().Name}) could not connect to the license server {hostName}", ex);
            }
        }

        public Client LicenseService { get; }
        public bool IsConnected { get; }
        public bool SavedCredentialsLoaded { get; private set; }
        public UserAuthenticationLevel UserAuthentication { get; private set; }
        public SystemAuthenticationLevel SystemAuthentication { get; private set; }

        public void LoadSavedCredentials()
        {
            // OpenSubKey returns null for an absent key, which the null-conditional reads below
            // turn into null credentials.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(CredentialsPath))
            {
                savedEmail = key?.GetValue("Email") as string;
                var protectedPassword = key?.GetValue("Password") as byte[];
                try
                {
                    // Unprotect with CurrentUser scope succeeds only for the Windows user who
                    // protected the bytes; otherwise the catch below clears the password.
                    savedPassword = protectedPassword == null ? null
                        : Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedPassword, null, DataProtectionScope.CurrentUser));
                }
                catch (CryptographicException ex)
                {
                    log.Warn("The saved password could not be read", ex);
                    savedPassword = null;
                }
            }
            // An empty password still counts as loaded, but an empty e-mail does not.
            SavedCredentialsLoaded = !string.IsNullOrEmpty(savedEmail) && savedPassword != null;
        }

        public bool AuthenticateWithSavedCredentials2()
        {
            try
            {
                // Without LoadSavedCredentials, both values are null and are sent as null; any
                // exception is logged and reported as false.
                return Authenticate(savedEmail, savedPassword);
            }
            catch (Exception ex)
            {
                log.Warn("Authentication with the saved credentials failed", ex);
                return false;
            }
        }

        public void AuthenticateSystem()
        {
            // The result is stored, not returned, so callers read SystemAuthentication afterwards.
            SystemAuthentication = LicenseService.AuthenticateSystem(SystemIdentification.GenerateSystemId());
        }

        public void ShowLoginForm(string title, IWin32Window owner)
        {
            // The form is disposed after the modal loop ends; its result is not returned, so
            // callers inspect the authentication properties.
            using (var form = new LoginForm(this) { Text = title })
            {
                form.ShowDialog(owner);
            }
        }

        internal bool Authenticate(string email, string password)
        {
            UserAuthentication = LicenseService.AuthenticateUser2(email, password);
            // The system check runs even when the user was refused, so both levels are fresh after
            // every call.
            AuthenticateSystem();
            return UserAuthentication == UserAuthenticationLevel.Success && SystemAuthentication == SystemAuthenticationLevel.Success;
        }

        internal void SaveCredentials(string email, string password)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(CredentialsPath))
            {
                key.SetValue("Email", email);
                // CurrentUser protection ties the stored bytes to this Windows user; the e-mail is
                // stored as a plain string.
                key.SetValue("Password", ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser), RegistryValueKind.Binary);
            }
        }
    }
}
