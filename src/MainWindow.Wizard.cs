using System;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using Microsoft.Win32;

namespace WelneLix
{
    /// <summary>
    /// The wizard's own steps: page changes, the conversion log, the licence record, the store
    /// list of the folder tree.
    /// </summary>
    public partial class MainWindow : Form
    {
        private readonly object logLock = new object();

        /// <summary>Shows the page of the given step (0 is the first page).</summary>
        private void TabEnableDisable(int step)
        {
            if (step >= 0 && step < tabs.TabPages.Count)
                tabs.SelectedIndex = step;
        }

        #region Conversion log

        /// <summary>
        /// Appends one line to the run's log (Log.txt under reportFilePath). Trace lines go to the
        /// debug log instead. Workers call it from their threads, so writes are serialised.
        /// </summary>
        private void WriteLog(string strLine, bool bTrace = false)
        {
            if (bTrace)
            {
                LogDebugMessage(strLine);
                return;
            }
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(reportFilePath);
                    File.AppendAllText(strLogFilePath, strLine + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Licence record

        /// <summary>
        /// Reads the licence record. The maker's key check is not part of this program, so no
        /// record can be verified: the answer is always "no licence", whatever the registry holds.
        /// </summary>
        private bool UpdateLicenseDetails() => false;

        private void RefreshRegistration() => UpdateLicenseDetails();

        private bool CheckRegistration() => !LicenseEndDateExpire();

        /// <summary>True while no verified licence exists, which is always.</summary>
        private bool LicenseEndDateExpire() => true;

        /// <summary>Returns the newest Office version listed in the registry, or an empty text.</summary>
        private string GetOfficeInstalled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office", false))
                {
                    string version = string.Empty;
                    if (key != null)
                        foreach (string name in key.GetSubKeyNames())
                            if (char.IsDigit(name[0]) && string.CompareOrdinal(name, version) > 0)
                                version = name;
                    return version;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        #region Source tree

        /// <summary>
        /// Adds under node every store found in directory: store databases and index folders
        /// through SetupFolders, and each mbox or PST file with its folders. Returns the number of
        /// store files added.
        /// </summary>
        private int AddStoresUnder(string directory, TreeNode node)
        {
            int count = 0;
            try
            {
                SetupFolders(directory, node);
                SearchOption option = chkReccursive.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                foreach (string file in Directory.GetFiles(directory, "*", option))
                {
                    if (isScanCancelled)
                        break;
                    TreeNode parent = node;
                    string relative = file.Substring(directory.Length).TrimStart('\\', '/');
                    string[] parts = relative.Split('\\', '/');
                    if (!IsMboxFile(file) && !file.EndsWith(".pst", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // A store below a subfolder hangs under a node for each folder between.
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        if (parent.Nodes.ContainsKey(parts[i]))
                            parent = parent.Nodes[parts[i]];
                        else
                        {
                            folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), parent, parts[i], 0, 0);
                            parent = tnLastAdded;
                        }
                    }
                    folderTree.Invoke(new AddTreeNodeCallback(AddTreeNode), parent, parts[parts.Length - 1], 19, 20);
                    TreeNode storeNode = tnLastAdded;
                    count++;
                    if (file.EndsWith(".pst", StringComparison.OrdinalIgnoreCase))
                    {
                        using (PersonalStorage pst = PersonalStorage.FromFile(file))
                            folderTree.Invoke(new Action(() => AddPstFolders(storeNode, pst.RootFolder)));
                    }
                }
            }
            catch
            {
            }
            return count;
        }

        private void AddPstFolders(TreeNode node, FolderInfo folder)
        {
            foreach (FolderInfo sub in folder.GetSubFolders())
            {
                AddNode(sub.DisplayName, node.Nodes, sub.DisplayName, sub);
                AddPstFolders(node.Nodes[node.Nodes.Count - 1], sub);
            }
        }

        /// <summary>An mbox file starts with a "From " separator line.</summary>
        private static bool IsMboxFile(string path)
        {
            try
            {
                using (var reader = new StreamReader(path))
                {
                    string line = reader.ReadLine();
                    return line != null && line.StartsWith("From ");
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Lists one sender under the mbox node it was read from, once.</summary>
        private void PopulateItemList(string strSender, TreeNode node)
        {
            if (folderTree.InvokeRequired)
            {
                folderTree.Invoke(new MethodInvoker(() => PopulateItemList(strSender, node)));
                return;
            }
            strSender = strSender.Trim();
            if (strSender.Length > 0 && !node.Nodes.ContainsKey(strSender))
                node.Nodes.Add(strSender, strSender, 1, 1);
        }

        /// <summary>Enumerates the source folder again, as at step 3.</summary>
        private void ReloadTree()
        {
            if (bgrndWrkEnumerateFolder.IsBusy)
                return;
            folderTree.Nodes.Clear();
            bgrndWrkEnumerateFolder.RunWorkerAsync();
        }

        #endregion

        /// <summary>
        /// Moves everything in source into destination, which may lie inside source: the
        /// destination itself is passed over.
        /// </summary>
        private void MoveFolder(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            string destinationFull = Path.GetFullPath(destination);
            foreach (string dir in Directory.GetDirectories(source))
                if (!string.Equals(Path.GetFullPath(dir), destinationFull, StringComparison.OrdinalIgnoreCase))
                    Directory.Move(dir, Path.Combine(destination, Path.GetFileName(dir)));
            foreach (string file in Directory.GetFiles(source))
                File.Move(file, Path.Combine(destination, Path.GetFileName(file)));
        }
    }
}
