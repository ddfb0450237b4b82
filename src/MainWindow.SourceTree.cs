/*
 * Builds the source folder tree of Outlook data files and handles the source-step controls of the
 * main window. FillTree runs from worker_DoWork and adds every node through folderTree.Invoke,
 * reading tnLastAdded after each call. It either scans the folder in sourcePathTextBox through
 * AddStoresUnder, or walks the files chosen in openFileDialog after cmdBrowse_Click has set
 * bSelectDirectory. For a file named outlook.pst it calls ConnectDB, then connects the .pst of
 * each identity listed in lltStoreDBContainersTable and adds its containers. Refresh_TreeView then
 * moves to the UI thread, sorts, selects the first root and expands it. The other handlers keep
 * flags, labels and enabled states in step with checkboxes, combos, tabs and the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using Aspose.Email.Storage.Pst;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        public void FillTree()
        {
            // strPath is used as a directory even though its name ends in ".txt". It is created if
            // absent, otherwise deleted with its contents and created again, so it is empty at the
            // start of every run. Any failure here is ignored and the tree is still filled.
            string strPath = reportFilePath;
            strPath += @"\OutlookDataFileStructure.txt";

            try
            {
                if (Directory.Exists(strPath) == false)
                {
                    Directory.CreateDirectory(strPath);
                }
                else
                {
                    Directory.Delete(strPath,true);
                    System.IO.Directory.CreateDirectory(strPath);
                }
            }
            catch
            {
            }

            try
            {
                // aryAcceptAccountList starts empty on every FillTree call, whichever branch runs
                // below.
                aryAcceptAccountList.Clear();

                // bSelectDirectory is set by cmdBrowse_Click. When it is false, the whole
                // directory in sourcePathTextBox is scanned through AddStoresUnder; otherwise only the files
                // picked in the dialog are shown.
                if (!bSelectDirectory)
                {
                    TreeNode sourceNode;

                    // AddTreeNode runs on the UI thread through Invoke, which blocks until it returns.
                    // Only after that does tnLastAdded hold the new node, so it must be read right
                    // after each Invoke and before the next one.
                    folderTree.Invoke(new AddTreeNodeCallback(this.AddTreeNode), null, Environment.MachineName, 20, 20);
                    sourceNode = tnLastAdded;

                    folderTree.Invoke(new AddTreeNodeCallback(this.AddTreeNode), sourceNode, sourcePathTextBox.Text, 0, 0);
                    sourceNode = tnLastAdded;

                    // These three tables are cleared before AddStoresUnder runs, so stores from an
                    // earlier scan do not mix into this one.
                    hashtabDBContainer.Clear();

                    hashtableMapLegacyDN.Clear();
                    lltStoreDBContainersTable.Clear();

                    this.AddStoresUnder(sourcePathTextBox.Text, sourceNode);

                    // FillTree runs on the worker thread, so this call reaches Refresh_TreeView
                    // off the UI thread and is re-invoked there.
                    Refresh_TreeView();
                }
                else
                {
                    string strSelectedFile = string.Empty;

                    string[] strSelectedFiles = openFileDialog.FileNames;

                    int nfile = strSelectedFiles.Length;

                    // When nothing was selected, no node is added and Refresh_TreeView is not
                    // called.
                    if (strSelectedFiles.Length > 0)
                    {
                        string strParentDir = string.Empty;
                        // strParentDir keeps the trailing separator and strSourceDirectory does
                        // not. For example, "C:\Mail\a.pst" gives "C:\Mail\" and "C:\Mail".
                        int nindex = strSelectedFiles[0].LastIndexOf(Path.DirectorySeparatorChar);
                        // With no separator in the first path, no nodes are built, but FileName is
                        // still reassigned and the tree refreshed.
                        if (nindex != -1)
                        {
                            strParentDir = strSelectedFiles[0].Substring(0, nindex+1);
                            strSourceDirectory = strSelectedFiles[0].Substring(0, nindex);

                            TreeNode sourceNode;
                            // The machine-name root gets image 20. The chosen directory goes
                            // beneath it, and every selected file goes beneath that directory.
                            folderTree.Invoke(new AddTreeNodeCallback(this.AddTreeNode), null, Environment.MachineName, 20, 20);
                            sourceNode = tnLastAdded;

                            folderTree.Invoke(new AddTreeNodeCallback(this.AddTreeNode), sourceNode, strSourceDirectory, 0, 0);
                            sourceNode = tnLastAdded;

                            for (int nloop = 0; nloop < nfile; nloop++)
                            {
                                string selectedfile = strSelectedFiles[nloop];
                                strSelectedFile = selectedfile;
                                string strFileName = string.Empty;
                                // The name is the text after the last separator. A path with none
                                // leaves strFileName empty, so it misses the outlook.pst test and
                                // gets an empty leaf node.
                                int nidx = selectedfile.LastIndexOf(Path.DirectorySeparatorChar);
                                if (nidx != -1)
                                {
                                    strFileName = selectedfile.Substring(nidx + 1);
                                }

                                // A trailing ".pstx" is removed only when the name is longer than
                                // five characters: "a.pstx" becomes "a". Replace removes every
                                // ".pstx" in the name, not just the last one.
                                if (strFileName.Length > 5)
                                {
                                    string extension = strFileName.Substring(strFileName.Length - 5, 5);
                                    if (extension == ".pstx")
                                        strFileName = strFileName.Replace(".pstx", "");
                                }

                                // The comparison ignores case. Only a file named outlook.pst is
                                // opened and expanded, and any other file becomes a plain leaf.
                                if (strFileName.ToLower() == "outlook.pst")
                                {
                                    // The tables are cleared again for each outlook.pst, so each
                                    // one is expanded only from the entries its own ConnectDB
                                    // leaves behind.
                                    hashtabDBContainer.Clear();

                                    hashtableMapLegacyDN.Clear();
                                    lltStoreDBContainersTable.Clear();

                                    StreamWriter contactsStream = null;

                                    string selectedfile1 = strSelectedFiles[nloop];
                                    try
                                    {
                                        selectedfile1 = strSelectedFiles[nloop];

                                        if (File.Exists(selectedfile1))
                                        {
                                            // bOverwrite_Existing is set to 1 before each
                                            // ConnectDB call, here and for each identity file
                                            // below.
                                            bOverwrite_Existing = 1;

                                            ConnectDB(selectedfile1, ref contactsStream,@"",false, selectedfile1,-1,-1,false,true,-1);

                                            // The loop walks a copy because ConnectDB is called
                                            // again inside it. If that call changes
                                            // lltStoreDBContainersTable, enumerating the original
                                            // list directly would throw InvalidOperationException.
                                            LinkedList<StoreDBContainersTable> lltStoreDBContainersTableNew = new LinkedList<StoreDBContainersTable>();

                                            foreach (StoreDBContainersTable item in lltStoreDBContainersTable)
                                            {
                                                lltStoreDBContainersTableNew.AddLast(item);
                                            }

                                            foreach (StoreDBContainersTable item in lltStoreDBContainersTableNew)
                                            {
                                                // Each identity has its own try, so one that fails
                                                // does not stop the remaining ones from being added.
                                                try
                                                {
                                                    //identity root folder in case of a message store DB is present
                                                    if ((item.hItemDB == null) &&
                                                         (item.iAccountID == -1) &&
                                                         (item.szIdentityFolderName.Length > 0))
                                                    {
                                                        // The identity file is looked for next to the
                                                        // selected file. For example, "C:\Mail" and the name
                                                        // "Work" give "C:\Mail\Work.pst".
                                                        string strPathIdDB = strSourceDirectory;
                                                        strPathIdDB += @"\";
                                                        strPathIdDB += item.szIdentityFolderName;
                                                        strPathIdDB += ".pst";

                                                        int nIdentityImage = 21;

                                                        string szFolderNameIdentity = item.szIdentityFolderName;

                                                        // The identity node is added even when its .pst does
                                                        // not exist. Storing it in hItemDB means the item no
                                                        // longer has a null hItemDB.
                                                        folderTree.Invoke(new AddTreeNodeCallback(this.AddTreeNode), sourceNode, szFolderNameIdentity, nIdentityImage, nIdentityImage);

                                                        item.hItemDB = tnLastAdded;

                                                        if (File.Exists(strPathIdDB))
                                                        {
                                                            bOverwrite_Existing = 1;

                                                            // Unlike the first ConnectDB call, this one passes
                                                            // false in the ninth argument and the identity's ID
                                                            // as the last.
                                                            ConnectDB(strPathIdDB, ref contactsStream, @"", false, strPathIdDB, -1, -1, false, false, item.iIdentityID);

                                                            // Only top-level containers (iParentContainerID -1)
                                                            // of this identity that have no tree node yet are
                                                            // attached under the identity node.
                                                            foreach (StoreDBContainersTable item1 in lltStoreDBContainersTable)
                                                            {
                                                                if ((item1.iParentContainerID == -1) &&
                                                                     (item1.iIdentityID == item.iIdentityID) &&
                                                                     (item1.hItemDB == null))
                                                                {
                                                                    //the identity root folder
                                                                    this.AddContainerNodes(item.hItemDB, -1, item1.iAccountID, item1.iIdentityID);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {

                                    }
                                }
                                else
                                {
                                    // Other files become leaf nodes with image 19 and selected
                                    // image 20.
                                    folderTree.Invoke(new AddTreeNodeCallback(this.AddTreeNode), sourceNode, strFileName, 19, 20);
                                }

                            }
                        }
                        // Refresh_TreeView sets strRetSourceDirectory from the first root's path.
                        // The next line then replaces it with the first selected file.
                        openFileDialog.FileName = strSelectedFiles[0];

                        Refresh_TreeView();
                        strRetSourceDirectory = openFileDialog.FileName;
                    }
                }
            }
            catch (System.Exception exp)
            {
            }
        }

        /// <summary>
        /// Adds value under nodes with ParentFolder as the key, and gives it the icon of the first
        /// test that matches in the chain below. Names are lower-cased and trimmed before the
        /// Contains tests. When no test matches, ImageIndex is left as it was. An empty value adds
        /// nothing. An exception after nodes.Add, for example from a null folderInfo, leaves the
        /// node in the tree with no g_ListofFolders entry.
        /// </summary>
        public void AddNode(string ParentFolder, System.Windows.Forms.TreeNodeCollection nodes, string value, FolderInfo folderInfo)
        {
            try
            {
                if (value.Length > 0)
                {
                    nodes.Add(ParentFolder, value);
                    // The calendar icon is chosen by name, or by a ContainerClass that starts with
                    // "IPF.Appointment". The journal test below requires the class to equal
                    // "IPF.Journal" exactly.
                    if (value.ToLower().Trim().Contains("kalender") || folderInfo.ContainerClass.IndexOf("IPF.Appointment", 0) == 0)
                    {
                        // nodes[nodes.Count - 1] is the node that nodes.Add has just appended.
                        nodes[nodes.Count - 1].ImageIndex = 3;
                    }
                    else if (value.ToLower().Trim().Contains("notizen"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 4;
                    }
                    else if (value.ToLower().Trim().Contains("kontakte"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 5;
                    }
                    else if (value.ToLower().Trim().Contains("gesendete elemente"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 8;
                    }
                    else if (value.ToLower().Trim().Contains("journal") || (folderInfo.ContainerClass == "IPF.Journal"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 2;
                    }
                    else if (value.ToLower().Trim().Contains("e-mail sicherung"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 14;
                    }
                    else if (value.ToLower().Trim().Contains("kalender"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 17;
                    }
                    else if (value.ToLower().Trim().Contains("freelance"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 18;
                    }
                    else if (value.ToLower().Trim().Contains("aufgaben"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 9;
                    }
                    else if (value.ToLower().Trim().Contains("einstellungen"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 13;
                    }
                    else if (value.ToLower().Trim().Contains("å"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 6;
                    }
                    // Every non-empty folder is recorded with the full path taken from
                    // folderInfo.RetrieveFullPath.
                    FolderInfoClass fc = new FolderInfoClass();
                    fc.FolderName = value;
                    fc.Parent = folderInfo.RetrieveFullPath();
                    g_ListofFolders.Add(fc);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expands currentnode and, recursively, its children while their Level is at most
        /// ncheckednodelevel. With 2 from a root at level 0, levels 0 to 2 are expanded and level-3
        /// nodes are visible but stay collapsed.
        /// </summary>
        private void ExpandCheckedNodes(TreeNode currentnode, int ncheckednodelevel)
        {
            if (ncheckednodelevel >= currentnode.Level)
            {
                currentnode.Expand();
                foreach (TreeNode node in currentnode.Nodes) 
                { 
                    ExpandCheckedNodes(node,ncheckednodelevel); 
                }
            }
        }

        private void Refresh_TreeView()
        {
            try
            {
                // Off the UI thread the method calls itself again through Invoke and returns, so
                // every step below runs only on the UI thread.
                if (folderTree.InvokeRequired)
                {
                    // We're not in the UI thread, so we need to call Invoke
                    this.Invoke(new MethodInvoker(Refresh_TreeView));
                    return;
                }

                // Each refresh hides label7 and cmdScan and resets bForPersonalMailFolderUser.
                // This clears any choice made in chkOneDrive_CheckedChanged.
                label7.Visible = false;

                bForPersonalMailFolderUser = false;

                cmdScan.Visible = false;

                // display the directory tree
                folderTree.Sort();
                // After sorting, the first root is selected and its path becomes
                // strRetSourceDirectory. When the tree is empty, strSourceDirectory is used
                // instead.
                if (folderTree.Nodes.Count > 0)
                {
                    strRetSourceDirectory = folderTree.Nodes[0].FullPath;
                    folderTree.SelectedNode = folderTree.Nodes[0];
                    folderTree.Focus();

                    if (bDisplayOnlyDataContainerForStatistics)
                    {
                        // For statistics, only the first root and levels 1 and 2 under it are
                        // expanded; otherwise all nodes are expanded.
                        this.ExpandCheckedNodes(folderTree.Nodes[0], 2);
                    }
                    else
                    {
                        //expand
                        folderTree.ExpandAll();
                    }
                }
                else
                {
                    strRetSourceDirectory = strSourceDirectory;
                    folderTree.ExpandAll();
                    folderTree.Focus();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs FillTree as the background work, and any exception it lets escape is swallowed
        /// here.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FillTree();
            }
            catch
            {
            }
        }

        /// <summary>
        /// g_ListofFolders is cleared before the dialog opens, so it is emptied even when the
        /// dialog is cancelled.
        /// </summary>
        private void cmdBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                g_ListofFolders.Clear();

                DialogResult dlg_res = openFileDialog.ShowDialog();

                // Cancel returns before bSelectDirectory is set, so its earlier value stays in
                // force for the next FillTree.
                if (dlg_res == DialogResult.Cancel)
                    return;

                // This handler only ever sets the flag to true, so FillTree keeps using the
                // dialog's files after a browse.
                bSelectDirectory = true;

                string[] strSelectedFiles = openFileDialog.FileNames;

                int nfile = strSelectedFiles.Length;

                if (strSelectedFiles.Length > 0)
                {
                    string strParentDir = string.Empty;
                    int nindex = strSelectedFiles[0].LastIndexOf(Path.DirectorySeparatorChar);
                    if (nindex != -1)
                    {
                        // The text box gets the folder without a trailing separator, like
                        // strSourceDirectory in FillTree.
                        strParentDir = strSelectedFiles[0].Substring(0, nindex);
                        sourcePathTextBox.Text = strParentDir;
                    }
                }
            }
            catch
            {
                cmdScan.Visible = false;
            }
        }

        private void chkOneDrive_CheckedChanged(object sender, EventArgs e)
        {
            // The question is asked on every change of the checkbox, in either direction. The
            // answer alone sets the flag, whether the box is now checked or not.
            DialogResult dlg_res = MessageBox.Show(SourceStepTexts.strInfoForPMFU, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (dlg_res == System.Windows.Forms.DialogResult.Yes)
                bForPersonalMailFolderUser = true;
            else
                bForPersonalMailFolderUser = false;
        }

        private void lst_databases_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is stored directly, so it is -1 when nothing is selected.
            itemsProcessedPerDB = lst_databases.SelectedIndex;
        }

        private void chkOutOfPlaceRecovery_CheckedChanged(object sender, EventArgs e)
        {
            // The database list can be used only while out-of-place recovery is checked.
            if (chkOutOfPlaceRecovery.Checked == true)
                lst_databases.Enabled = true;
            else
                lst_databases.Enabled = false;
        }

        private void lblDropBoxDestination_Click(object sender, EventArgs e)
        {

        }

        private void cmdShowLogFile_Click(object sender, EventArgs e)
        {
            // The text of strInfoGethelp is passed to Process.Start, which opens it as a file,
            // program or link.
            System.Diagnostics.Process.Start(SourceStepTexts.strInfoGethelp);
        }

        private void Lbl_Click(object sender, EventArgs e)
        {
        }

        private void cboLotusVer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // combo_SelectedIndexChanged stores the same cboLotusVer index into
            // SelectedIndexLotusClient.
            SelectedIndexLotusClient = cboLotusVer.SelectedIndex;
        }

        private void chkLotus_CheckedChanged(object sender, EventArgs e)
        {
            if (chkLotus.Checked == true)
                cboLotusVer.Enabled = true;
            else
                cboLotusVer.Enabled = false;
        }

        private void chkNotesSetup_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void findDirectory_OnClick(object sender, EventArgs e)
        {

        }

        private void lblMeta_Click(object sender, EventArgs e)
        {

        }

        private void countMessages(object sender, EventArgs e)
        {
        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks on column 2 of a data row open the menu, and the header row (index -1)
            // is excluded. The row index goes into the menu's Tag.
            if (e.RowIndex >= 0 && e.ColumnIndex == 2)
            {
                accountMenu.Tag = e.RowIndex; // so that handlers know which row
                accountMenu.Show(Cursor.Position);
            }
        }

        private void findItems(object sender, EventArgs e)
        {
            // The flag stays true only if no name differs from strExpectedFolderName. An empty
            // grid leaves it true, so the warning is shown.
            bool bAllMailFilesMissing = true;
            foldernames.Clear();

            foreach (DataGridViewRow row in mailboxGrid.Rows)
            {
                try
                {
                    // A row whose cell 1 has a null Value throws here and is skipped without
                    // adding a name.
                    string foldername = row.Cells[1].Value.ToString();
                    try
                    {
                        int nindex = foldername.IndexOf(SourceStepTexts.strFolderNameSeparator, 0);
                        if (nindex != -1)
                        {
                            // Everything before the separator plus one more character is removed,
                            // which is the whole separator when it is one character long. The two
                            // strip strings are then deleted wherever they occur.
                            foldername = foldername.Remove(0, nindex + 1);
                            foldername = foldername.Replace(SourceStepTexts.strFolderNameStripFirst, "");
                            foldername = foldername.Replace(SourceStepTexts.strFolderNameStripSecond, "");
                        }
                    }
                    catch
                    {
                    }

                    foldernames.Add(foldername);

                    if (foldername != SourceStepTexts.strExpectedFolderName)
                    {
                        bAllMailFilesMissing = false;
                    }
                }
                catch
                {

                }
            }
            if (bAllMailFilesMissing)
            {
                // The message shows the literal "#S2166" and changes no controls.
                MessageBox.Show("#S2166", caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // commonFilesButton is disabled and the first tab selected before the client
                // check, so this happens for every client value.
                commonFilesButton.Enabled = false;
                tabs.SelectedIndex = 0;
                // Only Outlook and the two Notes client values rebuild a tree. Any other client
                // value just disables commonFilesButton and resets the tab.
                if (i_current_mail_client == (int)current_mail_client.Outlook)
                {
                    ReloadTree();
                }
                else if ((i_current_mail_client == (int)current_mail_client.notes9) || (i_current_mail_client == (int)current_mail_client.notes10))
                {
                    ReloadTree();
                }
            }
        }

        /// <summary>
        /// Returns the window to the source-selection state: the first tab, hidden convert and
        /// summary controls, and re-enabled source controls. The profile controls are hidden for
        /// Outlook and shown for every other client.
        /// </summary>
        private void cmdStartOver_Click(object sender, EventArgs e)
        {
            tabs.SelectedIndex = 0;
            targetLabelIndex = 0;
            lblWarning.Visible = false;
            txtWarning.Visible = false;
            txtWarning.Text = "";
            strCurrentTask = SourceStepTexts.strTaskSelectSource;
            cmdConvert.Enabled = false;
            cmdConvert.Visible = false;
            lblSummary.Visible = false;
            lblSummaryValue.Visible = false;
            lblTarget.Visible = false;
            lblTargetValue.Visible = false;
            lblSource.Visible = true;
            cmdSource.Visible = true;
            if (i_current_mail_client == (int)current_mail_client.Outlook)
            {
                lblProfile.Visible = false;
                cboProfile.Visible = false;
            }
            else
            {
                lblProfile.Visible = true;
                cboProfile.Visible = true;
            }
            cmdSource.Enabled = true;
            cboProfile.Enabled = true;
            actionButton.Enabled = true;
            cmdOptions.Enabled = true;
            Notes_Domino_Info.Text = SourceStepTexts.cnsKeyDirInfo;
        }

        private void tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the tab whose trimmed text is "Profile Settings" changes the info text, and
            // other tabs leave it as it is. For Outlook and the two Notes clients a checked
            // chkNotesSetup replaces the log text with the key directory text.
            if (tabs.SelectedTab.Text.Trim() == "Profile Settings")
            {
                Notes_Domino_Info.Text = SourceStepTexts.cnsLogDirInfo;
                if ((i_current_mail_client == (int)current_mail_client.Outlook) ||
                    (i_current_mail_client == (int)current_mail_client.notes9) ||
                    (i_current_mail_client == (int)current_mail_client.notes10))
                {
                    if (chkNotesSetup.Checked) Notes_Domino_Info.Text = SourceStepTexts.cnsKeyDirInfo;
                }
            }
        }

        private void combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndexLotusClient = cboLotusVer.SelectedIndex;
        }

        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            // The info text follows the checkbox: key directory text when checked, Notes profile
            // text when not.
            if (chkNotesSetup.Checked)
                Notes_Domino_Info.Text = SourceStepTexts.cnsKeyDirInfo;
            else
                Notes_Domino_Info.Text = SourceStepTexts.cnsNotesProfilesInfo;
        }

        private void reload_Click(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Any exception from aborting thConn, including a null thConn, is swallowed. After
                // a one-second pause ReloadTree runs in every case.
                thConn.Abort();
                Thread.Sleep(1000);
            }
            catch
            {
            }

            try
            {
                ReloadTree();
            }
            catch
            {
                
            }
        }
    }
}
