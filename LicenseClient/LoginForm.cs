/*
 * Collects an e-mail and password in a fixed-size dialog and, on Login or Enter, passes them to
 * the shared ServiceManager. It then reads back the manager's authentication levels to choose
 * between closing with OK and showing why the sign-in failed.
 */
using System;
using System.Windows.Forms;

using LicenseEntities;

namespace LicenseClient
{
    /// <summary>
    /// The login dialog: signs in with the entered e-mail and password, saves them when the server accepts the user,
    /// and shows the server's answer or refusal otherwise.
    /// </summary>
    internal class LoginForm : Form
    {
        /// <summary>
        /// Shared with the caller: Authenticate updates its UserAuthentication and
        /// SystemAuthentication, which OnLogin reads after the call.
        /// </summary>
        private readonly ServiceManager serviceManager;
        internal readonly TextBox EmailBox = new TextBox { Left = 90, Top = 12, Width = 220 };
        internal readonly TextBox PasswordBox = new TextBox { Left = 90, Top = 42, Width = 220, UseSystemPasswordChar = true };
        internal readonly Button LoginButton = new Button { Text = "Login", Left = 154, Top = 72, Width = 75 };
        internal readonly Button CancelLoginButton = new Button { Text = "Cancel", Left = 235, Top = 72, Width = 75, DialogResult = DialogResult.Cancel };
        internal readonly Label StatusLabel = new Label { Left = 12, Top = 104, Width = 300, Height = 48 };

        public LoginForm(ServiceManager serviceManager)
        {
            this.serviceManager = serviceManager;
            ClientSize = new System.Drawing.Size(324, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Enter triggers Login and Escape triggers Cancel; because Cancel carries
            // DialogResult.Cancel, it closes the modal dialog without a handler.
            AcceptButton = LoginButton;
            CancelButton = CancelLoginButton;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "E-mail", Left = 12, Top = 15, Width = 70 }, EmailBox,
                new Label { Text = "Password", Left = 12, Top = 45, Width = 70 }, PasswordBox,
                LoginButton, CancelLoginButton, StatusLabel
            });
            LoginButton.Click += OnLogin;
        }

        private void OnLogin(object sender, EventArgs e)
        {
            try
            {
                bool success = serviceManager.Authenticate(EmailBox.Text, PasswordBox.Text);
                // Saving depends only on the user level, so an accepted user is saved even when
                // system authentication fails and the dialog stays open.
                if (serviceManager.UserAuthentication == UserAuthenticationLevel.Success)
                {
                    serviceManager.SaveCredentials(EmailBox.Text, PasswordBox.Text);
                }
                if (success)
                {
                    // Setting DialogResult ends ShowDialog; return skips the failure text.
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
                // With an accepted user and a refused system, this reads "user Success, system "
                // followed by the system level's name.
                StatusLabel.Text = $"Login failed: user {serviceManager.UserAuthentication}, system {serviceManager.SystemAuthentication}";
            }
            catch (Exception ex)
            {
                // Exceptions from the server call or the registry write end up here, so the dialog
                // stays open for another try.
                StatusLabel.Text = ex.Message;
            }
        }
    }
}
