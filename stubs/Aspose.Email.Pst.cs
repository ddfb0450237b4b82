// Stand-in for Aspose.Email's personal storage (PersonalStorage, MessageStore, FolderInfo,
// FileFormatVersion, MessageInfo): not the PST format, which no served package reads or writes.
// The store is one zip file (System.IO.Compression) at the given path: a folder is a directory
// entry ("Inbox/Sub/"), a message an .eml entry in it, a contact a .vcf entry (vCard 3.0), and
// "store.name" holds the display name. Only this stand-in reads and writes it.

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        private const string NameEntry = "store.name";

        private readonly string path;
        private FileStream file;
        private ZipArchive archive;
        private ZipArchiveMode mode;
        private string displayName = string.Empty;
        private bool displayNameChanged;

        private PersonalStorage(string path, ZipArchiveMode mode)
        {
            this.path = path;
            Open(mode);
            RootFolder = new FolderInfo(this, null, string.Empty, string.Empty);
            Store = new MessageStore(this);
        }

        /// <summary>Makes a new, empty store at path (an existing file is replaced).</summary>
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            return new PersonalStorage(path, ZipArchiveMode.Create);
        }

        /// <summary>Opens a store made by Create.</summary>
        public static PersonalStorage FromFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The store file does not exist.", path);
            var storage = new PersonalStorage(path, ZipArchiveMode.Read);
            storage.LoadIndex();
            return storage;
        }

        public FolderInfo RootFolder { get; private set; }

        public MessageStore Store { get; private set; }

        internal string DisplayName
        {
            set
            {
                displayName = value ?? string.Empty;
                displayNameChanged = true;
            }
        }

        /// <summary>The item: a mail message, or a contact (class "IPM.Contact").</summary>
        public MapiMessage ExtractMessage(MessageInfo info)
        {
            using (var stream = OpenForReading(info.EntryIdString))
            {
                if (IsContactEntry(info.EntryIdString))
                {
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        return MapiMessage.FromContact(VCard.Read(reader.ReadToEnd()));
                }
                return MapiMessage.FromMailMessage(MailMessage.Load(stream));
            }
        }

        internal static bool IsContactEntry(string name)
        {
            return name.EndsWith(".vcf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Writes what is pending and closes the file.</summary>
        public void Dispose()
        {
            if (archive == null)
                return;
            if (displayNameChanged)
            {
                if (mode != ZipArchiveMode.Create)
                {
                    SwitchTo(ZipArchiveMode.Update);
                    archive.GetEntry(NameEntry)?.Delete();
                }
                WriteEntry(NameEntry, Encoding.UTF8.GetBytes(displayName));
            }
            archive.Dispose();
            file.Dispose();
            archive = null;
        }

        internal void WriteEntry(string name, byte[] data)
        {
            if (mode == ZipArchiveMode.Read)
                SwitchTo(ZipArchiveMode.Update);
            var entry = archive.CreateEntry(name, data.Length == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            using (var stream = entry.Open())
                stream.Write(data, 0, data.Length);
            // The file's size on disk then follows what has been written.
            file.Flush();
        }

        internal Stream OpenForReading(string name)
        {
            if (mode == ZipArchiveMode.Create)
                SwitchTo(ZipArchiveMode.Update);
            var entry = archive.GetEntry(name);
            if (entry == null)
                throw new InvalidOperationException("The store holds no item " + name + ".");
            return entry.Open();
        }

        private void Open(ZipArchiveMode newMode)
        {
            if (newMode == ZipArchiveMode.Read)
                file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            else if (newMode == ZipArchiveMode.Create)
                file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            else
                file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            try
            {
                archive = new ZipArchive(file, newMode, true, Encoding.UTF8);
            }
            catch
            {
                // Not a store of this stand-in (a real .pst, say).
                file.Dispose();
                throw;
            }
            mode = newMode;
        }

        private void SwitchTo(ZipArchiveMode newMode)
        {
            archive.Dispose();
            file.Dispose();
            Open(newMode);
        }

        private void LoadIndex()
        {
            foreach (var entry in archive.Entries)
            {
                string name = entry.FullName;
                if (name == NameEntry)
                    continue;
                int slash = name.LastIndexOf('/');
                FolderInfo folder = RootFolder.FindOrAdd(slash == -1 ? string.Empty : name.Substring(0, slash));
                if (name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) || IsContactEntry(name))
                    folder.AddIndexedMessage(name);
            }
        }
    }

    /// <summary>The store's own properties.</summary>
    public class MessageStore
    {
        private readonly PersonalStorage storage;

        internal MessageStore(PersonalStorage storage)
        {
            this.storage = storage;
        }

        public void ChangeDisplayName(string displayName)
        {
            storage.DisplayName = displayName;
        }
    }

    public class FolderInfo
    {
        private readonly PersonalStorage storage;
        private readonly FolderInfo parent;
        // Entry path of the folder: "" for the root, else escaped names joined by '/' ending in '/'.
        private readonly string entryPath;
        private readonly List<FolderInfo> subFolders = new List<FolderInfo>();
        private readonly List<string> messages = new List<string>();
        private int lastMessageNumber;

        internal FolderInfo(PersonalStorage storage, FolderInfo parent, string entryPath, string displayName)
        {
            this.storage = storage;
            this.parent = parent;
            this.entryPath = entryPath;
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }

        /// <summary>"IPF.Note" (a mail folder) for every folder but the root, whose class is "".</summary>
        public string ContainerClass
        {
            get { return parent == null ? string.Empty : "IPF.Note"; }
        }

        /// <summary>The folder names from the root down, each after a backslash ("" for the root).</summary>
        public string RetrieveFullPath()
        {
            return parent == null ? string.Empty : parent.RetrieveFullPath() + "\\" + DisplayName;
        }

        public FolderInfoCollection GetSubFolders()
        {
            var folders = new FolderInfoCollection();
            folders.AddRange(subFolders);
            return folders;
        }

        /// <summary>The subfolder with that name (case ignored), or null.</summary>
        public FolderInfo GetSubFolder(string name)
        {
            return subFolders.FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a subfolder; a subfolder of that name that exists already is returned instead.</summary>
        public FolderInfo AddSubFolder(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A folder needs a name.", nameof(name));
            FolderInfo folder = GetSubFolder(name);
            if (folder != null)
                return folder;
            folder = new FolderInfo(storage, this, entryPath + StandInNames.Escape(name) + "/", name);
            storage.WriteEntry(folder.entryPath, new byte[0]);
            subFolders.Add(folder);
            return folder;
        }

        /// <summary>Stores the message (as MIME; a contact item as a vCard) in this folder and returns its entry id.</summary>
        public string AddMessage(MapiMessage message)
        {
            if (message.Contact != null)
                return AddMapiMessageItem(message.Contact);
            string name = entryPath + (++lastMessageNumber).ToString("D6") + ".eml";
            using (var data = new MemoryStream())
            {
                message.Mail.Save(data);
                storage.WriteEntry(name, data.ToArray());
            }
            messages.Add(name);
            return name;
        }

        /// <summary>Stores the contact (as a vCard) in this folder and returns its entry id.</summary>
        public string AddMapiMessageItem(MapiContact contact)
        {
            string name = entryPath + (++lastMessageNumber).ToString("D6") + ".vcf";
            storage.WriteEntry(name, Encoding.UTF8.GetBytes(VCard.Write(contact)));
            messages.Add(name);
            return name;
        }

        /// <summary>The folder's items.</summary>
        public MessageInfoCollection GetContents()
        {
            var contents = new MessageInfoCollection();
            foreach (string name in messages)
                contents.Add(new MessageInfo(name));
            return contents;
        }

        // Finds the folder at a directory path below this one ("A/B" escaped), adding missing ones
        // to the index only (used when an existing store is opened).
        internal FolderInfo FindOrAdd(string relativePath)
        {
            FolderInfo folder = this;
            if (relativePath.Length == 0)
                return folder;
            foreach (string segment in relativePath.Split('/'))
            {
                string childPath = folder.entryPath + segment + "/";
                FolderInfo child = folder.subFolders.FirstOrDefault(f => f.entryPath == childPath);
                if (child == null)
                {
                    child = new FolderInfo(storage, folder, childPath, StandInNames.Unescape(segment));
                    folder.subFolders.Add(child);
                }
                folder = child;
            }
            return folder;
        }

        internal void AddIndexedMessage(string name)
        {
            messages.Add(name);
            int number;
            string stem = Path.GetFileNameWithoutExtension(name);
            if (int.TryParse(stem, out number) && number > lastMessageNumber)
                lastMessageNumber = number;
        }
    }

    public class FolderInfoCollection : List<FolderInfo>
    {
    }

    /// <summary>One message of a folder as listed by FolderInfo.GetContents.</summary>
    public class MessageInfo
    {
        internal MessageInfo(string entryId)
        {
            EntryIdString = entryId;
        }

        public string EntryIdString { get; private set; }
    }

    public class MessageInfoCollection : List<MessageInfo>
    {
    }
}
