// Stand-in for the PDM vault's API: files, folders, variables, versions, references and the small objects they hand out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EPDM.Interop.epdm
{
    /// <summary>A position over a snapshot of items; Next advances this same object until IsNull.</summary>
    internal class Pos : IEdmPos5
    {
        readonly List<object> _items;
        int _index;

        public Pos(IEnumerable<object> items)
        {
            _items = items.ToList();
        }

        public bool IsNull => _index >= _items.Count;

        public object Next() => _items[_index++];
    }

    internal class Named : IEdmUser10, IEdmState5, IEdmVariable5, IEdmSerNoValue
    {
        public Named(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; }
        public string Name { get; }
        public string Value => Name;
    }

    internal class VaultStrings : IEdmStrLst5
    {
        readonly string[] _items;

        public VaultStrings(string[] items)
        {
            _items = items;
        }

        public IEdmPos5 GetHeadPosition() => new Pos(_items);

        public string GetNext(IEdmPos5 poPos) => (string)((Pos)poPos).Next();
    }

    /// <summary>Variables of a file or folder; written values are kept until Flush commits them.</summary>
    internal class VarItem : IEdmEnumeratorVariable10
    {
        protected readonly EdmVault5Class V;
        readonly Dictionary<string, object> _pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public VarItem(EdmVault5Class vault, int id)
        {
            V = vault;
            ID = id;
        }

        public int ID { get; }

        protected VaultStore S => V.S;

        protected XElement E => S.Item(ID);

        /// <summary>
        /// The configuration name is ignored: each item keeps one value per variable, where the
        /// real API can hold configuration-specific values.
        /// </summary>
        public bool GetVar(string bsVarName, string bsCfgName, out object poValue)
        {
            if (!_pending.TryGetValue(bsVarName, out poValue))
            {
                poValue = S.GetVar(E, bsVarName);
            }
            return poValue != null;
        }

        public bool GetVarFromDb(string bsVarName, string bsCfgName, out object poValue)
        {
            poValue = S.GetVar(E, bsVarName);
            return poValue != null;
        }

        /// <summary>
        /// bOnlyIfPartOfCard is ignored; the name only has to be a variable defined in the vault.
        /// </summary>
        public void SetVar(string bsVarName, string bsCfgName, ref object poValue, bool bOnlyIfPartOfCard)
        {
            S.CheckVariable(bsVarName);
            _pending[bsVarName] = poValue;
        }

        public void Flush()
        {
            if (_pending.Count > 0)
            {
                S.SetVars(E ?? throw VaultStore.Err(VaultStore.E_INVALID_ID), _pending);
                _pending.Clear();
            }
        }

        public void CloseFile(bool bFlush)
        {
            if (bFlush)
            {
                Flush();
            }
            _pending.Clear();
        }
    }

    internal class VaultFolder : VarItem, IEdmFolder10, IEdmSearchResult5
    {
        public VaultFolder(EdmVault5Class vault, int id) : base(vault, id) { }

        public string Name => E == S.RootFolder ? S.Name : (string)E?.Attribute("name") ?? "";

        public string LocalPath => S.PathOf(E);

        public IEdmFolder5 ParentFolder => (IEdmFolder5)V.Wrap(E.Parent?.Name == "folder" ? E.Parent : null);

        public IEdmFolder5 CreateFolderPath(string bsFolderPath, int lParentWnd)
        {
            return (IEdmFolder5)V.Wrap(S.MakeFolders(E, bsFolderPath ?? ""));
        }

        public void DeleteFolder(int lParentWnd, int lFolderID, bool bDeleteFolder)
        {
            var child = E.Elements("folder").FirstOrDefault(f => (int)f.Attribute("id") == lFolderID) ?? throw VaultStore.Err(VaultStore.E_INVALID_ID);
            if (child.Elements("folder").Any() || child.Elements("file").Any())
            {
                throw VaultStore.Err(VaultStore.E_FOLDER_NOT_EMPTY);
            }
            if (Directory.Exists(S.PathOf(child)))
            {
                Directory.Delete(S.PathOf(child), true);
            }
            child.Remove();
            S.Save();
        }

        public IEdmPos5 GetFirstFilePosition() => new Pos(E.Elements("file").Select(V.Wrap));

        public IEdmPos5 GetFirstSubFolderPosition() => new Pos(E.Elements("folder").Select(V.Wrap));

        /// <summary>The stand-in keeps no permissions: every user may do everything in an existing folder.</summary>
        public bool HasRightsEx(int lEdmRightFlags, int lUserID) => E != null;

        public IEdmFile5 GetFile(string bsFileName) => (IEdmFile5)V.Wrap(VaultStore.Child(E, "file", bsFileName));

        /// <summary>
        /// Does nothing in this stub: each property reads the bookkeeping again on access, so there
        /// is no cached data to refresh.
        /// </summary>
        public void Refresh() { }

        /// <summary>
        /// Returns null for an ID that is not a file; the window handle, position, callback and
        /// flags are ignored.
        /// </summary>
        public IEdmCardView63 CreateCardView2(int lFileID, int lParentWnd, int lX, int lY, IEdmCallback poCallback, int lEdmCardViewFlags)
        {
            return S.Item(lFileID)?.Name == "file" ? new CardView(V, lFileID) : null;
        }
    }

    internal class VaultFile : IEdmFile8, IEdmEnumeratorVersion5, IEdmEnumeratorCustomReference7, IEdmSearchResult5
    {
        readonly EdmVault5Class V;

        public VaultFile(EdmVault5Class vault, int id)
        {
            V = vault;
            ID = id;
        }

        VaultStore S => V.S;

        XElement E => S.Item(ID);

        XElement Existing => E ?? throw VaultStore.Err(VaultStore.E_INVALID_ID);

        public int ID { get; }

        public string Name => (string)E?.Attribute("name") ?? "";

        public bool IsLocked => E?.Attribute("lockUser") != null;

        public IEdmUser10 LockedByUser => IsLocked ? V.User(LockedByUserID) : null;

        public int LockedByUserID => (int?)E?.Attribute("lockUser") ?? 0;

        public string LockedOnComputer => (string)E?.Attribute("lockComputer") ?? "";

        public int CurrentVersion => S.VersionCount(E);

        public IEdmState5 CurrentState
        {
            get
            {
                var state = S.Def("state", (int?)E?.Attribute("state") ?? 0);
                return state == null ? null : new Named((int)state.Attribute("id"), (string)state.Attribute("name"));
            }
        }

        public string GetLocalPath(int lFolderID) => S.PathOf(Existing);

        public IEdmPos5 GetFirstFolderPosition() => new Pos(E == null ? new object[0] : new[] { V.Wrap(E.Parent) });

        public IEdmFolder5 GetNextFolder(IEdmPos5 poPos) => (IEdmFolder5)((Pos)poPos).Next();

        /// <summary>
        /// The folder ID, window handle and lock flags are ignored; the check-out exists only in
        /// the local bookkeeping.
        /// </summary>
        public void LockFile(int lFolderID, int lParentWnd, int lEdmLockFlags) => S.Lock(Existing);

        /// <summary>
        /// bUndoLocalChanges is ignored in this stub.
        /// </summary>
        public void UndoLockFile(int lParentWnd, bool bUndoLocalChanges)
        {
            if (S.LockedByMe(Existing))
            {
                S.UndoLock(E);
            }
        }

        public void Refresh() { }

        public int GetLocalVersionNo(ref object oFolderIDorPath) => S.LocalVersion(Existing);

        /// <summary>Writes a version (the latest for "" or 0) to the file's local path, or to a folder or path given as a string.</summary>
        public void GetFileCopy(int lParentWnd, ref object poVersionNoOrRevisionName, ref object poPathOrFolderID, int lEdmGetFlags, string bsNewName)
        {
            var file = Existing;
            var version = poVersionNoOrRevisionName is int v && v > 0 ? v : S.VersionCount(file);
            if (version == 0 || version > S.VersionCount(file))
            {
                return;
            }
            var name = string.IsNullOrEmpty(bsNewName) ? Name : bsNewName;
            var target = poPathOrFolderID is string path ? path : Path.Combine(Path.GetDirectoryName(S.PathOf(file)), name);
            if (Directory.Exists(VaultStore.Norm(target)))
            {
                target = Path.Combine(target, name);
            }
            target = VaultStore.Norm(target);
            S.WriteVersion(file, version, target);
            if ((lEdmGetFlags & 1) != 0)
            {
                File.SetAttributes(target, FileAttributes.ReadOnly);
            }
            S.Save();
        }

        /// <summary>
        /// The parent folder and version arguments are ignored; the tree always starts at this file
        /// with a recorded version of 0.
        /// </summary>
        public IEdmReference11 GetReferenceTree(int lParentFolderID, int lVersion) => new ReferenceNode(V, ID, 0);

        public void Move(int lParentWnd, int lSrcFolderID, int lDestFolderID, int lEdmMoveFlags)
        {
            var file = Existing;
            var dest = S.Item(lDestFolderID);
            if (dest?.Name != "folder")
            {
                throw VaultStore.Err(VaultStore.E_INVALID_ID);
            }
            var from = S.PathOf(file);
            file.Remove();
            dest.Add(file);
            if (File.Exists(from))
            {
                Directory.CreateDirectory(S.PathOf(dest));
                File.Move(from, S.PathOf(file));
            }
            S.Save();
        }

        public IEdmEnumeratorVariable5 GetEnumeratorVariable(string bsCompletePathName) => new VarItem(V, ID);

        public void GetDerivedBOMs(out EdmBomInfo[] ppoDerivedBOMs)
        {
            ppoDerivedBOMs = Existing.Elements("bom").Select(b => new EdmBomInfo { mbsBomName = (string)b.Attribute("name"), mlBomID = (int)b.Attribute("id") }).ToArray();
        }

        /// <summary>The computed BOM lists the file's references (as of a version when one is given) with their quantities.</summary>
        public IEdmBomView GetComputedBOM(object oBomLayoutNameOrID, int lVersionNo, string bsConfiguration, int lEdmBomFlags)
        {
            var holder = lVersionNo > 0 ? Existing.Elements("version").FirstOrDefault(x => (int)x.Attribute("no") == lVersionNo) ?? E : Existing;
            return new BomView(S, holder.Elements("ref"));
        }

        public IEdmPos5 GetFirstVersionPosition() => new Pos(Existing.Elements("version").Select(x => new VaultVersion(x)));

        public IEdmVersion8 GetNextVersion(IEdmPos5 poPos) => (IEdmVersion8)((Pos)poPos).Next();

        public IEdmPos5 GetFirstRefPosition() => new Pos(Existing.Elements("ref").Select(r => (object)new[] { (int)r.Attribute("id"), (int)r.Attribute("qty") }));

        public void GetNextRef2(IEdmPos5 poPos, out int plFileID, out int plFolderID, out string pbsPath, out int plQuantity)
        {
            var item = (int[])((Pos)poPos).Next();
            var child = S.Item(item[0]);
            plFileID = item[0];
            plFolderID = (int?)child?.Parent.Attribute("id") ?? 0;
            pbsPath = child == null ? "" : S.PathOf(child);
            plQuantity = item[1];
        }

        public void RemoveReference(int lFileID, int lFolderID)
        {
            Existing.Elements("ref").Where(r => (int)r.Attribute("id") == lFileID).Remove();
            E.SetAttributeValue("dirty", 1);
            S.Save();
        }

        public void AddReference3(int lFileID, int lFolderID, int lQuantity, bool bAllowDuplicates)
        {
            var child = S.Item(lFileID);
            if (child?.Name != "file")
            {
                throw VaultStore.Err(VaultStore.E_INVALID_ID);
            }
            Existing.Elements("ref").Where(r => (int)r.Attribute("id") == lFileID).Remove();
            E.Add(new XElement("ref", new XAttribute("id", lFileID), new XAttribute("qty", lQuantity), new XAttribute("ver", S.VersionCount(child))));
            E.SetAttributeValue("dirty", 1);
            S.Save();
        }
    }

    internal class VaultVersion : IEdmVersion8
    {
        public VaultVersion(XElement version)
        {
            VersionNo = (int)version.Attribute("no");
            Comment = (string)version.Attribute("comment");
        }

        public int VersionNo { get; }
        public string Comment { get; }
    }

    /// <summary>A node of a file's reference tree: the root file, or a child with the version its parent recorded.</summary>
    internal class ReferenceNode : IEdmReference11
    {
        readonly EdmVault5Class V;

        public ReferenceNode(EdmVault5Class vault, int fileId, int versionRef)
        {
            V = vault;
            FileID = fileId;
            VersionRef = versionRef;
        }

        public int FileID { get; }
        public int VersionRef { get; }
        public int VersionLocal => V.S.VersionCount(V.S.Item(FileID));

        public IEdmPos5 GetFirstChildPosition4(ref string pbsProjectName, bool bIsTopParent, bool bPermitReadLocal, bool bGetSuppressed, int lEdmRefFlags, string bsConfiguration, int lVersion)
        {
            var file = V.S.Item(FileID) ?? throw VaultStore.Err(VaultStore.E_INVALID_ID);
            var holder = lVersion > 0 ? file.Elements("version").FirstOrDefault(x => (int)x.Attribute("no") == lVersion) ?? file : file;
            return new Pos(holder.Elements("ref").Select(r => new ReferenceNode(V, (int)r.Attribute("id"), (int?)r.Attribute("ver") ?? 0)));
        }

        public IEdmReference11 GetNextChild(IEdmPos5 poPos) => (IEdmReference11)((Pos)poPos).Next();
    }

    /// <summary>A derived BOM: named rows kept under its file.</summary>
    internal class DerivedBom : IEdmBom
    {
        readonly EdmVault5Class V;

        public DerivedBom(EdmVault5Class vault, int id)
        {
            V = vault;
            ID = id;
        }

        public int ID { get; }

        public string Name => (string)V.S.Item(ID)?.Attribute("name") ?? "";

        /// <summary>
        /// The version number is ignored; the view always shows the BOM's current rows.
        /// </summary>
        public IEdmBomView GetView(int lVersionNo) => new BomView(V.S, (V.S.Item(ID) ?? throw VaultStore.Err(VaultStore.E_INVALID_ID)).Elements("row"));
    }

    internal class BomView : IEdmBomView
    {
        readonly object[] _rows;

        public BomView(VaultStore store, IEnumerable<XElement> rows)
        {
            _rows = rows.Select(r => (object)new BomRow(store.PathOf(store.Item((int)r.Attribute("id"))), (int)r.Attribute("qty"))).ToArray();
        }

        public void GetRows(out object[] ppoRows)
        {
            ppoRows = _rows;
        }
    }

    internal class BomRow : IEdmBomCell
    {
        readonly string _path;
        readonly int _quantity;

        public BomRow(string path, int quantity)
        {
            _path = path;
            _quantity = quantity;
        }

        public string GetPathName() => _path;

        /// <summary>
        /// Every column gives the row's quantity, read-only and with no configuration, whatever
        /// variable ID or column type is asked for.
        /// </summary>
        public void GetVar(int lVariableID, EdmBomColumnType eColumnType, out object poValue, out object poComputedValue, out string pbsConfiguration, out bool pbReadOnly)
        {
            poValue = poComputedValue = _quantity;
            pbsConfiguration = "";
            pbReadOnly = true;
        }
    }

    /// <summary>A data card view shows nothing: ShowWindow prints the card's values.</summary>
    internal class CardView : IEdmCardView63
    {
        readonly EdmVault5Class V;
        readonly int _fileId;
        bool _editable;

        public CardView(EdmVault5Class vault, int fileId)
        {
            V = vault;
            _fileId = fileId;
        }

        XElement FileElement => V.S.Item(_fileId) ?? throw VaultStore.Err(VaultStore.E_INVALID_ID);

        /// <summary>
        /// Empty in this stub: no window exists, so no control can take focus.
        /// </summary>
        public void SetFocus(ref object poCtrl) { }

        public void Update(EdmCardViewUpdateType eType, ref object poArg)
        {
            _editable = eType == EdmCardViewUpdateType.EdmCardViewUpdate_AllowEdit;
        }

        /// <summary>
        /// A fixed width of 400 and a height that grows by 25 per defined variable replace the real
        /// card layout; with the sample's 6 variables the height is 40 + 150 = 190.
        /// </summary>
        public void GetCardSize(out int plWidth, out int plHeight)
        {
            plWidth = 400;
            plHeight = 40 + 25 * V.S.Doc.Element("variables").Elements("variable").Count();
        }

        public void ShowWindow(bool bShow)
        {
            if (!bShow)
            {
                return;
            }
            Console.WriteLine($"[vault] Data card of {V.S.PathOf(FileElement)}{(_editable ? " (editable)" : "")}:");
            foreach (var variable in V.S.Doc.Element("variables").Elements("variable"))
            {
                var name = (string)variable.Attribute("name");
                Console.WriteLine($"[vault]   {name}: {V.S.GetVar(FileElement, name)}");
            }
        }
    }
}
