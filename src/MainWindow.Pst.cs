/*
 * Converts a list of source folders into one or more Unicode PST files with Aspose.Email, writes
 * progress to a log and shows a summary at the end. AsposeConversion walks srcMboxFiles in order.
 * For each folder it picks a target PST folder and a relative path, then hands both to
 * ReadFolderStructure. With FolderPerPst checked, it opens a separate PST each time the matched
 * special folder name changes. CheckPstSize, given the folder being written, closes the current
 * file once it passes the size limit, starts a numbered continuation file, rebuilds the current
 * folder path there and hands the new folder back through its ref parameter. Both methods share
 * writtenPstFile, pstFilePath, newPstFolderPath and newPstName, which AsposeConversion sets before
 * the folders are read.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

#endregion Namespaces

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        #region Fields

        // Stores the index of the general conversion option
        private int intGeneralOption;

        // Size limit of a PST before the next one is started (see CheckPstSize)
        private int splitSizeOption = 0;

        /// <summary>
        /// Most recent folder created at the top of a continuation PST. In this file it is only
        /// assigned, by CheckPstSize.
        /// </summary>
        private FolderInfo lastCreatedFolderInfo;

        // Stores variable to check if new pst has crossed 2/5/10 GB
        private bool newPSTCreated = false;

        // Source folder whose name is used when a new PST is started
        private string folderPath_OE;

        // Stores the path of the output PST file
        private string newPstFolderPath;

        // Stores the display name of the output PST
        private string newPstName;

        // Display Names?
        private CheckBox objWithNamesCheckBox;

        /// <summary>
        /// When checked, folders are grouped into one PST per name in strSpecialDirNames instead of
        /// all going into the single PST at the destination path. It also changes the summary text
        /// and the reported file name.
        /// </summary>
        private CheckBox FolderPerPst;

        // Stores the destination output file stores path of the .pst file to be extracted.
        private string pstFilePath;

        // Source directory
        public string strSourceDirectory;

        // Folder names that each get their own PST
        private System.Collections.Generic.List<string> strSpecialDirNames;

        // Number of PST files started because of the size limit
        private int splitCount = 0;

        /// <summary>
        /// The PST open for writing. AsposeConversion creates it up front or per matched folder
        /// name, and CheckPstSize swaps it for a continuation file. It is disposed before each
        /// replacement and at the end of the run.
        /// </summary>
        private PersonalStorage writtenPstFile;

        // Source folders to convert
        public ArrayList srcMboxFiles;

        /// <summary>
        /// Tree nodes read by index alongside srcMboxFiles. Entry fileIndex is passed to
        /// ReadFolderStructure for the folder at the same index, so a missing entry makes that
        /// folder fail and be logged.
        /// </summary>
        public List<TreeNode> srchItemDB;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Fills the log title strings for general options 1 to 8, and every branch assigns the
        /// same texts. Only option 1 sets strReadingFolStrTitle, so for options 2 to 8 that
        /// argument keeps what the caller passed in. Any other option value leaves all seven
        /// arguments unchanged.
        /// </summary>
        private void GetTitlesInMultipleLanguages(
         ref string strOutFileLogNotification,
         ref string strConversionInitializingTitle,
         ref string strThreadStartedTitle,
         ref string strSkipSystemFilesTitle,
         ref string strReadingFolStrTitle,
         ref string strCStartTitle,
         ref string strCEndTitle)
        {
            if (intGeneralOption == 1)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strReadingFolStrTitle = "***Reading folder structure and messages***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 2)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 3)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 4)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 5)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 6)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 7)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
            else if (intGeneralOption == 8)
            {
                strOutFileLogNotification = "===Conversion Log File===";
                strConversionInitializingTitle = "***Conversion initializing***";
                strThreadStartedTitle = "***Thread started***";
                strSkipSystemFilesTitle = "***Skipped system files while converting OE --> PST***";
                strCStartTitle = "***Conversion Start***";
                strCEndTitle = "***Conversion End***";
            }
        }

        /// <summary>
        /// Runs the whole conversion: it prepares the output PST, feeds each source folder to
        /// ReadFolderStructure, then closes the file, ends the log, reports the result and opens
        /// the log and output folder in Explorer. Exceptions outside the per-folder handling reach
        /// the outer catch, which shows the message and resets the controls.
        /// </summary>
        private void AsposeConversion()
        {
            try
            {
                string strOutFileLogNotification = string.Empty;
                string strSubject = string.Empty;
                
                
                
                string strPath = string.Empty;
                bool isFirstLoop = true;
                string currentFileName = string.Empty;
                int fileIndex = 0;

                // In single-PST mode one file at the destination path receives every folder, so it
                // is created before the loop. In per-folder mode creation waits until the first
                // matching folder name is known. The display name also becomes the base of split
                // names in CheckPstSize.
                if (!FolderPerPst.Checked)
                {
                    newPstFolderPath = destinationTextBox.Text;
                    pstFilePath = newPstFolderPath;
                    newPstName = saveFileDialog.FileName;

                    writtenPstFile = PersonalStorage.Create(destinationTextBox.Text.Trim(), FileFormatVersion.Unicode);
                    writtenPstFile.Store.ChangeDisplayName(newPstName);
                }

                isFirstLoop = true;
                currentFileName = "";
                fileIndex = 0;
                showExtraMessage = false;

                // Main loop
                while (fileIndex < srcMboxFiles.Count)
                {
                    try
                    {
                        // Cancellation is checked only between folders, so a folder already being
                        // read finishes before the loop stops.
                        if (isCancelled)
                            break;

                        // New loop for each MBOX
                        FolderInfo folderInfo_Write = null;
                        bool skipFile = false;
                        string fileName = string.Empty;
                        // Takes the last path segment. A path without a backslash leaves fileName
                        // empty, which only matters for the _UNFILED test below.
                        int fileNameIndex = srcMboxFiles[fileIndex].ToString().LastIndexOf('\\');
                        if (fileNameIndex != -1)
                        {
                            fileName = srcMboxFiles[fileIndex].ToString().Substring(fileNameIndex + 1);
                        }

                        // Cleared on each pass, so a folder that sets no relative path does not
                        // reuse the previous folder's value.
                        relativePath = "";

                        // Folders are routed to a PST only when includeAllFiles is set or the
                        // file name begins with "_UNFILED". In any other case folderInfo_Write
                        // stays null when it is passed to ReadFolderStructure.
                        if (includeAllFiles || fileName.IndexOf("_UNFILED", 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (FolderPerPst.Checked)
                            {
                                try
                                {
                                    fileName = "";
                                    int index = -1;
                                    // Finds the first special name that occurs anywhere in the
                                    // source path, ignoring case, so list order decides when
                                    // several match. Example: with "Inbox" in the list,
                                    // "D:\Mail\inbox\Work" matches at index 8. relativePath then
                                    // becomes "inbox\Work", then "\Work" once the name is removed,
                                    // then "Work".
                                    for (int findIndex = 0; findIndex < strSpecialDirNames.Count; findIndex++)
                                    {
                                        string tmpFolderName = strSpecialDirNames[findIndex];

                                        if (srcMboxFiles[fileIndex].ToString().IndexOf(tmpFolderName, 0, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            index = srcMboxFiles[fileIndex].ToString().IndexOf(tmpFolderName, 0, StringComparison.OrdinalIgnoreCase);
                                            fileName = tmpFolderName;

                                            try
                                            {
                                                relativePath = srcMboxFiles[fileIndex].ToString().Substring(index);
                                                // Only the matched name at the start is removed,
                                                // whatever its case; deeper segments keep theirs.
                                                relativePath = relativePath.Substring(fileName.Length);

                                                if (relativePath.IndexOf("\\") == 0)
                                                {
                                                    relativePath = relativePath.Substring(1);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            break;
                                        }
                                    }

                                    // No matching folder name, so this source folder is skipped
                                    if (fileName == "")
                                    {
                                        skipFile = true;
                                    }
                                    else if (currentFileName != fileName)
                                    {
                                        // A new PST is opened only when the matched name differs
                                        // from the previous one, so consecutive folders with the
                                        // same name share a file. The previous file is disposed
                                        // first.
                                        currentFileName = fileName;

                                        if (writtenPstFile != null)
                                            writtenPstFile.Dispose();

                                        // Drops the last four characters (the extension) of the
                                        // destination path and appends the folder name. Example:
                                        // "C:\Out\mail.pst" with "Inbox" gives
                                        // "C:\Out\mail_Inbox.pst".
                                        string perFolderPstPath = destinationTextBox.Text.Substring(0, destinationTextBox.Text.Length - 4);
                                        perFolderPstPath = perFolderPstPath + "_" + fileName + ".pst";

                                        // A PST with this name already exists, so a number is
                                        // appended since .pst's with the same name cannot be
                                        // created in the same directory
                                        if (File.Exists(perFolderPstPath))
                                        {
                                            int i = 0;
                                            // Tries at most 100 numbered names and stops at the
                                            // first path that does not exist yet.
                                            while (i < 100)
                                            {
                                                perFolderPstPath = destinationTextBox.Text.Substring(0, destinationTextBox.Text.Length - 4);

                                                fileName = fileName + "_" + i.ToString();

                                                perFolderPstPath = perFolderPstPath + "_" + fileName + ".pst";
                                                if (!File.Exists(perFolderPstPath))
                                                    break;

                                                i++;
                                            }
                                        }

                                        string perFolderPstName = saveFileDialog.FileName + "_" + fileName;

                                        // These fields must follow the new file, because
                                        // CheckPstSize reads the size from pstFilePath and builds
                                        // split names from newPstFolderPath and newPstName.
                                        newPstFolderPath = perFolderPstPath;
                                        pstFilePath = newPstFolderPath;
                                        newPstName = perFolderPstName;

                                        writtenPstFile = PersonalStorage.Create(perFolderPstPath.Trim(), FileFormatVersion.Unicode);
                                        writtenPstFile.Store.ChangeDisplayName(perFolderPstName);

                                        // Folders go straight under the root of the per-folder
                                        // PST, and relativePath carries the rest of their
                                        // location.
                                        folderInfo_Write = writtenPstFile.RootFolder;
                                    }
                                    else
                                        folderInfo_Write = writtenPstFile.RootFolder;
                                }
                                catch (Exception ex)
                                {
                                    // A PST that can't be made or switched to takes no folder.
                                    skipFile = true;
                                    showExtraMessage = true;
                                    WriteLog("Failed to convert " + srcMboxFiles[fileIndex] + ": " + ex.Message);
                                }
                            }
                            else
                            {
                                // In single-PST mode the relative path is whatever follows
                                // strSourceDirectory plus one separator. A source path no longer
                                // than strSourceDirectory makes Substring throw, and the folder is
                                // then skipped.
                                folderInfo_Write = writtenPstFile.RootFolder;

                                try
                                {
                                    int tmpIndex = strSourceDirectory.Length;
                                    string sourceFolderPath = srcMboxFiles[fileIndex].ToString();

                                    relativePath = sourceFolderPath.Substring(tmpIndex + 1);
                                }
                                catch (Exception)
                                {
                                    skipFile = true;
                                }
                            }
                        }

                        // Per pass, only the target folder, the source path, relativePath and the
                        // matching tree node vary. strPath stays empty and the other optional
                        // arguments are null.
                        if (!skipFile)
                            ReadFolderStructure(0, folderInfo_Write, "", srcMboxFiles[fileIndex].ToString(), strPath, null, null, null, null, relativePath, srchItemDB[fileIndex]);
                    }
                    catch (Exception ex)
                    {
                        showExtraMessage = true;
                        WriteLog("Failed to convert " + srcMboxFiles[fileIndex] + ": " + ex.Message);
                    }
                    // The index advances after each folder. The catch logs a failing folder and
                    // passes over it without stopping the remaining ones.
                    fileIndex++;
                } // end of main loop

                // Closes whichever PST is still open, which may be the last per-folder file or the
                // latest split file from CheckPstSize.
                if (writtenPstFile != null)
                    writtenPstFile.Dispose();

                // A stopped run, or one with a failed folder or item (see the log), is no success.
                string strRunEnd = isCancelled ? "was stopped." : showExtraMessage ? "ended with errors, see the log file." : "completed successfully.";
                if (FolderPerPst.Checked)
                    strOutFileLogNotification = "Outlook Express to Outlook PST conversion " + strRunEnd + Environment.NewLine + "PST files are generated, ";
                else
                    strOutFileLogNotification = "Outlook Express to Outlook PST conversion " + strRunEnd + Environment.NewLine + "PST file is generated, ";

                string reportedName = destinationTextBox.Text.Trim();

                // When names are written or folders get their own PSTs, the reported name is the
                // destination path with its four-character extension replaced. Example:
                // "C:\Out\mail.pst" becomes "C:\Out\mail_fullexport.txt".
                if (objWithNamesCheckBox.Checked || FolderPerPst.Checked)
                {
                    reportedName = reportedName.Substring(0, reportedName.Length - 4);
                    reportedName = reportedName + "_fullexport.txt";
                }

                strOutFileLogNotification += "@ " + reportedName;

                // Failures while writing these log lines are swallowed, so the summary and
                // Explorer windows still appear.
                try
                {
                    var strOutputFileLogLine = "Output file: " + reportedName;
                    WriteLog(strOutputFileLogLine);

                    if (isCancelled)
                        WriteLog("***Conversion Cancelled***");
                    else
                        WriteLog("***Conversion End***");
                }
                catch
                {
                }

                // Directory part of the destination path, including its trailing backslash. It
                // stays empty when the path has no backslash; Directory.Exists then returns false
                // and no folder is opened.
                string strPstDirectory = string.Empty;
                int lastSlashIndex = destinationTextBox.Text.LastIndexOf('\\');
                if (lastSlashIndex != -1)
                {
                    strPstDirectory = destinationTextBox.Text.Remove(lastSlashIndex + 1);
                }

                // Controls are reset before the blocking message box, so the window is idle again
                // while the user reads the result.
                ResetControls();

                MainWindow.TopMostMessageBox.Show(strOutFileLogNotification, caption);

                // When any folder or item failed, a second message box follows the summary.
                if (showExtraMessage)
                {
                    strOutFileLogNotification = "Completed Conversion from PST.";
                    MainWindow.TopMostMessageBox.Show(strOutFileLogNotification, caption);
                }

                // open the log file after processing to look at for errors.
                var conversionLogFilePath = reportFilePath + @"\ConversionLog.txt";
                // The log is opened in Explorer only if it exists under reportFilePath.
                if (File.Exists(conversionLogFilePath))
                {
                    System.Diagnostics.Process.Start("explorer.exe", conversionLogFilePath);
                }

                if (Directory.Exists(strPstDirectory))
                {
                    // May throw an exception if the user has no permission.
                    System.Diagnostics.Process.Start("explorer.exe", strPstDirectory);
                }
            }
            catch (Exception ep)
            {
                MessageBox.Show(ep.Message);
                ResetControls();
            }
        }

        /// <summary>
        /// Compares the size of the file at pstFilePath with the split limit. When the limit is
        /// exceeded, it closes writtenPstFile, opens the next numbered file and points
        /// folderInfo_Write at a copy of the current folder path inside it, so the caller's later
        /// writes go to the new file. All errors are swallowed, so on failure the caller keeps
        /// either the folder it passed in or one already moved.
        /// </summary>
        public void CheckPstSize(ref FolderInfo folderInfo_Write, string strTreePath, string strCurrentFolder)
        {
            try
            {
                // Only a size strictly above the limit triggers a split; a file exactly at the
                // limit is kept.
                long pstFileSize = new System.IO.FileInfo(pstFilePath).Length;
                // The limit follows splitSizeOption: 0 is 2 GB, 1 is 5 GB, 2 is 10 GB, and any other
                // value keeps the 2 GB default. The size is read from pstFilePath, so that field
                // must always point at the file currently open in writtenPstFile.
                long compareFileSize = 2147483648; // 2GB
                if (splitSizeOption == 0)
                    compareFileSize = 2147483648; // 2GB == (2048*1024*1024) Octet=2,147,483,648
                else if (splitSizeOption == 1)
                    compareFileSize = 5368709120; // 5GB
                else if (splitSizeOption == 2)
                    compareFileSize = 10737418240; // 10GB

                // General Conversion Code
                if (pstFileSize > compareFileSize)
                {
                    // In this file newPSTCreated is only ever set to true here, never cleared.
                    newPSTCreated = true;
                    // splitCount is never reset, so split numbers keep rising
                    // across every source folder and every per-folder PST in the run.
                    splitCount += 1;

                    // The old file is disposed before the replacement is created. The caller
                    // continues with the folderInfo_Write handed back through the ref parameter.
                    writtenPstFile.Dispose();

                    string nextPstPath = newPstFolderPath;

                    // The next file is named from newPstFolderPath, not from the previous split
                    // file, so the names do not grow with each split. For example,
                    // "C:\Out\mail.pst" with splitCount 2 becomes "C:\Out\mail_2.pst". The last
                    // four characters are assumed to be ".pst".
                    nextPstPath = nextPstPath.Remove(nextPstPath.Length - 4, 4);
                    nextPstPath = nextPstPath + "_" + splitCount.ToString() + ".pst";

                    pstFilePath = nextPstPath;
                    writtenPstFile = PersonalStorage.Create(nextPstPath, FileFormatVersion.Unicode);

                    // The display name gets the same number as the file, so "mail" becomes
                    // "mail_2".
                    string storeDisplayName = newPstName + "_" + splitCount.ToString();
                    writtenPstFile.Store.ChangeDisplayName(storeDisplayName);

                    string sourceOESubFolderName = string.Empty;
                    // The new PST's top folder is named after the last segment of folderPath_OE.
                    // Without a backslash that name stays empty.
                    int index = folderPath_OE.LastIndexOf('\\');
                    if (index != -1)
                    {
                        sourceOESubFolderName = folderPath_OE.Substring(index + 1);
                    }

                    try
                    {
                        folderInfo_Write = writtenPstFile.RootFolder.AddSubFolder(sourceOESubFolderName);

                        lastCreatedFolderInfo = folderInfo_Write;
                    }
                    catch
                    {
                        // Without that folder the path is rebuilt below the new PST's root, so no
                        // item goes to the closed one.
                        folderInfo_Write = writtenPstFile.RootFolder;
                    }

                    // This recreates the current folder path below the new folder
                    try
                    {
                        // Walks strCurrentFolder one backslash-separated segment at a time,
                        // reusing a subfolder that already exists and adding it otherwise.
                        // Example: "Inbox\Work\2020" yields Inbox, then Work under it, then 2020,
                        // and folderInfo_Write ends on 2020.
                        string tempStr = strCurrentFolder;
                        int start = 1;
                        while (start != -1)
                        {
                            start = tempStr.IndexOf('\\');
                            if (start != -1)
                            {
                                string folderName = tempStr.Substring(0, start);
                                FolderInfo subFolder = folderInfo_Write.GetSubFolder(folderName);
                                if (subFolder == null)
                                    folderInfo_Write = folderInfo_Write.AddSubFolder(folderName);
                                else
                                    folderInfo_Write = subFolder;

                                // Removes the segment and its backslash so the next IndexOf finds
                                // the following separator.
                                tempStr = tempStr.Remove(0, start + 1);
                            }
                            else
                            {
                                FolderInfo subFolder = folderInfo_Write.GetSubFolder(tempStr);
                                if (subFolder == null)
                                {
                                    folderInfo_Write = folderInfo_Write.AddSubFolder(tempStr);
                                }
                                else
                                    folderInfo_Write = subFolder;

                                // The last segment has no trailing backslash, so handling it ends
                                // the walk.
                                break;
                            }
                        } // done
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
