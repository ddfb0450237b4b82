using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace WelneLix
{
    /// <summary>
    /// The thread bodies the Run step starts for each conversion type (MainWindow.cs). Each is the
    /// method that does that output; MHTML and OLM, which have none, follow their siblings.
    /// </summary>
    public partial class MainWindow : Form
    {
        private void WorkerForPstModifiedAttachments() => AsposeConversion();
        private void WorkerForPST2NSF() => ConvertMailboxes();
        private void WorkerForPST2Lotus() => ConvertMailboxes();
        private void WorkerForPSt2MBOX() => ExportFilesToMbox();
        private void WorkerForPST2GoogleVault() => ExportFilesToMbox();
        private void WorkerForPST2HTML() => ConvertToHTML();
        private void WorkerForPST2IMAP() => GmailOption();
        private void WorkerForPST2Gmail() => GmailOption();
        private void WorkerForIMAPConversion() => IMAPOption();
        private void WorkerForPST2Dynamic365() => Office365Option_Click(this, EventArgs.Empty);
        private void WorkerForPST2EXWithIntune() => ExchangeServerOption();

        /// <summary>
        /// Type 1's destination is a folder, which the Run step has made: AsposeConversion writes
        /// the PST inside it, named after the folder.
        /// </summary>
        private void WorkerForPST2OST()
        {
            MethodInvoker name = () => destinationTextBox.Text += "\\" + Path.GetFileName(destinationTextBox.Text.Replace('\\', '/').TrimEnd('/')) + ".pst";
            if (InvokeRequired)
                Invoke(name);
            else
                name();
            AsposeConversion();
        }

        /// <summary>
        /// The EML and CSV outputs (MainWindow.MboxOutputs.cs) end their run without resetting the window, which
        /// would keep it from closing; the reset follows them here.
        /// </summary>
        private void WorkerForPst2EML()
        {
            btnConvertFromMboxToEML_Click();
            ResetControls();
        }

        private void WorkerForPST2CSV()
        {
            btnConvertFromMboxToCSV_Click();
            ResetControls();
        }

        /// <summary>Type 6 goes through PdfVision, type 7 through the Word converter.</summary>
        private void WorkerForPST2PDF()
        {
            if (conversionType == 7)
                ConvertToWordAndPDF();
            else
                ConvertToPDFFiles();
        }

        /// <summary>One .mhtml file per message, in the folder layout of each store.</summary>
        private void WorkerForPST2MHTML()
        {
            ConvertEachStore(ConvertMode.ConvertToMHTML, destinationTextBox.Text);
            FinishRun(destinationTextBox.Text, destinationTextBox.Text);
        }

        /// <summary>
        /// The stores' messages in a mail-directory tree under the output folder, packed into the
        /// OLM archive at olmOutputFile.
        /// </summary>
        private void WorkerForPST2OLM()
        {
            ConvertEachStore(FunctionType.BDL, destinationTextBox.Text);
            if (!isCancelled)
                ZipDirectory(destinationTextBox.Text, olmOutputFile);
            FinishRun(olmOutputFile, destinationTextBox.Text);
        }

        /// <summary>
        /// Runs the reader over each selected store into its own subfolder of destination, or at
        /// its relative path when the source layout is kept.
        /// </summary>
        private void ConvertEachStore(Enum mode, string destination)
        {
            for (int i = 0; i < srcMboxFiles.Count && !isCancelled; i++)
            {
                try
                {
                    string store = srcMboxFiles[i].ToString();
                    string target = destination;
                    relativePath = string.Empty;
                    if (includeAllFiles)
                        relativePath = store.Substring(strSourceDirectory.Length + 1);
                    else
                    {
                        target = destination + "\\" + store.Substring(store.LastIndexOf('\\') + 1);
                        Directory.CreateDirectory(target);
                    }
                    ReadFolderStructure(Convert.ToInt32(mode), null, target, store, "", null, null, null, null, relativePath, srchItemDB[i]);
                }
                catch (Exception ex)
                {
                    showExtraMessage = true;
                    WriteLog(srcMboxFiles[i] + ": " + ex.Message);
                }
            }
        }

        /// <summary>Logs the end of a run, tells the user where the output is and resets the window.</summary>
        private void FinishRun(string output, string folder)
        {
            WriteLog("Output location: " + output);
            WriteLog(isCancelled ? "Process stopped." : "Process completed.");
            TopMostMessageBox.Show((isCancelled ? "The process has been stopped." : "The process has been completed.") + "\r\nOutput: " + output, caption);
            ResetControls();
            if (showExtraMessage)
                TopMostMessageBox.Show("Some items could not be processed. Please check the log file.", caption);
            try
            {
                if (Directory.Exists(folder))
                    Process.Start("explorer.exe", "\"" + folder + "\"");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lists the files of the output folder, with their sizes, in files.csv beside the log.
        /// </summary>
        private void CreateCSV()
        {
            try
            {
                string folder = destinationTextBox.Text.Replace('\\', Path.DirectorySeparatorChar);
                var lines = new System.Text.StringBuilder("\"File\",\"Size\"\r\n");
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    lines.Append("\"").Append(file.Replace("\"", "\"\"")).Append("\",").Append(new FileInfo(file).Length).Append("\r\n");
                File.WriteAllText(reportFilePath + "\\files.csv", lines.ToString());
            }
            catch
            {
            }
        }
    }
}
