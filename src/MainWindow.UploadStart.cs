/*
 * Starts an upload once its settings are in place. bgrndWrkOffice365_DoWork picks a sign-in
 * routine by conversionType. For the IMAP types, with the other-client box unchecked, GmailOption
 * checks the typed account details, connects, makes sure the destination folder exists on the
 * server and then calls StartMigrationThread. StartMigrationThread moves itself onto the UI thread
 * through Invoke, locks the input fields and runs RunMigration on a new thread kept in
 * conversionThread. The shared fields imapHost, imapPort, imapUser, imapPassword and
 * usesFallbackTopFolder are written during sign-in, before that thread starts.
 * btnDestinationPath_Click fills destinationTextBox with a timestamped output path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ResourceStore;
namespace WelneLix
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Validates the IMAP sign-in details and prepares the target folder on the server, then
        /// starts conversion through StartMigrationThread. Every failure path shows a warning and calls
        /// ResetControls before returning, so the controls are restored whenever
        /// conversion does not start.
        /// </summary>
        public void GmailOption()
        {
            // When LicenseEndDateExpire returns true, no sign-in or folder check is made:
            // imapClientChoice becomes 1 and the migration thread starts at once. Otherwise
            // imapClientChoice is 0 and the checked path below runs.
            if (LicenseEndDateExpire())
            {
                imapClientChoice = 1;
                StartMigrationThread();
                return;
            }
            // client is declared outside the try so the catch blocks below can dispose it and
            // replace it with a new connection.
            Aspose.Email.Clients.Imap.ImapClient client = null;
            imapClientChoice = 0;
            try
            {
                string message;
                // A blank or whitespace-only account or password stops the run before any network
                // call. The warning text depends on conversionType, and a type outside the listed
                // ones shows an empty message.
                if (accountTextBox.Text.Trim() == String.Empty || passwordTextBox.Text.Trim() == String.Empty)
                {
                    message = String.Empty;
                    if (conversionType == 22)
                    {
                        message = ResourceStrings.GetString(19780);
                    }
                    else if (conversionType == 28)
                    {
                        message = ResourceStrings.GetString(19970);
                    }
                    else if (conversionType == 24)
                    {
                        message = ResourceStrings.GetString(19875);
                    }
                    else if (conversionType == 29)
                    {
                        message = ResourceStrings.GetString(20069);
                    }
                    else if (conversionType == 30)
                    {
                        message = ResourceStrings.GetString(20172);
                    }
                    else if (conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
                    {
                        message = ResourceStrings.GetString(20287);
                    }
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ResetControls();
                    return;
                }
                // The destination is read once here. Each retry below reloads it from
                // destinationTextBox, so a prefix added during a failed attempt is dropped before
                // the next attempt.
                string folderToImport = destinationTextBox.Text;
                try
                {
                    // A value of -1 is passed to UpdateProgressBar before any network call.
                    UpdateProgressBar(-1);
                    string userNameSuffix = String.Empty;
                    // Each preset target type fixes the host and port 993. For types 31 to 34 the
                    // host and port come from the user's fields instead. userNameSuffix is a
                    // suffix appended to the user name when it is not already present.
                    if (conversionType == 22 || conversionType == 28)
                    {
                        userNameSuffix = ResourceStrings.GetString(20524);
                        imapHost = ResourceStrings.GetString(20545);
                        imapPort = 993;
                    }
                    else if (conversionType == 24)
                    {
                        userNameSuffix = ResourceStrings.GetString(20574);
                        imapHost = ResourceStrings.GetString(20595);
                        imapPort = 993;
                    }
                    else if (conversionType == 29)
                    {
                        userNameSuffix = "";
                        imapHost = ResourceStrings.GetString(20634);
                        imapPort = 993;
                    }
                    else if (conversionType == 30)
                    {
                        userNameSuffix = "";
                        imapHost = ResourceStrings.GetString(20691);
                        imapPort = 993;
                    }
                    else if (conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
                    {
                        // Both fields must be non-blank. When the host is blank, that warning is
                        // the one shown, so the port warning appears only for a filled host with a
                        // blank port.
                        if (hostTextBox.Text.Trim() != String.Empty && portTextBox.Text.Trim() != String.Empty)
                        {
                            userNameSuffix = "";
                            imapHost = hostTextBox.Text;
                            // Port text that does not parse as an int leaves imapPort at 0, as
                            // int.TryParse sets its out value to 0 on failure.
                            int.TryParse(portTextBox.Text, out imapPort);
                        }
                        else
                        {
                            message = String.Empty;
                            if (hostTextBox.Text.Trim() == String.Empty)
                            {
                                message = ResourceStrings.GetString(20754);
                            }
                            else
                            {
                                message = ResourceStrings.GetString(20811);
                            }

                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            ResetControls();
                            return;
                        }
                    }
                    // imapUser holds the name as typed until an attempt succeeds. Only at the end
                    // of this try is it replaced by signInName, which includes any appended
                    // suffix.
                    imapUser = accountTextBox.Text;
                    imapPassword = passwordTextBox.Text;
                    string signInName = imapUser;
                    // When userNameSuffix is empty, Contains is always true, so the name is used
                    // as typed. Otherwise the suffix is appended only if it is missing, for
                    // example "name" becomes "name" + suffix.
                    if (imapUser.ToLower().Trim().Contains(userNameSuffix))
                    {
                        client = new Aspose.Email.Clients.Imap.ImapClient(imapHost, imapPort, signInName, imapPassword);
                    }
                    else
                    {
                        client = new Aspose.Email.Clients.Imap.ImapClient(imapHost, imapPort, signInName + userNameSuffix, imapPassword);
                        signInName += userNameSuffix;
                    }
                    // The first attempt allows 40000 ms. Each retry below uses 15000 ms.
                    client.Timeout = 40000;
                    // Any exception from the constructor, this lookup or the folder calls sends
                    // control to the catch below, so a bad host or bad credentials lead to the
                    // retries rather than the error path.
                    client.GetFolderInfo(ResourceStrings.GetString(22457));

                    // An existing destination folder is reused as is. Creation is tried only when
                    // ExistFolder reports it missing.
                    if (!client.ExistFolder(folderToImport))
                    {
                        // If creating the folder under its plain name fails, the code retries once
                        // with a prefix. The prefixed name is then shown through SetInfoText
                        // and recorded by setting the flag to true, so later steps use the same
                        // name. A second failure goes to the outer catch.
                        try
                        {
                            client.CreateFolder(folderToImport);
                        }
                        catch
                        {
                            folderToImport = ResourceStrings.GetString(22387) + folderToImport;
                            client.CreateFolder(folderToImport);
                            SetInfoText(folderToImport);
                            usesFallbackTopFolder = true;
                        }
                    }
                    // The connection is closed before the migration thread starts.
                    // StartMigrationThread is reached only after one attempt succeeds, because
                    // each final failure returns.
                    client.Dispose();
                    imapUser = signInName;
                }
                catch (Exception ee)
                {
                    // The first retry changes the host only for types 29 and 30 (both on port
                    // 993). For the other types it reconnects to the same host and port, using
                    // imapUser rather than the suffixed signInName.
                    if (conversionType == 29)
                    {
                        imapHost = ResourceStrings.GetString(22400);
                        imapPort = 993;
                    }
                    else if (conversionType == 30)
                    {
                        imapHost = ResourceStrings.GetString(20876);
                        imapPort = 993;
                    }
                    try
                    {
                        folderToImport = destinationTextBox.Text;
                        client.Dispose();
                        client = new Aspose.Email.Clients.Imap.ImapClient(imapHost, imapPort, imapUser, imapPassword);
                        client.Timeout = 15000;
                        client.GetFolderInfo(ResourceStrings.GetString(22457));

                        if (!client.ExistFolder(folderToImport))
                        {
                            try
                            {
                                client.CreateFolder(folderToImport);
                            }
                            catch
                            {
                                folderToImport = ResourceStrings.GetString(22387) + folderToImport;
                                client.CreateFolder(folderToImport);
                                SetInfoText(folderToImport);
                                usesFallbackTopFolder = true;
                            }
                        }
                        client.Dispose();
                    }
                    catch
                    {
                        // When the first retry fails, every type other than 30 shows its warning,
                        // restores the controls and stops. Type 30 alone gets a third attempt
                        // against another fixed host.
                        if (conversionType != 30)
                        {
                            if (conversionType == 22 || conversionType == 28)
                            {
                                MessageBox.Show(ResourceStrings.GetString(21002), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                // MessageBox.Show blocks until the warning is closed, so this
                                // process is started only after the user dismisses it.
                                Process.Start(new ProcessStartInfo(ResourceStrings.GetString(21442)));
                            }
                            else if (conversionType == 24)
                            {
                                MessageBox.Show(ResourceStrings.GetString(21584), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else if (conversionType == 29 || conversionType == 30 || conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
                            {
                                MessageBox.Show(ResourceStrings.GetString(22090), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            // The null-conditional call avoids a second exception when no client
                            // exists at this point.
                            client?.Dispose();
                            ResetControls();
                            return;
                        }

                        // Third attempt, for type 30 only. It repeats the first retry's steps with
                        // the 15000 ms timeout and a reloaded destination name.
                        imapHost = ResourceStrings.GetString(20939);
                        imapPort = 993;
                        try
                        {
                            folderToImport = destinationTextBox.Text;
                            client.Dispose();
                            client = new Aspose.Email.Clients.Imap.ImapClient(imapHost, imapPort, imapUser, imapPassword);
                            client.Timeout = 15000;
                            client.GetFolderInfo(ResourceStrings.GetString(22457));

                            if (!client.ExistFolder(folderToImport))
                            {
                                try
                                {
                                    client.CreateFolder(folderToImport);
                                }
                                catch
                                {
                                    folderToImport = ResourceStrings.GetString(22387) + folderToImport;
                                    client.CreateFolder(folderToImport);
                                    SetInfoText(folderToImport);
                                    usesFallbackTopFolder = true;
                                }
                            }
                            client.Dispose();
                        }
                        catch
                        {
                            // If the last attempt fails, the warning for the type is shown, the
                            // client is disposed and the controls are restored.
                            if (conversionType == 22 || conversionType == 28)
                            {
                                MessageBox.Show(ResourceStrings.GetString(21002), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                Process.Start(new ProcessStartInfo(ResourceStrings.GetString(21442)));
                            }
                            else if (conversionType == 24)
                            {
                                MessageBox.Show(ResourceStrings.GetString(21584), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else if (conversionType == 29 || conversionType == 30 || conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
                            {
                                MessageBox.Show(ResourceStrings.GetString(22090), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            client?.Dispose();
                            ResetControls();
                            return;
                        }
                    }
                }

                // Reached when the first attempt or any retry succeeds. After a success, the
                // prefixed folder name, if one was used, has already been shown and flagged.
                StartMigrationThread();
            }
            catch (Exception ee)
            {
                string message = ResourceStrings.GetString(19707);
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ResetControls();
            }
        }
        /// <summary>
        /// Must run on the UI thread because it touches controls. When called from another thread,
        /// such as the DoWork handler's, it calls itself again through Invoke, which blocks until
        /// the UI thread has finished. It then disables the account, password, host, port and
        /// destination inputs, changes the action button text, and starts RunMigration on a new
        /// thread. If creating or starting the thread throws, ResetControls restores the form.
        /// </summary>
        private void StartMigrationThread()
        {
            try
            {
                if (this.mainPanel.InvokeRequired)
                {
                    StartAtDelegateCanOverwrite d = new StartAtDelegateCanOverwrite(StartMigrationThread);
                    this.Invoke(d, new object[] { });
                }
                else
                {
                    actionButton.Enabled = true;
                    // conversionThread is overwritten on each call, so it refers only to the most
                    // recently started thread.
                    conversionThread = new Thread(new ThreadStart(RunMigration));
                    if (conversionThread != null)
                    {
                        actionButton.Text = ResourceStrings.GetString(3193);
                        btnDestinationPath.Enabled = false;
                        accountTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                        hostTextBox.Enabled = false;
                        portTextBox.Enabled = false;
                    }
                    conversionThread.Start();
                }
            }
            catch
            {
                ResetControls();
            }
        }
        /// <summary>
        /// Same body as StartMigrationThread, but it uses the StartAtDelegate delegate type.
        /// </summary>
        private void StartConvertThread()
        {
            try
            {
                if (this.mainPanel.InvokeRequired)
                {
                    // Uses the same marshalling and thread setup as StartMigrationThread. Both
                    // write conversionThread, so whichever starts last replaces the stored
                    // reference.
                    StartAtDelegate d = new StartAtDelegate(StartConvertThread);
                    this.Invoke(d, new object[] { });
                }
                else
                {
                    actionButton.Enabled = true;
                    conversionThread = new Thread(new ThreadStart(RunMigration));
                    if (conversionThread != null)
                    {
                        actionButton.Text = ResourceStrings.GetString(3193);
                        btnDestinationPath.Enabled = false;
                        accountTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                        hostTextBox.Enabled = false;
                        portTextBox.Enabled = false;
                    }
                    conversionThread.Start();
                }
            }
            catch
            {
                ResetControls();
            }
        }
        /// <summary>
        /// Dispatches by conversionType. The IMAP group (22, 24, 28 to 34) goes to GmailOption, or
        /// to IMAPOption when otherImapClientCheckBox is checked. Types 23 and 25 go to the Office
        /// 365 handler, and 26 and 27 go to ExchangeServerOption. Any other value does nothing.
        /// </summary>
        private void bgrndWrkOffice365_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (conversionType == 22 || conversionType == 28 || conversionType == 24 || conversionType == 29 || conversionType == 30 || conversionType == 31 || conversionType == 32 || conversionType == 33 || conversionType == 34)
                {
                    if (!otherImapClientCheckBox.Checked)
                    {
                        GmailOption();
                    }
                    else
                    {
                        IMAPOption();
                    }
                }
                else if (conversionType == 23 || conversionType == 25)
                {
                    Office365Option_Click(this, EventArgs.Empty);
                }
                else if (conversionType == 26 || conversionType == 27)
                {
                    ExchangeServerOption();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Types 0 and 15 choose a file through saveFileDialog. Every other type chooses a folder,
        /// and a new timestamped folder is created under it at once, before any conversion starts.
        /// Cancelling a dialog leaves destinationTextBox and statusText unchanged.
        /// </summary>
        private void btnDestinationPath_Click(object sender, EventArgs e)
        {
            if (conversionType != 0 && conversionType != 15)
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    DateTime now = DateTime.Now;
                    // The timestamp format comes from resources. The output path is the selected
                    // folder, then a resource string, then the formatted time, so each click
                    // yields a new name unless two clicks fall within the same formatted time.
                    String dateTime = now.ToString(ResourceStrings.GetString(3349));
                    string outputFilePath = folderBrowserDialog.SelectedPath;
                    outputFilePath = outputFilePath + ResourceStrings.GetString(15494) + dateTime;
                    // For types 18 and 19 a file is created at the base path (and closed), and a
                    // subfolder with a suffixed name becomes the output folder.
                    if (conversionType == 18 || conversionType == 19)
                    {
                        mboxFilePath = outputFilePath;
                        // File.Create returns an open stream. Disposing it at once closes the new
                        // file, leaving it in place.
                        File.Create(mboxFilePath).Dispose();
                        // For types 18 and 19 the output folder is the file path plus a resource
                        // suffix, created next to that file.
                        mboxFilePath = outputFilePath + ResourceStrings.GetString(5259);
                        Directory.CreateDirectory(mboxFilePath);
                        destinationTextBox.Text = mboxFilePath;
                    }
                    else
                    {
                        Directory.CreateDirectory(outputFilePath);
                        destinationTextBox.Text = outputFilePath;
                        // statusText is set only in this branch. For types 18 and 19 it keeps
                        // whatever value it had before.
                        statusText = ResourceStrings.GetString(5197);
                    }
                    // For types 18 and 19, csvOutputFolder is given the same folder that
                    // destinationTextBox now shows.
                    if (conversionType == 18 || conversionType == 19)
                    {
                        csvOutputFolder = destinationTextBox.Text;
                    }
                }

            }
            else if (conversionType == 0)
            {
                DateTime now = DateTime.Now;
                String dateTime = now.ToString(ResourceStrings.GetString(3349));
                // The default file name is a resource prefix followed by the formatted time.
                string defaultFileName = ResourceStrings.GetString(5178) + dateTime;
                saveFileDialog.FileName = defaultFileName;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    destinationTextBox.Text = saveFileDialog.FileName;
                    // After a successful pick, the dialog's FileName is set back to the default,
                    // while the chosen path stays in destinationTextBox.
                    saveFileDialog.FileName = defaultFileName;
                    statusText = ResourceStrings.GetString(5268);
                }
            }
            else if (conversionType == 15)
            {
                DateTime now = DateTime.Now;
                String dateTime = now.ToString(ResourceStrings.GetString(3349));
                string defaultFileName = ResourceStrings.GetString(5178) + dateTime;
                saveFileDialog.FileName = defaultFileName;
                // Only type 15 sets the Filter. It stays on saveFileDialog afterwards, and type 0
                // does not reset it.
                saveFileDialog.Filter = ResourceStrings.GetString(14920);
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    destinationTextBox.Text = saveFileDialog.FileName;
                    statusText = ResourceStrings.GetString(5268);
                }
            }

        }
    }
}
