// Stand-in for Chilkat's Imap, Zip and Tar: over MailKit, System.IO.Compression and SharpZipLib.
// No unlock code is accepted: UnlockComponent always returns false. The members behind that
// gate still do their work when called.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace Chilkat
{
    /// <summary>IMAP session against a real server. Every call answers true or false, never throws.</summary>
    public class Imap
    {
        private ImapClient client;

        public bool Ssl { get; set; }
        public int Port { get; set; } = 143;

        /// <summary>
        /// In Chilkat, a valid unlock code, or any other string to start a 30-day trial, gives
        /// true; this stub returns false for every string.
        /// </summary>
        public bool UnlockComponent(string unlockCode) => false;

        public bool Connect(string hostname)
        {
            return Try(() =>
            {
                Disconnect();
                client = new ImapClient();
                // Like Chilkat by default, the server's certificate is not verified.
                client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                client.Connect(hostname, Port, Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            });
        }

        public bool Login(string login, string password) => Try(() => client.Authenticate(login, password));

        /// <summary>Creates the mailbox and any missing parents; false if it already exists.</summary>
        public bool CreateMailbox(string mailbox)
        {
            return Try(() =>
            {
                if (FindFolder(mailbox) != null)
                    throw new InvalidOperationException("Mailbox already exists: " + mailbox);
                GetOrCreateFolder(mailbox);
            });
        }


        /// <summary>Appends one message, given as its MIME text, to the mailbox.</summary>
        public bool AppendMime(string mailbox, string mimeText)
        {
            return Try(() =>
            {
                MimeMessage message;
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(mimeText)))
                    message = MimeMessage.Load(stream);
                var request = message.Date != DateTimeOffset.MinValue
                    ? new AppendRequest(message, MessageFlags.Seen, message.Date)
                    : new AppendRequest(message, MessageFlags.Seen);
                (FindFolder(mailbox) ?? throw new FolderNotFoundException(mailbox)).Append(request);
            });
        }

        private IMailFolder FindFolder(string path)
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
        private IMailFolder GetOrCreateFolder(string path)
        {
            IMailFolder folder = FindFolder(path);
            if (folder != null)
                return folder;
            FolderNamespace personal = client.PersonalNamespaces[0];
            int cut = path.LastIndexOf(personal.DirectorySeparator);
            IMailFolder parent = cut < 0 ? client.GetFolder(personal) : GetOrCreateFolder(path.Substring(0, cut));
            return parent.Create(path.Substring(cut + 1), true);
        }

        public bool Disconnect()
        {
            if (client == null)
                return true;
            bool ok = Try(() => { if (client.IsConnected) client.Disconnect(true); });
            client.Dispose();
            client = null;
            return ok;
        }

        private bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>Zip archive built in memory from file lists and written by WriteZipAndClose.</summary>
    public class Zip
    {
        private string zipPath;
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public bool UnlockComponent(string unlockCode) => false;

        public bool NewZip(string zipPath)
        {
            this.zipPath = LocalPath.Of(zipPath);
            entries.Clear();
            return true;
        }

        /// <summary>Adds the files matching a pattern such as "dir\*"; names are kept relative to dir.</summary>
        public bool AppendFiles(string filePattern, bool recurse)
        {
            string pattern = LocalPath.Of(filePattern);
            string dir = Path.GetDirectoryName(pattern);
            if (string.IsNullOrEmpty(dir))
                dir = Directory.GetCurrentDirectory();
            string mask = Path.GetFileName(pattern);
            if (!Directory.Exists(dir))
                return false;
            var option = recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string file in Directory.GetFiles(dir, mask, option))
                entries.Add(new KeyValuePair<string, string>(LocalPath.Relative(dir, file), file));
            return true;
        }

        public bool WriteZipAndClose()
        {
            if (zipPath == null)
                return false;
            try
            {
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                    foreach (var entry in entries)
                        archive.CreateEntryFromFile(entry.Value, entry.Key, CompressionLevel.Optimal);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                entries.Clear();
                zipPath = null;
            }
        }
    }

    /// <summary>Tar archive of whole directory trees, written gzip-compressed.</summary>
    public class Tar
    {
        private readonly List<string> roots = new List<string>();

        /// <summary>"gnu" (default) or "ustar"; any other value is written as ustar.</summary>
        public string WriteFormat { get; set; } = "gnu";

        public bool UnlockComponent(string unlockCode) => false;

        /// <summary>Adds a directory tree; entries are named from the directory's own name down.</summary>
        public bool AddDirRoot(string dirPath)
        {
            string dir = LocalPath.Of(dirPath).TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(dir))
                return false;
            roots.Add(dir);
            return true;
        }

        public bool WriteTarGz(string tarGzPath)
        {
            try
            {
                using (var file = File.Create(LocalPath.Of(tarGzPath)))
                using (var gzip = new GZipOutputStream(file))
                using (var tar = new TarOutputStream(gzip, Encoding.UTF8))
                {
                    foreach (string root in roots)
                        WriteDirectory(tar, root, Path.GetFileName(root));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void WriteDirectory(TarOutputStream tar, string dir, string name)
        {
            TarEntry dirEntry = NewEntry(name + "/", Directory.GetLastWriteTimeUtc(dir));
            dirEntry.TarHeader.TypeFlag = TarHeader.LF_DIR;
            dirEntry.TarHeader.Mode = Convert.ToInt32("755", 8);
            tar.PutNextEntry(dirEntry);
            tar.CloseEntry();
            foreach (string file in Directory.GetFiles(dir))
            {
                TarEntry entry = NewEntry(name + "/" + Path.GetFileName(file), File.GetLastWriteTimeUtc(file));
                entry.TarHeader.Mode = Convert.ToInt32("644", 8);
                entry.Size = new FileInfo(file).Length;
                tar.PutNextEntry(entry);
                using (var input = File.OpenRead(file))
                    input.CopyTo(tar);
                tar.CloseEntry();
            }
            foreach (string sub in Directory.GetDirectories(dir))
                WriteDirectory(tar, sub, name + "/" + Path.GetFileName(sub));
        }

        private TarEntry NewEntry(string name, DateTime modified)
        {
            TarEntry entry = TarEntry.CreateTarEntry(name);
            entry.ModTime = modified;
            if (string.Equals(WriteFormat, "gnu", StringComparison.OrdinalIgnoreCase))
            {
                entry.TarHeader.Magic = TarHeader.GNU_TMAGIC;
            }
            else
            {
                entry.TarHeader.Magic = TarHeader.TMAGIC;
                entry.TarHeader.Version = "00";
            }
            return entry;
        }
    }

    /// <summary>The callers build Windows paths; on other systems the backslashes become separators.</summary>
    internal static class LocalPath
    {
        public static string Of(string path) =>
            Path.DirectorySeparatorChar == '\\' || path == null ? path : path.Replace('\\', Path.DirectorySeparatorChar);

        public static string Relative(string dir, string file) =>
            file.Substring(dir.TrimEnd(Path.DirectorySeparatorChar).Length + 1).Replace(Path.DirectorySeparatorChar, '/');
    }
}
