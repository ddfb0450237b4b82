/*
 * Updates the main window's progress, status, wait and destination controls from any thread, and
 * fills the results grid and account menu when a mailbox load finishes. Each method checks
 * InvokeRequired and, when called off the UI thread, re-runs itself through the form's Invoke,
 * which blocks until the UI thread has run it. Integer codes select the display: 0 and negative
 * values are commands, and positive values are progress amounts. The methods share conversionType,
 * lastError, contacts, accountNames and mailEntries. ApplyLicense registers license data with the
 * Aspose.Email and MailBee libraries. Exceptions are caught and discarded at almost every level,
 * so a failing step leaves the UI partly updated without any report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Aspose.Email;
using Aspose;
using Microsoft;
using MailBee.Mime;
using WelneLix.Properties;
using Microsoft.Win32;
using Chilkat;
using ResourceStore;


namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Stores the combo box's selected index in fileNameFormat; the value is -1 when nothing is
        /// selected.
        /// </summary>
        private void OnAccountSelectionChanged(object sender, EventArgs e)
        {
            fileNameFormat = accountComboBox.SelectedIndex;
        }

        /// <summary>
        /// Drives the load cycle. Code 0 resets the grid, entry list and menu and shows the loading
        /// text. Code 1 builds the "Name (address)" entries, shows the results tab and matches each
        /// account row to an entry. Code -1 shows an alternate status text. Positive codes also set
        /// the progress bar.
        /// </summary>
        private void HandleLoadState(int iControl)
        {
            try
            {

                // Marshalling is decided by mainPanel, but all of these controls belong to the
                // same form.
                if (mainPanel.InvokeRequired == false)
                {
                    progressLabel.Visible = true;
                    progressBar.Visible = true;
                    // Only positive codes go into progressBar.Value, because 0 and -1 are commands
                    // here. A value outside the bar's Minimum..Maximum throws
                    // ArgumentOutOfRangeException, which the outer catch absorbs, so the rest of
                    // the branch is skipped.
                    if (iControl > 0)
                    {
                        progressBar.Value = iControl;
                    }

                    try
                    {
                        if (iControl == 0)
                        {
                            progressLabel.Visible = true;
                            progressLabel.Text = ResourceStrings.GetString(15515);
                            actionButton.Enabled = false;
                            // Clearing the grid, mailEntries and the menu together keeps them in
                            // step, since code 1 later indexes grid rows by account position.
                            mailboxGrid.Rows.Clear();
                            mailEntries.Clear();
                            accountMenu.Items.Clear();

                            // Only conversion types 25, 26 and 27 relabel the second grid column;
                            // for any other type the header keeps its current text.
                            if (conversionType == 25)
                            {
                                mailboxGrid.Columns[1].HeaderText = ResourceStrings.GetString(15570);
                            }
                            else
                            {
                                if ((conversionType == 26) || (conversionType == 27))
                                {
                                    mailboxGrid.Columns[1].HeaderText = ResourceStrings.GetString(13723);
                                }
                            }
                        }
                        else if (iControl == 1)
                        {

                            List<string> listAccountsSelected = new List<string>();
                            List<string> listUserName = new List<string>();

                            // With 100 or more contacts, the SearchMails dialog lets the user
                            // choose entries instead of listing every contact.
                            if (contacts.Length >= 100)
                            {
                                SearchMails frmSearchMails = new SearchMails(contacts, conversionType);

                                try
                                {
                                    // These assignments are guarded so that a failure here still
                                    // lets the dialog open.
                                    frmSearchMails.strMessageBoxCaption = caption;
                                    frmSearchMails.conversionType = conversionType;
                                }
                                catch { }

                                frmSearchMails.ShowDialog();

                                // Entries are taken from the dialog only when iButtonPressed is 2;
                                // any other result leaves mailEntries empty, so the fallback below
                                // lists all contacts.
                                if (frmSearchMails.iButtonPressed == 2)
                                {
                                    listUserName = frmSearchMails.strUserName;
                                    listAccountsSelected = frmSearchMails.strAccountsSelected;

                                    // The two lists are paired by index. If strAccountsSelected is
                                    // shorter, the out-of-range read throws inside the try and
                                    // that pair is skipped.
                                    for (int m = 0; m < listUserName.Count; m++)
                                    {
                                        try
                                        {
                                            string strEmailId = listAccountsSelected[m];
                                            string strDispName = listUserName[m];

                                            string entry = strDispName + " (" + strEmailId + ")";
                                            mailEntries.Add(entry);
                                        }
                                        catch { }
                                    }
                                }
                                // The dialog is disposed whatever the user chose, after its lists
                                // have been read.
                                frmSearchMails.Dispose();
                            }

                            if (mailEntries.Count == 0)   ///// no more records available, hence do normal process of selecting all contact record in 
                            {
                                for (int m = 0; m < contacts.Length; m++)
                                {
                                    try
                                    {
                                        // A contact with no addresses, or whose first entry is not
                                        // a MailAddress, throws here and is left out of the list.
                                        string strEmailId = ((MailAddress)contacts[m].EmailAddresses[0]).Address;
                                       // An address starting with "cn=" (any case) is replaced by
                                       // the contact's second address when one exists; otherwise
                                       // the "cn=" value is kept.
                                       if (strEmailId.IndexOf("cn=",0, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            if (contacts[m].EmailAddresses.Count > 1)
                                            {
                                                strEmailId = ((MailAddress)contacts[m].EmailAddresses[1]).Address;
                                            }
                                        }
                                        string strPrimaryEmail = strEmailId;
                                        
                                        
                                        string[] arrMail = strPrimaryEmail.Split(',');
                                        string entry = contacts[m].DisplayName + " (" + arrMail[0] + ")";

                                        mailEntries.Add(entry);
                                    }
                                    catch { }
                                }
                            }

                            // Removing and then inserting at index 1 places the results tab
                            // second, whatever its earlier position was, before it is selected.
                            tabs.TabPages.Remove(resultsTabPage);
                            tabs.TabPages.Insert(1, resultsTabPage);
                            progressLabel.Visible = false;
                            progressLabel.Text = "";
                            progressBar.Visible = false;
                            tabs.SelectedIndex = 1;
                            actionButton.Enabled = true;

                            // Each account name gets one row whose second and third cells start
                            // with placeholder texts. Rows are addressed by i, which assumes the
                            // grid was emptied by an earlier code 0 call.
                            for (int i = 0; i < accountNames.Count; i++)
                            {
                                try
                                {
                                    int n = mailboxGrid.Rows.Add();
                                    mailboxGrid.Rows[i].Cells[0].Value = accountNames[i];
                                    mailboxGrid.Rows[i].Cells[1].Value = @"Mail File Not Found";
                                    mailboxGrid.Rows[i].Cells[2].Value = @"...";
                                }
                                catch { }
                            }

                            ToolStripMenuItem menuItem = null;
                            // Menu items follow the order of mailEntries, one item per entry,
                            // including duplicates.
                            for (int i = 0; i < mailEntries.Count; i++)
                            {
                                try
                                {
                                    // Each entry becomes a context-menu item handled by
                                    // OnAccountMenuItemClick.
                                    menuItem = (ToolStripMenuItem)accountMenu.Items.Add(mailEntries[i]);
                                    menuItem.Click += new EventHandler(OnAccountMenuItemClick);
                                }
                                catch { }
                            }


                            // Every entry is tested against every account, and a later match
                            // overwrites an earlier one, so the last matching entry in mailEntries
                            // wins for that row.
                            for (int i = 0; i < accountNames.Count; i++)
                            {
                                try
                                {
                                    string strFullName = accountNames[i];

                                    for (int j = 0; j < mailEntries.Count; j++)
                                    {
                                        try
                                        {
                                            string strItem = mailEntries[j];

                                            // A case-sensitive substring test is followed by a
                                            // case-insensitive one, so "Ann" also matches an entry
                                            // containing "ann".
                                            if (strItem.Contains(strFullName))
                                            {
                                                mailboxGrid.Rows[i].Cells[1].Value = strItem;
                                            }
                                            else
                                            {
                                                if (strItem.IndexOf(strFullName, 0, StringComparison.OrdinalIgnoreCase) != -1)
                                                {
                                                    mailboxGrid.Rows[i].Cells[1].Value = strItem;
                                                }
                                                else
                                                {
                                                    int iIndex = strFullName.IndexOf('@');

                                                    if (iIndex == -1)
                                                    {
                                                        iIndex = strFullName.IndexOf('.');
                                                    }

                                                    if (iIndex != -1)
                                                    {
                                                        // A name that begins with '@' or '.' yields an empty
                                                        // key, which every entry contains, so that row takes
                                                        // the last entry.
                                                        string strShortName = strFullName.Substring(0, iIndex);

                                                        if (strItem.Contains(strShortName))
                                                        {
                                                            mailboxGrid.Rows[i].Cells[1].Value = strItem;
                                                        }
                                                        else
                                                        {
                                                            if (strItem.IndexOf(strShortName, 0, StringComparison.OrdinalIgnoreCase) != -1)
                                                            {
                                                                mailboxGrid.Rows[i].Cells[1].Value = strItem;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        catch { };
                                    }

                                }
                                catch { }

                            }

                        }
                        else
                        {
                            // Codes other than 0, 1 and -1 change nothing beyond the progress bar
                            // handling above.
                            if (iControl == -1)
                            {
                                progressLabel.Visible = true;
                                progressLabel.Text = ResourceStrings.GetString(15618);
                            }
                        }
                    }
                    catch { }


                }
                else      /////   update form
                {
                    // The same code is passed back through Invoke, so the UI thread runs the
                    // branch above with identical input.
                    LoadMailsDelegate m = new LoadMailsDelegate(HandleLoadState);

                    object[] arInvokeparameters = {
                        iControl
                    };

                    object objResult = this.Invoke(m, arInvokeparameters);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows or hides waitLabel on the UI thread; the value is passed through unchanged when
        /// marshalled.
        /// </summary>
        private void SetWaitVisible(bool bStatus)
        {
            try
            {
                if (mainPanel.InvokeRequired == false)
                {
                    if (bStatus == true)
                    {
                        waitLabel.Visible = true;
                    }
                    else
                    {
                        waitLabel.Visible = false;
                    }
                }
                else
                {
                    ShowStatusCallback m = new ShowStatusCallback(SetWaitVisible);

                    object[] inv = new object[]
                    {
                        bStatus
                    };

                    object objResult = this.Invoke(m, inv);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a code to the progress bar and label. The first block handles -1, -2 and -3 and bar
        /// values. The second block repeats -1 to -3 and adds texts for 0, 1 and counts above 1.
        /// Called off the UI thread, each block invokes the whole method, so its body runs twice on
        /// the UI thread.
        /// </summary>
        private void UpdateStatusMessage(int iControl)
        {

            try
            {
                if (mainPanel.InvokeRequired == false)
                {
                    if (iControl == -1)
                    {
                        progressLabel.Visible = true;

                        // For -1 and -2, conversion type 20 picks its own text, and for -2, type
                        // 21 picks a third one.
                        if (conversionType != 20)
                        {
                            progressLabel.Text = ResourceStrings.GetString(16012);
                        }
                        else
                        {
                            progressLabel.Text = ResourceStrings.GetString(15927);
                        }

                        progressBar.Visible = false;
                    }
                    else if (iControl == -2)
                    {
                        progressLabel.Visible = true;

                        if (conversionType != 20)
                        {
                            if (conversionType == 21)
                            {
                                progressLabel.Text = ResourceStrings.GetString(16172);
                            }
                            else
                            {
                                progressLabel.Text = ResourceStrings.GetString(16233);
                            }
                        }
                        else
                        {
                            progressLabel.Text = ResourceStrings.GetString(16091);
                        }

                        progressBar.Visible = false;
                    }
                    else if (iControl == -3)
                    {
                        progressLabel.Visible = true;
                        progressLabel.Text = ResourceStrings.GetString(16308);
                    }
                    else
                    {
                        // Zero and positive codes show the bar; only positive codes set its value,
                        // and a value out of range throws into the surrounding catch.
                        progressBar.Visible = true;
                        progressLabel.Visible = true;

                        if (iControl > 0)
                        {
                            progressBar.Value = iControl;
                        }
                    }

                }
                else
                {
                    ItemCountCallback m = new ItemCountCallback(UpdateStatusMessage);

                    object[] arInvokeparameters = {
                        iControl
                    };

                    object objResult = this.Invoke(m, arInvokeparameters);
                }
            }
            catch { }

            // The second block checks progressLabel rather than mainPanel, but it depends on the
            // same UI thread.
            try
            {
                if (progressLabel.InvokeRequired == false)
                {
                    if (iControl == -1)
                    {
                        progressLabel.Visible = true;

                        if (conversionType != 20)
                        {
                            progressLabel.Text = ResourceStrings.GetString(16012);
                        }
                        else
                        {
                            progressLabel.Text = ResourceStrings.GetString(15927);
                        }

                        progressBar.Visible = false;
                    }
                    else if (iControl == -2)
                    {
                        progressLabel.Visible = true;

                        if (conversionType != 20)
                        {
                            if (conversionType == 21)
                            {
                                progressLabel.Text = ResourceStrings.GetString(16172);
                            }
                            else
                            {
                                progressLabel.Text = ResourceStrings.GetString(16233);
                            }
                        }
                        else
                        {
                            progressLabel.Text = ResourceStrings.GetString(16091);
                        }


                        progressBar.Visible = false;
                    }
                    else if (iControl == -3)
                    {
                        progressLabel.Visible = true;
                        progressLabel.Text = ResourceStrings.GetString(16308);
                    }
                    else if (iControl == 0)
                    {
                        progressLabel.Visible = true;
                        progressLabel.Text = ResourceStrings.GetString(16373);
                    }
                    else if (iControl == 1)
                    {
                        progressLabel.Visible = true;
                        string strMessage = string.Empty;
                        // Code 1 joins two fixed strings with no number in between.
                        strMessage = strMessage + ResourceStrings.GetString(16422) + ResourceStrings.GetString(16469);
                        progressLabel.Text = strMessage;
                    }
                    else if (iControl > 1)
                    {
                        progressLabel.Visible = true;
                        string strMessage = string.Empty;
                        // For a count above 1 the number sits between two strings; for example, 5
                        // gives string 16484, then "5", then string 16533.
                        strMessage = strMessage + ResourceStrings.GetString(16484) + iControl.ToString() + ResourceStrings.GetString(16533);
                        progressLabel.Text = strMessage;
                    }

                }
                else
                {
                    ItemCountCallback m = new ItemCountCallback(UpdateStatusMessage);

                    object[] arInvokeparameters = {
                        iControl
                    };

                    object objResult = this.Invoke(m, arInvokeparameters);
                }
            }
            catch { }
        }

        /// <summary>
        /// Works like UpdateStatusMessage with a separate text table. The first block sets the bar
        /// for positive codes, and the second builds label text that includes lastError for most
        /// codes.
        /// </summary>
        private void UpdateProgressBar(int iControl)
        {
            try
            {
                if (mainPanel.InvokeRequired == false)
                {

                    progressBar.Visible = true;
                    progressLabel.Visible = true;



                    // As elsewhere, only positive values reach progressBar.Value, so the bar keeps
                    // its previous value on 0 or negative codes.
                    if (iControl > 0)
                    {
                        progressBar.Value = iControl;
                    }

                }
                else
                {
                    ProgressCallback m = new ProgressCallback(UpdateProgressBar);

                    object[] arInvokeparameters = {
                        iControl
                    };

                    object objResult = this.Invoke(m, arInvokeparameters);
                }
            }
            catch { }

            try
            {
                if (progressLabel.InvokeRequired == false)
                {
                    if (iControl == -1)
                    {
                        progressLabel.Visible = true;
                        progressLabel.Text = ResourceStrings.GetString(15707);
                    }
                    else if (iControl == -2)
                    {
                        progressLabel.Visible = true;
                        string strMessage = string.Empty;
                        // For -2, lastError is appended after the fixed text.
                        strMessage = ResourceStrings.GetString(15768) + lastError;
                        progressLabel.Text = strMessage;
                    }
                    else if (iControl == 0)
                    {
                        progressLabel.Visible = true;
                        progressLabel.Text = ResourceStrings.GetString(15793);
                    }
                    else if (iControl == 1)
                    {
                        progressLabel.Visible = true;
                        string strMessage = string.Empty;
                        // For code 1, lastError comes first, followed by a string, the number 1
                        // and string 15851.
                        strMessage = strMessage + lastError + ResourceStrings.GetString(15844) + iControl.ToString() + ResourceStrings.GetString(15851);
                        progressLabel.Text = strMessage;
                    }
                    else
                    {
                        // Every other code, counts above 1 and negatives below -2 alike, uses
                        // string 15888. For example, 3 gives lastError, string 15844, "3", string
                        // 15888.
                        progressLabel.Visible = true;
                        string strMessage = string.Empty;
                        strMessage = strMessage + lastError + ResourceStrings.GetString(15844) + iControl.ToString() + ResourceStrings.GetString(15888);
                        progressLabel.Text = strMessage;
                    }
                }
                else
                {
                    ProgressCallback m = new ProgressCallback(UpdateProgressBar);

                    object[] arInvokeparameters = {
                        iControl
                    };

                    object objResult = this.Invoke(m, arInvokeparameters);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a message either to the progress label or to the title label, depending on
        /// targetLabelIndex.
        /// </summary>
        private void SetStatusText(string strErrorMsg, bool bFlag)
        {
            try
            {
                if (titleLabel.InvokeRequired == false)
                {
                    // Only a targetLabelIndex of 4 sends the text to progressLabel; every other
                    // value, including 0, replaces the title text.
                    if (targetLabelIndex == 4)
                    {
                        progressLabel.Text = strErrorMsg;
                    }
                    else
                    {
                        titleLabel.Text = strErrorMsg;
                    }
                }
                else
                {
                    // Both arguments are forwarded so the UI-thread call receives the same pair.
                    MessageCallback m = new MessageCallback(SetStatusText);

                    object[] inv = new object[]
                    {
                        strErrorMsg,
                        bFlag
                    };

                    object objResult = this.Invoke(m, inv);
                }
            }
            catch { }
        }

        /// <summary>
        /// Puts the given text into destinationTextBox on the UI thread.
        /// </summary>
        private void SetInfoText(string strEmail)

        {
            try
            {
                if (mainPanel.InvokeRequired == false)
                {
                    destinationTextBox.Text = strEmail;
                }
                else
                {
                    InfoTextUpdater m = new InfoTextUpdater(SetInfoText);

                    object[] inv = new object[]
                    {
                        strEmail
                    };

                    object objResult = this.Invoke(m, inv);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers license data with Aspose.Email and assigns a MailBee license key. Each step
        /// has its own catch, so a failure in the first does not stop the second.
        /// </summary>
        private void ApplyLicense()
        {
            try
            {
                string chilkatToken = "ASPOSE_EMAIL_LICENSE_BASE64_PLACEHOLDER";

                // The text is Base64-decoded to bytes and read as UTF-8; invalid Base64 throws
                // FormatException, which ends this block without setting a license.
                byte[] data = System.Convert.FromBase64String(chilkatToken);
                string agent = System.Text.Encoding.UTF8.GetString(data);

                // The decoded text is converted back to UTF-8 bytes so it can be given to
                // SetLicense as a stream.
                byte[] bufere = System.Text.Encoding.UTF8.GetBytes(agent);

                using (MemoryStream stream = new MemoryStream(bufere))
                {
                    Aspose.Email.License license = new Aspose.Email.License();
                    // The stream is disposed after SetLicense returns.
                    license.SetLicense(stream);
                }
            }
            catch { };

            try
            {
                // The key is assigned to a static property, so it applies process-wide to the
                // MailBee library.
                MailBee.Global.LicenseKey = "MAILBEE_LICENSE_KEY_PLACEHOLDER";
            }
            catch { }

            // licenseStatus receives a fixed string built by concatenation; this assignment sits
            // outside any try block.
            licenseStatus = "Glob.UnlockBundle(\"CHILKAT_UNLOCK_CODE_PLACEHOLDER\")" + ".";
        }
    }
}
