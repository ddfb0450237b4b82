// Stand-in for Aspose.Email's mbox storage (MboxrdStorageReader, MboxrdStorageWriter): the real
// mboxrd format ("From " separator lines, ">From " quoting) split and joined here, each message
// parsed and written by MimeKit.

using System;
using System.Globalization;
using System.IO;
using System.Text;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    /// <summary>
    /// Reads the messages of an mbox file one at a time. On a seekable stream, after each
    /// ReadNextMessage the stream stands at the "From " line of the next message (or at the end),
    /// and the reader resumes there even if the caller has moved the stream in between.
    /// </summary>
    public class MboxrdStorageReader : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private readonly byte[] buffer = new byte[64 * 1024];
        private readonly MemoryStream lineBuffer = new MemoryStream();
        private int bufferStart;
        private int bufferEnd;
        // Stream offset of the first byte not yet handed out as part of a message.
        private long position;
        private byte[] pendingFromLine;

        public MboxrdStorageReader(Stream stream, bool leaveOpen)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.leaveOpen = leaveOpen;
            position = stream.CanSeek ? stream.Position : 0;
        }

        /// <summary>The next message, or null at the end of the file.</summary>
        public MailMessage ReadNextMessage()
        {
            if (stream.CanSeek)
            {
                stream.Position = position;
                bufferStart = bufferEnd = 0;
                pendingFromLine = null;
            }

            byte[] fromLine = pendingFromLine;
            pendingFromLine = null;
            while (fromLine == null)
            {
                byte[] line = ReadLine();
                if (line == null)
                    return null;
                if (IsFromLine(line))
                    fromLine = line;
                else if (!IsBlank(line))
                    throw new FormatException("Not an mbox file: a message does not start with a \"From \" line.");
            }

            using (var raw = new MemoryStream())
            {
                int lastLineLength = -1;
                bool lastLineBlank = false;
                byte[] line;
                while ((line = ReadLine()) != null)
                {
                    if (IsFromLine(line))
                    {
                        pendingFromLine = line;
                        position -= line.Length;
                        break;
                    }
                    // mboxrd: a body line "From ", ">From ", ... was written with one '>' more.
                    int offset = IsQuotedFromLine(line) ? 1 : 0;
                    raw.Write(line, offset, line.Length - offset);
                    lastLineLength = line.Length - offset;
                    lastLineBlank = IsBlank(line);
                }
                // The blank line before the next "From " line belongs to the separator.
                if (lastLineBlank)
                    raw.SetLength(raw.Length - lastLineLength);

                if (stream.CanSeek)
                    stream.Position = position;

                // The unquoted text is parsed as one message: in mbox mode the parser would take an
                // unquoted body line "From ..." for the start of the next message.
                raw.Position = 0;
                var parser = new MimeParser(raw, MimeFormat.Entity);
                return MailMessage.FromMime(parser.ParseMessage());
            }
        }

        public void Dispose()
        {
            if (!leaveOpen)
                stream.Dispose();
        }

        // One line with its line ending, or null at the end of the stream.
        private byte[] ReadLine()
        {
            lineBuffer.SetLength(0);
            while (true)
            {
                if (bufferStart == bufferEnd)
                {
                    bufferStart = 0;
                    bufferEnd = stream.Read(buffer, 0, buffer.Length);
                    if (bufferEnd <= 0)
                    {
                        bufferEnd = 0;
                        return lineBuffer.Length > 0 ? lineBuffer.ToArray() : null;
                    }
                }
                int newline = Array.IndexOf(buffer, (byte)'\n', bufferStart, bufferEnd - bufferStart);
                int end = newline == -1 ? bufferEnd : newline + 1;
                lineBuffer.Write(buffer, bufferStart, end - bufferStart);
                position += end - bufferStart;
                bufferStart = end;
                if (newline != -1)
                    return lineBuffer.ToArray();
            }
        }

        private static bool IsFromLine(byte[] line)
        {
            return StartsWithFrom(line, 0);
        }

        private static bool IsQuotedFromLine(byte[] line)
        {
            int i = 0;
            while (i < line.Length && line[i] == '>')
                i++;
            return i > 0 && StartsWithFrom(line, i);
        }

        private static bool StartsWithFrom(byte[] line, int index)
        {
            return line.Length >= index + 5 && line[index] == 'F' && line[index + 1] == 'r' && line[index + 2] == 'o'
                && line[index + 3] == 'm' && line[index + 4] == ' ';
        }

        private static bool IsBlank(byte[] line)
        {
            foreach (byte b in line)
            {
                if (b != '\r' && b != '\n')
                    return false;
            }
            return true;
        }
    }

    /// <summary>Writes messages to an mbox file in the mboxrd format.</summary>
    public class MboxrdStorageWriter : IDisposable
    {
        private readonly Stream stream;

        /// <param name="path">The mbox file.</param>
        /// <param name="append">True to add to an existing file; false to start a new one.</param>
        public MboxrdStorageWriter(string path, bool append)
        {
            stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        public void WriteMessage(MailMessage message)
        {
            string sender = message.From.Count > 0 ? message.From[0].Address : string.Empty;
            if (sender.Length == 0 || sender.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) != -1)
                sender = "MAILER-DAEMON";
            DateTime date = (message.Date == DateTime.MinValue ? DateTime.Now : message.Date).ToUniversalTime();
            string fromLine = string.Format(CultureInfo.InvariantCulture, "From {0} {1:ddd MMM} {2,2} {1:HH:mm:ss yyyy}\n", sender, date, date.Day);
            Write(Encoding.ASCII.GetBytes(fromLine));

            byte[] content;
            using (var data = new MemoryStream())
            {
                var options = FormatOptions.Default.Clone();
                options.NewLineFormat = NewLineFormat.Unix;
                message.ToMime().WriteTo(options, data);
                content = data.ToArray();
            }

            int start = 0;
            while (start < content.Length)
            {
                int newline = Array.IndexOf(content, (byte)'\n', start);
                int end = newline == -1 ? content.Length : newline + 1;
                int i = start;
                while (i < end && content[i] == '>')
                    i++;
                if (end - i >= 5 && content[i] == 'F' && content[i + 1] == 'r' && content[i + 2] == 'o' && content[i + 3] == 'm' && content[i + 4] == ' ')
                    stream.WriteByte((byte)'>');
                stream.Write(content, start, end - start);
                start = end;
            }
            if (content.Length == 0 || content[content.Length - 1] != '\n')
                stream.WriteByte((byte)'\n');
            stream.WriteByte((byte)'\n');
            stream.Flush();
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        private void Write(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
