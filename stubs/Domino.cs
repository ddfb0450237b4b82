// Stand-in for the Lotus Notes client's Domino classes (NotesSession, NotesDatabase, ACLLEVEL and
// the document classes a writer needs): no Notes client can be had. A database is one tar file at
// its path, written by this stand-in alone (SharpZipLib), every write appended to it:
//   documents/<UNID>.xml     a document's text items
//   acl/<name>               the access level granted to that name
// Relative database paths are taken under the Notes data directory (local application data).
using System;
using System.Collections.Generic;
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
        ACLLEVEL_READER = 2,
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
    }

    public class NotesDocument
    {
        private readonly Dictionary<string, string> items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal NotesDocument(NotesDatabase database, string universalId)
        {
            ParentDatabase = database;
            UniversalID = universalId;
        }

        internal NotesDatabase ParentDatabase { get; }

        internal string UniversalID { get; }

        /// <summary>Sets the item to a text value.</summary>
        public void ReplaceItemValue(string name, object value) => items[name] = Convert.ToString(value);

        public bool Save(bool force, bool createResponse)
        {
            var xml = new XElement("document", new XAttribute("unid", UniversalID), items.Select(item =>
                new XElement("item", new XAttribute("name", item.Key), new XElement("text", NotesFile.XmlSafe(item.Value)))));
            NotesFile.Append(ParentDatabase.FilePath, "documents/" + UniversalID + ".xml", NotesFile.XmlBytes(xml));
            return true;
        }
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
