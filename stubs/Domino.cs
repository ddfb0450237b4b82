// Stand-in for the Lotus Notes client's Domino classes (NotesSession, NotesDatabase, ACLLEVEL and
// the document classes a writer needs): no Notes client can be had. A database is one tar file at
// its path, read and written by this stand-in alone (SharpZipLib):
//   documents/<UNID>.xml     a document's items; a later copy of the same name replaces an earlier one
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

        internal string FilePath { get; }

        /// <summary>A new database at dbFile holding a copy of this one; fails if dbFile exists.</summary>
        public NotesDatabase CreateFromTemplate(string server, string dbFile, bool inherit, int maxSize = 0)
        {
            string path = NotesFile.Resolve(server, dbFile);
            if (File.Exists(path))
                throw new IOException("The database already exists: " + path);
            if (!File.Exists(FilePath))
                throw new FileNotFoundException("The template does not exist.", FilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(FilePath, path);
            return new NotesDatabase(path);
        }

        public void GrantAccess(string name, ACLLEVEL level) =>
            NotesFile.Append(FilePath, "acl/" + NotesFile.Escape(name), Encoding.UTF8.GetBytes(level.ToString()));

        public NotesDocument CreateDocument() => new NotesDocument(this, Guid.NewGuid().ToString("N").ToUpperInvariant());

        public NotesDocumentCollection AllDocuments => new NotesDocumentCollection(Read().Documents);

        private Contents Read()
        {
            var contents = new Contents();
            NotesFile.Scan(FilePath, (entry, data) =>
            {
                if (entry.StartsWith("documents/", StringComparison.Ordinal))
                {
                    NotesDocument document = NotesDocument.FromXml(this, XElement.Parse(Encoding.UTF8.GetString(data())));
                    if (!contents.ById.ContainsKey(document.UniversalID))
                        contents.Order.Add(document.UniversalID);
                    contents.ById[document.UniversalID] = document;
                }
            });
            return contents;
        }

        private sealed class Contents
        {
            public readonly List<string> Order = new List<string>();
            public readonly Dictionary<string, NotesDocument> ById = new Dictionary<string, NotesDocument>();

            public List<NotesDocument> Documents => Order.Select(id => ById[id]).ToList();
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

        public NotesDocument GetFirstDocument() => documents.FirstOrDefault();

        public NotesDocument GetNextDocument(NotesDocument document) =>
            positions.TryGetValue(document.UniversalID, out int index) && index + 1 < documents.Count ? documents[index + 1] : null;
    }

    public class NotesDocument
    {
        private readonly Dictionary<string, NotesItem> items = new Dictionary<string, NotesItem>(StringComparer.OrdinalIgnoreCase);

        internal NotesDocument(NotesDatabase database, string universalId)
        {
            ParentDatabase = database;
            UniversalID = universalId;
        }

        internal NotesDatabase ParentDatabase { get; }

        internal string UniversalID { get; }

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

        /// <summary>The item's values; empty if there is no such item.</summary>
        public object[] GetItemValue(string name) => items.TryGetValue(name, out NotesItem item) ? item.Values : new object[0];

        public bool Save(bool force, bool createResponse)
        {
            var xml = new XElement("document", new XAttribute("unid", UniversalID), items.Values.Select(item => item.ToXml()));
            NotesFile.Append(ParentDatabase.FilePath, "documents/" + UniversalID + ".xml", NotesFile.XmlBytes(xml));
            return true;
        }

        internal static NotesDocument FromXml(NotesDatabase database, XElement xml)
        {
            var document = new NotesDocument(database, (string)xml.Attribute("unid"));
            foreach (XElement element in xml.Elements("item"))
            {
                NotesItem item = NotesItem.FromXml(element);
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

        internal string Name { get; }

        internal object[] Values { get; }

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

        internal XElement ToXml() =>
            new XElement("item", new XAttribute("name", Name), Values.Select(value =>
                value is DateTime date ? new XElement("datetime", date.ToString("o"))
                : value is double number ? new XElement("number", number.ToString("R", CultureInfo.InvariantCulture))
                : new XElement("text", NotesFile.XmlSafe((string)value))));

        internal static NotesItem FromXml(XElement xml) =>
            new NotesItem((string)xml.Attribute("name"), xml.Elements().Select(value =>
                value.Name == "datetime" ? DateTime.Parse(value.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : value.Name == "number" ? double.Parse(value.Value, CultureInfo.InvariantCulture)
                : (object)value.Value).ToArray());
    }

    /// <summary>The database file: a tar archive, appended to in 512-byte blocks.</summary>
    internal static class NotesFile
    {
        private const int EndMarker = 1024;

        public static string Resolve(string server, string dbFile)
        {
            if (!string.IsNullOrEmpty(server))
                throw new NotSupportedException("No Domino server can be reached; only local databases are kept.");
            string path = Path.DirectorySeparatorChar == '\\' ? dbFile : dbFile.Replace('\\', Path.DirectorySeparatorChar);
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
