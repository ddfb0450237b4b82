/*
 * Merges message files into one output file in Latin-1, starting each message with a "<MsgBegin>"
 * line and recording its byte offset and a derived length in folderParentIds and folderRootIds.
 * When sourcepath is missing or is a directory, ConsolidateOutputFiles takes its inputs from the
 * sourceFilePaths list, where existing .pst files are appended as raw bytes. When that list is
 * empty, it takes the 0000000.eml file from each PSTVISION* subfolder of sourcepath instead, and
 * an existing plain file as sourcepath yields an empty output. Before a message is written, an
 * EMLHEAD== marker may be rewritten with a base64 header taken from near the end of the message.
 * In folder mode, X-DOCUMENTPATH lines also make referenced documents be copied beside the output,
 * once IsWithinFolder confirms both paths stay inside their roots. The running offset relies on
 * one byte per char, and LogDebugMessage separately appends lines to a debug file, with every
 * method swallowing its exceptions.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using System.Collections.Generic;

namespace WelneLix {
    public partial class MainWindow : Form {
        // Log message to debug output path
        void LogDebugMessage(string msgfinal) {
            // Creates the log file on first use and appends on later calls, so messages pile up
            // across runs; any failure, such as a missing folder, is swallowed and that message is
            // lost.
            try {
                FileStream fs = null;
                // reportFilePath is joined with no separator, so "C:\logs\" gives
                // "C:\logs\DebugError.txt" while "C:\logs" gives "C:\logsDebugError.txt".
                string fname = reportFilePath + "DebugError.txt";
                FileInfo finfo = new FileInfo(fname);
                if (!finfo.Exists) fs = finfo.Create();
                else fs = new FileStream(fname, FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(msgfinal);
                // Closing the writer flushes the line and also closes fs, which frees the file for
                // the next call.
                sw.Close();
            } catch { return; }
        }

        /// <summary>
        /// Returns true when candidate resolves to a path under baseFolder, comparing full paths
        /// without regard to case; a null or empty base stands for the current directory.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string candidate) {
            try {
                // Trimming and then adding one backslash makes "C:\out" accept "C:\out\a.doc" but
                // reject "C:\outside\a.doc"; GetFullPath also collapses "..", so "C:\out\..\x"
                // becomes "C:\x" and fails.
                string basefull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/') + "\\";
                string full = Path.GetFullPath(candidate);
                return full.StartsWith(basefull, StringComparison.OrdinalIgnoreCase);
            } catch {
                // Malformed paths make GetFullPath throw, and that counts as outside the folder.
                return false;
            }
        }

        /// <summary>
        /// All exceptions below are caught, so this returns true even when nothing was merged;
        /// callers see progress only through status text and the two id lists.
        /// </summary>
        bool ConsolidateOutputFiles(string mergedFile, string sourcepath) {
            try {
                string msgfinal;
                string foldername = sourcepath;
                // FileMode.Create truncates an earlier merged file, and FileShare.None keeps other
                // openers out until fs is closed at the end.
                FileStream fs = new FileStream(mergedFile, FileMode.Create, FileAccess.Write, FileShare.None);
                // Latin-1 writes each char 0-255 as one byte, so the message bytes read below come
                // out unchanged and one char counts as exactly one byte in the offsets below.
                StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding(28591));
                bool fexists = true;
                bool fisdir = false;
                FileAttributes fattr = 0;
                // A sourcepath whose attributes can't be read counts as absent; list mode still
                // works then, but folder mode fails when it lists that path.
                try { fattr = File.GetAttributes(sourcepath); } catch { fexists = false; }
                try {
                    if (fexists) {
                        // This check is true when the attributes include Directory, as a combined
                        // set like "Directory, Archive" or on its own.
                        if ((fattr.ToString().IndexOf("Directory") != -1) || (fattr == FileAttributes.Directory)) {
                            fisdir = true;
                        }
                    }
                } catch {
                }

                try {
                    // An existing plain file as sourcepath skips both branches, so mergedFile is
                    // left empty.
                    if (!fexists || fisdir) {
                        // A non-empty sourceFilePaths always wins over scanning the PSTVISION*
                        // folders; each entry is turned into a path with ToString.
                        if (sourceFilePaths.Count > 0) {
                            long fLen;
                            char[] FileBuff;
                            string strFileBuff;
                            char[] emlHeadBuff;
                            // fCount is the byte offset in mergedFile where the next item will
                            // start; it begins at 0 because the file was just truncated.
                            long fCount = 0;
                            int k = 0, n;
                            string path;
                            while (k < sourceFilePaths.Count) {
                                // Cancellation is only checked between entries, so the message
                                // being written is finished first.
                                if (isCancelled) break;
                                try {
                                    // The status number is 1-based and is posted for every entry,
                                    // including ones that are later skipped.
                                    msgfinal = "End_Processed_" + (k + 1).ToString();
                                    SetStatusText(msgfinal, true);

                                    path = sourceFilePaths[k].ToString();
                                    n = path.LastIndexOf('\\');
                                    // A path with no backslash skips the PST test and is read as a
                                    // message.
                                    if (n != -1) // Should always be TRUE - If we don't have a path at all something is messy!
                                    {
                                        int z = path.LastIndexOf('.');
                                        string ext = path;
                                        // ext keeps everything from the last dot, so
                                        // "C:\in\box.pst" gives ".pst"; a path with no dot makes
                                        // Remove(0, -1) throw, and the catch below then skips that
                                        // entry.
                                        ext = ext.Remove(0, z);
                                        if (ext == ".pst" && File.Exists(path)) {
                                            // Embedded PST file - do a straight binary merge!
                                            // The PST is appended after everything merged so far,
                                            // and fCount counts its bytes for the later offsets.
                                            sw.Flush();
                                            // The flush just above has to come before this copy,
                                            // or text still buffered in sw would land after the
                                            // PST bytes. A PST gets no marker line and no id
                                            // entries.
                                            using (FileStream pst = File.OpenRead(path)) {
                                                pst.CopyTo(fs);
                                                fCount = fCount + pst.Length;
                                            }
                                            // k is advanced here because continue skips the
                                            // increment at the end of the loop.
                                            k++;
                                            continue;
                                        }
                                    }

                                    // Disposing the BinaryReader at the end of the using block
                                    // also closes fstream.
                                    FileStream fstream = File.OpenRead(path);
                                    using (BinaryReader br1 = new BinaryReader(fstream, Encoding.GetEncoding(28591))) {
                                        try {
                                            fLen = fstream.Length;
                                            // 1000 spare chars allow the padding that is stripped
                                            // later from the rebuilt string. The Read into chars
                                            // decodes Latin-1, one char per byte, so fLen is both
                                            // the byte length and the char count.
                                            FileBuff = new char[fLen + 1000];
                                            br1.Read(FileBuff, 0, (int)fLen);
                                            // strFileBuff includes the 1000 padding chars, so it
                                            // is fLen + 1000 long until the padding is removed
                                            // below.
                                            strFileBuff = new string(FileBuff);
                                            emlHeadBuff = new char[1000];
                                            // A '\0' in the first slot means no header was
                                            // extracted; the test after the search relies on this.
                                            emlHeadBuff[0] = (char)0;

                                            // Check if we have a separate eml header - if we do we'll extract this to add to the beginning of this file!
                                            if ((fLen > 10) && (strFileBuff.IndexOf("EMLHEAD==", 0) != -1)) {
                                                int i = 0;
                                                int j = 0;
                                                bool found = false;
                                                bool found2 = false;
                                                // Copy base64'ed EML headers
                                                for (i = (int)fLen - 3; i >= 0; i--) {
                                                    if ((FileBuff[i] == '-') && (FileBuff[i + 1] == '-')) {
                                                        found = true;
                                                        j = i;
                                                        break;
                                                    }
                                                }
                                                if (found) {
                                                    // Then finds the nearest CRLF at or before that
                                                    // "--"; if there is none, i ends at -1 and found2
                                                    // stays false.
                                                    for (i = j; i >= 0; i--) {
                                                        if ((FileBuff[i] == '\r') && (FileBuff[i + 1] == '\n')) {
                                                            found2 = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // The header runs from four chars past that CRLF to
                                                // just before "--" and must be 1 to 999 chars long.
                                                // For example, a CRLF at i = 100 and "--" at j = 120
                                                // copy the 16 chars at positions 104 to 119.
                                                if (found && (found2 == true) && (((j - i) - 4) < 1000) && ((j - i - 4) > 0)) {
                                                    Array.Copy(FileBuff, i + 4, emlHeadBuff, 0, (j - i) - 4);
                                                    // The terminator written here is dropped by the
                                                    // resize, which leaves the array exactly the header
                                                    // length, so new string(emlHeadBuff) adds no '\0'.
                                                    emlHeadBuff[(j - i) - 4] = '\0';
                                                    Array.Resize(ref emlHeadBuff, (j - i) - 4);
                                                }
                                                if (emlHeadBuff[0] != '\0') {
                                                    strFileBuff = new string(FileBuff);
                                                    int pos = strFileBuff.IndexOf("EMLHEAD==", 0, StringComparison.OrdinalIgnoreCase);
                                                    // pos has to be above 0, so a marker at the very
                                                    // start of the file is left unchanged.
                                                    if (pos > 0) {
                                                        // 9 is the length of "EMLHEAD==", so pos now points
                                                        // just past the marker.
                                                        pos += 9;
                                                        // Text from there up to the next CR is removed, then
                                                        // every case-sensitive "EMLHEAD==" becomes subs;
                                                        // "X-H: EMLHEAD==old\r\n" with header abc turns into
                                                        // "X-H: base64: "abc"\r\n".
                                                        int endpos = strFileBuff.IndexOf('\r', pos);
                                                        if (endpos != -1) {
                                                            string subs = "base64: ";
                                                            bool quote = false;
                                                            if (emlHeadBuff[0] != '"') {
                                                                quote = true;
                                                                subs += '"'; // Use double-quote delimiter for subs so that the X-Header field is enclosed as noted in the RFC
                                                            }
                                                            subs = subs + new string(emlHeadBuff);
                                                            if (quote == true) subs += '"';
                                                            strFileBuff = strFileBuff.Remove(pos, endpos - pos);
                                                            strFileBuff = strFileBuff.Replace("EMLHEAD==", subs);
                                                            // Edits above happen earlier in the string, so the
                                                            // padding is still the last 1000 chars; removing it
                                                            // and resetting fLen keeps only the real message
                                                            // text.
                                                            strFileBuff = strFileBuff.Remove(strFileBuff.Length - 1000, 1000);
                                                            FileBuff = strFileBuff.ToCharArray();
                                                            fLen = strFileBuff.Length;
                                                        }
                                                    }
                                                }
                                            }

                                            // folderParentIds gets the offset where this message's
                                            // "<MsgBegin>" begins, and folderRootIds gets the
                                            // message length plus a fixed 47, so an fLen of 500
                                            // records 547.
                                            folderParentIds.Add(fCount);
                                            folderRootIds.Add(fLen + 43 + 2 + 2);
                                            string prefix = "<MsgBegin>\r\n";
                                            string sufix = "\r\n";

                                            sw.Write(prefix);
                                            // fCount tracks bytes written. This holds only because
                                            // Latin-1 writes one byte per char.
                                            fCount = fCount + prefix.Length;
                                            sw.Write(sufix);
                                            fCount = fCount + sufix.Length;
                                            // Each message adds fLen + 16 to fCount: 12 for the
                                            // marker line, 2 for the empty line, the body, and 2
                                            // for the closing CRLF. A 500-char message at offset 0
                                            // puts the next one at 516.
                                            sw.Write(FileBuff, 0, (int)fLen);
                                            fCount = fCount + fLen;
                                            sw.Write(sufix);
                                            fCount = fCount + sufix.Length;
                                            FileBuff = null;
                                        } catch (Exception zex) {
                                        }
                                    }
                                } catch {
                                }

                                k++;
                            }
                        } else {
                            long fLen;
                            char[] FileBuff;
                            string strFileBuff;
                            char[] emlHeadBuff;
                            long fCount = 0;
                            int k = 0, n;
                            // Only immediate subfolders whose names start with PSTVISION are used,
                            // in the order GetDirectories returns them; a missing sourcepath
                            // throws here, and the outer catch ends the merge with nothing
                            // written.
                            string[] fileEntries = Directory.GetDirectories(sourcepath, "PSTVISION*", SearchOption.TopDirectoryOnly);
                            int elem;

                            for (elem = 0; elem < fileEntries.Length; elem++) {
                                if (isCancelled) break;
                                // Each subfolder's message is its 0000000.eml; a folder without
                                // one is passed over with no status update and no counter change.
                                string path = fileEntries[elem] + "\\0000000.eml";
                                // foldername becomes the folder's own name. It is used later to find
                                // that folder's {Attachments} directory.
                                foldername = fileEntries[elem];
                                // For "D:\src\PSTVISION_7", this leaves "PSTVISION_7".
                                n = foldername.LastIndexOf('\\');
                                if (n != -1) {
                                    foldername = foldername.Substring(n + 1);
                                }
                                if (File.Exists(path)) // This path should exist but quick sanity check first!
                                {
                                    try {
                                        // k counts only folders that have a message, so the status
                                        // numbers stay consecutive.
                                        k++;
                                        msgfinal = "End_Processed_" + k.ToString();
                                        SetStatusText(msgfinal, true);

                                        n = path.LastIndexOf('\\');
                                        if (n != -1) // Should always be TRUE - If we don't have a path at all something is messy!
                                        {
                                            int z = path.LastIndexOf('.');
                                            string ext = path;
                                            ext = ext.Remove(0, z);
                                            if (ext == ".pst" && File.Exists(path)) {
                                                // Embedded PST file - do a straight binary merge!
                                                sw.Close(); fs.Close();
                                                File.Copy(path, mergedFile, true);
                                                fs = new FileStream(mergedFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                                                // This reopened writer uses UTF8, unlike the Latin-1
                                                // writers elsewhere, so chars above 127 take several
                                                // bytes and fCount no longer equals the byte
                                                // position.
                                                sw = new StreamWriter(fs, Encoding.UTF8);
                                                fs.Seek(0L, SeekOrigin.End);
                                                continue;
                                            }
                                        }

                                        FileStream fstream = File.OpenRead(path);
                                        using (BinaryReader br1 = new BinaryReader(fstream, Encoding.GetEncoding(28591))) {
                                            try {
                                                fLen = fstream.Length;
                                                // Reads the file, extracts the header and rewrites
                                                // the marker the same way as in list mode above.
                                                FileBuff = new char[fLen + 1000];
                                                br1.Read(FileBuff, 0, (int)fLen);
                                                strFileBuff = new string(FileBuff);
                                                emlHeadBuff = new char[1000];
                                                emlHeadBuff[0] = (char)0;

                                                // Check if we have a separate eml header - if we do we'll extract this to add to the beginning of this file!
                                                if ((fLen > 10) && (strFileBuff.IndexOf("EMLHEAD==", 0) != -1)) {
                                                    int i = 0;
                                                    int j = 0;
                                                    bool found = false;
                                                    bool found2 = false;
                                                    // Copy base64'ed EML headers
                                                    for (i = (int)fLen - 3; i >= 0; i--) {
                                                        if ((FileBuff[i] == '-') && (FileBuff[i + 1] == '-')) {
                                                            found = true;
                                                            j = i;
                                                            break;
                                                        }
                                                    }
                                                    if (found) {
                                                        for (i = j; i >= 0; i--) {
                                                            if ((FileBuff[i] == '\r') && (FileBuff[i + 1] == '\n')) {
                                                                found2 = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (found && (found2 == true) && (((j - i) - 4) < 1000) && ((j - i - 4) > 0)) {
                                                        Array.Copy(FileBuff, i + 4, emlHeadBuff, 0, (j - i) - 4);
                                                        emlHeadBuff[(j - i) - 4] = '\0';
                                                        Array.Resize(ref emlHeadBuff, (j - i) - 4);
                                                    }
                                                    if (emlHeadBuff[0] != '\0') {
                                                        strFileBuff = new string(FileBuff);
                                                        int pos = strFileBuff.IndexOf("EMLHEAD==", 0, StringComparison.OrdinalIgnoreCase);
                                                        if (pos > 0) {
                                                            pos += 9;
                                                            int endpos = strFileBuff.IndexOf('\r', pos);
                                                            if (endpos != -1) {
                                                                string subs = "base64: ";
                                                                bool quote = false;
                                                                if (emlHeadBuff[0] != '"') {
                                                                    quote = true;
                                                                    subs += '"'; // Use double-quote delimiter for subs so that the X-Header field is enclosed as noted in the RFC
                                                                }
                                                                subs = subs + new string(emlHeadBuff);
                                                                if (quote == true) {
                                                                    subs = subs + '\"'; // Cap with double-quote delimiter for subs so that the X-Header field is enclosed as noted in the RFC
                                                                }
                                                                strFileBuff = strFileBuff.Remove(pos, endpos - pos);
                                                                strFileBuff = strFileBuff.Replace("EMLHEAD==", subs);
                                                                strFileBuff = strFileBuff.Remove(strFileBuff.Length - 1000, 1000);
                                                                FileBuff = strFileBuff.ToCharArray();
                                                                fLen = strFileBuff.Length;
                                                            }
                                                        }
                                                    }
                                                }

                                                try {
                                                    // replace any embedded DocRepository paths (where available) in (mbox/pst) - to also copy document attachments
                                                    if ((fLen > 10) && (strFileBuff.IndexOf("X-DOCUMENTPATH:", 0) != -1)) {
                                                        int pos = 0;
                                                        // pos stays 0, so each pass finds the first
                                                        // remaining marker. The loop still ends, because
                                                        // each pass removes 34 chars starting at that
                                                        // marker, and it stops once no marker or no
                                                        // following CRLF is left.
                                                        do {
                                                            int pos2 = strFileBuff.IndexOf("X-DOCUMENTPATH:", pos);
                                                            if (pos2 == -1) break;
                                                            strFileBuff = strFileBuff.Remove(pos2, 34);
                                                            int pos3 = strFileBuff.IndexOf("\r\n", pos2);
                                                            if (pos3 == -1) break;
                                                            // origpath is the rest of that line up to its CRLF.
                                                            // With sourcepath "D:\src", folder "PSTVISION_7" and
                                                            // origpath "a.doc", the source is
                                                            // "D:\src\PSTVISION_7\{Attachments}\a.doc".
                                                            string origpath = strFileBuff.Substring(pos2, pos3 - pos2);
                                                            strFileBuff = strFileBuff.Remove(pos2, origpath.Length);
                                                            string attachroot = sourcepath + "\\" + foldername + "\\{Attachments}";
                                                            string newpath = attachroot + "\\" + origpath;
                                                            // IsWithinFolder rejects an origpath such as
                                                            // "..\..\x" that resolves outside the attachment
                                                            // root; a file that is outside or missing is skipped
                                                            // and the loop goes on.
                                                            if (IsWithinFolder(attachroot, newpath) && File.Exists(newpath)) {
                                                                // The output root is mergedFile's folder including
                                                                // its trailing backslash; with no backslash, fpos is
                                                                // -1, the root is empty, and IsWithinFolder treats
                                                                // that as the current directory.
                                                                int fpos = mergedFile.LastIndexOf('\\');
                                                                string newpath2 = mergedFile.Substring(0, fpos + 1);
                                                                string outroot = newpath2;
                                                                newpath2 = newpath2 + "{AttachedDocs}";
                                                                // target joins "{AttachedDocs}" and origpath with no
                                                                // separator, so an origpath of "\a.doc" gives
                                                                // "...\{AttachedDocs}\a.doc".
                                                                string target = newpath2 + origpath;
                                                                if (IsWithinFolder(outroot, target)) {
                                                                    // Only the {AttachedDocs} folder itself is created
                                                                    // here, and Copy overwrites a file of the same name.
                                                                    if (!Directory.Exists(newpath2)) { Directory.CreateDirectory(newpath2); }
                                                                    newpath2 = target;
                                                                    File.Copy(newpath, newpath2, true);
                                                                }
                                                            }
                                                        } while (true);
                                                    }
                                                } catch { ;}

                                                // Records the id pair and advances fCount by fLen +
                                                // 16 in the same way as in list mode.
                                                folderParentIds.Add(fCount);
                                                folderRootIds.Add(fLen + 43 + 2 + 2);
                                                string prefix = "<MsgBegin>\r\n";
                                                string sufix = "\r\n";

                                                sw.Write(prefix);
                                                fCount = fCount + prefix.Length;
                                                sw.Write(sufix);
                                                fCount = fCount + sufix.Length;
                                                sw.Write(FileBuff, 0, (int)fLen);
                                                fCount = fCount + fLen;
                                                sw.Write(sufix);
                                                fCount = fCount + sufix.Length;
                                                FileBuff = null;
                                            } catch (Exception efex) {
                                            }
                                        }
                                    } catch {
                                    }
                                }
                            }
                        }
                    }
                } catch {
                    ;
                }
                // Runs after either branch and after the catch above, so whatever was written gets
                // flushed and the file is released before returning.
                sw.Close();
                fs.Close();
            } catch {
            }
            return true;
        }

    }
}
