/*
 * Drives MainWindow's wizard through its private click handlers and controls, using Ui, over mbox
 * sources written to fresh temporary folders. The current step is tracked by both targetLabelIndex
 * and the tabs control. Load enters a source at step 3 and waits for enumeration to fill
 * folderTree, and Next advances one step. StartRun chains steps 3 and 4 with conversion type 13 to
 * start a run. A run's progress is observed through the .mhtml files it writes, its log file and
 * the message boxes that Ui records. Refused steps are recognised by exactly one recorded box and
 * an unchanged step index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WelneLix.Tests
{
    /// <summary>
    /// The wizard's own steps, driven through the handlers the window's controls call: type,
    /// source, folders, destination, senders, cancel, log, activation, close and the options.
    /// </summary>
    public class WizardTests
    {
        private static string NewFolder()
        {
            // Each call gets a new GUID-named folder under the temp path, so tests never share
            // sources or output.
            string dir = Path.Combine(Path.GetTempPath(), "WelneLixWizard", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void WriteMbox(string path, int count, params string[] senders)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each message starts with an mbox "From " separator line. Senders are taken in turn
            // by index, so three messages from two senders come out Ann, Bob, Ann, and a count of
            // zero leaves the file empty.
            using (var w = new StreamWriter(path))
                for (int i = 0; i < count; i++)
                    w.Write("From x@example.com Mon Mar  3 10:00:00 2025\nFrom: " + senders[i % senders.Length] +
                        "\nTo: me@example.com\nSubject: Message " + i + "\nDate: Mon, 3 Mar 2025 10:00:00 +0000\n\nBody " + i + "\n\n");
        }

        /// <summary>A source folder: Inbox.mbox (Ann, Bob, Ann), acct/Sent.mbox and a text file that is no store.</summary>
        private static string Source(int inboxCount = 3)
        {
            string src = NewFolder();
            // Inbox holds inboxCount messages and Sent.mbox holds two, so Source(400) gives 402
            // messages in all.
            WriteMbox(Path.Combine(src, "Inbox.mbox"), inboxCount, "Ann Smith <ann@example.com>", "Bob Jones <bob@example.org>");
            WriteMbox(Path.Combine(src, "acct", "Sent.mbox"), 2, "Me <me@example.com>");
            // A file without the .mbox extension, which the tree is expected to leave out.
            File.WriteAllText(Path.Combine(src, "notes.txt"), "not a mailbox\n");
            return src;
        }

        private static void Next(Ui ui) => ui.Click("WizardNext_Click");

        /// <summary>Step 3 with src typed in: Next lists its stores.</summary>
        private static TreeView Load(Ui ui, string src)
        {
            ui.Get<TextBox>("sourcePathTextBox").Text = src;
            // Step 2 is set so that the next Next is handled as the source step that starts
            // enumeration.
            ui.Set("targetLabelIndex", 2);
            Next(ui);
            var tree = ui.Get<TreeView>("folderTree");
            var worker = ui.Get<System.ComponentModel.BackgroundWorker>("bgrndWrkEnumerateFolder");
            // The wait requires both an idle worker and a non-empty tree, which covers the moment
            // before the worker has started. The extra pump lets pending updates land.
            Assert.True(Ui.WaitFor(() => !worker.IsBusy && tree.Nodes.Count > 0, 10000));
            Ui.Pump(100);
            return tree;
        }

        /// <summary>
        /// Pre-order walk: each node is yielded before its descendants.
        /// </summary>
        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>
        /// Single throws unless exactly one node has the text, so the fixtures keep their captions
        /// unique.
        /// </summary>
        private static TreeNode Node(TreeView tree, string text) => All(tree.Nodes).Single(n => n.Text == text);

        /// <summary>Type 13 (MHTML) from src into out, the log under out: Next at step 3 and 4, then Run.</summary>
        private static void StartRun(Ui ui, string src, string output)
        {
            // As with types 22 and 12 in the tests below, the selected index becomes
            // conversionType through the combo box's change handler.
            ui.Get<ComboBox>("formatComboBox").SelectedIndex = 13;
            Load(ui, src);
            // This Next moves to step 4 with the tree's nodes ticked as the listing left them. The
            // second Next, after the destination and log paths are set, starts the run.
            Next(ui);
            ui.Set("reportFilePath", output);
            ui.Set("strLogFilePath", output + "\\Log.txt");
            ui.Get<TextBox>("destinationTextBox").Text = output;
            Next(ui);
        }

        /// <summary>
        /// Counts the converted messages as .mhtml files anywhere under the output, which shows how
        /// far a stopped run got.
        /// </summary>
        private static int Written(string output) => Directory.GetFiles(output, "*.mhtml", SearchOption.AllDirectories).Length;

        [Fact]
        public void ChoosingATypeSetsItAndShowsItsOptions()
        {
            using (var ui = new Ui(show: true))
            {
                // From step 0, Next opens tab 1, where the type is chosen.
                Next(ui);
                Assert.Equal(1, ui.Get<TabControl>("tabs").SelectedIndex);
                var types = ui.Get<ComboBox>("formatComboBox");
                types.SelectedIndex = 22;
                // Tab 4 is selected because a control on a hidden tab page reports Visible as
                // false, so the visibility checks need that page shown.
                ui.Get<TabControl>("tabs").SelectedIndex = 4;
                Assert.Equal(22, ui.Get<int>("conversionType"));
                Assert.True(ui.Get<TextBox>("accountTextBox").Visible);
                Assert.False(ui.Get<TextBox>("destinationTextBox").Visible);

                // Type 12 reverses type 22's layout: the account box hides, the extra option box
                // shows, and the destination gets a generated Process_Log_ name.
                types.SelectedIndex = 12;
                Assert.Equal(12, ui.Get<int>("conversionType"));
                Assert.False(ui.Get<TextBox>("accountTextBox").Visible);
                Assert.True(ui.Get<TextBox>("txtAdditionalOption").Visible);
                Assert.Contains("Process_Log_", ui.Get<TextBox>("destinationTextBox").Text);
            }
        }

        [Fact]
        public void ChoosingATypeWithTheBesideTheSourceBoxTickedPutsTheDestinationBesideTheSource()
        {
            string parent = NewFolder();
            using (var ui = new Ui())
            {
                // The source is parent\src, so a destination beside the source is the parent
                // folder itself.
                ui.Set("strSourceDirectory", parent + "\\src");
                ui.Get<CheckBox>("chkPreview").Checked = true;
                // Because chkPreview is already ticked, the type change alone sets the destination
                // and disables the browse button.
                ui.Get<ComboBox>("formatComboBox").SelectedIndex = 12;
                Assert.Equal(parent, ui.Get<TextBox>("destinationTextBox").Text);
                Assert.False(ui.Get<Button>("btnDestinationPath").Enabled);
            }
        }

        [Fact]
        public void NextAtTheSourceStepListsTheStoresOfTheFolder()
        {
            string src = Source();
            using (var ui = new Ui(show: true))
            {
                TreeView tree = Load(ui, src);
                // After a successful listing, the step index and the tab both move to 3.
                Assert.Equal(3, ui.Get<int>("targetLabelIndex"));
                Assert.Equal(3, ui.Get<TabControl>("tabs").SelectedIndex);
                TreeNode root = tree.Nodes.Cast<TreeNode>().Single();
                // The tree's single root is captioned with the machine name and holds the node for
                // the source folder.
                Assert.Equal(Environment.MachineName, root.Text);
                TreeNode source = root.Nodes.Cast<TreeNode>().Single();
                Assert.Equal(src, source.Text);
                // Only the subfolder and the .mbox file appear below the source, in this order.
                Assert.Equal(new[] { "acct", "Inbox.mbox" }, source.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("Sent.mbox", Node(tree, "acct").Nodes[0].Text);
                Assert.DoesNotContain(All(tree.Nodes), n => n.Text == "notes.txt");
            }
        }

        [Fact]
        public void AMailFolderWalkMakesTheChildrenOfDBResourcesLeaves()
        {
            string src = NewFolder();
            // Lays out src/DB Resources/Acct/a.eml.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(src, "DB Resources", "Acct")).FullName, "a.eml"), "x");
            using (var ui = new Ui(show: true))
            {
                TreeNode top = ui.Get<TreeView>("folderTree").Nodes.Add("top");
                // FillNodeTree is called directly on a hand-made top node, without the background
                // worker.
                ui.Call("FillNodeTree", src, top);
                // Names are cut at the last backslash, so here the nodes' texts are empty and the
                // marker's child is told by its icon.
                Assert.DoesNotContain(top.Nodes.Cast<TreeNode>(), n => n.ImageIndex == 6);
                // The node with icon 6 is not at the top level and has no children, even though
                // its folder holds a.eml.
                Assert.Empty(All(top.Nodes).Single(n => n.ImageIndex == 6).Nodes);
            }
        }

        [Fact]
        public void AnEmptySourcePathIsRefusedAtStepThree()
        {
            using (var ui = new Ui())
            {
                ui.Set("targetLabelIndex", 2);
                ui.Get<TextBox>("sourcePathTextBox").Text = "";
                // The window is not shown here, yet the closer thread still answers the refusal
                // box because it polls every open form.
                ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
                Assert.Single(ui.Boxes);
                Assert.Equal(2, ui.Get<int>("targetLabelIndex"));
            }
        }

        [Fact]
        public void NextAtTheFoldersStepCollectsTheTickedStores()
        {
            string src = Source();
            using (var ui = new Ui(show: true))
            {
                TreeView tree = Load(ui, src);
                foreach (TreeNode n in All(tree.Nodes))
                    n.Checked = n.Text.EndsWith(".mbox");
                Next(ui);
                Assert.Equal(4, ui.Get<int>("targetLabelIndex"));
                Assert.Equal(4, ui.Get<TabControl>("tabs").SelectedIndex);
                var stores = ui.Get<ArrayList>("srcMboxFiles").Cast<string>().ToList();
                // Paths are joined with backslashes, and Sent.mbox comes first, matching the tree,
                // where acct is listed before Inbox.mbox.
                Assert.Equal(new[] { src + "\\acct\\Sent.mbox", src + "\\Inbox.mbox" }, stores);
                Assert.All(stores, s => Assert.True(File.Exists(s)));
                Assert.Equal(new[] { "Sent.mbox", "Inbox.mbox" }, ui.Get<List<TreeNode>>("srchItemDB").Select(n => n.Text));
                // Only acct, the subfolder that holds a ticked store, gives an account name;
                // Inbox.mbox sits directly in the source and gives none.
                Assert.Equal(new[] { "acct" }, ui.Get<List<string>>("accountNames"));
            }
        }

        [Fact]
        public void NothingTickedIsRefusedAtStepFour()
        {
            using (var ui = new Ui(show: true))
            {
                TreeView tree = Load(ui, Source());
                foreach (TreeNode n in All(tree.Nodes))
                    n.Checked = false;
                Next(ui);
                Assert.Single(ui.Boxes);
                Assert.Equal(3, ui.Get<int>("targetLabelIndex"));
                Assert.Empty(ui.Get<ArrayList>("srcMboxFiles"));
            }
        }

        [Fact]
        public void TheDestinationButtonAndTheBesideTheSourceBoxSetTheDestination()
        {
            string parent = NewFolder();
            string output = NewFolder();
            using (var ui = new Ui(show: true))
            {
                ui.Get<TabControl>("tabs").SelectedIndex = 4;
                // Tab 4 and type 12 put the destination page in place before the checkbox is used.
                ui.Get<ComboBox>("formatComboBox").SelectedIndex = 12;
                ui.Set("strSourceDirectory", parent + Path.DirectorySeparatorChar + "src");
                var beside = ui.Get<CheckBox>("chkPreview");
                var destination = ui.Get<TextBox>("destinationTextBox");
                beside.Checked = true;
                // Setting Checked does not raise Click, so the click handler is called by hand
                // after each change.
                ui.Click("chkPreview_Click");
                Assert.Equal(parent, destination.Text);
                Assert.False(ui.Get<Button>("btnDestinationPath").Enabled);
                beside.Checked = false;
                ui.Click("chkPreview_Click");
                // Unticking brings back a generated MSGFormat_ destination and re-enables the
                // browse button.
                Assert.Contains("MSGFormat_", destination.Text);
                Assert.True(ui.Get<Button>("btnDestinationPath").Enabled);

                ui.Get<FolderBrowserDialog>("folderBrowserDialog").SelectedPath = output;
                // ShowDialog blocks the test thread, so a background thread presses OK on the
                // folder browser, which opens with output preselected.
                var ok = new Thread(() => PressOk("FolderBrowser")) { IsBackground = true };
                ok.Start();
                ui.Click("btnDestinationPath_Click");
                // Join makes sure PressOk has finished, whether it pressed OK or gave up.
                ok.Join();
                Assert.StartsWith(output, destination.Text);
                Assert.True(Directory.Exists(destination.Text));
                // statusText is expected to be empty after a successful pick.
                Assert.Equal("", ui.Get<string>("statusText"));
            }
        }

        /// <summary>Presses OK on the first open dialog whose type name contains kind.</summary>
        private static void PressOk(string kind)
        {
            // Polls up to 200 times at 50 ms, about ten seconds, then returns without pressing
            // anything.
            for (int i = 0; i < 200; i++)
            {
                Thread.Sleep(50);
                // A form matches when any control in its tree has a type name containing kind.
                // OpenForms is copied with ToList before the search.
                Form form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => All(f).Any(c => c.GetType().FullName.Contains(kind)));
                if (form == null || !form.IsHandleCreated)
                    continue;
                form.Invoke(new Action(() =>
                {
                    // Ampersands are stripped so that a caption with an accelerator such as &OK
                    // still matches.
                    Button button = All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == "OK");
                    button.PerformClick();
                }));
                return;
            }
        }

        /// <summary>
        /// Walks a control tree with the parent before its children. The parameter type keeps this
        /// overload apart from the TreeNode walk.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        [Fact]
        public void TheRunIsRefusedWithoutStoresOrDestination()
        {
            using (var ui = new Ui(show: true))
            {
                ui.Get<ComboBox>("formatComboBox").SelectedIndex = 13;
                // Jumping straight to step 4 with no stores makes Next refuse and show the first
                // box.
                ui.Set("targetLabelIndex", 4);
                Next(ui);
                Assert.Single(ui.Boxes);

                ui.Get<ArrayList>("srcMboxFiles").Add(Path.Combine(Source(), "Inbox.mbox"));
                // A blank destination is refused even with one store in the list, so no conversion
                // thread is started and the step stays at 4.
                ui.Get<TextBox>("destinationTextBox").Text = " ";
                Next(ui);
                Assert.Equal(2, ui.Boxes.Count);
                Assert.Null(ui.Get<Thread>("conversionThread"));
                Assert.Equal(4, ui.Get<int>("targetLabelIndex"));
            }
        }

        [Fact]
        public void SelectingAnMboxNodeListsItsSenders()
        {
            using (var ui = new Ui(show: true))
            {
                TreeView tree = Load(ui, Source());
                TreeNode inbox = Node(tree, "Inbox.mbox");
                // Selecting the node starts a sender scan on workerThread, so the wait needs both
                // children present and the thread ended.
                tree.SelectedNode = inbox;
                Assert.True(Ui.WaitFor(() => inbox.Nodes.Count == 2 && !ui.Get<Thread>("workerThread").IsAlive, 10000));
                // Inbox has three messages but only two senders, so Ann's two messages give one
                // node.
                Assert.Equal(new[] { "Ann Smith <ann@example.com>", "Bob Jones <bob@example.org>" }, inbox.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void TheRunButtonWhileRunningCancelsAtTheNextItem()
        {
            string output = NewFolder();
            using (var ui = new Ui(show: true))
            {
                // With 400 messages in Inbox, the run is still going when Next is clicked.
                StartRun(ui, Source(400), output);
                Assert.NotNull(ui.Get<Thread>("conversionThread"));
                // From here on every box is answered Yes, including any question shown about
                // stopping the run.
                ui.Answer = DialogResult.Yes;
                Next(ui);
                Assert.True(Ui.WaitFor(() => ui.Boxes.Any(b => b.StartsWith("The process has been stopped.")), 30000));
                // Fewer than 400 files shows that the run stopped early. Zero is allowed in case
                // it stops before the first item.
                Assert.InRange(Written(output), 0, 399);
                Assert.EndsWith("Process stopped." + Environment.NewLine, File.ReadAllText(output + "/Log.txt"));
            }
        }

        [Fact]
        public void StopWhileRunningStopsTheRunAndWhileIdleGoesBackAPage()
        {
            string output = NewFolder();
            using (var ui = new Ui(show: true))
            {
                StartRun(ui, Source(400), output);
                ui.Answer = DialogResult.Yes;
                ui.Click("StopConversion_Click");
                Assert.True(Ui.WaitFor(() => ui.Boxes.Any(b => b.StartsWith("The process has been stopped.")), 30000));
                Assert.InRange(Written(output), 0, 399);
                // The wait for conversionThread to become null comes first, so the second click
                // finds the run over and goes back from step 4 to 3.
                Assert.True(Ui.WaitFor(() => ui.Get<Thread>("conversionThread") == null, 5000));

                ui.Click("StopConversion_Click");
                Assert.Equal(3, ui.Get<int>("targetLabelIndex"));
                Assert.Equal(3, ui.Get<TabControl>("tabs").SelectedIndex);
            }
        }

        [Fact]
        public void ARunWritesItsHeaderAndLinesToTheLog()
        {
            string src = Source();
            string output = NewFolder();
            using (var ui = new Ui(show: true))
            {
                StartRun(ui, src, output);
                Assert.True(Ui.WaitFor(() => ui.Boxes.Any(b => b.StartsWith("The process has been completed.")), 30000));
                string[] log = File.ReadAllLines(output + "/Log.txt");
                // The second log line is a date in the header. The last two lines name the output
                // folder and report completion.
                Assert.True(DateTime.TryParse(log[1], out _));
                // Each store gets a Reading line with its full backslash path.
                Assert.Contains("Reading " + src + "\\Inbox.mbox", log);
                Assert.Contains("Reading " + src + "\\acct\\Sent.mbox", log);
                Assert.Equal(new[] { "Output location: " + output, "Process completed." }, log.Skip(log.Length - 2));
            }
        }

        [Fact]
        public void ActivateRunsTheActivationToolAndTheProgramStaysUnregistered()
        {
            string marker = Path.Combine(NewFolder(), "ran.txt");
            // The window starts Activation.exe from the current directory. The first click happens
            // while no such file exists, and nothing writes the marker.
            string tool = Path.Combine(Environment.CurrentDirectory, "Activation.exe");
            using (var ui = new Ui(show: true))
            {
                ui.Click("btnActivate_Click");
                Assert.False(File.Exists(marker));
                try
                {
                    // A shell script is written under that name and made executable with chmod;
                    // running it writes the marker file.
                    File.WriteAllText(tool, "#!/bin/sh\necho ran > '" + marker + "'\n");
                    Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
                    ui.Click("btnActivate_Click");
                }
                finally
                {
                    // The tool is deleted even if the click throws, so later runs find no file
                    // there.
                    File.Delete(tool);
                }
                Assert.True(File.Exists(marker));
                // Still unregistered: an upload takes the expired path.
                ui.Call("GmailOption");
                // GmailOption sets imapClientChoice to 1 and starts a conversion thread, which is
                // waited out before the window is disposed.
                Assert.Equal(1, ui.Get<int>("imapClientChoice"));
                Thread run = ui.Get<Thread>("conversionThread");
                Assert.True(Ui.WaitFor(() => !run.IsAlive));
            }
        }

        [Fact]
        public void CloseAsksAndARunningJobKeepsTheWindowOpen()
        {
            string output = NewFolder();
            using (var ui = new Ui(show: true))
            {
                Assert.True(Ui.WaitFor(() => ui.Get<string>("strTempDirectory") != null, 5000));
                // No refuses the exit question, so the window stays visible and its temporary
                // folder remains.
                ui.Answer = DialogResult.No;
                ui.Window.Close();
                Assert.Equal("Do you want to exit?", ui.Boxes.Single());
                Assert.True(ui.Window.Visible);
                Assert.True(Directory.Exists(ui.Get<string>("strTempDirectory").Replace('\\', '/')));

                StartRun(ui, Source(100), output);
                // With a run going, Close asks about cancelling instead. The No answer keeps the
                // window open, and the test then waits for the run to finish.
                ui.Window.Close();
                Assert.Equal("Do you want to cancel scanning", ui.Boxes.Last());
                Assert.True(ui.Window.Visible);
                Assert.True(Ui.WaitFor(() => ui.Get<Thread>("conversionThread") == null, 30000));
            }
        }

        [Fact]
        public void TheSourceOptionsSetTheirControls()
        {
            using (var ui = new Ui(show: true))
            {
                var tabs = ui.Get<TabControl>("tabs");
                // Tab 2 together with step 2 puts the window on the source options page.
                tabs.SelectedIndex = 2;
                ui.Set("targetLabelIndex", 2);
                // Each option is changed by setting Checked or SelectedIndex, which relies on the
                // controls' change handlers to update the fields.
                ui.Get<CheckBox>("chkLotus").Checked = true;
                Assert.True(ui.Get<ComboBox>("cboLotusVer").Enabled);
                ui.Get<ComboBox>("cboLotusVer").SelectedIndex = 2;
                Assert.Equal(2, ui.Get<int>("SelectedIndexLotusClient"));
                ui.Get<CheckBox>("chkNotesSetup").Checked = true;
                Assert.Equal("Folder of the Notes ID files", ui.Get<Label>("Notes_Domino_Info").Text);
                ui.Get<CheckBox>("chkOutOfPlaceRecovery").Checked = true;
                Assert.True(ui.Get<ComboBox>("lst_databases").Enabled);
                ui.Get<ComboBox>("lst_databases").SelectedIndex = 1;
                Assert.Equal(1, ui.Get<int>("itemsProcessedPerDB"));
                // Yes to the OneDrive question sets bForPersonalMailFolderUser.
                ui.Answer = DialogResult.Yes;
                ui.Get<CheckBox>("chkOneDrive").Checked = true;
                Assert.Equal("Are the mail folders kept in OneDrive?", ui.Boxes.Single());
                Assert.True(ui.Get<bool>("bForPersonalMailFolderUser"));

                // Start over returns to tab 0, and Next then reaches tab 1. On tab 2, the source
                // button shows while the profile list stays hidden.
                ui.Click("cmdStartOver_Click");
                Assert.Equal(0, tabs.SelectedIndex);
                Next(ui);
                Assert.Equal(1, tabs.SelectedIndex);
                tabs.SelectedIndex = 2;
                Assert.True(ui.Get<Button>("cmdSource").Visible);
                Assert.False(ui.Get<ComboBox>("cboProfile").Visible);
            }
        }
    }
}
