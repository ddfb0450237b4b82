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
                        if (c04bab1e3ef40a2429bde80fb14fbd41c == true)
                            break;

                        string strSourceFileName = string.Empty;
                        int Pos1 = srcMboxFiles[i].ToString().LastIndexOf("\\");
                        if (Pos1 != -1)
                        {
                            strSourceFileName = srcMboxFiles[i].ToString().Substring(Pos1 + 1);
                            c12b594439d42dd054724927a09cd8814 = strSourceFileName;
                        }

                        string strDestinationDirectory = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                        ce759e623d00b318b74053b885a90eb56 = string.Empty;
                        // The OLM prefix test is ordinal and case-insensitive and matches only at
                        // position 0, so "olmail" counts but "myOLM" does not.
                        if ((cb6f0a15932f22e4e4c1bb6ce0433bb1e == true) || strSourceFileName.IndexOf("OLM", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // Takes the path relative to strSourceDirectory by dropping the
                                // directory and the separator after it. Example: source "C:\src"
                                // (length 6) and file "C:\src\a\b.olm" give "a\b.olm". A file
                                // outside that directory or shorter than it throws, and that
                                // source is skipped.
                                int iSourceDirLength = strSourceDirectory.Length;
                                string strFullSourceFileName = srcMboxFiles[i].ToString();
                                ce759e623d00b318b74053b885a90eb56 = strFullSourceFileName.Substring(iSourceDirLength + 1);
                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Otherwise each source gets its own output subfolder named after the
                            // file. CreateDirectory does nothing if the folder already exists.
                            strDestinationDirectory = c8fdbd4adcd1693fc6fac9cfc9810342c.Text + "\\" + strSourceFileName;
                            DirectoryInfo di = Directory.CreateDirectory(strDestinationDirectory);
                        }

                        ReadFolderStructure(MainWindow.ApplicationMode.SCAN_NSF, null, strDestinationDirectory,
                                                srcMboxFiles[i].ToString(), "", null, null,
                                                null, null, ce759e623d00b318b74053b885a90eb56, srchItemDB[i]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[i] + ": " + ex.Message);
                    }
                }

                // The completion message and log entries still come after a stop, so a stop is
                // reported rather than treated as an error.
                string strMessage;
                if (c04bab1e3ef40a2429bde80fb14fbd41c == true)
                    strMessage = "The process has been stopped.";
                else
                    strMessage = "The process has been completed.";
                strMessage += "\r\nOutput folder: " + c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();

                try
                {
                    string strLogLine = "Output folder: " + c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();
                    WriteLog(strLogLine);
                    if (c04bab1e3ef40a2429bde80fb14fbd41c == true)
                        WriteLog("Process stopped.");
                    else
                        WriteLog("Process completed.");
                }
                catch
                {
                }

                string strOutputFolder = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                // Controls are enabled again before the modal boxes appear, so the window is
                // usable once the user dismisses them.
                EnableControls();
                MainWindow.TopMostMessageBox.Show(strMessage, c25119f163043f0132cb3fee469b946a2);
                if (c721707ea0309798d92a7f2e816906b5d == true)
                {
                    strMessage = "Some items could not be processed. Please check the log file.";
                    DialogResult dsMsgResult = MainWindow.TopMostMessageBox.Show(strMessage, c25119f163043f0132cb3fee469b946a2);
                }

                // The log and the output folder are opened only if they exist, so an empty run
                // opens nothing.
                string strLogFile = c5c533f48dd4112b1c2d7a2f0f1ea9c82 + "\\Log.txt";
                if (File.Exists(strLogFile))
                    Process.Start("explorer.exe", "\"" + strLogFile + "\"");
                if (Directory.Exists(strOutputFolder))
                    Process.Start("explorer.exe", "\"" + strOutputFolder + "\"");
            }
            catch(Exception ex)
            {
                // Any failure outside the per-file loop ends the run here, and the summary, the
                // log opening and EnableControls are skipped.
                DialogResult dsResult = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Export counterpart of ScanFilesProcess with the same loop rules. Non-OLM sources write
        /// to an mbox file through the shared MboxrdStorageWriter field.
        /// </summary>
        void ExportFilesToNSF()
        {
            try
            {
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
                        if (c04bab1e3ef40a2429bde80fb14fbd41c == true)
                            break;

                        string strSourceFileName = string.Empty;
                        int Pos1 = srcMboxFiles[i].ToString().LastIndexOf("\\");
                        if (Pos1 != -1)
                        {
                            strSourceFileName = srcMboxFiles[i].ToString().Substring(Pos1 + 1);
                        }

                        string strDestinationDirectory = string.Empty;
                        ce759e623d00b318b74053b885a90eb56 = string.Empty;
                        if ((cb6f0a15932f22e4e4c1bb6ce0433bb1e == true) || strSourceFileName.IndexOf("OLM", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int iSourceDirLength = strSourceDirectory.Length;
                                string strFullSourceFileName = srcMboxFiles[i].ToString();
                                ce759e623d00b318b74053b885a90eb56 = strFullSourceFileName.Substring(iSourceDirLength + 1);
                                strDestinationDirectory = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // The file name is worked out again here. With Pos1 at -1
                            // strDestinationDirectory stays empty and ReadFolderStructure is still
                            // called with it.
                            strSourceFileName = string.Empty;
                            Pos1 = srcMboxFiles[i].ToString().LastIndexOf("\\");
                            if (Pos1 != -1)
                            {
                                strSourceFileName = srcMboxFiles[i].ToString().Substring(Pos1 + 1);
                                // The ".nsf" folder works as a per-source marker. CreateDirectory
                                // does nothing if it already exists.
                                strDestinationDirectory = c8fdbd4adcd1693fc6fac9cfc9810342c.Text + "\\" + strSourceFileName + ".nsf";
                                DirectoryInfo di = Directory.CreateDirectory(strDestinationDirectory);
                                c231b3f762e7248ff4f1a09a09d951081 = c8fdbd4adcd1693fc6fac9cfc9810342c.Text + "\\" + strSourceFileName;
                                // Only one writer is open at a time. The previous one is
                                // disposed before a new one is made for this source.
                                if (c5071d0f5e3e6d973c166ce6e702c9087 != null)
                                {
                                    c5071d0f5e3e6d973c166ce6e702c9087.Dispose();
                                    c5071d0f5e3e6d973c166ce6e702c9087 = null;
                                }

                                // An mbox that already exists by that name is added to, never
                                // overwritten.
                                c5071d0f5e3e6d973c166ce6e702c9087 = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(c231b3f762e7248ff4f1a09a09d951081, File.Exists(c231b3f762e7248ff4f1a09a09d951081));
                            }
                        }

                        ReadFolderStructure(MainWindow.ApplicationMode.EXPORT_MBOX, null, strDestinationDirectory,
                                                srcMboxFiles[i].ToString(), "", null, null,
                                                null, null, ce759e623d00b318b74053b885a90eb56, srchItemDB[i]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[i] + ": " + ex.Message);
                    }
                }
                // The last source's writer is closed, so its mbox is not left open after the run.
                if (c5071d0f5e3e6d973c166ce6e702c9087 != null)
                {
                    c5071d0f5e3e6d973c166ce6e702c9087.Dispose();
                    c5071d0f5e3e6d973c166ce6e702c9087 = null;
                }

                string strMessage;
                if (c04bab1e3ef40a2429bde80fb14fbd41c == true)
                    strMessage = "The process has been stopped.";
                else
                    strMessage = "The process has been completed.";
                string strOutput = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();
                // Only mode value 18 changes the wording of the message. The log line stays the
                // same in every case.
                if (c6c296a97cfa039092061f6d0129f78e5 == 18)
                    strMessage += "\r\nExported files are saved in: " + strOutput;
                else
                    strMessage += "\r\nOutput folder: " + strOutput;

                try
                {
                    string strLogLine = "Output folder: " + c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();
                    WriteLog(strLogLine);
                    if (c04bab1e3ef40a2429bde80fb14fbd41c == true)
                        WriteLog("Process stopped.");
                    else
                        WriteLog("Process completed.");
                }
                catch
                {
                }

                string strOutputFolder = c8fdbd4adcd1693fc6fac9cfc9810342c.Text;
                EnableControls();
                MainWindow.TopMostMessageBox.Show(strMessage, c25119f163043f0132cb3fee469b946a2);
                if (c721707ea0309798d92a7f2e816906b5d == true)
                {
                    strMessage = "Some items could not be processed. Please check the log file.";
                    DialogResult dsMsgResult = MainWindow.TopMostMessageBox.Show(strMessage, c25119f163043f0132cb3fee469b946a2);
                }

                string strLogFile = c5c533f48dd4112b1c2d7a2f0f1ea9c82 + "\\Log.txt";
                if (File.Exists(strLogFile))
                {
                    Process procLog = Process.Start("explorer.exe", "\"" + strLogFile + "\"");
                }
                if (Directory.Exists(strOutputFolder))
                {
                    Process procFolder = Process.Start("explorer.exe", "\"" + strOutputFolder + "\"");
                }
            }
            catch(Exception ex)
            {
                DialogResult dsResult = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns everything before the last backslash. "C:\a\b.txt" gives "C:\a". With no
        /// backslash the input comes back unchanged.
        /// </summary>
        string returnParentFolder(string strFullFilePath)
        {
            string sRetVal = strFullFilePath;
            int Pos1 = strFullFilePath.LastIndexOf("\\");
            if (Pos1 != -1)
            {
                sRetVal = strFullFilePath.Substring(0, Pos1);
            }
            return sRetVal;
        }

        void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                string pCaption;
                MessageBoxButtons messageButtons;
                DialogResult dr;
                // While the worker field is set, closing is always refused. The thread is
                // suspended only while the notice is on screen, and the box offers only OK, so the
                // user cannot cancel a scan from here.
                if (cd1687de7dbcd2c037d3a2e66fff50f00 != null)
                {
                    if (cd1687de7dbcd2c037d3a2e66fff50f00 != null)
                        cd1687de7dbcd2c037d3a2e66fff50f00.Suspend();

                    pCaption = "Do you want to cancel scanning";
                    messageButtons = MessageBoxButtons.OK;
                    MessageBox.Show(pCaption, c25119f163043f0132cb3fee469b946a2, messageButtons, MessageBoxIcon.Warning);

                    if (cd1687de7dbcd2c037d3a2e66fff50f00 != null)
                        cd1687de7dbcd2c037d3a2e66fff50f00.Resume();

                    e.Cancel = true;
                    return;
                }
                else
                {
                    pCaption = "Do you want to exit?";
                    messageButtons = MessageBoxButtons.YesNo;
                    dr = MessageBox.Show(pCaption, c25119f163043f0132cb3fee469b946a2, messageButtons, MessageBoxIcon.Question);
                }

                if (dr == DialogResult.Yes)
                {
                    //Cleanup Directory

                    try
                    {
                        // Deleting the working directory is best effort. Any failure is ignored so
                        // that exit still goes ahead.
                        Directory.Delete(c9759e01837eec3d593aea8451a942d6e, true);
                    }
                    catch
                    {
                    }

                    // Kill ends the process at once, skipping further FormClosing or FormClosed
                    // handling and any cleanup in finally blocks on other threads.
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
        /// Only matters when the checkbox is visible. Checked puts the output in the parent of the
        /// source directory and turns off the browse control. Unchecked uses a Desktop folder with
        /// a timestamp, for example "MSGFormat_0315_1422".
        /// </summary>
        void CheckDateToday_Click(object sender, EventArgs e)
        {
            int Pos1;
            string strMachineName;
            string strFileName;
            String st1;
            
            if (cdce19bd304b081d5abd8e4ff0f10ccc5.Visible == true)
            {
                if (cdce19bd304b081d5abd8e4ff0f10ccc5.Checked == true)
                {
                    Pos1 = strSourceDirectory.ToString().LastIndexOf(Path.DirectorySeparatorChar);
                    if (Pos1 != -1)
                    {
                        c8fdbd4adcd1693fc6fac9cfc9810342c.Text = strSourceDirectory.Substring(0, Pos1);
                    }
                    else
                        c8fdbd4adcd1693fc6fac9cfc9810342c.Text = strSourceDirectory;
                    ca0157c630354396c80d2634b796b85b8 = string.Empty;
                    c8da0e4955578e8f18438c2c858f02532.Enabled = false;
                }
                else
                {
                    // MMdd_HHmm has minute resolution, so two runs in the same minute get the same
                    // folder name.
                    st1 = DateTime.Now.ToString("MMdd_HHmm");
                    strMachineName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    strFileName = strMachineName + @"\MSGFormat_" + st1;
                    c8fdbd4adcd1693fc6fac9cfc9810342c.Text = strFileName;
                    ca0157c630354396c80d2634b796b85b8 = string.Empty;
                    c8da0e4955578e8f18438c2c858f02532.Enabled = true;
                }
            }
            return;
        }

        void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                // The relative path resolves against the current working directory, which may not
                // be the application folder. WaitForExit blocks the UI thread until the activation
                // tool closes, and registration is read again only after that.
                if (File.Exists("Activation.exe"))
                {
                    Process procActivation = Process.Start("Activation.exe", cf6bbbd69cfed7a25f5f250a5c0ed1d90);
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
            Process procBrowser = Process.Start(new ProcessStartInfo("https://www.product.example/"));
        }

        /// <summary>
        /// Must run on the UI thread (SetupFolders calls it through Invoke). The new node is handed
        /// back through the c9afb075050b184981f71ebaa9f9c4b36 field, not a return value, so callers
        /// read that field right after the call.
        /// </summary>
        public void Add1(System.Windows.Forms.TreeNode treeNodes, string strSource, int iImage, int yImage)
        {
            c85c665a1dc14e73a63cbb86e39ace227.Text = strSource + " is adding, please wait...";
            // The first node always goes to the tree root, ignoring treeNodes, and it is selected
            // and focused. Later nodes go under treeNodes. The node key equals its text, and
            // ContainsKey lookups depend on that.
            if (cc4d90a816022fc93ac32aa5446b09124.Nodes.Count == 0)
            {
                c9afb075050b184981f71ebaa9f9c4b36 = cc4d90a816022fc93ac32aa5446b09124.Nodes.Add(strSource, strSource, iImage, yImage);
                c9afb075050b184981f71ebaa9f9c4b36.Checked = true;
                cc4d90a816022fc93ac32aa5446b09124.SelectedNode = cc4d90a816022fc93ac32aa5446b09124.Nodes[0];
                bool Result = cc4d90a816022fc93ac32aa5446b09124.Focus();                
            }
            else
            {
                c9afb075050b184981f71ebaa9f9c4b36 = treeNodes.Nodes.Add(strSource, strSource, iImage, yImage);
                c9afb075050b184981f71ebaa9f9c4b36.Checked = true;
            }
        }

        /// <summary>
        /// Recursive tree builder for folder d. It first adds identity containers from
        /// StoreDB.sqlite, then subfolders that contain an index file. Errors at any level are
        /// swallowed, so a bad folder only cuts off its own branch.
        /// </summary>
        void SetupFolders(String d, TreeNode rt)
        {
            try
            {
                string strSource = string.Empty;
                string fullObjectFileName;
                StreamWriter sw;

                // This flag is checked at entry and in each loop, so setting it stops the whole
                // recursion.
                if (c6e3b4818b25d12174302b20c3fed2992 == true) return;

                strSource = d;

                sw = null;
                fullObjectFileName = strSource;
                try
                {
                    fullObjectFileName = strSource;
                    fullObjectFileName = fullObjectFileName + "\\StoreDB.sqlite";
                    if (File.Exists(fullObjectFileName) == true)
                    {
                        c6bb8ca0862830576716a0b450454ead6 = 1;
                        bool bResult = ConnectDB(fullObjectFileName, ref sw, "", false, fullObjectFileName, -1, -1, false, true, -1);

                        // The containers are copied first because ConnectDB, called inside the
                        // loop, refills c7791af20314b446789609554c0be3a46. Looping over that
                        // collection directly would run into the change.
                        LinkedList<StoreDBContainersTable> m_dbStoreContainersTmp = new LinkedList<StoreDBContainersTable>();
                        foreach (StoreDBContainersTable Container in c7791af20314b446789609554c0be3a46)
                        {
                            m_dbStoreContainersTmp.AddLast(Container);
                        }

                        foreach (StoreDBContainersTable Container in m_dbStoreContainersTmp)
                        {
                            try
                            {
                                // Only identity containers (no account, no node yet, non-empty
                                // folder name) get a node. Setting hItemDB makes each one get
                                // handled only once.
                                if (Container.hItemDB == null && Container.iAccountID == -1 && Container.szIdentityFolderName.Length > 0)
                                {
                                    fullObjectFileName = strSource;
                                    fullObjectFileName = fullObjectFileName + "\\" + Container.szIdentityFolderName + @"\StoreDB.sqlite";

                                    int inActiveImage = 21;
                                    String strActiveImageValue = Container.szIdentityFolderName;
                                    object objOut = cc4d90a816022fc93ac32aa5446b09124.Invoke(new Add(Add1), new object[] { rt, strActiveImageValue, inActiveImage, inActiveImage });

                                    Container.hItemDB = c9afb075050b184981f71ebaa9f9c4b36;

                                    if (File.Exists(fullObjectFileName) == true)
                                    {
                                        c6bb8ca0862830576716a0b450454ead6 = 1;
                                        bool bConnected = ConnectDB(fullObjectFileName, ref sw, "", false, fullObjectFileName, -1, -1, false, false, Container.iIdentityID);

                                        foreach (StoreDBContainersTable ChlCtnr in c7791af20314b446789609554c0be3a46)
                                        {
                                            // Links only top-level containers of this identity
                                            // that have no node yet, so a repeat pass does not add
                                            // them twice.
                                            if (ChlCtnr.iParentContainerID == -1 && ChlCtnr.iIdentityID == Container.iIdentityID && ChlCtnr.hItemDB == null)
                                            {
                                                callExpandAllNode(Container.hItemDB, -1, ChlCtnr.iAccountID, ChlCtnr.iIdentityID);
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
                string[] strDirList = Directory.GetDirectories(d, "*", SearchOption.TopDirectoryOnly);
                for (int i = 0; (i < strDirList.Length); i++)
                {
                    if (c6e3b4818b25d12174302b20c3fed2992 == true) break;

                    
                    fullObjectFileName = strDirList[i];
                    string strFolderName = string.Empty;
                    
                    int Pos1 = fullObjectFileName.ToString().LastIndexOf("\\");
                    if (Pos1 != -1)
                    {
                        strFolderName = fullObjectFileName.ToString().Substring(Pos1 + 1);
                    }
                    
                    bool charbValidFolder = true;
                    // The match is case-sensitive and anywhere in the name, so any folder whose
                    // name contains "IDX" is skipped along with its subtree.
                    if (strFolderName.Contains("IDX"))
                    {
                        charbValidFolder = false;
                    }

                    if (charbValidFolder == true)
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
                                if (c6e3b4818b25d12174302b20c3fed2992 == true) break;

                                strFileNameWithSubFolders = strFileList[cnt];

                                if (strFileNameWithSubFolders.ToLower().EndsWith("index.db") || strFileNameWithSubFolders.ToLower().EndsWith("index.dat"))
                                {
                                    bValidFileName = true;
                                    break;
                                }
                            }
                            if (bValidFileName == true)
                            {
                                TreeNode FolderAdded = null;
                                // An existing node with the same key is reused, so rescanning the
                                // same root adds no duplicates. The image is 3 for index.dat and 6
                                // for index.db.
                                if (rt.Nodes.ContainsKey(strFolderName) == false)
                                {
                                    if (strFileNameWithSubFolders.ToLower().EndsWith(@"index.dat"))
                                    {
                                        object objOut = cc4d90a816022fc93ac32aa5446b09124.Invoke(new Add(Add1), new object[] { rt, strFolderName, 3, 3 });
                                    }
                                    else
                                    {
                                        object objOut = cc4d90a816022fc93ac32aa5446b09124.Invoke(new Add(Add1), new object[] { rt, strFolderName, 6, 6 });
                                    }

                                    FolderAdded = c9afb075050b184981f71ebaa9f9c4b36;
                                }
                                else
                                {
                                    FolderAdded = rt.Nodes[strFolderName];
                                }

                                // Recurses with the node for this folder, so the tree follows the
                                // directory layout.
                                SetupFolders(fullObjectFileName, FolderAdded);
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
