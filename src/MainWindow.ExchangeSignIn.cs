/*
 * Signs the form in to an Exchange Web Services mailbox through Aspose.Email and puts the form's
 * controls back into an idle state afterwards. ExchangeServerOption checks that the account,
 * password and server fields are filled, builds the service URL, splits the account text into an
 * email and a user name, creates Client and reads the mailbox info and, if asked, the mailbox
 * list. After a completed sign-in it hands off to StartMailboxLoading, which starts ConnectWorker
 * on a new thread and locks the input fields. A failed sign-in shows a message and calls
 * ResetControls, which runs on the UI thread, clears the run flags and picks the visible controls
 * from conversionType. OnAccountMenuItemClick writes a chosen menu text into one mailbox grid row.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Aspose.Email.PersonalInfo;
using Aspose.Email.Clients.Exchange.WebService;
using System.Net;
using System.Threading;
using ResourceStore;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Created by ExchangeServerOption from the service URL and credentials. ResetControls
        /// disposes it and sets it to null when conversionType is 22 to 34, so code that reads it
        /// after such a reset sees null.
        /// </summary>
        public Aspose.Email.Clients.Exchange.WebService.IEWSClient Client { get; set; }
        /// <summary>
        /// Filled by GetMailboxes when the get-mailboxes box is checked, and it keeps its previous
        /// value if that call throws.
        /// </summary>
        private Contact[] contacts;
        /// <summary>
        /// Set from GetMailboxInfo right after each sign-in.
        /// </summary>
        private Aspose.Email.Clients.Exchange.ExchangeMailboxInfo currentMailboxInfo;
        /// <summary>
        /// Starts as the same object as currentMailboxInfo after each sign-in.
        /// </summary>
        private Aspose.Email.Clients.Exchange.ExchangeMailboxInfo selectedMailboxInfo;
        /// <summary>
        /// Decides which controls ResetControls shows, hides and enables, by comparing it against
        /// fixed groups of numbers.
        /// </summary>
        private int conversionType;
        private bool isCancelled;
        private bool attachmentSaved;
        /// <summary>
        /// Holds the ConnectWorker thread started by StartConnecting or StartMailboxLoading.
        /// ResetControls only sets this reference to null and does not stop the thread.
        /// </summary>
        private Thread conversionThread;
        private Button actionButton;
        private Panel mainPanel;
        private ComboBox accountComboBox;
        private Label optionLabel;
        private Label accountLabel;
        private TextBox accountTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Button closeButton;
        private Label hintLabel;
        private ComboBox formatComboBox;
        private TextBox destinationTextBox;
        private Label progressLabel;
        private ProgressBar progressBar;
        private TextBox portTextBox;
        private TextBox hostTextBox;
        private CheckBox getMailboxesCheckBox;
        private ContextMenuStrip accountMenu;
        private DataGridView mailboxGrid;
        private GroupBox connectionGroupBox;
        private Button cancelButton;
        private ComboBox authComboBox;
        /// <summary>
        /// True only after GetMailboxes returns without throwing. It is cleared when the
        /// get-mailboxes box is unchecked and left unchanged if the listing throws.
        /// </summary>
        private bool mailboxesLoaded;
        private int ExportId;
        private bool isCancelled3;
        private string statusText;
        private bool isScanCancelled;
        private string caption;
        /// <summary>
        /// Returns the form to its idle state from any thread, calling itself again through Invoke
        /// when it is off the UI thread. The whole body sits in a try with an empty catch, so the
        /// first exception ends the method and the later steps, such as clearing
        /// destinationTextBox, are skipped.
        /// </summary>
        private void ResetControls()
        {
            try
            {
                if (this.mainPanel.InvokeRequired)
                {
                    // Invoke blocks until the UI thread has run the reset, so the caller resumes
                    // only after the controls are restored.
                    this.Invoke(new CloseCallback(this.ResetControls));
                }
                else
                {
                    // Clearing these flags lets the next run start without a stale cancel or saved
                    // state.
                    this.attachmentSaved = false;
                    this.connectionGroupBox.Visible = false;
                    this.cancelButton.Visible = false;
                    this.isScanCancelled = false;
                    this.conversionThread = null;
                    this.actionButton.Enabled = true;
                    this.progressBar.Visible = false;
                    this.progressLabel.Visible = false;
                    // This is the default caption. The check below can overwrite it, so it has to
                    // be set first.
                    this.actionButton.Text = ResourceStore.ResourceStrings.GetString(12193);
                    this.isCancelled = false;
                    this.formatComboBox.Enabled = true;
                    // For types 25, 26 and 27 with the get-mailboxes box checked, the caption set
                    // above is replaced with a different one.
                    if (this.conversionType == 25 || this.conversionType == 26 || this.conversionType == 27)
                    {
                        if (this.getMailboxesCheckBox.Checked)
                        {
                            this.actionButton.Text = ResourceStore.ResourceStrings.GetString(2695);
                        }
                    }
                    // Listed types hide the account combo box, and all other types show and enable
                    // it. Type 25, for example, is not listed, so it is shown here, but the block
                    // for 22 to 34 below hides it again, so that later block decides for those
                    // types.
                    if (this.conversionType == 0 || this.conversionType == 5 || this.conversionType == 12 || this.conversionType == 13 || this.conversionType == 15 || this.conversionType == 16 || this.conversionType == 18 || this.conversionType == 19 || this.conversionType == 20 || this.conversionType == 21)
                    {
                        this.accountComboBox.Enabled = false;
                        this.accountComboBox.Visible = false;
                        this.optionLabel.Visible = false;
                        // Type 12 also turns the authentication choice back on.
                        if (this.conversionType == 12)
                        {
                            this.authComboBox.Enabled = true;
                        }
                    }
                    else
                    {
                        this.accountComboBox.Visible = true;
                        this.optionLabel.Visible = true;
                        this.accountComboBox.Enabled = true;
                        this.accountComboBox.Visible = true;
                    }
                    // For types 22 to 34 the old client is released, and the account and password
                    // fields are shown in place of the destination fields.
                    if (this.conversionType == 22 || this.conversionType == 23 || this.conversionType == 24 || this.conversionType == 25 || this.conversionType == 26 || this.conversionType == 27 || this.conversionType == 28 || this.conversionType == 29 || this.conversionType == 30 || this.conversionType == 31 || this.conversionType == 32 || this.conversionType == 33 || this.conversionType == 34)
                    {
                        // Dispose has its own try so that a null Client or a failing Dispose does
                        // not stop the reset. Client is cleared either way.
                        try
                        {
                            this.Client.Dispose();
                        }
                        catch
                        {
                        }
                        this.Client = null;
                        this.statusText = ResourceStore.ResourceStrings.GetString(5197);
                        this.accountComboBox.Enabled = false;
                        this.accountComboBox.Visible = false;
                        this.optionLabel.Visible = false;
                        this.hintLabel.Visible = false;
                        this.destinationTextBox.Visible = false;
                        this.closeButton.Visible = false;
                        this.accountLabel.Visible = true;
                        this.accountTextBox.Visible = true;
                        // Type 25 hides the password row, yet the password box is still enabled
                        // below.
                        if (this.conversionType == 25)
                        {
                            this.passwordLabel.Visible = false;
                            this.passwordTextBox.Visible = false;
                        }
                        else
                        {
                            this.passwordLabel.Visible = true;
                            this.passwordTextBox.Visible = true;
                        }
                        // Re-enables the fields that StartConnecting and StartMailboxLoading
                        // disabled.
                        this.accountTextBox.Enabled = true;
                        this.passwordTextBox.Enabled = true;
                        this.hostTextBox.Enabled = true;
                        this.portTextBox.Enabled = true;
                    }
                    // These steps run for every conversion type.
                    this.destinationTextBox.Enabled = true;
                    this.closeButton.Enabled = true;
                    this.destinationTextBox.Text = "";
                    this.isCancelled3 = false;
                    this.ExportId = 0;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes the clicked item's text into column 1 of the grid row whose index is kept in
        /// accountMenu.Tag. Tag must hold a boxed int that is a valid row index, or the cast or the
        /// indexer throws. The item whose text equals resource string 19380 clears the cell
        /// instead.
        /// </summary>
        private void OnAccountMenuItemClick(object sender, EventArgs e)
        {
            // Clicks from anything other than a ToolStripItem are ignored.
            if (!(sender is ToolStripItem))
            {
                return;
            }
            ToolStripItem toolStripItem = (ToolStripItem)sender;
            if (toolStripItem.Text == ResourceStore.ResourceStrings.GetString(19380))
            {
                this.mailboxGrid.Rows[(int)this.accountMenu.Tag].Cells[1].Value = "";
                return;
            }
            this.mailboxGrid.Rows[(int)this.accountMenu.Tag].Cells[1].Value = toolStripItem.Text;
        }
        /// <summary>
        /// Starts ConnectWorker on a new thread, going through Invoke first when called off the UI
        /// thread. The action button stays enabled with a new caption, while the close, account and
        /// password controls are locked until ResetControls unlocks them. If creating or starting
        /// the thread throws, the catch resets the form.
        /// </summary>
        private void StartConnecting()
        {
            try
            {
                if (this.mainPanel.InvokeRequired)
                {
                    this.Invoke(new CompletedCallback(this.StartConnecting));
                }
                else
                {
                    this.actionButton.Enabled = true;
                    this.conversionThread = new Thread(new ThreadStart(this.ConnectWorker));
                    if (this.conversionThread != null)
                    {
                        this.actionButton.Text = ResourceStore.ResourceStrings.GetString(3193);
                        this.closeButton.Enabled = false;
                        this.accountTextBox.Enabled = false;
                        this.passwordTextBox.Enabled = false;
                    }
                    // The thread starts only after the fields are locked, so ConnectWorker never
                    // runs while they can still be edited.
                    this.conversionThread.Start();
                }
            }
            catch
            {
                this.ResetControls();
            }
        }
        /// <summary>
        /// Validates the fields, signs in and reads the mailbox data on the calling thread, then
        /// starts the worker through StartMailboxLoading. Blank account, password or server text
        /// shows message 19395, a failed sign-in shows 19590, and an exception outside the inner
        /// try shows 19707, each followed by a reset. Only a completed sign-in reaches
        /// StartMailboxLoading.
        /// </summary>
        public void ExchangeServerOption()
        {
            try
            {
                // The blank checks trim the text, but the password is later passed exactly as
                // typed, so surrounding spaces remain part of it.
                if (!(this.accountTextBox.Text.Trim() == string.Empty) && !(this.passwordTextBox.Text.Trim() == string.Empty) && !(this.hostTextBox.Text.Trim() == string.Empty))
                {
                    try
                    {
                        // HandleLoadState(0) runs before sign-in when the mailbox list is wanted,
                        // and HandleLoadState(1) runs after the list arrives. Otherwise the
                        // progress bar gets -1.
                        if (this.getMailboxesCheckBox.Checked)
                        {
                            this.HandleLoadState(0);
                        }
                        else
                        {
                            this.UpdateProgressBar(-1);
                        }
                        try
                        {
                            // The cast gives the enum's numeric value. A value of 0
                            // (SystemDefault) is left alone, and any other setting is replaced by
                            // TLS 1.2 alone for every later connection in the application domain.
                            int securityProtocol = (int)ServicePointManager.SecurityProtocol;
                            if (securityProtocol != 0)
                            {
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            }
                        }
                        catch
                        {
                        }
                        // The service URL is the server field wrapped between two
                        // resource strings.
                        string serviceUrl = ResourceStore.ResourceStrings.GetString(19533) + this.hostTextBox.Text + ResourceStore.ResourceStrings.GetString(19550);
                        // The account field is split at the first occurrence of one separator, or
                        // of a second one if the first is absent. The part before it goes to email
                        // and the part after it to userName. For example, in a 7-character text
                        // with the separator at index 3, email gets characters 0–2 and userName
                        // gets 4–6. Only one character is skipped at separatorIndex + 1, so both
                        // separators are taken to be one character long.
                        int separatorIndex = this.accountTextBox.Text.IndexOf(ResourceStore.ResourceStrings.GetString(3190));
                        if (separatorIndex == -1)
                        {
                            separatorIndex = this.accountTextBox.Text.IndexOf(ResourceStore.ResourceStrings.GetString(19587));
                        }
                        string userName = string.Empty;
                        string email = string.Empty;
                        // With no separator, email stays empty and the whole text becomes
                        // userName. A separator at index 0 also leaves email empty.
                        if (separatorIndex != -1)
                        {
                            email = this.accountTextBox.Text.Substring(0, separatorIndex);
                            userName = this.accountTextBox.Text.Substring(separatorIndex + 1);
                        }
                        else
                        {
                            userName = this.accountTextBox.Text;
                        }
                        try
                        {
                            email = email.Trim();
                            userName = userName.Trim();
                        }
                        catch
                        {
                        }
                        // The fourth argument of GetEWSClient is email, which holds the text
                        // before the separator and not the server field. The server field only
                        // feeds the service URL.
                        this.Client = EWSClient.GetEWSClient(serviceUrl, userName, this.passwordTextBox.Text, email);
                        // Folder paths given to this client use '/' between folder names.
                        this.Client.UseSlashAsFolderSeparator = true;
                        // If this server call fails, it throws into the catch below, which shows
                        // the sign-in message and resets the form.
                        this.currentMailboxInfo = this.Client.GetMailboxInfo();
                        if (this.Client == null)
                        {
                            MessageBox.Show(ResourceStore.ResourceStrings.GetString(19590), this.caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            this.ResetControls();
                            return;
                        }
                        this.selectedMailboxInfo = this.currentMailboxInfo;
                        if (this.getMailboxesCheckBox.Checked)
                        {
                            try
                            {
                                // A successful mailbox listing fills the grid, whose mapping the
                                // upload started by StartMailboxLoading below then reads. If the
                                // listing throws, the empty catch falls through to it as well.
                                this.contacts = this.Client.GetMailboxes();
                                this.mailboxesLoaded = true;
                                this.HandleLoadState(1);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            this.mailboxesLoaded = false;
                        }
                    }
                    catch (Exception)
                    {
                        // A failed sign-in or mailbox lookup stops here, even once a client exists.
                        MessageBox.Show(ResourceStore.ResourceStrings.GetString(19590), this.caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.ResetControls();
                        return;
                    }
                    // Reached after sign-in whether or not the mailbox list loaded, and
                    // mailboxesLoaded tells the two cases apart.
                    this.StartMailboxLoading();
                    return;
                }
                // Reached only when at least one of the three fields is blank after trimming.
                MessageBox.Show(ResourceStore.ResourceStrings.GetString(19395), this.caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.ResetControls();
            }
            catch (Exception)
            {
                MessageBox.Show(ResourceStore.ResourceStrings.GetString(19707), this.caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.ResetControls();
            }
        }
        /// <summary>
        /// Disables the connection fields while ConnectWorker runs on its own thread. Unlike
        /// StartConnecting, this also locks the server field.
        /// </summary>
        private void StartMailboxLoading()
        {
            try
            {
                if (this.mainPanel.InvokeRequired)
                {
                    // Invoke reruns this method on the UI thread. CancelCallback can wrap it only
                    // because it takes no arguments and returns nothing.
                    this.Invoke(new CancelCallback(this.StartMailboxLoading));
                }
                else
                {
                    this.actionButton.Enabled = true;
                    this.conversionThread = new Thread(new ThreadStart(this.ConnectWorker));
                    if (this.conversionThread != null)
                    {
                        this.actionButton.Text = ResourceStore.ResourceStrings.GetString(3193);
                        this.closeButton.Enabled = false;
                        this.accountTextBox.Enabled = false;
                        this.passwordTextBox.Enabled = false;
                        this.hostTextBox.Enabled = false;
                    }
                    // Started after the account, password and server fields are locked, so the
                    // worker never sees them editable.
                    this.conversionThread.Start();
                }
            }
            catch
            {
                // If creating or starting the thread throws, the reset unlocks the fields again
                // and restores the default caption.
                this.ResetControls();
            }
        }
    }
}
