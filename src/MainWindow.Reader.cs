/*
 * Reads mbox and PST stores and sends their items to one of many output targets chosen by an
 * integer mode. ReadFolderStructure opens a store and sets the shared storeBasePath, and for mbox
 * export with a kept layout it also opens the window's mboxWriter. Mbox messages go straight to
 * one FolderWriter, while ReadPstFolder walks PST folders depth-first with one FolderWriter per
 * folder below the root. Each FolderWriter prepares its target once, takes items through
 * WriteMessage and WriteContact, and must be closed to flush its CSV buffer. Message file names
 * come from a counter shared by the window, and failures are logged per item or per store while
 * the run continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;

namespace WelneLix
{
    /// <summary>
    /// The one reader of the source stores: it opens a store, walks its folders and hands each
    /// message or contact to the writer of the output mode.
    /// </summary>
    public partial class MainWindow : Form
    {
        // Modes of the HTML, PDF and Word outputs (MainWindow.DocumentOutputs.cs) and of MHTML
        public enum ConvertMode
        {
            /// <summary>
            /// Values run from 100 (HTML) to 105 (MHTML), so they stay clear of the small plain
            /// mode numbers and of the other two enums in the same int switch.
            /// </summary>
            ConvertToHTML = 100,
            ConvertToPDF,
            ConvertToWordPDF,
            ConvertInceptionMailToWordPDF,
            ReadMailLabel,
            ConvertToMHTML
        }

        // Modes of the mail-directory package outputs (MainWindow.MailDirectory.cs)
        public enum FunctionType
        {
            /// <summary>
            /// Values 200 to 203; WriteMessage and the FolderWriter constructor test the range
            /// BDL..TarGz to tell the package modes apart.
            /// </summary>
            BDL = 200,
            MDir,
            FolderBDL,
            TarGz
        }

        // Modes of the scan and the MBOX export (MainWindow.MboxExport.cs)
        public enum ApplicationMode
        {
            /// <summary>
            /// SCAN_NSF is 300 and EXPORT_MBOX is 301.
            /// </summary>
            SCAN_NSF = 300,
            EXPORT_MBOX
        }

        // Number of items written in this run, for the file names of format 9
        private int itemCount;

        // The store's folder path below the output root (basePath); a folder's path inside the
        // store, which CheckPstSize rebuilds, is what follows it
        private string storeBasePath = string.Empty;

        /// <summary>
        /// Casts the enum to the int mode that the shared overload and FolderWriter switch on.
        /// </summary>
        private void ReadFolderStructure(ConvertMode mode, FolderInfo pst, string destDir, string srcStore, string fileName, ExchangeFolderInfo exchangeFolder, ImapClient imapClient, Chilkat.Imap chilkatImap, MailBee.ImapMail.Imap mailBeeImap, string relPath, TreeNode node)
            => ReadFolderStructure((int)mode, pst, destDir, srcStore, fileName, exchangeFolder, imapClient, chilkatImap, mailBeeImap, relPath, node);

        private void ReadFolderStructure(ApplicationMode mode, FolderInfo pst, string destDir, string srcStore, string fileName, ExchangeFolderInfo exchangeFolder, ImapClient imapClient, Chilkat.Imap chilkatImap, MailBee.ImapMail.Imap mailBeeImap, string relPath, TreeNode node)
            => ReadFolderStructure((int)mode, pst, destDir, srcStore, fileName, exchangeFolder, imapClient, chilkatImap, mailBeeImap, relPath, node);

        /// <summary>
        /// Reads the store srcStore (an mbox file, or a PST through the stand-in) and writes every
        /// message and contact of its folders for mode. relPath keeps the store's place under the
        /// source folder when the layout is kept. Stops at the next item once the run is cancelled.
        /// A path that is no store file is passed over.
        /// </summary>
        private void ReadFolderStructure(int mode, FolderInfo pst, string destDir, string srcStore, string fileName, ExchangeFolderInfo exchangeFolder, ImapClient imapClient, Chilkat.Imap chilkatImap, MailBee.ImapMail.Imap mailBeeImap, string relPath, TreeNode node)
        {
            // A missing path ends the call before anything is logged or any shared field is
            // changed.
            if (!File.Exists(srcStore))
                return;
            // Backslashes become the platform separator first, so a Windows path such as
            // "C:\mail\a.mbox" still yields "a.mbox" where the separator is '/'.
            string storeName = Path.GetFileName(srcStore.Replace('\\', Path.DirectorySeparatorChar));
            // The folder path below the output root: the relative store path when the layout is
            // kept, else the store's own name where the caller has not already made its folder.
            string basePath = string.IsNullOrEmpty(relPath) ? string.Empty : relPath;
            // Only modes 0 and 10 get the store name as their top folder, so a store's items land
            // in a folder named after the store file rather than loose at the target's root.
            if (basePath.Length == 0 && (mode == 0 || mode == 10))
                basePath = storeName;
            folderPath_OE = srcStore;
            // FolderWriter.WriteMessage cuts this prefix off folderPath for CheckPstSize, so it
            // must be set before any writer is made.
            storeBasePath = basePath;
            WriteLog("Reading " + srcStore);

            try
            {
                // With the layout kept, ExportFilesToMbox opens no mbox for the store: its messages
                // go to one at the store's relative path under destDir.
                if (mode == (int)ApplicationMode.EXPORT_MBOX && basePath.Length > 0)
                {
                    string mboxPath = Path.Combine(destDir, basePath).Replace('\\', Path.DirectorySeparatorChar);
                    Directory.CreateDirectory(Path.GetDirectoryName(mboxPath));
                    if (mboxWriter != null)
                        mboxWriter.Dispose();
                    // The window's previous mbox writer is disposed first, so only the current
                    // store's mbox file stays open.
                    mboxWriter = new MboxrdStorageWriter(mboxPath, false);
                }
                // Only the ".pst" extension, compared without case, selects the PST reader; any
                // other existing file is read as mbox.
                if (srcStore.EndsWith(".pst", StringComparison.OrdinalIgnoreCase))
                {
                    using (PersonalStorage store = PersonalStorage.FromFile(srcStore))
                        ReadPstFolder(store, store.RootFolder, basePath, mode, pst, destDir, exchangeFolder, imapClient, chilkatImap, mailBeeImap);
                }
                else
                {
                    using (FileStream stream = File.OpenRead(srcStore))
                    using (var reader = new MboxrdStorageReader(stream, false))
                    {
                        var writer = new FolderWriter(this, mode, pst, destDir, basePath, exchangeFolder, imapClient, chilkatImap, mailBeeImap);
                        MailMessage message;
                        // The cancel flag is tested before each read, so a cancelled run stops
                        // between messages; mbox messages pass a null MapiMessage, which
                        // WriteMessage builds itself.
                        while (!isCancelled && (message = reader.ReadNextMessage()) != null)
                            writer.WriteMessage(message, null);
                        // Close writes the folder's CSV buffer; without it mode 19 leaves no file.
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to open or read the store is logged and flagged for the end-of-run
                // message, and the caller goes on to the next store.
                showExtraMessage = true;
                WriteLog("Failed to read " + srcStore + ": " + ex.Message);
            }
        }

        private void ReadPstFolder(PersonalStorage store, FolderInfo folder, string folderPath, int mode, FolderInfo pst, string destDir, ExchangeFolderInfo exchangeFolder, ImapClient imapClient, Chilkat.Imap chilkatImap, MailBee.ImapMail.Imap mailBeeImap)
        {
            // The root folder gets no writer of its own, so only its subfolders produce output.
            if (folder != store.RootFolder)
            {
                var writer = new FolderWriter(this, mode, pst, destDir, folderPath, exchangeFolder, imapClient, chilkatImap, mailBeeImap);
                foreach (MessageInfo info in folder.GetContents())
                {
                    if (isCancelled)
                        break;
                    MapiMessage item = store.ExtractMessage(info);
                    // Items whose message class starts with "IPM.Contact" are written as contacts;
                    // all other items are converted to MailMessage, and the original MapiMessage
                    // is passed along so WriteMessage does not rebuild it.
                    if (item.MessageClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase))
                        writer.WriteContact((MapiContact)item.ToMapiMessageItem());
                    else
                        writer.WriteMessage(item.ToMailMessage(new MailConversionOptions()), item);
                }
                writer.Close();
            }
            foreach (FolderInfo sub in folder.GetSubFolders())
            {
                if (isCancelled)
                    break;
                // Paths are joined with backslashes, e.g. basePath "a.pst" and folder "Inbox" give
                // "a.pst\Inbox"; an empty basePath gives just "Inbox".
                string subPath = folderPath.Length == 0 ? sub.DisplayName : folderPath + "\\" + sub.DisplayName;
                ReadPstFolder(store, sub, subPath, mode, pst, destDir, exchangeFolder, imapClient, chilkatImap, mailBeeImap);
            }
        }

        /// <summary>Path of a file named name + extension in folder, numbered when the name is taken.</summary>
        private static string UniqueFilePath(string folder, string name, string extension)
        {
            // Characters invalid in a file name become '_', e.g. "Re: hi?" becomes "Re_ hi_" where
            // ':' and '?' are invalid, as on Windows.
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            if (name.Trim().Length == 0)
                name = "message";
            // The name is capped at 120 characters before the extension and any number suffix are
            // added.
            if (name.Length > 120)
                name = name.Substring(0, 120);
            string path = Path.Combine(folder, name + extension);
            // The number counts up from 1 until a free name is found, e.g. with "a.eml" and
            // "a_1.eml" present the result is "a_2.eml".
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, name + "_" + i + extension);
            return path;
        }

        /// <summary>
        /// Writes the items of one source folder for one output mode. It makes the folder's
        /// target once (an output directory, a PST folder, a server folder) and then each item.
        /// </summary>
        private sealed class FolderWriter
        {
            private readonly MainWindow window;
            private readonly int mode;
            private readonly string folderPath;
            private readonly string outputFolder;
            private readonly ExchangeFolderInfo exchangeFolder;
            private readonly ImapClient imapClient;
            private readonly Chilkat.Imap chilkatImap;
            private readonly MailBee.ImapMail.Imap mailBeeImap;
            private readonly string serverFolder;
            private FolderInfo pstFolder;
            private StringBuilder csv;

            public FolderWriter(MainWindow window, int mode, FolderInfo pst, string destDir, string folderPath, ExchangeFolderInfo exchangeFolder, ImapClient imapClient, Chilkat.Imap chilkatImap, MailBee.ImapMail.Imap mailBeeImap)
            {
                this.window = window;
                this.mode = mode;
                this.folderPath = folderPath;
                this.exchangeFolder = exchangeFolder;
                this.imapClient = imapClient;
                this.chilkatImap = chilkatImap;
                this.mailBeeImap = mailBeeImap;
                // Empty entries are dropped, so an empty folderPath gives no parts and the target
                // is the root or destDir itself.
                string[] parts = folderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (mode == 0)
                {
                    // The folder the caller handed in, else the output PST of the run. A root
                    // handed in is the run's output PST, which CheckPstSize may since have
                    // replaced by its next file.
                    pstFolder = pst == null || pst.RetrieveFullPath().Length == 0 ? window.writtenPstFile.RootFolder : pst;
                    // Each part is found or added in turn, e.g. "a.pst\Inbox" gives subfolder
                    // "a.pst" under the root, then "Inbox" under it.
                    foreach (string part in parts)
                        pstFolder = pstFolder.GetSubFolder(part) ?? pstFolder.AddSubFolder(part);
                }
                else if (mode == 21)
                {
                    // An empty target is the account's inbox.
                    serverFolder = string.Join("/", parts);
                    // Example: parts "a.mbox" and destDir "Backup" give "Backup/a.mbox"; with no
                    // parts the target is destDir alone, and with both empty it is "INBOX".
                    if (!string.IsNullOrEmpty(destDir))
                        serverFolder = serverFolder.Length == 0 ? destDir : destDir + "/" + serverFolder;
                    if (serverFolder.Length == 0)
                        serverFolder = "INBOX";
                    CreateServerFolder();
                }
                else if (mode == 11 || mode == 24)
                {
                    // ResolveExchangeFolder signs in again through the Office 365 app; a password
                    // sign-in finds or makes the folder below the given one on its own client.
                    ExchangeFolderInfo target = exchangeFolder;
                    string path = string.Join("/", parts);
                    if (window.publicClientApp != null)
                        window.ResolveExchangeFolder(mode, window.currentDelegateMailbox ?? string.Empty, ref target, "/" + folderPath, "/" + folderPath, false, false, false, false, false, false);
                    else if (path.Length > 0 && !window.Client.FolderExists(exchangeFolder.Uri, path, out target))
                        target = window.Client.CreateFolder(exchangeFolder.Uri, path);
                    // A null result falls back to the folder handed in.
                    this.exchangeFolder = target ?? exchangeFolder;
                }
                else if (mode != 10 && mode != (int)ApplicationMode.EXPORT_MBOX)
                {
                    // Example: destDir "out" and folderPath "a.pst\Inbox" give "out/a.pst/Inbox"
                    // once the separators are replaced.
                    outputFolder = parts.Length == 0 ? destDir : Path.Combine(destDir, Path.Combine(parts));
                    outputFolder = outputFolder.Replace('\\', Path.DirectorySeparatorChar);
                    Directory.CreateDirectory(outputFolder);
                    // Package modes mark each subdirectory with a directory manifest, but not
                    // destDir itself.
                    if (mode >= (int)FunctionType.BDL && mode <= (int)FunctionType.TarGz && outputFolder != destDir)
                        PackageManifest.WriteOPIM(outputFolder, OPIMType.Directory);
                }
            }

            private void CreateServerFolder()
            {
                try
                {
                    if (imapClient != null)
                    {
                        // Only the first client found is used; the Aspose client checks that the
                        // folder exists before creating it, and the MailBee client treats an empty
                        // folder listing as missing.
                        if (!imapClient.ExistFolder(serverFolder))
                            imapClient.CreateFolder(serverFolder);
                    }
                    else if (chilkatImap != null)
                        chilkatImap.CreateMailbox(serverFolder);
                    else if (mailBeeImap != null && mailBeeImap.DownloadFolders(false, null, serverFolder).Count == 0)
                        mailBeeImap.CreateFolder(serverFolder);
                }
                catch (Exception ex)
                {
                    // A failure is only logged, so the writer is still built and later appends go
                    // to the same folder name.
                    window.WriteLog("Folder " + serverFolder + ": " + ex.Message);
                }
            }

            private string NextFileName(MailMessage message, MapiMessage mapi)
            {
                // The counter is raised before the name is built, so the first item of the run
                // gets number 1, and numbering continues across folders and stores.
                window.itemCount++;
                return window.BuildMessageFileName(mapi, message, window.itemCount);
            }

            public void WriteMessage(MailMessage message, MapiMessage mapi)
            {
                try
                {
                    // Each mode branch below can use the MapiMessage, so a MailMessage from an
                    // mbox store is converted here once.
                    if (mapi == null)
                        mapi = MapiMessage.FromMailMessage(message);
                    switch (mode)
                    {
                        case 0:
                            pstFolder.AddMessage(mapi);
                            // CheckPstSize rebuilds the folder's path inside the store under the
                            // store's name in the next PST.
                            window.CheckPstSize(ref pstFolder, window.pstFilePath, folderPath.Substring(Math.Min(folderPath.Length, window.storeBasePath.Length)).TrimStart('\\'));
                            break;
                        case 10:
                            // Each message becomes a Memo document whose Folder item is the
                            // store-relative folder path and whose MIME item is the saved message
                            // text.
                            Domino.NotesDocument document = window.createdDatabase.CreateDocument();
                            document.ReplaceItemValue("Form", "Memo");
                            document.ReplaceItemValue("Folder", folderPath);
                            document.ReplaceItemValue("MIME", ToMimeText(message));
                            document.Save(true, false);
                            break;
                        case 11:
                        case 24:
                            window.Client.AppendMessage(exchangeFolder.Uri, message);
                            break;
                        case 21:
                            AppendToServer(message);
                            break;
                        case 1:
                        case 17:
                        case (int)FunctionType.BDL:
                        case (int)FunctionType.MDir:
                        case (int)FunctionType.FolderBDL:
                        case (int)FunctionType.TarGz:
                            string emlPath = UniqueFilePath(outputFolder, NextFileName(message, mapi), ".eml");
                            message.Save(emlPath);
                            // Within this case only the four package modes are 200 or above, so
                            // plain EML modes 1 and 17 write no manifest.
                            if (mode >= (int)FunctionType.BDL)
                                PackageManifest.WriteOPIM(emlPath, OPIMType.Text);
                            break;
                        case 18:
                            File.WriteAllText(UniqueFilePath(outputFolder, NextFileName(message, mapi), ".txt"), ToText(message));
                            break;
                        case 19:
                            // The header is written only when a message starts the buffer; the
                            // columns match the order of the row appended below.
                            if (csv == null)
                                csv = new StringBuilder("\"From\",\"To\",\"Cc\",\"Subject\",\"Date\",\"Body\"\r\n");
                            csv.Append(Quote(message.From.ToString())).Append(',').Append(Quote(message.To.ToString())).Append(',')
                               .Append(Quote(message.CC.ToString())).Append(',').Append(Quote(message.Subject)).Append(',')
                               .Append(Quote(message.Date.ToString("yyyy-MM-dd HH:mm:ss"))).Append(',').Append(Quote(message.Body)).Append("\r\n");
                            break;
                        case (int)ConvertMode.ConvertToHTML:
                            window.ConvertMessageToHtml(message, mapi, UniqueFilePath(outputFolder, NextFileName(message, mapi), ".html"), outputFolder);
                            break;
                        case (int)ConvertMode.ConvertToMHTML:
                            message.Save(UniqueFilePath(outputFolder, NextFileName(message, mapi), ".mhtml"), SaveOptions.DefaultMhtml);
                            break;
                        case 2:
                        case 16:
                        case (int)ConvertMode.ConvertToPDF:
                        case (int)ConvertMode.ConvertToWordPDF:
                        case (int)ConvertMode.ConvertInceptionMailToWordPDF:
                        case (int)ConvertMode.ReadMailLabel:
                            WriteDocument(message, mapi);
                            break;
                        case (int)ApplicationMode.SCAN_NSF:
                            // The scan mode appends one tab-separated line per message (date,
                            // sender, subject) to a single Scan.txt in the folder's output
                            // directory.
                            File.AppendAllText(Path.Combine(outputFolder, "Scan.txt"),
                                message.Date.ToString("yyyy-MM-dd HH:mm") + "\t" + message.From + "\t" + message.Subject + Environment.NewLine);
                            break;
                        case (int)ApplicationMode.EXPORT_MBOX:
                            // The window's writer is either the one opened for the store in
                            // ReadFolderStructure or one the caller opened beforehand; every
                            // folder of the store goes into it.
                            window.mboxWriter.WriteMessage(message);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    window.showExtraMessage = true;
                    window.WriteLog("Failed item \"" + message.Subject + "\": " + ex.Message);
                }
            }

            public void WriteContact(MapiContact contact)
            {
                try
                {
                    string name = contact.NameInfo.DisplayName;
                    switch (mode)
                    {
                        case 0:
                            pstFolder.AddMapiMessageItem(contact);
                            break;
                        case 19:
                            if (csv == null)
                                csv = new StringBuilder();
                            csv.Append(window.BuildContactCsvRow(contact, window.selectedFormatIndex + 1)).Append("\r\n");
                            break;
                        default:
                            // outputFolder is set only for the directory modes, so contacts in
                            // modes 10, 11, 21, 24 and EXPORT_MBOX are passed over.
                            if (outputFolder != null)
                            {
                                // ExportId is raised once per exported contact, before the vCard
                                // is written.
                                window.ExportId++;
                                window.ExportContact(contact, UniqueFilePath(outputFolder, string.IsNullOrEmpty(name) ? "contact" : name, ".vcf"));
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    window.showExtraMessage = true;
                    window.WriteLog("Failed contact: " + ex.Message);
                }
            }

            public void Close()
            {
                // A fresh file name is taken each time, so a second CSV in the same folder becomes
                // Items_1.csv rather than being added to the first.
                if (csv != null)
                    File.AppendAllText(UniqueFilePath(outputFolder, "Items", ".csv"), csv.ToString(), Encoding.UTF8);
            }

            private void AppendToServer(MailMessage message)
            {
                // The first client that is set is used; with none set the message is dropped
                // without notice.
                if (imapClient != null)
                    imapClient.AppendMessage(serverFolder, message);
                else if (chilkatImap != null)
                    chilkatImap.AppendMime(serverFolder, ToMimeText(message));
                else if (mailBeeImap != null)
                {
                    // MailBee gets the message by reparsing the Aspose MIME text as UTF-8 bytes.
                    var mime = new MailBee.Mime.MailMessage();
                    mime.LoadMessage(new MemoryStream(Encoding.UTF8.GetBytes(ToMimeText(message))));
                    mailBeeImap.UploadMessage(mime, serverFolder);
                }
            }

            /// <summary>
            /// PDF and Word outputs: the message as HTML through ConvertMessageToHtml, then the
            /// converter of the mode. The HTML is kept beside the result only for labels.
            /// </summary>
            private void WriteDocument(MailMessage message, MapiMessage mapi)
            {
                string name = NextFileName(message, mapi);
                // The HTML file is made first, and its name (before any number suffix) is reused
                // for the .docx or .pdf result.
                string html = UniqueFilePath(outputFolder, name, ".html");
                if (mode == (int)ConvertMode.ReadMailLabel)
                    File.WriteAllText(html, "<html><body><p>" + System.Net.WebUtility.HtmlEncode(message.From.ToString()) + "<br/>"
                        + System.Net.WebUtility.HtmlEncode(message.To.ToString()) + "<br/>" + System.Net.WebUtility.HtmlEncode(message.Subject) + "</p></body></html>");
                else
                    window.ConvertMessageToHtml(message, mapi, html, outputFolder);
                try
                {
                    if (mode == 2)
                    {
                        var word = new SautinSoft.UseOffice();
                        // A zero return from InitWord is taken as success; a new converter is made
                        // and closed for each message.
                        if (word.InitWord() == 0)
                        {
                            word.ConvertFile(html, UniqueFilePath(outputFolder, name, ".docx"), SautinSoft.UseOffice.eDirection.HTML_to_DOCX);
                            word.CloseWord();
                        }
                        else
                            window.WriteLog("The Word converter has no licence: " + name);
                    }
                    else if (mode == (int)ConvertMode.ConvertToWordPDF || mode == (int)ConvertMode.ConvertInceptionMailToWordPDF)
                        window.wordConverter.ConvertFile(html, UniqueFilePath(outputFolder, name, ".pdf"), SautinSoft.UseOffice.eDirection.HTML_to_PDF);
                    else
                        (window.pdfVision ?? new SautinSoft.PdfVision()).ConvertHtmlFileToPDFFile(html, UniqueFilePath(outputFolder, name, ".pdf"));
                }
                finally
                {
                    // The intermediate HTML is removed even when conversion throws; only label
                    // output keeps it beside the PDF.
                    if (mode != (int)ConvertMode.ReadMailLabel)
                        File.Delete(html);
                }
            }

            private static string ToMimeText(MailMessage message)
            {
                using (var stream = new MemoryStream())
                {
                    // The message is saved in its MIME form and the bytes are read back as UTF-8
                    // text for the Domino and IMAP uploads.
                    message.Save(stream);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }

            private static string ToText(MailMessage message)
            {
                return "From: " + message.From + "\r\nTo: " + message.To + "\r\nCc: " + message.CC + "\r\nSubject: " + message.Subject
                    + "\r\nDate: " + message.Date.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n\r\n" + message.Body;
            }

            private static string Quote(string value)
            {
                // Doubles inner quotes and wraps the value, e.g. a"b becomes "a""b"; null becomes
                // "".
                return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
            }
        }
    }
}
