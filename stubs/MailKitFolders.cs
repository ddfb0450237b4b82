// Shared by the IMAP stand-ins over MailKit (MailBee.ImapMail.Imap, Chilkat.Imap): finding and
// making folders by their full name.
using MailKit;
using MailKit.Net.Imap;

namespace StandIns
{
    internal static class MailKitFolders
    {
        public static IMailFolder Folder(this ImapClient client, string path) =>
            client.FindFolder(path) ?? throw new FolderNotFoundException(path);

        public static IMailFolder FindFolder(this ImapClient client, string path)
        {
            try
            {
                return client.GetFolder(path);
            }
            catch (FolderNotFoundException)
            {
                return null;
            }
        }

        /// <summary>The folder, made with any missing parents when it does not exist.</summary>
        public static IMailFolder GetOrCreateFolder(this ImapClient client, string path)
        {
            IMailFolder folder = client.FindFolder(path);
            if (folder != null)
                return folder;
            FolderNamespace personal = client.PersonalNamespaces[0];
            int cut = path.LastIndexOf(personal.DirectorySeparator);
            IMailFolder parent = cut < 0 ? client.GetFolder(personal) : client.GetOrCreateFolder(path.Substring(0, cut));
            return parent.Create(path.Substring(cut + 1), true);
        }
    }
}
