// Stand-in for MailBee.NET's Global licence key, ImapMail.Imap and Mime.MailMessage. No MailBee
// licence key can be had: the key setter only stores the text, and the IMAP client refuses every
// server call with MailBeeLicenseException. Messages are read with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace MailBee
{
    public static class Global
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>The licence key is no valid MailBee key.</summary>
    public class MailBeeLicenseException : Exception
    {
        public MailBeeLicenseException() : base("MailBee has no valid licence key.")
        {
        }
    }

    /// <summary>Protocol log settings of a session.</summary>
    public class Logger
    {
        public bool Enabled { get; set; }
        public string Filename { get; set; }
        public long MaxSize { get; set; }
    }
}

namespace MailBee.Mime
{
    /// <summary>A message loaded from its MIME form.</summary>
    public class MailMessage
    {
        private MimeMessage mime;

        public bool LoadMessage(Stream stream)
        {
            mime = MimeMessage.Load(stream);
            return true;
        }
    }
}

namespace MailBee.ImapMail
{
    /// <summary>Full names of the folders listed.</summary>
    public class FolderCollection : List<string>
    {
    }

    /// <summary>IMAP session: with no valid licence key, every call to the server refuses.</summary>
    public class Imap
    {
        public Logger Log { get; } = new Logger();

        public bool Connect(string serverName, int port) => throw new MailBeeLicenseException();

        public bool Login(string accountName, string password) => throw new MailBeeLicenseException();

        public FolderCollection DownloadFolders(bool subscribedOnly, string parentFolderName, string folderNameMask) => throw new MailBeeLicenseException();

        public bool CreateFolder(string folderName) => throw new MailBeeLicenseException();

        public bool UploadMessage(MailBee.Mime.MailMessage msg, string folderName) => throw new MailBeeLicenseException();

        /// <summary>Nothing is connected, so there is nothing to close.</summary>
        public bool Disconnect() => true;
    }
}
