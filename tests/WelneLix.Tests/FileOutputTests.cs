/*
 * Runs each file output of the window on small stores and checks the files it writes: PST, EML,
 * MBOX, HTML, MHTML, CSV, OLM and vCard. Each test makes its stores under a fresh temporary root:
 * an mbox of three messages (the second with a notes.txt attachment) and a PST with Inbox,
 * Inbox/Projects and a Contacts folder holding one contact. The Run helper sets the fields the
 * earlier wizard steps leave, clicks Run and hands back the worker thread, which Finish waits for.
 * Other tests call a worker or builder method directly to check one output in detail, such as CSV
 * rows, vCard text, file names or splitting at the PST size limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using ICSharpCode.SharpZipLib.Zip;
using MimeKit;
using Xunit;

namespace WelneLix.Tests
{
    /// <summary>
    /// The file outputs (PST, EML, MBOX, HTML, MHTML, CSV, OLM, vCard) run as the Run step starts
    /// them, on an mbox file of three messages (one with an attachment) and a PST made by the
    /// stand-in (Inbox with a subfolder, and a contact folder).
    /// </summary>
    public sealed class FileOutputTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps each test's inputs and outputs apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "welnelix-out-" + Guid.NewGuid().ToString("N"));
        private readonly string src;
        /// <summary>
        /// The destination folder is not made here; the runs make it, and tests that need it to
        /// exist beforehand create it.
        /// </summary>
        private readonly string dest;

        public FileOutputTests()
        {
            src = Path.Combine(root, "src");
            dest = Path.Combine(root, "out");
            Directory.CreateDirectory(src);
        }

        public void Dispose()
        {
            try
            {
                // Any failure to delete is ignored, so a file still held open at the end does not
                // fail a test that passed.
                Directory.Delete(root, true);
            }
            catch
            {
            }
        }

        // ---- input data ----

        private static string Mime(string from, string subject, string body, bool attachment = false)
        {
            string head = "From: " + from + "\nTo: Bob <bob@example.com>\nSubject: " + subject
                + "\nDate: Mon, 3 Mar 2025 10:15:00 +0000\nMIME-Version: 1.0\n";
            if (!attachment)
                return head + "Content-Type: text/plain; charset=utf-8\n\n" + body + "\n";
            // With an attachment the message is multipart/mixed with boundary "b1": the body as a
            // text part, then notes.txt holding "attached notes" in base64.
            return head + "Content-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/plain; charset=utf-8\n\n" + body
                + "\n--b1\nContent-Type: text/plain; name=\"notes.txt\"\nContent-Disposition: attachment; filename=\"notes.txt\"\n"
                + "Content-Transfer-Encoding: base64\n\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes("attached notes")) + "\n--b1--\n";
        }

        /// <summary>
        /// Three messages in the order Lunch, Report (with the attachment) and Plans, which is the
        /// order the PST output keeps.
        /// </summary>
        private static readonly string[] MboxMessages =
        {
            Mime("Alice <alice@example.com>", "Lunch", "See you at noon."),
            Mime("Carol <carol@example.com>", "Report", "The report is attached.", true),
            Mime("Dave <dave@example.com>", "Plans", "Plans for the week."),
        };

        private string MakeMbox(string name = "a.mbox")
        {
            string path = Path.Combine(src, name);
            // Each message is preceded by a "From " separator line and followed by an empty line,
            // so an mbox reader finds three messages.
            File.WriteAllText(path, string.Concat(MboxMessages.Select(m => "From sender@example.com Mon Mar  3 10:15:00 2025\n" + m + "\n")));
            // The path is joined with a backslash rather than Path.Combine, since Run takes the
            // name after the last backslash as the tree node's text.
            return src + "\\" + name;
        }

        /// <summary>
        /// The text is loaded as a MailMessage and turned into a MapiMessage, the form PST folders
        /// take.
        /// </summary>
        private static MapiMessage Item(string mime) => MapiMessage.FromMailMessage(MailMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(mime))));

        private static MapiContact Contact()
        {
            // Each field set here fills one line of ContactCard: surname and given name go to N,
            // company and department to ORG, the four numbers to the TEL lines, the work address
            // to ADR and the body to the NOTE line.
            var contact = new MapiContact();
            contact.NameInfo.DisplayName = "Ann Lee";
            contact.NameInfo.GivenName = "Ann";
            contact.NameInfo.Surname = "Lee";
            contact.ElectronicAddresses.Email1.EmailAddress = "ann@example.com";
            contact.ElectronicAddresses.BusinessFax.FaxNumber = "555-0103";
            contact.ElectronicAddresses.HomeFax.FaxNumber = "555-0104";
            contact.Telephones.BusinessTelephoneNumber = "555-0101";
            contact.Telephones.HomeTelephoneNumber = "555-0102";
            contact.ProfessionalInfo.CompanyName = "Acme";
            contact.ProfessionalInfo.DepartmentName = "Sales";
            contact.ProfessionalInfo.Title = "Manager";
            contact.PhysicalAddresses.WorkAddress.Street = "1 Main St";
            contact.PhysicalAddresses.WorkAddress.City = "Springfield";
            contact.PhysicalAddresses.WorkAddress.StateOrProvince = "IL";
            contact.PhysicalAddresses.WorkAddress.Country = "USA";
            contact.Body = "Met at the fair";
            return contact;
        }

        // The vCard ExportContact makes of Contact().
        private const string ContactCard = "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Lee;Ann;;;\r\nORG:Acme;Sales\r\nTITLE:Manager\r\n"
            + "TEL;TYPE=WORK,VOICE:555-0101\r\nTEL;TYPE=HOME,VOICE:555-0102\r\nTEL;TYPE=WORK,FAX:555-0103\r\nTEL;TYPE=HOME,FAX:555-0104\r\n"
            + "ADR;TYPE=WORK:;;1 Main St;Springfield;IL;;USA\r\nEMAIL;TYPE=PREF;TYPE=INTERNET:ann@example.com\r\n"
            + "NOTE:MIGRATED FROM PST FILE\r\nFN:ann@example.com\r\nNOTE;CHARSET=utf-8:Met at the fair\r\nEND:VCARD\r\n";

        /// <summary>
        /// The flags leave out the messages or the contact folder, so a test can check one kind of
        /// item without the other.
        /// </summary>
        private string MakePst(string name = "mail.pst", bool messages = true, bool contacts = true)
        {
            string path = Path.Combine(src, name);
            using (var pst = PersonalStorage.Create(path, FileFormatVersion.Unicode))
            {
                if (messages)
                {
                    FolderInfo inbox = pst.RootFolder.AddSubFolder("Inbox");
                    // Budget is the only PST message with an attachment, and Inbox holds two
                    // messages before its Projects subfolder holds Launch.
                    inbox.AddMessage(Item(Mime("Erin <erin@example.com>", "Budget", "Budget figures.", true)));
                    inbox.AddMessage(Item(Mime("Frank <frank@example.com>", "Meeting", "Meeting at ten.")));
                    inbox.AddSubFolder("Projects").AddMessage(Item(Mime("Grace <grace@example.com>", "Launch", "Launch on Friday.")));
                }
                if (contacts)
                    pst.RootFolder.AddSubFolder("Contacts").AddMapiMessageItem(Contact());
            }
            // As in MakeMbox, the path is joined with a backslash for Run and the window's store
            // list.
            return src + "\\" + name;
        }

        // ---- driving the window ----

        /// <summary>
        /// Chooses the type as the type list does, puts the stores as step 4 leaves them (each a
        /// ticked tree node), the destination in its box and the destination kind the destination
        /// button leaves (hidden text 5197, empty), and presses Run. Returns the worker thread it
        /// started (null if none).
        /// </summary>
        private static Thread Run(Ui ui, int type, string source, string destination, params string[] stores)
        {
            // The type is chosen by its index in formatComboBox: 1 for PST, 2 EML, 5 MBOX, 11
            // vCard, 12 HTML, 13 MHTML, 16 OLM and 19 CSV, going by the tests that use them below.
            ui.Get<ComboBox>("formatComboBox").SelectedIndex = type;
            // An empty statusText leaves the destination kind as the destination button would
            // leave it.
            ui.Set("statusText", "");
            ui.Set("strSourceDirectory", source);
            var files = ui.Get<ArrayList>("srcMboxFiles");
            var nodes = ui.Get<List<TreeNode>>("srchItemDB");
            // Each store goes into srcMboxFiles in full and into srchItemDB as a ticked node named
            // after its last backslash part, e.g. "src\a.mbox" gives "a.mbox".
            foreach (string store in stores)
            {
                files.Add(store);
                nodes.Add(new TreeNode(store.Substring(store.LastIndexOf('\\') + 1)) { Checked = true });
            }
            ui.Get<TextBox>("destinationTextBox").Text = destination;
            ui.Set("targetLabelIndex", 4);
            // With the panel's handle the run resets through the window's queue, which only this
            // thread empties, so the run's thread is still in its field when the click returns.
            IntPtr handle = ui.Get<Panel>("mainPanel").Handle;
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            // conversionThread is read right after the click; it stays null when the click starts
            // no worker.
            return ui.Get<Thread>("conversionThread");
        }

        private static void Finish(Thread worker)
        {
            Assert.NotNull(worker);
            // Waits up to 60 seconds for the worker to end before any output is read.
            Assert.True(Ui.WaitFor(() => !worker.IsAlive, 60000));
        }

        /// <summary>
        /// Names only, sorted, so they can be compared with a fixed array.
        /// </summary>
        private static string[] Files(string folder, string pattern) =>
            Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        private static int MboxCount(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // MimeParser in mbox mode reads one message per "From " block until the stream
                // ends; an empty file gives 0.
                var parser = new MimeParser(stream, MimeFormat.Mbox);
                int count = 0;
                while (!parser.IsEndOfStream)
                {
                    parser.ParseMessage();
                    count++;
                }
                return count;
            }
        }

        // ---- PST ----

        [Fact]
        public void PstRunCopiesTheTickedStoresIntoOnePstInTheDestinationFolder()
        {
            // Both stores go into one out.pst in the destination, each under a top folder named
            // after its store file, with the PST's folders, its contact (message class
            // IPM.Contact) and Budget's attachment kept.
            string mbox = MakeMbox();
            string pst = MakePst();
            using (var ui = new Ui())
            {
                Finish(Run(ui, 1, src, dest, mbox, pst));
                string output = Path.Combine(dest, "out.pst");
                Assert.True(File.Exists(output));
                using (var store = PersonalStorage.FromFile(output))
                {
                    FolderInfo fromMbox = store.RootFolder.GetSubFolder("a.mbox");
                    Assert.Equal(new[] { "Lunch", "Report", "Plans" }, fromMbox.GetContents().Select(i => store.ExtractMessage(i).Subject));
                    FolderInfo inbox = store.RootFolder.GetSubFolder("mail.pst").GetSubFolder("Inbox");
                    Assert.Equal(new[] { "Budget", "Meeting" }, inbox.GetContents().Select(i => store.ExtractMessage(i).Subject));
                    Assert.Equal("Launch", store.ExtractMessage(inbox.GetSubFolder("Projects").GetContents().Single()).Subject);
                    MessageInfo contact = store.RootFolder.GetSubFolder("mail.pst").GetSubFolder("Contacts").GetContents().Single();
                    Assert.Equal("IPM.Contact", store.ExtractMessage(contact).MessageClass);
                    Assert.Single(store.ExtractMessage(inbox.GetContents()[0]).Attachments);
                }
                Assert.Contains(ui.Boxes, b => b.Contains("PST file is generated"));
            }
        }

        /// <summary>
        /// With one PST per folder name and "Inbox" as the special name, out_Inbox.pst's only top
        /// folder is the store itself when the folder is "inbox" and the folder below Inbox
        /// ("Inbox2019") when there is one.
        /// </summary>
        [Theory]
        [InlineData("inbox", "a.mbox")]
        [InlineData("Inbox\\Inbox2019", "Inbox2019")]
        public void OnePstPerFolderNameKeepsThePathBelowThatName(string folder, string top)
        {
            // Backslashes become '/' so the folder is made where the store path points.
            Directory.CreateDirectory(Path.Combine(src, folder.Replace('\\', '/')));
            string mbox = MakeMbox(folder + "\\a.mbox");
            using (var ui = new Ui())
            {
                ui.Get<CheckBox>("FolderPerPst").Checked = true;
                ui.Set("strSpecialDirNames", new List<string> { "Inbox" });
                ui.Set("includeAllFiles", true);
                Finish(Run(ui, 1, src, dest, mbox));
                using (var store = PersonalStorage.FromFile(Path.Combine(dest, "out_Inbox.pst")))
                    Assert.Equal(top, store.RootFolder.GetSubFolders().Single().DisplayName);
                Assert.Contains(ui.Boxes, b => b.Contains("completed successfully") && b.Contains("PST files are generated"));
            }
        }

        /// <summary>
        /// A run started with isCancelled already set must report that it was stopped and never say
        /// it succeeded.
        /// </summary>
        [Fact]
        public void AStoppedPstRunIsNotReportedAsCompleted()
        {
            string mbox = MakeMbox();
            using (var ui = new Ui())
            {
                ui.Set("isCancelled", true);
                Finish(Run(ui, 1, src, dest, mbox));
                Assert.Contains(ui.Boxes, b => b.Contains("conversion was stopped"));
                Assert.DoesNotContain(ui.Boxes, b => b.Contains("successfully"));
            }
        }

        /// <summary>
        /// The destination names a folder that does not exist, so the per-folder PST cannot be
        /// made; the failure must be logged against the store and no success reported.
        /// </summary>
        [Fact]
        public void APerFolderPstThatCannotBeMadeIsLoggedAndTheRunNotReportedAsASuccess()
        {
            Directory.CreateDirectory(Path.Combine(src, "Inbox"));
            string mbox = MakeMbox("Inbox\\a.mbox");
            using (var ui = new Ui())
            {
                // The report and log paths point at the test root, so the log can be read after
                // the call.
                ui.Set("reportFilePath", root);
                ui.Set("strLogFilePath", root + "\\Log.txt");
                ui.Get<CheckBox>("FolderPerPst").Checked = true;
                ui.Set("strSpecialDirNames", new List<string> { "Inbox" });
                ui.Set("includeAllFiles", true);
                ui.Get<ArrayList>("srcMboxFiles").Add(mbox);
                ui.Get<List<TreeNode>>("srchItemDB").Add(new TreeNode("a.mbox"));
                ui.Get<TextBox>("destinationTextBox").Text = root + "\\missing\\out.pst";
                // AsposeConversion runs on the test thread here, so the log can be read as soon as
                // it returns.
                ui.Call("AsposeConversion");
                Assert.Contains(File.ReadAllLines(Path.Combine(root, "Log.txt")), l => l.StartsWith("Failed to convert " + mbox + ": "));
                Assert.DoesNotContain(ui.Boxes, b => b.Contains("successfully"));
            }
        }

        [Fact]
        public void TypeZeroStartsNothingBecauseBothDestinationKindsReadEmpty()
        {
            // The PST-file group (statusText == hidden text 5268) comes after the folder group
            // (hidden text 5197); both read empty, so type 0 lands in the folder group, which has
            // no branch for it.
            string mbox = MakeMbox();
            using (var ui = new Ui())
            {
                // No worker thread is started and no PST is made at the destination.
                Assert.Null(Run(ui, 0, src, Path.Combine(root, "x.pst"), mbox));
                Assert.False(File.Exists(Path.Combine(root, "x.pst")));
            }
        }

        /// <summary>
        /// A sparse file over the limit is taken as the current output, so after the first message
        /// the output goes on in out_1.pst, and once pstFilePath points there, which is small, no
        /// out_2.pst is started.
        /// </summary>
        [Fact]
        public void PastTheSizeLimitThePstGoesOnInTheNextNumberedFileWithTheSameFolders()
        {
            string pst = MakePst();
            string first = Path.Combine(root, "out.pst");
            string big = Path.Combine(root, "big.pst");
            // A sparse file past 2 GB stands for the full PST that CheckPstSize measures.
            using (var stream = File.Create(big))
                stream.SetLength(2147483648L + 1);
            using (var ui = new Ui())
            {
                // The first output PST is opened here and handed to the window, which owns and
                // replaces it; the test disposes whatever writtenPstFile holds at the end.
                var output = PersonalStorage.Create(first, FileFormatVersion.Unicode);
                ui.Set("writtenPstFile", output);
                ui.Set("newPstFolderPath", first);
                ui.Set("newPstName", "out");
                ui.Set("pstFilePath", big);
                // As AsposeConversion calls it for a store, handing in the output PST's root.
                typeof(MainWindow).GetMethod("ReadFolderStructure", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                    new[] { typeof(int), typeof(FolderInfo), typeof(string), typeof(string), typeof(string), typeof(Aspose.Email.Clients.Exchange.ExchangeFolderInfo),
                        typeof(Aspose.Email.Clients.Imap.ImapClient), typeof(Chilkat.Imap), typeof(MailBee.ImapMail.Imap), typeof(string), typeof(TreeNode) }, null)
                    .Invoke(ui.Window, new object[] { 0, output.RootFolder, "", pst, "", null, null, null, null, "", new TreeNode("mail.pst") });
                ui.Get<PersonalStorage>("writtenPstFile").Dispose();

                string second = Path.Combine(root, "out_1.pst");
                Assert.Equal(second, ui.Get<string>("pstFilePath"));
                Assert.False(File.Exists(Path.Combine(root, "out_2.pst")));
                // Trace: Budget is written to out.pst, the size check then finds big.pst over the
                // limit, and Meeting, Launch and the contact go on into out_1.pst.
                using (var store = PersonalStorage.FromFile(first))
                    Assert.Equal("Budget", store.ExtractMessage(store.RootFolder.GetSubFolder("mail.pst").GetSubFolder("Inbox").GetContents().Single()).Subject);
                // The stand-in keeps the store's display name in its "store.name" entry.
                using (var zip = new ZipFile(second))
                    Assert.Equal("out_1", new StreamReader(zip.GetInputStream(zip.GetEntry("store.name"))).ReadToEnd());
                using (var store = PersonalStorage.FromFile(second))
                {
                    FolderInfo inbox = store.RootFolder.GetSubFolder("mail.pst").GetSubFolder("Inbox");
                    Assert.Equal("Meeting", store.ExtractMessage(inbox.GetContents().Single()).Subject);
                    Assert.Equal("Launch", store.ExtractMessage(inbox.GetSubFolder("Projects").GetContents().Single()).Subject);
                    Assert.Single(store.RootFolder.GetSubFolder("mail.pst").GetSubFolder("Contacts").GetContents());
                    // The second file repeats the folder path "mail.pst/Inbox" and holds
                    // "mail.pst" as its only top folder.
                    Assert.Single(store.RootFolder.GetSubFolders());
                }
            }
        }

        /// <summary>
        /// Here the store path is built with Path.Combine, so on a system whose separator is '/' it
        /// has no backslash; the next file then holds the PST's folders at its root, e.g. Inbox
        /// with Meeting.
        /// </summary>
        [Fact]
        public void PastTheSizeLimitAStorePathWithoutBackslashesGoesOnInTheNextFile()
        {
            // Its top folder, named after the store path's last backslash segment, can't be made.
            MakePst();
            string pst = Path.Combine(src, "mail.pst");
            string big = Path.Combine(root, "big.pst");
            using (var stream = File.Create(big))
                stream.SetLength(2147483648L + 1);
            using (var ui = new Ui())
            {
                var output = PersonalStorage.Create(Path.Combine(root, "out.pst"), FileFormatVersion.Unicode);
                ui.Set("writtenPstFile", output);
                ui.Set("newPstFolderPath", Path.Combine(root, "out.pst"));
                ui.Set("newPstName", "out");
                ui.Set("pstFilePath", big);
                typeof(MainWindow).GetMethod("ReadFolderStructure", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                    new[] { typeof(int), typeof(FolderInfo), typeof(string), typeof(string), typeof(string), typeof(Aspose.Email.Clients.Exchange.ExchangeFolderInfo),
                        typeof(Aspose.Email.Clients.Imap.ImapClient), typeof(Chilkat.Imap), typeof(MailBee.ImapMail.Imap), typeof(string), typeof(TreeNode) }, null)
                    .Invoke(ui.Window, new object[] { 0, output.RootFolder, "", pst, "", null, null, null, null, "", new TreeNode("mail.pst") });
                ui.Get<PersonalStorage>("writtenPstFile").Dispose();
                using (var store = PersonalStorage.FromFile(Path.Combine(root, "out_1.pst")))
                    Assert.Equal("Meeting", store.ExtractMessage(store.RootFolder.GetSubFolder("Inbox").GetContents().Single()).Subject);
            }
        }

        // ---- EML ----

        [Fact]
        public void EmlRunWritesOneEmlPerMessageInTheStoresFolders()
        {
            // The EML output writes one file per message into a folder per store, keeping the
            // PST's folders; names are subject, day, month and year, e.g. "Lunch-3-3-2025.eml".
            string mbox = MakeMbox();
            string pst = MakePst(contacts: false);
            using (var ui = new Ui())
            {
                Finish(Run(ui, 2, src, dest, mbox, pst));
                Assert.Equal(new[] { "Lunch-3-3-2025.eml", "Plans-3-3-2025.eml", "Report-3-3-2025.eml" }, Files(Path.Combine(dest, "a.mbox"), "*.eml"));
                Assert.Equal(new[] { "Budget-3-3-2025.eml", "Meeting-3-3-2025.eml" }, Files(Path.Combine(dest, "mail.pst", "Inbox"), "*.eml"));
                MimeMessage launch = MimeMessage.Load(Path.Combine(dest, "mail.pst", "Inbox", "Projects", "Launch-3-3-2025.eml"));
                Assert.Equal("grace@example.com", launch.From.Mailboxes.Single().Address);
                // The attachment stays in the .eml of the Report message.
                Assert.Single(MimeMessage.Load(Path.Combine(dest, "a.mbox", "Report-3-3-2025.eml")).Attachments);
                Assert.Contains("Completed  and Saved to the directory " + dest, ui.Boxes);
            }
        }

        [Fact]
        public void MessageFileNamesFollowTheChosenFormat()
        {
            // The subject "Re: a/b?" holds ':', '/' and '?', which each become '_' in the names,
            // giving "Re_ a_b_".
            MapiMessage message = Item(Mime("Carol <carol@example.com>", "Re: a/b?", "text"));
            using (var ui = new Ui())
            {
                // Each call sets fileNameFormat and builds the name for the same message, passing
                // 7 as the last argument.
                string Name(int format)
                {
                    ui.Set("fileNameFormat", format);
                    return (string)ui.Call("BuildMessageFileName", message, message.ToMailMessage(new MailConversionOptions()), 7);
                }
                // The sender part is taken from format 1's result, everything before "-Re_", so
                // the test does not depend on how the sender is written.
                string sender = Name(1).Substring(0, Name(1).IndexOf("-Re_"));
                DateTime t = message.DeliveryTime;
                // d is day-month-year and ymd is year-month-day, with no leading zeros since the
                // integers are joined as they are.
                string d = t.Day + "-" + t.Month + "-" + t.Year, ymd = t.Year + "-" + t.Month + "-" + t.Day;
                Assert.Equal("Re_ a_b_-" + d, Name(0));
                Assert.Equal(sender + "-Re_ a_b_-" + ymd, Name(1));
                Assert.Equal(sender + "-Re_ a_b_-" + d, Name(2));
                Assert.Equal(d + "-" + sender + "-Re_ a_b_", Name(3));
                Assert.Equal(ymd + "-" + t.Hour + "-" + t.Minute + "-" + t.Second + "-" + sender + "-Re_ a_b_", Name(4));
                // Formats 5 and 6 join hour and minute without a separator, e.g. 10:15 gives
                // "1015".
                Assert.Equal(ymd + "-" + t.Hour + t.Minute, Name(5));
                Assert.Equal(sender + "-" + ymd + "-" + t.Hour + t.Minute, Name(6));
                Assert.Equal(t.Month + "-" + t.Day + "-" + t.Year + "-Re_ a_b_-" + sender, Name(7));
                Assert.Equal(ymd + "-" + sender + "-Re_ a_b_", Name(8));
                // Format 9 gives only the number passed in, and format 10 an empty name.
                Assert.Equal("7", Name(9));
                Assert.Equal("", Name(10));
                // The sender part must hold no character that file names forbid.
                Assert.DoesNotContain(sender, c => "<>\":/\\|?*".IndexOf(c) != -1);
            }
        }

        // ---- MBOX ----

        [Fact]
        public void MboxRunWritesOneMboxPerStore()
        {
            // Each store becomes one mbox in the destination named after the store, e.g. "a.mbox"
            // and "mail.pst".
            string mbox = MakeMbox();
            string pst = MakePst();
            using (var ui = new Ui())
            {
                Finish(Run(ui, 5, src, dest, mbox, pst));
                Assert.Equal(3, MboxCount(Path.Combine(dest, "a.mbox")));
                // The PST's three messages (its contact is no message) in one mbox named after it.
                Assert.Equal(3, MboxCount(Path.Combine(dest, "mail.pst")));
                Assert.Contains(ui.Boxes, b => b.StartsWith("The process has been completed."));
            }
        }

        /// <summary>
        /// A second run into the same folder appends to the existing mboxes, so each count goes
        /// from 3 to 6.
        /// </summary>
        [Fact]
        public void MboxRunAgainIntoTheSameFolderAddsEachStoreToItsOwnMbox()
        {
            string mbox = MakeMbox();
            string pst = MakePst();
            using (var ui = new Ui())
                Finish(Run(ui, 5, src, dest, mbox, pst));
            using (var ui = new Ui())
            {
                Finish(Run(ui, 5, src, dest, mbox, pst));
                // An mbox already there is added to, not overwritten.
                Assert.Equal(6, MboxCount(Path.Combine(dest, "a.mbox")));
                Assert.Equal(6, MboxCount(Path.Combine(dest, "mail.pst")));
            }
        }

        /// <summary>
        /// With includeAllFiles set, the store's path below the source is kept: team\b.mbox is
        /// written to team/b.mbox in the destination.
        /// </summary>
        [Fact]
        public void MboxRunKeepingTheLayoutWritesEachStoreAtItsRelativePath()
        {
            Directory.CreateDirectory(Path.Combine(src, "team"));
            // The file is made through a '/' path so it lands in the team folder, then the
            // returned path gets a backslash for Run.
            string mbox = MakeMbox("team/b.mbox").Replace("team/", "team\\");
            using (var ui = new Ui())
            {
                ui.Set("includeAllFiles", true);
                Finish(Run(ui, 5, src, dest, mbox));
                Assert.Equal(3, MboxCount(Path.Combine(dest, "team", "b.mbox")));
            }
        }

        // ---- HTML ----

        [Fact]
        public void HtmlRunWritesAPagePerMessageWithTheAttachmentsBesideIt()
        {
            // The HTML output writes one page per message and puts attachments in
            // Convertor_Attchments beside the pages.
            string mbox = MakeMbox();
            using (var ui = new Ui())
            {
                Finish(Run(ui, 12, src, dest, mbox));
                string folder = Path.Combine(dest, "a.mbox");
                Assert.Equal(new[] { "Lunch-3-3-2025.html", "Plans-3-3-2025.html", "Report-3-3-2025.html" }, Files(folder, "*.html"));
                // The template's markers are hidden texts (empty), so each part is put at the
                // page's start; the body's replacements of hidden texts throw on the empty text,
                // so the body is left out.
                string page = File.ReadAllText(Path.Combine(folder, "Report-3-3-2025.html"));
                Assert.Contains("Reportbob@example.combobcarol@example.comcarol", page);
                Assert.Contains("notes.txta.mbox/Convertor_Attchments/notes.txt", page);
                Assert.DoesNotContain("The report is attached.", page);
                Assert.Equal("attached notes", File.ReadAllText(Path.Combine(folder, "Convertor_Attchments", "notes.txt")));
            }
        }

        [Fact]
        public void HtmlPageShowsTheMessagesMarkupAsText()
        {
            // Tags in the subject, in the sender's quoted local part and in the attachment name
            // must show up escaped in the page, not as markup.
            File.WriteAllText(Path.Combine(src, "a.mbox"), "From sender@example.com Mon Mar  3 10:15:00 2025\n"
                + Mime("\"<i>al</i>\"@example.com", "<b>Hi</b>", "Hello.", true).Replace("notes.txt", "<s>n.txt") + "\n");
            using (var ui = new Ui())
            {
                Finish(Run(ui, 12, src, dest, src + "\\a.mbox"));
                string page = File.ReadAllText(Directory.GetFiles(Path.Combine(dest, "a.mbox"), "*.html").Single());
                Assert.DoesNotContain("<b>", page);
                Assert.DoesNotContain("<i>", page);
                Assert.DoesNotContain("<s>", page);
                Assert.Contains("&lt;b&gt;Hi&lt;/b&gt;", page);
                Assert.Contains("&lt;i&gt;al&lt;/i&gt;", page);
                Assert.Contains("&lt;s&gt;n.txt", page);
            }
        }

        /// <summary>
        /// With the installation path set to the test root, no page is written for the store, and
        /// showExtraMessage must be set after the run.
        /// </summary>
        [Fact]
        public void HtmlRunReportsAPageItCouldNotWrite()
        {
            string mbox = MakeMbox();
            using (var ui = new Ui())
            {
                ui.Set("strInstallationPath", root);
                Finish(Run(ui, 12, src, dest, mbox));
                Assert.Empty(Directory.GetFiles(Path.Combine(dest, "a.mbox"), "*.html"));
                Assert.True(ui.Get<bool>("showExtraMessage"));
            }
        }

        /// <summary>
        /// Each of two stores, one that is not a PST and one whose output folder is blocked by a
        /// file, is run in its own window and must end with the message that some items could not
        /// be processed.
        /// </summary>
        [Fact]
        public void HtmlRunTellsOfAStoreItCouldNotConvert()
        {
            // A store the reader can't open, and one whose output folder's name a file holds.
            File.WriteAllText(Path.Combine(src, "bad.pst"), "not a store");
            string mbox = MakeMbox();
            Directory.CreateDirectory(dest);
            // An empty file with the store's name in the destination takes the place of the folder
            // the output would make.
            File.WriteAllText(Path.Combine(dest, "a.mbox"), "");
            foreach (string store in new[] { src + "\\bad.pst", mbox })
                using (var ui = new Ui())
                {
                    Finish(Run(ui, 12, src, dest, store));
                    Assert.Contains("Some items could not be processed. Please check the log file.", ui.Boxes);
                }
        }

        // ---- MHTML ----

        [Fact]
        public void MhtmlRunWritesAnMhtmlPerMessage()
        {
            // The MHTML output writes one file per message that MimeKit can read back with the
            // original subject and body.
            string mbox = MakeMbox();
            using (var ui = new Ui())
            {
                Finish(Run(ui, 13, src, dest, mbox));
                string folder = Path.Combine(dest, "a.mbox");
                Assert.Equal(new[] { "Lunch-3-3-2025.mhtml", "Plans-3-3-2025.mhtml", "Report-3-3-2025.mhtml" }, Files(folder, "*.mhtml"));
                MimeMessage page = MimeMessage.Load(Path.Combine(folder, "Lunch-3-3-2025.mhtml"));
                Assert.Equal("Lunch", page.Subject);
                Assert.Contains("See you at noon.", page.HtmlBody ?? page.TextBody);
            }
        }

        [Fact]
        public void MhtmlRunTellsOfAStoreItCouldNotConvert()
        {
            // A file holds the name of the store's output folder.
            string mbox = MakeMbox();
            // As for HTML, an empty file named "a.mbox" in the destination blocks the store's
            // output folder.
            Directory.CreateDirectory(dest);
            File.WriteAllText(Path.Combine(dest, "a.mbox"), "");
            using (var ui = new Ui())
            {
                Finish(Run(ui, 13, src, dest, mbox));
                Assert.Contains("Some items could not be processed. Please check the log file.", ui.Boxes);
            }
        }

        // ---- CSV ----

        [Fact]
        public void CsvRunStopsAtItsOutputPathWhichRestsOnHiddenTexts()
        {
            // The CSV output path is the CSV folder + hidden texts 3190, 5178 + the time in the
            // hidden format 3349 (empty: the general format, which holds '/'), and its folder
            // adds hidden text 5259 (empty) to the file just made there.
            string mbox = MakeMbox();
            // The CSV root lives under the test root, so the search below finds only files this
            // run could have made.
            string csvRoot = Path.Combine(root, "CSV");
            using (var ui = new Ui())
            {
                ui.Set("csvRootFolder", csvRoot);
                Thread worker = Run(ui, 19, src, dest, mbox);
                // No worker starts: the run stops with exactly one entry in Boxes and no .csv
                // under the CSV root.
                Assert.Null(worker);
                Assert.Single(ui.Boxes);
                Assert.Empty(Directory.GetFiles(csvRoot, "*.csv", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// WorkerForPST2CSV is called directly on the test thread, so the files can be read when it
        /// returns; mbox messages go to a.mbox/Items.csv and the PST's contact to
        /// mail.pst/Contacts/Items.csv.
        /// </summary>
        [Fact]
        public void CsvWorkerWritesMessageRowsAndContactRows()
        {
            string mbox = MakeMbox();
            string pst = MakePst();
            using (var ui = new Ui())
            {
                ui.Set("strSourceDirectory", src);
                ui.Get<ArrayList>("srcMboxFiles").AddRange(new[] { mbox, pst });
                ui.Get<List<TreeNode>>("srchItemDB").AddRange(new[] { new TreeNode("a.mbox"), new TreeNode("mail.pst") });
                ui.Get<TextBox>("destinationTextBox").Text = dest;
                ui.Call("WorkerForPST2CSV");
                // The messages' date 10:15 UTC is written in local time, so the expected text is
                // built the same way.
                string date = new DateTimeOffset(2025, 3, 3, 10, 15, 0, TimeSpan.Zero).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                // A leading byte order mark is removed and rows are split at CRLF; line feeds
                // inside a body stay in its quoted field.
                string[] rows = File.ReadAllText(Path.Combine(dest, "a.mbox", "Items.csv")).TrimStart('\uFEFF').Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Quotes inside a field are doubled, so the display name "Alice" becomes
                // """Alice""" within the quoted From field; the plain bodies keep their final line
                // feed, while Report's multipart body has none.
                Assert.Equal(new[]
                {
                    "\"From\",\"To\",\"Cc\",\"Subject\",\"Date\",\"Body\"",
                    "\"\"\"Alice\"\" <alice@example.com>\",\"\"\"Bob\"\" <bob@example.com>\",\"\",\"Lunch\",\"" + date + "\",\"See you at noon.\n\"",
                    "\"\"\"Carol\"\" <carol@example.com>\",\"\"\"Bob\"\" <bob@example.com>\",\"\",\"Report\",\"" + date + "\",\"The report is attached.\"",
                    "\"\"\"Dave\"\" <dave@example.com>\",\"\"\"Bob\"\" <bob@example.com>\",\"\",\"Plans\",\"" + date + "\",\"Plans for the week.\n\"",
                }, rows);
                string contact = File.ReadAllLines(Path.Combine(dest, "mail.pst", "Contacts", "Items.csv")).Single().TrimStart('\uFEFF');
                Assert.StartsWith("\"\",\"Ann\",\"\",\"Lee\",\"\",\"Acme\",\"Sales\",\"Manager\",\"1 Main St\",,,\"Springfield\",\"IL\",\"\",\"USA\",", contact);
                Assert.Contains("\"ann@example.com\"", contact);
            }
        }

        /// <summary>
        /// BuildContactLine is called directly on a contact without a business fax and with notes
        /// holding quotes and a line break.
        /// </summary>
        [Fact]
        public void ContactLineDoublesQuotesAndKeepsThePhoneOfAContactWithoutAFax()
        {
            var contact = Contact();
            contact.ElectronicAddresses.BusinessFax = null;
            contact.PersonalInfo.Notes = "Said \"hi\"\r\nthen left";
            using (var ui = new Ui())
            {
                string line = (string)ui.Call("BuildContactLine", contact);
                Assert.StartsWith("\"\",\"Ann\",\"\",\"Lee\",\"\",\"Acme\",\"Sales\",\"Manager\",\"1 Main St\",,,\"Springfield\",", line);
                // With the business fax gone, the line still holds the empty field and then the
                // business phone 555-0101.
                Assert.Contains(",,\"\",\"555-0101\",,", line);
                // Quotes in the notes are doubled and the CRLF stays inside the quoted field.
                Assert.EndsWith(",\"Said \"\"hi\"\"\r\nthen left\",", line);
            }
        }

        // ---- OLM ----

        [Fact]
        public void OlmRunWritesTheMailTreeButItsArchivePathRestsOnAHiddenFormat()
        {
            // olmOutputFile is the destination + hidden text 3190 + the time in the hidden format
            // 5214 (empty: the general format, whose '/' names folders that do not exist) + 5235,
            // so the archive cannot be made; the mail tree is.
            string mbox = MakeMbox();
            using (var ui = new Ui())
            {
                // The mail tree of .eml files is written under the destination, while no archive
                // exists at olmOutputFile, whose name holds the current year.
                Finish(Run(ui, 16, src, dest, mbox));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(dest, "a.mbox"), "*.eml").Length);
                Assert.Contains(DateTime.Now.Year.ToString(), ui.Get<string>("olmOutputFile"));
                Assert.False(File.Exists(ui.Get<string>("olmOutputFile")));
            }
        }

        /// <summary>
        /// WorkerForPST2OLM is called directly with olmOutputFile set to a plain path, and the
        /// archive must hold the mail tree with '/' paths, a Manifest.opim in Inbox and the contact
        /// as a .vcf named after its display name.
        /// </summary>
        [Fact]
        public void OlmWorkerPacksTheMailTreeIntoTheArchive()
        {
            string pst = MakePst();
            string olm = Path.Combine(root, "mail.olm");
            using (var ui = new Ui())
            {
                Directory.CreateDirectory(dest);
                ui.Set("strSourceDirectory", src);
                ui.Get<ArrayList>("srcMboxFiles").Add(pst);
                ui.Get<List<TreeNode>>("srchItemDB").Add(new TreeNode("mail.pst"));
                ui.Get<TextBox>("destinationTextBox").Text = dest;
                ui.Set("olmOutputFile", olm);
                ui.Call("WorkerForPST2OLM");
                using (var zip = new ZipFile(olm))
                {
                    string[] names = zip.Cast<ZipEntry>().Select(e => e.Name).ToArray();
                    // The entry's text must equal the .eml written to disk, so the archive holds
                    // those files unchanged.
                    using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("mail.pst/Inbox/Meeting-3-3-2025.eml"))))
                        Assert.Equal(File.ReadAllText(Path.Combine(dest, "mail.pst", "Inbox", "Meeting-3-3-2025.eml")), reader.ReadToEnd());
                    Assert.Contains("mail.pst/Inbox/Budget-3-3-2025.eml", names);
                    Assert.Contains("mail.pst/Inbox/Projects/Launch-3-3-2025.eml", names);
                    Assert.Contains("mail.pst/Inbox/Manifest.opim", names);
                    Assert.Contains("mail.pst/Contacts/Ann Lee.vcf", names);
                }
            }
        }

        [Fact]
        public void OlmWorkerReportsAnArchiveWithAFileItCannotRead()
        {
            string mbox = MakeMbox();
            Directory.CreateDirectory(dest);
            // The file is held open with FileShare.None during the whole call, so packing the
            // destination cannot read it and the run must report that some items failed.
            using (new FileStream(Path.Combine(dest, "locked.txt"), FileMode.Create, FileAccess.Write, FileShare.None))
            using (var ui = new Ui())
            {
                ui.Set("strSourceDirectory", src);
                ui.Get<ArrayList>("srcMboxFiles").Add(mbox);
                ui.Get<List<TreeNode>>("srchItemDB").Add(new TreeNode("a.mbox"));
                ui.Get<TextBox>("destinationTextBox").Text = dest;
                ui.Set("olmOutputFile", Path.Combine(root, "mail.olm"));
                ui.Call("WorkerForPST2OLM");
                Assert.Contains("Some items could not be processed. Please check the log file.", ui.Boxes);
            }
        }

        // ---- vCard ----

        [Fact]
        public void ContactsOfAPstBecomeVcardFiles()
        {
            // The vCard output writes the PST's one contact to Contacts/Ann Lee.vcf, and its text
            // must equal ContactCard.
            string pst = MakePst(messages: false);
            using (var ui = new Ui())
            {
                Finish(Run(ui, 11, src, dest, pst));
                Assert.Equal(ContactCard, File.ReadAllText(Path.Combine(dest, "mail.pst", "Contacts", "Ann Lee.vcf")));
            }
        }

        [Fact]
        public void VcardHoldsEachFieldInItsPlaceAndCardsAppendToOneFile()
        {
            // Two cards go to the same file, so ExportContact must append rather than overwrite.
            string file = Path.Combine(root, "all.vcf");
            // A contact with only a surname and part of a work address shows which lines are still
            // written empty.
            var few = new MapiContact();
            few.NameInfo.Surname = "Ng";
            few.PhysicalAddresses.WorkAddress.Country = "Japan";
            few.PhysicalAddresses.WorkAddress.StateOrProvince = "Osaka";
            var html = Contact();
            // When an HTML body is set, it is written in NOTE in place of the plain body, with its
            // line feed turned into a space.
            html.BodyHtml = "<p>Met\nat the fair</p>";
            using (var ui = new Ui())
            {
                ui.Call("ExportContact", Contact(), file);
                ui.Call("ExportContact", few, file);
                ui.Call("ExportContact", html, Path.Combine(root, "html.vcf"));
                // ExportId counts the cards written across the three calls.
                Assert.Equal(3, ui.Get<int>("ExportId"));
            }
            // Empty fields still get their lines; without an email the line is plain "EMAIL:", and
            // the fixed "MIGRATED FROM PST FILE" note does not appear.
            string fewCard = "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Ng;;;;\r\nORG:;\r\nTITLE:\r\nTEL;TYPE=WORK,VOICE:\r\nTEL;TYPE=HOME,VOICE:\r\n"
                + "TEL;TYPE=WORK,FAX:\r\nTEL;TYPE=HOME,FAX:\r\nADR;TYPE=WORK:;;;;Osaka;;Japan\r\nEMAIL:\r\nFN:\r\nNOTE:\r\nEND:VCARD\r\n";
            Assert.Equal(ContactCard + fewCard, File.ReadAllText(file));
            Assert.Equal(ContactCard.Replace("NOTE;CHARSET=utf-8:Met at the fair", "NOTE;CHARSET=utf-8:<p>Met at the fair</p>"), File.ReadAllText(Path.Combine(root, "html.vcf")));
        }
    }
}
