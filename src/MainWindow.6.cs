using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
namespace WelneLix
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Validates the IMAP sign-in details and prepares the target folder on the server, then
        /// starts conversion through type_Lite. Every failure path shows a warning and calls
        /// Btn_Lite_StatusChanges before returning, so the controls are restored whenever
        /// conversion does not start.
        /// </summary>
        public void GmailOption()
        {
            // When LicenseEndDateExpire returns true, the flag is set to 1 and conversion starts
            // at once, with no server check. Otherwise the flag is reset to 0 before any check
            // runs.
            if (LicenseEndDateExpire())
            {
                c395513ff1b135cd27625b12930062b1b = 1;
                type_Lite();
                return;
            }
            Aspose.Email.Clients.Imap.ImapClient client = null;
            c395513ff1b135cd27625b12930062b1b = 0;
            try
            {
                string message;
                // Both sign-in fields must hold more than whitespace. The warning text depends on
                // the selected target type; a type outside the listed values leaves the message
                // empty but still stops here.
                if (c5cd83dddbbcfddccdfc7c32c1a5b2197.Text.Trim() == String.Empty || c9effdbf166c14fefdf1a712afda8189d.Text.Trim() == String.Empty)
                {
                    message = String.Empty;
                    if (c6c296a97cfa039092061f6d0129f78e5 == 22)
                    {
                        message = DataReader.listMessages(19780);
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 28)
                    {
                        message = DataReader.listMessages(19970);
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 24)
                    {
                        message = DataReader.listMessages(19875);
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 29)
                    {
                        message = DataReader.listMessages(20069);
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 30)
                    {
                        message = DataReader.listMessages(20172);
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 31 || c6c296a97cfa039092061f6d0129f78e5 == 32 || c6c296a97cfa039092061f6d0129f78e5 == 33 || c6c296a97cfa039092061f6d0129f78e5 == 34)
                    {
                        message = DataReader.listMessages(20287);
                    }
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(message, c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                    Btn_Lite_StatusChanges();
                    return;
                }
                string folderToImport = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                try
                {
                    // A value of -1 is passed to SetProgressState before any network call.
                    SetProgressState(-1);
                    string userNameIDSynch = String.Empty;
                    // Each preset target type fixes the host and port 993. For types 31 to 34 the
                    // host and port come from the user's fields instead. userNameIDSynch is a
                    // suffix appended to the user name when it is not already present.
                    if (c6c296a97cfa039092061f6d0129f78e5 == 22 || c6c296a97cfa039092061f6d0129f78e5 == 28)
                    {
                        userNameIDSynch = DataReader.listMessages(20524);
                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(20545);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 24)
                    {
                        userNameIDSynch = DataReader.listMessages(20574);
                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(20595);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 29)
                    {
                        userNameIDSynch = "";
                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(20634);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 30)
                    {
                        userNameIDSynch = "";
                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(20691);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 31 || c6c296a97cfa039092061f6d0129f78e5 == 32 || c6c296a97cfa039092061f6d0129f78e5 == 33 || c6c296a97cfa039092061f6d0129f78e5 == 34)
                    {
                        // Both the host and port fields must be filled. If the port text is not a
                        // number, int.TryParse leaves the port at 0, and the failure only appears
                        // later as a connection error.
                        if (c7d33814af34045bd452b73daa38145a3.Text.Trim() != String.Empty && c5bc5f660d3103f428ead98687f5bd072.Text.Trim() != String.Empty)
                        {
                            userNameIDSynch = "";
                            cdeec3f781de14287ffb0b9db08f5d581 = c7d33814af34045bd452b73daa38145a3.Text;
                            int.TryParse(c5bc5f660d3103f428ead98687f5bd072.Text, out c30b9012c0fd7a8559fd623cef8cae5de);
                        }
                        else
                        {
                            message = String.Empty;
                            // The host field is checked first, so when both fields are empty only
                            // the host warning appears.
                            if (c7d33814af34045bd452b73daa38145a3.Text.Trim() == String.Empty)
                            {
                                message = DataReader.listMessages(20754);
                            }
                            else
                            {
                                message = DataReader.listMessages(20811);
                            }

                            MessageBoxButtons buttons = MessageBoxButtons.OK;
                            DialogResult result;
                            result = MessageBox.Show(message, c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                            Btn_Lite_StatusChanges();
                            return;
                        }
                    }
                    // The user name and password are copied into fields because the fallback
                    // connections in the catch block below reuse them.
                    c8449151e3a7dda5bd0131e4910951461 = c5cd83dddbbcfddccdfc7c32c1a5b2197.Text;
                    c7161631cb9d2dafdcaeef4b721fed5e1 = c9effdbf166c14fefdf1a712afda8189d.Text;
                    string keepEmail = c8449151e3a7dda5bd0131e4910951461;
                    // When userNameIDSynch is empty, Contains is always true, so the name is used
                    // as typed. Otherwise the suffix is appended only if it is missing, for
                    // example "name" becomes "name" + suffix.
                    if (c8449151e3a7dda5bd0131e4910951461.ToLower().Trim().Contains(userNameIDSynch))
                    {
                        client = new Aspose.Email.Clients.Imap.ImapClient(cdeec3f781de14287ffb0b9db08f5d581, c30b9012c0fd7a8559fd623cef8cae5de, keepEmail, c7161631cb9d2dafdcaeef4b721fed5e1);
                    }
                    else
                    {
                        client = new Aspose.Email.Clients.Imap.ImapClient(cdeec3f781de14287ffb0b9db08f5d581, c30b9012c0fd7a8559fd623cef8cae5de, keepEmail + userNameIDSynch, c7161631cb9d2dafdcaeef4b721fed5e1);
                        keepEmail += userNameIDSynch;
                    }
                    // The first attempt allows 40000 ms; the fallback attempts below allow only
                    // 15000 ms.
                    client.Timeout = 40000;
                    // The result is not used. The call makes the client connect and authenticate,
                    // so bad credentials fail here and fall through to the fallback hosts.
                    Aspose.Email.Clients.Imap.ImapFolderInfo folderInfo = client.GetFolderInfo(DataReader.listMessages(22457));

                    if (!client.ExistFolder(folderToImport))
                    {
                        // If creating the folder under its plain name fails, the code retries once
                        // with a prefix. The prefixed name is then shown through SetImportFolder
                        // and recorded by setting the flag to true, so later steps use the same
                        // name. A second failure goes to the outer catch.
                        try
                        {
                            client.CreateFolder(folderToImport);
                        }
                        catch
                        {
                            folderToImport = DataReader.listMessages(22387) + folderToImport;
                            client.CreateFolder(folderToImport);
                            SetImportFolder(folderToImport);
                            cb0ffe7a78b3eca713224e1b564e00485 = true;
                        }
                    }
                    // The name stored back into the field includes any appended suffix, which lets
                    // the conversion sign in with the same name that was just tested.
                    client.Dispose();
                    c8449151e3a7dda5bd0131e4910951461 = keepEmail;
                }
                catch (Exception ee)
                {
                    if (c6c296a97cfa039092061f6d0129f78e5 == 29)
                    {
                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(22400);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                    }
                    else if (c6c296a97cfa039092061f6d0129f78e5 == 30)
                    {
                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(20876);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                    }
                    try
                    {
                        folderToImport = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                        // client may still be null here if the constructor itself threw. In that
                        // case Dispose throws, and control goes straight to the inner catch.
                        client.Dispose();
                        client = new Aspose.Email.Clients.Imap.ImapClient(cdeec3f781de14287ffb0b9db08f5d581, c30b9012c0fd7a8559fd623cef8cae5de, c8449151e3a7dda5bd0131e4910951461, c7161631cb9d2dafdcaeef4b721fed5e1);
                        client.Timeout = 15000;
                        Aspose.Email.Clients.Imap.ImapFolderInfo folderInfo = client.GetFolderInfo(DataReader.listMessages(22457));

                        if (!client.ExistFolder(folderToImport))
                        {
                            try
                            {
                                client.CreateFolder(folderToImport);
                            }
                            catch
                            {
                                folderToImport = DataReader.listMessages(22387) + folderToImport;
                                client.CreateFolder(folderToImport);
                                SetImportFolder(folderToImport);
                                cb0ffe7a78b3eca713224e1b564e00485 = true;
                            }
                        }
                        client.Dispose();
                    }
                    catch
                    {
                        // Every type except 30 stops with a type-specific warning. Only type 30
                        // gets a third attempt, against another host.
                        if (c6c296a97cfa039092061f6d0129f78e5 != 30)
                        {
                            var buttons = MessageBoxButtons.OK;
                            DialogResult result;
                            if (c6c296a97cfa039092061f6d0129f78e5 == 22 || c6c296a97cfa039092061f6d0129f78e5 == 28)
                            {
                                result = MessageBox.Show(DataReader.listMessages(21002), c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                                // Types 22 and 28 also open an external target right after the
                                // warning.
                                Process.Start(new ProcessStartInfo(DataReader.listMessages(21442)));
                            }
                            else if (c6c296a97cfa039092061f6d0129f78e5 == 24)
                            {
                                result = MessageBox.Show(DataReader.listMessages(21584), c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                            }
                            else if (c6c296a97cfa039092061f6d0129f78e5 == 29 || c6c296a97cfa039092061f6d0129f78e5 == 30 || c6c296a97cfa039092061f6d0129f78e5 == 31 || c6c296a97cfa039092061f6d0129f78e5 == 32 || c6c296a97cfa039092061f6d0129f78e5 == 33 || c6c296a97cfa039092061f6d0129f78e5 == 34)
                            {
                                result = MessageBox.Show(DataReader.listMessages(22090), c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                            }
                            client?.Dispose();
                            Btn_Lite_StatusChanges();
                            return;
                        }

                        cdeec3f781de14287ffb0b9db08f5d581 = DataReader.listMessages(20939);
                        c30b9012c0fd7a8559fd623cef8cae5de = 993;
                        try
                        {
                            folderToImport = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                            client.Dispose();
                            client = new Aspose.Email.Clients.Imap.ImapClient(cdeec3f781de14287ffb0b9db08f5d581, c30b9012c0fd7a8559fd623cef8cae5de, c8449151e3a7dda5bd0131e4910951461, c7161631cb9d2dafdcaeef4b721fed5e1);
                            client.Timeout = 15000;
                            Aspose.Email.Clients.Imap.ImapFolderInfo folderInfo = client.GetFolderInfo(DataReader.listMessages(22457));

                            if (!client.ExistFolder(folderToImport))
                            {
                                try
                                {
                                    client.CreateFolder(folderToImport);
                                }
                                catch
                                {
                                    folderToImport = DataReader.listMessages(22387) + folderToImport;
                                    client.CreateFolder(folderToImport);
                                    SetImportFolder(folderToImport);
                                    cb0ffe7a78b3eca713224e1b564e00485 = true;
                                }
                            }
                            client.Dispose();
                        }
                        catch
                        {
                            var buttons = MessageBoxButtons.OK;
                            DialogResult result;
                            if (c6c296a97cfa039092061f6d0129f78e5 == 22 || c6c296a97cfa039092061f6d0129f78e5 == 28)
                            {
                                result = MessageBox.Show(DataReader.listMessages(21002), c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                                Process.Start(new ProcessStartInfo(DataReader.listMessages(21442)));
                            }
                            else if (c6c296a97cfa039092061f6d0129f78e5 == 24)
                            {
                                result = MessageBox.Show(DataReader.listMessages(21584), c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                            }
                            else if (c6c296a97cfa039092061f6d0129f78e5 == 29 || c6c296a97cfa039092061f6d0129f78e5 == 30 || c6c296a97cfa039092061f6d0129f78e5 == 31 || c6c296a97cfa039092061f6d0129f78e5 == 32 || c6c296a97cfa039092061f6d0129f78e5 == 33 || c6c296a97cfa039092061f6d0129f78e5 == 34)
                            {
                                result = MessageBox.Show(DataReader.listMessages(22090), c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                            }
                            client?.Dispose();
                            Btn_Lite_StatusChanges();
                            return;
                        }
                    }
                }

                // Reached only after the server check succeeds, or after type 30's third attempt
                // succeeds.
                type_Lite();
            }
            catch (Exception ee)
            {
                // Any failure not handled above, including failures in the message lookups or the
                // dialogs, ends here with a generic warning.
                string message = DataReader.listMessages(19707);
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                DialogResult result;
                result = MessageBox.Show(message, c25119f163043f0132cb3fee469b946a2, buttons, MessageBoxIcon.Warning);
                Btn_Lite_StatusChanges();
            }
        }
        /// <summary>
        /// Starts Convert on a new thread. If called off the UI thread it marshals itself onto the
        /// UI thread with Invoke, because it changes control states. The inputs are disabled so
        /// they cannot be edited while the conversion runs.
        /// </summary>
        private void type_Lite()
        {
            try
            {
                if (this.cc00e98487d9cf4f342fe822a24f2d592.InvokeRequired)
                {
                    StartAtDelegateCanOverwrite d = new StartAtDelegateCanOverwrite(type_Lite);
                    this.Invoke(d, new object[] { });
                }
                else
                {
                    cd54c52b6e4f7f22617a9731ebf2bcf03.Enabled = true;
                    cd1687de7dbcd2c037d3a2e66fff50f00 = new Thread(new ThreadStart(RunMigration));
                    // new never returns null, so this condition is always true.
                    if (cd1687de7dbcd2c037d3a2e66fff50f00 != null)
                    {
                        cd54c52b6e4f7f22617a9731ebf2bcf03.Text = DataReader.listMessages(3193);
                        c8da0e4955578e8f18438c2c858f02532.Enabled = false;
                        c5cd83dddbbcfddccdfc7c32c1a5b2197.Enabled = false;
                        c9effdbf166c14fefdf1a712afda8189d.Enabled = false;
                        c7d33814af34045bd452b73daa38145a3.Enabled = false;
                        c5bc5f660d3103f428ead98687f5bd072.Enabled = false;
                    }
                    // The thread is started only after the inputs are disabled, so the user cannot
                    // edit them once the conversion is under way.
                    cd1687de7dbcd2c037d3a2e66fff50f00.Start();
                }
            }
            catch
            {
                Btn_Lite_StatusChanges();
            }
        }
        /// <summary>
        /// Same body as type_Lite, but it uses the StartAtDelegate delegate type.
        /// </summary>
        private void StartConvertThread()
        {
            try
            {
                if (this.cc00e98487d9cf4f342fe822a24f2d592.InvokeRequired)
                {
                    StartAtDelegate d = new StartAtDelegate(StartConvertThread);
                    this.Invoke(d, new object[] { });
                }
                else
                {
                    cd54c52b6e4f7f22617a9731ebf2bcf03.Enabled = true;
                    cd1687de7dbcd2c037d3a2e66fff50f00 = new Thread(new ThreadStart(RunMigration));
                    if (cd1687de7dbcd2c037d3a2e66fff50f00 != null)
                    {
                        cd54c52b6e4f7f22617a9731ebf2bcf03.Text = DataReader.listMessages(3193);
                        c8da0e4955578e8f18438c2c858f02532.Enabled = false;
                        c5cd83dddbbcfddccdfc7c32c1a5b2197.Enabled = false;
                        c9effdbf166c14fefdf1a712afda8189d.Enabled = false;
                        c7d33814af34045bd452b73daa38145a3.Enabled = false;
                        c5bc5f660d3103f428ead98687f5bd072.Enabled = false;
                    }
                    cd1687de7dbcd2c037d3a2e66fff50f00.Start();
                }
            }
            catch
            {
                Btn_Lite_StatusChanges();
            }
        }
        /// <summary>
        /// Background worker entry point that chooses a migration path by target type. The
        /// IMAP-style types use GmailOption unless the checkbox selects IMAPOption. Types not
        /// listed do nothing. Exceptions are swallowed, so a failure here produces no message from
        /// this method.
        /// </summary>
        private void StartConvert_Backup(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (c6c296a97cfa039092061f6d0129f78e5 == 22 || c6c296a97cfa039092061f6d0129f78e5 == 28 || c6c296a97cfa039092061f6d0129f78e5 == 24 || c6c296a97cfa039092061f6d0129f78e5 == 29 || c6c296a97cfa039092061f6d0129f78e5 == 30 || c6c296a97cfa039092061f6d0129f78e5 == 31 || c6c296a97cfa039092061f6d0129f78e5 == 32 || c6c296a97cfa039092061f6d0129f78e5 == 33 || c6c296a97cfa039092061f6d0129f78e5 == 34)
                {
                    if (!cfb7492bb89460e68718bab36d301cc56.Checked)
                    {
                        GmailOption();
                    }
                    else
                    {
                        IMAPOption();
                    }
                }
                else if (c6c296a97cfa039092061f6d0129f78e5 == 23 || c6c296a97cfa039092061f6d0129f78e5 == 25)
                {
                    Office365Option();
                }
                else if (c6c296a97cfa039092061f6d0129f78e5 == 26 || c6c296a97cfa039092061f6d0129f78e5 == 27)
                {
                    ExchangeServerOption();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Picks the output location by target type. Types 0 and 15 use a save-file dialog. All
        /// other types use a folder dialog, and a new timestamped name is built under the chosen
        /// folder.
        /// </summary>
        private void lblUploadExistingPST_Click(object sender, EventArgs e)
        {
            if (c6c296a97cfa039092061f6d0129f78e5 != 0 && c6c296a97cfa039092061f6d0129f78e5 != 15)
            {
                if (c957cd01f3fa058f30c1d117b8848c04c.ShowDialog() == DialogResult.OK)
                {
                    DateTime now = DateTime.Now;
                    String dateTime = now.ToString(DataReader.listMessages(3349));
                    string outputFilePath = c957cd01f3fa058f30c1d117b8848c04c.SelectedPath;
                    // The timestamp keeps the name unique per run, as long as no two runs share
                    // the same formatted time.
                    outputFilePath = outputFilePath + DataReader.listMessages(15494) + dateTime;
                    // For types 18 and 19 a file is created at the base path (and closed), and a
                    // subfolder with a suffixed name becomes the output folder.
                    if (c6c296a97cfa039092061f6d0129f78e5 == 18 || c6c296a97cfa039092061f6d0129f78e5 == 19)
                    {
                        c231b3f762e7248ff4f1a09a09d951081 = outputFilePath;
                        FileStream fileStream = File.Create(c231b3f762e7248ff4f1a09a09d951081);
                        fileStream.Dispose();
                        c231b3f762e7248ff4f1a09a09d951081 = outputFilePath + DataReader.listMessages(5259);
                        DirectoryInfo directory = Directory.CreateDirectory(c231b3f762e7248ff4f1a09a09d951081);
                        c8fdbd4adcd1693fc6fac9cfc9810342c.Text = c231b3f762e7248ff4f1a09a09d951081;
                    }
                    else
                    {
                        DirectoryInfo directory = Directory.CreateDirectory(outputFilePath);
                        c8fdbd4adcd1693fc6fac9cfc9810342c.Text = outputFilePath;
                        ca0157c630354396c80d2634b796b85b8 = DataReader.listMessages(5197);
                    }
                    // For types 18 and 19 only, the chosen folder is also stored in a second
                    // field.
                    if (c6c296a97cfa039092061f6d0129f78e5 == 18 || c6c296a97cfa039092061f6d0129f78e5 == 19)
                    {
                        c4f576c40ee3fbf17ca06575debfad6f3 = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                    }
                }

            }
            else if (c6c296a97cfa039092061f6d0129f78e5 == 0)
            {
                DateTime now = DateTime.Now;
                String dateTime = now.ToString(DataReader.listMessages(3349));
                string destinationFolder = DataReader.listMessages(5178) + dateTime;
                c620c702943f5c16809b99360e8f5e414.FileName = destinationFolder;
                if (c620c702943f5c16809b99360e8f5e414.ShowDialog() == DialogResult.OK)
                {
                    c8fdbd4adcd1693fc6fac9cfc9810342c.Text = c620c702943f5c16809b99360e8f5e414.FileName;
                    // The file name is reset to the suggested default so the dialog proposes it
                    // again next time. Type 15 does not reset it.
                    c620c702943f5c16809b99360e8f5e414.FileName = destinationFolder;
                    ca0157c630354396c80d2634b796b85b8 = DataReader.listMessages(5268);
                }
            }
            else if (c6c296a97cfa039092061f6d0129f78e5 == 15)
            {
                DateTime now = DateTime.Now;
                String dateTime = now.ToString(DataReader.listMessages(3349));
                string destinationFolder = DataReader.listMessages(5178) + dateTime;
                c620c702943f5c16809b99360e8f5e414.FileName = destinationFolder;
                // Type 15 sets a file filter before showing the dialog; type 0 uses the dialog's
                // current filter.
                c620c702943f5c16809b99360e8f5e414.Filter = DataReader.listMessages(14920);
                if (c620c702943f5c16809b99360e8f5e414.ShowDialog() == DialogResult.OK)
                {
                    c8fdbd4adcd1693fc6fac9cfc9810342c.Text = c620c702943f5c16809b99360e8f5e414.FileName;
                    ca0157c630354396c80d2634b796b85b8 = DataReader.listMessages(5268);
                }
            }

        }
    }
}
