// Stand-in for Aspose.Email's IMAP client (ImapClient, ImapFolderInfo):
// over MailKit's ImapClient against a real IMAP server.

using System;
using System.Linq;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients.Imap
{
    /// <summary>
    /// An IMAP connection that is opened and signed in on first use. Port 993 means TLS from the
    /// start; on any other port STARTTLS is used when the server offers it. In a folder's full name
    /// both '/' and the server's own separator divide the levels.
    /// </summary>
    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
        private readonly string host;
        private readonly int port;
        private readonly string userName;
        private readonly string password;

        public ImapClient(string host, int port, string userName, string password)
        {
            this.host = host;
            this.port = port;
            this.userName = userName;
            this.password = password;
            Timeout = 100000;
        }

        /// <summary>Time-out of each server operation in milliseconds.</summary>
        public int Timeout { get; set; }

        /// <summary>Throws when no folder has that full name; an empty name gives the top of the folder tree.</summary>
        public ImapFolderInfo GetFolderInfo(string folderName)
        {
            GetFolder(folderName);
            return new ImapFolderInfo();
        }

        public bool ExistFolder(string folderName)
        {
            try
            {
                GetFolder(folderName);
                return true;
            }
            catch (FolderNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the folder (and any missing parents); a full name uses the server's separator.
        /// A folder that exists already is an error.
        /// </summary>
        public void CreateFolder(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                throw new ArgumentException("A folder needs a name.", nameof(folderName));
            if (ExistFolder(folderName))
                throw new InvalidOperationException("The folder " + folderName + " exists already.");
            folderName = ServerName(folderName);
            IMailFolder folder = Root();
            string[] names = folderName.Split(folder.DirectorySeparator);
            for (int i = 0; i < names.Length; i++)
            {
                string fullName = string.Join(folder.DirectorySeparator.ToString(), names, 0, i + 1);
                if (i < names.Length - 1 && ExistFolder(fullName))
                    folder = client.GetFolder(fullName);
                else
                    folder = folder.Create(names[i], true);
            }
        }

        /// <summary>Appends the message to the named folder and returns its UID ("" if the server gives none).</summary>
        public string AppendMessage(string folderName, MailMessage message)
        {
            return Append(GetFolder(folderName), message);
        }

        public void Dispose()
        {
            try
            {
                if (client.IsConnected)
                    client.Disconnect(true);
            }
            finally
            {
                client.Dispose();
            }
        }

        private string Append(IMailFolder folder, MailMessage message)
        {
            var uid = folder.Append(message.ToMime(), MessageFlags.Seen);
            return uid.HasValue ? uid.Value.ToString() : string.Empty;
        }

        private IMailFolder GetFolder(string folderName)
        {
            Connect();
            if (string.IsNullOrEmpty(folderName))
                return Root();
            if (string.Equals(folderName, "INBOX", StringComparison.OrdinalIgnoreCase))
                return client.Inbox;
            return client.GetFolder(ServerName(folderName));
        }

        private string ServerName(string folderName)
        {
            Connect();
            char separator = client.PersonalNamespaces[0].DirectorySeparator;
            return separator == '/' ? folderName : folderName.Replace('/', separator);
        }

        private IMailFolder Root()
        {
            Connect();
            return client.GetFolder(client.PersonalNamespaces[0]);
        }

        private void Connect()
        {
            client.Timeout = Timeout;
            if (!client.IsConnected)
                client.Connect(host, port, SecureSocketOptions.Auto);
            if (!client.IsAuthenticated)
                client.Authenticate(userName, password);
        }
    }

    /// <summary>A folder that exists on the server.</summary>
    public class ImapFolderInfo
    {
    }
}
