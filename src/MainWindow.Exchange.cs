using System;
using System.IO;
using System.Windows.Forms;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Thread body of the Office 365 and Exchange uploads once signed in: takes the account
        /// to mailbox mapping from the grid, then uploads the PST stores, or else the mbox
        /// stores, into the mailbox, and returns the window to its idle state.
        /// </summary>
        private void ConnectWorker()
        {
            gridAccountNames.Clear();
            gridMailboxAddresses.Clear();
            foreach (DataGridViewRow row in mailboxGrid.Rows)
            {
                // A chosen entry reads "Name (address)"; any other cell maps to no mailbox.
                string entry = Convert.ToString(row.Cells[1].Value);
                int open = entry.LastIndexOf('(');
                int close = entry.LastIndexOf(')');
                gridAccountNames.Add(Convert.ToString(row.Cells[0].Value));
                gridMailboxAddresses.Add(open != -1 && close > open ? entry.Substring(open + 1, close - open - 1) : "NOTFOUND");
            }
            foreach (object store in srcMboxFiles)
            {
                if (store.ToString().EndsWith(".pst", StringComparison.OrdinalIgnoreCase))
                {
                    ConvertPstMail();
                    ResetControls();
                    return;
                }
            }
            ConvertMboxMail();
            ResetControls();
        }

        private void ShowImpersonationError()
        {
            MessageBox.Show("The account may not act for the mailbox (impersonation right missing).", caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>Keeps the run's log as the migration status file beside it.</summary>
        private void SaveMigrationLogs()
        {
            try
            {
                if (File.Exists(strLogFilePath))
                    File.Copy(strLogFilePath, reportFilePath + "\\statusfile.txt", true);
            }
            catch
            {
            }
        }

        /// <summary>Turns the well-known folder tokens into their spelled-out names ("/sent items").</summary>
        private void replacestringsinfolderpath(ref string deletedItems, ref string inbox, ref string outbox, ref string drafts, ref string sentItems, ref string calendar, ref string contacts)
        {
            deletedItems = deletedItems.Replace('_', ' ');
            inbox = inbox.Replace('_', ' ');
            outbox = outbox.Replace('_', ' ');
            drafts = drafts.Replace('_', ' ');
            sentItems = sentItems.Replace('_', ' ');
            calendar = calendar.Replace('_', ' ');
            contacts = contacts.Replace('_', ' ');
        }
    }
}
