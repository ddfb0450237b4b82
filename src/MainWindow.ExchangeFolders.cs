/*
 * Resolves the Exchange folder that items from one source folder are written to. Each call first
 * opens a new EWS connection with a freshly refreshed OAuth token, and can switch to a delegate
 * mailbox. The source path is then reduced to a relative destination path and sent down one of two
 * routes. In recovery mode with operation type 11 or 24, a well-known folder name at the end of
 * the path picks one of the mailbox's fixed folders; otherwise the first well-known segment picks
 * a parent URI, under which the rest is found or created. In every other case the path, optionally
 * rebuilt without "_Top+" markers, is joined under destinationRootFolder. Client,
 * currentMailboxInfo, oauthCredential and selectedFolderPath are form fields that this method
 * replaces, so code that uses them after a call sees the state left here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using ResourceStore;
namespace WelneLix {
    public partial class MainWindow : Form {
        /// <summary>
        /// Finds or creates the destination folder for one source folder and returns it through the
        /// ref parameter. A failure (sign-in, delegate mailbox, lookup or creation) is passed on to
        /// the caller, so no item goes to a wrong or stale folder.
        /// </summary>
        private void ResolveExchangeFolder(int operationType, string delegateMailbox, ref ExchangeFolderInfo ExchangeDestinationFolder, string SourceParentFolderPath, string SourceCurrentFolderPath, bool AllFoldersInOnePrimary, bool IsContactsFolder, bool IsCalendarFolder, bool SkipContacts, bool SkipCalendar, bool NestedApp) {
            // The outer try and the inner one at the path step both catch and rethrow with a bare
            // throw, which keeps the original stack trace. Every exception not swallowed inside
            // therefore reaches the caller unchanged.
            try {
                try {
                    // The previous connection is disposed before a new one is built. Any exception
                    // from Dispose is swallowed, including the NullReferenceException raised when
                    // Client was never set, so a first call is not stopped by the missing earlier
                    // connection.
                    Client.Dispose();
                }
                catch {
                }
                // The single scope requested is a string read from the resource store by its
                // numeric id. It is used only for the token request below.
                string[] scopes = new string[] { ResourceStrings.GetString(32944) };
                // A fresh token is taken on every call by forcing a refresh for the first cached
                // account. .Result blocks the calling thread until the request finishes. If the
                // silent request fails, the failure is passed on to the caller.
                IEnumerable<Microsoft.Identity.Client.IAccount> accts = publicClientApp.GetAccountsAsync().Result;
                // FirstOrDefault gives null when the token cache holds no account, and that null
                // is passed on as is. Because .Result is used instead of await, a failure in
                // either call reaches the caller wrapped in an AggregateException rather than as
                // the library's own exception type.
                string accessToken = publicClientApp.AcquireTokenSilent(scopes, accts.FirstOrDefault()).WithForceRefresh(true).ExecuteAsync().Result.AccessToken;
                // The credential is kept in a field rather than a local, so it replaces the
                // credential stored by the previous call.
                oauthCredential = new OAuthNetworkCredential(accessToken);
                if (oauthCredential != null)
                    Client = EWSClient.GetEWSClient(ewsUrl, oauthCredential);
                else
                    Client = EWSClient.GetEWSClient(ewsUrl, accountTextBox.Text, passwordTextBox.Text);
                // With this setting on, the slash-joined paths built below are read as nested
                // folder levels. That is why every branch converts backslashes to "/" before a
                // lookup. Some branches further down switch it off for one call and then back on.
                Client.UseSlashAsFolderSeparator = true;
                // The signed-in account's mailbox info supplies the parent URIs (Inbox, Notes,
                // Root and the others) for every lookup below, unless the delegate step replaces
                // it.
                currentMailboxInfo = Client.GetMailboxInfo(accountTextBox.Text);
                // The switch to a delegate mailbox happens only when the checkbox is ticked and
                // the operation type is 11 or 23. An empty delegateMailbox keeps the signed-in
                // mailbox.
                if (getMailboxesCheckBox.Checked && (operationType == 11 || operationType == 23)) {
                    if (delegateMailbox != "")
                        try {
                            try {
                                // An impersonation error is swallowed here. The GetMailboxInfo
                                // call that follows still runs against the delegate address, and
                                // an error from it leaves through the catch and rethrow below.
                                Client.ImpersonateUser(ItemChoice.SmtpAddress, delegateMailbox);
                            }
                            catch {
                            }
                            ExchangeMailboxInfo SourceDelegateExchangeMailboxInfo = Client.GetMailboxInfo(delegateMailbox);
                            // Assigned only after the lookup succeeds. A failure is passed on,
                            // so no folder resolves in the signed-in mailbox instead.
                            currentMailboxInfo = SourceDelegateExchangeMailboxInfo;
                        }
                        catch {
                            throw;
                        }
                }
                try {
                    // This relative path is what the segment matching and the non-recovery route
                    // work on.
                    string sExchangeDestinationFolderPath = string.Empty;
                    // The text after the last "IPF.Note" marker becomes the relative path, and 8
                    // is the length of that marker. Example: "Root\IPF.Note\Projects" gives j = 5
                    // and Substring(13) = "\Projects", with the leading backslash kept. Without
                    // the marker, the whole parent path is used.
                    int j = SourceCurrentFolderPath.LastIndexOf("IPF.Note");
                    if (j != -1) {
                        sExchangeDestinationFolderPath = SourceCurrentFolderPath.Substring(j + 8);
                    }
                    else {
                        sExchangeDestinationFolderPath = SourceParentFolderPath;
                    }
                    // Recovery route: taken only when RecoveringMode is ticked and the operation
                    // type is 11 or 24. Every other case goes to the else branch further down,
                    // which joins the path under destinationRootFolder.
                    if (RecoveringMode.Checked && (operationType == 11 || operationType == 24)) {
                        // These default tokens are matched alongside the literal folder names
                        // below. Each carries a leading slash, so a token only matches where a
                        // separator comes before it.
                        String DeletedItems = "/deleted_items";
                        String InboxinfoInfo = "/inbox";
                        String OutboxInfo = "/outbox";
                        String DraftsInfo = "/drafts";
                        String SentItemsInfo = "/sent_items";
                        String CalendarInfo = "/calend";
                        String ContactsInfo = "/contacts";
                        if (skipPrivateFoldersRltoRecovery.Checked) {
                            // The seven tokens are passed by ref, so after this call the matches
                            // below use whatever values replacestringsinfolderpath leaves in them.
                            replacestringsinfolderpath(ref DeletedItems, ref InboxinfoInfo, ref OutboxInfo, ref DraftsInfo, ref SentItemsInfo, ref CalendarInfo, ref ContactsInfo);
                        }
                        try {
                            string nonincstringfolderpath = string.Empty;
                            if (skipPrivateFoldersRltoRecovery.Checked) {
                                // selectedFolderPath is passed by ref, so the call may change the
                                // field itself. A non-empty return value then replaces it again a
                                // few lines down.
                                nonincstringfolderpath = GetOutputExtension(ref selectedFolderPath);
                            }
                            // The copy is taken after the by-ref call but before a non-empty
                            // return value overwrites the field. The end-of-path checks below
                            // therefore test that intermediate value, while the fallback creation
                            // further down uses the final one.
                            string OldSourceCurrentFolderPath = selectedFolderPath;
                            if (nonincstringfolderpath.Length > 0)
                                selectedFolderPath = nonincstringfolderpath;
                            // The checks run in order and the first match wins; ToLower makes them
                            // case-insensitive. The first eight test the selected folder path,
                            // while the calendar and contacts tests look at SourceParentFolderPath
                            // instead. Example: "Mailbox/Inbox" lowers to "mailbox/inbox", ends
                            // with "/inbox" and resolves to the Inbox folder. Only when nothing
                            // matches does the segment route below run.
                            if (OldSourceCurrentFolderPath.ToLower().EndsWith("/notes"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.NotesUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/tasks"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.TasksUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/inbox"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.InboxUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/deleted_items"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.DeletedItemsUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/drafts"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.DraftsUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/sent_items") || OldSourceCurrentFolderPath.ToLower().EndsWith("/sent items"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.SentItemsUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/outbox"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.OutboxUri);
                            else if (OldSourceCurrentFolderPath.ToLower().EndsWith("/journal"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.JournalUri);
                            else if (SourceParentFolderPath.ToLower().EndsWith("/calend") || SourceParentFolderPath.ToLower().EndsWith("/calendar"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.CalendarUri);
                            else if (SourceParentFolderPath.ToLower().EndsWith("/contacts") || SourceParentFolderPath.ToLower().EndsWith("/contact"))
                                ExchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.ContactsUri);
                            else {
                                // Segment route: the first well-known segment found anywhere in
                                // the relative path picks the parent URI, so the order of these
                                // tests matters. A path holding both "Inbox\" and "Drafts\" goes
                                // under Inbox, because Inbox is tested first. Each branch removes
                                // the first occurrence, strips further ones with Replace, converts
                                // backslashes to "/", looks the folder up under that parent and
                                // creates it when it is missing.
                                if (sExchangeDestinationFolderPath.IndexOf(@"IPF\Note", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"IPF\Note", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // 8 is the length of "IPF\Note". Example: "IPF\Note\Ideas"
                                        // gives index 0 and becomes "\Ideas", which turns into
                                        // "/Ideas" under the Notes folder.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 8);
                                    }
                                    // Replace is case-sensitive, unlike the IndexOf test above, so
                                    // only exact-case repeats of the marker are removed here.
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"IPF\Note", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    // A null out value after FolderExists is treated as "not
                                    // found" and leads to CreateFolder. Every branch below repeats
                                    // this lookup-then-create pattern.
                                    Client.FolderExists(currentMailboxInfo.NotesUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.NotesUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"IPF\Task", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"IPF\Task", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // 8 is the length of "IPF\Task", removed the same way as
                                        // the Notes marker.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 8);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"IPF\Task", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.TasksUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.TasksUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"InBox\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(InboxinfoInfo + "\\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    // The token form (by default "/inbox\") is removed first, with
                                    // its length plus one for the backslash. The literal "InBox\"
                                    // (6 characters) is removed after that. Example:
                                    // "InBox\Clients\A" has no token form, loses its first 6
                                    // characters and becomes "Clients/A" under the Inbox folder.
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(InboxinfoInfo + "\\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, InboxinfoInfo.Length + 1);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"InBox\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 6);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"InBox\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.InboxUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.InboxUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Deleted Items\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(DeletedItems + "\\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(DeletedItems + "\\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // The token form is removed with its length plus one, so
                                        // the backslash after it goes too.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, DeletedItems.Length + 1);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Deleted Items\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // 14 is the length of "Deleted Items\", separator
                                        // included.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 14);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Deleted Items\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.DeletedItemsUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.DeletedItemsUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Drafts\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(DraftsInfo + "\\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(DraftsInfo + "\\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, DraftsInfo.Length + 1);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Drafts\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // 7 is the length of "Drafts\".
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 7);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Drafts\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.DraftsUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.DraftsUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Sent Items\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(@"Sent_Items\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(SentItemsInfo + "\\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(SentItemsInfo + "\\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // The token form is removed first, then each literal
                                        // spelling once. Both literal spellings are 11 characters
                                        // long.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, SentItemsInfo.Length + 1);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Sent Items\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 11);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Sent_Items\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 11);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Sent_Items\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.SentItemsUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.SentItemsUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Outbox\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Outbox\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // 7 is the length of "Outbox\". Outbox has no token form
                                        // among the tested names.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 7);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Outbox\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.OutboxUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.OutboxUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Journal\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Journal\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // 8 is the length of "Journal\". Journal has no token form
                                        // either, so only the literal name is tested.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 8);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Journal\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.JournalUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.JournalUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Junk Email\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    // 11 is the length of "Junk Email\". The parent used for this
                                    // branch is the mailbox's junk mail URI.
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Junk Email\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 11);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Junk_Email\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.JunkeMailsUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null)
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.JunkeMailsUri, CreatingFolderPath);
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Calendar\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(CalendarInfo + "\\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(CalendarInfo + "\\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // The token form (by default "/calend\") is removed with
                                        // its length plus one; the literal "Calendar\" (9
                                        // characters) is removed after it.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, CalendarInfo.Length + 1);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Calendar\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 9);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Calen\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.CalendarUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    if (ExchangeDestinationFolder == null) {
                                        // Appointment folders are created with slash separation
                                        // on, so a nested path makes nested folders that the
                                        // lookup above finds again.
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.CalendarUri, CreatingFolderPath, ExchangeFolderType.Appointment);
                                    }
                                }
                                else if (sExchangeDestinationFolderPath.IndexOf(@"Contacts\", StringComparison.OrdinalIgnoreCase) != -1 || sExchangeDestinationFolderPath.IndexOf(ContactsInfo + "\\", StringComparison.OrdinalIgnoreCase) != -1) {
                                    int LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(ContactsInfo + "\\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        // The token form is removed first; 9 is the length of the
                                        // literal "Contacts\" removed after it.
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, ContactsInfo.Length + 1);
                                    }
                                    LastRegularBackSlashOccurence = sExchangeDestinationFolderPath.IndexOf(@"Contacts\", StringComparison.OrdinalIgnoreCase);
                                    if (LastRegularBackSlashOccurence != -1) {
                                        sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Remove(LastRegularBackSlashOccurence, 9);
                                    }
                                    sExchangeDestinationFolderPath = sExchangeDestinationFolderPath.Replace(@"Contacts\", "");
                                    string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                    Client.FolderExists(currentMailboxInfo.ContactsUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                    // Contact folders are created with slash separation on, the
                                    // same way as calendars.
                                    if (ExchangeDestinationFolder == null) {
                                        ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.ContactsUri, CreatingFolderPath, ExchangeFolderType.Contact);
                                    }
                                }
                                else {
                                    // No well-known segment was found, so the folder goes under
                                    // the mailbox root. Plain folders are created untyped, while
                                    // contacts and calendar folders get a typed CreateFolder. In
                                    // each case an error from the derived path triggers a retry
                                    // with selectedFolderPath, and an error in the retry is passed
                                    // on.
                                    if (!IsCalendarFolder && !IsContactsFolder) {
                                        string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                        try {
                                            // Both the lookup and the creation sit inside the try,
                                            // so an error from either one sends control to the
                                            // retry below.
                                            Client.FolderExists(currentMailboxInfo.RootUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                            if (ExchangeDestinationFolder == null)
                                                ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, CreatingFolderPath);
                                        }
                                        catch {
                                            // The retry uses selectedFolderPath as it stands after
                                            // the by-ref call and the possible replacement above,
                                            // without the backslash conversion.
                                            Client.FolderExists(currentMailboxInfo.RootUri, selectedFolderPath, out ExchangeDestinationFolder);
                                            if (ExchangeDestinationFolder == null)
                                                ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, selectedFolderPath);
                                        }
                                    }
                                    else {
                                        // Contact folders are created with the Contact type so
                                        // that the service treats them as contact folders rather
                                        // than mail folders.
                                        if (IsContactsFolder) {
                                            try {
                                                string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                                // The lookup runs with slash separation on, so a
                                                // nested derived path is searched level by level
                                                // under the root.
                                                Client.FolderExists(currentMailboxInfo.RootUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                                if (ExchangeDestinationFolder == null) {
                                                    ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, CreatingFolderPath, ExchangeFolderType.Contact);
                                                }
                                            }
                                            catch {
                                                Client.FolderExists(currentMailboxInfo.RootUri, selectedFolderPath, out ExchangeDestinationFolder);
                                                if (ExchangeDestinationFolder == null) {
                                                    // Separation is switched off only around this one
                                                    // creation, so slashes in selectedFolderPath are not
                                                    // split into levels. It is switched back on right
                                                    // after.
                                                    Client.UseSlashAsFolderSeparator = false;
                                                    ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, selectedFolderPath, ExchangeFolderType.Contact);
                                                    Client.UseSlashAsFolderSeparator = true;
                                                }
                                            }
                                        }
                                        else if (IsCalendarFolder) {
                                            // Calendar folders follow the same steps as contacts,
                                            // but are created with the Appointment type.
                                            try {
                                                string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                                Client.FolderExists(currentMailboxInfo.RootUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                                if (ExchangeDestinationFolder == null) {
                                                    ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, CreatingFolderPath, ExchangeFolderType.Appointment);
                                                }
                                            }
                                            catch {
                                                Client.FolderExists(currentMailboxInfo.RootUri, selectedFolderPath, out ExchangeDestinationFolder);
                                                if (ExchangeDestinationFolder == null) {
                                                    // Separation is turned off just for this creation,
                                                    // the same way as in the contacts retry above.
                                                    Client.UseSlashAsFolderSeparator = false;
                                                    ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, selectedFolderPath, ExchangeFolderType.Appointment);
                                                    Client.UseSlashAsFolderSeparator = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch {
                            throw;
                        }
                    }
                    else {
                        // without recovery mode
                        if (skipPrivateFoldersRltoRecovery.Checked) {
                            // iterate through the SourceParentFolderPath here to find Top Shelf Info to be removed
                            int backslashIndex = 0;
                            // Counter counts the segments already consumed and is used only to
                            // spot the first one. FolderPathWithoutTopShelf collects the rebuilt
                            // path.
                            int Counter = 0;
                            string FolderPathWithoutTopShelf = string.Empty;
                            // backslashIndex starts at 0, so the loop always runs at least once. It
                            // ends only through the break on the last segment, which has no
                            // backslash after it.
                            if (backslashIndex != -1) {
                                while (backslashIndex != -1) {
                                    // Each pass takes the text before the next backslash as one
                                    // segment. Example, if GetOutputExtension changes nothing:
                                    // "Backup_Top+\Work\Q1" gives "Backup", then "Backup\Work",
                                    // and the last segment completes "Backup\Work\Q1".
                                    backslashIndex = SourceParentFolderPath.IndexOf('\\');
                                    if (backslashIndex != -1) {
                                        string TopShelfFolder = SourceParentFolderPath.Substring(0, backslashIndex);
                                        // The length guard keeps Substring(Length - 5, 5) in
                                        // range. A segment that is exactly "_Top+" is left as it
                                        // is. Replace then removes every "_Top+" in the segment,
                                        // not just the one at the end.
                                        if (TopShelfFolder.Length > 5) {
                                            string LastPartOfFolderInfo = TopShelfFolder.Substring(TopShelfFolder.Length - 5, 5);
                                            if (LastPartOfFolderInfo == "_Top+")
                                                TopShelfFolder = TopShelfFolder.Replace("_Top+", "");
                                        }
                                        string nonincstringfolderpath = string.Empty;
                                        if (skipPrivateFoldersRltoRecovery.Checked) {
                                            // TopShelfFolder is passed by ref, so the call may
                                            // change the segment, and a non-empty return value
                                            // replaces it on the next line.
                                            nonincstringfolderpath = GetOutputExtension(ref TopShelfFolder);
                                        }
                                        if (nonincstringfolderpath.Length > 0)
                                            TopShelfFolder = nonincstringfolderpath;
                                        // RecoveringMode can be ticked here when the operation
                                        // type is neither 11 nor 24. The first segment is then
                                        // emptied, and because the collected path stays empty, the
                                        // next segment is appended without a separator. Example:
                                        // "Backup\Work\Q1" becomes "Work\Q1".
                                        if (Counter == 0) {
                                            if (RecoveringMode.Checked) {
                                                TopShelfFolder = String.Empty;
                                            }
                                        }
                                        if (FolderPathWithoutTopShelf.Length == 0) {
                                            FolderPathWithoutTopShelf = FolderPathWithoutTopShelf + TopShelfFolder;
                                        }
                                        else {
                                            FolderPathWithoutTopShelf = FolderPathWithoutTopShelf + "\\" + TopShelfFolder;
                                        }
                                        // The segment and its backslash are cut from the front.
                                        // SourceParentFolderPath is a by-value parameter, so only
                                        // this method's copy shrinks.
                                        SourceParentFolderPath = SourceParentFolderPath.Remove(0, backslashIndex + 1);
                                    }
                                    else {
                                        // The last segment, with no backslash after it, gets the
                                        // by-ref call but no "_Top+" stripping and no
                                        // first-segment check. A path with no backslash at all
                                        // lands here on the first pass, so nothing is dropped even
                                        // in recovery mode.
                                        string nonincstringfolderpath = string.Empty;
                                        if (skipPrivateFoldersRltoRecovery.Checked) {
                                            nonincstringfolderpath = GetOutputExtension(ref SourceParentFolderPath);
                                        }
                                        if (nonincstringfolderpath.Length > 0)
                                            SourceParentFolderPath = nonincstringfolderpath;
                                        if (FolderPathWithoutTopShelf.Length == 0) {
                                            FolderPathWithoutTopShelf = FolderPathWithoutTopShelf + SourceParentFolderPath;
                                        }
                                        else {
                                            FolderPathWithoutTopShelf = FolderPathWithoutTopShelf + "\\" + SourceParentFolderPath;
                                        }
                                        break;
                                    }
                                    Counter++;
                                }
                            }
                            // The rebuilt path replaces the one taken from the "IPF.Note" marker
                            // or the parent path earlier.
                            sExchangeDestinationFolderPath = FolderPathWithoutTopShelf;
                        }
                        // Contact folders are prefixed with destinationRootFolder and looked up
                        // under the Contacts folder with separation off, so the joined string is
                        // matched as given rather than level by level. No folder is created here;
                        // the result is whatever the lookup returns. Example: root "Import" and
                        // path "Work\People" give "Import/Work/People".
                        if (IsContactsFolder) {
                            string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                            CreatingFolderPath = destinationRootFolder + "/" + CreatingFolderPath;
                            Client.UseSlashAsFolderSeparator = false;
                            Client.FolderExists(currentMailboxInfo.ContactsUri, CreatingFolderPath, out ExchangeDestinationFolder);
                            Client.UseSlashAsFolderSeparator = true;
                        }
                        else {
                            // Calendar folders follow the same steps under the Calendar folder:
                            // the separator is off for the lookup only, and nothing is created.
                            if (IsCalendarFolder) {
                                string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                CreatingFolderPath = destinationRootFolder + "/" + CreatingFolderPath;
                                Client.UseSlashAsFolderSeparator = false;
                                Client.FolderExists(currentMailboxInfo.CalendarUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                Client.UseSlashAsFolderSeparator = true;
                            }
                            else {
                                // Other folders are joined under destinationRootFolder with
                                // separation on, looked up under the mailbox root and created as
                                // nested levels when missing. Example: root "Import" and "Work\Q1"
                                // give "Import/Work/Q1".
                                string CreatingFolderPath = sExchangeDestinationFolderPath.Replace("\\", "/");
                                CreatingFolderPath = destinationRootFolder + "/" + CreatingFolderPath;
                                Client.FolderExists(currentMailboxInfo.RootUri, CreatingFolderPath, out ExchangeDestinationFolder);
                                if (ExchangeDestinationFolder == null) {
                                    ExchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, CreatingFolderPath);
                                }
                            }
                        }
                    }
                }
                catch (Exception) {
                    // A bare throw keeps the original stack trace for the outer catch, which
                    // passes the error on the same way.
                    throw;
                }
            }
            catch {
                throw;
            }
        }
    }
}
