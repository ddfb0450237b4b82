// Stand-in for MailBee.NET's Global licence key, ImapMail.Imap and Mime.MailMessage: over MailKit
// and MimeKit, against a real IMAP server. The licence key setter only stores the text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MailKit;
using StandIns;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace MailBee
{
    public static class Global
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>Protocol log of a session: written to Filename while Enabled, started over past MaxSize bytes.</summary>
    public class Logger
    {
        public bool Enabled { get; set; }
        public string Filename { get; set; }
        public long MaxSize { get; set; }

        internal void Write(string direction, string text)
        {
            if (!Enabled || string.IsNullOrEmpty(Filename))
                return;
            string path = Path.DirectorySeparatorChar == '\\' ? Filename : Filename.Replace('\\', '/');
            if (MaxSize > 0 && File.Exists(path) && new FileInfo(path).Length > MaxSize)
                File.Delete(path);
            File.AppendAllText(path, "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] [" + direction + "] " + text.TrimEnd('\r', '\n') + Environment.NewLine);
        }
    }
}

namespace MailBee.Mime
{
    /// <summary>A message loaded from its MIME form (a .eml file or a stream).</summary>
    public class MailMessage
    {
        internal MimeMessage Mime { get; private set; }

        public bool LoadMessage(string filename)
        {
            using (var stream = File.OpenRead(Path.DirectorySeparatorChar == '\\' ? filename : filename.Replace('\\', '/')))
                return LoadMessage(stream);
        }

        public bool LoadMessage(Stream stream)
        {
            Mime = MimeMessage.Load(stream);
            return true;
        }
    }
}

namespace MailBee.ImapMail
{
    public class Folder
    {
        /// <summary>Full name, with the server's delimiter between levels.</summary>
        public string Name { get; internal set; }
    }

    public class FolderCollection : List<Folder>
    {
    }

    /// <summary>IMAP session against a real server; SSL on connect for port 993, plain otherwise.</summary>
    public class Imap
    {
        private ImapClient client;

        public Logger Log { get; } = new Logger();

        public bool Connect(string serverName, int port)
        {
            Disconnect();
            client = new ImapClient(new ProtocolLog(Log));
            // The server's certificate is not verified, as with MailBee's defaults.
            client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            client.Connect(serverName, port, port == 993 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            return true;
        }

        public bool Login(string accountName, string password)
        {
            client.Authenticate(accountName, password);
            return true;
        }

        /// <summary>
        /// Lists the folders (all, or only subscribed ones) under parentFolderName (null: all levels)
        /// whose full name matches folderNameMask ('*' any text, '%' any text within one level).
        /// </summary>
        public FolderCollection DownloadFolders(bool subscribedOnly, string parentFolderName, string folderNameMask)
        {
            FolderNamespace personal = client.PersonalNamespaces[0];
            char delimiter = personal.DirectorySeparator;
            string mask = folderNameMask ?? "*";
            if (!string.IsNullOrEmpty(parentFolderName))
                mask = parentFolderName + delimiter + mask;
            string sep = Regex.Escape(delimiter.ToString());
            var regex = new Regex("^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("%", "[^" + sep + "]*") + "$", RegexOptions.IgnoreCase);

            var result = new FolderCollection();
            var all = new List<IMailFolder>(client.GetFolders(personal, subscribedOnly));
            if (!all.Exists(f => f.FullName.Equals("INBOX", StringComparison.OrdinalIgnoreCase)))
                all.Insert(0, client.Inbox);
            foreach (IMailFolder folder in all)
            {
                if (regex.IsMatch(folder.FullName))
                    result.Add(new Folder { Name = folder.FullName });
            }
            return result;
        }

        /// <summary>Creates the folder and any missing parents; throws if it already exists.</summary>
        public bool CreateFolder(string folderName)
        {
            if (client.FindFolder(folderName) != null)
                throw new InvalidOperationException("The folder already exists: " + folderName);
            client.GetOrCreateFolder(folderName);
            return true;
        }

        /// <summary>Appends the message to the folder, keeping its date as the server's arrival date.</summary>
        public bool UploadMessage(MailBee.Mime.MailMessage msg, string folderName)
        {
            MimeMessage message = msg.Mime ?? throw new ArgumentException("The message has not been loaded.", nameof(msg));
            var request = message.Date != DateTimeOffset.MinValue
                ? new AppendRequest(message, MessageFlags.Seen, message.Date)
                : new AppendRequest(message, MessageFlags.Seen);
            client.Folder(folderName).Append(request);
            return true;
        }

        public bool Disconnect()
        {
            if (client == null)
                return true;
            try
            {
                if (client.IsConnected)
                    client.Disconnect(true);
            }
            finally
            {
                client.Dispose();
                client = null;
            }
            return true;
        }

        /// <summary>Feeds MailKit's protocol traffic to the session's Log, with login secrets masked.</summary>
        private sealed class ProtocolLog : IProtocolLogger
        {
            private readonly Logger log;

            public ProtocolLog(Logger log)
            {
                this.log = log;
            }

            public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

            public void LogConnect(Uri uri) => log.Write("INFO", "Connected to " + uri);

            public void LogClient(byte[] buffer, int offset, int count) => log.Write("SEND", Text(buffer, offset, count, true));

            public void LogServer(byte[] buffer, int offset, int count) => log.Write("RECV", Text(buffer, offset, count, false));

            private string Text(byte[] buffer, int offset, int count, bool client)
            {
                var copy = new byte[count];
                Buffer.BlockCopy(buffer, offset, copy, 0, count);
                if (client && AuthenticationSecretDetector != null)
                {
                    foreach (AuthenticationSecret secret in AuthenticationSecretDetector.DetectSecrets(buffer, offset, count))
                        for (int i = 0; i < secret.Length; i++)
                            copy[secret.StartIndex - offset + i] = (byte)'*';
                }
                return Encoding.UTF8.GetString(copy);
            }

            public void Dispose()
            {
            }
        }
    }
}
