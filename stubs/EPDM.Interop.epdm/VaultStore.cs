// Stand-in for the PDM vault's API: the state of one vault on disk. <Name>.vault.xml holds the bookkeeping,
// folder <Name> is the vault's local view and <Name>.versions keeps a copy of every checked-in version.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace EPDM.Interop.epdm
{
    internal class VaultStore
    {
        public const int E_NOT_LOGGED_IN = unchecked((int)0x80040201), E_ALREADY_LOGGED_IN = unchecked((int)0x80040205),
            E_CANT_OPEN_DATABASE = unchecked((int)0x80040206), E_INVALID_NAME = unchecked((int)0x8004021D),
            E_CANCELLED_BY_USER = unchecked((int)0x80040226), E_INVALID_ID = unchecked((int)0x80040241),
            E_VARIABLE_NOT_FOUND = unchecked((int)0x80040250), E_SERNO_NOT_FOUND = unchecked((int)0x80040251),
            E_FOLDER_NOT_EMPTY = unchecked((int)0x80040252), E_INVALID_PATH = unchecked((int)0x80040253),
            E_VERSION_TOO_OLD = unchecked((int)0x80040254), E_FILE_LOCKED = unchecked((int)0x8004040B);

        static readonly Dictionary<int, string[]> Errors = new Dictionary<int, string[]>
        {
            { E_NOT_LOGGED_IN, new[] { "E_EDM_NOT_LOGGED_IN", "You are not logged in to the vault." } },
            { E_ALREADY_LOGGED_IN, new[] { "E_EDM_ALREADY_LOGGED_IN", "You are already logged in to the vault." } },
            { E_CANT_OPEN_DATABASE, new[] { "E_EDM_CANT_OPEN_DATABASE", "The vault could not be opened." } },
            { E_INVALID_NAME, new[] { "E_EDM_INVALID_NAME", "The file/key name was invalid." } },
            { E_CANCELLED_BY_USER, new[] { "E_EDM_CANCELLED_BY_USER", "The operation was cancelled by the user." } },
            { E_INVALID_ID, new[] { "E_EDM_INVALID_ID", "The ID is not valid." } },
            { E_VARIABLE_NOT_FOUND, new[] { "E_EDM_VARIABLE_NOT_FOUND", "The variable does not exist." } },
            { E_SERNO_NOT_FOUND, new[] { "E_EDM_SERNO_NOT_FOUND", "The serial number generator does not exist." } },
            { E_FOLDER_NOT_EMPTY, new[] { "E_EDM_FOLDER_NOT_EMPTY", "The folder is not empty." } },
            { E_INVALID_PATH, new[] { "E_EDM_INVALID_PATH", "The path is not inside the vault." } },
            { E_VERSION_TOO_OLD, new[] { "E_EDM_VERSION_TOO_OLD", "The vault version is older than required." } },
            { E_FILE_LOCKED, new[] { "E_EDM_FILE_LOCKED", "The file is checked out by another user or on another computer." } },
        };

        public static string[] ErrorText(int code)
        {
            return Errors.TryGetValue(code, out var t) ? t : new[] { "E_UNKNOWN", "Error 0x" + code.ToString("X8") };
        }

        public static COMException Err(int code)
        {
            return new COMException(ErrorText(code)[1], code);
        }

        static readonly Dictionary<string, VaultStore> Opened = new Dictionary<string, VaultStore>();

        public readonly string Name, XmlPath, Root, VersionsDir;
        XDocument _doc;
        string _stamp;

        VaultStore(string xmlPath)
        {
            XmlPath = xmlPath;
            Name = Path.GetFileName(xmlPath).Substring(0, Path.GetFileName(xmlPath).Length - ".vault.xml".Length);
            Root = Path.Combine(Path.GetDirectoryName(xmlPath), Name);
            VersionsDir = Root + ".versions";
        }

        /// <summary>All vaults of the state folder; an empty folder first gets the sample vault.</summary>
        public static List<VaultStore> All()
        {
            // PDM_VAULTS_DIR, else a folder under the local application data.
            var dir = Environment.GetEnvironmentVariable("PDM_VAULTS_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PdmVaults");
            }
            // Vault views come from the *.vault.xml files in this folder, not from the views
            // registered on the computer, so GetVaultViews and GetVaultNameFromPath see only
            // these.
            Directory.CreateDirectory(dir);
            if (Directory.GetFiles(dir, "*.vault.xml").Length == 0)
            {
                CreateSample(dir);
            }
            var stores = new List<VaultStore>();
            foreach (var path in Directory.GetFiles(dir, "*.vault.xml").OrderBy(f => f))
            {
                if (!Opened.TryGetValue(path, out var store))
                {
                    Opened[path] = store = new VaultStore(path);
                }
                stores.Add(store);
            }
            return stores;
        }

        public static VaultStore Find(string name)
        {
            return All().FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        string Stamp()
        {
            var info = new FileInfo(XmlPath);
            return info.LastWriteTimeUtc.Ticks + "/" + info.Length;
        }

        /// <summary>The bookkeeping root, shared by the vault objects of this process and read again when another process has written it.</summary>
        public XElement Doc
        {
            get
            {
                // This stub keeps its data in an XML file instead of a server database, and
                // notices another process's writes only through that file's write time and length.
                if (_doc == null || Stamp() != _stamp)
                {
                    _doc = XDocument.Load(XmlPath);
                    _stamp = Stamp();
                }
                return _doc.Root;
            }
        }

        public void Save()
        {
            _doc.Save(XmlPath);
            _stamp = Stamp();
        }

        public static string Norm(string path)
        {
            if (Path.DirectorySeparatorChar == '/')
            {
                path = path.Replace('\\', '/');
            }
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public bool Contains(string path)
        {
            var p = Norm(path);
            return Same(p, Norm(Root)) || p.StartsWith(Norm(Root) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        public XElement RootFolder => Doc.Element("folder");

        public XElement Item(int id)
        {
            return RootFolder.DescendantsAndSelf().FirstOrDefault(e => (e.Name == "folder" || e.Name == "file" || e.Name == "bom") && (int?)e.Attribute("id") == id);
        }

        public static XElement Child(XElement folder, string kind, string name)
        {
            return folder.Elements(kind).FirstOrDefault(e => Same((string)e.Attribute("name"), name));
        }

        public string PathOf(XElement e)
        {
            return e == RootFolder ? Root : Path.Combine(PathOf(e.Parent), (string)e.Attribute("name"));
        }

        /// <summary>The folder element at a full local path, or null when the path is not a vault folder.</summary>
        public XElement FolderAt(string path)
        {
            if (string.IsNullOrEmpty(path) || !Contains(path))
            {
                return null;
            }
            var folder = RootFolder;
            foreach (var part in Norm(path).Substring(Norm(Root).Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = Child(folder, "folder", part);
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        public XElement FileAt(string path)
        {
            var folder = string.IsNullOrEmpty(path) ? null : FolderAt(Path.GetDirectoryName(Norm(path)));
            return folder == null ? null : Child(folder, "file", Path.GetFileName(Norm(path)));
        }

        /// <summary>Creates the missing folders of a path relative to a folder and returns the deepest one.</summary>
        public XElement MakeFolders(XElement folder, string relPath)
        {
            foreach (var part in relPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || part.IndexOfAny(":*?\"<>|".ToCharArray()) >= 0)
                {
                    throw Err(E_INVALID_NAME);
                }
                var next = Child(folder, "folder", part);
                if (next == null)
                {
                    next = new XElement("folder", new XAttribute("id", NewId()), new XAttribute("name", part));
                    folder.Add(next);
                }
                folder = next;
                Directory.CreateDirectory(PathOf(folder));
            }
            Save();
            return folder;
        }

        public int NewId()
        {
            var id = (int)Doc.Attribute("nextId");
            Doc.SetAttributeValue("nextId", id + 1);
            return id;
        }

        /// <summary>
        /// The logged-in user is whoever the bookkeeping marks as current, not the account that
        /// logged in; the sample vault makes this the Windows user name.
        /// </summary>
        public int CurrentUser => (int)Doc.Element("users").Attribute("current");

        public XElement Def(string kind, string name)
        {
            return Doc.Descendants(kind).FirstOrDefault(e => Same((string)e.Attribute("name"), name));
        }

        public XElement Def(string kind, int id)
        {
            return Doc.Descendants(kind).FirstOrDefault(e => (int?)e.Attribute("id") == id);
        }

        public static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object GetVar(XElement item, string name)
        {
            return (string)item?.Elements("var").FirstOrDefault(v => Same((string)v.Attribute("name"), name))?.Attribute("value");
        }

        public void CheckVariable(string name)
        {
            if (Def("variable", name) == null)
            {
                throw Err(E_VARIABLE_NOT_FOUND);
            }
        }

        public void SetVars(XElement item, Dictionary<string, object> values)
        {
            foreach (var pair in values)
            {
                item.Elements("var").Where(v => Same((string)v.Attribute("name"), pair.Key)).Remove();
                if (pair.Value != null)
                {
                    item.Add(new XElement("var", new XAttribute("name", pair.Key), new XAttribute("value", Format(pair.Value))));
                }
            }
            if (item.Name == "file")
            {
                item.SetAttributeValue("dirty", 1);
            }
            Save();
        }

        public int VersionCount(XElement file) => file?.Elements("version").Count() ?? 0;

        public string VersionCopy(XElement file, int version)
        {
            return Path.Combine(VersionsDir, (string)file.Attribute("id"), version.ToString());
        }

        /// <summary>Version of the local copy, -1 when it is missing or of no known version.</summary>
        public int LocalVersion(XElement file)
        {
            return File.Exists(PathOf(file)) ? (int?)file.Attribute("local") ?? -1 : -1;
        }

        public void WriteVersion(XElement file, int version, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target))
            {
                File.SetAttributes(target, FileAttributes.Normal);
            }
            File.Copy(VersionCopy(file, version), target, true);
            if (Same(Norm(target), Norm(PathOf(file))))
            {
                file.SetAttributeValue("local", version);
            }
        }

        public bool LockedByMe(XElement file)
        {
            return (int?)file.Attribute("lockUser") == CurrentUser && (string)file.Attribute("lockComputer") == Environment.MachineName;
        }

        /// <summary>Check-out: gets the latest version unless the local copy is it, and locks for this user and computer.</summary>
        public void Lock(XElement file)
        {
            if (file.Attribute("lockUser") != null)
            {
                if (LockedByMe(file))
                {
                    return;
                }
                throw Err(E_FILE_LOCKED);
            }
            var latest = VersionCount(file);
            if (latest > 0 && LocalVersion(file) != latest)
            {
                WriteVersion(file, latest, PathOf(file));
            }
            if (File.Exists(PathOf(file)))
            {
                File.SetAttributes(PathOf(file), FileAttributes.Normal);
            }
            file.SetAttributeValue("lockUser", CurrentUser);
            file.SetAttributeValue("lockComputer", Environment.MachineName);
            Save();
        }

        /// <summary>Undo check-out: the local copy, variables and references go back to the latest version; a file never checked in leaves the vault.</summary>
        public void UndoLock(XElement file)
        {
            var latest = file.Elements("version").LastOrDefault();
            if (latest == null)
            {
                File.Delete(PathOf(file));
                file.Remove();
            }
            else
            {
                WriteVersion(file, VersionCount(file), PathOf(file));
                file.Elements("var").Remove();
                file.Elements("ref").Remove();
                file.Add(latest.Elements("var").Select(x => new XElement(x)), latest.Elements("ref").Select(x => new XElement(x)));
                file.SetAttributeValue("lockUser", null);
                file.SetAttributeValue("lockComputer", null);
                file.SetAttributeValue("dirty", null);
            }
            Save();
        }

        /// <summary>Check-in: a new version when the content, variables or references changed, then the lock is released.</summary>
        public bool CheckIn(XElement file, string comment)
        {
            var count = VersionCount(file);
            var local = PathOf(file);
            var changed = count == 0 || file.Attribute("dirty") != null || !File.ReadAllBytes(local).SequenceEqual(File.ReadAllBytes(VersionCopy(file, count)));
            if (changed)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(VersionCopy(file, count + 1)));
                File.Copy(local, VersionCopy(file, count + 1), true);
                file.Add(new XElement("version", new XAttribute("no", count + 1), new XAttribute("comment", comment ?? ""),
                    file.Elements("var").Select(x => new XElement(x))));
                file.SetAttributeValue("local", count + 1);
            }
            file.SetAttributeValue("lockUser", null);
            file.SetAttributeValue("lockComputer", null);
            file.SetAttributeValue("dirty", null);
            Save();
            return changed;
        }

        /// <summary>Records the children's current versions in the references of the file's latest version.</summary>
        public void SnapshotReferences(XElement file)
        {
            foreach (var r in file.Elements("ref"))
            {
                r.SetAttributeValue("ver", VersionCount(Item((int)r.Attribute("id"))));
            }
            var latest = file.Elements("version").Last();
            latest.Elements("ref").Remove();
            latest.Add(file.Elements("ref").Select(x => new XElement(x)));
            Save();
        }

        static void CreateSample(string dir)
        {
            const string name = "Demo";
            var users = new XElement("users", new XAttribute("current", 2),
                new XElement("user", new XAttribute("id", 1), new XAttribute("name", "Admin")),
                new XElement("user", new XAttribute("id", 2), new XAttribute("name", Environment.UserName)));
            // The sample vault's users, variables, serial number generators, workflow and folders
            // are fixed here; no real vault or server is contacted.
            var variables = new XElement("variables", new[] { "Project Name", "Description", "Number", "Revision", "Part Number", "Manufacturer" }
                .Select((v, i) => new XElement("variable", new XAttribute("id", i + 1), new XAttribute("name", v))));
            var serials = new XElement("serials",
                new XElement("serial", new XAttribute("name", "Projects"), new XAttribute("format", "PRJ-{0:00000}"), new XAttribute("next", 1)),
                new XElement("serial", new XAttribute("name", "Parts"), new XAttribute("format", "P{0:000000}"), new XAttribute("next", 1)));
            var states = new[] { "Work in Progress", "Waiting for Approval", "Approved" };
            var workflow = new XElement("workflow", new XAttribute("name", "Design Workflow"), new XAttribute("initial", 1),
                states.Select((s, i) => new XElement("state", new XAttribute("id", i + 1), new XAttribute("name", s))),
                Transition(1, "Submit for Approval", 1, 2), Transition(2, "Approve", 2, 3), Transition(3, "Reject", 2, 1), Transition(4, "Revise", 3, 1));
            var root = new XElement("folder", new XAttribute("id", 1), new XAttribute("name", ""),
                new XElement("folder", new XAttribute("id", 2), new XAttribute("name", "Projects")),
                new XElement("folder", new XAttribute("id", 3), new XAttribute("name", "Library")));
            new XDocument(new XElement("vault", new XAttribute("nextId", 4), users, variables, serials, workflow,
                new XElement("dictionaries"), root)).Save(Path.Combine(dir, name + ".vault.xml"));
            Directory.CreateDirectory(Path.Combine(dir, name, "Projects"));
            Directory.CreateDirectory(Path.Combine(dir, name, "Library"));
        }

        static XElement Transition(int id, string name, int from, int to)
        {
            return new XElement("transition", new XAttribute("id", id), new XAttribute("name", name), new XAttribute("from", from), new XAttribute("to", to));
        }
    }
}
