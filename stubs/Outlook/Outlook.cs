// Stand-in for Microsoft Outlook's interop library (Microsoft.Office.Interop.Outlook) for running
// ValdeLor off Windows. It is not Outlook: it keeps the profile as plain text files, one directory
// per folder and one "Key: value" text file per item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3 }
    public enum OlDefaultFolders { olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10, olFolderTasks = 13 }
    public enum OlSaveAsType { olMSG = 3 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
    public enum OlGender { olUnspecified = 0, olFemale = 1, olMale = 2 }
    public enum OlUserPropertyType { olText = 1 }

    // Profile layout: <root>/<store>/<folder>/.../NNNNNN.txt, each folder directory holding folder.type.
    internal static class Profile
    {
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const string TypeFile = "folder.type";
        static readonly string[] DefaultNames = { "Inbox", "Calendar", "Contacts", "Tasks" }; // indexed by OlItemType

        // VALDELOR_OUTLOOK, else ~/.valdelor/outlook; a missing or empty profile gets the default folders.
        internal static string Root()
        {
            string root = Environment.GetEnvironmentVariable("VALDELOR_OUTLOOK");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".valdelor", "outlook");
            root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(root) || !Directory.EnumerateFileSystemEntries(root).Any())
                for (int t = 0; t < 4; t++) DefaultFolder(root, (OlItemType)t);
            return root;
        }

        internal static MAPIFolder DefaultFolder(string root, OlItemType type)
        {
            string store = MakeFolder(Path.Combine(root, "Personal Folders"), OlItemType.olMailItem);
            return new MAPIFolder(MakeFolder(Path.Combine(store, DefaultNames[(int)type]), type), root);
        }

        internal static string MakeFolder(string dir, OlItemType type)
        {
            Directory.CreateDirectory(dir);
            string f = Path.Combine(dir, TypeFile);
            if (!File.Exists(f)) File.WriteAllText(f, type + "\n");
            return dir;
        }

        internal static OlItemType FolderType(string dir)
        {
            string f = Path.Combine(dir, TypeFile);
            return File.Exists(f) && Enum.TryParse(File.ReadAllText(f).Trim(), out OlItemType t) ? t : OlItemType.olMailItem;
        }

        internal static List<string> SubDirs(string dir) =>
            Directory.Exists(dir) ? Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal).ToList() : new List<string>();

        // Item files are named by number; their order is the numeric order of the names.
        internal static List<string> ItemFiles(string dir) =>
            Directory.GetFiles(dir, "*.txt").Where(f => Number(f) >= 0).OrderBy(Number).ToList();

        static long Number(string f) => long.TryParse(Path.GetFileNameWithoutExtension(f), NumberStyles.None, Inv, out long n) ? n : -1;

        internal static string NextFile(string dir) =>
            Path.Combine(dir, (ItemFiles(dir).Select(Number).DefaultIfEmpty(0).Max() + 1).ToString("D6", Inv) + ".txt");

        internal static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");

        internal static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        // Reads "Key: value" lines; blank lines and lines starting with '#' are skipped.
        internal static List<KeyValuePair<string, string>> Read(string path) =>
            File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#") && l.Contains(':'))
                .Select(l => { int i = l.IndexOf(':'); string v = l.Substring(i + 1);
                    return new KeyValuePair<string, string>(l.Substring(0, i).Trim(), Unescape(v.StartsWith(" ") ? v.Substring(1) : v)); })
                .ToList();

        internal static ItemBase NewItem(OlItemType type) =>
            type == OlItemType.olContactItem ? new ContactItem() : type == OlItemType.olAppointmentItem ? new AppointmentItem()
            : type == OlItemType.olTaskItem ? (ItemBase)new TaskItem() : new MailItem();

        // Builds an item from a file; with a saved file it keeps the file name and its modification time.
        internal static ItemBase Load(string path, MAPIFolder folder, bool saved)
        {
            var lines = Read(path);
            string typeName = lines.Where(kv => kv.Key == "Type").Select(kv => kv.Value.Trim()).FirstOrDefault();
            ItemBase item = NewItem(Enum.TryParse(typeName, out OlItemType t) ? t : folder.DefaultItemType);
            item.Folder = folder;
            foreach (var kv in lines)
            {
                if (kv.Key == "Type") continue;
                if (kv.Key == "LastModificationTime")
                { if (saved && DateTime.TryParse(kv.Value, Inv, DateTimeStyles.None, out DateTime d)) item.lastMod = d; }
                else if (kv.Key.StartsWith("UserProperty."))
                    item.UserProperties.Add(kv.Key.Substring(13), OlUserPropertyType.olText).Value = kv.Value;
                else item.P[kv.Key] = kv.Value;
            }
            if (saved)
            {
                item.FilePath = path;
                if (!lines.Any(kv => kv.Key == "LastModificationTime")) item.lastMod = File.GetLastWriteTime(path);
            }
            return item;
        }
    }

    public class ApplicationClass
    {
        string root;

        public NameSpace GetNamespace(string Type) => new NameSpace(root = Profile.Root());

        public object CreateItem(OlItemType ItemType)
        {
            ItemBase item = Profile.NewItem(ItemType);
            item.Folder = Profile.DefaultFolder(root ?? (root = Profile.Root()), ItemType);
            return item;
        }

        /// <summary>
        /// The template here is a "Key: value" text file read by Profile.Read, not an Outlook .oft
        /// template. When InFolder is not a MAPIFolder, its Type line picks the default folder, and
        /// a missing or unknown Type falls back to the mail folder. The item comes back unsaved.
        /// </summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder)
        {
            var lines = Profile.Read(TemplatePath);
            Enum.TryParse(lines.Where(kv => kv.Key == "Type").Select(kv => kv.Value.Trim()).FirstOrDefault(), out OlItemType type);
            var folder = InFolder as MAPIFolder ?? Profile.DefaultFolder(root ?? (root = Profile.Root()), type);
            return Profile.Load(TemplatePath, folder, false);
        }
    }

    public class NameSpace
    {
        readonly string root;
        internal NameSpace(string root) { this.root = root; }
        public Folders Folders => new Folders(root, root);
        /// <summary>
        /// Logon and Logoff do nothing in this stub and ignore every argument, unlike Outlook,
        /// which logs on to the named profile. The profile used is the directory that Profile.Root
        /// picked in GetNamespace.
        /// </summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { }
        public void Logoff() { }
    }

    public class MAPIFolder
    {
        internal readonly string Dir, Root;
        internal MAPIFolder(string dir, string root) { Dir = dir; Root = root; }
        public string Name => Path.GetFileName(Dir);
        public object Parent
        {
            get
            {
                string up = Path.GetDirectoryName(Dir);
                return up == Root ? (object)new NameSpace(Root) : new MAPIFolder(up, Root);
            }
        }
        public Folders Folders => new Folders(Dir, Root);
        public Items Items => new Items(this);
        public OlItemType DefaultItemType => Profile.FolderType(Dir);
    }

    public class Folders
    {
        readonly string dir, root;
        internal Folders(string dir, string root) { this.dir = dir; this.root = root; }
        public int Count => Profile.SubDirs(dir).Count;
        public MAPIFolder Item(object Index) => new MAPIFolder(Profile.SubDirs(dir)[Convert.ToInt32(Index) - 1], root);

        public MAPIFolder Add(string Name, object Type)
        {
            string path = Path.Combine(dir, Name);
            if (Directory.Exists(path)) throw new InvalidOperationException("Folder '" + Name + "' already exists.");
            OlItemType type = !(Type is OlDefaultFolders) && !(Type is int) ? Profile.FolderType(dir)
                : (OlDefaultFolders)Convert.ToInt32(Type) == OlDefaultFolders.olFolderContacts ? OlItemType.olContactItem
                : (OlDefaultFolders)Convert.ToInt32(Type) == OlDefaultFolders.olFolderCalendar ? OlItemType.olAppointmentItem
                : (OlDefaultFolders)Convert.ToInt32(Type) == OlDefaultFolders.olFolderTasks ? OlItemType.olTaskItem : OlItemType.olMailItem;
            return new MAPIFolder(Profile.MakeFolder(path, type), root);
        }
    }

    public class Items
    {
        readonly MAPIFolder folder;
        internal Items(MAPIFolder folder) { this.folder = folder; }
        public int Count => Profile.ItemFiles(folder.Dir).Count;
        public object Item(object Index) => Profile.Load(Profile.ItemFiles(folder.Dir)[Convert.ToInt32(Index) - 1], folder, true);
    }

    public class UserProperty
    {
        internal string Text = "";
        internal UserProperty(string name) { Name = name; }
        public string Name { get; }
        public object Value { get => Text; set => Text = Convert.ToString(value) ?? ""; }
    }

    public class UserProperties
    {
        internal readonly List<UserProperty> List = new List<UserProperty>();
        public UserProperty Find(string Name, object Custom = null) => List.FirstOrDefault(u => u.Name == Name);

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty u = Find(Name);
            if (u == null) List.Add(u = new UserProperty(Name));
            return u;
        }
    }

    // Storage shared by all item types: string properties in a dictionary, written as "Key: value" lines.
    public abstract class ItemBase
    {
        internal readonly Dictionary<string, string> P = new Dictionary<string, string>();
        internal MAPIFolder Folder;
        internal string FilePath;  // null until saved
        internal DateTime lastMod = DateTime.Now;
        internal ItemBase() { }
        internal abstract OlItemType Kind { get; }

        protected string Get(string key) => P.TryGetValue(key, out string v) ? v : "";
        protected void Set(string key, string value) => P[key] = value ?? "";

        public string Subject { get => Get("Subject"); set => Set("Subject", value); }
        public string Body { get => Get("Body"); set => Set("Body", value); }
        public string MessageClass { get => Get("MessageClass"); set => Set("MessageClass", value); }
        public DateTime LastModificationTime => lastMod;
        public UserProperties UserProperties { get; } = new UserProperties();
        public object Parent => Folder;

        public void Save()
        {
            lastMod = DateTime.Now;
            if (FilePath == null) FilePath = Profile.NextFile(Folder.Dir);
            Write(FilePath);
        }

        /// <summary>
        /// Delete erases the item's file in this stub, unlike Outlook, which moves the item to
        /// Deleted Items. An item that was never saved is left untouched.
        /// </summary>
        public void Delete()
        {
            if (FilePath != null) File.Delete(FilePath);
            FilePath = null;
        }

        public object Move(MAPIFolder DestFldr)
        {
            if (FilePath != null)
            {
                string target = Profile.NextFile(DestFldr.Dir);
                File.Move(FilePath, target);
                FilePath = target;
            }
            Folder = DestFldr;
            return this;
        }

        /// <summary>
        /// Close saves only on olSave. Here olPromptForSave acts like olDiscard and shows no
        /// prompt, where Outlook would ask.
        /// </summary>
        public void Close(OlInspectorClose SaveMode) { if (SaveMode == OlInspectorClose.olSave) Save(); }

        /// <summary>
        /// SaveAs ignores Type and writes the same "Key: value" text as Save rather than an Outlook
        /// .msg file. It leaves FilePath and the modification time unchanged.
        /// </summary>
        public void SaveAs(string Path, object Type = null) => Write(Path);

        void Write(string path)
        {
            var sb = new StringBuilder("Type: " + Kind + "\n");
            sb.Append("LastModificationTime: " + lastMod.ToString("yyyy-MM-dd HH:mm:ss.fff", Profile.Inv) + "\n");
            foreach (var kv in P.Where(kv => kv.Value != "").OrderBy(kv => kv.Key, StringComparer.Ordinal))
                sb.Append(kv.Key + ": " + Profile.Escape(kv.Value) + "\n");
            foreach (var u in UserProperties.List)
                sb.Append("UserProperty." + u.Name + ": " + Profile.Escape(u.Text) + "\n");
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public class MailItem : ItemBase
    {
        internal override OlItemType Kind => OlItemType.olMailItem;
        public string HTMLBody { get => Get("HTMLBody"); set => Set("HTMLBody", value); }
    }

    public class AppointmentItem : ItemBase
    {
        internal override OlItemType Kind => OlItemType.olAppointmentItem;
        public string NetShowURL { get => Get("NetShowURL"); set => Set("NetShowURL", value); }
    }

    public class TaskItem : ItemBase
    {
        internal override OlItemType Kind => OlItemType.olTaskItem;
    }
}
