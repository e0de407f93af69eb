/*
 * Asks for a login in a modal Windows Forms dialog and returns it as a NetworkCredential: Ask
 * builds the dialog on a new STA thread, blocks its caller until the dialog closes, and returns
 * null unless OK closed it.
 */
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace VelroRen.Client
{
    /// <summary>
    /// Asks the user for the Pelralin login: user name, password, OK and Cancel.
    /// </summary>
    internal class LoginDialog : Form
    {
        private readonly TextBox _userName = new TextBox { Location = new Point(90, 10), Width = 180 };
        private readonly TextBox _password = new TextBox { Location = new Point(90, 40), Width = 180, UseSystemPasswordChar = true };

        private LoginDialog()
        {
            Text = "Sign in to Pelralin";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(280, 110);
            // Enter presses OK and Esc presses Cancel; each button's DialogResult closes the modal
            // dialog and becomes the value that ShowDialog returns.
            AcceptButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(114, 75) };
            CancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(195, 75) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name", Location = new Point(10, 13), AutoSize = true }, _userName,
                new Label { Text = "Password", Location = new Point(10, 43), AutoSize = true }, _password,
                (Button)AcceptButton, (Button)CancelButton,
            });
        }

        /// <summary>
        /// Shows the dialog on its own STA thread and waits for it; returns null when cancelled.
        /// </summary>
        public static NetworkCredential Ask()
        {
            NetworkCredential login = null;
            var thread = new Thread(() =>
            {
                using (var dialog = new LoginDialog())
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                        login = new NetworkCredential(dialog._userName.Text, dialog._password.Text);
                }
            });
            // Windows Forms needs an STA thread, and callers such as the upload task run on
            // thread-pool threads, which are MTA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks until the dialog closes and makes the thread's write to login visible
            // before login is returned.
            thread.Join();
            return login;
        }
    }
}
