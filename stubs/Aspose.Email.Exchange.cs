// Stand-in for Aspose.Email's Exchange Web Services client (EWSClient, IEWSClient, ItemChoice,
// ExchangeMailboxInfo, ExchangeFolderInfo, ExchangeFolderType, OAuthNetworkCredential): no
// Exchange server can be had, so a mailbox is a directory tree. The root directory is named by the
// appSettings key "ExchangeStandInRoot" (default: <temp>/ExchangeStandIn); a mailbox is the
// subdirectory named by its address, a folder a directory (its URI is its full path), a message
// an .eml file.

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.PersonalInfo;

namespace Aspose.Email.Clients
{
    /// <summary>Credentials made of an OAuth access token, which the stand-in server does not check.</summary>
    public class OAuthNetworkCredential : NetworkCredential
    {
        /// <summary>
        /// The token is dropped here; Aspose's class keeps it to sign in with.
        /// </summary>
        public OAuthNetworkCredential(string accessToken)
        {
        }
    }
}

namespace Aspose.Email.Clients.Exchange
{
    public enum ExchangeFolderType
    {
        Mail,
        Appointment,
        Contact
    }

    /// <summary>A mailbox's address and the URIs of its well-known folders.</summary>
    public class ExchangeMailboxInfo
    {
        internal ExchangeMailboxInfo(string address, string rootUri)
        {
            RootUri = rootUri;
            InboxUri = Path.Combine(rootUri, "Inbox");
            DeletedItemsUri = Path.Combine(rootUri, "Deleted Items");
            DraftsUri = Path.Combine(rootUri, "Drafts");
            SentItemsUri = Path.Combine(rootUri, "Sent Items");
            OutboxUri = Path.Combine(rootUri, "Outbox");
            JunkeMailsUri = Path.Combine(rootUri, "Junk Email");
            CalendarUri = Path.Combine(rootUri, "Calendar");
            ContactsUri = Path.Combine(rootUri, "Contacts");
            TasksUri = Path.Combine(rootUri, "Tasks");
            NotesUri = Path.Combine(rootUri, "Notes");
            JournalUri = Path.Combine(rootUri, "Journal");
        }

        public string RootUri { get; private set; }
        public string InboxUri { get; private set; }
        public string DeletedItemsUri { get; private set; }
        public string DraftsUri { get; private set; }
        public string SentItemsUri { get; private set; }
        public string OutboxUri { get; private set; }
        public string JunkeMailsUri { get; private set; }
        public string CalendarUri { get; private set; }
        public string ContactsUri { get; private set; }
        public string TasksUri { get; private set; }
        public string NotesUri { get; private set; }
        public string JournalUri { get; private set; }

        internal IEnumerable<string> WellKnownUris
        {
            get
            {
                return new[] { InboxUri, DeletedItemsUri, DraftsUri, SentItemsUri, OutboxUri, JunkeMailsUri,
                    CalendarUri, ContactsUri, TasksUri, NotesUri, JournalUri };
            }
        }
    }

    public class ExchangeFolderInfo
    {
        internal ExchangeFolderInfo(string uri)
        {
            Uri = uri;
        }

        /// <summary>The folder's directory.</summary>
        public string Uri { get; private set; }
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public enum ItemChoice
    {
        SmtpAddress
    }

    public interface IEWSClient : IDisposable
    {
        /// <summary>True: '/' in a folder path separates folder levels; false: a path is one folder name.</summary>
        bool UseSlashAsFolderSeparator { get; set; }

        ExchangeMailboxInfo GetMailboxInfo();
        ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);
        void ImpersonateUser(ItemChoice choice, string address);
        Contact[] GetMailboxes();
        ExchangeFolderInfo GetFolderInfo(string folderUri);
        bool FolderExists(string parentFolderUri, string folderPath, out ExchangeFolderInfo folder);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderPath);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderPath, ExchangeFolderType folderType);
        string AppendMessage(string folderUri, MailMessage message);
    }

    public static class EWSClient
    {
        /// <summary>The root directory of the stand-in server.</summary>
        internal static string Root
        {
            get
            {
                string root = ConfigurationManager.AppSettings["ExchangeStandInRoot"];
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "ExchangeStandIn") : root;
            }
        }

        /// <summary>
        /// The URL is ignored and nothing is checked against a server; Aspose connects to the
        /// service URL and signs in with the credentials.
        /// </summary>
        public static IEWSClient GetEWSClient(string serviceUrl, ICredentials credentials)
        {
            var network = credentials as NetworkCredential;
            return new StandInClient(network != null && !(network is OAuthNetworkCredential) ? network.UserName : null);
        }

        /// <summary>
        /// URL and password are ignored in this stub; Aspose connects and signs in with them.
        /// </summary>
        public static IEWSClient GetEWSClient(string serviceUrl, string userName, string password)
        {
            return new StandInClient(userName);
        }

        /// <summary>
        /// URL, password and domain are ignored here; Aspose uses them to connect and sign in.
        /// </summary>
        public static IEWSClient GetEWSClient(string serviceUrl, string userName, string password, string domain)
        {
            return new StandInClient(userName);
        }

        /// <summary>
        /// The signed-in user's mailbox is made when first asked for; another mailbox must exist
        /// (be a directory under the root). A token gives no user name, so with one the first
        /// mailbox asked for is taken as the user's.
        /// </summary>
        private sealed class StandInClient : IEWSClient
        {
            private string userAddress;
            private string impersonated;

            public StandInClient(string userAddress)
            {
                this.userAddress = string.IsNullOrEmpty(userAddress) ? null : userAddress.Trim();
            }

            public bool UseSlashAsFolderSeparator { get; set; }

            public ExchangeMailboxInfo GetMailboxInfo()
            {
                string address = impersonated ?? userAddress;
                if (address == null)
                    throw new InvalidOperationException("No mailbox address is known for these credentials.");
                return GetMailboxInfo(address);
            }

            public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
            {
                if (string.IsNullOrEmpty(mailboxAddress))
                    throw new ArgumentException("A mailbox address is needed.", nameof(mailboxAddress));
                mailboxAddress = mailboxAddress.Trim();
                if (userAddress == null && impersonated == null)
                    userAddress = mailboxAddress;
                string directory = MailboxDirectory(mailboxAddress);
                bool own = string.Equals(mailboxAddress, userAddress, StringComparison.OrdinalIgnoreCase);
                if (!own && !Directory.Exists(directory))
                    throw new InvalidOperationException("The mailbox " + mailboxAddress + " does not exist.");
                var info = new ExchangeMailboxInfo(mailboxAddress, directory);
                foreach (string uri in info.WellKnownUris)
                    Directory.CreateDirectory(uri);
                return info;
            }

            public void ImpersonateUser(ItemChoice choice, string address)
            {
                if (string.IsNullOrEmpty(address) || !Directory.Exists(MailboxDirectory(address.Trim())))
                    throw new InvalidOperationException("The user you are trying to impersonate does not exist: " + address);
                impersonated = address.Trim();
            }

            /// <summary>One contact per mailbox (subdirectory of the root).</summary>
            public Contact[] GetMailboxes()
            {
                if (!Directory.Exists(Root))
                    return new Contact[0];
                return Directory.GetDirectories(Root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d =>
                {
                    string address = StandInNames.Unescape(Path.GetFileName(d));
                    var contact = new Contact { DisplayName = address };
                    contact.EmailAddresses.Add(new MailAddress(address));
                    return contact;
                }).ToArray();
            }

            public ExchangeFolderInfo GetFolderInfo(string folderUri)
            {
                if (string.IsNullOrEmpty(folderUri) || !Directory.Exists(folderUri))
                    throw new InvalidOperationException("The folder " + folderUri + " does not exist.");
                return new ExchangeFolderInfo(folderUri);
            }

            public bool FolderExists(string parentFolderUri, string folderPath, out ExchangeFolderInfo folder)
            {
                folder = null;
                string directory = GetFolderInfo(parentFolderUri).Uri;
                foreach (string name in FolderNames(folderPath))
                {
                    directory = FindSubdirectory(directory, name);
                    if (directory == null)
                        return false;
                }
                folder = new ExchangeFolderInfo(directory);
                return true;
            }

            public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderPath)
            {
                return CreateFolder(parentFolderUri, folderPath, ExchangeFolderType.Mail);
            }

            /// <summary>Creates the folder and any missing parents; a folder that exists is an error.</summary>
            public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderPath, ExchangeFolderType folderType)
            {
                string directory = GetFolderInfo(parentFolderUri).Uri;
                string[] names = FolderNames(folderPath);
                if (names.Length == 0)
                    throw new ArgumentException("A folder needs a name.", nameof(folderPath));
                for (int i = 0; i < names.Length; i++)
                {
                    string existing = FindSubdirectory(directory, names[i]);
                    if (existing != null && i == names.Length - 1)
                        throw new InvalidOperationException("A folder with the specified name already exists: " + folderPath);
                    directory = existing ?? Directory.CreateDirectory(Path.Combine(directory, StandInNames.Escape(names[i]))).FullName;
                }
                return new ExchangeFolderInfo(directory);
            }

            /// <summary>Stores the message as an .eml file in the folder and returns the file's path.</summary>
            public string AppendMessage(string folderUri, MailMessage message)
            {
                string file = Path.Combine(GetFolderInfo(folderUri).Uri, Guid.NewGuid().ToString("N") + ".eml");
                message.Save(file);
                return file;
            }

            /// <summary>
            /// Does nothing in this stub; Aspose's client releases its connection.
            /// </summary>
            public void Dispose()
            {
            }

            private static string MailboxDirectory(string address)
            {
                return Path.Combine(Root, StandInNames.Escape(address));
            }

            private string[] FolderNames(string folderPath)
            {
                if (string.IsNullOrEmpty(folderPath))
                    return new string[0];
                return UseSlashAsFolderSeparator
                    ? folderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    : new[] { folderPath };
            }

            // The subdirectory holding the folder of that name (case ignored), or null.
            private static string FindSubdirectory(string directory, string name)
            {
                string escaped = StandInNames.Escape(name);
                return Directory.GetDirectories(directory)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), escaped, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
