/*
 * Handles the main window's start-up, stop and close actions: on first show it creates a
 * per-minute temp folder, runs the license, Office and certificate setup, then picks a default
 * source folder from the registry profile path or the local Outlook folder, else switches to
 * custom-source mode. The stop button pauses any running conversion thread while asking the user,
 * and sets isCancelled on Yes. With no thread running, it steps the tab index back instead.
 * GetMainDirectory builds the folder tree's root and marshals it to the UI thread, and
 * GetCheckedDirectories walks that tree to gather the checked entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Conversion stops only when the worker reads isCancelled; this handler does not end the
        /// thread itself.
        /// </summary>
        private void StopConversion_Click(System.Object sender, System.EventArgs e)
        {
            string strText;
            DialogResult dialogResult;

            if (conversionThread != null)
            {
                if (conversionThread != null)
                {
                    // The worker is suspended so it makes no progress while the confirmation
                    // dialog is open, and it is resumed afterwards whatever the answer.
                    if (conversionThread.IsAlive)
                        conversionThread.Suspend();
                }

                strText = "Are you sure you want to stop the current conversion process?";
                DialogResult result = MessageBox.Show(strText, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                    isCancelled = true;

                if (conversionThread != null)
                {
                    if (conversionThread.IsAlive)
                        conversionThread.Resume();
                }
            }
            else
            {
                strText = "Are you sure you want to stop the current conversion process?";
                dialogResult = MessageBox.Show(strText, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    // With no thread running, a confirmed stop moves back one tab and lets
                    // TabEnableDisable set which tabs are usable.
                    targetLabelIndex -= 1;
                    TabEnableDisable(targetLabelIndex);
                }
            }
        }

        private void OpenLogFile(System.Object sender, System.EventArgs e)
        {
            Process.Start(new ProcessStartInfo(strLogFilePath));
        }

        /// <summary>
        /// Builds the root node for the source directory and populates the tree
        /// </summary>
        private void GetMainDirectory()
        {
            // The root is labelled with the machine name, so every child's FullPath starts with
            // "MachineName\", which GetCheckedDirectories later strips.
            rootNode = new TreeNode(System.Environment.MachineName, 0, 0);
            TreeNode docNode = new TreeNode(sourcePathTextBox.Text, 2, 2) { Tag = sourcePathTextBox.Text };
            docNode.Text = sourcePathTextBox.Text;
            // The placeholder child makes the source node show as expandable before its real
            // contents are added.
            docNode.Nodes.Add("temp");
            rootNode.Nodes.Add(docNode);
            // Invoke runs AddRootNode on the thread that owns the form, so this method can be
            // called from a worker thread.
            this.Invoke(new MethodInvoker(AddRootNode));
        }

        /// <summary>
        /// Method to get the list of checked directories
        /// </summary>
        private List<string> GetCheckedDirectories(TreeNodeCollection nodes, ref List<TreeNode> checkedNodes)
        {
            List<string> arrFolderList = new List<string>();
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node.Checked)
                    {
                        var attr = default(FileAttributes);
                        // attr stays empty (no flags) unless FullPath is an existing directory, so
                        // only nodes that resolve to a real directory are skipped below.
                        if (Directory.Exists(node.FullPath))
                            attr = File.GetAttributes(node.FullPath);

                        if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                        {
                            string strTargetFolder = System.Environment.MachineName + @"\";
                            string strOriginalPath = node.FullPath.Replace(strTargetFolder, "");
                            // The ternary binds after &&: blnIsValid is false only when the Active
                            // Mailboxes flag is on, the path contains "\Active Mailboxes\", and
                            // useCustomSource is false. Only then is a trailing backslash added.
                            // For example, with prefix "PC1\", "PC1\X\Active Mailboxes\Y" becomes
                            // "X\Active Mailboxes\Y\".
                            bool blnIsValid = blnIsActiveMailBoxApplicableForUser && strOriginalPath.IndexOf(@"\Active Mailboxes\", 0, StringComparison.OrdinalIgnoreCase) != -1 ? (useCustomSource) : true;
                            if (!blnIsValid)
                            {
                                arrFolderList.Add(strOriginalPath + @"\");
                            }
                            else
                            {
                                arrFolderList.Add(strOriginalPath);
                            }
                            // checkedNodes is filled in the same order as the returned list, so
                            // the two lists match index for index.
                            checkedNodes.Add(node);
                        }
                    }
                    arrFolderList.AddRange(GetCheckedDirectories(node.Nodes, ref checkedNodes));
                }
            }
            return arrFolderList;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void MainWindow_FormClosing(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// BypassCertificateError
        /// </summary>
        public static void BypassCertificateError()
        {
            System.Net.Security.RemoteCertificateValidationCallback currentCallback = ServicePointManager.ServerCertificateValidationCallback;
            if (acceptValidCertificateCallback == null)
                acceptValidCertificateCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptValidCertificate);
            ServicePointManager.ServerCertificateValidationCallback = (System.Net.Security.RemoteCertificateValidationCallback)System.Delegate.Combine(currentCallback, acceptValidCertificateCallback);
        }

        private void MainWindow_Shown(System.Object sender, System.EventArgs e)
        {
            string timeStamp;
            strTempDirectory = System.IO.Path.GetTempPath();
            try
            {
                DateTime localTime = DateTime.Now;
                // Minute precision means two launches within the same minute share one folder, and
                // the second launch deletes the first one's contents.
                timeStamp = localTime.ToString(@"yyyy_MM_dd_HH_mm");
                strTempDirectory = strTempDirectory + @"\" + strCompanyName + @"\" + timeStamp;
                try
                {
                    if (!Directory.Exists(strTempDirectory))
                    {
                        Directory.CreateDirectory(strTempDirectory);
                    }
                    else
                    {
                        // An existing folder is cleared by deleting it recursively and creating it
                        // again, so each session starts empty.
                        Directory.Delete(strTempDirectory, true);
                        Directory.CreateDirectory(strTempDirectory);
                    }
                }
                catch
                {
                }
                // The trailing separator lets later code append file names directly. It is skipped
                // if the outer try throws first.
                strTempDirectory = strTempDirectory + @"\";
            }
            catch
            {
            }
            bool blnLog = UpdateLicenseDetails();

            // Get microsoft office version
            GetOfficeInstalled();
            BypassCertificateError();
            try
            {
                chkReccursive.Checked = true;
                defaultPathRadioButton.Checked = true;
                customPathRadioButton.Checked = false;
                customPathRadioButton.Enabled = true;
                string strProfilePath = string.Empty;
                RegistryKey Key = null;
                try
                {
                    // The value is read without write access. Any registry failure leaves
                    // strProfilePath empty, which leads to the fallback below.
                    Key = Registry.CurrentUser.OpenSubKey(profileListKey, false);

                    if (Key != null)
                    {
                        try
                        {
                            object objPathDataValue = Key.GetValue("ProfileImagePath");
                            if (objPathDataValue != null && objPathDataValue.ToString() != "")
                            {
                                strProfilePath = objPathDataValue.ToString();
                            }
                        }
                        catch
                        {
                        }
                        Key.Close();
                    }

                }
                catch
                {
                }
                // An empty or missing profile path falls back to
                // "%LocalAppData%\Microsoft\Outlook".
                if (!(Directory.Exists(strProfilePath)))
                {
                    strProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    strProfilePath += @"\Microsoft\Outlook";
                }
                if ((Directory.Exists(strProfilePath)))
                {
                    // The whole subtree is searched for PST files. Finding any only re-checks the
                    // recursive box, which was already set above.
                    string[] arrPSTFiles = Directory.GetFiles(strProfilePath, "*.pst", SearchOption.AllDirectories);
                    if (!(arrPSTFiles.Length <= 0))
                    {
                        chkReccursive.Checked = true;
                    }
                    defaultPathLabel.Text = strProfilePath;
                    defaultPathRadioButton.Enabled = true;
                    lstFolderInfo.Clear();
                    sourcePathTextBox.Text = defaultPathLabel.Text;
                    // Default mode copies the same path into the label, text box and
                    // strSourceDirectory so they agree.
                    useCustomSource = false;
                    strSourceDirectory = defaultPathLabel.Text;
                }
                else
                {
                    // With no usable default folder, the form switches to custom mode and enables
                    // browsing and loading.
                    defaultPathRadioButton.Checked = false;
                    customPathRadioButton.Checked = true;
                    defaultPathRadioButton.Enabled = false;
                    browseButton.Enabled = true;
                    loadButton.Enabled = true;
                }
            }
            catch
            {
            }
        }
    }
}
