using System;
using System.Windows.Forms;
using ResourceStore;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// The IMAP upload through the second client (the option box under Refine): like
        /// GmailOption it checks the licence and the sign-in fields, takes the host and port
        /// from the window and starts the conversion through StartMigrationThread.
        /// </summary>
        public void IMAPOption()
        {
            if (LicenseEndDateExpire())
            {
                imapClientChoice = 1;
                StartMigrationThread();
                return;
            }
            imapClientChoice = 0;
            string message = string.Empty;
            if (accountTextBox.Text.Trim() == String.Empty || passwordTextBox.Text.Trim() == String.Empty)
                message = ResourceStrings.GetString(20287);
            else if (hostTextBox.Text.Trim() == String.Empty)
                message = ResourceStrings.GetString(20754);
            else if (portTextBox.Text.Trim() == String.Empty)
                message = ResourceStrings.GetString(20811);
            else
            {
                imapHost = hostTextBox.Text.Trim();
                int.TryParse(portTextBox.Text, out imapPort);
                imapUser = accountTextBox.Text;
                imapPassword = passwordTextBox.Text;
                StartMigrationThread();
                return;
            }
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            ResetControls();
        }
    }
}
