// Stand-in for the Lotus Notes client's Domino classes (NotesSession, NotesDatabase, ACLLEVEL and
// the document classes a writer needs): no Notes client can be had. A database is one tar file at
// its path, read and written by this stand-in alone (SharpZipLib):
//   documents/<UNID>.xml     a document's items; a later copy of the same name replaces an earlier one
//   documents/<UNID>/<name>  a file embedded in one of its rich text items
//   folders/<f>/<g>/<UNID>   the document is in folder f\g
//   acl/<name>               the access level granted to that name
// Every write is appended to the file, so a database opened again gives back what was written.
// Relative database paths are taken under the Notes data directory (local application data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Tar;

namespace Domino
{
    public enum ACLLEVEL
    {
        ACLLEVEL_NOACCESS = 0,
        ACLLEVEL_DEPOSITOR = 1,
        ACLLEVEL_READER = 2,
        ACLLEVEL_AUTHOR = 3,
        ACLLEVEL_EDITOR = 4,
        ACLLEVEL_DESIGNER = 5,
        ACLLEVEL_MANAGER = 6,
    }

    public enum EMBED_TYPE
    {
        EMBED_ATTACHMENT = 1454,
    }

    public class NotesSession
    {
        private bool initialized;

        public void Initialize(string password = "")
        {
            initialized = true;
        }

        public string NotesVersion
        {
            get
            {
                CheckInitialized();
                return "Release 9.0.1";
            }
        }

        /// <summary>Opens a local database; with createOnFail a missing one is created empty.</summary>
        public NotesDatabase GetDatabase(string server, string dbFile, bool createOnFail = true)
        {
            CheckInitialized();
            string path = NotesFile.Resolve(server, dbFile);
            if (!File.Exists(path) && createOnFail)
                NotesFile.Create(path);
            return new NotesDatabase(path);
        }

        private void CheckInitialized()
        {
            if (!initialized)
                throw new InvalidOperationException("The Notes session has not been initialized.");
        }
    }

    public class NotesDatabase
    {
        internal NotesDatabase(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; }

        public bool IsOpen => File.Exists(FilePath);

        /// <summary>A new database at dbFile holding a copy of this one; fails if dbFile exists.</summary>
        public NotesDatabase CreateFromTemplate(string server, string dbFile, bool inherit, int maxSize = 0)
        {
            string path = NotesFile.Resolve(server, dbFile);
            if (File.Exists(path))
                throw new IOException("The database already exists: " + path);
            if (!IsOpen)
                throw new FileNotFoundException("The template does not exist.", FilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(FilePath, path);
            return new NotesDatabase(path);
        }

        public void GrantAccess(string name, ACLLEVEL level) =>
            NotesFile.Append(FilePath, "acl/" + NotesFile.Escape(name), Encoding.UTF8.GetBytes(level.ToString()));

        /// <summary>The level granted to name, else the one granted to -Default-, else no access.</summary>
        public ACLLEVEL QueryAccess(string name)
        {
            var acl = new Dictionary<string, ACLLEVEL>(StringComparer.OrdinalIgnoreCase);
            NotesFile.Scan(FilePath, (entry, data) =>
            {
                if (entry.StartsWith("acl/", StringComparison.Ordinal))
                    acl[Uri.UnescapeDataString(entry.Substring(4))] = (ACLLEVEL)Enum.Parse(typeof(ACLLEVEL), Encoding.UTF8.GetString(data()));
            });
            return acl.TryGetValue(name, out ACLLEVEL level) || acl.TryGetValue("-Default-", out level) ? level : ACLLEVEL.ACLLEVEL_NOACCESS;
        }

        public NotesDocument CreateDocument() => new NotesDocument(this, Guid.NewGuid().ToString("N").ToUpperInvariant());

        public NotesDocumentCollection AllDocuments => new NotesDocumentCollection(Read().Documents);

        /// <summary>The folders documents were put in (backslash between levels).</summary>
        public NotesView[] Views
        {
            get
            {
                Contents contents = Read();
                return contents.Folders.Select(folder => new NotesView(folder.Key, contents.InFolder(folder.Key))).ToArray();
            }
        }

        /// <summary>The folder of that name, or null if no document was put in it.</summary>
        public NotesView GetView(string name) =>
            Views.FirstOrDefault(view => string.Equals(view.Name, name.Trim('\\'), StringComparison.OrdinalIgnoreCase));

        private Contents Read()
        {
            var contents = new Contents();
            NotesFile.Scan(FilePath, (entry, data) =>
            {
                if (entry.StartsWith("documents/", StringComparison.Ordinal) && entry.EndsWith(".xml", StringComparison.Ordinal) && entry.IndexOf('/', 10) < 0)
                {
                    NotesDocument document = NotesDocument.FromXml(this, XElement.Parse(Encoding.UTF8.GetString(data())));
                    if (!contents.ById.ContainsKey(document.UniversalID))
                        contents.Order.Add(document.UniversalID);
                    contents.ById[document.UniversalID] = document;
                }
                else if (entry.StartsWith("folders/", StringComparison.Ordinal))
                {
                    int cut = entry.LastIndexOf('/');
                    string folder = string.Join("\\", entry.Substring(8, cut - 8).Split('/').Select(Uri.UnescapeDataString));
                    if (!contents.Folders.TryGetValue(folder, out List<string> ids))
                        contents.Folders[folder] = ids = new List<string>();
                    if (!ids.Contains(entry.Substring(cut + 1)))
                        ids.Add(entry.Substring(cut + 1));
                }
            });
            return contents;
        }

        private sealed class Contents
        {
            public readonly List<string> Order = new List<string>();
            public readonly Dictionary<string, NotesDocument> ById = new Dictionary<string, NotesDocument>();
            public readonly Dictionary<string, List<string>> Folders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            public List<NotesDocument> Documents => Order.Select(id => ById[id]).ToList();

            public List<NotesDocument> InFolder(string folder) =>
                Folders[folder].Where(ById.ContainsKey).Select(id => ById[id]).ToList();
        }
    }

    public class NotesDocumentCollection
    {
        private readonly List<NotesDocument> documents;
        private readonly Dictionary<string, int> positions = new Dictionary<string, int>();

        internal NotesDocumentCollection(List<NotesDocument> documents)
        {
            this.documents = documents;
            for (int i = 0; i < documents.Count; i++)
                positions[documents[i].UniversalID] = i;
        }

        public int Count => documents.Count;

        public NotesDocument GetFirstDocument() => documents.FirstOrDefault();

        public NotesDocument GetNextDocument(NotesDocument document) =>
            positions.TryGetValue(document.UniversalID, out int index) && index + 1 < documents.Count ? documents[index + 1] : null;
    }

    /// <summary>A folder: the documents put in it.</summary>
    public class NotesView : NotesDocumentCollection
    {
        internal NotesView(string name, List<NotesDocument> documents) : base(documents)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class NotesDocument
    {
        private readonly Dictionary<string, NotesItem> items = new Dictionary<string, NotesItem>(StringComparer.OrdinalIgnoreCase);
        private bool saved;

        internal NotesDocument(NotesDatabase database, string universalId)
        {
            ParentDatabase = database;
            UniversalID = universalId;
        }

        public NotesDatabase ParentDatabase { get; }

        public string UniversalID { get; }

        /// <summary>Sets the item to a value: text, a number, a date, or an array of them.</summary>
        public NotesItem ReplaceItemValue(string name, object value)
        {
            var values = value is System.Collections.IEnumerable list && !(value is string)
                ? list.Cast<object>().ToArray()
                : new[] { value };
            var item = new NotesItem(name, values.Select(NotesItem.Normalize).ToArray());
            items[name] = item;
            return item;
        }

        /// <summary>The item's values (a rich text item gives its text); empty if there is no such item.</summary>
        public object[] GetItemValue(string name) => items.TryGetValue(name, out NotesItem item) ? item.Values : new object[0];

        public NotesItem GetFirstItem(string name) => items.TryGetValue(name, out NotesItem item) ? item : null;

        public NotesRichTextItem CreateRichTextItem(string name)
        {
            var item = new NotesRichTextItem(this, name);
            items[name] = item;
            return item;
        }

        public bool Save(bool force, bool createResponse)
        {
            var xml = new XElement("document", new XAttribute("unid", UniversalID), items.Values.Select(item => item.ToXml()));
            foreach (NotesRichTextItem richText in items.Values.OfType<NotesRichTextItem>())
                foreach (NotesEmbeddedObject file in richText.EmbeddedObjects.Where(file => file.SourcePath != null))
                {
                    NotesFile.Append(ParentDatabase.FilePath, FileEntry(file.Name), File.ReadAllBytes(file.SourcePath));
                    file.SourcePath = null;
                }
            NotesFile.Append(ParentDatabase.FilePath, "documents/" + UniversalID + ".xml", NotesFile.XmlBytes(xml));
            saved = true;
            return true;
        }

        /// <summary>Puts the document in a folder (backslash between levels), saving it first if it is new.</summary>
        public void PutInFolder(string folderName, bool createOnFail = true)
        {
            if (!saved)
                Save(true, false);
            string folder = string.Join("/", folderName.Trim('\\').Split('\\').Select(NotesFile.Escape));
            NotesFile.Append(ParentDatabase.FilePath, "folders/" + folder + "/" + UniversalID, new byte[0]);
        }

        internal string FileEntry(string fileName) => "documents/" + UniversalID + "/" + NotesFile.Escape(fileName);

        internal static NotesDocument FromXml(NotesDatabase database, XElement xml)
        {
            var document = new NotesDocument(database, (string)xml.Attribute("unid")) { saved = true };
            foreach (XElement element in xml.Elements("item"))
            {
                NotesItem item = NotesItem.FromXml(document, element);
                document.items[item.Name] = item;
            }
            return document;
        }
    }

    public class NotesItem
    {
        internal NotesItem(string name, object[] values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; }

        public virtual object[] Values { get; }

        public virtual string Text => string.Join(";", Values.Select(value => Convert.ToString(value, CultureInfo.CurrentCulture)));

        internal static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime _:
                case string _:
                case double _:
                    return value;
                case DateTimeOffset date:
                    return date.LocalDateTime;
                case IConvertible number when !(value is char) && !(value is bool):
                    return number.ToDouble(CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        internal virtual XElement ToXml() =>
            new XElement("item", new XAttribute("name", Name), Values.Select(value =>
                value is DateTime date ? new XElement("datetime", date.ToString("o"))
                : value is double number ? new XElement("number", number.ToString("R", CultureInfo.InvariantCulture))
                : new XElement("text", NotesFile.XmlSafe((string)value))));

        internal static NotesItem FromXml(NotesDocument document, XElement xml)
        {
            string name = (string)xml.Attribute("name");
            if ((string)xml.Attribute("type") == "richtext")
                return NotesRichTextItem.FromXml(document, name, xml);
            return new NotesItem(name, xml.Elements().Select(value =>
                value.Name == "datetime" ? DateTime.Parse(value.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : value.Name == "number" ? double.Parse(value.Value, CultureInfo.InvariantCulture)
                : (object)value.Value).ToArray());
        }
    }

    public class NotesRichTextItem : NotesItem
    {
        private readonly NotesDocument document;
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<NotesEmbeddedObject> files = new List<NotesEmbeddedObject>();

        internal NotesRichTextItem(NotesDocument document, string name) : base(name, null)
        {
            this.document = document;
        }

        public override object[] Values => new object[] { text.ToString() };

        public override string Text => text.ToString();

        public NotesEmbeddedObject[] EmbeddedObjects => files.ToArray();

        public void AppendText(string value) => text.Append(value);

        public void AddNewLine(int count = 1)
        {
            for (int i = 0; i < count; i++)
                text.Append(Environment.NewLine);
        }

        /// <summary>Attaches the file at source, stored under name (its file name if empty) when the document is saved.</summary>
        public NotesEmbeddedObject EmbedObject(EMBED_TYPE type, string className, string source, string name = null)
        {
            string path = NotesFile.Local(source);
            if (!File.Exists(path))
                throw new FileNotFoundException("The file to embed does not exist.", path);
            var file = new NotesEmbeddedObject(document, string.IsNullOrEmpty(name) ? Path.GetFileName(path) : name, new FileInfo(path).Length) { SourcePath = path };
            files.RemoveAll(f => string.Equals(f.Name, file.Name, StringComparison.OrdinalIgnoreCase));
            files.Add(file);
            return file;
        }

        internal override XElement ToXml() =>
            new XElement("item", new XAttribute("name", Name), new XAttribute("type", "richtext"),
                new XElement("text", NotesFile.XmlSafe(text.ToString())),
                files.Select(file => new XElement("file", new XAttribute("name", file.Name), new XAttribute("size", file.FileSize))));

        internal static NotesRichTextItem FromXml(NotesDocument document, string name, XElement xml)
        {
            var item = new NotesRichTextItem(document, name);
            item.text.Append((string)xml.Element("text"));
            foreach (XElement file in xml.Elements("file"))
                item.files.Add(new NotesEmbeddedObject(document, (string)file.Attribute("name"), (long)file.Attribute("size")));
            return item;
        }
    }

    public class NotesEmbeddedObject
    {
        private readonly NotesDocument document;

        internal NotesEmbeddedObject(NotesDocument document, string name, long fileSize)
        {
            this.document = document;
            Name = name;
            FileSize = fileSize;
        }

        public string Name { get; }

        public long FileSize { get; }

        /// <summary>The file still to be copied in at the next save; null once stored.</summary>
        internal string SourcePath { get; set; }

        /// <summary>Writes the embedded file out to path.</summary>
        public void ExtractFile(string path)
        {
            path = NotesFile.Local(path);
            if (SourcePath != null)
            {
                File.Copy(SourcePath, path, true);
                return;
            }
            string entryName = document.FileEntry(Name);
            byte[] content = null;
            NotesFile.Scan(document.ParentDatabase.FilePath, (entry, data) =>
            {
                if (entry == entryName)
                    content = data();
            });
            if (content == null)
                throw new FileNotFoundException("The embedded file is not in the database.", Name);
            File.WriteAllBytes(path, content);
        }
    }

    /// <summary>The database file: a tar archive, appended to in 512-byte blocks.</summary>
    internal static class NotesFile
    {
        private const int EndMarker = 1024;

        public static string Local(string path) =>
            Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);

        public static string Resolve(string server, string dbFile)
        {
            if (!string.IsNullOrEmpty(server))
                throw new NotSupportedException("No Domino server can be reached; only local databases are kept.");
            string path = Local(dbFile);
            if (!Path.IsPathRooted(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lotus", "Notes", "Data", path);
            return Path.GetFullPath(path);
        }

        public static void Create(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (new TarOutputStream(File.Create(path), 1, Encoding.UTF8))
            {
            }
        }

        public static void Append(string path, string name, byte[] data)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
            {
                file.Seek(Math.Max(0, file.Length - EndMarker), SeekOrigin.Begin);
                using (var tar = new TarOutputStream(file, 1, Encoding.UTF8))
                {
                    TarEntry entry = TarEntry.CreateTarEntry(name);
                    entry.Size = data.Length;
                    entry.ModTime = DateTime.UtcNow;
                    entry.TarHeader.Mode = Convert.ToInt32("644", 8);
                    tar.PutNextEntry(entry);
                    tar.Write(data, 0, data.Length);
                    tar.CloseEntry();
                }
            }
        }

        /// <summary>Calls visit for each entry in order; its second argument reads the entry's content.</summary>
        public static void Scan(string path, Action<string, Func<byte[]>> visit)
        {
            using (var tar = new TarInputStream(File.OpenRead(path), Encoding.UTF8))
            {
                TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null)
                {
                    visit(entry.Name, () =>
                    {
                        var content = new MemoryStream();
                        tar.CopyEntryContents(content);
                        return content.ToArray();
                    });
                }
            }
        }

        public static string Escape(string name) => Uri.EscapeDataString(name);

        /// <summary>The document's XML, with line breaks kept exactly (CR written as a character reference).</summary>
        public static byte[] XmlBytes(XElement xml)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize, OmitXmlDeclaration = true };
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    xml.Save(writer);
                return stream.ToArray();
            }
        }

        public static string XmlSafe(string text) => new string(text.Where(XmlConvert.IsXmlChar).ToArray());
    }
}
