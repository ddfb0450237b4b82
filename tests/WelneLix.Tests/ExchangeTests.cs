/*
 * Tests the upload to Exchange and Office 365 and the grid that maps source accounts to mailboxes,
 * against a server whose root folder is set per test and where each mailbox is a directory. The
 * constructor makes a fresh root and source folder and swaps the running program's
 * "ExchangeStandInRoot" setting to that root. Each test fills the source with mbox or PST stores
 * and drives the window through Prepare and Run, or calls its private members directly. It then
 * checks the .eml files that land under the root. TokenService answers the sign-in requests of
 * Microsoft.Identity.Client in memory and counts token refreshes, so the Office 365 paths run
 * without a network.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Microsoft.Identity.Client;
using Xunit;

// Windows made at the same time race inside Mono's file dialogs (a shared table of mounts), so the
// test classes run one after another.

namespace WelneLix.Tests
{
    /// <summary>
    /// Upload to Exchange / Office 365 and the account to mailbox grid, against the
    /// Exchange stand-in: each test has its own stand-in root, where a mailbox is a folder.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        private const string Admin = "admin@example.org";
        /// <summary>
        /// A new GUID per instance gives each test its own work folder under the temporary path, so
        /// tests never see each other's mailboxes or stores.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "WelneLix.ExchangeTests", Guid.NewGuid().ToString("N"));
        private readonly string root;
        private readonly string source;

        public ExchangeTests()
        {
            // The server root and the source folder sit side by side under the work folder, so one
            // recursive delete in Dispose removes both.
            root = Path.Combine(work, "server");
            source = Path.Combine(work, "source");
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(source);
            // The stand-in reads its root from the appSettings of the running program each time.
            string unused = ConfigurationManager.AppSettings["ExchangeStandInRoot"];
            // The settings are reached through ConfigurationManager's private static configSystem
            // field and its non-public Configuration property; the read just above lets the
            // configuration system load first, so this reflection finds it set up.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var config = (System.Configuration.Configuration)system.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
            // Remove comes before Add so the key ends up with one entry holding this test's root,
            // whatever an earlier test left there.
            config.AppSettings.Settings.Remove("ExchangeStandInRoot");
            config.AppSettings.Settings.Add("ExchangeStandInRoot", root);
        }

        public void Dispose()
        {
            try
            {
                // Any failure to delete is ignored, so a file still held open when the test ends
                // does not turn its result into a failure.
                Directory.Delete(work, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Two mbox stores under "archive" must land, with their folder layout kept, in the
        /// signed-in mailbox: three .eml files in all, and the account field enabled again once the
        /// run ends.
        /// </summary>
        [Fact]
        public void ExchangeUploadPutsEachTickedStoreIntoItsOwnFolderOfTheMailbox()
        {
            Mbox(@"archive\inbox.mbox", "First", "Second");
            Mbox(@"archive\sent.mbox", "Third");
            using (var ui = new Ui(show: true))
            {
                // What step 3 reads from "All folders", ticked by default: the stores keep their layout.
                ui.Set("includeAllFiles", true);
                Run(ui, 26, @"archive\inbox.mbox", @"archive\sent.mbox");
                Assert.Contains(ui.Boxes, b => b.StartsWith("Migration complete."));
                string mailbox = Path.Combine(root, Admin);
                Assert.True(Directory.Exists(Path.Combine(mailbox, "Inbox")));
                // Single() fails if "archive" appears more than once anywhere under the mailbox,
                // so it also checks that the layout was not copied twice.
                string folder = Directory.GetDirectories(mailbox, "archive", SearchOption.AllDirectories).Single();
                Assert.Equal(new[] { "First", "Second" }, Subjects(Path.Combine(folder, "inbox.mbox")));
                Assert.Equal(new[] { "Third" }, Subjects(Path.Combine(folder, "sent.mbox")));
                Assert.Equal(3, Directory.GetFiles(mailbox, "*.eml", SearchOption.AllDirectories).Length);
                Assert.True(ui.Get<TextBox>("accountTextBox").Enabled);
            }
        }

        /// <summary>
        /// A background thread answers the mailbox search dialog while the run blocks this thread;
        /// alice's store goes to the mailbox chosen for her, and carol, who has no mailbox, gets
        /// none.
        /// </summary>
        [Fact]
        public void MailboxGridMapsEachAccountToTheMailboxChosenInTheSearchDialog()
        {
            // A hundred extra mailbox folders (user000 to user099) make the dialog's list long, so
            // ticking depends on the search filter and not on the list's order.
            for (int i = 0; i < 100; i++)
                Directory.CreateDirectory(Path.Combine(root, "user" + i.ToString("000") + "@example.org"));
            Directory.CreateDirectory(Path.Combine(root, "alice@example.org"));
            Directory.CreateDirectory(Path.Combine(root, "bob@example.org"));
            Mbox(@"alice\alice.mbox", "For Alice", "Also for Alice");
            Mbox(@"carol\carol.mbox", "For Carol");
            using (var ui = new Ui(show: true))
            {
                ui.Get<CheckBox>("getMailboxesCheckBox").Checked = true;
                ui.Get<CheckBox>("existingFoldersCheckBox").Checked = true;
                int listed = 0;
                // The dialog thread is a background thread, so a dialog that never closes cannot
                // keep the test process alive.
                var dialog = new Thread(() => listed = ChooseInSearchDialog("alice", "bob")) { IsBackground = true };
                dialog.Start();
                Run(ui, 26, @"alice\alice.mbox", @"carol\carol.mbox");
                // Join comes after Run, so listed holds the dialog thread's count before it is
                // compared.
                dialog.Join();
                // 100 users, alice, bob and the signed-in mailbox.
                Assert.Equal(103, listed);

                DataGridView grid = ui.Get<DataGridView>("mailboxGrid");
                // Rows follow the order of the source accounts, with the account name in column 0
                // and the chosen mailbox in column 1.
                Assert.Equal(new[] { "alice", "carol" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                Assert.Equal("alice@example.org (alice@example.org)", grid.Rows[0].Cells[1].Value);
                Assert.Equal("Mail File Not Found", grid.Rows[1].Cells[1].Value);
                // Subjects are sorted, which is why "Also for Alice" comes first.
                Assert.Equal(new[] { "Also for Alice", "For Alice" }, Subjects(Path.Combine(root, "alice@example.org")));
                Assert.Empty(Subjects(Path.Combine(root, "bob@example.org")));
                Assert.Empty(Subjects(Path.Combine(root, Admin)));
            }
        }

        /// <summary>
        /// The grid is filled from a listed set of mailboxes without a server; clicking column 2 of
        /// carol's row opens accountMenu, and its second entry (bob) sets that row, while alice's
        /// row keeps the match made by name.
        /// </summary>
        [Fact]
        public void TheRowMenuSetsTheRowToTheChosenMailbox()
        {
            using (var ui = new Ui(show: true))
            {
                // The mailboxes the server listed, and the accounts of the source.
                ui.Set("contacts", new[] { "alice", "bob" }.Select(name =>
                {
                    var mailbox = new Aspose.Email.PersonalInfo.Contact { DisplayName = name };
                    mailbox.EmailAddresses.Add(new MailAddress(name + "@example.org"));
                    return mailbox;
                }).ToArray());
                ui.Get<List<string>>("accountNames").AddRange(new[] { "alice", "carol" });
                // State 0 and then state 1 are passed in that order; the grid is read only after
                // both calls.
                ui.Call("HandleLoadState", 0);
                ui.Call("HandleLoadState", 1);
                DataGridView grid = ui.Get<DataGridView>("mailboxGrid");
                Assert.Equal("Mail File Not Found", grid.Rows[1].Cells[1].Value);

                // The "..." cell opens the menu of the chosen mailboxes; an entry sets that row.
                ui.Call("dataGridView1_CellClick", grid, new DataGridViewCellEventArgs(2, 1));
                ContextMenuStrip menu = ui.Get<ContextMenuStrip>("accountMenu");
                // Items[1] is bob because the menu lists the contacts in the order set above,
                // alice then bob.
                menu.Items[1].PerformClick();
                // The menu is closed so it does not stay open on the window for the rest of the
                // test.
                menu.Close();
                Assert.Equal("bob (bob@example.org)", grid.Rows[1].Cells[1].Value);
                Assert.Equal("alice (alice@example.org)", grid.Rows[0].Cells[1].Value);
            }
        }

        /// <summary>
        /// A name is cut once, at '.' or at '@', and matched against the mailboxes; the cut part is
        /// not cut again.
        /// </summary>
        [Fact]
        public void AnAccountNameIsShortenedOnlyOnceWhenMatchedToTheMailboxes()
        {
            using (var ui = new Ui(show: true))
            {
                ui.Set("contacts", new[] { "alice", "bob", "jim" }.Select(name =>
                {
                    var mailbox = new Aspose.Email.PersonalInfo.Contact { DisplayName = name };
                    mailbox.EmailAddresses.Add(new MailAddress(name + "@example.org"));
                    return mailbox;
                }).ToArray());
                ui.Get<List<string>>("accountNames").AddRange(new[] { "bob.smith", "j.doe@corp.example" });
                ui.Call("HandleLoadState", 0);
                ui.Call("HandleLoadState", 1);
                DataGridView grid = ui.Get<DataGridView>("mailboxGrid");
                // "bob.smith" cut at '.' finds bob; "j.doe" (cut at '@') is in no entry, and cut once more to "j" it would take jim's.
                Assert.Equal("bob (bob@example.org)", grid.Rows[0].Cells[1].Value);
                Assert.Equal("Mail File Not Found", grid.Rows[1].Cells[1].Value);
            }
        }

        /// <summary>
        /// Each row leaves at least one sign-in field empty (the server in the first row, password
        /// and server in the second, all three in the third), and the run must stop after exactly
        /// one entry in Boxes, with no client and no mailbox folder under the root.
        /// </summary>
        [Theory]
        [InlineData(26, @"\" + Admin, "secret", "")]
        [InlineData(23, Admin, "", "")]
        [InlineData(25, "", "", "")]
        public void EmptySignInFieldsAreRefusedWithAWarning(int type, string account, string password, string server)
        {
            Mbox(@"archive\inbox.mbox", "First");
            using (var ui = new Ui(show: true))
            {
                Run(ui, type, account, password, server, @"archive\inbox.mbox");
                Assert.Single(ui.Boxes);
                Assert.Null(ui.Get<IEWSClient>("Client"));
                Assert.Empty(Directory.GetDirectories(root));
            }
        }

        /// <summary>
        /// Type 25 with only the account filled in must stop with one entry in Boxes before any
        /// client or sign-in application is kept.
        /// </summary>
        [Fact]
        public void Office365InteractiveSignInFailsHereWithAWarning()
        {
            Mbox(@"archive\inbox.mbox", "First");
            using (var ui = new Ui(show: true))
            {
                // The sign-in client is built for the tenant of a hidden (empty) text, which
                // Microsoft.Identity.Client refuses; the interactive sign-in could not run here anyway.
                Run(ui, 25, Admin, "", "", @"archive\inbox.mbox");
                Assert.Single(ui.Boxes);
                Assert.Null(ui.Get<IEWSClient>("Client"));
                Assert.Null(ui.Get<IPublicClientApplication>("publicClientApp"));
                Assert.Empty(Directory.GetDirectories(root));
            }
        }

        /// <summary>
        /// Whether the account leaves no user name or names a mailbox that cannot be opened, the
        /// run must stop with one empty entry in Boxes and write no .eml anywhere, even though an
        /// earlier sign-in left the administrator's mailbox info set.
        /// </summary>
        [Theory]
        [InlineData(26, @"\")]
        [InlineData(23, "blocked@example.org")]
        public void AFailedMailboxLookupIsRefusedWithAWarningAndUploadsNothingIntoThePreviousMailbox(int type, string account)
        {
            Mbox(@"archive\inbox.mbox", "First");
            // A mailbox the server cannot open.
            File.WriteAllText(Path.Combine(root, "blocked@example.org"), "");
            using (var ui = new Ui(show: true))
            {
                // What an earlier sign-in in this window left behind.
                ui.Set("currentMailboxInfo", EWSClient.GetEWSClient("", Admin, "secret").GetMailboxInfo());
                // Type 26 splits the account field at the (hidden, empty) separator: "\" leaves no user name.
                Run(ui, type, account, "secret", "mail.example.org", @"archive\inbox.mbox");
                Assert.Equal(new[] { "" }, ui.Boxes);
                // The search covers the whole root, so a message sent to the administrator's
                // mailbox left from before would fail this as well.
                Assert.Empty(Directory.GetFiles(root, "*.eml", SearchOption.AllDirectories));
                Assert.True(ui.Get<TextBox>("accountTextBox").Enabled);
            }
        }

        /// <summary>
        /// With recovery mode on, folders of the PST whose names map to well-known folders
        /// ("Sent_Items" to "Sent Items", "Junk Email" kept) receive their subfolders; the run must
        /// also refresh the token at least twice through TokenService.
        /// </summary>
        [Fact]
        public void BehindTheOffice365SignInRecoveryLayoutPutsSubfoldersUnderTheirWellKnownFolders()
        {
            string pst = Path.Combine(source, "archive", "mail.pst");
            Directory.CreateDirectory(Path.GetDirectoryName(pst));
            // A Unicode PST is written and disposed before the run, so the window opens a finished
            // file.
            using (PersonalStorage store = PersonalStorage.Create(pst, FileFormatVersion.Unicode))
            {
                store.RootFolder.AddSubFolder("Sent_Items").AddSubFolder("Old").AddMessage(Message("Sent long ago"));
                store.RootFolder.AddSubFolder("Junk Email").AddSubFolder("Spam").AddMessage(Message("Offer"));
            }
            var service = new TokenService();
            using (var ui = new Ui(show: true))
            {
                Prepare(ui, 25, Admin, "", "", @"archive\mail.pst");
                ui.Get<CheckBox>("RecoveringMode").Checked = true;
                ui.Get<CheckBox>("skipPrivateFoldersRltoRecovery").Checked = true;
                // What the interactive sign-in leaves behind (Office365Option_Click).
                IPublicClientApplication app = service.SignIn(out string token);
                ui.Set("publicClientApp", app);
                ui.Set("oauthCredential", new OAuthNetworkCredential(token));
                ui.Set("Client", EWSClient.GetEWSClient("", new OAuthNetworkCredential(token)));
                ui.Get<IEWSClient>("Client").UseSlashAsFolderSeparator = true;
                ui.Set("currentMailboxInfo", ui.Get<IEWSClient>("Client").GetMailboxInfo(Admin));
                // StartConnecting is called directly, since the interactive sign-in that would
                // lead to it cannot run here.
                ui.Call("StartConnecting");
                Assert.True(Ui.WaitFor(() => ui.Get<TextBox>("accountTextBox").Enabled, 30000));

                Assert.Contains(ui.Boxes, b => b.StartsWith("Migration complete."));
                // Refreshes counts only refresh_token grants, so two or more shows the run asked
                // for new tokens during the upload, not just once at sign-in.
                Assert.True(service.Refreshes >= 2);
                string mailbox = Path.Combine(root, Admin);
                Assert.Equal(new[] { "Sent long ago" }, Subjects(Path.Combine(mailbox, "Sent Items", "Old")));
                Assert.Equal(new[] { "Offer" }, Subjects(Path.Combine(mailbox, "Junk Email", "Spam")));
            }
        }

        /// <summary>
        /// In recovery mode, folders named by type markers are dropped from the path:
        /// "IPF.Note/Inbox/Projects" becomes "Inbox/Projects", "IPF/Note/Ideas" becomes
        /// "Notes/Ideas" and "IPF/Task/Chores" becomes "Tasks/Chores", while "Calendar/Work/Team"
        /// keeps its nesting under Calendar.
        /// </summary>
        [Fact]
        public void RecoveryLayoutKeepsTheFoldersAfterTheTypeMarkersAndNestsCalendarSubfolders()
        {
            string pst = Path.Combine(source, "archive", "mail.pst");
            Directory.CreateDirectory(Path.GetDirectoryName(pst));
            using (PersonalStorage store = PersonalStorage.Create(pst, FileFormatVersion.Unicode))
            {
                store.RootFolder.AddSubFolder("IPF.Note").AddSubFolder("Inbox").AddSubFolder("Projects").AddMessage(Message("Plan"));
                store.RootFolder.AddSubFolder("Calendar").AddSubFolder("Work").AddSubFolder("Team").AddMessage(Message("Meeting"));
                // The marker "IPF" is kept in a variable so two type folders, Note and Task, can
                // be made under the same parent.
                FolderInfo marker = store.RootFolder.AddSubFolder("IPF");
                marker.AddSubFolder("Note").AddSubFolder("Ideas").AddMessage(Message("Idea"));
                marker.AddSubFolder("Task").AddSubFolder("Chores").AddMessage(Message("Chore"));
            }
            using (var ui = new Ui(show: true))
            {
                Prepare(ui, 25, Admin, "", "", @"archive\mail.pst");
                ui.Get<CheckBox>("RecoveringMode").Checked = true;
                ui.Get<CheckBox>("skipPrivateFoldersRltoRecovery").Checked = true;
                SignIn(ui, new TokenService());
                ui.Call("StartConnecting");
                Assert.True(Ui.WaitFor(() => ui.Get<TextBox>("accountTextBox").Enabled, 30000));

                string mailbox = Path.Combine(root, Admin);
                Assert.Equal(new[] { "Plan" }, Subjects(Path.Combine(mailbox, "Inbox", "Projects")));
                Assert.Equal(new[] { "Meeting" }, Subjects(Path.Combine(mailbox, "Calendar", "Work", "Team")));
                Assert.Equal(new[] { "Idea" }, Subjects(Path.Combine(mailbox, "Notes", "Ideas")));
                Assert.Equal(new[] { "Chore" }, Subjects(Path.Combine(mailbox, "Tasks", "Chores")));
            }
        }

        /// <summary>
        /// ResolveExchangeFolder is called directly with a delegate mailbox that cannot be read; it
        /// must throw naming that mailbox rather than make the folder in the signed-in mailbox, and
        /// a refused token refresh must also end in an exception.
        /// </summary>
        [Fact]
        public void AFolderThatCannotBeResolvedInTheRightMailboxIsAnErrorForTheReader()
        {
            var service = new TokenService();
            // No show argument is passed here, since only members are called and no wizard step is
            // driven.
            using (var ui = new Ui())
            {
                ui.Get<TextBox>("accountTextBox").Text = Admin;
                SignIn(ui, service);
                // A delegate mailbox that cannot be read: nothing may go to the signed-in mailbox.
                ui.Get<CheckBox>("getMailboxesCheckBox").Checked = true;
                // ThrowsAny accepts any exception type, including one wrapped by the reflective
                // call, so only the message text is checked.
                Exception error = Assert.ThrowsAny<Exception>(() => ui.Call("ResolveExchangeFolder", 11, "nobody@example.org", null, "/Projects", "/Projects", false, false, false, false, false, false));
                Assert.Contains("nobody@example.org", error.Message);
                Assert.False(Directory.Exists(Path.Combine(root, Admin, "Projects")));
                // The token can no longer be refreshed.
                service.RefusesRefresh = true;
                Assert.ThrowsAny<Exception>(() => ui.Call("ResolveExchangeFolder", 11, "", null, "/Projects", "/Projects", false, false, false, false, false, false));
            }
        }

        /// <summary>Writes an mbox file under the source folder, one message per subject.</summary>
        private void Mbox(string relative, params string[] subjects)
        {
            // Store paths are written with backslashes and turned into the platform's separator,
            // so "archive\inbox.mbox" becomes a file in a subfolder on any system.
            string path = Path.Combine(source, relative.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var text = new StringBuilder();
            // Each message starts with a "From " separator line and ends with an empty line, the
            // split an mbox reader looks for; all share one sender, recipient and date, so only
            // the subject and body tell them apart.
            foreach (string subject in subjects)
                text.Append("From sender@example.org Mon Jan  1 10:00:00 2024\n").Append("From: sender@example.org\nTo: someone@example.org\n")
                    .Append("Subject: ").Append(subject).Append("\nDate: Mon, 1 Jan 2024 10:00:00 +0000\n\nText of ").Append(subject).Append("\n\n");
            File.WriteAllText(path, text.ToString());
        }

        private static MapiMessage Message(string subject)
        {
            var message = new MailMessage { Subject = subject, Body = "Text of " + subject };
            message.From.Add(new MailAddress("sender@example.org"));
            message.To.Add(new MailAddress("someone@example.org"));
            // The message is built as a MailMessage and turned into a MapiMessage, the form the
            // PST folders' AddMessage calls above take.
            return MapiMessage.FromMailMessage(message);
        }

        /// <summary>Subjects of the messages stored in a mailbox folder and its subfolders, sorted.</summary>
        private static string[] Subjects(string folder)
        {
            // Every .eml below the folder is parsed with MimeKit and its subject taken; sorting
            // makes the result not depend on the order of the file listing, and a folder with no
            // messages gives an empty array.
            return Directory.GetFiles(folder, "*.eml", SearchOption.AllDirectories).Select(f => MimeKit.MimeMessage.Load(f).Subject).OrderBy(s => s).ToArray();
        }

        /// <summary>What the interactive sign-in leaves behind (Office365Option_Click), from the given service.</summary>
        private static void SignIn(Ui ui, TokenService service)
        {
            // Each field is set before the next line reads it: the client is built from the token,
            // and the mailbox info is read through the client just set.
            ui.Set("publicClientApp", service.SignIn(out string token));
            ui.Set("oauthCredential", new OAuthNetworkCredential(token));
            ui.Set("Client", EWSClient.GetEWSClient("", new OAuthNetworkCredential(token)));
            ui.Get<IEWSClient>("Client").UseSlashAsFolderSeparator = true;
            ui.Set("currentMailboxInfo", ui.Get<IEWSClient>("Client").GetMailboxInfo(Admin));
        }

        /// <summary>
        /// Fills the sign-in fields with an account of a backslash followed by Admin, the password
        /// "secret" and the server "mail.example.org", so tests that only care about the stores
        /// pass just the type and store paths.
        /// </summary>
        private void Run(Ui ui, int type, params string[] stores) => Run(ui, type, @"\" + Admin, "secret", "mail.example.org", stores);

        /// <summary>Runs the upload as the window does: Run on the destination step, then waits for the window to be idle again.</summary>
        private void Run(Ui ui, int type, string account, string password, string server, params string[] stores)
        {
            Prepare(ui, type, account, password, server, stores);
            // This second click on step 4 starts the upload.
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            // The run is over only when the account field is enabled again and the Office 365
            // background worker is no longer busy; after 30 seconds the assert fails.
            Assert.True(Ui.WaitFor(() => ui.Get<TextBox>("accountTextBox").Enabled && !ui.Get<System.ComponentModel.BackgroundWorker>("bgrndWrkOffice365").IsBusy, 30000));
            Ui.Pump(200);
        }

        /// <summary>
        /// Chooses the type, ticks the stores in the folder tree of the source (as step 3 lists
        /// it), takes step 4 and fills the sign-in fields of the destination step.
        /// </summary>
        private void Prepare(Ui ui, int type, string account, string password, string server, params string[] stores)
        {
            // SelectedIndex picks the output type by its position in formatComboBox, e.g. 26 or 25
            // in the tests above.
            ui.Get<ComboBox>("formatComboBox").SelectedIndex = type;
            ui.Get<TextBox>("sourcePathTextBox").Text = source;
            TreeView tree = ui.Get<TreeView>("folderTree");
            // The tree is built as the machine name, then the source path, then one node per path
            // part; a node is looked up by key before one is added, so two stores under "archive"
            // share one "archive" node.
            TreeNode top = tree.Nodes.Add(Environment.MachineName).Nodes.Add(source);
            foreach (string store in stores)
            {
                TreeNode node = top;
                foreach (string part in store.Split('\\'))
                    node = node.Nodes[part] ?? node.Nodes.Add(part, part);
                // Only the last node of each store path is ticked.
                node.Checked = true;
            }
            // Starting from index 3, one click must move the wizard to index 4, the destination
            // step, which the assert checks before the fields are filled.
            ui.Set("targetLabelIndex", 3);
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            Assert.Equal(4, ui.Get<int>("targetLabelIndex"));
            ui.Get<TextBox>("accountTextBox").Text = account;
            ui.Get<TextBox>("passwordTextBox").Text = password;
            ui.Get<TextBox>("hostTextBox").Text = server;
        }

        /// <summary>
        /// Waits for the mailbox search dialog, ticks the one mailbox each search finds, clears the
        /// search and presses OK. Returns the number of mailboxes listed at the end, or -1 when no
        /// dialog came.
        /// </summary>
        private static int ChooseInSearchDialog(params string[] searches)
        {
            Form form = null;
            // Polls every 50 milliseconds for up to 600 tries, about 30 seconds, for a SearchMails
            // form whose handle exists; Invoke below needs that handle.
            for (int i = 0; i < 600 && form == null; i++)
            {
                Thread.Sleep(50);
                try
                {
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is SearchMails && f.IsHandleCreated);
                }
                catch (InvalidOperationException)
                {
                }
            }
            if (form == null)
                return -1;
            int listed = 0;
            // All work on the dialog's controls runs on the thread that owns the form, through
            // Invoke.
            form.Invoke(new Action(() =>
            {
                TextBox search = form.Controls.OfType<TextBox>().Single();
                ListView list = form.Controls.OfType<ListView>().Single();
                foreach (string text in searches)
                {
                    search.Text = text;
                    // A row is ticked only when a search leaves exactly one mailbox; "alice" or
                    // "bob" match one each among the hundred "userNNN" folders.
                    if (list.Items.Count == 1)
                        list.Items[0].Checked = true;
                }
                // Clearing the search shows the full list again, so the count read next is every
                // listed mailbox, not the last search's result.
                search.Text = "";
                listed = list.Items.Count;
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }));
            return listed;
        }

        /// <summary>
        /// The Microsoft sign-in service as Microsoft.Identity.Client asks it: the account kind of
        /// a user, and tokens for a password or a refresh token (counted).
        /// </summary>
        private sealed class TokenService : HttpMessageHandler, IMsalHttpClientFactory
        {
            /// <summary>
            /// The same tenant is used in the authority address and in the tid, iss and utid claims
            /// of the tokens below, so the client library finds them consistent.
            /// </summary>
            private const string Tenant = "7d1c3b5a-0000-4000-8000-00000000abcd";
            private const string ClientId = "5a2f4c1e-0000-4000-8000-000000000001";
            /// <summary>
            /// Only refresh_token grants raise this count; it is a field rather than a property so
            /// Interlocked.Increment can take it by ref.
            /// </summary>
            public int Refreshes;
            public bool RefusesRefresh;

            /// <summary>
            /// The handler is passed with disposeHandler false, so disposing one HttpClient does
            /// not dispose this instance, which keeps serving and counting across clients.
            /// </summary>
            public HttpClient GetHttpClient() => new HttpClient(this, false);

            /// <summary>An application of this service with the administrator signed in; token is the access token.</summary>
            public IPublicClientApplication SignIn(out string token)
            {
                // Instance discovery is turned off and the HTTP client factory is this object, so
                // every request the library makes reaches SendAsync below.
                IPublicClientApplication app = PublicClientApplicationBuilder.Create(ClientId).WithAuthority("https://login.microsoftonline.com/" + Tenant)
                    .WithInstanceDiscovery(false).WithHttpClientFactory(this).Build();
                // The username-password grant runs synchronously through Result; its access token
                // is handed out through the out parameter and the application is returned.
                token = app.AcquireTokenByUsernamePassword(new[] { "https://outlook.office365.com/EWS.AccessAsUser.All" }, Admin, "secret").ExecuteAsync().Result.AccessToken;
                return app;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The address is lowercased so the path checks below match regardless of case.
                string url = request.RequestUri.AbsoluteUri.ToLowerInvariant();
                string json;
                // The user realm answer says the account is managed, which leads the library to
                // post the password to the token endpoint instead of a federation server.
                if (url.Contains("/userrealm/"))
                    json = "{\"ver\":\"1.0\",\"account_type\":\"Managed\",\"domain_name\":\"example.org\"}";
                else if (url.Contains("/oauth2/v2.0/token"))
                {
                    // The request body shows the grant type; only a refresh grant is counted or
                    // refused, while the first password grant is always answered.
                    if (request.Content.ReadAsStringAsync().Result.Contains("grant_type=refresh_token"))
                    {
                        if (RefusesRefresh)
                            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("{\"error\":\"invalid_grant\"}", Encoding.UTF8, "application/json") });
                        // Interlocked keeps the count right when refreshes come from the window's
                        // worker threads.
                        Interlocked.Increment(ref Refreshes);
                    }
                    // The id token has a header with alg "none" and an empty signature after the
                    // last dot; its audience, issuer and tenant claims repeat the constants above.
                    string idToken = Base64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64("{\"aud\":\"" + ClientId + "\",\"iss\":\"https://login.microsoftonline.com/"
                        + Tenant + "/v2.0\",\"iat\":1700000000,\"nbf\":1700000000,\"exp\":4100000000,\"name\":\"Admin\",\"oid\":\"00000000-0000-0000-0000-00000000aaaa\",\"preferred_username\":\""
                        + Admin + "\",\"sub\":\"admin\",\"tid\":\"" + Tenant + "\",\"ver\":\"2.0\"}") + ".";
                    // Each answer carries a new access token made from a GUID, so a refreshed
                    // token differs from the one before.
                    json = "{\"token_type\":\"Bearer\",\"scope\":\"https://outlook.office365.com/EWS.AccessAsUser.All\",\"expires_in\":3600,\"ext_expires_in\":3600,"
                        + "\"access_token\":\"token-" + Guid.NewGuid().ToString("N") + "\",\"refresh_token\":\"refresh\",\"id_token\":\"" + idToken + "\",\"client_info\":\""
                        + Base64("{\"uid\":\"00000000-0000-0000-0000-00000000aaaa\",\"utid\":\"" + Tenant + "\"}") + "\"}";
                }
                else
                    return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
                // Any address other than the user realm and token endpoints gets 404 Not Found.
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
            }

            /// <summary>
            /// Uses the URL-safe base64 alphabet ('-' and '_' in place of '+' and '/') with the '='
            /// padding removed, the form JWT segments and client_info take.
            /// </summary>
            private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
