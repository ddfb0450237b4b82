using System;
using System.Windows.Forms;

namespace WelneLix
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Migrates each personal-store file in srcMboxFiles into Exchange, one file per pass. Any
        /// exception that escapes a pass shows its message, saves the migration logs and ends the
        /// whole run, so later files are not attempted.
        /// </summary>
        private void ConvertPstMail()
        {
            try
            {
                string saveuser = string.Empty;
                int i1 = 0;
                for (int pst_loop = 0; pst_loop < srcMboxFiles.Count; pst_loop++)
                {
                    try
                    {
                        // This flag is checked before each file, so setting it stops the run
                        // between files and never in the middle of one. It also picks the
                        // "Synchroniztion" wording of the closing notice and log lines.
                        if (c04bab1e3ef40a2429bde80fb14fbd41c)
                        {
                            break;
                        }

                        string usel = string.Empty;
                        // usel becomes the file name after the last backslash. For a path with no
                        // backslash it stays empty, and destfoldername then ends in a bare
                        // underscore.
                        i1 = srcMboxFiles[pst_loop].ToString().LastIndexOf('\\');
                        if (i1 != -1)
                        {
                            usel = srcMboxFiles[pst_loop].ToString().Substring(i1 + 1);
                            c12b594439d42dd054724927a09cd8814 = usel;
                        }

                        // The default destination folder is the text of the mailbox box, an
                        // underscore and the file name. For example, a box holding "jsmith" and a
                        // file "archive.pst" give "jsmith_archive.pst".
                        string destfoldername = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString() + "_" + usel;
                        ce759e623d00b318b74053b885a90eb56 = String.Empty;
                        // Folder-tree mode applies when the flag is set or when the file name
                        // starts with "Folders", compared case-insensitively. It keeps the path
                        // relative to the source directory and drops the file-name suffix from the
                        // destination folder.
                        if (cb6f0a15932f22e4e4c1bb6ce0433bb1e || usel.IndexOf("Folders", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int i13 = strSourceDirectory.Length;
                                string usel1 = srcMboxFiles[pst_loop].ToString();
                                // This assumes the file path starts with strSourceDirectory
                                // followed by one separator. For example, "C:\src" and
                                // "C:\src\a\b\x.pst" leave "a\b\x.pst". A shorter path throws here
                                // and the catch below skips the file.
                                ce759e623d00b318b74053b885a90eb56 = usel1.Substring(i13 + 1);
                                destfoldername = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString();
                                // When this box is checked, the first two segments of the relative
                                // path are removed, so "a\b\x.pst" becomes "x.pst". A path with no
                                // backslash at all is skipped.
                                if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
                                {
                                    int i14 = ce759e623d00b318b74053b885a90eb56.IndexOf('\\');
                                    if (i14 != -1)
                                    {
                                        ce759e623d00b318b74053b885a90eb56 = ce759e623d00b318b74053b885a90eb56.Substring(i14 + 1);
                                        i14 = ce759e623d00b318b74053b885a90eb56.IndexOf('\\');
                                        if (i14 != -1)
                                        {
                                            ce759e623d00b318b74053b885a90eb56 = ce759e623d00b318b74053b885a90eb56.Substring(i14 + 1);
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



                        // The chosen folder name is stored on the form before any Exchange call.
                        c66c18abcfe532c71793e8666d6a478eb = destfoldername;


                        // When the per-user box is unchecked, every file goes into the mailbox
                        // already loaded in c2551427e3940aeeda4e7b72a42dccf09. The mailbox root is
                        // used when c97b... is checked. Otherwise a folder with the chosen name is
                        // looked up and created if it is missing.
                        if (c67e92cba6c0972ba6b185d457223bef8.Checked == false)
                        {
                            if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
                            {
                                ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.GetFolderInfo(c2551427e3940aeeda4e7b72a42dccf09.RootUri);
                            }
                            else
                            {
                                Client.FolderExists(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername, out ccd7b2b2ae9ae1f3c037bc3a921b9464d);

                                if (ccd7b2b2ae9ae1f3c037bc3a921b9464d == null)
                                {
                                    ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.CreateFolder(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // The user key is the second path segment under the source
                                // directory. For example, "C:\src\grp\jdoe\x.pst" gives "jdoe".
                                // With only one segment below the directory, that segment stays
                                // whole, file name included.
                                string superuser = string.Empty;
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

                                // A file with no user key is skipped without any log entry.
                                if (tmpuser == "")
                                    continue;

                                // Matching is a case-insensitive prefix test in either direction,
                                // and the first hit wins. The name list and the address list are
                                // read with the same index, so they must stay aligned. A failing
                                // entry is ignored and the loop goes on.
                                for (int li = 0; li < cdfa65a9b7a053db80633815a3081932c.Count; li++)
                                {
                                    try
                                    {
                                        if (tmpuser.IndexOf(cdfa65a9b7a053db80633815a3081932c[li], 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0 || cdfa65a9b7a053db80633815a3081932c[li].IndexOf(tmpuser, 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            superuser = cc182d4f5b2ab4556daa867da68b790f0[li];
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
                                        Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, superuser);
                                        cc221bc3d788cc530bacbcd15de953c5d = superuser;
                                    }
                                    catch (Exception ex)
                                    {
                                        // The && binds tighter than ||. The "does not exist" text
                                        // only counts when c6c296a97cfa039092061f6d0129f78e5 is
                                        // 25, while the permission text always counts. Any other
                                        // error waits 5 seconds first.
                                        if (ex.Message.IndexOf("You do not have the permission to impersonate the specified user.", 0) != -1 ||
                                            ex.Message.IndexOf("The user you are trying to impersonate does not exist", 0) != -1 && c6c296a97cfa039092061f6d0129f78e5 == 25)
                                        {
                                            ShowImpersonationError();
                                        }
                                        else
                                        {
                                            System.Threading.Thread.Sleep(5000);
                                        }
                                        // There is exactly one retry. If it throws, the outer
                                        // catch skips this file.
                                        Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, superuser);
                                        cc221bc3d788cc530bacbcd15de953c5d = superuser;
                                    }
                                    // The mailbox info is replaced with the impersonated user's
                                    // mailbox, so the folder lookup below and later files in the
                                    // run target that mailbox.
                                    c2551427e3940aeeda4e7b72a42dccf09 = Client.GetMailboxInfo(superuser);
                                    string ss = superuser;
                                    // The start and stop log pair is written only when the
                                    // resolved address differs from the previous file's.
                                    // Consecutive files for the same user therefore log once.
                                    if (ss != saveuser)
                                    {
                                        if (ss.Length > 0)
                                        {
                                            try
                                            {
                                                string dtname = string.Empty;
                                                dtname = "start " + "destdisplayname :: " + tmpuser;
                                                writeloginfo(dtname);
                                                dtname = "stop " + "destdisplayname :: " + ss;
                                                writeloginfo(dtname);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        saveuser = ss;
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                // A failure while resolving or creating the folder skips this file
                                // through the catch below.
                                if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
                                {
                                    ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.GetFolderInfo(c2551427e3940aeeda4e7b72a42dccf09.RootUri);
                                }
                                else
                                {
                                    Client.FolderExists(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername, out ccd7b2b2ae9ae1f3c037bc3a921b9464d);

                                    if (ccd7b2b2ae9ae1f3c037bc3a921b9464d == null)
                                    {
                                        ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.CreateFolder(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername);
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }

                        }

                        // The current source path is kept on the form before the tree copy reads
                        // it.
                        ca5bdfb6645dc5d7d0d7791d27d584286 = srcMboxFiles[pst_loop].ToString();
                        // Mode 11 selects the personal-store reader. srchItemDB is indexed in step
                        // with srcMboxFiles, so both lists must have the same length and order.
                        ReadFolderStructure(11, null, "", srcMboxFiles[pst_loop].ToString(), "", ccd7b2b2ae9ae1f3c037bc3a921b9464d, null, null, null, ce759e623d00b318b74053b885a90eb56, srchItemDB[pst_loop]);
                    }
                    catch (Exception Msg)
                    {
                        System.Windows.Forms.MessageBox.Show(Msg.Message);
                        SaveMigrationLogs();
                        return;
                    }
                    
                }

                // This disposes the object once, after all files are done, whether the loop
                // finished or was stopped.
                if (!(c2fc1d209dfbc6b2741247ce9085355dd == null)) c2fc1d209dfbc6b2741247ce9085355dd.Dispose();

                string s;
                if (c04bab1e3ef40a2429bde80fb14fbd41c) s = "Synchroniztion complete.\n"; else s = "Migration complete.\n";
                string mbox = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();
                // With the root-folder option checked, the notice shows an empty destination
                // mailbox name.
                if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked) mbox = string.Empty;
                s = s + "Destination mailbox : " + mbox;

                try
                {
                    string s1 = " :: MIGRATION FINISHED :: " + mbox;
                    writeloginfo(s1);
                    // The stop flag picks between the two closing log lines.
                    if (c04bab1e3ef40a2429bde80fb14fbd41c)
                    {
                        s1 = "Synchroniztion sucessful....";
                        writeloginfo(s1);
                    }
                    else
                    {
                        s1 = "Synchroniztion was not completed on older messages....";
                        writeloginfo(s1);
                    }

                }
                catch
                {
                }

                // The logs are saved before the modal notice, so they are on disk even while the
                // dialog is still open.
                SaveMigrationLogs();
                MainWindow.TopMostMessageBox.Show(s, c25119f163043f0132cb3fee469b946a2);

                if (c721707ea0309798d92a7f2e816906b5d)
                {
                    s = "Hi, the sfmailrootbinimp is done with the synchronization!" +
                           "\n\nClick OK to see the migration status log.";


                    DialogResult dr = MainWindow.TopMostMessageBox.Show(s, c25119f163043f0132cb3fee469b946a2);
                }
                // The status log opens only if it exists in the c5c5... directory.
                string statusfile = c5c533f48dd4112b1c2d7a2f0f1ea9c82 + "\\statusfile.txt";

                if (System.IO.File.Exists(statusfile))
                    System.Diagnostics.Process.Start("NOTEPAD.EXE", statusfile);

            }
            catch (Exception Msg)
            {

                // Failures outside the per-file loop, including the closing steps, land here. They
                // show the message and save the logs without a completion notice.
                DialogResult dr;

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




            try
            {
                string saveuser = string.Empty;
                int i2 = 0;
                for (int pst_loop = 0; pst_loop < srcMboxFiles.Count; pst_loop++)
                {
                    try
                    {

                        if (c04bab1e3ef40a2429bde80fb14fbd41c)
                        {
                            break;
                        }

                        string usel = string.Empty;
                        i2 = srcMboxFiles[pst_loop].ToString().LastIndexOf('\\');
                        if (i2 != -1)
                        {
                            usel = srcMboxFiles[pst_loop].ToString().Substring(i2 + 1);
                            c12b594439d42dd054724927a09cd8814 = usel;
                        }

                        string destfoldername = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString() + "_" + usel;
                        ce759e623d00b318b74053b885a90eb56 = String.Empty;
                        // This uses the same folder-tree rule as the personal-store path: the
                        // flag, or a file name starting with "Folders".
                        if (cb6f0a15932f22e4e4c1bb6ce0433bb1e || usel.IndexOf("Folders", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int i15 = strSourceDirectory.Length + 1;
                                string usel2 = srcMboxFiles[pst_loop].ToString();
                                ce759e623d00b318b74053b885a90eb56 = usel2.Substring(i15);
                                destfoldername = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.ToString();
                                if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
                                {

                                    int i16 = ce759e623d00b318b74053b885a90eb56.IndexOf('\\');
                                    if (i16 != -1)
                                    {
                                        ce759e623d00b318b74053b885a90eb56 = ce759e623d00b318b74053b885a90eb56.Substring(i16 + 1);
                                        i16 = ce759e623d00b318b74053b885a90eb56.IndexOf('\\');
                                        if (i16 != -1)
                                        {
                                            ce759e623d00b318b74053b885a90eb56 = ce759e623d00b318b74053b885a90eb56.Substring(i16 + 1);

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


                        c66c18abcfe532c71793e8666d6a478eb = destfoldername;


                        if (c67e92cba6c0972ba6b185d457223bef8.Checked == false)
                        {
                            if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
                            {
                                ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.GetFolderInfo(c2551427e3940aeeda4e7b72a42dccf09.RootUri);
                            }
                            else
                            {
                                Client.FolderExists(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername, out ccd7b2b2ae9ae1f3c037bc3a921b9464d);

                                if (ccd7b2b2ae9ae1f3c037bc3a921b9464d == null)
                                {
                                    ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.CreateFolder(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername);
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

                                for (int li = 0; li < cdfa65a9b7a053db80633815a3081932c.Count; li++)
                                {
                                    try
                                    {
                                        // The prefix match works in either direction, the first
                                        // entry wins, and the two lists are read by the same
                                        // index.
                                        if (tmpuser.IndexOf(cdfa65a9b7a053db80633815a3081932c[li], 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0 || cdfa65a9b7a053db80633815a3081932c[li].IndexOf(tmpuser, 0, tmpuser.Length, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            superuser = cc182d4f5b2ab4556daa867da68b790f0[li];
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }


                                }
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
                                    c2551427e3940aeeda4e7b72a42dccf09 = Client.GetMailboxInfo(superuser);
                                    string ss = superuser;
                                    if (ss != saveuser)
                                    {
                                        if (ss.Length > 0)
                                        {
                                            try
                                            {
                                                string dtname = string.Empty;
                                                dtname = "start " + "destdisplayname :: " + tmpuser;
                                                writeloginfo(dtname);
                                                dtname = "stop " + "destdisplayname :: " + ss;
                                                writeloginfo(dtname);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        saveuser = ss;
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked)
                                {
                                    ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.GetFolderInfo(c2551427e3940aeeda4e7b72a42dccf09.RootUri);

                                }
                                else
                                {
                                    Client.FolderExists(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername, out ccd7b2b2ae9ae1f3c037bc3a921b9464d);

                                    if (ccd7b2b2ae9ae1f3c037bc3a921b9464d == null)
                                    {
                                        ccd7b2b2ae9ae1f3c037bc3a921b9464d = Client.CreateFolder(c2551427e3940aeeda4e7b72a42dccf09.RootUri, destfoldername);
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        ca5bdfb6645dc5d7d0d7791d27d584286 = srcMboxFiles[pst_loop].ToString();
                        // Mode 24 selects the mbox reader. The srchItemDB entry must line up with
                        // the same index in srcMboxFiles.
                        ReadFolderStructure(24, null, "", srcMboxFiles[pst_loop].ToString(), "", ccd7b2b2ae9ae1f3c037bc3a921b9464d, null, null, null, ce759e623d00b318b74053b885a90eb56, srchItemDB[pst_loop]);
                    }
                    catch (Exception Msg)
                    {
                        DialogResult dr = System.Windows.Forms.MessageBox.Show(Msg.Message);
                        SaveMigrationLogs();
                        return;
                    }

                }

                if (!(c2fc1d209dfbc6b2741247ce9085355dd == null)) c2fc1d209dfbc6b2741247ce9085355dd.Dispose();
                string s2;
                if (c04bab1e3ef40a2429bde80fb14fbd41c) s2 = "Synchroniztion complete.\n"; else s2 = "Migration complete.\n";
                DialogResult dr5;
                string mbox = c8fdbd4adcd1693fc6fac9cfc9810342c.Text.Trim();
                if (c97b0da02823e5bdb7fadc8822da6b5dc.Checked) mbox = string.Empty;
                s2 = s2 + "Destination mailbox : " + mbox;


                try
                {
                    string s10 = " :: MIGRATION FINISHED :: " + mbox;
                    writeloginfo(s10);
                    if (c04bab1e3ef40a2429bde80fb14fbd41c)
                    {
                        s10 = "Synchroniztion sucessful....";
                        writeloginfo(s10);
                    }
                    else
                    {
                        s10 = "Synchroniztion was not completed on older messages....";
                        writeloginfo(s10);
                    }

                }
                catch
                {
                }

                SaveMigrationLogs();
                // The logs are saved before this notice, so the status file below reflects the
                // finished run.
                dr5 = MainWindow.TopMostMessageBox.Show(s2, c25119f163043f0132cb3fee469b946a2);

                if (c721707ea0309798d92a7f2e816906b5d)
                {
                    string s12 = "Hi, the sfmailrootbinimp is done with the synchronization!" +
                           "\n\nClick OK to see the migration status log.";


                    DialogResult dr = MainWindow.TopMostMessageBox.Show(s12, c25119f163043f0132cb3fee469b946a2);
                }
                string statusfile = c5c533f48dd4112b1c2d7a2f0f1ea9c82 + "\\statusfile.txt";

                if (System.IO.File.Exists(statusfile))
                {
                    System.Diagnostics.Process.Start("NOTEPAD.EXE", statusfile);
                }

            }
            catch (Exception Msg)
            {
                DialogResult dr = System.Windows.Forms.MessageBox.Show(Msg.Message);

                SaveMigrationLogs();
            }


        }

    }
}
