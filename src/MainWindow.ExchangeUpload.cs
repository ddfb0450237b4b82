/*
 * Both methods walk the source file list srcMboxFiles in order, choose an Exchange destination
 * folder for each file through Client, and pass the file to ReadFolderStructure: ConvertPstMail
 * uses mode 11 and ConvertMboxMail uses mode 24. For each file, the name and the path relative to
 * strSourceDirectory set the folder name and relativePath. When existingFoldersCheckBox is
 * checked, the second path segment is matched against gridAccountNames, and that mailbox is
 * impersonated and loaded into currentMailboxInfo. The form fields written per file are shared
 * with ReadFolderStructure, and srchItemDB is indexed in step with srcMboxFiles. After the loop,
 * the client is disposed, the logs are written and saved, and a summary is shown.
 */
using System;
using System.Windows.Forms;

namespace WelneLix
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Client and currentMailboxInfo must already be usable before this is called. When
        /// existingFoldersCheckBox is unchecked, nothing in this method loads a mailbox, so every
        /// file lands in the mailbox that currentMailboxInfo already points to.
        /// </summary>
        private void ConvertPstMail()
        {
            // The outer handler only sees failures outside the per-file try, such as at the
            // end-of-run steps. It shows the message and saves the logs.
            try
            {
                // saveuser outlives single iterations, so the start/stop lines are written only
                // when the impersonated address differs from the one used for the previous logged
                // file.
                string saveuser = string.Empty;
                int lastSlash = 0;
                // srchItemDB[pst_loop] is read at the end of each pass, so srchItemDB needs at
                // least as many entries as srcMboxFiles.
                for (int pst_loop = 0; pst_loop < srcMboxFiles.Count; pst_loop++)
                {
                    try
                    {
                        // Cancellation is checked only between files; a file already inside
                        // ReadFolderStructure is not interrupted here. Breaking out still runs the
                        // summary and disposal below.
                        if (isCancelled)
                        {
                            break;
                        }

                        string usel = string.Empty;
                        // usel is the text after the last backslash, for example "Inbox.pst" for
                        // "C:\src\acct\jdoe\Inbox.pst". Without a backslash, usel stays empty and
                        // currentSourceFileName keeps the previous file's name.
                        lastSlash = srcMboxFiles[pst_loop].ToString().LastIndexOf('\\');
                        if (lastSlash != -1)
                        {
                            usel = srcMboxFiles[pst_loop].ToString().Substring(lastSlash + 1);
                            currentSourceFileName = usel;
                        }

                        // By default each file gets its own folder, destination text plus "_" plus
                        // file name, for example "Archive_Inbox.pst".
                        string destfoldername = destinationTextBox.Text + "_" + usel;
                        relativePath = String.Empty;
                        // The file-name test is an ordinal, case-insensitive prefix check:
                        // "folders.mbox" passes, "MyFolders" does not. With includeAllFiles set,
                        // every file takes this branch.
                        if (includeAllFiles || usel.IndexOf("Folders", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int length = strSourceDirectory.Length;
                                string sourceFile = srcMboxFiles[pst_loop].ToString();
                                // relativePath drops the source directory and its separator, for
                                // example "acct\jdoe\Inbox.pst" under "C:\src". A path shorter
                                // than strSourceDirectory throws, and the catch below skips the
                                // file.
                                relativePath = sourceFile.Substring(length + 1);
                                // On this branch all files share one folder named exactly as the
                                // destination text, and relativePath carries the structure
                                // instead.
                                destfoldername = destinationTextBox.Text;
                                // With account folders, the first two segments are removed:
                                // "acct\jdoe\Inbox.pst" becomes "Inbox.pst". With only one
                                // separator, "acct\Inbox.pst" keeps "Inbox.pst" after the first
                                // cut.
                                if (accountFoldersCheckBox.Checked)
                                {
                                    int backslashIndex = relativePath.IndexOf('\\');
                                    if (backslashIndex != -1)
                                    {
                                        relativePath = relativePath.Substring(backslashIndex + 1);
                                        backslashIndex = relativePath.IndexOf('\\');
                                        if (backslashIndex != -1)
                                        {
                                            relativePath = relativePath.Substring(backslashIndex + 1);
                                        }

                                    }
                                    else
                                    {
                                        // A relative path with no backslash at all has no account
                                        // segment, so the file is skipped.
                                        continue;
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            
                        }



                        // exchangeDestinationFolderName is a form field, so it must be set before
                        // ReadFolderStructure runs.
                        exchangeDestinationFolderName = destfoldername;


                        // When the per-user box is unchecked, every file goes into the mailbox
                        // already loaded in currentMailboxInfo. The mailbox root is used when
                        // accountFoldersCheckBox is checked. Otherwise a folder with the chosen name is
                        // looked up and created if it is missing.
                        if (existingFoldersCheckBox.Checked == false)
                        {
                            if (accountFoldersCheckBox.Checked)
                            {
                                exchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.RootUri);
                            }
                            else
                            {
                                // Folder calls on this branch are not wrapped in their own try, so
                                // a failure reaches the per-file catch and ends the whole run.
                                Client.FolderExists(currentMailboxInfo.RootUri, destfoldername, out exchangeDestinationFolder);

                                if (exchangeDestinationFolder == null)
                                {
                                    exchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, destfoldername);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                string superuser = string.Empty;
                                // tmpuser becomes the second segment below the source directory:
                                // "acct\jdoe\Inbox.pst" gives "jdoe". With one separator it is the
                                // file name itself, and with none it is the whole relative path.
                                string tmpuser = srcMboxFiles[pst_loop].ToString();
                                tmpuser = tmpuser.Substring(strSourceDirectory.Length + 1);
                                int idxuser = tmpuser.IndexOf('\\');
                                if (idxuser != -1)
                                {
                                    tmpuser = tmpuser.Substring(idxuser + 1);
                                    idxuser = tmpuser.IndexOf('\\');
                                    if (idxuser != -1)
                                    {
                                        tmpuser = tmpuser.Substring(0, idxuser);

                                    }

                                }

                                // An empty key could match no account reliably, so the file is
                                // skipped.
                                if (tmpuser == "")
                                    continue;

                                // Account names are tried in grid order and the first match wins.
                                // gridMailboxAddresses is read at the same index, so both lists
                                // are expected to line up.
                                for (int li = 0; li < gridAccountNames.Count; li++)
                                {
                                    try
                                    {
                                        // This matches when either string starts with the other,
                                        // ignoring case. "jdoe" matches the account "jd" through
                                        // the first test and "jdoe.smith" through the second. When
                                        // the account name is shorter than tmpuser and the first
                                        // test fails, the second search throws on its count, and
                                        // the empty catch moves on to the next name.
                                        if (tmpuser.IndexOf(gridAccountNames[li], 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0 || gridAccountNames[li].IndexOf(tmpuser, 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            superuser = gridMailboxAddresses[li];
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                // "NOTFOUND" acts as a sentinel value in the address list. If
                                // nothing matched at all, superuser stays empty and the file is
                                // skipped the same way.
                                if (superuser == "NOTFOUND" || superuser == "")
                                    continue;

                                try
                                {
                                    try
                                    {
                                        // Impersonation is by SMTP address, so each value in
                                        // gridMailboxAddresses is used as an address.
                                        Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, superuser);
                                        currentDelegateMailbox = superuser;
                                    }
                                    catch (Exception ex)
                                    {
                                        // The && binds tighter than ||. The "does not exist" text
                                        // only counts when conversionType is
                                        // 25, while the permission text always counts. Any other
                                        // error waits 5 seconds first.
                                        if (ex.Message.IndexOf("You do not have the permission to impersonate the specified user.", 0) != -1 ||
                                            ex.Message.IndexOf("The user you are trying to impersonate does not exist", 0) != -1 && conversionType == 25)
                                        {
                                            ShowImpersonationError();
                                        }
                                        else
                                        {
                                            System.Threading.Thread.Sleep(5000);
                                        }
                                        // The second attempt is not guarded here, so if it also
                                        // throws, the catch further out skips the file.
                                        Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, superuser);
                                        currentDelegateMailbox = superuser;
                                    }
                                    // currentMailboxInfo is replaced per file and stays in place
                                    // after the loop. Later files and later calls see the last
                                    // impersonated mailbox.
                                    currentMailboxInfo = Client.GetMailboxInfo(superuser);
                                    // For files A, A, B in order, the start/stop pair is logged
                                    // for the first A and for B only.
                                    if (superuser != saveuser)
                                    {
                                        if (superuser.Length > 0)
                                        {
                                            try
                                            {
                                                string dtname = string.Empty;
                                                // The start line records the folder-derived key and
                                                // the stop line records the mapped address, so each
                                                // mapping appears in the log as a pair.
                                                dtname = "start " + "destdisplayname :: " + tmpuser;
                                                WriteLog(dtname);
                                                dtname = "stop " + "destdisplayname :: " + superuser;
                                                WriteLog(dtname);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        saveuser = superuser;
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure in impersonation or in GetMailboxInfo skips only
                                    // this file.
                                    continue;
                                }

                                // A failure while resolving or creating the folder skips this file
                                // through the catch below.
                                if (accountFoldersCheckBox.Checked)
                                {
                                    exchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.RootUri);
                                }
                                else
                                {
                                    Client.FolderExists(currentMailboxInfo.RootUri, destfoldername, out exchangeDestinationFolder);

                                    if (exchangeDestinationFolder == null)
                                    {
                                        exchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, destfoldername);
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }

                        }

                        // currentSourceStore is a form field that must hold the full source path
                        // before ReadFolderStructure runs.
                        currentSourceStore = srcMboxFiles[pst_loop].ToString();
                        // relativePath is empty unless the "Folders"/includeAllFiles branch filled
                        // it. srchItemDB[pst_loop] is the entry paired with this file.
                        ReadFolderStructure(11, null, "", srcMboxFiles[pst_loop].ToString(), "", exchangeDestinationFolder, null, null, null, relativePath, srchItemDB[pst_loop]);
                    }
                    catch (Exception Msg)
                    {
                        // An error that reaches this catch stops the whole run: the remaining
                        // files are not processed, and exchangeClientToDispose is not disposed.
                        System.Windows.Forms.MessageBox.Show(Msg.Message);
                        SaveMigrationLogs();
                        return;
                    }
                    
                }

                // Disposal happens only on the normal path, after the loop has finished or been
                // cancelled.
                if (!(exchangeClientToDispose == null)) exchangeClientToDispose.Dispose();

                string summary;
                // The heading depends only on isCancelled, not on how many files succeeded or were
                // skipped.
                if (isCancelled) summary = "Synchroniztion complete.\n"; else summary = "Migration complete.\n";
                string mbox = destinationTextBox.Text.Trim();
                // With account folders, the files went to each mailbox's root, so no single
                // destination name is reported.
                if (accountFoldersCheckBox.Checked) mbox = string.Empty;
                summary = summary + "Destination mailbox : " + mbox;

                try
                {
                    string logLine = " :: MIGRATION FINISHED :: " + mbox;
                    WriteLog(logLine);
                    // The log text is chosen by isCancelled, in the same way as the summary
                    // heading.
                    if (isCancelled)
                    {
                        logLine = "Synchroniztion sucessful....";
                        WriteLog(logLine);
                    }
                    else
                    {
                        logLine = "Synchroniztion was not completed on older messages....";
                        WriteLog(logLine);
                    }

                }
                catch
                {
                }

                // The logs are saved before the modal boxes, so they are on disk while the user
                // reads the summary.
                SaveMigrationLogs();
                MainWindow.TopMostMessageBox.Show(summary, caption);

                // The second box appears only when showExtraMessage is set. Either way, the status
                // file check below still runs.
                if (showExtraMessage)
                {
                    summary = "Hi, the sfmailrootbinimp is done with the synchronization!" +
                           "\n\nClick OK to see the migration status log.";


                    DialogResult dr = MainWindow.TopMostMessageBox.Show(summary, caption);
                }
                // The status log opens only if it exists in the reportFilePath directory.
                string statusfile = reportFilePath + "\\statusfile.txt";

                // Notepad is started as a separate process, and this method does not wait for it.
                if (System.IO.File.Exists(statusfile))
                    System.Diagnostics.Process.Start("NOTEPAD.EXE", statusfile);

            }
            catch (Exception Msg)
            {

                DialogResult dr;

                // The method returns normally after this, so the caller gets no sign of the
                // failure beyond the box and the saved logs.
                dr = System.Windows.Forms.MessageBox.Show(Msg.Message);
                SaveMigrationLogs();
            }



        }


        /// <summary>
        /// This works the same way as ConvertPstMail for mbox files, passing mode 24 to the reader.
        /// One difference: a failed impersonation skips the file without a retry or wait.
        /// </summary>
        private void ConvertMboxMail()
        {




            // The file loop, the path rules, the account matching and the end-of-run steps mirror
            // ConvertPstMail. The per-file catch again stops the run on the first unhandled error.
            try
            {
                string saveuser = string.Empty;
                int lastSlash = 0;
                for (int pst_loop = 0; pst_loop < srcMboxFiles.Count; pst_loop++)
                {
                    try
                    {

                        // Checked once per file, so cancellation takes effect at the next file
                        // boundary.
                        if (isCancelled)
                        {
                            break;
                        }

                        string usel = string.Empty;
                        lastSlash = srcMboxFiles[pst_loop].ToString().LastIndexOf('\\');
                        if (lastSlash != -1)
                        {
                            usel = srcMboxFiles[pst_loop].ToString().Substring(lastSlash + 1);
                            currentSourceFileName = usel;
                        }

                        string destfoldername = destinationTextBox.Text + "_" + usel;
                        relativePath = String.Empty;
                        // Only names starting with "Folders" (any case), or every name with
                        // includeAllFiles, get a relative path and the shared folder name.
                        if (includeAllFiles || usel.IndexOf("Folders", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // relativeStart skips the source directory and its trailing
                                // separator, for example "C:\src" plus one character.
                                int relativeStart = strSourceDirectory.Length + 1;
                                string sourceFile = srcMboxFiles[pst_loop].ToString();
                                relativePath = sourceFile.Substring(relativeStart);
                                destfoldername = destinationTextBox.Text;
                                // Two leading segments are removed, and a path with no separator
                                // skips the file, as in ConvertPstMail.
                                if (accountFoldersCheckBox.Checked)
                                {

                                    int backslashIndex = relativePath.IndexOf('\\');
                                    if (backslashIndex != -1)
                                    {
                                        relativePath = relativePath.Substring(backslashIndex + 1);
                                        backslashIndex = relativePath.IndexOf('\\');
                                        if (backslashIndex != -1)
                                        {
                                            relativePath = relativePath.Substring(backslashIndex + 1);

                                        }

                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            
                        }


                        // This is set before any Exchange call, so the field holds the name even
                        // if the folder lookup later fails.
                        exchangeDestinationFolderName = destfoldername;


                        // When unchecked, currentMailboxInfo is used as already loaded. Folder
                        // errors here are not caught per file and end the run through the catch
                        // below.
                        if (existingFoldersCheckBox.Checked == false)
                        {
                            if (accountFoldersCheckBox.Checked)
                            {
                                exchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.RootUri);
                            }
                            else
                            {
                                Client.FolderExists(currentMailboxInfo.RootUri, destfoldername, out exchangeDestinationFolder);

                                if (exchangeDestinationFolder == null)
                                {
                                    exchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, destfoldername);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                string superuser = string.Empty;
                                string tmpuser = srcMboxFiles[pst_loop].ToString();
                                // The user key is again the second segment under the source
                                // directory. A path shorter than the directory throws and, through
                                // the catch below, skips the file.
                                tmpuser = tmpuser.Substring(strSourceDirectory.Length + 1);
                                int idxuser = tmpuser.IndexOf('\\');
                                if (idxuser != -1)
                                {
                                    tmpuser = tmpuser.Substring(idxuser + 1);
                                    idxuser = tmpuser.IndexOf('\\');
                                    if (idxuser != -1)
                                    {
                                        tmpuser = tmpuser.Substring(0, idxuser);

                                    }

                                }

                                if (tmpuser == "")
                                    continue;

                                // Here too the grid is searched in order, with the first prefix
                                // match in either direction winning.
                                for (int li = 0; li < gridAccountNames.Count; li++)
                                {
                                    try
                                    {
                                        if (tmpuser.IndexOf(gridAccountNames[li], 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0 || gridAccountNames[li].IndexOf(tmpuser, 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            superuser = gridMailboxAddresses[li];
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }


                                }
                                // A grid entry whose address is "NOTFOUND" is treated the same as
                                // no match, and the file is skipped.
                                if (superuser == "NOTFOUND" || superuser == "")
                                    continue;

                                try
                                {
                                    try
                                    {
                                        // Unlike in ConvertPstMail there is no retry: a failed
                                        // impersonation skips the file.
                                        Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, superuser);
                                    }
                                    catch (Exception)
                                    {
                                        continue;
                                    }
                                    // Unlike ConvertPstMail, currentDelegateMailbox is not updated
                                    // here; only currentMailboxInfo follows the impersonated user.
                                    currentMailboxInfo = Client.GetMailboxInfo(superuser);
                                    // saveuser keeps the last logged address across files, so
                                    // repeats of the same address write no new start/stop lines.
                                    if (superuser != saveuser)
                                    {
                                        if (superuser.Length > 0)
                                        {
                                            try
                                            {
                                                string dtname = string.Empty;
                                                dtname = "start " + "destdisplayname :: " + tmpuser;
                                                WriteLog(dtname);
                                                dtname = "stop " + "destdisplayname :: " + superuser;
                                                WriteLog(dtname);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        saveuser = superuser;
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                // This runs after the impersonation, so the root or the named
                                // folder is looked up in the impersonated mailbox.
                                if (accountFoldersCheckBox.Checked)
                                {
                                    exchangeDestinationFolder = Client.GetFolderInfo(currentMailboxInfo.RootUri);

                                }
                                else
                                {
                                    Client.FolderExists(currentMailboxInfo.RootUri, destfoldername, out exchangeDestinationFolder);

                                    if (exchangeDestinationFolder == null)
                                    {
                                        exchangeDestinationFolder = Client.CreateFolder(currentMailboxInfo.RootUri, destfoldername);
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        currentSourceStore = srcMboxFiles[pst_loop].ToString();
                        // Mode 24 is passed to ReadFolderStructure, along with the srchItemDB
                        // entry at the same index as the source file.
                        ReadFolderStructure(24, null, "", srcMboxFiles[pst_loop].ToString(), "", exchangeDestinationFolder, null, null, null, relativePath, srchItemDB[pst_loop]);
                    }
                    catch (Exception Msg)
                    {
                        // The run stops at the first error that reaches here, without disposing
                        // the client or showing the summary.
                        DialogResult dr = System.Windows.Forms.MessageBox.Show(Msg.Message);
                        SaveMigrationLogs();
                        return;
                    }

                }

                // Reached after normal completion or after cancellation.
                if (!(exchangeClientToDispose == null)) exchangeClientToDispose.Dispose();
                string summary;
                if (isCancelled) summary = "Synchroniztion complete.\n"; else summary = "Migration complete.\n";
                DialogResult dr5;
                string mbox = destinationTextBox.Text.Trim();
                // An empty mailbox name in the summary means per-account roots were used.
                if (accountFoldersCheckBox.Checked) mbox = string.Empty;
                summary = summary + "Destination mailbox : " + mbox;


                try
                {
                    string logLine = " :: MIGRATION FINISHED :: " + mbox;
                    WriteLog(logLine);
                    if (isCancelled)
                    {
                        logLine = "Synchroniztion sucessful....";
                        WriteLog(logLine);
                    }
                    else
                    {
                        logLine = "Synchroniztion was not completed on older messages....";
                        WriteLog(logLine);
                    }

                }
                catch
                {
                }

                SaveMigrationLogs();
                // The logs are already saved at this point, so closing this box has no effect on
                // them.
                dr5 = MainWindow.TopMostMessageBox.Show(summary, caption);

                if (showExtraMessage)
                {
                    string message = "Hi, the sfmailrootbinimp is done with the synchronization!" +
                           "\n\nClick OK to see the migration status log.";


                    DialogResult dr = MainWindow.TopMostMessageBox.Show(message, caption);
                }
                // The status file is expected directly under reportFilePath.
                string statusfile = reportFilePath + "\\statusfile.txt";

                if (System.IO.File.Exists(statusfile))
                {
                    System.Diagnostics.Process.Start("NOTEPAD.EXE", statusfile);
                }

            }
            catch (Exception Msg)
            {
                // Failures outside the per-file loop end up here and only show the message and
                // save the logs.
                DialogResult dr = System.Windows.Forms.MessageBox.Show(Msg.Message);

                SaveMigrationLogs();
            }


        }

    }
}
