/*
 * Builds small SQLite store databases in a fresh source folder and checks how the window reads
 * them in two ways. The first is step 3 of the wizard, which fills folderTree from the top
 * database's identities and from each identity's own database. The second is ConnectDB, called by
 * reflection, which either writes contact records as XML or fills lists of folder ids. StoreDb
 * writes the fixture tables through Sql, and List drives the wizard until the enumeration worker
 * is idle. Texts turns a node collection into its captions so that whole child lists can be
 * compared in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace WelneLix.Tests
{
    /// <summary>
    /// A source folder holding a store database (StoreDB.sqlite naming its identities, each
    /// identity's folder holding its own StoreDB.sqlite of mailboxes and folders) listed at step 3.
    /// </summary>
    public class StoreDbTests
    {
        [Fact]
        public void AStoreDatabaseFolderShowsItsIdentitiesMailboxesAndFolders()
        {
            string src = Store.Folder();
            StoreDb(src, contacts: false);
            using (var ui = new Ui(show: true))
            {
                TreeNode identity = List(ui, src).Nodes["Main Identity"];
                // In the fixture, Inbox and Sent Items have Root_ID 7 and Parent_ID 0, Projects
                // has Parent_ID 10 (Inbox), and Local Folder has Root_ID 0. The expected tree is
                // therefore the mailbox with two folders and Projects under Inbox, plus an Email
                // Store node holding Local Folder.
                Assert.Equal(new[] { "alice@example.com", "Email Store" }, Texts(identity.Nodes));
                Assert.Equal(new[] { "Local Folder" }, Texts(identity.Nodes["Email Store"].Nodes));
                TreeNode mailbox = identity.Nodes["alice@example.com"];
                Assert.Equal(new[] { "Inbox", "Sent Items" }, Texts(mailbox.Nodes));
                Assert.Equal(new[] { "Projects" }, Texts(mailbox.Nodes["Inbox"].Nodes));
                Assert.Equal(22, mailbox.ImageIndex);
            }
        }

        [Fact]
        public void AContactsListBesideTheIdentitiesAddsContactsUnderEachMailbox()
        {
            string src = Store.Folder();
            StoreDb(src, contacts: true);
            using (var ui = new Ui(show: true))
            {
                TreeNode mailbox = List(ui, src).Nodes["Main Identity"].Nodes["alice@example.com"];
                // With the contact list present, a Contacts node joins the mailbox's children and
                // comes first, before the mailbox folders.
                Assert.Equal(new[] { "Contacts", "Inbox", "Sent Items" }, Texts(mailbox.Nodes));
                Assert.Equal(8, mailbox.Nodes["Contacts"].ImageIndex);
            }
        }

        [Fact]
        public void AnIdentityWithoutItsDatabaseShowsWithNoChildren()
        {
            string src = Store.Folder();
            StoreDb(src, contacts: false);
            // Only the identity's own database is removed, so the top database still names the
            // identity and its node is listed, but there is nothing to read below it.
            File.Delete(Path.Combine(src, "Main Identity", "StoreDB.sqlite"));
            using (var ui = new Ui(show: true))
                Assert.Empty(List(ui, src).Nodes["Main Identity"].Nodes);
        }

        [Fact]
        public void ContactRecordsTakeTheColumnsTheirQueriesReturn()
        {
            string src = Store.Folder();
            string list = StoreDb(src, contacts: true);
            string output = Path.Combine(src, "contacts.xml");
            using (var ui = new Ui())
            {
                // The same array object is handed to Invoke so that the writer at index 1 can be
                // closed afterwards, which flushes the XML to the file.
                var args = new object[] { list, new StreamWriter(output), "", false, list, -1, -1, true, false, 1 };
                // GetMethod with a name alone finds only public methods and throws if the name is
                // overloaded, so this line needs ConnectDB to be a single public method.
                Assert.True((bool)typeof(MainWindow).GetMethod("ConnectDB").Invoke(ui.Window, args));
                ((StreamWriter)args[1]).Close();
            }
            string record = File.ReadAllText(output);
            // The expected fragments include CRLF breaks and indentation, so the record layout is
            // checked down to whitespace. Email1DisplayName carries the folder Name, Surname
            // carries the identity's Mailbox_Name, and EntryID carries Entry_ID.
            Assert.Contains("type=\"string\">Team list</n0000:Email1DisplayName>\r\n", record);
            Assert.Contains("<n0000:Surname\r\n      type=\"string\">Alice Example</n0000:Surname>\r\n", record);
            Assert.Contains("<n0000:EntryID\r\n      type=\"string\">00AB12</n0000:EntryID>\r\n", record);
        }

        [Fact]
        public void ContactRecordsAreWellFormedXmlWithTheirValuesEscaped()
        {
            string src = Store.Folder();
            string list = StoreDb(src, contacts: true);
            // Every folder row is renamed to a value containing &, < and >, so the output parses
            // only if these characters are escaped.
            Sql(list, "UPDATE Folders SET Name = 'R&D <team>'");
            string output = Path.Combine(src, "contacts.xml");
            using (var ui = new Ui())
            {
                var args = new object[] { list, new StreamWriter(output), "", false, list, -1, -1, true, false, 1 };
                ui.Call("ConnectDB", args);
                ((StreamWriter)args[1]).Close();
            }
            // The records have no root and use the n0000 prefix, so they are wrapped in an element
            // that declares that prefix before XElement.Parse reads them.
            var item = XElement.Parse("<r xmlns:n0000=\"urn:n\">" + File.ReadAllText(output) + "</r>").Element("Item");
            Assert.Equal("R&D <team>", item.Element(XName.Get("Email1DisplayName", "urn:n")).Value);
        }

        [Fact]
        public void HeaderDataTakesANumberFromEachFolderRowIntoEachList()
        {
            string src = Store.Folder();
            StoreDb(src, contacts: false);
            string db = Path.Combine(src, "Main Identity", "StoreDB.sqlite");
            using (var ui = new Ui())
            {
                // Here the writer is null and the fourth argument is true; the call is expected to
                // succeed and fill folderMailboxIds and folderParentIds from the identity
                // database's Folders rows.
                Assert.True((bool)ui.Call("ConnectDB", db, null, "", true, db, -1, -1, false, false, -1));
                // Both lists are sorted before comparing, so the order in which rows are read does
                // not matter. The four rows give ids 10, 11, 12, 20 and parents 0, 10, 0, 0.
                Assert.Equal(new[] { 10, 11, 12, 20 }, ui.Get<List<int>>("folderMailboxIds").OrderBy(n => n));
                Assert.Equal(new long[] { 0, 0, 0, 10 }, ui.Get<List<long>>("folderParentIds").OrderBy(n => n));
            }
        }

        /// <summary>Step 3 on the source folder: returns the source node of the tree.</summary>
        private static TreeNode List(Ui ui, string source)
        {
            ui.Get<TextBox>("sourcePathTextBox").Text = source;
            // Both the text box and strSourceDirectory are set, and targetLabelIndex 2 makes the
            // Next handler act as the source step.
            ui.Set("strSourceDirectory", source);
            ui.Set("targetLabelIndex", 2);
            ui.Call("WizardNext_Click", ui.Window, EventArgs.Empty);
            // Enumeration runs on a BackgroundWorker. Waiting while pumping messages lets its
            // completion handlers run on the UI thread before the tree is read.
            Assert.True(Ui.WaitFor(() => !ui.Get<BackgroundWorker>("bgrndWrkEnumerateFolder").IsBusy));
            // Nodes[0] is the tree's single root, and its first child is the node for the source
            // folder.
            return ui.Get<TreeView>("folderTree").Nodes[0].Nodes[0];
        }

        /// <summary>
        /// Captions are returned in collection order, so assertions on them also check the order of
        /// the nodes.
        /// </summary>
        private static string[] Texts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

        /// <summary>
        /// The store database of one identity, "Main Identity", whose folder holds mailbox 7
        /// (Inbox with Projects, Sent Items) and the local store's Local Folder; with contacts, the
        /// combined contact list beside it. Returns the path of the contact list.
        /// </summary>
        private static string StoreDb(string folder, bool contacts)
        {
            // The top database names one identity, and its IPM_Subtree_Folder value matches the
            // folder created next, which holds that identity's own database.
            Sql(Path.Combine(folder, "StoreDB.sqlite"),
                "CREATE TABLE Identity_Folders (Row_ID INTEGER, Mailbox_Name TEXT, IPM_Subtree_Folder TEXT)",
                "INSERT INTO Identity_Folders VALUES (1, 'Alice Example', 'Main Identity')");
            Directory.CreateDirectory(Path.Combine(folder, "Main Identity"));
            Sql(Path.Combine(folder, "Main Identity", "StoreDB.sqlite"),
                "CREATE TABLE Identity_Folders (Mailbox_ID INTEGER, IPM_Subtree_Folder TEXT)",
                "INSERT INTO Identity_Folders VALUES (7, 'alice@example.com')",
                "CREATE TABLE Folders (Mailbox_ID INTEGER, Root_ID INTEGER, Mailbox_Name TEXT, Parent_ID INTEGER)",
                "INSERT INTO Folders VALUES (10, 7, 'Inbox', 0), (11, 7, 'Projects', 10), (12, 7, 'Sent Items', 0), (20, 0, 'Local Folder', 0)");
            // The list path is returned even when contacts is false, although no file is written
            // at that path then.
            string list = Path.Combine(folder, "Combined Folder list.db");
            if (contacts)
                Sql(list,
                    "CREATE TABLE Folders (Mailbox_ID INTEGER, Name TEXT, Entry_ID TEXT, Parent_ID INTEGER)",
                    "INSERT INTO Folders VALUES (1, 'Team list', '00AB12', 1)",
                    "CREATE TABLE Identity_Folders (Row_ID INTEGER, Mailbox_Name TEXT)",
                    "INSERT INTO Identity_Folders VALUES (1, 'Alice Example')");
            return list;
        }

        private static void Sql(string database, params string[] statements)
        {
            // Opening a connection on a file that does not exist creates the database, which is
            // how each fixture file comes into being.
            using (var connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                // Each statement runs in its own command on one connection in the given order, so
                // a table exists before its INSERT runs.
                foreach (string statement in statements)
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
            }
        }
    }
}
