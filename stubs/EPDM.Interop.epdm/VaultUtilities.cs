// Stand-in for the PDM vault's API: search, dictionaries and the batch utilities. Their dialogs show nothing,
// print what they would show and answer as confirmed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EPDM.Interop.epdm
{
    internal class VaultSearch : IEdmSearch9
    {
        readonly EdmVault5Class V;
        List<object> _results = new List<object>();
        int _next;

        public VaultSearch(EdmVault5Class vault)
        {
            V = vault;
        }

        public bool FindFiles { get; set; } = true;
        public bool FindFolders { get; set; }
        public bool FindLockedFiles { get; set; } = true;
        public bool FindUnlockedFiles { get; set; } = true;
        /// <summary>
        /// FindHistoricStates is stored but GetFirstResult never reads it, so results never include
        /// states a file has since left, unlike the PDM search, which with this set also matches
        /// historic states.
        /// </summary>
        public bool FindHistoricStates { get; set; }
        public int StartFolderID { get; set; }
        public bool Recursive { get; set; } = true;
        public string FileName { get; set; }

        /// <summary>
        /// The window, search name, start folder and flags are all ignored and only a line is
        /// printed. The PDM API opens the interactive search tool here instead.
        /// </summary>
        public void LaunchApp(int lParentWnd, string bsSearchName, object oStartFolder, int lFlags)
        {
            Console.WriteLine($"[vault] Search tool opened on vault {V.S.Name} ({V.S.Root})");
        }

        /// <summary>Without a start folder the whole vault is searched; with one, its subfolders only when Recursive.</summary>
        public IEdmSearchResult5 GetFirstResult()
        {
            var start = StartFolderID > 0 ? V.S.Item(StartFolderID) : V.S.RootFolder;
            if (start?.Name != "folder")
            {
                throw VaultStore.Err(VaultStore.E_INVALID_ID);
            }
            var items = StartFolderID > 0 && !Recursive ? start.Elements() : start.Descendants();
            _results = items.Where(e => (FindFolders && e.Name == "folder")
                    || (FindFiles && e.Name == "file" && (e.Attribute("lockUser") != null ? FindLockedFiles : FindUnlockedFiles)))
                .Where(e => EdmVault5Class.Like((string)e.Attribute("name"), FileName)).Select(V.Wrap).ToList();
            _next = 0;
            return GetNextResult();
        }

        public IEdmSearchResult5 GetNextResult()
        {
            return _next < _results.Count ? (IEdmSearchResult5)_results[_next++] : null;
        }
    }

    internal class VaultDictionary : IEdmDictionary5
    {
        readonly EdmVault5Class V;

        public VaultDictionary(EdmVault5Class vault, string name)
        {
            V = vault;
            Name = name;
        }

        public string Name { get; }

        XElement E => V.S.Doc.Element("dictionaries").Elements("dictionary").FirstOrDefault(d => (string)d.Attribute("name") == Name)
            ?? throw VaultStore.Err(VaultStore.E_INVALID_ID);

        XElement Entry(string key) => E.Elements("entry").FirstOrDefault(x => (string)x.Attribute("key") == key);

        public IEdmPos5 StringGetFirstPosition()
        {
            return new Pos(E.Elements("entry").Select(x => new[] { (string)x.Attribute("key"), (string)x.Attribute("value") }));
        }

        public void StringGetNextAssoc(IEdmPos5 poPos, out string pbsKey, out string pbsValue)
        {
            var entry = (string[])((Pos)poPos).Next();
            pbsKey = entry[0];
            pbsValue = entry[1];
        }

        public void StringSetAt(string bsKey, string bsValue)
        {
            var entry = Entry(bsKey);
            if (entry == null)
            {
                E.Add(entry = new XElement("entry", new XAttribute("key", bsKey)));
            }
            entry.SetAttributeValue("value", bsValue ?? "");
            V.S.Save();
        }

        public bool StringGetAt(string bsKey, out string pbsValue)
        {
            pbsValue = (string)Entry(bsKey)?.Attribute("value");
            return pbsValue != null;
        }

        public void RemoveDictionary()
        {
            E.Remove();
            V.S.Save();
        }
    }

    /// <summary>Adds files under new names; each one enters the vault checked out to the current user until its first check-in.</summary>
    internal class BatchAdd : IEdmBatchAdd2
    {
        readonly EdmVault5Class V;
        readonly List<Tuple<string, string, int, string>> _items = new List<Tuple<string, string, int, string>>();

        public BatchAdd(EdmVault5Class vault)
        {
            V = vault;
        }

        /// <summary>
        /// lEdmAddFlags is dropped here, although in the PDM API these flags change how each file
        /// is added.
        /// </summary>
        public void AddFileFromPathToPath(string bsSrcPath, string bsDestFolderPath, int lArg, string bsNewName, int lEdmAddFlags)
        {
            _items.Add(Tuple.Create(bsSrcPath, bsDestFolderPath, lArg, string.IsNullOrEmpty(bsNewName) ? Path.GetFileName(bsSrcPath) : bsNewName));
        }

        public bool ShowDlg(int lParentWnd, int lFlags, string bsCaption, string bsTitle)
        {
            Console.WriteLine($"[vault] {bsTitle} - {bsCaption}:");
            _items.ForEach(i => Console.WriteLine($"[vault]   {Path.Combine(i.Item2, i.Item4)}"));
            return true;
        }

        public void CommitAdd(int lParentWnd, ref EdmFileInfo[] ppoFiles, int lEdmBatchAddFlags, IEdmCallback6 poCallback)
        {
            var s = V.S;
            if (_items.Any(i => i.Item4.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || i.Item4.IndexOfAny("\\/:*?\"<>|".ToCharArray()) >= 0))
            {
                throw VaultStore.Err(VaultStore.E_INVALID_NAME);
            }
            var conflicts = _items.Where(i => s.FileAt(Path.Combine(i.Item2, i.Item4)) != null).ToList();
            var answers = conflicts.Select(i => new EdmCmdData { mlLongData1 = 1, mbsStrData2 = Path.Combine(i.Item2, i.Item4) }).ToArray();
            if (answers.Length > 0)
            {
                poCallback?.Resolve(lParentWnd, ref answers);
            }
            var results = new List<EdmFileInfo>();
            foreach (var item in _items)
            {
                var result = new EdmFileInfo { mlArg = item.Item3, mbsPath = Path.Combine(item.Item2, item.Item4) };
                var folder = s.FolderAt(item.Item2) ?? (s.Contains(item.Item2) ? s.MakeFolders(s.RootFolder, VaultStore.Norm(item.Item2).Substring(VaultStore.Norm(s.Root).Length)) : null);
                var existing = folder == null ? null : VaultStore.Child(folder, "file", item.Item4);
                var index = conflicts.IndexOf(item);
                if (folder == null)
                {
                    result.mhResult = VaultStore.E_INVALID_PATH;
                }
                else if (existing != null && (index < 0 || answers[index].mlLongData2 != (int)EdmAddCmdResFlags.EdmAddCmdRes_Overwrite))
                {
                    result.mhResult = VaultStore.E_CANCELLED_BY_USER;
                }
                else
                {
                    if (existing == null)
                    {
                        existing = new XElement("file", new XAttribute("id", s.NewId()), new XAttribute("name", item.Item4),
                            new XAttribute("state", (int)s.Doc.Element("workflow").Attribute("initial")),
                            new XAttribute("lockUser", s.CurrentUser), new XAttribute("lockComputer", Environment.MachineName));
                        folder.Add(existing);
                    }
                    var local = s.PathOf(existing);
                    if (File.Exists(local))
                    {
                        File.SetAttributes(local, FileAttributes.Normal);
                    }
                    File.Copy(VaultStore.Norm(item.Item1), local, true);
                    result.mlFileID = (int)existing.Attribute("id");
                    result.mbsPath = local;
                }
                results.Add(result);
            }
            s.Save();
            _items.Clear();
            ppoFiles = results.ToArray();
        }
    }

    /// <summary>Files chosen for a batch get or unlock, and the tree items the unlock shows.</summary>
    internal abstract class Selection
    {
        protected readonly EdmVault5Class V;
        protected readonly List<int> Files = new List<int>();
        protected int Flags;

        protected Selection(EdmVault5Class vault)
        {
            V = vault;
        }

        public void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection)
        {
            Files.AddRange(ppoSelection.Select(i => i.mlDocID));
        }

        protected IEnumerable<XElement> Elements => Files.Select(id => V.S.Item(id)).Where(e => e?.Name == "file");

        public bool ShowDlg(int lParentWnd)
        {
            Console.WriteLine($"[vault] {GetType().Name} dialog:");
            foreach (var file in Elements)
            {
                Console.WriteLine($"[vault]   {V.S.PathOf(file)}");
            }
            return true;
        }
    }

    internal class BatchGet : Selection, IEdmBatchGet
    {
        public BatchGet(EdmVault5Class vault) : base(vault) { }

        /// <summary>
        /// Only the flags are kept and no tree is built. In the PDM API, CreateTree gathers the
        /// selected files and their references for the dialog and GetFiles to work on.
        /// </summary>
        public void CreateTree(int lParentWnd, int lEdmGetCmdFlags)
        {
            Flags = lEdmGetCmdFlags;
        }

        /// <summary>Copies the latest version of each file to its local path; with the lock flag the files are checked out too.</summary>
        public void GetFiles(int lParentWnd, object poCallback)
        {
            // poCallback is never called, so the caller gets no progress or error reports, which
            // the PDM API sends through this callback.
            foreach (var file in Elements.ToList())
            {
                if ((Flags & (int)EdmGetCmdFlags.Egcf_Lock) != 0)
                {
                    V.S.Lock(file);
                }
                else if (V.S.VersionCount(file) > 0 && !V.S.LockedByMe(file))
                {
                    V.S.WriteVersion(file, V.S.VersionCount(file), V.S.PathOf(file));
                    V.S.Save();
                }
            }
        }
    }

    /// <summary>Check-in (tree flag 1) or undo check-out (tree flag 2) of the selected files; flag 128 marks local copies for removal.</summary>
    internal class BatchUnlock : Selection, IEdmBatchUnlock2, IEdmRefItemContainer
    {
        public BatchUnlock(EdmVault5Class vault) : base(vault) { }

        public string Comment { get; set; }

        public void CreateTree(int lParentWnd, int lEdmUnlockBuildTreeFlags, IEdmUnlockOpCallback poCallback)
        {
            Flags = lEdmUnlockBuildTreeFlags;
        }

        public void GetItems(EdmRefItemType eType, out object[] ppoItems)
        {
            ppoItems = Elements.Select(f => (object)new RefItem((string)f.Attribute("name"), V.S.PathOf(f.Parent), (Flags & 128) != 0)).ToArray();
        }

        public void UnlockFiles(int lParentWnd, IEdmUnlockOpCallback poCallback)
        {
            var s = V.S;
            var checkedIn = new List<XElement>();
            foreach (var file in Elements.ToList())
            {
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    var problem = file.Attribute("lockUser") == null ? (EdmUnlockOpMsg?)null
                        : !s.LockedByMe(file) ? EdmUnlockOpMsg.EdmUnlockOp_LockedByOtherUser
                        : (Flags & 2) == 0 && !File.Exists(s.PathOf(file)) ? EdmUnlockOpMsg.EdmUnlockOp_LocalFileMissing : (EdmUnlockOpMsg?)null;
                    if (problem == null)
                    {
                        if (file.Attribute("lockUser") != null && (Flags & 2) != 0)
                        {
                            s.UndoLock(file);
                        }
                        else if (file.Attribute("lockUser") != null && s.CheckIn(file, Comment))
                        {
                            checkedIn.Add(file);
                        }
                        break;
                    }
                    var error = new EdmUnlockErrInfo { mlID = (int)file.Attribute("id") };
                    if (poCallback?.MsgBox(problem.Value, (int)file.Attribute("id"), (int)file.Parent.Attribute("id"), s.PathOf(file), ref error) != EdmUnlockOpReply.EdmUnlockReply_Retry)
                    {
                        return;
                    }
                }
            }
            checkedIn.ForEach(s.SnapshotReferences);
            poCallback?.ProgressEnd(EdmProgressType.EdmProgress_Files);
        }
    }

    internal class RefItem : IEdmRefItem
    {
        readonly string _name, _folder;
        readonly bool _removeLocal;

        public RefItem(string name, string folder, bool removeLocal)
        {
            _name = name;
            _folder = folder;
            _removeLocal = removeLocal;
        }

        public void GetProperty(EdmRefItemProperty eProperty, out object poValue)
        {
            switch (eProperty)
            {
                case EdmRefItemProperty.EdmRefItem_PathName:
                    poValue = _name;
                    break;
                case EdmRefItemProperty.EdmRefItem_ExtName:
                    poValue = _folder;
                    break;
                case EdmRefItemProperty.EdmRefItem_Selected:
                    poValue = true;
                    break;
                case EdmRefItemProperty.EdmRefItem_CanUndoFlag:
                    poValue = _removeLocal;
                    break;
                default:
                    poValue = null;
                    break;
            }
        }
    }

    /// <summary>Moves files through the workflow; a transition is named by its own name or its target state. Checked-out files can't change state.</summary>
    internal class BatchChangeState : IEdmBatchChangeState4
    {
        readonly EdmVault5Class V;
        readonly List<int> _files = new List<int>();
        readonly List<Tuple<XElement, XElement>> _tree = new List<Tuple<XElement, XElement>>();

        public BatchChangeState(EdmVault5Class vault)
        {
            V = vault;
        }

        IEnumerable<XElement> TransitionsOf(XElement file)
        {
            return V.S.Doc.Element("workflow").Elements("transition").Where(t => (int)t.Attribute("from") == (int?)file.Attribute("state"));
        }

        IEnumerable<XElement> Files => _files.Select(id => V.S.Item(id)).Where(e => e?.Name == "file");

        public void AddFile(int lFileID, int lFolderID)
        {
            _files.Add(lFileID);
        }

        public void GetAvailableTransitionList(out EdmChangeStateTransitionInfo[] ppoTransitions)
        {
            ppoTransitions = Files.SelectMany(TransitionsOf).Distinct().Select(t => new EdmChangeStateTransitionInfo { mbsTransitionName = (string)t.Attribute("name") }).ToArray();
        }

        public bool CreateTree(string bsStateOrTransitionName)
        {
            _tree.Clear();
            foreach (var file in Files.Where(f => f.Attribute("lockUser") == null))
            {
                var transition = TransitionsOf(file).FirstOrDefault(t => VaultStore.Same((string)t.Attribute("name"), bsStateOrTransitionName)
                    || VaultStore.Same((string)V.S.Def("state", (int)t.Attribute("to")).Attribute("name"), bsStateOrTransitionName));
                if (transition != null)
                {
                    _tree.Add(Tuple.Create(file, transition));
                }
            }
            return _tree.Count > 0;
        }

        public bool ShowDlg(int lParentWnd)
        {
            Console.WriteLine("[vault] Change state dialog:");
            _tree.ForEach(t => Console.WriteLine($"[vault]   {V.S.PathOf(t.Item1)}: {t.Item2.Attribute("name").Value}"));
            return true;
        }

        public void ChangeState(int lParentWnd, IEdmCallback poCallback)
        {
            // poCallback is never used here, so no progress or messages reach the caller as they
            // would in the PDM API.
            _tree.ForEach(t => t.Item1.SetAttributeValue("state", (int)t.Item2.Attribute("to")));
            V.S.Save();
        }
    }

    /// <summary>Lists files with the values of the named variables, one column per line of the column string.</summary>
    internal class BatchListing : IEdmBatchListing3
    {
        readonly EdmVault5Class V;
        readonly List<Tuple<string, int>> _files = new List<Tuple<string, int>>();
        string[] _columns = new string[0];

        public BatchListing(EdmVault5Class vault)
        {
            V = vault;
        }

        public void AddFile(string bsPath, DateTime oDate, int lParam, int lFlags)
        {
            _files.Add(Tuple.Create(bsPath, lParam));
        }

        public void CreateListEx(string bsColumnNames, int lEdmBatchListFlags, ref EdmListCol[] ppoColumns, object poCallback)
        {
            _columns = bsColumnNames.Split('\n');
            ppoColumns = _columns.Select(c => new EdmListCol { mbsCaption = c }).ToArray();
        }

        public void GetFiles(ref EdmListFile[] ppoFiles)
        {
            ppoFiles = _files.Select(f => Tuple.Create(V.S.FileAt(f.Item1), f.Item2)).Where(f => f.Item1 != null)
                .Select(f => new EdmListFile
                {
                    mlParam = f.Item2,
                    mlFileID = (int)f.Item1.Attribute("id"),
                    moColumnData = _columns.Select(c => c.Length == 0 ? null : V.S.GetVar(f.Item1, c)).ToArray(),
                }).ToArray();
        }
    }

    internal class SerialNumbers : IEdmSerNoGen7
    {
        readonly EdmVault5Class V;

        public SerialNumbers(EdmVault5Class vault)
        {
            V = vault;
        }

        public IEdmSerNoValue AllocSerNoValue(string bsSerNoName, int lParentWnd, string bsPath, int lFolderID, int lFileID, int lCardID, int lCtrlID)
        {
            var serial = V.S.Def("serial", bsSerNoName) ?? throw VaultStore.Err(VaultStore.E_SERNO_NOT_FOUND);
            var next = (int)serial.Attribute("next");
            serial.SetAttributeValue("next", next + 1);
            V.S.Save();
            return new Named(next, string.Format((string)serial.Attribute("format"), next));
        }

        public void GetSerialNumberNames(out string[] ppoNames)
        {
            ppoNames = V.S.Doc.Element("serials").Elements("serial").Select(s => (string)s.Attribute("name")).ToArray();
        }
    }
}
