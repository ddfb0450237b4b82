/*
 * Four MainWindow routines each walk srcMboxFiles, choose a destination folder for each source
 * store and pass it to ReadFolderStructure with a FunctionType that selects the output style. They
 * then package the result differently: GetZipBDL leaves the folder as is,
 * MachineToMailDirectory_BDL zips it, the Folderwomsgfiles variant hands an Archive folder to
 * FMove and MoveFolder, and the TARGZ variant writes a tar.gz. srcMboxFiles and srchItemDB are
 * read in parallel by the same index x. The isCancelled field is checked before each file,
 * relativePath is reset for each file, and showExtraMessage is set by any per-file failure. After
 * the loop each routine logs, calls ResetControls, shows the completion boxes and opens the config
 * file and output folder with the TextEditor resource.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SautinSoft;
using Aspose.Email.Mapi;
using System.Data.SQLite;
using System.Collections.Generic;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Microsoft.Identity.Client;
using System.Diagnostics;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Runs the FunctionType.BDL pass for every source straight into the output folder or a
        /// per-store subfolder of it, with no packaging step before the completion report.
        /// </summary>
        void GetZipBDL()
        {
            try
            {
                // Each source file is processed in its own try whose catch logs the failure, so a
                // failure on one file skips only that file and the loop goes on to the next.
                for (int x = 0; x < srcMboxFiles.Count; x++)
                {
                    try
                    {
                        // Cancelling only ends the loop; the completion steps below still run and
                        // switch the message to the "Migration" wording.
                        if (isCancelled)
                            break;
                        string strOutlookStoreName = string.Empty;
                        // The store name is the text after the last backslash, e.g.
                        // "C:\Mail\Inbox.pst" gives i = 7 and name "Inbox.pst"; with no backslash
                        // the name stays empty, which fails the prefix test below unless
                        // includeAllFiles is set.
                        int i = srcMboxFiles[x].ToString().LastIndexOf('\\');

                        if (i != -1)
                        {
                            strOutlookStoreName = srcMboxFiles[x].ToString().Substring(i + 1);
                        }

                        string destination = destinationTextBox.Text;
                        // Cleared for every file so a relative path computed for an earlier source
                        // is never passed with this one.
                        relativePath = string.Empty;

                        // IndexOf(...) == 0 means the name starts with "Archive.pst", ignoring
                        // case, so "archive.PST" qualifies while "MyArchive.pst" (index 2) does
                        // not.
                        if (includeAllFiles || strOutlookStoreName.IndexOf("Archive.pst", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int sourceDirLength = strSourceDirectory.Length;
                                String path = srcMboxFiles[x].ToString();
                                // Strips the source directory and one separator, e.g.
                                // strSourceDirectory "C:\Mail" (length 7) and path
                                // "C:\Mail\Sub\a.pst" give Substring(8) = "Sub\a.pst"; a path
                                // shorter than length + 1 throws and the file is skipped by
                                // continue without a log entry or showExtraMessage.
                                relativePath = path.Substring(sourceDirLength + 1);
                                destination = destinationTextBox.Text;
                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!folderPerStoreCheckBox.Checked)
                                destination = destinationTextBox.Text;
                            else
                            {
                                // The subfolder keeps the file extension, e.g.
                                // "<output>\Inbox.pst"; CreateDirectory leaves an existing folder
                                // in place.
                                destination = destination + "\\" + strOutlookStoreName;
                                System.IO.Directory.CreateDirectory(destination);
                            }
                        }

                        // srchItemDB[x] must correspond to srcMboxFiles[x]; an index past the end
                        // of srchItemDB throws here and is logged as that file's failure.
                        ReadFolderStructure((int)FunctionType.BDL, null, destination, srcMboxFiles[x].ToString(), "", null, null, null, null, relativePath, srchItemDB[x]);

                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[x] + ": " + ex.Message);
                    }
                }

                // The message starts with the export wording and is replaced by the migration
                // wording when the run was cancelled.
                string completionMessage = "Export completed successfully,\nPDF path ";

                if (isCancelled)
                    completionMessage = "Migration completed successfully,\nPDF path ";

                completionMessage += "(" + destinationTextBox.Text.Trim();

                // Logging errors are swallowed so they cannot stop the message boxes and the
                // opening of folders.
                try
                {
                    WriteLog("Output location: " + destinationTextBox.Text.Trim());
                    if (isCancelled)
                        WriteLog("Migration completed");
                    else
                        WriteLog("Conversion completed");
                }
                catch { }

                string openedFolder = destinationTextBox.Text;

                ResetControls();
                MainWindow.TopMostMessageBox.Show(completionMessage, caption);

                if (showExtraMessage)
                {
                    completionMessage = "Please check the log file for details.";
                    MainWindow.TopMostMessageBox.Show(completionMessage, caption);
                }

                // The config path is a plain concatenation, so any separator must already be at
                // the end of reportFilePath or at the start of the resource string.
                string configFilePath = reportFilePath + WelneLix.Properties.Resources.PDFPathCfgFile;

                if (File.Exists(configFilePath))
                {
                    // The file is opened by starting the program named in the TextEditor resource
                    // with the config path as its argument.
                    System.Diagnostics.Process.Start(WelneLix.Properties.Resources.TextEditor, configFilePath);
                }

                // The output folder is passed as the argument to that same TextEditor program.
                if (Directory.Exists(openedFolder))
                    Process.Start(WelneLix.Properties.Resources.TextEditor, openedFolder);
            }
            catch (Exception exp1)
            {
                // Reached only by errors outside the per-file try blocks; in that case
                // ResetControls and the completion boxes may be skipped.
                MessageBox.Show(exp1.Message);
            }
        }

        /// <summary>
        /// Builds a package layout in the output folder (Archive.opim, an info folder holding
        /// Info.opim and PackageInfo.opim, and an Archive folder), runs the MDir pass into it, zips
        /// the whole output folder to "&lt;output&gt;.zip" and deletes the folder once the zip is
        /// written.
        /// </summary>
        private void MachineToMailDirectory_BDL()
        {
            try
            {
                string strMailDirPath = destinationTextBox.Text;

                // Each layout item is created and registered with PackageManifest.WriteOPIM only
                // when it is missing, so a rerun into the same folder keeps existing files and
                // does not register them again.
                if (!File.Exists(strMailDirPath + "\\Archive.opim"))
                {
                    // The Archive resource is written as text through StreamWriter, which uses
                    // UTF-8 without a byte order mark by default, while Info and PkgInfo below are
                    // written as raw bytes.
                    StreamWriter sw = new StreamWriter(strMailDirPath + "\\Archive.opim");
                    sw.Write(WelneLix.Properties.Resources.Archive);
                    sw.Flush();
                    sw.Close();

                    // Registration happens after the stream is closed, so the file is complete on
                    // disk when WriteOPIM sees it.
                    PackageManifest.WriteOPIM(strMailDirPath + "\\Archive.opim", OPIMType.Text);
                }

                // From here strMailDirPath points to the info subfolder, and both .opim paths
                // below are built on it.
                strMailDirPath += "\\info";
                if (!Directory.Exists(strMailDirPath))
                {
                    System.IO.Directory.CreateDirectory(strMailDirPath);

                    PackageManifest.WriteOPIM(strMailDirPath, OPIMType.Directory);

                }

                string strOPIM = strMailDirPath + "\\" + "Info.opim";

                if (!File.Exists(strOPIM))
                {
                    // FileMode.Create would truncate an existing file, but this branch runs only
                    // when Info.opim is absent.
                    FileStream fsInfo = new FileStream(strMailDirPath + "\\Info.opim", FileMode.Create, FileAccess.Write);
                    fsInfo.Write(WelneLix.Properties.Resources.Info, 0, WelneLix.Properties.Resources.Info.Length);
                    fsInfo.Close();

                    PackageManifest.WriteOPIM(strMailDirPath + "\\Info.opim", OPIMType.Info);
                }

                strOPIM = strMailDirPath + "\\" + "PackageInfo.opim";

                if (!File.Exists(strOPIM))
                {
                    FileStream fsPkgInfo = new FileStream(strMailDirPath + "\\PackageInfo.opim", FileMode.Create, FileAccess.Write);
                    fsPkgInfo.Write(WelneLix.Properties.Resources.PkgInfo, 0, WelneLix.Properties.Resources.PkgInfo.Length);
                    fsPkgInfo.Close();

                    PackageManifest.WriteOPIM(strMailDirPath + "\\PackageInfo.opim", OPIMType.PkgInfo);
                }

                // The Archive folder sits beside info under the output root; it is rebuilt from
                // the text box because strMailDirPath now ends in "\info".
                string strArchiveDir = destinationTextBox.Text;
                strArchiveDir = strArchiveDir + "\\Archive";
                if (!Directory.Exists(strArchiveDir))
                {
                    System.IO.Directory.CreateDirectory(strArchiveDir);

                    PackageManifest.WriteOPIM(strArchiveDir, OPIMType.Directory);

                }
                for (int x = 0; x < srcMboxFiles.Count; x++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strOutlookStoreName = string.Empty;
                        int i = srcMboxFiles[x].ToString().LastIndexOf('\\');
                        if (i != -1)
                        {
                            strOutlookStoreName = srcMboxFiles[x].ToString().Substring(i + 1);
                        }

                        string destination = destinationTextBox.Text;
                        relativePath = string.Empty;

                        // On this branch destination stays at the output root rather than the
                        // Archive folder, and the relative path carries the source layout.
                        if (includeAllFiles || strOutlookStoreName.IndexOf("Archive.pst", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int sourceDirLength = strSourceDirectory.Length;
                                String path = srcMboxFiles[x].ToString();
                                relativePath = path.Substring(sourceDirLength + 1);
                                destination = destinationTextBox.Text;

                            }
                            catch (Exception ex)
                            {
                                continue;
                            }

                        }
                        else
                        {
                            // Each new store subfolder is registered with PackageManifest only when this step
                            // creates it, matching how the info and Archive folders are handled.
                            if (!folderPerStoreCheckBox.Checked)
                                destination = strArchiveDir;
                            else
                            {
                                // For example, a store "Inbox.pst" goes to
                                // "<output>\Archive\Inbox.pst".
                                destination = strArchiveDir + "\\" + strOutlookStoreName;
                                if (!Directory.Exists(destination))
                                {
                                    System.IO.Directory.CreateDirectory(destination);
                                    PackageManifest.WriteOPIM(destination, OPIMType.Directory);
                                }
                            }
                        }

                        // The MDir function type selects this layout's output style in
                        // ReadFolderStructure.
                        ReadFolderStructure((int)FunctionType.MDir, null, destination, srcMboxFiles[x].ToString(), "", null, null, null, null, relativePath, srchItemDB[x]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[x] + ": " + ex.Message);
                    }
                }

                // bZipped decides both the path shown in the message and which folder is opened
                // afterward.
                bool bZipped = false;
                // The zip goes beside the output folder, e.g. "D:\Out\Export" gives
                // "D:\Out\Export.zip", so the "\*" pattern below does not pick up the zip itself.
                string strZipFile = destinationTextBox.Text + ".zip";
                try
                {
                    UpdateProgressBar(-1);
                    Chilkat.Zip zip = new Chilkat.Zip();
                    bool success = zip.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                    if (success)
                    {
                        success = zip.NewZip(strZipFile);
                        if (success)
                        {
                            bool recurse = true;
                            string filePattern = destinationTextBox.Text + "\\*";
                            // With recurse true, every subfolder of the output folder, including
                            // info and Archive, goes into the zip.
                            success = zip.AppendFiles(filePattern, recurse);
                            if (success)
                                bZipped = true;
                        }
                        // Written and closed even when AppendFiles fails; the source folder is
                        // deleted only when both the append and the write succeed.
                        success = zip.WriteZipAndClose();
                        bZipped = bZipped && success;
                        if (bZipped)
                        {
                            UpdateProgressBar(-2);
                            try
                            {
                                // A failed delete is ignored, so the output folder can remain on
                                // disk even though the message reports the zip.
                                Directory.Delete(destinationTextBox.Text, true);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                    // After this error the completion steps still run, using whatever value
                    // bZipped holds at that point.
                    MessageBox.Show("Error while creating the zip file.");
                }

                string completionMessage = "Export completed successfully,\nPDF path ";

                if (isCancelled)
                    completionMessage = "Migration completed successfully,\nPDF path ";

                if (bZipped)
                    completionMessage += "(" + strZipFile;
                else
                    completionMessage += "(" + destinationTextBox.Text.Trim();

                string openedFolder = string.Empty;
                if (bZipped)
                {
                    // After zipping, the folder opened is the parent of the deleted output folder,
                    // including its trailing backslash, where the zip now sits; with no backslash
                    // openedFolder stays empty and nothing is opened.
                    int lastSlash = destinationTextBox.Text.LastIndexOf('\\');
                    if (lastSlash != -1)
                        openedFolder = destinationTextBox.Text.Remove(lastSlash + 1);
                }
                else
                {
                    openedFolder = destinationTextBox.Text;
                }

                try
                {
                    // After zipping this logs the parent folder, not the deleted output folder.
                    WriteLog("Output location: " + openedFolder);
                    if (isCancelled)
                        WriteLog("Migration completed");
                    else
                        WriteLog("Conversion completed");
                }
                catch { }

                ResetControls();
                MainWindow.TopMostMessageBox.Show(completionMessage, caption);

                if (showExtraMessage)
                {
                    completionMessage = "Please check the log file for details.";
                    MainWindow.TopMostMessageBox.Show(completionMessage, caption);
                }

                string configFilePath = reportFilePath + WelneLix.Properties.Resources.PDFPathCfgFile;

                if (File.Exists(configFilePath))
                {
                    System.Diagnostics.Process.Start(WelneLix.Properties.Resources.TextEditor, configFilePath);
                }

                // When zipped, this opens the parent folder holding the zip; otherwise it opens
                // the output folder itself.
                if (Directory.Exists(openedFolder))
                    Process.Start(WelneLix.Properties.Resources.TextEditor, openedFolder);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Runs the FolderBDL pass into "&lt;output&gt;\Archive", passes that folder to FMove with
        /// the target "&lt;output&gt;\Archive.bdl", moves the output folder to a time-stamped name
        /// inside itself, deletes the Archive folder and then reports; each post-loop step ignores
        /// its own errors.
        /// </summary>
        private void MachineToMailDirectory_FolderwomsgfilesBDL()
        {
            try
            {
                for (int x = 0; x < srcMboxFiles.Count; x++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strOutlookStoreName = string.Empty;
                        int i = srcMboxFiles[x].ToString().LastIndexOf('\\');

                        if (i != -1)
                        {
                            strOutlookStoreName = srcMboxFiles[x].ToString().Substring(i + 1);
                        }

                        // destination starts empty here. On the relative-path branch it is set to
                        // "<output>\Archive" without that branch creating the folder.
                        string destination = string.Empty;
                        relativePath = string.Empty;

                        if (includeAllFiles || strOutlookStoreName.IndexOf("Archive.pst", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int sourceDirLength = strSourceDirectory.Length;
                                String path = srcMboxFiles[x].ToString();
                                relativePath = path.Substring(sourceDirLength + 1);
                                // Relative-path sources also target "<output>\Archive", the same
                                // root the other branch uses.
                                destination = destinationTextBox.Text + '\\' + "Archive";

                            }
                            catch (Exception ex)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!folderPerStoreCheckBox.Checked)
                            {
                                // Without per-store folders, every non-relative source shares the
                                // one Archive folder.
                                destination = destinationTextBox.Text + '\\' + "Archive";

                                if (!Directory.Exists(destination))
                                {
                                    Directory.CreateDirectory(destination);

                                }
                            }
                            else
                            {
                                // For example, "Inbox.pst" goes to "<output>\Archive\Inbox.pst".
                                destination = destinationTextBox.Text + '\\' + "Archive\\" + strOutlookStoreName;

                                if (!Directory.Exists(destination))
                                {
                                    Directory.CreateDirectory(destination);

                                }
                            }

                        }

                        ReadFolderStructure((int)FunctionType.FolderBDL, null, destination, srcMboxFiles[x].ToString(), "", null, null, null, null, relativePath, srchItemDB[x]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[x] + ": " + ex.Message);
                    }
                }

                try
                {
                    UpdateProgressBar(-3);
                    string archiveFolder = destinationTextBox.Text + '\\' + "Archive";

                    string bdlPath = destinationTextBox.Text + '\\' + "Archive.bdl";

                    // What FMove does with the folder and the .bdl path is decided in FMove; an
                    // exception here is ignored so the backup and delete steps still run.
                    FMove(archiveFolder, bdlPath);
                }
                catch { }

                try
                {

                    DateTime dt = DateTime.Now;
                    // The stamp uses a two-digit day, the current culture's abbreviated month
                    // name, a four-digit year and a 24-hour time with hyphens, which keeps it free
                    // of colons.
                    string strSysTime = dt.ToString("ddMMMyyyy_HH-mm-ss");

                    // The stamp sits between the fixed prefix and suffix, so each run produces a
                    // distinct backup name.
                    string bakName = "Archive_contents" + strSysTime + "_OEC-Migrator";

                    string strBakFullPath = destinationTextBox.Text + "\\" + bakName;

                    // The target path lies inside the folder being moved; any exception is
                    // swallowed.
                    MoveFolder(destinationTextBox.Text, strBakFullPath);
                }
                catch { }

                try
                {
                    string archiveFolder = destinationTextBox.Text + "\\" + "Archive";
                    UpdateProgressBar(-2);
                    // The recursive delete runs after FMove and the backup move, and a failure
                    // leaves the folder in place without any message.
                    Directory.Delete(archiveFolder, true);
                }
                catch { }

                string completionMessage = "Export completed successfully,\nPDF path ";

                if (isCancelled)
                    completionMessage = "Migration completed successfully,\nPDF path ";

                completionMessage += "(" + destinationTextBox.Text.Trim();

                try
                {
                    WriteLog("Output location: " + destinationTextBox.Text.Trim());
                    if (isCancelled)
                        WriteLog("Migration completed");
                    else
                        WriteLog("Conversion completed");
                }
                catch { }

                // This routine always logs and opens the output root itself.
                string openedFolder = destinationTextBox.Text;

                ResetControls();
                MainWindow.TopMostMessageBox.Show(completionMessage, caption);

                if (showExtraMessage)
                {
                    completionMessage = "Please check the log file for details.";
                    MainWindow.TopMostMessageBox.Show(completionMessage, caption);
                }

                string configFilePath = reportFilePath + WelneLix.Properties.Resources.PDFPathCfgFile;

                if (File.Exists(configFilePath))
                {
                    System.Diagnostics.Process.Start(WelneLix.Properties.Resources.TextEditor, configFilePath);
                }

                if (Directory.Exists(openedFolder))
                    Process.Start(WelneLix.Properties.Resources.TextEditor, openedFolder);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Runs the TarGz pass, writes the whole output folder to tarGzFilePath as a GNU-format
        /// tar.gz and deletes the folder when writing succeeds, then opens the output folder's
        /// parent.
        /// </summary>
        private void MachineToMailDirectory_Folder_wo_msg_files_TARGZBDL()
        {
            try
            {
                // x is declared outside the loop, but its value is not read after the loop ends.
                int x = 0;

                for (x = 0; x < srcMboxFiles.Count; x++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strOutlookStoreName = string.Empty;
                        int i = srcMboxFiles[x].ToString().LastIndexOf('\\');

                        if (i != -1)
                        {
                            strOutlookStoreName = srcMboxFiles[x].ToString().Substring(i + 1);
                        }

                        string destination = destinationTextBox.Text;
                        relativePath = string.Empty;

                        if (includeAllFiles || strOutlookStoreName.IndexOf("Archive.pst", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int sourceDirLength = strSourceDirectory.Length;
                                String path = srcMboxFiles[x].ToString();
                                relativePath = path.Substring(sourceDirLength + 1);
                                destination = destinationTextBox.Text;


                            }
                            catch (Exception ex)
                            {
                                continue;
                            }


                        }
                        else
                        {
                            // Unlike the other routines, this branch ignores the checkbox and
                            // always creates a subfolder per store, e.g. "<output>\Inbox.pst".
                            destination = destinationTextBox.Text + "\\" + strOutlookStoreName;
                            System.IO.Directory.CreateDirectory(destination);
                        }

                        ReadFolderStructure((int)FunctionType.TarGz, null, destination, srcMboxFiles[x].ToString(), "", null, null, null, null, relativePath, srchItemDB[x]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[x] + ": " + ex.Message);
                    }
                }

                try
                {
                    string destination = destinationTextBox.Text;
                    UpdateProgressBar(-1);
                    Chilkat.Tar tar = new Chilkat.Tar();
                    bool success = tar.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                    if (success)
                    {
                        // This sets the archive's header format to GNU tar.
                        tar.WriteFormat = "gnu";
                        // AddDirRoot adds the output folder as the archive root, so everything
                        // written by the loop is included.
                        success = tar.AddDirRoot(destination);
                        if (success)
                        {
                            // tarGzFilePath is a field set elsewhere; if the unlock, the add or
                            // the write returns false, nothing is deleted and the completion steps
                            // run as usual.
                            success = tar.WriteTarGz(tarGzFilePath);
                            if (success)
                            {
                                UpdateProgressBar(-2);
                                // A delete error lands in the catch below, which reports it as a
                                // tar.gz error and returns early.
                                Directory.Delete(destination, true);
                            }
                        }
                    }
                }
                catch
                {
                    // This path calls ResetControls and returns, so no completion log, message
                    // boxes or folder opening follow.
                    MessageBox.Show("Error while creating the tar.gz file.");
                    ResetControls();
                    return;
                }

                string completionMessage = string.Empty;

                if (!isCancelled)
                    completionMessage = "Export completed successfully,\nPDF path ";
                else
                    completionMessage = "Migration completed successfully,\nPDF path ";

                // The message shows the output folder path, not tarGzFilePath.
                completionMessage += "(" + destinationTextBox.Text.Trim();

                string openedFolder = destinationTextBox.Text;
                // Drops the last segment without a trailing backslash, e.g. "D:\Out\Export" gives
                // "D:\Out"; this parent is opened whether or not the archive was written.
                int lastSlash = openedFolder.LastIndexOf('\\');
                if (lastSlash != -1)
                    openedFolder = openedFolder.Substring(0, lastSlash);

                try
                {
                    WriteLog("Output location: " + openedFolder);
                    if (isCancelled)
                        WriteLog("Migration completed");
                    else
                        WriteLog("Conversion completed");
                }
                catch { }

                ResetControls();
                MainWindow.TopMostMessageBox.Show(completionMessage, caption);

                if (showExtraMessage)
                {
                    completionMessage = "Please check the log file for details.";
                    MainWindow.TopMostMessageBox.Show(completionMessage, caption);
                }

                string configFilePath = reportFilePath + WelneLix.Properties.Resources.PDFPathCfgFile;

                if (File.Exists(configFilePath))
                {
                    System.Diagnostics.Process.Start(WelneLix.Properties.Resources.TextEditor, configFilePath);
                }

                if (Directory.Exists(openedFolder))

                    Process.Start(WelneLix.Properties.Resources.TextEditor, openedFolder);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }
}
