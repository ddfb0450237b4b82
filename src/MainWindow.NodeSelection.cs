/*
 * Handles a tree selection by rebuilding the selected node's path from its ancestors and finding
 * the first prefix of that path that exists as a file. If the selected node is that file itself
 * and has no child nodes, or is one of the nodes in addedNodes, any running worker thread is
 * aborted and ScanMboxFile checks the node. On success, a new background thread loads it through
 * LoadFolderClosure while the connection group box and cancel button are shown. Otherwise the
 * names below the file are joined into fileName and currentPath is updated; any exception is
 * swallowed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        #region + Buttons Actions +

        private void OnNodeSelected()
        {
            string fileName = string.Empty;

            try
            {
                List<string> pathItems = new List<string>();

                // Nothing is done until currentPath has been set; an empty value returns at once.
                if (currentPath != string.Empty)
                {
                    FolderNameHolder folderHolder = new FolderNameHolder();
                    fileName = String.Empty;
                    pathItems.Clear();

                    // pathItems is filled from the leaf up to the root, so index 0 is always the
                    // selected node.
                    pathItems.Add(folderTree.SelectedNode.Name);

                    TreeNode parNode = folderTree.SelectedNode.Parent;

                    while (parNode != null)
                    {
                        // The node named after the machine is skipped so it never becomes a path
                        // segment.
                        if (parNode.Name != Environment.MachineName) pathItems.Add(parNode.Name);
                        parNode = parNode.Parent;
                    }

                    string folderPath = string.Empty;
                    folderHolder.FolderName = string.Empty;

                    bool isFileFound = false;

                    int pathSearchIndex = 0;
                    string pathItem = string.Empty;

                    // Joins names from the root down with backslashes and stops at the first
                    // prefix that exists as a file. For example, items [Inbox, mail.mbox, D:] give
                    // "D:\mail.mbox" at i = 1, so pathSearchIndex is 0 and Inbox lies below the
                    // file.
                    for (int i = pathItems.Count - 1; i >= 0; i--)
                    {
                        pathItem = pathItems[i];
                        folderPath = folderPath + pathItem;

                        if (File.Exists(folderPath))
                        {
                            pathSearchIndex = (i - 1);
                            isFileFound = true;

                            folderHolder.FolderName = folderPath;

                            break;
                        }

                        if (i != 0) folderPath = folderPath + @"\";
                    }

                    int nodeCount = folderTree.SelectedNode.GetNodeCount(true);
                    bool isAddedNode = false;

                    for (int i = 0; i < addedNodes.Count; i++)
                    {
                        if (folderTree.SelectedNode == addedNodes[i])
                        {
                            isAddedNode = true;
                            break;
                        }
                    }

                    // A pathSearchIndex of -1 with a found file means the file was matched at i =
                    // 0, so the selected node is the file itself.
                    if ((pathSearchIndex == -1 && isFileFound == true && nodeCount <= 0) || isAddedNode == true)
                    {
                        if (workerThread != null)
                        {
                            if (workerThread.IsAlive)
                            {
                                // Only one load thread is kept: a still-running one is aborted
                                // before the new scan.
                                workerThread.Abort();
                            }
                        }

                        bool folderCheck = ScanMboxFile(folderTree.SelectedNode, folderHolder.FolderName, true);

                        if (folderCheck)
                        {
                            LoadFolderClosure p_objTreeLoad = new LoadFolderClosure();
                            p_objTreeLoad.Folder = folderHolder;
                            p_objTreeLoad.Window = this;

                            connectionGroupBox.Visible = true;
                            cancelButton.Visible = true;
                            p_objTreeLoad.Node = folderTree.SelectedNode;
                            workerThread = new Thread(new ThreadStart(p_objTreeLoad.InvokeLoad));
                            workerThread.Start();

                            // Returning here leaves currentPath unchanged while the thread loads.
                            return;
                        }
                    }

                    fileName = string.Empty;
                    // Joins the names below the file, from the root side down; in the example
                    // above this gives "Inbox".
                    if (isFileFound == true && pathSearchIndex >= 0)
                    {
                        for (int i = pathSearchIndex; i >= 0; i--)
                        {
                            fileName += pathItems[i];
                            if (i != 0) fileName += @"\";
                        }
                    }

                    if (folderHolder.FolderName.Length > 0) currentPath = folderHolder.FolderName;
                    currentPath = folderPath;
                    folderPath = folderPath.Replace(currentPath, string.Empty);
                }
                else
                {
                    return;
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
