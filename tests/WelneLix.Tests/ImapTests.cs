using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WelneLix.Tests
{
    /// <summary>
    /// The upload to an IMAP server, against the dovecot that .ci/dovecot.sh starts (its
    /// host, port, account and maildir come from the WELNELIX_IMAP_* variables it prints).
    /// </summary>
    public class ImapTests
    {
        private static string Server(string name) =>
            Environment.GetEnvironmentVariable("WELNELIX_IMAP_" + name)
            ?? throw new InvalidOperationException("No IMAP server: start one with  eval \"$(bash .ci/dovecot.sh)\"");

        /// <summary>A source folder with two mbox stores: Inbox (three messages, one with an attachment) and Sent (one).</summary>
        private static string MakeSource()
        {
            string dir = Path.Combine(Path.GetTempPath(), "imap-src-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Inbox"), Message("First", "Hello") + Message("Second", "Again") +
                "From a@example.com Mon Jan  6 10:00:00 2025\nFrom: a@example.com\nTo: b@example.com\nSubject: Report\n" +
                "Date: Mon, 6 Jan 2025 10:00:00 +0000\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"XX\"\n\n" +
                "--XX\nContent-Type: text/plain\n\nSee the file.\n--XX\nContent-Type: text/plain; name=\"notes.txt\"\n" +
                "Content-Disposition: attachment; filename=\"notes.txt\"\nContent-Transfer-Encoding: base64\n\n" +
                Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("attached notes")) + "\n--XX--\n\n");
            File.WriteAllText(Path.Combine(dir, "Sent"), Message("Sent one", "Bye"));
            return dir;
        }

        private static string Message(string subject, string body) =>
            "From a@example.com Mon Jan  6 09:00:00 2025\nFrom: a@example.com\nTo: b@example.com\nSubject: " + subject +
            "\nDate: Mon, 6 Jan 2025 09:00:00 +0000\n\n" + body + "\n\n";

        /// <summary>
        /// What step 4 leaves for ticked stores (both, unless named): each store's path (below the
        /// source folder, with the backslash the tree's paths carry) and its tree node.
        /// </summary>
        private static void Select(Ui ui, string source, params string[] stores)
        {
            ui.Set("strSourceDirectory", source);
            foreach (string store in stores.Length > 0 ? stores : new[] { "Inbox", "Sent" })
            {
                ui.Get<System.Collections.ArrayList>("srcMboxFiles").Add(source + "\\" + store);
                ui.Get<System.Collections.Generic.List<TreeNode>>("srchItemDB").Add(new TreeNode(store));
            }
        }

        /// <summary>The messages (their files in the maildir) of a server folder, or of every folder.</summary>
        private static string[] OnServer(string folder = null)
        {
            string dir = folder == null ? Server("MAIL") : Path.Combine(Server("MAIL"), folder);
            if (!Directory.Exists(dir))
                return new string[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => { string d = Path.GetFileName(Path.GetDirectoryName(f)); return d == "cur" || d == "new"; }).ToArray();
        }

        /// <summary>
        /// Lets the window handle what the run marshals to it (StartMigrationThread, the reset, the message
        /// boxes, which the helper answers) until the run's thread has ended.
        /// </summary>
        private static void WaitForRun(Ui ui)
        {
            // A quick run can start and reset the window (which clears its thread) within one
            // pump of messages, so its thread is looked for on a thread of its own.
            Thread run = null;
            DateTime end = DateTime.Now.AddSeconds(60);
            new Thread(() => { while (run == null && DateTime.Now < end) run = ui.Get<Thread>("conversionThread"); }) { IsBackground = true }.Start();
            Assert.True(Ui.WaitFor(() => run != null && !run.IsAlive, 60000));
        }

        /// <summary>The run's fields as GmailOption sets them once its checks pass (behind the licence gate).</summary>
        private static void SignedIn(Ui ui, string password, int client)
        {
            ui.Set("imapHost", Server("HOST"));
            ui.Set("imapPort", int.Parse(Server("PORT")));
            ui.Set("imapUser", Server("USER"));
            ui.Set("imapPassword", password);
            ui.Set("imapClientChoice", client);
        }

        /// <summary>Items the log says MailBee refused for want of a licence key.</summary>
        private static int Refusals(Ui ui)
        {
            string log = ui.Get<string>("strLogFilePath").Replace('\\', Path.DirectorySeparatorChar);
            return File.Exists(log) ? File.ReadAllLines(log).Count(l => l.StartsWith("Failed item") && l.EndsWith("MailBee has no valid licence key.")) : 0;
        }

        /// <summary>Run at step 5 with the server typed into the window's fields.</summary>
        private static void RunFromWindow(Ui ui)
        {
            ui.Set("conversionType", 31);
            ui.Get<TextBox>("hostTextBox").Text = Server("HOST");
            ui.Get<TextBox>("portTextBox").Text = Server("PORT");
            ui.Get<TextBox>("accountTextBox").Text = Server("USER");
            ui.Get<TextBox>("passwordTextBox").Text = Server("PASSWORD");
            ui.Set("targetLabelIndex", 4);
            ui.Click("WizardNext_Click");
        }

        [Fact]
        public void TheTickedStoresMessagesAreUploadedToTheServer()
        {
            string source = MakeSource();
            string target = "Run" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var ui = new Ui(show: true))
            {
                Select(ui, source);
                ui.Set("conversionType", 31);
                ui.Get<TextBox>("destinationTextBox").Text = target;
                SignedIn(ui, Server("PASSWORD"), 0);
                ui.Call("StartMigrationThread");
                WaitForRun(ui);

                // The folder is the destination text followed by the store's name (the separator
                // between them is a hidden text, so empty).
                string[] inbox = OnServer(target + "Inbox");
                Assert.Equal(3, inbox.Length);
                Assert.Contains(inbox, f => File.ReadAllText(f).Contains("filename=notes.txt") && File.ReadAllText(f).Contains("attached notes"));
                Assert.Single(OnServer(target + "Sent"));
                Assert.Contains("Subject: Sent one", File.ReadAllText(OnServer(target + "Sent")[0]));
                Assert.False(ui.Get<bool>("showExtraMessage"));
            }
        }

        [Fact]
        public void UnregisteredTheRunTakesTheExpiredPathAndUploadsNothing()
        {
            string source = MakeSource();
            int before = OnServer().Length;
            using (var ui = new Ui(show: true))
            {
                int refused = Refusals(ui);
                Select(ui, source);
                RunFromWindow(ui);
                WaitForRun(ui);

                // GmailOption passes the sign-in checks by, flags the MailBee client and starts
                // the run, whose client has no licence key and refuses every item.
                Assert.Equal(1, ui.Get<int>("imapClientChoice"));
                Assert.Equal(before, OnServer().Length);
                Assert.True(ui.Get<bool>("showExtraMessage"));
                Assert.Equal(refused + 4, Refusals(ui));
            }
        }

        [Fact]
        public void TheOtherClientStopsAtChilkatsUnlock()
        {
            string source = MakeSource();
            int before = OnServer().Length;
            using (var ui = new Ui(show: true))
            {
                Select(ui, source);
                ui.Get<CheckBox>("otherImapClientCheckBox").Checked = true;
                ui.Set("conversionType", 31);
                ui.Get<TextBox>("destinationTextBox").Text = "Chilkat";
                SignedIn(ui, Server("PASSWORD"), 0);
                ui.Set("imapPort", int.Parse(Server("SSL_PORT")));
                ui.Call("StartMigrationThread");
                WaitForRun(ui);
                // The Chilkat client refuses every unlock code: the run ends there with its one
                // message, before it signs in to the server.
                Assert.Single(ui.Boxes);
                Assert.Equal(before, OnServer().Length);
            }
        }

        [Fact]
        public void ARefusedSignInFailsEveryItemAndSaysSo()
        {
            string source = MakeSource();
            int before = OnServer().Length;
            using (var ui = new Ui(show: true))
            {
                Select(ui, source, "Sent");
                ui.Set("conversionType", 31);
                ui.Get<TextBox>("destinationTextBox").Text = "Refused";
                SignedIn(ui, "wrong", 0);
                ui.Call("StartMigrationThread");
                WaitForRun(ui);
                // The summary is followed by the notice that some items could not be processed.
                Assert.True(ui.Get<bool>("showExtraMessage"));
                Assert.Equal(before, OnServer().Length);
            }
        }
    }
}
