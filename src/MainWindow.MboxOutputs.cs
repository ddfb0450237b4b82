/*
 * Runs one batch of conversions over the paths in srcMboxFiles. Each of the six methods walks that
 * list, picks a destination folder for each file, and passes the file, the folder, a relative path
 * and the matching srchItemDB entry to ReadFolderStructure with its own numeric code (16, 17, 18,
 * 19, 2 or 1); apart from that code the methods are identical. They share form state: isCancelled
 * stops the walk, includeAllFiles and chkAllInOneFolder choose the folder layout, the relativePath
 * field is rewritten for each file, and showExtraMessage is set when a file's call throws and is
 * never cleared here. After the walk, each method writes log lines, calls CreateCSV, shows modal
 * summary boxes, and then hands the log file and the output folder to explorer.exe.
 */
using Microsoft.Identity.Client;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Timers;
using System.Windows.Forms;
namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Runs the batch with code 16. The outer try catches anything that escapes the loop or the
        /// closing steps, for example an exception from CreateCSV or from a message box. It shows
        /// that exception's text in a plain MessageBox and skips the remaining boxes and explorer
        /// windows. The inner catch handles most per-file errors, so those never reach the outer
        /// one.
        /// </summary>
        private void btnConvertFromMboxToPDF_Click()
        {
            try
            {
                // srcMboxFiles and srchItemDB are read with the same index, so srchItemDB needs at
                // least as many entries as srcMboxFiles. If it has fewer, the lookup throws, the
                // inner catch logs it, and that file is skipped. An empty list skips the loop
                // but still shows the summary and opens the folders.
                for (int lp = 0; lp <= srcMboxFiles.Count - 1; lp++)
                {
                    try
                    {
                        // isCancelled is the run's stop flag: once set, the loop ends before the
                        // next file, even if this is the first file, and the summary says
                        // "Cancelled" instead of "Completed".
                        if (isCancelled)
                            break;
                        string strDestinationDirectory = "";
                        string fileName = string.Empty;
                        // fileName holds the whole name after the last backslash, extension
                        // included. For example "C:\in\box.mbox" gives "box.mbox". A path with no
                        // backslash leaves it empty, so the tilde test fails and the file goes
                        // down the per-file folder branch.
                        int Index = srcMboxFiles[lp].ToString().LastIndexOf('\\');
                        // A path that ends in a backslash puts Index on its last character, so
                        // Substring(Index + 1) also gives an empty fileName, just as a path with
                        // no backslash does.
                        if (Index != -1)
                        {
                            fileName = srcMboxFiles[lp].ToString().Substring(Index + 1);
                        }
                        // The default destination is the text box as typed, without trimming. The
                        // layout-keeping branch and the all-in-one-folder case both keep this
                        // value unchanged.
                        strDestinationDirectory = destinationTextBox.Text;
                        // The reset matters because relativePath is a shared field rather than a
                        // local. Without it, a file on the flat or per-file branch would pass on
                        // the previous file's relative path.
                        relativePath = string.Empty;
                        // This branch keeps the source layout. It runs when includeAllFiles is set or
                        // when the file name starts with "~". The ordinal ignore-case comparison
                        // makes no difference for "~".
                        if (includeAllFiles || fileName.IndexOf("~", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The relative part is cut by length alone, and the prefix itself is
                            // never compared. For example, strSourceDirectory "C:\in" (length 5)
                            // with the source "C:\in\sub\a.mbox" gives Substring(6), which is
                            // "sub\a.mbox".
                            try
                            {
                                int startindex = strSourceDirectory.Length;
                                string sourceFilePath = srcMboxFiles[lp].ToString();
                                relativePath = sourceFilePath.Substring(startindex + 1);
                            }
                            catch (Exception)
                            {
                                // A path too short for that cut throws ArgumentOutOfRangeException
                                // and lands here, and a null strSourceDirectory lands here as
                                // well. The continue skips the file without a log line and without
                                // setting showExtraMessage, so the closing warning box does not
                                // count such a skip.
                                continue;
                            }
                        }
                        else
                        {
                            // When checked, the outputs go straight into the destination root.
                            // When unchecked, each file gets a subfolder named after its full file
                            // name, extension included: "D:\out" with "box.mbox" gives
                            // "D:\out\box.mbox".
                            if (chkAllInOneFolder.Checked)
                                strDestinationDirectory = destinationTextBox.Text;
                            else
                            {
                                strDestinationDirectory = destinationTextBox.Text + '\\' + fileName;
                                // CreateDirectory does nothing if the folder already exists, so
                                // two sources with the same file name in different folders share
                                // one subfolder. If creation fails, the inner catch logs the file
                                // and sets showExtraMessage.
                                Directory.CreateDirectory(strDestinationDirectory);
                            }
                        }
                        // relativePath is reset for each file and is only non-empty on the
                        // layout-keeping branch. The value 16 selects this method's output; the
                        // other methods pass 17, 18, 19, 2 and 1.
                        ReadFolderStructure(16, null, strDestinationDirectory, srcMboxFiles[lp].ToString(), "", null, null, null, null, relativePath, srchItemDB[lp]);
                    }
                    catch (Exception ex)
                    {
                        // This flag is what later shows the "check the log file" box. These
                        // methods only ever set it to true and never clear it.
                        showExtraMessage = true;
                        // The log line is the element's string form, a colon and the exception
                        // message. No stack trace is written.
                        WriteLog(srcMboxFiles[lp] + ": " + ex.Message);
                    }
                }
                // The wording depends only on isCancelled, not on how many files succeeded;
                // failures inside the loop are logged and noted in a box after the summary.
                string strMessage;
                if (!isCancelled)
                    strMessage = "Completed  and Saved to the directory ";
                else
                    strMessage = "Cancelled  and Saved to the directory ";
                // The summary uses the trimmed destination text, while outputDirectory below keeps
                // the raw text for the Directory.Exists check.
                strMessage += (destinationTextBox.Text.Trim());
                // Any exception from these log writes is discarded by the empty catch below, so a
                // failing log cannot stop CreateCSV, the boxes or the explorer windows.
                try
                {
                    string strLine;
                    // On Windows Path.DirectorySeparatorChar is a backslash, so a destination of
                    // "D:\out" is logged as "\D:\out".
                    strLine = Path.DirectorySeparatorChar.ToString() + destinationTextBox.Text.Trim();
                    WriteLog(strLine);
                    // Both branches only add a text line to the log, and the wording follows
                    // isCancelled. No archive is built anywhere in these methods.
                    if (isCancelled)
                    {
                        strLine = "Generating ZIP file  ";
                        WriteLog(strLine);
                    }
                    else
                    {
                        strLine = "Generating RAR file  ";
                        WriteLog(strLine);
                    }
                }
                catch
                {
                }
                string outputDirectory = destinationTextBox.Text;
                // CreateCSV runs once after the loop, whether the run completed, was cancelled or
                // every file failed, and before any box appears. If it throws, the outer catch
                // reports it, and no summary box or explorer window follows.
                CreateCSV();
                // The box is modal. The log file and the output folder open only after the user
                // closes it, and after the second box when attachmentOnlyMode is set.
                TopMostMessageBox.Show(strMessage, this.caption);
                // attachmentOnlyMode only adds this extra modal box. It changes nothing in the
                // loop or in the arguments passed to ReadFolderStructure.
                if (attachmentOnlyMode)
                {
                    TopMostMessageBox.Show("Attachment Only Mode", this.caption);
                }
                // This last box follows the summary whenever at least one file's call threw and
                // was logged by the inner catch.
                if (showExtraMessage)
                {
                    TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", this.caption);
                }
                // The log is looked up under reportFilePath, not the output text box. It
                // opens only if the file exists, so a run that wrote no log opens just the output
                // folder.
                string LogfilePathName = reportFilePath + "\\ConversionLog.txt";
                // Process.Start passes the path to explorer.exe as its argument and returns
                // without waiting for the window.
                if (System.IO.File.Exists(LogfilePathName))
                    Process.Start("explorer.exe", LogfilePathName);

                // In the shown code, the destination root is created only on the per-file branch,
                // as the parent of each subfolder that CreateDirectory makes. On the other
                // branches, the folder opens only if it already exists.
                if (Directory.Exists(outputDirectory))
                {
                    Process.Start("explorer.exe", outputDirectory);
                }

            }
            catch (Exception ex)
            {
                // Top-level failures use the standard MessageBox without a caption, unlike the
                // TopMostMessageBox used for the summary.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the same batch as the method above, but passes code 17 to ReadFolderStructure. The
        /// same rules hold here: srchItemDB needs an entry for every index of srcMboxFiles, and a
        /// file whose relative cut fails is skipped with no log entry.
        /// </summary>
        private void btnConvertFromMboxToEML_Click()
        {
            try
            {
                // With an empty srcMboxFiles the loop body never runs. Because isCancelled stays
                // as it was, the summary still reads "Completed" and CreateCSV still runs.
                for (int lp = 0; lp <= srcMboxFiles.Count - 1; lp++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strDestinationDirectory = "";
                        string fileName = string.Empty;
                        // LastIndexOf looks only for a backslash. A path that uses forward slashes
                        // is therefore treated as having no folder part and gets an empty
                        // fileName.
                        int Index = srcMboxFiles[lp].ToString().LastIndexOf('\\');
                        if (Index != -1)
                        {
                            fileName = srcMboxFiles[lp].ToString().Substring(Index + 1);
                        }
                        strDestinationDirectory = destinationTextBox.Text;
                        relativePath = string.Empty;
                        // The layout-keeping branch is taken when includeAllFiles is set or the file
                        // name starts with "~". It relies on the path beginning with
                        // strSourceDirectory plus a separator.
                        if (includeAllFiles || fileName.IndexOf("~", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // Example: strSourceDirectory "C:\in" with the source
                                // "C:\in\a.mbox" gives relativePath "a.mbox". A source of exactly
                                // "C:\in" calls Substring(6) on a 5-character string, which
                                // throws, so the catch skips the file.
                                int startindex = strSourceDirectory.Length;
                                string sourceFilePath = srcMboxFiles[lp].ToString();
                                relativePath = sourceFilePath.Substring(startindex + 1);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (chkAllInOneFolder.Checked)
                                strDestinationDirectory = destinationTextBox.Text;
                            else
                            {
                                // On this branch ReadFolderStructure receives an empty
                                // relativePath together with the per-file folder.
                                strDestinationDirectory = destinationTextBox.Text + '\\' + fileName;
                                Directory.CreateDirectory(strDestinationDirectory);
                            }
                        }
                        // Code 17 is the only argument that differs from the calls in the other
                        // five methods.
                        ReadFolderStructure(17, null, strDestinationDirectory, srcMboxFiles[lp].ToString(), "", null, null, null, null, relativePath, srchItemDB[lp]);
                    }
                    catch (Exception ex)
                    {
                        // A failing file does not undo outputs already written for earlier files.
                        // The loop carries on with lp + 1.
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[lp] + ": " + ex.Message);
                    }
                }
                string strMessage;
                if (!isCancelled)
                    strMessage = "Completed  and Saved to the directory ";
                else
                    strMessage = "Cancelled  and Saved to the directory ";
                strMessage += (destinationTextBox.Text.Trim());
                try
                {
                    string strLine;
                    strLine = Path.DirectorySeparatorChar.ToString() + destinationTextBox.Text.Trim();
                    WriteLog(strLine);
                    // Only the logged text depends on isCancelled here. The summary string was
                    // already fixed above.
                    if (isCancelled)
                    {
                        strLine = "Generating ZIP file  ";
                        WriteLog(strLine);
                    }
                    else
                    {
                        strLine = "Generating RAR file  ";
                        WriteLog(strLine);
                    }
                }
                catch
                {
                }
                // outputDirectory is read from the text box before CreateCSV runs and keeps its
                // surrounding spaces.
                string outputDirectory = destinationTextBox.Text;
                CreateCSV();
                TopMostMessageBox.Show(strMessage, this.caption);
                if (attachmentOnlyMode)
                {
                    TopMostMessageBox.Show("Attachment Only Mode", this.caption);
                }
                if (showExtraMessage)
                {
                    TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", this.caption);
                }
                // The log name ConversionLog.txt is fixed, so every run checks the same file under
                // reportFilePath.
                string LogfilePathName = reportFilePath + "\\ConversionLog.txt";
                if (System.IO.File.Exists(LogfilePathName))
                    Process.Start("explorer.exe", LogfilePathName);

                if (Directory.Exists(outputDirectory))
                {
                    Process.Start("explorer.exe", outputDirectory);
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same batch with code 18 passed to ReadFolderStructure. The folder choice, the
        /// error handling and the closing boxes match the other five methods step by step.
        /// </summary>
        private void btnConvertFromMboxToTXT_Click()
        {
            try
            {
                for (int lp = 0; lp <= srcMboxFiles.Count - 1; lp++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strDestinationDirectory = "";
                        string fileName = string.Empty;
                        // Only the text after the last backslash becomes fileName.
                        // "C:\in\sub\box.mbox" gives "box.mbox", and its folder part "sub" is
                        // dropped on the flat and per-file branches.
                        int Index = srcMboxFiles[lp].ToString().LastIndexOf('\\');
                        if (Index != -1)
                        {
                            fileName = srcMboxFiles[lp].ToString().Substring(Index + 1);
                        }
                        strDestinationDirectory = destinationTextBox.Text;
                        relativePath = string.Empty;
                        // The layout-keeping branch is taken when includeAllFiles is set or the file
                        // name starts with "~". Otherwise the output goes flat or into a per-file
                        // folder, depending on the checkbox.
                        if (includeAllFiles || fileName.IndexOf("~", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // With includeAllFiles set, every file takes this branch. The
                                // destination stays at the text box root, and this method creates
                                // no per-file folder.
                                int startindex = strSourceDirectory.Length;
                                string sourceFilePath = srcMboxFiles[lp].ToString();
                                relativePath = sourceFilePath.Substring(startindex + 1);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (chkAllInOneFolder.Checked)
                                strDestinationDirectory = destinationTextBox.Text;
                            else
                            {
                                strDestinationDirectory = destinationTextBox.Text + '\\' + fileName;
                                // Directory.CreateDirectory also creates any missing parent
                                // folders, so the destination root need not exist beforehand on
                                // this branch.
                                Directory.CreateDirectory(strDestinationDirectory);
                            }
                        }
                        // Code 18 selects this method's output. Any exception from this call is
                        // logged, and the loop moves to the next file.
                        ReadFolderStructure(18, null, strDestinationDirectory, srcMboxFiles[lp].ToString(), "", null, null, null, null, relativePath, srchItemDB[lp]);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and noted in showExtraMessage, so the loop can
                        // finish even when a single file fails.
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[lp] + ": " + ex.Message);
                    }
                }
                string strMessage;
                if (!isCancelled)
                    strMessage = "Completed  and Saved to the directory ";
                else
                    strMessage = "Cancelled  and Saved to the directory ";
                strMessage += (destinationTextBox.Text.Trim());
                try
                {
                    string strLine;
                    strLine = Path.DirectorySeparatorChar.ToString() + destinationTextBox.Text.Trim();
                    // The first log line is written for both completed and cancelled runs, before
                    // the line whose wording depends on isCancelled.
                    WriteLog(strLine);
                    if (isCancelled)
                    {
                        strLine = "Generating ZIP file  ";
                        WriteLog(strLine);
                    }
                    else
                    {
                        strLine = "Generating RAR file  ";
                        WriteLog(strLine);
                    }
                }
                catch
                {
                }
                string outputDirectory = destinationTextBox.Text;
                // CreateCSV runs here for this output code too. All six methods call it at the
                // same point.
                CreateCSV();
                TopMostMessageBox.Show(strMessage, this.caption);
                if (attachmentOnlyMode)
                {
                    TopMostMessageBox.Show("Attachment Only Mode", this.caption);
                }
                if (showExtraMessage)
                {
                    TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", this.caption);
                }

                // The log path comes from reportFilePath and may differ from the output
                // folder that opens next.
                string LogfilePathName = reportFilePath + "\\ConversionLog.txt";
                if (System.IO.File.Exists(LogfilePathName))
                    Process.Start("explorer.exe", LogfilePathName);

                // Directory.Exists returns false for an empty or malformed text box value, so in
                // that case no folder window opens.
                if (Directory.Exists(outputDirectory))
                {
                    Process.Start("explorer.exe", outputDirectory);
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the same batch with code 19 passed to ReadFolderStructure. Like the other five
        /// methods, it also calls CreateCSV after the loop, so the per-file work and that call both
        /// happen in one run.
        /// </summary>
        private void btnConvertFromMboxToCSV_Click()
        {
            try
            {
                for (int lp = 0; lp <= srcMboxFiles.Count - 1; lp++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strDestinationDirectory = "";
                        string fileName = string.Empty;
                        // The whole path string is built again for each use through ToString.
                        // Every use reads the same element srcMboxFiles[lp].
                        int Index = srcMboxFiles[lp].ToString().LastIndexOf('\\');
                        if (Index != -1)
                        {
                            fileName = srcMboxFiles[lp].ToString().Substring(Index + 1);
                        }
                        strDestinationDirectory = destinationTextBox.Text;
                        relativePath = string.Empty;
                        // The layout-keeping branch is taken when includeAllFiles is set or the file
                        // name starts with "~". Other files follow chkAllInOneFolder.
                        if (includeAllFiles || fileName.IndexOf("~", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // startindex is the length of strSourceDirectory. With "D:\mail"
                                // (length 7) and the source "D:\mail\x\y.mbox", relativePath
                                // becomes "x\y.mbox".
                                int startindex = strSourceDirectory.Length;
                                string sourceFilePath = srcMboxFiles[lp].ToString();
                                relativePath = sourceFilePath.Substring(startindex + 1);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (chkAllInOneFolder.Checked)
                                strDestinationDirectory = destinationTextBox.Text;
                            else
                            {
                                // The subfolder name is joined with a literal backslash onto the
                                // untrimmed text box value.
                                strDestinationDirectory = destinationTextBox.Text + '\\' + fileName;
                                Directory.CreateDirectory(strDestinationDirectory);
                            }
                        }
                        // Code 19 selects this method's output. strDestinationDirectory is the
                        // root or the per-file folder, depending on the branch taken above.
                        ReadFolderStructure(19, null, strDestinationDirectory, srcMboxFiles[lp].ToString(), "", null, null, null, null, relativePath, srchItemDB[lp]);
                    }
                    catch (Exception ex)
                    {
                        // Failures in Directory.CreateDirectory and in ReadFolderStructure both
                        // reach this catch and are logged the same way.
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[lp] + ": " + ex.Message);
                    }
                }
                string strMessage;
                if (!isCancelled)
                    strMessage = "Completed  and Saved to the directory ";
                else
                    strMessage = "Cancelled  and Saved to the directory ";
                strMessage += (destinationTextBox.Text.Trim());
                try
                {
                    string strLine;
                    strLine = Path.DirectorySeparatorChar.ToString() + destinationTextBox.Text.Trim();
                    WriteLog(strLine);
                    if (isCancelled)
                    {
                        strLine = "Generating ZIP file  ";
                        WriteLog(strLine);
                    }
                    else
                    {
                        strLine = "Generating RAR file  ";
                        WriteLog(strLine);
                    }
                }
                catch
                {
                }
                string outputDirectory = destinationTextBox.Text;
                // The CSV step runs before the user sees any result box, so its work is finished
                // by the time the summary appears.
                CreateCSV();
                TopMostMessageBox.Show(strMessage, this.caption);
                if (attachmentOnlyMode)
                {
                    TopMostMessageBox.Show("Attachment Only Mode", this.caption);
                }
                if (showExtraMessage)
                {
                    TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", this.caption);
                }
                // The log path is built from reportFilePath, while the folder window uses the
                // destination text. The two can point to different places.
                string LogfilePathName = reportFilePath + "\\ConversionLog.txt";
                if (System.IO.File.Exists(LogfilePathName))
                    Process.Start("explorer.exe", LogfilePathName);

                if (Directory.Exists(outputDirectory))
                {
                    Process.Start("explorer.exe", outputDirectory);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the same batch with code 2 passed to ReadFolderStructure. The steps match the other
        /// five methods, including the skip for files outside strSourceDirectory and the closing
        /// CreateCSV call.
        /// </summary>
        private void btnConvertToWordDocx_Click()
        {
            try
            {
                // The bound Count - 1 makes the loop cover indices 0 to Count - 1 inclusive, the
                // same range as lp < Count.
                for (int lp = 0; lp <= srcMboxFiles.Count-1; lp++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strDestinationDirectory = "";
                        string fileName = string.Empty;
                        int Index = srcMboxFiles[lp].ToString().LastIndexOf('\\');
                        if (Index != -1)
                        {
                            fileName = srcMboxFiles[lp].ToString().Substring(Index + 1);
                        }
                        strDestinationDirectory = destinationTextBox.Text;
                        relativePath = string.Empty;
                        // The layout-keeping branch is taken when includeAllFiles is set or the file
                        // name starts with "~". Unchecked chkAllInOneFolder gives each file
                        // its own subfolder.
                        if (includeAllFiles || fileName.IndexOf("~", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                int startindex = strSourceDirectory.Length;
                                string sourceFilePath = srcMboxFiles[lp].ToString();
                                // For a "~" file without includeAllFiles, the relative path still
                                // comes from strSourceDirectory. For example, "C:\in\~a.mbox"
                                // gives "~a.mbox".
                                relativePath = sourceFilePath.Substring(startindex + 1);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                            {
                            // chkAllInOneFolder is read from the control on every pass, so each
                            // file uses the checkbox state at that moment.
                            if (chkAllInOneFolder.Checked)
                                strDestinationDirectory = destinationTextBox.Text;
                            else
                            {
                                strDestinationDirectory = destinationTextBox.Text + '\\' + fileName;
                                Directory.CreateDirectory(strDestinationDirectory);
                            }
                        }
                        // Code 2 selects this method's output. The fifth argument is always an
                        // empty string in these calls.
                        ReadFolderStructure(2, null, strDestinationDirectory, srcMboxFiles[lp].ToString(), "", null, null, null, null, relativePath, srchItemDB[lp]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        // The entry in the log names the failing source, so the closing box can
                        // refer the user to the log.
                        WriteLog(srcMboxFiles[lp] + ": " + ex.Message);
                    }
                }
                string strMessage;
                if (!isCancelled)
                    strMessage = "Completed  and Saved to the directory ";
                else
                    strMessage = "Cancelled  and Saved to the directory ";
                strMessage += (destinationTextBox.Text.Trim());
                try
                {
                    string strLine;
                    strLine = Path.DirectorySeparatorChar.ToString() + destinationTextBox.Text.Trim();
                    WriteLog(strLine);
                    if (isCancelled)
                    {
                        strLine = "Generating ZIP file  ";
                        WriteLog(strLine);
                    }
                    else
                    {
                        strLine = "Generating RAR file  ";
                        WriteLog(strLine);
                    }
                }
                catch
                {
                }
                string outputDirectory = destinationTextBox.Text;
                CreateCSV();
                // The summary is the first of up to three modal boxes shown in a fixed order:
                // summary, attachment mode, then errors.
                TopMostMessageBox.Show(strMessage, this.caption);
                if (attachmentOnlyMode)
                {
                    TopMostMessageBox.Show("Attachment Only Mode", this.caption);
                }
                if (showExtraMessage)
                {
                    TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", this.caption);
                }
                    // The log file opens before the output folder. Each opens only if its path
                    // exists at that moment.
                    string LogfilePathName = reportFilePath + "\\ConversionLog.txt";
                    if (System.IO.File.Exists(LogfilePathName))
                        Process.Start("explorer.exe", LogfilePathName);

                if (Directory.Exists(outputDirectory))
                {
                    Process.Start("explorer.exe", outputDirectory);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the same batch with code 1 passed to ReadFolderStructure. As in the other five
        /// methods, cancellation is checked once before each file, and the closing summary, CSV and
        /// windows follow whether or not the run was cancelled.
        /// </summary>
        private void btnConvertToDefaultFormat_Click()
        {
            try
            {
                for (int lp = 0; lp <= srcMboxFiles.Count - 1; lp++)
                {
                    try
                    {
                        if (isCancelled)
                            break;
                        string strDestinationDirectory = "";
                        string fileName = string.Empty;
                        // For "C:\in\box.mbox", LastIndexOf returns 5 and Substring(6) gives
                        // "box.mbox".
                        int Index = srcMboxFiles[lp].ToString().LastIndexOf('\\');
                        if (Index != -1)
                        {
                            fileName = srcMboxFiles[lp].ToString().Substring(Index + 1);
                        }
                        strDestinationDirectory = destinationTextBox.Text;
                        relativePath = string.Empty;
                        // The layout-keeping branch is taken when includeAllFiles is set or the file
                        // name starts with "~". The relative name is cut after strSourceDirectory
                        // and one separator.
                        if (includeAllFiles || fileName.IndexOf("~", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // The +1 skips the single separator that is expected between
                                // strSourceDirectory and the rest of the path.
                                int startindex = strSourceDirectory.Length;
                                string sourceFilePath = srcMboxFiles[lp].ToString();
                                relativePath = sourceFilePath.Substring(startindex + 1);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (chkAllInOneFolder.Checked)
                                strDestinationDirectory = destinationTextBox.Text;
                            else
                            {
                                // Example: destination "D:\out" and fileName "box.mbox" give the
                                // folder "D:\out\box.mbox", which is created before the call.
                                strDestinationDirectory = destinationTextBox.Text + '\\' + fileName;
                                Directory.CreateDirectory(strDestinationDirectory);
                            }
                        }
                        // Code 1 selects this method's output. Errors are logged per file, so
                        // the summary still appears when every file fails.
                        ReadFolderStructure(1, null, strDestinationDirectory, srcMboxFiles[lp].ToString(), "", null, null, null, null, relativePath, srchItemDB[lp]);
                    }
                    catch (Exception ex)
                    {
                        // The catch keeps the failure local to this file. The closing steps still
                        // run after the last index.
                        showExtraMessage = true;
                        WriteLog(srcMboxFiles[lp] + ": " + ex.Message);
                    }
                }
                string strMessage;
                if (!isCancelled)
                    strMessage = "Completed  and Saved to the directory ";
                else
                    strMessage = "Cancelled  and Saved to the directory ";
                // The directory part of the message is trimmed, so trailing spaces typed in the
                // box do not appear in the summary.
                strMessage += (destinationTextBox.Text.Trim());
                try
                {
                    string strLine;
                    strLine = Path.DirectorySeparatorChar.ToString() + destinationTextBox.Text.Trim();
                    // This line repeats the destination in the log, prefixed by the platform
                    // separator character.
                    WriteLog(strLine);
                    if (isCancelled)
                    {
                        strLine = "Generating ZIP file  ";
                        WriteLog(strLine);
                    }
                    else
                    {
                        strLine = "Generating RAR file  ";
                        WriteLog(strLine);
                    }
                }
                catch
                {
                }
                string outputDirectory = destinationTextBox.Text;
                CreateCSV();
                // The summary text depends only on isCancelled and says nothing about how many
                // files converted.
                TopMostMessageBox.Show(strMessage, this.caption);
                if (attachmentOnlyMode)
                {
                    TopMostMessageBox.Show("Attachment Only Mode", this.caption);
                }
                if (showExtraMessage)
                {
                    TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", this.caption);
                }
                string LogfilePathName = reportFilePath + "\\ConversionLog.txt";
                if (System.IO.File.Exists(LogfilePathName))
                    Process.Start("explorer.exe", LogfilePathName);

                // Only an existing folder is handed to explorer.exe. A missing one is silently
                // skipped.
                if (Directory.Exists(outputDirectory))
                {
                    Process.Start("explorer.exe", outputDirectory);
                }
            }
            catch (Exception ex)
            {
                // The outer catch stops the method. Any boxes or windows after the failing step
                // are not shown.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

    }
}
