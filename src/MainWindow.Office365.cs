/*
 * Handles the Office 365 connect option. It checks the account fields, then builds either an OAuth
 * credential from an interactive Microsoft Identity sign-in or a plain user name and password
 * credential. It then tries a fixed list of Exchange Web Services endpoints in order until one
 * yields a client. On success it stores the client, the endpoint and the signed-in mailbox info in
 * window fields, can list all mailboxes, and hands off to StartConnecting. Each failure path shows
 * a warning, calls ResetControls and returns; small nested helper types and delegate signatures
 * follow.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;
using Microsoft.Identity.Client;
using ResourceStore;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// An async void event handler, so the interactive sign-in below is awaited without
        /// blocking the form; the outer catch turns anything that escapes the inner blocks into a
        /// generic error message.
        /// </summary>
        private async void Office365Option_Click(object sender, EventArgs e)
        {
            string message;
            try
            {
                // Mode 25 signs in through OAuth, so only the account name is required and the
                // password field is never read on that path; Trim makes a whitespace-only entry
                // count as empty.
                if (conversionType == 25 & accountTextBox.Text.Trim() == string.Empty)
                {
                    message = ResourceStore.ResourceStrings.GetString(54012);
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ResetControls();
                    return;
                }
                // Every other mode builds a NetworkCredential below, so it needs both the account
                // and the password.
                if (conversionType != 25 && (accountTextBox.Text.Trim() == string.Empty || passwordTextBox.Text.Trim() == string.Empty))
                {
                    message = ResourceStore.ResourceStrings.GetString(54065);
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ResetControls();
                    return;
                }

                try
                {
                    // The same checkbox later decides whether GetMailboxes runs; a successful
                    // listing calls HandleLoadState(1), which pairs with the 0 passed here.
                    if (getMailboxesCheckBox.Checked)
                        HandleLoadState(0);
                    else
                        UpdateProgressBar(-1);
                    NetworkCredential credential = null;

                    int securityProtocol = 0;

                    // SystemDefault is 0, so when the process leaves protocol choice to the OS it
                    // is left alone; any other value is replaced by TLS 1.2 alone, and the change
                    // applies process-wide.
                    securityProtocol = (int)ServicePointManager.SecurityProtocol;
                    if (securityProtocol != 0)
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    if (conversionType == 25)
                    {
                        // Create takes the application (client) ID, here taken from licenseStatus;
                        // the authority is the public Azure cloud with validation switched on.
                        IPublicClientApplication clientApp = PublicClientApplicationBuilder.Create(licenseStatus).WithRedirectUri(ResourceStore.ResourceStrings.GetString(54140)).WithAuthority(AzureCloudInstance.AzurePublic, ResourceStore.ResourceStrings.GetString(54179), true).Build();
                        string[] scopes = new string[]
                        {
                       ResourceStore.ResourceStrings.GetString(32944)
                        };
                        // Opens the interactive sign-in; if the user cancels or sign-in fails, the
                        // exception lands in the inner catch and shows the same message as a
                        // failed endpoint.
                        AuthenticationResult authResult = await clientApp.AcquireTokenInteractive(scopes).ExecuteAsync();

                        string accessToken = authResult.AccessToken;


                        // The token is wrapped once and kept in a field, because the endpoint loop
                        // below passes it to every GetEWSClient attempt on this path.
                        oauthCredential = new Aspose.Email.Clients.OAuthNetworkCredential(accessToken);

                        publicClientApp = clientApp;
                    }
                    else
                    {
                        string userName = accountTextBox.Text;
                        // The domain is left empty, so the user name is sent exactly as typed.
                        credential = new System.Net.NetworkCredential(userName, passwordTextBox.Text, "");
                    }

                    // Candidate endpoints, tried in this order; the first one whose GetEWSClient
                    // call does not throw is used and the rest are skipped.
                    System.Collections.Generic.List<string> serviceUrls = new System.Collections.Generic.List<string>();
                    serviceUrls.Add(ResourceStore.ResourceStrings.GetString(49044));
                    serviceUrls.Add(ResourceStore.ResourceStrings.GetString(54192));
                    serviceUrls.Add(ResourceStore.ResourceStrings.GetString(54279));
                    serviceUrls.Add(ResourceStore.ResourceStrings.GetString(54368));
                    serviceUrls.Add(ResourceStore.ResourceStrings.GetString(54469));
                    serviceUrls.Add(ResourceStore.ResourceStrings.GetString(54562));

                    // A client of an earlier click is dropped first, so if every endpoint throws,
                    // Client stays null.
                    Client = null;
                    for (int i = 0; i < serviceUrls.Count; i++)
                    {
                        try
                        {
                            if (conversionType == 25)
                                Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrls[i], (ICredentials)oauthCredential);
                            else
                                Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrls[i], credential);
                            // Records which endpoint worked; break ends the loop at the first
                            // success.
                            ewsUrl = serviceUrls[i];
                            break;
                        }
                        catch
                        {
                        }
                    }

                    if (Client == null)
                    {
                        message = ResourceStore.ResourceStrings.GetString(54647);
                        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        ResetControls();
                        return;
                    }
                    // Folder paths on this client use '/' as the separator between folder names.
                    Client.UseSlashAsFolderSeparator = true;
                    // Looks up the typed account's mailbox; the selection starts as that mailbox
                    // until another is chosen from the list.
                    currentMailboxInfo = Client.GetMailboxInfo(accountTextBox.Text);
                    selectedMailboxInfo = currentMailboxInfo;
                    // A successful listing fills the grid, whose mapping the upload started by
                    // StartConnecting then reads. If GetMailboxes throws, control falls through to
                    // StartConnecting with only the signed-in mailbox selected.
                    if (getMailboxesCheckBox.Checked)
                    {
                        try
                        {
                            contacts = Client.GetMailboxes();
                            // mailboxesLoaded records whether contacts holds a fresh listing; it
                            // is cleared when the box is unchecked but keeps its earlier value if
                            // GetMailboxes throws.
                            mailboxesLoaded = true;
                            HandleLoadState(1);
                        }
                        catch
                        {
                        }
                    }
                    else
                        mailboxesLoaded = false;
                }
                catch
                {
                    // A failed sign-in or mailbox lookup stops here, even once a client exists.
                    message = ResourceStore.ResourceStrings.GetString(54647);
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    ResetControls();
                    return;
                }

                // Reached only after a client, its endpoint and the signed-in mailbox info are all
                // set.
                StartConnecting();
            }
            catch (Exception)
            {
                message = ResourceStore.ResourceStrings.GetString(19707);
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ResetControls();
            }
        }

        /// <summary>
        /// Holds a folder name in a reference object, so a LoadFolderClosure can read it later
        /// through its Folder field.
        /// </summary>
        private class FolderNameHolder
        {
            public string FolderName;

            public FolderNameHolder()
            {
            }
        }

        /// <summary>
        /// Delegate signatures for window callbacks; several share an int parameter yet remain
        /// separate, non-interchangeable types.
        /// </summary>
        private delegate void ProgressCallback(int Total);

        private delegate void ItemCountCallback(int Total);

        private delegate void LoadMailsDelegate(int Total);

        private delegate void AddNodeHandler(TreeNode treeNodes, string strFolderName);

        public delegate void AddTreeNodeCallback(TreeNode treeNodes, string strSource, int iImage, int yImage);

        public delegate void _FillTree();

        /// <summary>
        /// Bundles the window, a tree node and a folder-name holder so that InvokeLoad can be
        /// passed as a parameterless callback.
        /// </summary>
        private class LoadFolderClosure
        {
            public FolderNameHolder Folder;

            public TreeNode Node;

            public MainWindow Window;

            public LoadFolderClosure()
            {
            }

            /// <summary>
            /// Scans the folder into the node with the flag set to false, then DoEvents pumps
            /// pending window messages so the form repaints between loads.
            /// </summary>
            public void InvokeLoad()
            {
                bool scanned = Window.ScanMboxFile(Node, Folder.FolderName, false);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private delegate void CloseCallback();

        private delegate void LoadFoldersCallback(TreeNode hRoot, int iParentContainerID, int iAccountID);

        private delegate void CancelCallback();

        private delegate void ConnectCallback();

        private delegate void MessageCallback(string strMessage, bool blShow);

        private delegate void ShowStatusCallback(bool blShow);

        private delegate void InfoTextUpdater(string strPath);

        private delegate void ScreenChangedCallback(int iScreenNo);

        private delegate void RefreshCallback();

        private delegate void CompletedCallback();

        private delegate void ResetCallback();
    }
}
