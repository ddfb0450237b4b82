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
        private void StopConversion_Click(System.Object sender, System.EventArgs e)
        {
            string strText;
            MessageBoxButtons messageBoxButtons;
            DialogResult dialogResult;

            if (thrStartProcess != null)
            {
                if (thrStartProcess != null)
                {
                    if (thrStartProcess.IsAlive)
                        thrStartProcess.Suspend();
                }

                strText = "Are you sure you want to stop the current conversion process?";
                messageBoxButtons = MessageBoxButtons.YesNo;
                DialogResult result = MessageBox.Show(strText, ExecutableNameWithoutExtension, messageBoxButtons, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                    isConversionCancelled = true;

                if (thrStartProcess != null)
                {
                    if (thrStartProcess.IsAlive)
                        thrStartProcess.Resume();
                }
            }
            else
            {
                strText = "Are you sure you want to stop the current conversion process?";
                messageBoxButtons = MessageBoxButtons.YesNo;
                dialogResult = MessageBox.Show(strText, ExecutableNameWithoutExtension, messageBoxButtons, MessageBoxIcon.Question);
                if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    gintCurrentPageNumber -= 1;
                    RefreshPagination(gintCurrentPageNumber);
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
            MyRootNode = new TreeNode(System.Environment.MachineName, 0, 0);
            TreeNode docNode = new TreeNode(txtCustomPath.Text, 2, 2) { Tag = txtCustomPath.Text };
            docNode.Text = txtCustomPath.Text;
            docNode.Nodes.Add("temp");
            MyRootNode.Nodes.Add(docNode);
            this.Invoke(new MethodInvoker(PopulateDirectories));
        }

        /// <summary>
        /// Method to get the list of checked directories
        /// </summary>
        private List<string> GetCheckedDirectories(TreeNodeCollection nodes, ref List<TreeNode> strSourcePaths)
        {
            List<string> arrFolderList = new List<string>();
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node.Checked)
                    {
                        var attr = default(FileAttributes);
                        if (Directory.Exists(node.FullPath))
                            attr = File.GetAttributes(node.FullPath);

                        if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                        {
                            string strTargetFolder = System.Environment.MachineName + @"\";
                            string strOriginalPath = node.FullPath.Replace(strTargetFolder, "");
                            bool blnIsValid = blnIsActiveMailBoxApplicableForUser && strOriginalPath.IndexOf(@"\Active Mailboxes\", 0, StringComparison.OrdinalIgnoreCase) != -1 ? (isCustomPathSelected) : true;
                            if (!blnIsValid)
                            {
                                arrFolderList.Add(strOriginalPath + @"\");
                            }
                            else
                            {
                                arrFolderList.Add(strOriginalPath);
                            }
                            strSourcePaths.Add(node);
                        }
                    }
                    arrFolderList.AddRange(GetCheckedDirectories(node.Nodes, ref strSourcePaths));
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
            System.Net.Security.RemoteCertificateValidationCallback temp = ServicePointManager.ServerCertificateValidationCallback;
            if (rcvc == null)
                rcvc = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            ServicePointManager.ServerCertificateValidationCallback = (System.Net.Security.RemoteCertificateValidationCallback)System.Delegate.Combine(temp, rcvc);
        }

        private void MainWindow_Shown(System.Object sender, System.EventArgs e)
        {
            string timeStamp;
            strTempDirectory = System.IO.Path.GetTempPath();
            try
            {
                DateTime localTime = DateTime.Now;
                timeStamp = localTime.ToString(@"yyyy_MM_dd_HH_mm");
                strTempDirectory = strTempDirectory + @"\" + strCompanyName + @"\" + timeStamp;
                try
                {
                    if (!Directory.Exists(strTempDirectory))
                    {
                        DirectoryInfo tempDir = Directory.CreateDirectory(strTempDirectory);
                    }
                    else
                    {
                        Directory.Delete(strTempDirectory, true);
                        DirectoryInfo tempDir = Directory.CreateDirectory(strTempDirectory);
                    }
                }
                catch
                {
                }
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
                optDefault.Checked = true;
                optPSTImport.Checked = false;
                optPSTImport.Enabled = true;
                string strProfilePath = string.Empty;
                string strProfileFilePath = strOlStoreKey;
                RegistryKey Key = null;
                try
                {
                    Key = Registry.CurrentUser.OpenSubKey(strProfileFilePath, false);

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
                if (!(Directory.Exists(strProfilePath)))
                {
                    strProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    strProfilePath += @"\Microsoft\Outlook";
                }
                if ((Directory.Exists(strProfilePath)))
                {
                    string[] arrPSTFiles = Directory.GetFiles(strProfilePath, "*.pst", SearchOption.AllDirectories);
                    if (!(arrPSTFiles.Length <= 0))
                    {
                        chkReccursive.Checked = true;
                    }
                    txtDirectory.Text = strProfilePath;
                    optDefault.Enabled = true;
                    lstFolderInfo.Clear();
                    txtCustomPath.Text = txtDirectory.Text;
                    isCustomPathSelected = false;
                    strSourceDirectory = txtDirectory.Text;
                }
                else
                {
                    optDefault.Checked = false;
                    optPSTImport.Checked = true;
                    optDefault.Enabled = false;
                    cmdSelectSource.Enabled = true;
                    cmdSelectFolders.Enabled = true;
                }
            }
            catch
            {
            }
        }
    }
}
