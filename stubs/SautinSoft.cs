// Stand-in for SautinSoft's PdfVision (HTML to PDF) and UseOffice (Word output): PDF is handed on
// to Debian's wkhtmltopdf program, .docx is written with DocumentFormat.OpenXml. No serial is
// checked, and UseOffice.InitWord answers 4, the licence-failure code; the conversions still work
// when called.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SautinSoft
{
    /// <summary>HTML to PDF. The Convert members return 0 on success, 1 on failure.</summary>
    public class PdfVision
    {
        public string Serial { get; set; }

        public PdfPageStyle PageStyle { get; } = new PdfPageStyle();

        public int ConvertHtmlFileToPDFFile(string htmlPath, string pdfPath) =>
            Wkhtmltopdf.Run(LocalPath.Of(htmlPath), LocalPath.Of(pdfPath)) ? 0 : 1;

        public class PdfPageStyle
        {
            public PdfPageSize PageSize { get; } = new PdfPageSize();
        }

        public class PdfPageSize
        {
            /// <summary>Leaves the page size to the converter (wkhtmltopdf's default).</summary>
            public void Auto()
            {
            }
        }
    }

    /// <summary>Word output. ConvertFile returns 0 on success, 1 on failure.</summary>
    public class UseOffice
    {
        public enum eDirection
        {
            HTML_to_DOCX,
            HTML_to_PDF,
        }

        public string Serial { get; set; }

        /// <summary>No Word licence can be had: always 4.</summary>
        public int InitWord() => 4;

        public int CloseWord() => 0;

        public int ConvertFile(string inputFilePath, string outputFilePath, eDirection direction)
        {
            try
            {
                string input = LocalPath.Of(inputFilePath);
                string output = LocalPath.Of(outputFilePath);
                string source = File.ReadAllText(input);
                switch (direction)
                {
                    case eDirection.HTML_to_PDF:
                        return Wkhtmltopdf.Run(input, output) ? 0 : 1;
                    case eDirection.HTML_to_DOCX:
                        WriteDocx(HtmlToText(source), output);
                        return 0;
                }
            }
            catch (Exception)
            {
            }
            return 1;
        }

        private static void WriteDocx(string text, string path)
        {
            using (WordprocessingDocument document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var body = new Body();
                foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
                    body.AppendChild(new Paragraph(new Run(new Text(line) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
                document.AddMainDocumentPart().Document = new Document(body);
            }
        }

        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<!--.*?-->", "", RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/li|/h[1-6]|/table|hr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(td|th)\b[^>]*>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"[ \t]*\n[ \t]*", "\n");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim();
        }
    }

    /// <summary>Runs "wkhtmltopdf --quiet input.html output.pdf"; success is a non-empty PDF written.</summary>
    internal static class Wkhtmltopdf
    {
        public static bool Run(string htmlPath, string pdfPath)
        {
            if (!File.Exists(htmlPath))
                return false;
            if (File.Exists(pdfPath))
                File.Delete(pdfPath);
            var start = new ProcessStartInfo("wkhtmltopdf", "--quiet --enable-local-file-access " + Quote(htmlPath) + " " + Quote(pdfPath))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
            };
            try
            {
                using (Process process = Process.Start(start))
                {
                    process.ErrorDataReceived += (sender, e) => { };
                    process.BeginErrorReadLine();
                    if (!process.WaitForExit(5 * 60 * 1000))
                    {
                        process.Kill();
                        return false;
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false; // wkhtmltopdf is not installed
            }
            // wkhtmltopdf exits 1 when only a linked resource failed to load; the PDF is still made.
            return File.Exists(pdfPath) && new FileInfo(pdfPath).Length > 0;
        }

        private static string Quote(string path) => "\"" + Path.GetFullPath(path).Replace("\"", "\\\"") + "\"";
    }

    /// <summary>The callers build Windows paths; on other systems the backslashes become separators.</summary>
    internal static class LocalPath
    {
        public static string Of(string path) =>
            Path.DirectorySeparatorChar == '\\' || path == null ? path : path.Replace('\\', Path.DirectorySeparatorChar);
    }
}
