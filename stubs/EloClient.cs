// Replacement for the archive's desktop client automation (IDNET.COM.ELO), which cannot be had here.
// It keeps a small working archive in the folder named by the environment variable ELO_ARCHIVE
// (default: elo-archive in the user's home): objects.xml (folders, documents, references, index
// lines, rights), docs/ (stored files and versions), masks.txt ("id|name|flags|field0;field1;..."),
// users.txt ("id|name|isGroup"), keys.txt ("id|name"), options.txt ("number=value"), postbox/
// (incoming files) and postbox.selected (file names selected in the postbox). The log-on that the
// add-in looks for is the HKCU value Software\ELO Digital\Elo32.1\Options\ActiveUser, which
// "stubs.exe logon <user>" sets and "stubs.exe logoff" clears; "stubs.exe file <file> <mask> [values]"
// files a document by hand into the top folder and prints its GUID.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace IDNET.COM.ELO
{
    /// <summary>
    /// Keeps a small file-based archive: each Professional loads ArchiveState from objects.xml,
    /// creating a root folder with id 1 on first use, and rewrites the file after most changes. A
    /// current object, chosen by PrepareObjectEx or ReadObjMask, is edited through the Obj
    /// properties and SetObjAttrib, and UpdateObject gives a new one its id and GUID and adds it to
    /// the archive. A search also starts from PrepareObjectEx with object id 0 and type 0, runs
    /// through DoInvisibleSearch, and its hits are read back with GetEntryId(0x10000000 + n).
    /// Filing needs a pending file, from AddPostboxFile or from a postbox line picked with
    /// PrepareObjectEx(-1, line, mask), before MoveToArchive stores it as the first version under
    /// the target folder.
    /// </summary>
    public enum PostboxWildCard { lastentry = -2 }
    public enum ELOReturnCode { error = -2, noObject = -1 }
    public enum ReturnCodes { access = -10, argmissing = -3, denied = -2, ariref = -5, arref = 5 }
    public enum FileType { original = 0 }
    public enum DocumentManagement { xDokVersion_Checkin = 1 }

    public class ArchiveObject
    {
        public int Id;
        public string Guid;
        public bool IsFolder;
        public bool Deleted;
        public int Parent;
        public List<int> Refs = new List<int>();
        public string Short = "";
        public int MaskNo;
        public DateTime XDate;
        public DateTime IDate;
        public string Memo = "";
        public string MemoInfo = "";
        public string Acl = "";
        public string[] Attribs = new string[50];
        public List<string> Versions = new List<string>();
        public string CheckedOutTo;
    }

    public class ArchiveState
    {
        public int NextId = 2;
        public int ActiveEntry = 1;
        public List<ArchiveObject> Objects = new List<ArchiveObject>();
    }

    public static class CELO
    {
        public const string OptionsKey = "Software\\ELO Digital\\Elo32.1\\Options";

        public static object Create(string progId) => new Professional();

        public static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "file")
            {
                // Files a document by hand, as a user of the client would: file, short name, mask, index values.
                var client = new Professional();
                client.PrepareObjectEx(0, 254, int.Parse(args[2]));
                client.ObjShort = Path.GetFileNameWithoutExtension(args[1]);
                for (int i = 3; i < args.Length; i++) client.SetObjAttrib(i - 3, args[i]);
                if (client.AddPostboxFile(args[1]) != 1 || client.MoveToArchive("#1") != 1) return 1;
                Console.WriteLine(client.GetGuidFromObj(client.GetEntryId((int)PostboxWildCard.lastentry)));
                return 0;
            }
            using (var key = Registry.CurrentUser.CreateSubKey(OptionsKey))
            {
                if (args.Length == 2 && args[0] == "logon") key.SetValue("ActiveUser", args[1]);
                else if (args.Length == 1 && args[0] == "logoff") key.DeleteValue("ActiveUser", false);
                else { Console.Error.WriteLine("usage: stubs.exe logon <user> | logoff | file <file> <mask> [field values...]"); return 1; }
            }
            Console.WriteLine(args[0] == "logon" ? "Angemeldet: " + args[1] : "Abgemeldet");
            return 0;
        }
    }

    public class Professional : IDisposable
    {
        private readonly string FDir;
        private ArchiveState FState;
        private ArchiveObject FCurrent;
        private bool FCurrentIsNew;
        private bool FIsSearch;
        private int FMaskFlags;
        private string FPendingFile;
        private int FPendingLine = -1;
        private int FLastEntry = -1;
        private List<int> FHits = new List<int>();
        private string[] FUser;
        private DateTime? FSearchTo;

        public Professional()
        {
            FDir = Environment.GetEnvironmentVariable("ELO_ARCHIVE") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "elo-archive");
            Directory.CreateDirectory(Path.Combine(FDir, "docs"));
            Directory.CreateDirectory(Path.Combine(FDir, "postbox"));
            if (!File.Exists(Path.Combine(FDir, "masks.txt")))
                File.WriteAllText(Path.Combine(FDir, "masks.txt"), "0|Freie Eingabe|8|\n1|Dokument|8|Betreff;Kunde;Adressen.ID\n");
            if (!File.Exists(Path.Combine(FDir, "users.txt")))
                File.WriteAllText(Path.Combine(FDir, "users.txt"), "0|Administrator|0\n1|Alle|1\n");
            var file = Path.Combine(FDir, "objects.xml");
            if (File.Exists(file))
                using (var s = File.OpenRead(file)) FState = (ArchiveState)new XmlSerializer(typeof(ArchiveState)).Deserialize(s);
            else
            {
                FState = new ArchiveState();
                FState.Objects.Add(new ArchiveObject { Id = 1, Guid = NewGuid(), IsFolder = true, Short = GetArcName(), IDate = DateTime.Now, XDate = DateTime.Now });
                Save();
            }
        }

        public void Dispose() { }

        private static string NewGuid() => "(" + System.Guid.NewGuid().ToString().ToUpperInvariant() + ")";

        private void Save()
        {
            using (var s = File.Create(Path.Combine(FDir, "objects.xml"))) new XmlSerializer(typeof(ArchiveState)).Serialize(s, FState);
        }

        private string[] Lines(string name)
        {
            var path = Path.Combine(FDir, name);
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray() : new string[0];
        }

        private string[] MaskLine(int id) => Lines("masks.txt").Select(l => l.Split('|')).FirstOrDefault(p => p[0] == id.ToString());

        private ArchiveObject Obj(int id) => FState.Objects.FirstOrDefault(o => o.Id == id && !o.Deleted);

        private string[] PostboxFiles() => Directory.GetFiles(Path.Combine(FDir, "postbox")).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        private string ActiveUser()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(CELO.OptionsKey))
                return key?.GetValue("ActiveUser") as string ?? "";
        }

        // Views and entries
        public int SelectView(int view) => ActiveUser() != "" ? 1 : 0;

        public int GetEntryId(int which)
        {
            if (which == (int)PostboxWildCard.lastentry) return FLastEntry;
            if (which == -1) return FState.ActiveEntry;
            int hit = which - 0x10000000;
            return hit >= 0 && hit < FHits.Count ? FHits[hit] : -1;
        }

        public int GotoId(int objId)
        {
            if (Obj(objId) == null) return -1;
            FState.ActiveEntry = objId;
            Save();
            return 1;
        }

        /// <summary>
        /// The empty body does nothing here, unlike the ELO client, whose BringToFront brings the
        /// client window to the front.
        /// </summary>
        public void BringToFront() { }

        public int LookupIndex(string path)
        {
            int id = 1;
            foreach (var part in path.Split(new[] { '¶' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var child = FState.Objects.FirstOrDefault(o => o.IsFolder && !o.Deleted && (o.Parent == id || o.Refs.Contains(id)) && o.Short == part);
                if (child == null) return (int)ELOReturnCode.noObject;
                id = child.Id;
            }
            return id;
        }

        // Loading and saving the current object
        public int PrepareObjectEx(int objId, int type, int maskNo)
        {
            FIsSearch = false;
            FCurrentIsNew = false;
            if (objId == 0)
            {
                FCurrent = new ArchiveObject { MaskNo = maskNo, IsFolder = type > 0 && type < 254, XDate = DateTime.Now };
                FCurrentIsNew = true;
                FIsSearch = type == 0;
                FSearchTo = null;
                return 1;
            }
            if (objId == -1)
            {
                var files = PostboxFiles();
                if (type < 0 || type >= files.Length) return (int)ReturnCodes.argmissing;
                FCurrent = new ArchiveObject { MaskNo = maskNo, Short = Path.GetFileNameWithoutExtension(files[type]), XDate = DateTime.Now };
                FCurrentIsNew = true;
                FPendingFile = files[type];
                FPendingLine = type;
                return 3;
            }
            FCurrent = Obj(objId);
            return FCurrent == null ? (int)ELOReturnCode.noObject : 2;
        }

        public int PrepareObject(int objId, int type, int maskNo) => PrepareObjectEx(objId, 0, 0) == 2 ? 1 : -1;

        public int UpdateObject()
        {
            if (FCurrent == null) return -1;
            if (FCurrentIsNew)
            {
                FCurrent.Id = FState.NextId++;
                FCurrent.Guid = NewGuid();
                FCurrent.IDate = DateTime.Now;
                FState.Objects.Add(FCurrent);
                FCurrentIsNew = false;
                FLastEntry = FCurrent.Id;
                Save();
                return 1;
            }
            Save();
            return 3;
        }

        public int SetObjAttrib(int index, string value)
        {
            if (FCurrent == null || index < 0 || index >= FCurrent.Attribs.Length) return -1;
            FCurrent.Attribs[index] = value ?? "";
            return 1;
        }

        public string GetObjAttrib(int index) => FCurrent?.Attribs.ElementAtOrDefault(index) ?? "";

        public string GetObjAttribName(int index)
        {
            var mask = FCurrent == null ? null : MaskLine(FCurrent.MaskNo);
            var fields = mask != null && mask.Length > 3 ? mask[3].Split(';') : new string[0];
            return index >= 0 && index < fields.Length ? fields[index] : "";
        }

        public string ObjShort { get => FCurrent?.Short ?? ""; set => FCurrent.Short = value; }
        public string ObjMemo { get => FCurrent?.Memo ?? ""; set => FCurrent.Memo = value; }
        public string ObjMemoInfo { get => FCurrent?.MemoInfo ?? ""; set => FCurrent.MemoInfo = value; }
        public string ObjAcl { get => FCurrent?.Acl ?? ""; set => FCurrent.Acl = value; }
        public int ObjMaskNo { get => FCurrent?.MaskNo ?? -1; set => FCurrent.MaskNo = value; }
        public int ObjMainParent { get => FCurrent?.Parent ?? 0; set => FCurrent.Parent = value; }
        public string ObjIndex { get => "#" + FCurrent?.Parent; set => FCurrent.Parent = int.Parse(value.TrimStart('#')); }
        public string ObjMName => FCurrent == null ? "" : MaskLine(FCurrent.MaskNo)?[1] ?? "";
        public string ObjIDate => FCurrent?.IDate.ToShortDateString() ?? "";

        public string ObjXDate
        {
            // An object may have no document date: an empty or unreadable date clears it.
            get => FCurrent == null || FCurrent.XDate == default ? "" : FCurrent.XDate.ToShortDateString();
            set => FCurrent.XDate = DateTime.TryParse(value, out var d) ? d : default;
        }

        public string ObjSDate
        {
            get => FSearchTo?.ToShortDateString() ?? "";
            set { FSearchTo = DateTime.TryParse(value, out var d) ? d : (DateTime?)null; }
        }

        // Masks
        public int ReadObjMask(int maskNo)
        {
            var mask = MaskLine(maskNo);
            if (mask == null) return -1;
            FCurrent = new ArchiveObject { MaskNo = maskNo };
            FCurrentIsNew = true;
            FMaskFlags = mask.Length > 2 && int.TryParse(mask[2], out var f) ? f : 0;
            return 1;
        }

        public int MaskFlags => FMaskFlags;

        public int LookupMaskName(string name)
        {
            var mask = Lines("masks.txt").Select(l => l.Split('|')).FirstOrDefault(p => p.Length > 1 && p[1] == name);
            return mask == null ? -1 : int.Parse(mask[0]);
        }

        // Search
        public int DoInvisibleSearch()
        {
            if (FCurrent == null || !FIsSearch) return -1;
            var search = FCurrent;
            FHits = FState.Objects.Where(o => !o.IsFolder && !o.Deleted && o.MaskNo == search.MaskNo
                && search.XDate.Date <= o.XDate.Date && (FSearchTo == null || o.XDate.Date <= FSearchTo.Value.Date)
                && search.Attribs.Select((v, i) => string.IsNullOrEmpty(v) || (o.Attribs[i] ?? "").IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0).All(b => b))
                .Select(o => o.Id).ToList();
            return FHits.Count;
        }

        // References, moving and deleting
        public int InsertRef(int objId, int position, int parentId, int mode)
        {
            var obj = Obj(objId);
            if (obj == null || Obj(parentId) == null) return -1;
            if (obj.Parent != parentId && !obj.Refs.Contains(parentId)) obj.Refs.Add(parentId);
            Save();
            return 1;
        }

        public int RemoveRef(int objId, int line)
        {
            var obj = Obj(objId);
            if (obj == null || obj.Refs.Count == 0) return -1;
            obj.Refs.RemoveAt(0);
            Save();
            return 0;
        }

        public int DeleteObj(int objId)
        {
            var obj = Obj(objId);
            if (obj == null) return -1;
            obj.Deleted = true;
            Save();
            return 1;
        }

        public int CheckObjAcl(int objId)
        {
            var obj = Obj(objId);
            if (obj == null) return 0;
            if (obj.Acl == "") return 15;
            int user = ActiveUserId, rights = 0;
            foreach (var entry in obj.Acl.Split(','))
            {
                var letters = new string(entry.TakeWhile(char.IsLetter).ToArray());
                if (letters.StartsWith("K") || entry.Substring(letters.Length) != user.ToString()) continue;
                rights |= (letters.Contains('R') ? 1 : 0) | (letters.Contains('W') ? 2 : 0) | (letters.Contains('D') ? 4 : 0) | (letters.Contains('E') ? 8 : 0);
            }
            return rights;
        }

        public string GetGuidFromObj(int objId) => Obj(objId)?.Guid ?? "";

        public int GetObjFromGuid(string guid) => FState.Objects.FirstOrDefault(o => !o.Deleted && o.Guid == guid)?.Id ?? -1;

        // Postbox and filing
        public int AddPostboxFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return FPendingFile != null ? 1 : -1;
            if (!File.Exists(fileName)) return -1;
            FPendingFile = fileName;
            FPendingLine = -1;
            return 1;
        }

        public string ActivePostFile => FPendingFile ?? "";

        public int PostBoxLineSelected(int line)
        {
            var files = PostboxFiles();
            if (line < 0 || line >= files.Length) return -1;
            return Lines("postbox.selected").Contains(Path.GetFileName(files[line])) ? 1 : 0;
        }

        public int LoadPostImg(string fileName, int mode) => 1;

        public int MoveToArchive(string target)
        {
            if (FCurrent == null || FPendingFile == null || !int.TryParse(target.TrimStart('#'), out var parent) || Obj(parent) == null) return -1;
            FCurrent.Parent = parent;
            UpdateObject();
            AddVersion(FCurrent, FPendingFile);
            if (FPendingLine >= 0) File.Delete(FPendingFile);
            FPendingFile = null;
            Save();
            return 1;
        }

        private void AddVersion(ArchiveObject obj, string fileName)
        {
            var stored = Path.Combine(FDir, "docs", $"{obj.Id}_{obj.Versions.Count + 1}{Path.GetExtension(fileName)}");
            File.Copy(fileName, stored, true);
            obj.Versions.Add(stored);
        }

        // Documents
        public int GetDocFromObj(int objId, int mode) => Obj(objId)?.Versions.Count > 0 ? objId : -1;
        public string GetDocumentExt(int docId) => Path.GetExtension(Obj(docId)?.Versions.LastOrDefault() ?? "");
        public string GetDocExt(int objId, int fileType) => GetDocumentExt(objId);
        public string GetDocumentPath(int objId, int mode) => Obj(objId)?.Versions.LastOrDefault() ?? "";

        public int UpdateDocument(int objId, int mode, string fileName)
        {
            var obj = Obj(objId);
            if (obj == null || obj.IsFolder || !File.Exists(fileName)) return -1;
            AddVersion(obj, fileName);
            Save();
            return 1;
        }

        public string CheckOut(int objId, int fileType)
        {
            var obj = Obj(objId);
            if (obj == null || obj.Versions.Count == 0) return "";
            var dir = Directory.CreateDirectory(Path.Combine(FDir, "checkout")).FullName;
            obj.CheckedOutTo = Path.Combine(dir, obj.Id + Path.GetExtension(obj.Versions.Last()));
            File.Copy(obj.Versions.Last(), obj.CheckedOutTo, true);
            Save();
            return obj.CheckedOutTo;
        }

        public int CheckIn(string fileName)
        {
            var obj = FState.Objects.FirstOrDefault(o => !o.Deleted && o.CheckedOutTo == fileName);
            if (obj == null) return -1;
            AddVersion(obj, fileName);
            obj.CheckedOutTo = null;
            Save();
            return 1;
        }

        public int LockObject(int objId, int mode)
        {
            var obj = Obj(objId);
            if (obj == null) return -1;
            obj.CheckedOutTo = null;
            Save();
            return 1;
        }

        // Users, keys and options
        public int ActiveUserId
        {
            get
            {
                var user = Lines("users.txt").Select(l => l.Split('|')).FirstOrDefault(p => p.Length > 1 && p[1] == ActiveUser());
                return user == null ? 0 : int.Parse(user[0]);
            }
        }

        public int ReadUser(int id)
        {
            FUser = Lines("users.txt").Select(l => l.Split('|')).FirstOrDefault(p => p[0] == id.ToString());
            return FUser == null ? -1 : 2;
        }

        public string UserName => FUser?[1] ?? "";
        public int UserGroup => FUser != null && FUser.Length > 2 && FUser[2] == "1" ? 1 : 0;
        public string LoadUserName(int id) => Lines("users.txt").Select(l => l.Split('|')).FirstOrDefault(p => p[0] == id.ToString())?[1] ?? "";
        public string ReadKey(int id) => Lines("keys.txt").Select(l => l.Split('|')).FirstOrDefault(p => p[0] == id.ToString())?[1] ?? "";
        public string QueryOption(int option) => Lines("options.txt").Select(l => l.Split('=')).FirstOrDefault(p => p[0] == option.ToString())?[1] ?? "";
        public string GetArcName() => new DirectoryInfo(FDir).Name;
    }
}
