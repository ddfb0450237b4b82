/*
 * Runs the wizard's Next button: each click checks the step the wizard would move to next and then
 * either refuses, gathers the user's tree selections, starts a job or moves forward one step.
 * Moving to step 3 needs a source path and starts folder enumeration in the background. Reaching
 * step 4 turns the checked directories into a list of unique store paths, their tree nodes and
 * account names. From step 5 on, the button either asks whether to cancel a running job or writes
 * a log header and starts the worker picked by conversionType. Types 22 to 34 go to the
 * bgrndWrkOffice365 background worker, and the other types go to conversionThread, chosen by
 * statusText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WelneLix
{
    using ResourceStore;

    public partial class MainWindow : Form
    {
        /// <summary>
        /// Every test uses targetLabelIndex + 1, the step the click would enter. With
        /// targetLabelIndex 2 the source-path check runs, and if it passes the index becomes 3 and
        /// enumeration starts. With 3, the collection block runs and, because it does not return on
        /// success, control falls through to the increment, so the index becomes 4. With 4 or more,
        /// the step-5 block always returns, so this method never raises the index past 4.
        /// </summary>
        private void WizardNext_Click(object sender, EventArgs e)
        {
            // The path is only required on the move to step 3. When it is missing the index is
            // left unchanged.
            if ((targetLabelIndex + 1) == 3 && sourcePathTextBox.Text.Length == 0)
            {
                // The current tab's caption is changed before the warning appears. It is not
                // restored afterward.
                tabs.SelectedTab.Text = ResourceStrings.GetString(2576);
                string message = ResourceStrings.GetString(2712);
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (targetLabelIndex + 1 == 4)
            {
                // A thread that is still alive from an earlier step blocks the move to step 4. It
                // is paused only while the error box is open, then resumed, and the click ends.
                if (workerThread != null)
                {
                    if (workerThread.IsAlive == true)
                    {
                        workerThread.Suspend();
                        string applicationRunning = ResourceStrings.GetString(2805);
                        MessageBox.Show(applicationRunning, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        workerThread.Resume();
                        return;
                    }
                }

                // The action button stays disabled during the tree walk. GetCheckedDirectories
                // returns the checked paths and fills srcNode through the ref argument.
                actionButton.Enabled = false;
                List<TreeNode> srcNode = new List<TreeNode>();
                List<string> lSelectedPath = GetCheckedDirectories(folderTree.Nodes, ref srcNode);
                actionButton.Enabled = true;
                // An empty selection returns before the clears below run, so results collected on
                // an earlier pass are kept.
                if (lSelectedPath.Count <= 0)
                {
                    string message = ResourceStrings.GetString(2989);
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // These three collections are rebuilt from scratch each time the wizard passes
                // step 4, so repeated visits do not pile up entries.
                srcMboxFiles.Clear();
                srchItemDB.Clear();
                accountNames.Clear();
                strSourceDirectory = sourcePathTextBox.Text;
                ListSelectedPath = lSelectedPath;
                // Each pass turns one selected path into at most one store entry and possibly one
                // account name.
                for (int ictrSrc = 0; ictrSrc < ListSelectedPath.Count; ictrSrc++)
                {
                    string selectedPath = ListSelectedPath[ictrSrc];
                    bool backSlash = true;
                    bool storeFound = false;
                    string strSrc = selectedPath;
                    // The loop trims the candidate one backslash segment at a time. It stops at
                    // the first prefix that is an existing file, or at once if includeAllFiles is
                    // set or the 3171 marker appears. A prefix contains the marker only if the
                    // full path does, so the marker test and includeAllFiles can only succeed on
                    // the first pass, and they keep the full path. Example with nothing matching:
                    // C:\a\b\c, then C:\a\b, then C:\a, then C:, which has no backslash, so the
                    // loop ends.
                    while (backSlash == true)
                    {
                        // includeAllFiles is set from selectAllCheckBox when the wizard enters
                        // step 3.
                        if (System.IO.File.Exists(strSrc) == true || includeAllFiles == true)
                        {
                            storeFound = true;
                            break;
                        }
                        int markerIndex = strSrc.IndexOf(ResourceStrings.GetString(3171), 0, StringComparison.OrdinalIgnoreCase);
                        if (markerIndex != -1)
                        {
                            storeFound = true;
                            break;
                        }
                        // LastIndexOf finds the final separator. Substring then drops it and
                        // everything after it, so C:\a\b becomes C:\a.
                        int lastBk = strSrc.LastIndexOf('\\');
                        if (lastBk == -1)
                        {
                            // With no separator left there is nothing more to trim, and the loop
                            // ends.
                            backSlash = false;
                        }
                        else
                        {
                            strSrc = strSrc.Substring(0, lastBk);
                        }
                    }

                    // storeFound stays false only when every prefix failed both tests, and then the
                    // selection is dropped without a message.
                    if (storeFound == true)
                    {
                        // Duplicates are found by exact, case-sensitive string equality against
                        // the stores already collected. Two selections under the same store file
                        // collapse into one entry, and srchItemDB keeps the node of the first.
                        bool alreadyAdded = false;
                        for (int ictr = 0; ictr < this.srcMboxFiles.Count; ictr++)
                        {
                            if (strSrc == this.srcMboxFiles[ictr].ToString())
                            {
                                alreadyAdded = true;
                                break;
                            }
                        }
                        if (alreadyAdded == false)
                        {
                            // srcMboxFiles and srchItemDB are only ever added to together, so
                            // their indexes stay in step.
                            srcMboxFiles.Add(strSrc);
                            // srcNode[ictrSrc] assumes GetCheckedDirectories fills srcNode in the same order
                            // and count as the paths it returns.
                            srchItemDB.Add(srcNode[ictrSrc]);
                        }

                        // Account extraction also runs for duplicate stores, because it sits
                        // outside the alreadyAdded test.
                        try
                        {
                            // A store equal to the source directory itself has no relative part,
                            // so no account name is taken from it.
                            if (strSrc != strSourceDirectory)
                            {
                                // Replace removes every occurrence of the source directory plus
                                // the 3190 string, not only the leading one. What remains is
                                // treated as a path relative to the source.
                                strSrc = strSrc.Replace(strSourceDirectory + ResourceStrings.GetString(3190), "");
                                string accountName = string.Empty;
                                // The first relative segment is skipped, and the second becomes
                                // the account name. For X\Y\Z, the cut leaves Y\Z and the account
                                // is Y. For X\Y there is no second backslash, so no account is
                                // taken.
                                int folderValueIndex = strSrc.IndexOf('\\');
                                if (folderValueIndex != -1)
                                {
                                    strSrc = strSrc.Substring(folderValueIndex + 1);
                                    folderValueIndex = strSrc.IndexOf('\\');
                                    if (folderValueIndex != -1)
                                    {
                                        accountName = strSrc.Substring(0, folderValueIndex);
                                        bool alreadyListed = false;
                                        for (int ictr = 0; ictr < accountNames.Count; ictr++)
                                        {
                                            try
                                            {
                                                // A match needs the stored name to start at position
                                                // 0 and to have the same length, which makes this a
                                                // case-insensitive equality test. An exception from
                                                // one comparison is swallowed, and the loop moves on
                                                // to the next name.
                                                if (accountName.IndexOf(accountNames[ictr], 0, accountName.Length, StringComparison.OrdinalIgnoreCase) == 0 && accountNames[ictr].Length == accountName.Length)
                                                {
                                                    alreadyListed = true;
                                                    break;
                                                }
                                            }
                                            catch { }
                                        }

                                        // The name is added only when it is not already listed and
                                        // is not empty.
                                        if (!(alreadyListed == true || !(accountName.Length > 0)))
                                        {
                                            accountNames.Add(accountName);
                                        }
                                    }
                                }
                            }
                        }
                        catch {
                        }
                    }
                }
            }

            // This block handles every click from the last step. It ends by returning, so the
            // index does not advance.
            if (targetLabelIndex + 1 >= 5)
            {
                try
                {
                    // The 3193 text is the same text put on the button when a job starts, so this
                    // branch handles a click while a job is marked as running. The thread is
                    // paused during the question and resumed afterward. The answer only sets
                    // isCancelled: Yes sets it true and No sets it back to false. Nothing in this
                    // method stops the thread.
                    if (actionButton.Text == ResourceStrings.GetString(3193))
                    {
                        if (conversionThread != null)
                            conversionThread.Suspend();

                        string msg = ResourceStrings.GetString(3202);
                        DialogResult dr = MessageBox.Show(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dr == DialogResult.Yes)
                        {
                            isCancelled = true;
                        }
                        else
                        {
                            isCancelled = false;
                        }
                        if (conversionThread != null)
                            conversionThread.Resume();

                        return;
                    }

                    // strSourcePath takes the directory that was saved when the wizard passed step
                    // 4.
                    strSourcePath = strSourceDirectory;
                    // The bar's maximum is set to the number of unique stores before the zero
                    // check, so with no stores it is left at 0.
                    progressBar.Maximum = srcMboxFiles.Count;
                    if (srcMboxFiles.Count == 0)
                    {
                        string message = ResourceStrings.GetString(3265);
                        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    try
                    {
                        // When a log file from an earlier run exists, two blank lines separate it
                        // from this run's header.
                        string logFilePath = reportFilePath + ResourceStrings.GetString(3320);
                        if (System.IO.File.Exists(logFilePath))
                        {
                            WriteLog("");
                            WriteLog("");
                        }

                        // The header is the 3382 label plus the start time, placed between two
                        // 3423 lines. It is followed by one line naming the conversion type.
                        DateTime CurTime = DateTime.Now;
                        string startTime = CurTime.ToString(ResourceStrings.GetString(3349));
                        string startLine = ResourceStrings.GetString(3382) + startTime;
                        WriteLog(ResourceStrings.GetString(3423));
                        WriteLog(startLine);
                        WriteLog(ResourceStrings.GetString(3423));
                        // Each conversionType from 0 to 34 writes its own fixed line. Any other
                        // value writes nothing. A failure anywhere in the logging is swallowed, so
                        // it does not stop the run.
                        if (conversionType == 0)
                            WriteLog(ResourceStrings.GetString(3581));
                        else if (conversionType == 1)
                            WriteLog(ResourceStrings.GetString(3616));
                        else if (conversionType == 2)
                            WriteLog(ResourceStrings.GetString(3651));
                        else if (conversionType == 3)
                            WriteLog(ResourceStrings.GetString(3686));
                        else if (conversionType == 4)
                            WriteLog(ResourceStrings.GetString(3723));
                        else if (conversionType == 5)
                            WriteLog(ResourceStrings.GetString(3758));
                        else if (conversionType == 6)
                            WriteLog(ResourceStrings.GetString(3795));
                        else if (conversionType == 7)
                            WriteLog(ResourceStrings.GetString(3832));
                        else if (conversionType == 8)
                            WriteLog(ResourceStrings.GetString(3867));
                        else if (conversionType == 9)
                            WriteLog(ResourceStrings.GetString(3902));
                        else if (conversionType == 10)
                            WriteLog(ResourceStrings.GetString(3937));
                        else if (conversionType == 11)
                            WriteLog(ResourceStrings.GetString(3972));
                        else if (conversionType == 12)
                            WriteLog(ResourceStrings.GetString(4035));
                        else if (conversionType == 13)
                            WriteLog(ResourceStrings.GetString(4074));
                        else if (conversionType == 14)
                            WriteLog(ResourceStrings.GetString(4109));
                        else if (conversionType == 15)
                            WriteLog(ResourceStrings.GetString(4144));
                        else if (conversionType == 16)
                            WriteLog(ResourceStrings.GetString(4195));
                        else if (conversionType == 17)
                            WriteLog(ResourceStrings.GetString(4236));
                        else if (conversionType == 18)
                            WriteLog(ResourceStrings.GetString(4279));
                        else if (conversionType == 19)
                            WriteLog(ResourceStrings.GetString(4330));
                        else if (conversionType == 20)
                            WriteLog(ResourceStrings.GetString(4417));
                        else if (conversionType == 21)
                            WriteLog(ResourceStrings.GetString(4476));
                        else if (conversionType == 22)
                            WriteLog(ResourceStrings.GetString(4547));
                        else if (conversionType == 23)
                            WriteLog(ResourceStrings.GetString(4586));
                        else if (conversionType == 24)
                            WriteLog(ResourceStrings.GetString(4637));
                        else if (conversionType == 25)
                            WriteLog(ResourceStrings.GetString(4676));
                        else if (conversionType == 26)
                            WriteLog(ResourceStrings.GetString(4725));
                        else if (conversionType == 27)
                            WriteLog(ResourceStrings.GetString(4784));
                        else if (conversionType == 28)
                            WriteLog(ResourceStrings.GetString(4857));
                        else if (conversionType == 29)
                            WriteLog(ResourceStrings.GetString(4900));
                        else if (conversionType == 30)
                            WriteLog(ResourceStrings.GetString(4947));
                        else if (conversionType == 31)
                            WriteLog(ResourceStrings.GetString(5006));
                        else if (conversionType == 32)
                            WriteLog(ResourceStrings.GetString(5045));
                        else if (conversionType == 33)
                            WriteLog(ResourceStrings.GetString(5096));
                        else if (conversionType == 34)
                            WriteLog(ResourceStrings.GetString(5141));

                    }
                    catch { }

                    // The progress bar is updated with -1 before any output location is prepared.
                    UpdateProgressBar(-1);
                    DateTime curDate = DateTime.Now;
                    string runTimeStamp = curDate.ToString(ResourceStrings.GetString(3349));
                    // outputFolder is the desktop path plus the 3190 and 5178 strings and a
                    // timestamp. It is computed for every type, including 22 to 34, but this
                    // method does not create it.
                    outputFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    outputFolder += string.Concat(ResourceStrings.GetString(3190), ResourceStrings.GetString(5178), runTimeStamp);

                    // Types 22 to 34 run on bgrndWrkOffice365 and return before the output-folder
                    // checks below. The start time replaces destinationTextBox, and the server and
                    // password are trimmed and locked for the run.
                    if (conversionType == 22 || conversionType == 23 || conversionType == 24 || conversionType == 25 || conversionType == 26
                        || conversionType == 27 || conversionType == 28 || conversionType == 29 || conversionType == 30 || conversionType == 31
                        || conversionType == 32 || conversionType == 33 || conversionType == 34
                        )
                    {
                        // The start time uses the same 3349 format as the log header.
                        DateTime StartTime = DateTime.Now;
                        string startTimeText = StartTime.ToString(ResourceStrings.GetString(3349));
                        destinationTextBox.Text = startTimeText;
                        actionButton.Text = ResourceStrings.GetString(3193);
                        accountTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                        // Client is cleared before each background run starts.
                        Client = null;
                        try
                        {
                            accountTextBox.Text = accountTextBox.Text.Trim();
                            passwordTextBox.Text = passwordTextBox.Text.Trim();
                        }
                        catch { }
                        // RunWorkerAsync throws InvalidOperationException if the worker is still
                        // busy. The outer catch then shows that exception in a message box.
                        bgrndWrkOffice365.RunWorkerAsync();
                        return;
                    }

                    // Every type below needs a destination in destinationTextBox. If it is blank the
                    // controls are reset and nothing starts.
                    if (destinationTextBox.Text.Trim() == string.Empty)
                    {
                        string message = ResourceStrings.GetString(5281);
                        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        ResetControls();
                        return;
                    }

                    // The two statusText values select different sets of types. If statusText
                    // matches neither, nothing starts and the click still returns at the end.
                    if (statusText == ResourceStrings.GetString(5197))
                    {
                        // The destination folder is created unless it already exists or the type
                        // is 18.
                        if (!(Directory.Exists(destinationTextBox.Text) || conversionType == 18))
                        {
                            Directory.CreateDirectory(destinationTextBox.Text);
                        }

                        // There are two separate if chains. The first covers types 1 to 10 and the
                        // second types 11 to 21, so at most one thread is created. Types not
                        // listed here leave conversionThread as it was.
                        if (conversionType == 2 || conversionType == 3)
                        {
                            // Types 2, 3 and 11 all use WorkerForPst2EML.
                            conversionThread = new System.Threading.Thread(WorkerForPst2EML);
                        }
                        else if (conversionType == 1)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2OST);
                        }
                        else if (conversionType == 4)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2NSF);
                        }
                        else if (conversionType == 5)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPSt2MBOX);
                        }
                        else if (conversionType == 6 || conversionType == 7)
                        {
                            // Types 6 and 7 share one worker.
                            conversionThread = new System.Threading.Thread(WorkerForPST2PDF);
                        }
                        else if (conversionType == 8)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2IMAP);
                        }
                        else if (conversionType == 9)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForIMAPConversion);
                        }
                        else if (conversionType == 10)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2GoogleVault);
                        }

                        if (conversionType == 11)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPst2EML);
                        }
                        else if (conversionType == 12)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2HTML);
                        }
                        else if (conversionType == 13)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2MHTML);
                        }
                        else if (conversionType == 14)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2Gmail);
                        }
                        else if (conversionType == 16)
                        {
                            // The OLM timestamp uses format 5214, which is separate from the 3349
                            // format used elsewhere.
                            DateTime now = DateTime.Now;
                            string olmTimeStamp = now.ToString(ResourceStrings.GetString(5214));
                            olmOutputFile = destinationTextBox.Text;
                            // olmOutputFile is built from the folder before destinationTextBox gets its
                            // 5244 suffix. Only the suffixed folder is created here.
                            olmOutputFile = olmOutputFile + ResourceStrings.GetString(3190) + olmTimeStamp + ResourceStrings.GetString(5235);
                            destinationTextBox.Text = destinationTextBox.Text + ResourceStrings.GetString(5244);
                            Directory.CreateDirectory(destinationTextBox.Text);
                            conversionThread = new System.Threading.Thread(WorkerForPST2OLM);
                        }
                        else if (conversionType == 17)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2Lotus);
                        }
                        else if (conversionType == 18 || conversionType == 19)
                        {
                            // For CSV types the account selector is disabled and hidden along with
                            // its label.
                            accountComboBox.Enabled = false;
                            accountComboBox.Visible = false;
                            optionLabel.Visible = false;
                            // A failure to create csvRootFolder is ignored here. The File.Create
                            // call below would then throw, and the outer catch would report it.
                            if (Directory.Exists(csvRootFolder) == false)
                            {
                                try
                                {
                                    Directory.CreateDirectory(csvRootFolder);
                                }
                                catch { }
                            }
                            DateTime now = DateTime.Now;
                            string csvTimeStamp = now.ToString(ResourceStrings.GetString(3349));
                            csvOutputPath = csvRootFolder + ResourceStrings.GetString(3190) + ResourceStrings.GetString(5178) + csvTimeStamp;
                            // A file is created at the path without the 5259 suffix, and a
                            // directory at the path with it. destinationTextBox then points at the
                            // directory.
                            File.Create(csvOutputPath).Dispose();
                            csvOutputPath = csvRootFolder + ResourceStrings.GetString(3190) + ResourceStrings.GetString(5178) + csvTimeStamp + ResourceStrings.GetString(5259);
                            Directory.CreateDirectory(csvOutputPath);
                            destinationTextBox.Text = csvOutputPath;
                            conversionThread = new System.Threading.Thread(WorkerForPST2CSV);
                        }
                        else if (conversionType == 20)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2Dynamic365);
                        }
                        else if (conversionType == 21)
                        {
                            conversionThread = new System.Threading.Thread(WorkerForPST2EXWithIntune);
                        }

                        // Before a thread starts, the button switches to its running text. The
                        // close button and the account, format and authentication selectors are
                        // locked.
                        if (conversionThread != null)
                        {
                            actionButton.Text = ResourceStrings.GetString(3193);
                            closeButton.Enabled = false;
                            accountComboBox.Enabled = false;
                            formatComboBox.Enabled = false;
                            authComboBox.Enabled = false;
                            conversionThread.Start();
                        }
                    }
                    else if (statusText == ResourceStrings.GetString(5268))
                    {
                        // This mode starts a thread only for types 0 and 15.
                        if (conversionType == 0)
                            conversionThread = new System.Threading.Thread(WorkerForPstModifiedAttachments);
                        else if (conversionType == 15)
                            conversionThread = new System.Threading.Thread(ConvertMailboxes);

                        // Unlike the other mode, this branch leaves closeButton and authComboBox
                        // enabled.
                        if (conversionThread != null)
                        {
                            actionButton.Text = ResourceStrings.GetString(3193);
                            accountComboBox.Enabled = false;
                            formatComboBox.Enabled = false;
                            conversionThread.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the step-5 block is shown in full, with its stack trace, in
                    // a plain message box.
                    MessageBox.Show(ex.ToString());
                }
                return;
            }
            // The index is only reached here when no earlier branch returned, so the wizard moves
            // forward exactly one step.
            targetLabelIndex++;
            // TabEnableDisable receives the new index straight after the increment.
            TabEnableDisable(targetLabelIndex);

            // Entering step 3 resets includeAllFiles from the checkbox, clears both trees and the
            // account list, and shows the connection group and cancel button. It then starts
            // enumeration. This call is not inside a try block, so if the worker is still busy the
            // exception leaves this handler.
            if (targetLabelIndex == 3)
            {
                includeAllFiles = false;
                if (selectAllCheckBox.Checked == true)
                    includeAllFiles = true;
                isScanCancelled = false;
                if (rootNode != null)
                    rootNode.Nodes.Clear();
                if (folderTree != null)
                    folderTree.Nodes.Clear();
                accountNames.Clear();
                connectionGroupBox.Visible = true;
                cancelButton.Visible = true;
                bgrndWrkEnumerateFolder.RunWorkerAsync();
            }
        }

      
    }
}
