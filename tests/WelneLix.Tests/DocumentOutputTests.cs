/*
 * Runs the window's conversion routes against a three-message mbox written into a fresh temp
 * folder, and checks the files, message boxes and log lines each route leaves. Each test picks a
 * format index, a source folder and a destination through Store.Choose, which clicks through the
 * wizard and waits for the folder listing to finish. It then either takes step 5 and waits for
 * conversionThread to end, or starts one named worker method on its own thread. Store.Read calls
 * the central reader directly by reflection. Store.NotesItems opens a Notes database as the tar
 * archive NotesFile writes, and pulls one item's values out of each documents/ entry's XML.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

namespace WelneLix.Tests
{
    /// <summary>
    /// The document outputs (PDF, Word, TXT, EML, mail-directory packages, scan), the Notes
    /// database and Google Vault, run as the window runs them on an mbox store made here.
    /// </summary>
    public class DocumentOutputTests
    {
        /// <summary>
        /// The message-box text counted below; boxes are compared to it with ==, so the whole text
        /// must match exactly.
        /// </summary>
        private const string WordLicence = "The Word converter has no licence.";

        [Fact]
        public void PdfTypeSixWritesOnePdfPerMessage()
        {
            // Source and output are separate new folders, so every file counted in output comes
            // from this run alone.
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 6, src, output);
                // Run waits for conversionThread to end, so the files checked below are complete.
                Store.Run(ui);
                // Output is grouped in a folder named after the store file, Inbox.mbox, under the
                // destination.
                string[] pdfs = Directory.GetFiles(Path.Combine(output, "Inbox.mbox"), "*.pdf");
                Assert.Equal(3, pdfs.Length);
                // The name is the subject, a dash and the date from the message's Date header:
                // Plain hello, dated 01 Jan 2024, gives Plain hello-1-1-2024.pdf.
                Assert.Contains(pdfs, p => Path.GetFileName(p) == "Plain hello-1-1-2024.pdf");
                // Wkhtmltopdf.Run counts any non-empty file as success, so each file is also
                // checked to begin with the %PDF signature.
                Assert.All(pdfs, p => Assert.StartsWith("%PDF", File.ReadAllText(p).Substring(0, 4)));
                // The second message's attachment is saved by its own file name into
                // Convertor_Attchments, spelled as the code spells it.
                Assert.True(File.Exists(Path.Combine(output, "Inbox.mbox", "Convertor_Attchments", "note.txt")));
            }
        }

        [Fact]
        public void TheWordRoutesStopAtTheWordLicence()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 7, src, output);
                Store.Run(ui);
                Store.Start(ui, "ConvertInceptionMailToWordAndPDF");
                Store.Start(ui, "ConvertLabelsToPDFFiles");
                // The Run step and the two workers started by hand show the licence box three
                // times between them, and none of them writes anything to output.
                Assert.Equal(3, ui.Boxes.Count(b => b == WordLicence));
                Assert.Empty(Directory.GetFileSystemEntries(output));
                // The DOCX route asks for the licence for each message, and logs the refusal.
                string log = ui.Get<string>("strLogFilePath").Replace('\\', Path.DirectorySeparatorChar);
                // Counts only the refusal lines and counts zero when the log is missing, so the
                // check holds whether or not an earlier route made the file.
                Func<int> refusals = () => File.Exists(log) ? File.ReadAllLines(log).Count(l => l.StartsWith("The Word converter has no licence: ")) : 0;
                // Counting before the DOCX worker starts leaves out lines from the earlier routes.
                // With three messages, one refusal per message raises the count by exactly three.
                int before = refusals();
                Store.Start(ui, "btnConvertToWordDocx_Click");
                Assert.Empty(Directory.GetFiles(output, "*.docx", SearchOption.AllDirectories));
                Assert.Equal(before + 3, refusals());
            }
        }

        [Fact]
        public void BehindTheWordLicenceALabelNamesSenderRecipientAndSubject()
        {
            string src = Store.Folder(), output = Store.Folder();
            string mbox = Store.Mbox(src);
            using (var ui = new Ui())
            {
                // The ReadMailLabel mode is read directly, so the label output can be checked
                // without the Word route that stops at the licence.
                Store.Read(ui, MainWindow.ConvertMode.ReadMailLabel, output, mbox);
                // Labels go straight into the destination rather than into a per-store folder:
                // three messages give three PDFs.
                Assert.Equal(3, Directory.GetFiles(output, "*.pdf").Length);
                // The label's HTML source is kept beside its PDF under the same base name, so its
                // text can be checked without parsing the PDF.
                string label = File.ReadAllText(Path.Combine(output, "Plain hello-1-1-2024.html"));
                Assert.Contains("alice@example.com", label);
                Assert.Contains("bob@example.com", label);
                Assert.Contains("Plain hello", label);
            }
        }

        [Fact]
        public void NotesTypeFourPutsTheMessagesInTheSharedDatabase()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 4, src, output);
                Store.Run(ui);
                // All three messages go into one database, document.nsf. Each document's MIME item
                // holds the raw message, headers included.
                string[] documents = Store.NotesItems(Path.Combine(output, "document.nsf"), "MIME");
                Assert.Equal(3, documents.Length);
                Assert.Contains(documents, d => d.Contains("Subject: Plain hello"));
                // Assert.Contains on a collection needs an element equal to this whole string, so
                // the box must end right after the opening bracket and the destination path.
                Assert.Contains("Mboxes Copied Successfully\nDestination File [" + output, ui.Boxes);
            }
        }

        [Fact]
        public void WithoutAllFoldersEachStoreGetsItsOwnNotesDatabase()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                // Unchecking selectAllCheckBox before the steps are taken is what switches the run
                // to one database per store.
                ui.Get<CheckBox>("selectAllCheckBox").Checked = false;
                Store.Choose(ui, 17, src, output);
                Store.Run(ui);
                // document.nsf must still exist, since NotesItems opens it without checking, but
                // it must hold no documents.
                Assert.Empty(Store.NotesItems(Path.Combine(output, "document.nsf"), "MIME"));
                // The per-store database is named after the store file plus -mboxmail.nsf. Each of
                // its three documents has a Folder item naming the store.
                Assert.Equal(new[] { "Inbox.mbox", "Inbox.mbox", "Inbox.mbox" }, Store.NotesItems(Path.Combine(output, "Inbox.mbox-mboxmail.nsf"), "Folder"));
            }
        }

        [Fact]
        public void AStoreDatabaseThatCannotBeMadeIsReported()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            // An empty file is put at the per-store database path before the run, so making that
            // database fails.
            File.WriteAllText(Path.Combine(output, "Inbox.mbox-mboxmail.nsf"), "");
            using (var ui = new Ui(show: true))
            {
                ui.Get<CheckBox>("selectAllCheckBox").Checked = false;
                Store.Choose(ui, 17, src, output);
                Store.Run(ui);
                // The failure is shown as a box beginning Customer Support Services, and no
                // success box appears.
                Assert.Contains(ui.Boxes, b => b.StartsWith("Customer Support Services"));
                Assert.DoesNotContain(ui.Boxes, b => b.Contains("Successfully"));
            }
        }

        [Fact]
        public void NotesTypeFifteenStartsNothingAsBothDestinationTextsReadEmpty()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            string database = Path.Combine(output, "mail.nsf");
            using (var ui = new Ui(show: true))
            {
                // The destination is a path ending in mail.nsf rather than a folder.
                Store.Choose(ui, 15, src, database);
                ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
                // With both destination texts reading empty, the Next click starts no thread, so
                // conversionThread stays null.
                Assert.Null(ui.Get<Thread>("conversionThread"));
                // The .nsf path is left behind as a directory, not as a database file.
                Assert.True(Directory.Exists(database));
            }
        }

        [Fact]
        public void ANotesDatabaseFileTakesEveryStoreWhenCalledDirectly()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            Store.Mbox(src, "Archive.mbox");
            string database = Path.Combine(output, "mail.nsf");
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 15, src, database);
                // Calling ConvertMailboxes directly skips the step-5 check and writes every store
                // into the file: two stores of three messages give six MIME items.
                Store.Start(ui, "ConvertMailboxes");
                Assert.Equal(6, Store.NotesItems(database, "MIME").Length);
            }
        }

        [Fact]
        public void GoogleVaultTypeTenWritesAnMboxPerStore()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 10, src, output);
                Store.Run(ui);
                // One mbox per store, written at the destination root under the store's own file
                // name.
                string mbox = File.ReadAllText(Path.Combine(output, "Inbox.mbox"));
                // Each message begins with a From_ separator line, so three lines starting "From "
                // mean three messages; header lines begin "From:" and do not match.
                Assert.Equal(3, mbox.Split('\n').Count(line => line.StartsWith("From ")));
                Assert.Contains("Subject: Plain hello", mbox);
            }
        }

        [Fact]
        public void TxtWritesOneTextFilePerMessage()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 6, src, output);
                Store.Start(ui, "btnConvertFromMboxToTXT_Click");
                string[] texts = Directory.GetFiles(Path.Combine(output, "Inbox.mbox"), "*.txt");
                Assert.Equal(3, texts.Length);
                // The file keeps the header block as well as the body text, and is named like the
                // PDFs: subject, dash, date.
                string plain = File.ReadAllText(Path.Combine(output, "Inbox.mbox", "Plain hello-1-1-2024.txt"));
                Assert.Contains("Subject: Plain hello", plain);
                Assert.Contains("plain text body", plain);
            }
        }

        [Fact]
        public void DefaultFormatWritesOneEmlPerMessage()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 6, src, output);
                Store.Start(ui, "btnConvertToDefaultFormat_Click");
                string[] emls = Directory.GetFiles(Path.Combine(output, "Inbox.mbox"), "*.eml");
                Assert.Equal(3, emls.Length);
                // The message with the attachment is picked by file name; its EML must still name
                // note.txt, so the attachment part is written into it.
                Assert.Contains("note.txt", File.ReadAllText(emls.Single(e => e.Contains("With attachment"))));
            }
        }

        [Fact]
        public void FolderBdlMovesTheArchiveTreeIntoABackupFolder()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 6, src, output);
                Store.Start(ui, "MachineToMailDirectory_FolderwomsgfilesBDL");
                // Single fails unless exactly one directory is left in output, and its name must
                // begin with Archive_contents.
                string backup = Directory.GetDirectories(output).Single();
                Assert.StartsWith("Archive_contents", Path.GetFileName(backup));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(backup, "Archive", "Inbox.mbox"), "*.eml").Length);
                // Manifest.opim has one line per message, matching the three EML files beside it.
                Assert.Equal(3, File.ReadAllLines(Path.Combine(backup, "Archive", "Inbox.mbox", "Manifest.opim")).Length);
            }
        }

        [Fact]
        public void MailDirectoryKeepsItsTreeWhenTheZipIsRefused()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 6, src, output);
                Store.Start(ui, "MachineToMailDirectory_BDL");
                // The zip would sit next to the output folder, named after it. It is refused, but
                // the tree built for it stays.
                Assert.False(File.Exists(output + ".zip"));
                Assert.True(File.Exists(Path.Combine(output, "Archive.opim")));
                Assert.True(File.Exists(Path.Combine(output, "info", "PackageInfo.opim")));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(output, "Inbox.mbox"), "*.eml").Length);
            }
        }

        [Fact]
        public void TarGzKeepsItsTreeWhenTheTarIsRefused()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                ui.Get<CheckBox>("selectAllCheckBox").Checked = false;
                Store.Choose(ui, 6, src, output);
                Store.Start(ui, "MachineToMailDirectory_Folder_wo_msg_files_TARGZBDL");
                // The .gz would be written into output's parent, the shared WelneLixTests folder,
                // so any .gz left there by another run also fails this check.
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(output), "*.gz"));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(output, "Inbox.mbox"), "*.eml").Length);
            }
        }

        [Fact]
        public void ScanListsEachMessageOfAStore()
        {
            string src = Store.Folder(), output = Store.Folder();
            Store.Mbox(src);
            using (var ui = new Ui(show: true))
            {
                Store.Choose(ui, 6, src, output);
                Store.Start(ui, "ScanFilesProcess");
                // Scan.txt has one line per message, and each line ends with a tab and the
                // subject.
                string[] lines = File.ReadAllLines(Path.Combine(output, "Inbox.mbox", "Scan.txt"));
                Assert.Equal(3, lines.Length);
                Assert.Contains(lines, l => l.EndsWith("\tPlain hello"));
            }
        }
    }

    /// <summary>The source store of these tests, and the wizard steps they take.</summary>
    internal static class Store
    {
        public static string Folder()
        {
            // A new GUID in N format (32 hex digits, no dashes) under the temp directory per call,
            // so tests never share paths; the folders are not removed afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "WelneLixTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>An mbox of three messages: plain text, one with an attachment, and HTML.</summary>
        public static string Mbox(string folder, string name = "Inbox.mbox")
        {
            string path = Path.Combine(folder, name);
            // LF line endings throughout. Each message starts with a "From " line, and the blank
            // line before the next one ends it. The second message is multipart with boundary b1
            // and carries a base64 attachment named note.txt.
            File.WriteAllText(path,
                "From alice@example.com Mon Jan  1 12:00:00 2024\n" +
                "From: Alice <alice@example.com>\nTo: Bob <bob@example.com>\nSubject: Plain hello\n" +
                "Date: Mon, 01 Jan 2024 12:00:00 +0000\nMessage-ID: <1@example.com>\nContent-Type: text/plain; charset=utf-8\n\n" +
                "Hello Bob, this is the plain text body.\n\n" +
                "From carol@example.com Tue Jan  2 12:00:00 2024\n" +
                "From: Carol <carol@example.com>\nTo: Bob <bob@example.com>\nSubject: With attachment\n" +
                "Date: Tue, 02 Jan 2024 12:00:00 +0000\nMessage-ID: <2@example.com>\nMIME-Version: 1.0\n" +
                "Content-Type: multipart/mixed; boundary=\"b1\"\n\n" +
                "--b1\nContent-Type: text/plain; charset=utf-8\n\nThe note is attached.\n" +
                "--b1\nContent-Type: text/plain; name=\"note.txt\"\nContent-Disposition: attachment; filename=\"note.txt\"\n" +
                "Content-Transfer-Encoding: base64\n\nTm90ZSBjb250ZW50Lg==\n--b1--\n\n" +
                "From dave@example.com Wed Jan  3 12:00:00 2024\n" +
                "From: Dave <dave@example.com>\nTo: Bob <bob@example.com>\nSubject: Html news\n" +
                "Date: Wed, 03 Jan 2024 12:00:00 +0000\nMessage-ID: <3@example.com>\nMIME-Version: 1.0\n" +
                "Content-Type: text/html; charset=utf-8\n\n<html><body><p>Some <b>HTML</b> news.</p></body></html>\n\n");
            return path;
        }

        /// <summary>
        /// Steps 2 to 4 as the window takes them: the type chosen, the source folder (as the
        /// default-folder choice sets it) listed into the tree, every store collected, and the
        /// destination typed in.
        /// </summary>
        public static void Choose(Ui ui, int type, string source, string output)
        {
            ui.Get<ComboBox>("formatComboBox").SelectedIndex = type;
            ui.Get<TextBox>("sourcePathTextBox").Text = source;
            // These fields are set as the default-folder choice sets them; the typed source path
            // alone is not enough for the listing step.
            ui.Set("strSourceDirectory", source);
            ui.Set("targetLabelIndex", 2);
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            // The first Next lists the source on bgrndWrkEnumerateFolder. The second Next must
            // wait for that worker to stop, or the stores may not yet be collected.
            Assert.True(Ui.WaitFor(() => !ui.Get<BackgroundWorker>("bgrndWrkEnumerateFolder").IsBusy));
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            // The destination is typed only once step 4 has been reached.
            ui.Get<TextBox>("destinationTextBox").Text = output;
        }

        /// <summary>Run at step 5, and wait for the run's thread to end.</summary>
        public static void Run(Ui ui)
        {
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            Thread run = ui.Get<Thread>("conversionThread");
            // A type that starts no thread fails here rather than in the later file checks.
            Assert.NotNull(run);
            Assert.True(Ui.WaitFor(() => !run.IsAlive));
        }

        /// <summary>A worker no type starts, on its own thread as the Run step starts workers.</summary>
        public static void Start(Ui ui, string worker)
        {
            // The worker runs on a new thread, not the test thread, as the Run step starts
            // workers; the test waits for it to end.
            var run = new Thread(() => ui.Call(worker));
            run.Start();
            Assert.True(Ui.WaitFor(() => !run.IsAlive));
        }

        /// <summary>The central reader over one store in the given mode.</summary>
        public static void Read(Ui ui, Enum mode, string destination, string store)
        {
            // The ReadFolderStructure overloads differ in their first parameter, so the mode's
            // enum type picks one; Single throws if none or several match.
            MethodInfo reader = typeof(MainWindow).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.Name == "ReadFolderStructure" && m.GetParameters()[0].ParameterType == mode.GetType());
            // Only the mode, destination and store carry values; every other argument is null or
            // an empty string.
            reader.Invoke(ui.Window, new object[] { mode, null, destination, store, "", null, null, null, null, "", null });
        }

        /// <summary>The values of one item over the documents of a Notes database (a tar of document XML).</summary>
        public static string[] NotesItems(string database, string item)
        {
            var values = new System.Collections.Generic.List<string>();
            // The tar is read in order; acl/ entries and anything else outside documents/ are
            // skipped.
            using (var tar = new TarInputStream(File.OpenRead(database), Encoding.UTF8))
                for (TarEntry entry; (entry = tar.GetNextEntry()) != null;)
                    if (entry.Name.StartsWith("documents/"))
                    {
                        var content = new MemoryStream();
                        // CopyEntryContents copies only the current entry's bytes, so each
                        // document is parsed alone.
                        tar.CopyEntryContents(content);
                        // Items match on the exact name attribute, case included, unlike
                        // NotesDocument's case-blind item dictionary. The text element is the
                        // item's value.
                        values.AddRange(XElement.Parse(Encoding.UTF8.GetString(content.ToArray())).Elements("item")
                            .Where(i => (string)i.Attribute("name") == item).Select(i => i.Value));
                    }
            // A database with no documents gives an empty array, which the Assert.Empty checks
            // depend on.
            return values.ToArray();
        }
    }
}
