/*
 * Runs the batch scan and mbox export over the chosen source files, and builds the folder tree
 * shown before a run. ScanFilesProcess and ExportFilesToMbox walk srcMboxFiles and srchItemDB
 * together by index. For each source they pick a destination folder and a relative path, then pass
 * the work to ReadFolderStructure in SCAN_NSF or EXPORT_MBOX mode; the export also keeps one open
 * mbox writer in the shared mboxWriter field. Both loops check isCancelled before each source,
 * then log the result, reset the controls, show a summary and open the log and output folder in
 * Explorer. SetupFolders recurses over a directory and adds each node to folderTree through Invoke
 * and AddTreeNode, which passes the new node back in tnLastAdded.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;

using System.Collections.Generic;

using Microsoft.Identity.Client;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WelneLix
{
    /// <summary>
    /// Description of MainWindow.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Runs the scan over every entry of srcMboxFiles, paired by index with srchItemDB, so both
        /// lists must stay the same length and order. A failure on one source is logged and the
        /// loop moves on to the next.
        /// </summary>
        void ScanFilesProcess()
        {
            try
            {
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        // This loop reads the flag only before it starts a source, so a source
                        // that is already running is not stopped from here.
                        if (isCancelled == true)
                            break;

                        string strSourceFileName = string.Empty;
                        // Only a backslash counts as a separator: C:\In\OLM_Mail gives OLM_Mail.
                        // With no backslash the name stays empty, and currentSourceFileName keeps
                        // the value from the previous source.
                        int lastSlash = srcMboxFiles[i].ToString().LastIndexOf("\\");
                        if (lastSlash != -1)
                        {
                            strSourceFileName = srcMboxFiles[i].ToString().Substring(lastSlash + 1);
                            currentSourceFileName = strSourceFileName;
                        }

                        string strDestinationDirectory = destinationTextBox.Text;
                        relativePath = string.Empty;
                        // IndexOf returning 0 means the name starts with OLM, ignoring case, so
                        // olm_box matches and MyOLM does not. These names, or every name when
                        // includeAllFiles is set, go straight into the destination with a path
                        // relative to strSourceDirectory. Any other name gets a folder of its own,
                        // named after the file.
                        if ((includeAllFiles == true) || strSourceFileName.IndexOf("OLM", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int iSourceDirLength = strSourceDirectory.Length;
                                string strFullSourceFileName = srcMboxFiles[i].ToString();
                                // Example: strSourceDirectory C:\In and source C:\In\Sub\OLM1 give
                                // Sub\OLM1, because the +1 skips the separator. If the source path
                                // is not longer than strSourceDirectory, Substring throws, and the
                                // catch skips this source without a log entry and without setting
                                // showExtraMessage.
                                relativePath = strFullSourceFileName.Substring(iSourceDirLength + 1);
                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // With source C:\In\box and destination D:\Out this creates
                            // D:\Out\box. CreateDirectory leaves an existing folder as it is.
                            strDestinationDirectory = destinationTextBox.Text + "\\" + strSourceFileName;
                            Directory.CreateDirectory(strDestinationDirectory);
                        }

                        // relativePath is a shared field and is reset to empty above for every
                        // source, so a value from an earlier source never reaches this call.
                        ReadFolderStructure(MainWindow.ApplicationMode.SCAN_NSF, null, strDestinationDirectory,
                                                srcMboxFiles[i].ToString(), "", null, null,
                                                null, null, relativePath, srchItemDB[i]);
                    }
                    catch (Exception ex)
                    {
                        // This method never clears showExtraMessage, so one failed source makes
                        // the extra notice appear at the end of the run.
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[i] + ": " + ex.Message);
                    }
                }

                string strMessage;
                if (isCancelled == true)
                    strMessage = "The process has been stopped.";
                else
                    strMessage = "The process has been completed.";
                strMessage += "\r\nOutput folder: " + destinationTextBox.Text.Trim();

                try
                {
                    // The log writes have their own empty catch, so a failing log still lets the
                    // run reach ResetControls and the summary.
                    string strLogLine = "Output folder: " + destinationTextBox.Text.Trim();
                    WriteLog(strLogLine);
                    if (isCancelled == true)
                        WriteLog("Process stopped.");
                    else
                        WriteLog("Process completed.");
                }
                catch
                {
                }

                string strOutputFolder = destinationTextBox.Text;
                ResetControls();
                MainWindow.TopMostMessageBox.Show(strMessage, caption);
                if (showExtraMessage == true)
                {
                    strMessage = "Some items could not be processed. Please check the log file.";
                    MainWindow.TopMostMessageBox.Show(strMessage, caption);
                }

                // The log is looked for as Log.txt under reportFilePath. Each Explorer window
                // opens only if its target exists, and the path is quoted so that spaces in it are
                // kept.
                string strLogFile = reportFilePath + "\\Log.txt";
                if (File.Exists(strLogFile))
                    Process.Start("explorer.exe", "\"" + strLogFile + "\"");
                if (Directory.Exists(strOutputFolder))
                    Process.Start("explorer.exe", "\"" + strOutputFolder + "\"");
            }
            catch(Exception ex)
            {
                // Any failure outside the per-file loop ends the run here, and the summary, the
                // log opening and ResetControls are skipped.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports every source in srcMboxFiles, paired by index with srchItemDB as in the scan.
        /// OLM sources, or all sources when includeAllFiles is set, export into the destination
        /// root with a relative path. Every other source gets a .nsf folder and an mbox file named
        /// after it, written through mboxWriter. A failure on one source is logged, sets
        /// showExtraMessage, and the loop goes on to the next source.
        /// </summary>
        void ExportFilesToMbox()
        {
            try
            {
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        if (isCancelled == true)
                            break;

                        string strSourceFileName = string.Empty;
                        int lastSlash = srcMboxFiles[i].ToString().LastIndexOf("\\");
                        if (lastSlash != -1)
                        {
                            strSourceFileName = srcMboxFiles[i].ToString().Substring(lastSlash + 1);
                        }

                        string strDestinationDirectory = string.Empty;
                        relativePath = string.Empty;
                        // This branch does not replace mboxWriter, so a writer opened for an
                        // earlier non-OLM source is still in the field during this source's call.
                        if ((includeAllFiles == true) || strSourceFileName.IndexOf("OLM", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int iSourceDirLength = strSourceDirectory.Length;
                                string strFullSourceFileName = srcMboxFiles[i].ToString();
                                // The relative-path rule is the same as in the scan: a source that
                                // does not lie under strSourceDirectory makes Substring throw, and
                                // the source is skipped with no log entry.
                                relativePath = strFullSourceFileName.Substring(iSourceDirLength + 1);
                                strDestinationDirectory = destinationTextBox.Text;
                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // The file name is worked out again here. With lastSlash at -1
                            // strDestinationDirectory stays empty and ReadFolderStructure is still
                            // called with it.
                            strSourceFileName = string.Empty;
                            lastSlash = srcMboxFiles[i].ToString().LastIndexOf("\\");
                            if (lastSlash != -1)
                            {
                                strSourceFileName = srcMboxFiles[i].ToString().Substring(lastSlash + 1);
                                // The ".nsf" folder works as a per-source marker. CreateDirectory
                                // does nothing if it already exists.
                                strDestinationDirectory = destinationTextBox.Text + "\\" + strSourceFileName + ".nsf";
                                Directory.CreateDirectory(strDestinationDirectory);
                                // Example: source C:\In\box and destination D:\Out give the folder
                                // D:\Out\box.nsf and the mbox file D:\Out\box.
                                mboxFilePath = destinationTextBox.Text + "\\" + strSourceFileName;
                                // The previous source's writer is disposed before the new one
                                // takes its place, so this method holds only one mbox file open at
                                // a time.
                                if (mboxWriter != null)
                                {
                                    mboxWriter.Dispose();
                                    mboxWriter = null;
                                }

                                // An mbox that already exists by that name is added to, never
                                // overwritten.
                                mboxWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(mboxFilePath, File.Exists(mboxFilePath));
                            }
                        }

                        ReadFolderStructure(MainWindow.ApplicationMode.EXPORT_MBOX, null, strDestinationDirectory,
                                                srcMboxFiles[i].ToString(), "", null, null,
                                                null, null, relativePath, srchItemDB[i]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[i] + ": " + ex.Message);
                    }
                }
                // The last source's writer is closed, so its mbox is not left open after the run.
                if (mboxWriter != null)
                {
                    mboxWriter.Dispose();
                    mboxWriter = null;
                }

                string strMessage;
                if (isCancelled == true)
                    strMessage = "The process has been stopped.";
                else
                    strMessage = "The process has been completed.";
                string strOutput = destinationTextBox.Text.Trim();
                // conversionType 18 changes only the wording of the summary. The log line below is
                // the same for every type.
                if (conversionType == 18)
                    strMessage += "\r\nExported files are saved in: " + strOutput;
                else
                    strMessage += "\r\nOutput folder: " + strOutput;

                try
                {
                    string strLogLine = "Output folder: " + destinationTextBox.Text.Trim();
                    WriteLog(strLogLine);
                    if (isCancelled == true)
                        WriteLog("Process stopped.");
                    else
                        WriteLog("Process completed.");
                }
                catch
                {
                }

                string strOutputFolder = destinationTextBox.Text;
                ResetControls();
                MainWindow.TopMostMessageBox.Show(strMessage, caption);
                if (showExtraMessage == true)
                {
                    strMessage = "Some items could not be processed. Please check the log file.";
                    MainWindow.TopMostMessageBox.Show(strMessage, caption);
                }

                string strLogFile = reportFilePath + "\\Log.txt";
                if (File.Exists(strLogFile))
                {
                    Process.Start("explorer.exe", "\"" + strLogFile + "\"");
                }
                if (Directory.Exists(strOutputFolder))
                {
                    Process.Start("explorer.exe", "\"" + strOutputFolder + "\"");
                }
            }
            catch(Exception ex)
            {
                // This outer catch only shows the message and writes nothing to the log.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Cuts off everything from the last backslash: C:\In\box gives C:\In, and a trailing
        /// backslash as in C:\In\ gives C:\In. A path with no backslash comes back unchanged.
        /// </summary>
        string returnParentFolder(string strFullFilePath)
        {
            string parentFolder = strFullFilePath;
            int lastSlash = strFullFilePath.LastIndexOf("\\");
            if (lastSlash != -1)
            {
                parentFolder = strFullFilePath.Substring(0, lastSlash);
            }
            return parentFolder;
        }

        /// <summary>
        /// While conversionThread is set, closing is always refused. The thread is suspended, a
        /// warning with only an OK button is shown, the thread is resumed, and e.Cancel is set to
        /// true. With no thread the user is asked to confirm. Yes deletes the temp directory and
        /// kills the process, and No keeps the form open.
        /// </summary>
        void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                string message;
                DialogResult dr;
                if (conversionThread != null)
                {
                    if (conversionThread != null)
                        conversionThread.Suspend();

                    message = "Do you want to cancel scanning";
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (conversionThread != null)
                        conversionThread.Resume();

                    e.Cancel = true;
                    return;
                }
                else
                {
                    message = "Do you want to exit?";
                    dr = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }

                if (dr == DialogResult.Yes)
                {
                    //Cleanup Directory

                    try
                    {
                        // Any failure to delete the temp folder is ignored, so it never stops the
                        // exit.
                        Directory.Delete(strTempDirectory, true);
                    }
                    catch
                    {
                    }

                    // Kill ends the process at once, so removing the temp folder is the only
                    // cleanup done before exit.
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch
            {
            }
        }

        void MainWindow_Load(object sender, EventArgs e)
        {
        }

        void MainWindow_Activated(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Acts only while the check box is visible. When checked, the output goes to the parent of
        /// the source: C:\In\Mail gives C:\In, and browsing is turned off. When unchecked, the
        /// output is a new desktop folder named MSGFormat_ plus the time in MMdd_HHmm form, four
        /// digits, an underscore and four digits, and browsing is turned back on.
        /// </summary>
        void chkPreview_Click(object sender, EventArgs e)
        {
            int lastSeparator;
            string desktopPath;
            string strFileName;
            String timeStamp;
            
            if (chkPreview.Visible == true)
            {
                if (chkPreview.Checked == true)
                {
                    // This handler uses Path.DirectorySeparatorChar where the rest of the file
                    // writes the backslash directly. On Windows both are the same character.
                    lastSeparator = strSourceDirectory.LastIndexOf(Path.DirectorySeparatorChar);
                    if (lastSeparator != -1)
                    {
                        destinationTextBox.Text = strSourceDirectory.Substring(0, lastSeparator);
                    }
                    else
                        destinationTextBox.Text = strSourceDirectory;
                    // statusText is cleared in both branches, so any status text from before does
                    // not remain after the destination changes.
                    statusText = string.Empty;
                    btnDestinationPath.Enabled = false;
                }
                else
                {
                    timeStamp = DateTime.Now.ToString("MMdd_HHmm");
                    desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    strFileName = desktopPath + @"\MSGFormat_" + timeStamp;
                    destinationTextBox.Text = strFileName;
                    statusText = string.Empty;
                    btnDestinationPath.Enabled = true;
                }
            }
            return;
        }

        void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                // The relative name is resolved against the current working directory. WaitForExit
                // holds this handler until the activation tool closes, and only then is the
                // registration state refreshed. Any exception is swallowed.
                if (File.Exists("Activation.exe"))
                {
                    Process procActivation = Process.Start("Activation.exe", activationArguments);
                    procActivation.WaitForExit();
                    RefreshRegistration();
                    bool bRegistered = CheckRegistration();
                }
            }
            catch
            {
            }
        }

        void lnkWebsite_Click(object sender, EventArgs e)
        {
            // Opens the product web page.
            Process.Start(new ProcessStartInfo("https://www.product.example/"));
        }

        /// <summary>
        /// Must run on the UI thread (SetupFolders calls it through Invoke). The new node is handed
        /// back through the tnLastAdded field, not a return value, so callers
        /// read that field right after the call.
        /// </summary>
        public void AddTreeNode(System.Windows.Forms.TreeNode parentNode, string strSource, int iImage, int selectedImage)
        {
            // The label is set on every call, so it shows the name of the node added last.
            progressLabel.Text = strSource + " is adding, please wait...";
            // The first node always goes to the tree root, ignoring parentNode, and it is selected
            // and focused. Later nodes go under parentNode. The node key equals its text, and
            // ContainsKey lookups depend on that.
            if (folderTree.Nodes.Count == 0)
            {
                tnLastAdded = folderTree.Nodes.Add(strSource, strSource, iImage, selectedImage);
                tnLastAdded.Checked = true;
                folderTree.SelectedNode = folderTree.Nodes[0];
                folderTree.Focus();                
            }
            else
            {
                tnLastAdded = parentNode.Nodes.Add(strSource, strSource, iImage, selectedImage);
                tnLastAdded.Checked = true;
            }
        }

        /// <summary>
        /// Recursive tree builder for the folder directory. It first adds identity containers from
        /// StoreDB.sqlite, then subfolders that contain an index file. Errors at any level are
        /// swallowed, so a bad folder only cuts off its own branch.
        /// </summary>
        void SetupFolders(String directory, TreeNode parentNode)
        {
            try
            {
                string strSource = string.Empty;
                string fullObjectFileName;
                StreamWriter sw;

                // isScanCancelled is checked on entry, between subfolders and during the file
                // search, so a cancel unwinds the recursion without adding more nodes.
                if (isScanCancelled == true) return;

                strSource = directory;

                sw = null;
                fullObjectFileName = strSource;
                try
                {
                    fullObjectFileName = strSource;
                    // Each level first looks for StoreDB.sqlite directly inside this directory.
                    fullObjectFileName = fullObjectFileName + "\\StoreDB.sqlite";
                    if (File.Exists(fullObjectFileName) == true)
                    {
                        bOverwrite_Existing = 1;
                        // This call passes true and -1 in its last two arguments, where the
                        // per-identity call below passes false and the identity's ID.
                        ConnectDB(fullObjectFileName, ref sw, "", false, fullObjectFileName, -1, -1, false, true, -1);

                        // The containers are copied first because ConnectDB, called inside the
                        // loop, refills lltStoreDBContainersTable. Looping over that
                        // collection directly would run into the change.
                        LinkedList<StoreDBContainersTable> containersCopy = new LinkedList<StoreDBContainersTable>();
                        foreach (StoreDBContainersTable Container in lltStoreDBContainersTable)
                        {
                            containersCopy.AddLast(Container);
                        }

                        foreach (StoreDBContainersTable Container in containersCopy)
                        {
                            try
                            {
                                // Only containers not yet in the tree (hItemDB null), with account
                                // ID -1 and a non-empty identity folder name become identity
                                // nodes. Setting hItemDB right after marks them as placed.
                                if (Container.hItemDB == null && Container.iAccountID == -1 && Container.szIdentityFolderName.Length > 0)
                                {
                                    fullObjectFileName = strSource;
                                    fullObjectFileName = fullObjectFileName + "\\" + Container.szIdentityFolderName + @"\StoreDB.sqlite";

                                    int identityImage = 21;
                                    String identityFolderName = Container.szIdentityFolderName;
                                    // Control.Invoke waits until AddTreeNode has run on the UI
                                    // thread, so tnLastAdded on the next line holds the node just
                                    // added. Image index 21 is passed for both states.
                                    folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), new object[] { parentNode, identityFolderName, identityImage, identityImage });

                                    Container.hItemDB = tnLastAdded;

                                    // The identity node is added even when its own StoreDB.sqlite
                                    // is missing. Only its child containers depend on that file.
                                    if (File.Exists(fullObjectFileName) == true)
                                    {
                                        bOverwrite_Existing = 1;
                                        ConnectDB(fullObjectFileName, ref sw, "", false, fullObjectFileName, -1, -1, false, false, Container.iIdentityID);

                                        // Reads lltStoreDBContainersTable as the identity's
                                        // ConnectDB call left it. It picks top-level containers
                                        // (parent -1) of this identity that are not yet in the
                                        // tree and hangs them under the identity node.
                                        foreach (StoreDBContainersTable childContainer in lltStoreDBContainersTable)
                                        {
                                            if (childContainer.iParentContainerID == -1 && childContainer.iIdentityID == Container.iIdentityID && childContainer.hItemDB == null)
                                            {
                                                AddContainerNodes(Container.hItemDB, -1, childContainer.iAccountID, childContainer.iIdentityID);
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
                catch (Exception err)
                {
                }
                fullObjectFileName = string.Empty;
                // Only the direct subfolders are listed; deeper levels are reached through the
                // recursion.
                string[] strDirList = Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly);
                for (int i = 0; (i < strDirList.Length); i++)
                {
                    if (isScanCancelled == true) break;

                    
                    fullObjectFileName = strDirList[i];
                    string strFolderName = string.Empty;
                    
                    // Example: C:\Data\Inbox gives the name Inbox, which is also used as the
                    // node's text and key.
                    int lastSlash = fullObjectFileName.LastIndexOf("\\");
                    if (lastSlash != -1)
                    {
                        strFolderName = fullObjectFileName.Substring(lastSlash + 1);
                    }
                    
                    bool isValidFolder = true;
                    // Contains is case-sensitive, so a folder named MyIDX is skipped but one named
                    // idx is kept.
                    if (strFolderName.Contains("IDX"))
                    {
                        isValidFolder = false;
                    }

                    if (isValidFolder == true)
                    {
                        // Searches the whole subtree, so an index file at any depth makes this
                        // folder valid. This can be slow for deep folders and runs again at each
                        // level of the recursion. A subtree that can't be read cuts off
                        // only this folder.
                        string[] strFileList = new string[0];
                        try
                        {
                            strFileList = Directory.GetFiles(fullObjectFileName, "*", SearchOption.AllDirectories);
                        }
                        catch
                        {
                        }
                        if (strFileList.Length > 0)
                        {
                            string strFileNameWithSubFolders = string.Empty;
                            bool bValidFileName = false;
                            for (int cnt = 0; cnt < strFileList.Length; cnt++)
                            {
                                if (isScanCancelled == true) break;

                                strFileNameWithSubFolders = strFileList[cnt];

                                // Matching on the lower-cased end of the path makes Index.DAT
                                // count, and so does a name such as myindex.db. The loop stops at
                                // the first match, so strFileNameWithSubFolders then holds the
                                // matched file.
                                if (strFileNameWithSubFolders.ToLower().EndsWith("index.db") || strFileNameWithSubFolders.ToLower().EndsWith("index.dat"))
                                {
                                    bValidFileName = true;
                                    break;
                                }
                            }
                            if (bValidFileName == true)
                            {
                                TreeNode folderNode = null;
                                // A child already under parentNode with this key is reused, so the
                                // same folder name is never added twice under one parent.
                                if (parentNode.Nodes.ContainsKey(strFolderName) == false)
                                {
                                    // The image depends on which index file was found first:
                                    // index.dat gives image 3, and index.db gives image 6.
                                    if (strFileNameWithSubFolders.ToLower().EndsWith(@"index.dat"))
                                    {
                                        folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), new object[] { parentNode, strFolderName, 3, 3 });
                                    }
                                    else
                                    {
                                        folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), new object[] { parentNode, strFolderName, 6, 6 });
                                    }

                                    folderNode = tnLastAdded;
                                }
                                else
                                {
                                    folderNode = parentNode.Nodes[strFolderName];
                                }

                                // Recurses with the new or reused node as the parent, so the next
                                // level's nodes are added beneath it.
                                SetupFolders(fullObjectFileName, folderNode);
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
