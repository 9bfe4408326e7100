// Stand-in for the PDM vault's API: the vault object. Its dialogs show nothing and print what they would show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace EPDM.Interop.epdm
{
    public class EdmVault5Class : EdmVault5, IEdmVault15, IEdmVariableMgr5, IEdmUserMgr9
    {
        VaultStore _store;

        internal VaultStore S => _store ?? throw VaultStore.Err(VaultStore.E_NOT_LOGGED_IN);

        public bool IsLoggedIn => _store != null;

        public string Name => S.Name;

        public IEdmFolder5 RootFolder => (IEdmFolder5)Wrap(S.RootFolder);

        public string RootFolderPath => S.Root;

        /// <summary>
        /// The window handle is ignored and no user is authenticated: login in this stub only looks
        /// up a vault by name among its local vault files.
        /// </summary>
        public void LoginAuto(string bsVaultName, int lParentWnd)
        {
            if (_store != null)
            {
                throw VaultStore.Err(VaultStore.E_ALREADY_LOGGED_IN);
            }
            _store = VaultStore.Find(bsVaultName ?? "") ?? throw VaultStore.Err(VaultStore.E_CANT_OPEN_DATABASE);
        }

        public void VerifyVersion(int lMajor, int lMinor)
        {
            int major = 0, minor = 0;
            GetVersion(ref major, ref minor);
            if (lMajor > major || (lMajor == major && lMinor > minor))
            {
                throw VaultStore.Err(VaultStore.E_VERSION_TOO_OLD);
            }
        }

        /// <summary>
        /// This stub always reports version 31.0, unlike the real vault, which reports the
        /// installed version.
        /// </summary>
        public void GetVersion(ref int plMajor, ref int plMinor)
        {
            plMajor = 31;
            plMinor = 0;
        }

        internal object Wrap(XElement e)
        {
            if (e == null)
            {
                return null;
            }
            var id = (int)e.Attribute("id");
            return e.Name == "file" ? new VaultFile(this, id) : e.Name == "bom" ? new DerivedBom(this, id) : (object)new VaultFolder(this, id);
        }

        internal Named User(int id)
        {
            var u = S.Def("user", id);
            return u == null ? null : new Named(id, (string)u.Attribute("name"));
        }

        public IEdmObject5 GetObject(EdmObjectType eType, int lObjectID)
        {
            var e = S.Item(lObjectID);
            if (e == null || e.Name != eType.ToString().Substring("EdmObject_".Length).ToLowerInvariant())
            {
                throw VaultStore.Err(VaultStore.E_INVALID_ID);
            }
            return (IEdmObject5)Wrap(e);
        }

        public void GetObjects(ref EdmObjectInfo[] ppoObjects)
        {
            for (int i = 0; i < ppoObjects.Length; i++)
            {
                try
                {
                    ppoObjects[i].mpoObject = GetObject(ppoObjects[i].meType, Convert.ToInt32(ppoObjects[i].moObjectID));
                    ppoObjects[i].mhResult = 0;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    ppoObjects[i].mpoObject = null;
                    ppoObjects[i].mhResult = e.ErrorCode;
                }
            }
        }

        public IEdmFile5 GetFileFromPath(string bsPath, out IEdmFolder5 ppoRetParentFolder)
        {
            var file = S.FileAt(bsPath);
            ppoRetParentFolder = (IEdmFolder5)Wrap(file?.Parent);
            return (IEdmFile5)Wrap(file);
        }

        public IEdmFolder5 GetFolderFromPath(string bsPath)
        {
            return (IEdmFolder5)Wrap(S.FolderAt(bsPath));
        }

        public IEdmSearch9 CreateSearch()
        {
            return new VaultSearch(this);
        }

        public IEdmDictionary5 GetDictionary(string bsName, bool bCreate)
        {
            if (S.Doc.Element("dictionaries").Elements("dictionary").All(d => (string)d.Attribute("name") != bsName))
            {
                if (!bCreate)
                {
                    return null;
                }
                S.Doc.Element("dictionaries").Add(new XElement("dictionary", new XAttribute("name", bsName)));
                S.Save();
            }
            return new VaultDictionary(this, bsName);
        }

        public void GetErrorString(int hCode, out string pbsErrorName, out string pbsErrorDescription)
        {
            var text = VaultStore.ErrorText(hCode);
            pbsErrorName = text[0];
            pbsErrorDescription = text[1];
        }

        internal static bool Like(string name, string pattern)
        {
            return string.IsNullOrEmpty(pattern) || Regex.IsMatch(name ?? "", "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>The browse dialog answers with the first vault file that its filter accepts; none means cancelled.</summary>
        public IEdmStrLst5 BrowseForFile(int lParentWnd, int lEdmBrowseFlags, string bsFilter, string bsDefaultExtension, string bsDefaultFileName, string bsStartPath, string bsCaption)
        {
            var filter = (bsFilter ?? "").Split('|');
            var pattern = filter.Length > 1 ? filter[1] : "";
            var file = S.RootFolder.Descendants("file").FirstOrDefault(f => pattern.Split(';').Any(p => Like((string)f.Attribute("name"), p.Trim())));
            Console.WriteLine($"[vault] Browse for file '{bsCaption}' ({bsFilter}): {(file == null ? "nothing to choose, cancelled" : S.PathOf(file))}");
            return file == null ? null : new VaultStrings(new[] { S.PathOf(file) });
        }

        /// <summary>
        /// Returns the start folder, or the root, with no dialog, so the user never picks a folder
        /// and cannot cancel as in the real call.
        /// </summary>
        public IEdmFolder5 BrowseForFolder2(int lParentWnd, string bsMessage, IEdmFolder5 poStartFolder, int lFlags)
        {
            var folder = poStartFolder ?? RootFolder;
            Console.WriteLine($"[vault] Browse for folder '{bsMessage}': {folder.LocalPath}");
            return folder;
        }

        /// <summary>
        /// This stub prints the message instead of showing a box and returns OK for every box type,
        /// so callers that branch on Yes, No or Cancel only ever see OK.
        /// </summary>
        public EdmMBoxResult MsgBox(int lParentWnd, string bsMsg, EdmMBoxType eType, string bsCaption)
        {
            Console.WriteLine($"[vault] {bsCaption}: {bsMsg}");
            return EdmMBoxResult.EdmMbr_OK;
        }

        public string GetVaultNameFromPath(string bsPath)
        {
            return VaultStore.All().FirstOrDefault(v => v.Contains(bsPath))?.Name ?? "";
        }

        public object CreateUtility(EdmUtility eType)
        {
            switch (eType)
            {
                case EdmUtility.EdmUtil_BatchAdd:
                    return new BatchAdd(this);
                case EdmUtility.EdmUtil_BatchGet:
                    return new BatchGet(this);
                case EdmUtility.EdmUtil_BatchUnlock:
                    return new BatchUnlock(this);
                case EdmUtility.EdmUtil_BatchChangeState:
                    return new BatchChangeState(this);
                case EdmUtility.EdmUtil_BatchList:
                    return new BatchListing(this);
                default:
                    return new SerialNumbers(this);
            }
        }

        /// <summary>
        /// Only prints the path; unlike the real call, no file explorer window opens.
        /// </summary>
        public void OpenContainingFolder(int lFileID, int lFolderID)
        {
            var e = S.Item(lFileID != 0 ? lFileID : lFolderID) ?? throw VaultStore.Err(VaultStore.E_INVALID_ID);
            Console.WriteLine($"[vault] Show in file explorer: {S.PathOf(e)}");
        }

        public void GetVaultViews(out EdmViewInfo[] ppoViews, bool bLoggedInOnly)
        {
            ppoViews = VaultStore.All().Where(v => !bLoggedInOnly || (_store != null && v.Name == _store.Name))
                .Select(v => new EdmViewInfo { mbsVaultName = v.Name, mbsPath = v.Root }).ToArray();
        }

        public IEdmVariable5 GetVariable(ref object oNameOrID)
        {
            var v = oNameOrID is int id ? S.Def("variable", id) : S.Def("variable", VaultStore.Format(oNameOrID));
            return v == null ? null : new Named((int)v.Attribute("id"), (string)v.Attribute("name"));
        }

        public IEdmPos5 GetFirstVariablePosition()
        {
            return new Pos(S.Doc.Element("variables").Elements("variable").Select(v => new Named((int)v.Attribute("id"), (string)v.Attribute("name"))));
        }

        public IEdmVariable5 GetNextVariable(IEdmPos5 poPos)
        {
            return (IEdmVariable5)((Pos)poPos).Next();
        }

        public IEdmUser10 GetLoggedInUser()
        {
            return User(S.CurrentUser);
        }
    }
}
