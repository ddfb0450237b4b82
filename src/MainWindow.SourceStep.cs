/*
 * Scans mbox files for sender names, builds a folder tree from slash-separated paths, and handles
 * the source-path controls of the main window. ScanMboxFile reads messages with
 * MboxrdStorageReader while a BinaryReader on the same stream re-reads up to 1000 raw bytes of
 * each message to find a "From:" header, then passes each comma-separated sender to
 * PopulateItemList for the given tree node. The scan shares state with the rest of the form: it
 * checks isScanCancelled between messages, tracks the node being filled in addedNodes, and calls
 * ResetControls when it ends. AddPathToTree moves itself onto the UI thread and then adds one path
 * segment per recursive call. TopMostMessageBox shows a dialog owned by a temporary topmost form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Aspose.Email.Storage.Mbox;
using Aspose.Email;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Each slash-separated segment becomes a child node keyed by its text, using image indexes
        /// 19 and 20. For example, "Inbox/Work/Old" under the root finds or adds "Inbox", recurses
        /// with "Work/Old", then with "Old", and adds that last segment only if its key is missing.
        /// A trailing slash, as in "Inbox/", ends with a recursion on an empty string, which adds a
        /// child with an empty key.
        /// </summary>
        private void AddPathToTree(System.Windows.Forms.TreeNode currentNode, string strPath)
        {
            // This is required because the treenode cannot be updated from a background thread.
            if (this.folderTree.InvokeRequired)
            {
                // Invoke runs synchronously on the UI thread, so the background caller waits until
                // the node has been added.
                this.Invoke(new AddNodeHandler(AddPathToTree), currentNode, strPath);
            }
            else
            {
                // Any exception is swallowed, so a failure partway leaves the segments added so
                // far in the tree.
                try
                {
                    while (true)
                    {
                        int intSplit = strPath.IndexOf('/');
                        if (intSplit > -1)
                        {
                            string key = strPath.Substring(0, intSplit);
                            // Drops the segment together with its slash, leaving the rest of the
                            // path for the child node.
                            strPath = strPath.Remove(0, intSplit + 1);
                            if (!(currentNode.Nodes.ContainsKey(key)))
                            {
                                // Creates the missing segment, and the recursion builds the rest
                                // of the path beneath it.
                                System.Windows.Forms.TreeNode item = currentNode.Nodes.Add(key, key, 19, 20);

                                AddPathToTree(item, strPath);
                                break;
                            }
                            else
                            {
                                int intIndex = currentNode.Nodes.IndexOfKey(key);
                                if (intIndex > -1)
                                {
                                    // An existing node is reused, so paths with a common prefix
                                    // share branches instead of duplicating them.
                                    AddPathToTree(currentNode.Nodes[intIndex], strPath);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Last segment: a key that is already present is not added again.
                            if (!(currentNode.Nodes.ContainsKey(strPath)))
                            {
                                currentNode.Nodes.Add(strPath, strPath, 19, 20);
                            }
                            break;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Plain record with public fields and no behavior.
        /// </summary>
        public class StoreAccountsTable
        {
            public int iAccountID;
            public string szUserName;
        }

        public class StoreDBContainersTable
        {
            public string szDBPath;
            public string szContainerID;
            public string szParentContainerID;
            public string szFileName;
            public string szIdentityFolderName;

            public int iContainerID;
            public int iParentContainerID;
            public int iAccountID;
            public int iIdentityID;

            public string szLabel;

            /// <summary>
            /// Keeps a reference to the tree node that goes with this container record.
            /// </summary>
            public TreeNode hItemDB; // TreeNodeDB.
        };

        public class StoreMessagesTable
        {
            public DateTime Received;
            public string strSubject;  // _txt.
            public Boolean isRead;
            public int iMessageBodyID;
        };

        /// <summary>
        /// Returns true once a "From:" header has been seen. With isAddFolders true, the scan stops
        /// at the first match, so it works as a check that the file holds mail with senders. With
        /// isAddFolders false, every message is scanned and its senders are added under ToCheck.
        /// Any exception from reading attributes or opening the file ends in the outer catch, which
        /// resets the controls and returns false.
        /// </summary>
        Boolean ScanMboxFile(TreeNode ToCheck, string FilePath, Boolean isAddFolders)
        {
            try
            {
                Boolean foundSender = false;
                Int64 offsetlocation = 0;
                int iNumberOfMails = 0;
                string strFolderName = string.Empty;

                var iLastBackslash = FilePath.LastIndexOf('\\');
                if (iLastBackslash != -1)
                    strFolderName = FilePath.Substring((iLastBackslash + 1));

                // Directories return false without being opened; a missing path throws here and
                // ends in the outer catch.
                FileAttributes attr = System.IO.File.GetAttributes(FilePath);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    return foundSender;

                // Both readers share this stream, and its position after each ReadNextMessage
                // marks where that message ends.
                var hFileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                using (hFileStream)
                {
                    BinaryReader binaryReader = new BinaryReader(hFileStream);
                    MboxrdStorageReader mboxReader = new MboxrdStorageReader(hFileStream, false);
                    // The first message is read before the loop; a null result skips the loop, and
                    // the method returns false.
                    MailMessage msg = mboxReader.ReadNextMessage();

                    if (isAddFolders == false)
                    {
                        // ToCheck is matched by reference and recorded only once. It stays in
                        // addedNodes while the scan runs, and it is taken out after a full,
                        // uncancelled pass.
                        bool ToCheckFound = false;
                        for (var x = 0; x < addedNodes.Count; x++)
                            if (ToCheck == addedNodes[x])
                            {
                                ToCheckFound = true;
                                break;
                            }
                        if (ToCheckFound == false) addedNodes.Add(ToCheck);
                    }

                    {
                        // The loop ends at the end of the file, when the reader returns null, or
                        // when isScanCancelled is set.
                        while (msg != null && isScanCancelled == false)
                        {
                            // There is the MIME type you need to look for, but this is just a quick cheat version that allows us to
                            // find the needed sender information.
                            try
                            {
                                string line = string.Empty;
                                Byte[] buffer = null;
                                // offsetlocation is where the message just read begins, and
                                // NewOffset is where it ends.
                                var NewOffset = hFileStream.Position;
                                {
                                    hFileStream.Seek(offsetlocation, SeekOrigin.Begin);
                                    // Example: if the previous message ended at byte 5000 and this
                                    // one ends at 8200, Length is 3200 and is capped to 1000, so a
                                    // "From:" header past the first 1000 bytes of a message is not
                                    // found.
                                    int Length = (int)(NewOffset - offsetlocation);
                                    if (Length > 1000) Length = 1000;

                                    buffer = binaryReader.ReadBytes(Length);
                                    // The mbox reader goes on from the end of the message, not
                                    // from the end of a capped read.
                                    hFileStream.Seek(NewOffset, SeekOrigin.Begin);

                                    // The end of this message becomes the start for the next one.
                                    offsetlocation = NewOffset;
                                    if (buffer != null)
                                    {
                                        try
                                        {
                                            // Decoding a cut buffer can split a multibyte
                                            // character at the end, which then decodes as a
                                            // replacement character.
                                            var strBuffer = Encoding.UTF8.GetString(buffer);
                                            // The match is case-sensitive and may be anywhere in
                                            // the buffer; mbox separator lines begin with "From "
                                            // plus a space, so they do not match.
                                            if (strBuffer.IndexOf("From:", 0) != -1)
                                            {
                                                foundSender = true;

                                                // Folder mode needs only one match: break leaves the
                                                // message loop at once and skips the sender parsing.
                                                if (isAddFolders) break;

                                                int fromIndex = strBuffer.IndexOf("From:", 0);
                                                // If the header line has no newline inside the
                                                // buffer, this message adds no sender.
                                                int lineEndIndex = strBuffer.IndexOf("\n", fromIndex);

                                                if (lineEndIndex != -1)
                                                {
                                                    // Takes the text from "From:" up to the newline; a
                                                    // carriage return before it is stripped below.
                                                    var strNameStr = strBuffer.Substring(fromIndex, (lineEndIndex - fromIndex));
                                                    int intNextLine = strBuffer.IndexOf("\n", lineEndIndex + 1); // Check the next line.

                                                    string strNameEmail = string.Empty;
                                                    if (intNextLine != -1)
                                                    {
                                                        // The next line starts at the newline itself. It is
                                                        // appended only when it holds a quote followed by "
                                                        // <", which is removed together with the newlines.
                                                        strNameEmail = strBuffer.Substring(lineEndIndex, (intNextLine - lineEndIndex));
                                                        if (strNameEmail.IndexOf("\" <") >= 0)
                                                        {
                                                            strNameEmail = strNameEmail.Replace("\" <", "");
                                                            strNameEmail = strNameEmail.Replace("\n", "");
                                                            strNameStr += strNameEmail;
                                                        }
                                                        else if (strNameEmail.IndexOf("\" <") >= 0)
                                                        {
                                                            strNameEmail = strNameEmail.Replace("\" <", "");
                                                            strNameEmail = strNameEmail.Replace("\n", "");
                                                            strNameStr += strNameEmail;
                                                        }
                                                    }
                                                    strNameStr = strNameStr.Replace("From:", "");
                                                    strNameStr = strNameStr.Replace("<um>", "");
                                                    strNameStr = strNameStr.Replace("\r", "");
                                                    strNameStr = strNameStr.Replace("\n", "");
                                                    strNameStr = strNameStr.Trim();

                                                    // The cleaned text is passed by reference to
                                                    // NormalizeEncodedText before it is split.
                                                    NormalizeEncodedText(ref strNameStr);

                                                    // Repopulate the from.
                                                    while (true)
                                                    {
                                                        // Example: "Ann <a@x>, Bob <b@y>" gives
                                                        // PopulateItemList("Ann <a@x>"), then " Bob <b@y>"
                                                        // with its leading space kept. A comma inside a
                                                        // display name splits that name as well.
                                                        var iLocation = strNameStr.IndexOf(',');
                                                        if (iLocation != -1)
                                                        {
                                                            var strText = strNameStr.Substring(0, iLocation);
                                                            strNameStr = strNameStr.Remove(0, iLocation + 1);
                                                            PopulateItemList(strText, ToCheck);
                                                        }
                                                        else
                                                        {
                                                            PopulateItemList(strNameStr, ToCheck);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (iNumberOfMails == 0)
                                            {
                                                // Not A Valid Mbox Format, get out.
                                                hFileStream.Close();
                                                return false;
                                            }
                                        }
                                        catch { }
                                    }

                                    // Counts every message that got this far, whether it had a
                                    // sender or not.
                                    iNumberOfMails++;
                                    // A failed read is tried once more. If that also throws, the
                                    // catch below ends the scan.
                                    try
                                    {
                                        // A second failure throws to the catch below, which sets
                                        // msg to null and ends the loop.
                                        msg = mboxReader.ReadNextMessage();
                                    }
                                    catch
                                    {
                                        msg = mboxReader.ReadNextMessage(); // Attempt A second time
                                    }
                                }
                            }
                            catch { msg = null; }
                        }

                        // Runs after every normal, cancelled or folder-mode end of the loop; the
                        // early non-mbox return skips it.
                        ResetControls();
                        hFileStream.Close();
                        mboxReader.Dispose();

                        // A cancelled scan leaves ToCheck in addedNodes.
                        if ((isScanCancelled == false) && (isAddFolders == false))
                        {
                            for (var x = 0; x < addedNodes.Count; x++)
                                if (ToCheck == addedNodes[x])
                                {
                                    addedNodes.RemoveAt(x);
                                    break;
                                }
                        }
                    }
                    return foundSender;
                }
            }
            catch
            {
                // Failures before or around the loop still reset the controls and report no
                // sender.
                ResetControls();
                return false;
            }
        }
        /// <summary>
        /// Each overload passes to the three-argument form, using an empty title and an OK button
        /// when these are not given.
        /// </summary>
        public static class TopMostMessageBox
        {
            public static DialogResult Show(string message)
            {
                return Show(message, string.Empty, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title)
            {
                return Show(message, title, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
            {
                // A 1x1 topmost form owns the dialog so that the dialog opens in front of other
                // windows; the form is disposed once the dialog closes.
                Form TopMostForm = new Form();
                TopMostForm.Size = new Size(1, 1);
                TopMostForm.StartPosition = FormStartPosition.Manual;
                System.Drawing.Rectangle rect = SystemInformation.VirtualScreen;
                // Its position is set by hand, with X taken from the virtual screen's bottom edge
                // and Y from its right edge, each plus 10 pixels.
                TopMostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
                TopMostForm.Show();
                TopMostForm.Focus();
                TopMostForm.BringToFront();
                TopMostForm.TopMost = true;
                DialogResult result = MessageBox.Show(TopMostForm, message, title, buttons);
                TopMostForm.Dispose();

                return result;
            }
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
        }

        private void CustomPathRadioChanged(object sender, EventArgs e)
        {
            try {
                if(customPathRadioButton.Checked)
                {

                            // A custom source turns on the buttons for choosing and loading a
                            // path.
                            browseButton.Enabled = true;
                            loadButton.Enabled = true;

                            // The previous path is cleared, so nothing is loaded until a new one
                            // is chosen.
                            sourcePathTextBox.Text = string.Empty;
                            strSourceDirectory = string.Empty;
                            selectAllCheckBox.Checked = true; // All Folders.
                }
            } catch { }
        }

        private void DefaultPathRadioChanged(object sender, EventArgs e)
        {
                try
                {
                    if (defaultPathRadioButton.Checked == true)
                    {
                        browseButton.Enabled = false;
                        loadButton.Enabled = false;

                        // The path text box, the source directory and the default label are kept
                        // the same.
                        sourcePathTextBox.Text = defaultPathLabel.Text;
                        useCustomSource = false;
                        strSourceDirectory = defaultPathLabel.Text;
                        selectAllCheckBox.Checked = true;     // All Folders.

                        // Searches all subfolders recursively; if the directory is missing or
                        // cannot be read, the exception is caught silently and the settings made
                        // above stay in place.
                        string[] astrSourceFiles = Directory.GetFiles(strSourceDirectory, "*", SearchOption.AllDirectories);
                        if (astrSourceFiles.Length > 0)
                            selectAllCheckBox.Checked = true; // All Folders.
                    }
                }
                catch { }
        }

        /// <summary>
        /// Matches the signature of RemoteCertificateValidationCallback and accepts a certificate
        /// only when the TLS policy check reported no errors.
        /// </summary>
        private static bool AcceptValidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private void OpenHelpLink(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens a fixed help page through the system's process start.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://blog.sautinsoft.com/2013/01/idea-of-project-email-converter-and.html"));
        }
        private void AddRootNode()
        {
            // Nodes[0] is rootNode only when the tree was empty before this call, and the next
            // line throws if that first node has no children.
            folderTree.Nodes.Add(rootNode);
            folderTree.Nodes[0].Expand();
            folderTree.Nodes[0].Nodes[0].Expand();
        }

        private void FormatSelectionChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and that value is stored as it is.
            selectedFormatIndex = authComboBox.SelectedIndex;
        }

        private void KeepSelectAllChecked(object sender, EventArgs e)
        {
            // Assigning the value the box already holds leaves its state unchanged.
            if (selectAllCheckBox.Checked)
                selectAllCheckBox.Checked = true;
        }
    }
}
