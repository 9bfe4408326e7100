/*
 * Wraps one PDM vault connection: it creates the vault object when first needed, logs in when
 * needed, and finds files and folders by id, path or name. File models of a FolderModel first go
 * through PrepareBatchAdd and AddItemsToFolder, which register them in the vault with placeholder
 * content. They then go through GetFilesReadyForCheckin and PrepareBatchUnlocker, which check them
 * in with their properties and references written. SearchFilesInVault links models to vault files
 * by name, then loads their objects and variable values. Members share the vault object, vault
 * name, window handle and interaction provider; nested callbacks send vault prompts back to that
 * provider.
 */
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace epdmconnector
{
    public partial class EpdmConnectionManager : IEpdmConnectionManager, IFieldValueGetter
    {

        #region variables
        private readonly ILog _logger = LogManager.GetLogger("epdm");

        /// <summary>
        /// Filled from the constructor, from a Connect argument, or from the user's configured
        /// choice; Connect throws when all three leave it empty.
        /// </summary>
        private string _vaultName;
        /// <summary>
        /// Created by initVault and thrown away by Connect when switching to another vault; while
        /// it is null, Connected reports false.
        /// </summary>
        private IEdmVault5 _vault;

        /// <summary>
        /// Cached after the first read of Config, so the configuration is loaded at most once per
        /// instance.
        /// </summary>
        private EpdmConfigurationSection _epdmConfigurationSection;
        #endregion

        /// <summary>
        /// Window handle passed as parent to every vault dialog and batch operation; 0 when the
        /// constructor got none.
        /// </summary>
        public int Hwnd { get; }

        /// <summary>
        /// Loads the configuration section the first time it is read and returns the same object
        /// afterwards.
        /// </summary>
        public EpdmConfigurationSection Config
        {
            get
            {
                if (_epdmConfigurationSection == null)
                {
                    _epdmConfigurationSection = SWPDMConfigManager.EpdmConfig(true);
                }

                return _epdmConfigurationSection;
            }
        }

        /// <summary>
        /// Reads false whenever no provider is set, and a set is then silently ignored, so code
        /// without a provider always runs non-interactively.
        /// </summary>
        public bool Interactive
        {
            get
            {
                return UserInteractionProvider != null && UserInteractionProvider.InteractiveMode;
            }

            set
            {
                if (UserInteractionProvider != null)
                {
                    UserInteractionProvider.InteractiveMode = value;
                }
            }
        }

        public UserInteractionProvider UserInteractionProvider { get; set; }

        /// <summary>
        /// All arguments are optional; with no vault name, Connect later picks one from
        /// configuration or asks the user.
        /// </summary>
        public EpdmConnectionManager(string vaultName = null, int hwnd = 0, UserInteractionProvider userInteractionProvider = null)
        {
            _vaultName = vaultName;
            Hwnd = hwnd;
            UserInteractionProvider = userInteractionProvider;
        }

        /// <summary>
        /// Only creates the COM vault object; it does not log in, so Connected can still be false
        /// afterwards.
        /// </summary>
        private void initVault()
        {
            if (_vault == null)
            {
                _vault = new EdmVault5Class();
            }
        }

        /// <summary>
        /// Each read makes sure a vault object exists and logs in if it is not logged in, so any
        /// member that touches Vault may start a login and its prompts.
        /// </summary>
        public virtual IEdmVault5 Vault
        {
            get
            {
                initVault();
                if (!Connected)
                {
                    Connect();
                }
                return _vault;
            }
        }

        /// <summary>
        /// Vault variable names mapped to ids; AddFilePropertiesToList adds names with id 0 and
        /// FillVaultVariablesIds replaces the 0 with the real id.
        /// </summary>
        private Dictionary<string, int> _vaultVariables = new Dictionary<string, int>();

        /// <summary>
        /// Polled inside long loops so a cancel request stops work between items; with no provider
        /// it never throws.
        /// </summary>
        private void CheckUserCancellation()
        {
            if (UserInteractionProvider == null)
            {
                return;
            }

            if (UserInteractionProvider.CancellationRequested)
            {
                throw new SW.Common.Exceptions.UserAbortedException();
            }
        }


        /// <summary>
        /// Treats null, an object with an empty or blank name, and a file that sits in no folder as
        /// deleted; folders only need a name to count as present.
        /// </summary>
        public virtual bool IsObjectDeleted(IEdmObject5 edmObject)
        {
            if (edmObject == null)
            {
                return true;
            }
            if (String.IsNullOrWhiteSpace(edmObject?.Name))
            {
                return true;
            }
            if (edmObject is IEdmFile5 edmFile)
            {
                if (GetFirstFolder(edmFile) == null)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns null for ids of 0 or less without touching the vault; otherwise the vault lookup
        /// result may be replaced when the check below finds a stale id.
        /// </summary>
        public virtual IEdmObject5 GetObject(EdmObjectType type, int objectId)
        {
            _logger.Debug($"GetObject: type: {type}, id: {objectId}");
            if (objectId <= 0)
            {
                return null;
            }
            try
            {

                IEdmObject5 res = Vault.GetObject(type, objectId);

                // When the config asks for it, a file that looks deleted is looked up again by its
                // former local path, because the vault may have given that path a new id.
                if (Config.EnsureFileIsNotDeleted)
                {
                    if (type == EdmObjectType.EdmObject_File)
                    {
                        _logger.Debug("EPDM-56: ensure file is not deleted");
                        // A null result, or a file with no parent folder, leaves no path to
                        // look up again, so nothing is found.
                        if (IsObjectDeleted(res))
                        {
                            _logger.Warn($"File with ID {objectId} has been deleted from the vault");
                            var fileWithDeletedID = res as IEdmFile5;
                            var firstFolder = GetFirstFolder(fileWithDeletedID);
                            if (firstFolder == null)
                            {
                                return null;
                            }
                            var localPath = fileWithDeletedID.GetLocalPath(firstFolder.ID);
                            //Let's check if EPDM assigned a file with this path a new ID
                            var newIDfile = GetFileFromPath(localPath);
                            var newID = newIDfile?.ID;
                            // Example: id 42 is gone and its path now resolves to a file with id
                            // 57, so the object for 57 is returned; if the path resolves to
                            // nothing, newID is null, differs from 42, and the result becomes
                            // null.
                            if (newID != fileWithDeletedID.ID)
                            {
                                _logger.Warn($"EPDM: There is a file with a different ID {newIDfile?.ID} instead of {fileWithDeletedID.ID}. Switching to new ID.");
                                res = newIDfile;
                            }
                        }
                    }
                }
                // Same recheck for folders, using the folder's own LocalPath; an object that is
                // not a folder gives null.
                if (Config.EnsureFileIsNotDeleted)
                {
                    if (type == EdmObjectType.EdmObject_Folder)
                    {
                        _logger.Debug("EPDM-56: ensure folder is not deleted");
                        if (IsObjectDeleted(res))
                        {
                            var folderWithDeletedID = res as IEdmFolder5;
                            if (folderWithDeletedID == null)
                            {
                                return null;
                            }
                            var localPath = folderWithDeletedID.LocalPath;
                            //Let's check if EPDM assigned a file with this path a new ID
                            var newIDfolder = GetFolderFromPath(localPath);
                            var newID = newIDfolder?.ID;
                            if (newID != folderWithDeletedID.ID)
                            {
                                _logger.Warn($"EPDM: There is a folder with a different ID {newIDfolder?.ID} instead of {folderWithDeletedID.ID}. Was deleted? Switching to new ID.");
                                res = newIDfolder;
                            }
                        }
                    }
                }
                return res;
            }
            catch (COMException x)
            {
                _logger.Debug($"Exception Caught: {x}");

                // These three COM error codes end in a null result, the same as not found; any
                // other code is rethrown to the caller.
                switch (x.ErrorCode)
                {
                    case -2147220985:
                    case -2147220972:
                    case -2147220927:
                        return null;
                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Walks the file's version enumerator from its first position; GetNextVersion advances pos
        /// until it is null, so the list is in the enumerator's order.
        /// </summary>
        public List<IEdmVersion8> GetFileVersions(IEdmFile5 file)
        {
            _logger.Debug($"Retrieving file versions for file {file.Name} with ID {file.ID}");
            var edmEnumeratorVersion = (IEdmEnumeratorVersion5)file;
            var pos = edmEnumeratorVersion.GetFirstVersionPosition();
            var res = new List<IEdmVersion8>();
            while (!pos.IsNull)
            {
                var currentVersion = (IEdmVersion8)edmEnumeratorVersion.GetNextVersion(pos);
                res.Add(currentVersion);
            }

            _logger.Debug($"Found {res.Count} versions");

            return res;
        }

        /// <summary>
        /// The folder out value from the vault is discarded; a null result is only logged, not
        /// thrown.
        /// </summary>
        public virtual IEdmFile5 GetFileFromPath(string localPath)
        {
            _logger.Debug("GetFileFromPath: " + localPath);
            IEdmFolder5 notused = null;
            IEdmFile5 res = Vault.GetFileFromPath(localPath, out notused);
            if (res == null)
            {
                _logger.Debug("SWPDM API GetFileFromPath returned null for a file: " + localPath);
            }
            return res;
        }

        /// <summary>
        /// A relative path is resolved under the vault root, for example "Projects\P1" becomes
        /// RootFolderPath combined with "Projects\P1".
        /// </summary>
        public virtual IEdmFolder5 GetFolderFromPath(string localPath)
        {
            _logger.Debug("GetFolderFromPath: " + localPath);
            if (!Path.IsPathRooted(localPath))
            {
                localPath = Path.Combine(RootFolderPath, localPath);
                _logger.Debug("GetFolderFromPath with added RootFolder: " + localPath);
            }
            return Vault.GetFolderFromPath(localPath);
        }
        /// <summary>
        /// Passes 0 as the file id so the folder itself is opened.
        /// </summary>
        public virtual void ShowFolder(int epdmId)
        {
            _logger.Debug($"Show Folder Id: {epdmId}");
            (Vault as IEdmVault8).OpenContainingFolder(0, epdmId);
        }

        /// <summary>
        /// Passes 0 as the folder id so the folder holding the file is opened.
        /// </summary>
        public void ShowFile(int epdmId)
        {
            _logger.Debug($"Show File Id: {epdmId}");
            (Vault as IEdmVault8).OpenContainingFolder(epdmId, 0);
        }

        public void ShowSearchDialog(int parentHwnd = 0)
        {
            _logger.Debug($"Show search dialog. Interactive: {UserInteractionProvider.InteractiveMode}");
            (Vault.CreateSearch() as IEdmSearch7).LaunchApp(parentHwnd, "0", Type.Missing, 0);
        }


        /// <summary>
        /// With createNew false the vault may return null for a missing dictionary, which
        /// DeleteDictionary relies on.
        /// </summary>
        public IEdmDictionary5 GetOrCreateDictionary(string dictionaryName, bool createNew = true)
        {
            _logger.Debug("GetOrCreateDictionary with name " + dictionaryName);
            return Vault.GetDictionary(dictionaryName, createNew);
        }

        /// <summary>
        /// Copies every string pair from first position to end; Dictionary.Add throws if the vault
        /// ever yields the same key twice.
        /// </summary>
        public Dictionary<string, string> ReadDictionary(IEdmDictionary5 dictionary)
        {
            string key = "";
            string value = "";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            IEdmPos5 pos = dictionary.StringGetFirstPosition();
            while (!pos.IsNull)
            {
                dictionary.StringGetNextAssoc(pos, out key, out value);
                dic.Add(key, value);

            }
            return dic;

        }

        public void SetDictionaryString(IEdmDictionary5 dictionary, string key, string value)
        {
            _logger.Debug("SetDictionaryString for dictionary " + dictionary.Name + " and Key=" + key);
            dictionary.StringSetAt(key, value);
        }

        /// <summary>
        /// A missing key is only logged; the caller gets whatever the vault put in the out value,
        /// so it must handle an empty or null result itself.
        /// </summary>
        public string GetDictionaryString(IEdmDictionary5 dictionary, string key)
        {
            _logger.Debug("GetDictionaryString for dictionary " + dictionary.Name + " and Key=" + key);
            string value = null;

            if (!dictionary.StringGetAt(key, out value))
            {
                _logger.Debug("Specified entry was not found in the dictionary");
            }

            return value;
        }

        /// <summary>
        /// A missing dictionary is logged and the call returns without error.
        /// </summary>
        public void DeleteDictionary(string dictionaryName)
        {
            _logger.Debug("DeleteDictionary for dictionary " + dictionaryName);
            IEdmDictionary5 dictionary = Vault.GetDictionary(dictionaryName, false);
            if (dictionary == null)
            {
                _logger.Debug("Dictionary with given name does not exist");
                return;
            }
            else
            {
                dictionary.RemoveDictionary();
            }
        }

        /// <summary>
        /// Queues every model by file id and parent folder id in one batch change-state utility and
        /// returns that utility, which the caller must later pass to PerformWorkflowTransition.
        /// </summary>
        public IEdmBatchChangeState4 GetAvailableWorkflowTransitions(List<BaseFileModel> fileModels, ref EdmChangeStateTransitionInfo[] transitions)
        {
            _logger.Debug("Getting availavle workflow transitions from SWPDM");
            //https://help.solidworks.com/2021/English/PDMWorks_Enterprise/pdmworks_servers/c_eis_capi_batch_change_state.htm

            var utility = (Vault as IEdmVault7).CreateUtility(EdmUtility.EdmUtil_BatchChangeState) as IEdmBatchChangeState4;
            foreach (var fileModel in fileModels)
            {
                utility.AddFile(fileModel.FileId, fileModel.ParentFolderId);
            }

            utility.GetAvailableTransitionList(out transitions);
            _logger.Debug("Transitions list was acquired successfully");
            return utility;
        }
        /// <summary>
        /// Three steps in order: build the change tree for the named state, show the confirmation
        /// dialog, then change state. A false from either of the first two returns false and
        /// changes nothing.
        /// </summary>
        public bool PerformWorkflowTransition(IEdmBatchChangeState4 batchChangeState, string newState)
        {
            bool res = batchChangeState.CreateTree(newState);
            if (!res)
            {
                _logger.Debug("Create change tree result is false. Aborting");
                return false;
            }

            var result = batchChangeState.ShowDlg(Hwnd);

            if (!result)
            {
                // user cancelled
                return false;
            }

            batchChangeState.ChangeState(Hwnd, new CardEditCallback());
            return true;
        }

        /// <summary>
        /// Creates a card view for the file inside the given folder's card and gives it focus; when
        /// the folder has no card, the user is told and null is returned.
        /// </summary>
        public IEdmCardView63 CreateDatacardView(IEdmFolder10 datacardFolder, int fileId, int hWndParent, bool allowEdit, int xPos, int yPos, out int cardWidth, out int cardHeight)
        {
            _logger.Debug($"Show Datacard is called for file with ID {fileId} from folder '{datacardFolder.LocalPath}'");

            var datacardView = datacardFolder.CreateCardView2(fileId, hWndParent, xPos, yPos, new CardEditCallback(), 253) as IEdmCardView63;

            // Sizes start at 0 so the out values are set even when no view can be created.
            cardWidth = 0;
            cardHeight = 0;

            if (datacardView == null)
            {
                InfoMsgBox(ResourceHelper.GetResourceString("NoDatacardForFile", fileId));
                return null;
            }

            object param = 0;
            datacardView.SetFocus(ref param);
            if (allowEdit)
            {
                param = null;
                datacardView.Update(EdmCardViewUpdateType.EdmCardViewUpdate_AllowEdit, ref param);
            }
            datacardView.GetCardSize(out cardWidth, out cardHeight);
            datacardView.ShowWindow(true);
            return datacardView;
        }

        /// <summary>
        /// Creates the relative path, possibly several levels deep, under the model's vault folder,
        /// then looks the new folder up by its combined local path.
        /// </summary>
        public virtual IEdmFolder5 CreateSubFolder(FolderModel folderModel, string subFolder)
        {
            _logger.Debug($"CreateSubFolder: folder model: {folderModel}, subfolder: {subFolder}");

            folderModel.GetEdmFolder.CreateFolderPath(subFolder, Hwnd);

            return GetFolderFromPath(Path.Combine(folderModel.LocalPath, subFolder));
        }

        /// <summary>
        /// A file can be in several folders; only the first one the enumerator gives is returned,
        /// and null comes back when it is in none.
        /// </summary>
        public virtual IEdmFolder5 GetFirstFolder(IEdmFile5 edmFile)
        {
            if (edmFile == null)
            {
                _logger.Debug("GetFirstFolder called for null!!!)");
                return null;
            }
            _logger.Debug("GetFirstFolder called for file " + edmFile.Name + ")");
            var pos = edmFile.GetFirstFolderPosition();
            if (pos.IsNull)
            {
                return null;
            }


            var res = edmFile.GetNextFolder(pos);
            _logger.Debug($"SW PDM folder for file with file Id: {edmFile.ID} is {res.Name} (with ID {res.ID})");
            return res;
        }

        /// <summary>
        /// Accepts either a FolderModel or a path string; a path the vault cannot resolve starts
        /// the browser at the vault root.
        /// </summary>
        public virtual IEdmFolder5 SelectFolder(object defaultFolderPath, string message)
        {
            _logger.Debug($"SelectFolder: defaultFolderPath: {defaultFolderPath}");

            IEdmFolder5 startFolder = null;
            if (defaultFolderPath is FolderModel)
            {
                startFolder = ((FolderModel)defaultFolderPath).GetEdmFolder;
            }
            else
            {
                startFolder = GetFolderFromPath((string)defaultFolderPath) ?? Vault.RootFolder;
            }

            return (Vault as IEdmVault11).BrowseForFolder2(Hwnd, message, startFolder, 2);
        }

        /// <summary>
        /// False until a vault object exists; afterwards it reflects the vault's own logged-in
        /// state.
        /// </summary>
        public virtual bool Connected
        {
            get
            {
                if (_vault == null)
                {
                    return false;
                }

                return _vault.IsLoggedIn;
            }
        }
        /// <summary>
        /// Uses a new vault object that is not logged in, so the list can be read before any
        /// Connect.
        /// </summary>
        public virtual List<string> GetVaultsList(bool loggedInOnly = false)
        {
            _logger.Debug("Getting list of registered vaults");
            var vaults = new EdmVault5Class() as IEdmVault8;
            vaults.GetVaultViews(out EdmViewInfo[] registeredVaults, loggedInOnly);

            var res = new List<string>();

            foreach (var vaultView in registeredVaults)
            {
                res.Add(vaultView.mbsVaultName);
                _logger.Debug("Found vault " + vaultView.mbsVaultName + " with path " + vaultView.mbsPath);
            }

            return res;
        }

        public string RootFolderPath
        {
            get
            {
                return Vault.RootFolderPath;
            }
        }
        /// <summary>
        /// Logs in to the named vault, or to the stored or user-chosen one, and then checks the
        /// vault version.
        /// </summary>
        public virtual void Connect(string vaultName = null)
        {
            initVault();
            // Already logged in to the same vault means nothing to do.
            if (Connected && _vaultName.EqualsWith(vaultName))
            {
                return;
            }
            // Logged in to another vault: the old object is dropped and a new one created, so the
            // login below uses a new session.
            if (Connected && !_vaultName.EqualsWith(vaultName))
            {
                _vault = null;
                initVault();
            }
            if (!string.IsNullOrEmpty(vaultName))
            {
                _vaultName = vaultName;
            }
            // Still no name: the user configuration picks one, given the registered vaults and
            // whether prompting is allowed.
            if (String.IsNullOrEmpty(_vaultName))
            {
                _vaultName = UserConfigManager.GetVault(Interactive, GetVaultsList());
            }
            if (String.IsNullOrEmpty(_vaultName))
            {
                throw new IntegrationException("Cannot connect to SWPDM: vault name is not specified");
            }

            _logger.Debug("Connect: final vaultName: " + vaultName);

            try
            {
                _logger.Debug("Connect: vaultName: " + _vaultName);
                _vault.LoginAuto(_vaultName, Hwnd);
            }
            catch (COMException x)
            {

                _logger.Debug($"Exception Caught: {x}");
                // One of these codes is ignored so execution goes on to the version check; one
                // becomes a wrong-vault error; one becomes a user abort; all others are rethrown.
                switch (x.ErrorCode)
                {
                    case -2147220987:
                        break;
                    case -2147220986:
                        throw new IntegrationException("SwPDMWrongVault", x, _vaultName);
                    case -2147220954:
                        throw new UserAbortedException();
                    default:
                        throw;
                }
            }
            // Any failure of the version check reads the actual version and reports it beside the
            // required 17.0.
            try
            {
                _vault.VerifyVersion(17, 0);
            }
            catch (Exception e)
            {
                int actualMajor = 0;
                int actualMinor = 0;
                _vault.GetVersion(ref actualMajor, ref actualMinor);
                throw new IntegrationException("SwPDMWrongVersion", e, 17, 0, actualMajor, actualMinor);
            }
        }

        public string GetVaultName()
        {
            return _vaultName;
        }

        /// <summary>
        /// Builds one vault search for either files or folders by name, locked and unlocked alike
        /// and without historic states, and collects every hit.
        /// </summary>
        public List<IEdmObject5> SearchObjectsByName(string name, EdmObjectType type, int parentFolderId = -1, bool searchInSubfolders = false)
        {
            _logger.Debug($"SearchObjectsByName: name {name}: type {type} parent folder id: {parentFolderId} search subfolders: {searchInSubfolders}");

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException($"Search for objects of {type} is called for empty string");
            }

            var search = Vault.CreateSearch() as IEdmSearch9;
            // Only file and folder types set a find flag; any other type leaves both false.
            search.FindFiles = type == EdmObjectType.EdmObject_File;
            search.FindFolders = type == EdmObjectType.EdmObject_Folder;
            search.FindLockedFiles = true;
            search.FindUnlockedFiles = true;
            search.FindHistoricStates = false;
            // 0 or a negative id leaves the search starting at its default folder.
            if (parentFolderId > 0)
            {
                search.StartFolderID = parentFolderId;
            }

            search.Recursive = searchInSubfolders;

            List<IEdmObject5> res = new List<IEdmObject5>();

            search.FileName = name;

            Stopwatch stopwatch = Stopwatch.StartNew();
            IEdmSearchResult5 result = null;
            // A failure on the first result is only logged, so the method then returns an empty
            // list instead of throwing.
            try
            {
                result = search.GetFirstResult();
            }
            catch (Exception e)
            {
                _logger.Debug($"Exception happened on GetFirstResult call {e.ToString()}");
            }
            // Results are read until GetNextResult returns null; hits with id 0 are dropped.
            while (result != null)
            {
                //let's do this check because intermittently IDe become 0 and empty files are added to the results
                //No info in the Forum: https://forum.solidworks.com/thread/255940
                if (result.ID != 0)
                {
                    res.Add(result);
                }
                result = search.GetNextResult();
            }

            stopwatch.Stop();
            _logger.Debug($"SearchObjectsByName: found {res.Count} objects. Took {stopwatch.ElapsedMilliseconds} ms");

            return res;
        }

        /// <summary>
        /// Runs the full search and keeps only the first hit in search order; null when nothing
        /// matched.
        /// </summary>
        public IEdmObject5 SearchObjectByName(string name, EdmObjectType type, int parentFolderId = -1, bool searchInSubfolders = false)
        {
            var objects = SearchObjectsByName(name, type, parentFolderId, searchInSubfolders);

            if (objects == null)
                return null;

            using (var enumerator = objects.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    return enumerator.Current;
                }
            }
            return null;

        }

        /// <summary>
        /// Always returns a FolderModel; when nothing is found its vault folder is just null.
        /// </summary>
        public virtual FolderModel SearchFolderByName(string name)
        {
            var searchResult = SearchObjectByName(name, EdmObjectType.EdmObject_Folder, -1, true) as IEdmFolder5;

            return new FolderModel(this, "Default") { SetEdmFolder = searchResult };
        }

        /// <summary>
        /// Registers the folder's unlinked models in the vault in one batch, then links each model
        /// to the id the vault returned.
        /// </summary>
        public virtual void AddItemsToFolder(FolderModel folder)
        {
            _logger.Debug($"AddItemsToFolder: folder {folder}, interactive {Interactive}");
            int addedFiles = 0;
            List<string> duplFiles = new List<string>();

            _logger.Debug("Prepare batch add started");
            var batchAdder = PrepareBatchAdd(folder, ref addedFiles, duplFiles);
            _logger.Debug("Prepare batch add finished");

            // Duplicate names only stop the run when interactive and the user declines;
            // non-interactive runs go on and the duplicates stay out of the batch.
            if (duplFiles.Count > 0 && Interactive)
            {
                if (!OkCancelMsgBox(ResourceHelper.GetResourceString("FileNamesConflict", StringUtil.ListToString(duplFiles, ",")), null, null))
                {
                    throw new UserAbortedException();
                }
            }

            // Nothing was queued, so no dialog or commit happens.
            if (addedFiles == 0)
            {
                _logger.Debug("AddItemsToFolder: no new files, returning");
                return;
            }

            if (!AddItemsShowDialog(batchAdder))
            {
                _logger.Debug("AddItemsToFolder: cancelled by user.");
                throw new UserAbortedException("AddItemsToFolder: cancelled by user.");
            }

            // Sized to the number of queued files so the commit can report one result per file.
            EdmFileInfo[] addResults = new EdmFileInfo[addedFiles];
            try
            {
                _logger.Debug("Calling add files operation");
                batchAdder.CommitAdd(Hwnd,
                    ref addResults,
                    1,
                    new CallbackBatchAdd(this, Interactive));

                _logger.Debug("Add files operation complete");

            }
            catch (COMException e)
            {
                _logger.Error($"AddItemsToFolder: exception during CommitAdd call. {e}");
                // A COM message about an invalid name becomes a duplicate-name error; other COM
                // errors become a check-in error carrying the source and message.
                if (e.Message.Contains("name was invalid"))
                    throw new IntegrationException("SwPDMDuplicatedFileNameInVault");
                else
                    throw new IntegrationException("SwPDMCheckInIssue", e.Source + ":" + e.Message);
            }
            catch (Exception e)
            {
                // Any non-COM failure during commit, including a cancel thrown from the callback,
                // becomes a user abort.
                throw new UserAbortedException(e.Message);
            }

            // Links are refreshed before results are processed, so models already known by id get
            // their vault objects first.
            RefreshVaultLinksForFiles(folder);

            for (var i = addResults.GetLowerBound(0); i <= addResults.GetUpperBound(0); i++)
            {
                CheckUserCancellation();

                ProcessAddToVaultResults(folder, addResults[i]);
            }
        }

        /// <summary>
        /// Applies one commit result to the model whose InternalUid was passed as the add argument.
        /// </summary>
        private void ProcessAddToVaultResults(FolderModel folder, EdmFileInfo addedFile)
        {
            // The argument given per file in PrepareBatchAdd comes back in mlArg, which is how a
            // result finds its model.
            var fileModel = folder.FileModels.FirstOrDefault(a => a.InternalUid == addedFile.mlArg);

            if (fileModel != null)
            {
                // A result code of 0 means success: the model takes the new id and reloads its
                // vault state.
                if (addedFile.mhResult == 0)
                {
                    fileModel.FileId = addedFile.mlFileID;
                    fileModel.SearchInPlm();
                    _logger.Debug($"{nameof(ProcessAddToVaultResults)}: created file {fileModel}");
                }
                else
                {
                    string msg;
                    string err;
                    fileModel.FileId = 0;
                    Vault.GetErrorString(addedFile.mhResult, out msg, out err);
                    var detailedError = fileModel.ToString("F") + ": " + msg + ": " + err;
                    var fileError = fileModel.FileNameOrDefault + ": " + msg + ": " + err;
                    string info = $"{nameof(ProcessAddToVaultResults)}: failed to create " + detailedError;
                    // A failure caused by a user cancel only gives a warning; any other failure
                    // asks the user, and a refusal aborts the whole add.
                    if (msg.Contains("E_EDM_CANCELLED_BY_USER"))
                    {
                        _logger.Warn(info);
                        return;
                    }
                    _logger.Error(info);
                    if (!UserInteractionProvider.AskUserAboutError("AddFileToVaultError", fileError, false))
                    {
                        throw new UserAbortedException();
                    }
                }
            }
            else
            {
                _logger.Warn($"{nameof(ProcessAddToVaultResults)}: added by 'CommitAdd', but not found among models: {addedFile.mbsPath}: {addedFile.mhResult}: {addedFile.mlArg}");
            }
        }

        /// <summary>
        /// Finds the embedded resource whose name ends with the given text; Single throws when none
        /// or more than one match.
        /// </summary>
        public Stream GetResourceAsStream(string name)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string foundFileName = myAssembly.GetManifestResourceNames().Single(str => str.EndsWith(name));

            StreamReader input = new StreamReader(myAssembly.GetManifestResourceStream(foundFileName));
            return input.BaseStream;
        }

        /// <summary>
        /// Non-interactive runs skip the dialog and count as confirmed.
        /// </summary>
        public virtual bool AddItemsShowDialog(Object batchAdder)
        {
            return !Interactive || (batchAdder as IEdmBatchAdd2).ShowDlg(Hwnd, 0, ResourceHelper.GetResourceString("AddFilesDialogCaption"), ResourceHelper.GetResourceString("CheckInProgressTitle"));
        }

        /// <summary>
        /// Fills a batch-add utility with placeholder files for every model that is not yet linked
        /// and is marked for export, and counts them in addedFiles.
        /// </summary>
        public virtual IEdmBatchAdd PrepareBatchAdd(FolderModel folder, ref int addedFiles, List<string> duplicatedFiles)
        {
            _logger.Debug($"PrepareBatchAdd: for folder {folder}.");

            IEdmBatchAdd batchAdd = (IEdmBatchAdd)((IEdmVault15)Vault).CreateUtility(EdmUtility.EdmUtil_BatchAdd);
            if (duplicatedFiles == null)
                duplicatedFiles = new List<string>();
            List<string> linkedPathes = new List<string>();
            TemporaryFile dummyFileToVault = new TemporaryFile("swe_exported", false);

            // First pass records the paths of already linked models, so the second pass can spot
            // unlinked models that point at the same path.
            foreach (BaseFileModel file in folder.FileModels)
            {
                if (file.IsLinked)
                    linkedPathes.Add(file.LocalPath);
            }
            foreach (BaseFileModel file in folder.FileModels)
            {
                CheckUserCancellation();

                if (file.IsLinked)
                    continue;
                if (file.Config != null && !file.Config.DoExport)
                    continue;

                _logger.Debug($"PrepareBatchAdd: for file {file}.");
                string sourceFile = file.FileNameOrDefault;
                // The comparison ignores case, and each queued path is added to the same list, so
                // two unlinked models with one path give one add and one duplicate.
                if (linkedPathes.Contains(file.LocalPath, StringComparer.OrdinalIgnoreCase))
                {
                    ProcessDuplicate(file, ref duplicatedFiles);
                    continue;
                }
                string tempFile = "";
                // PDF models, or names ending in .pdf, get a copy of the embedded dummy PDF; all
                // others reuse one empty temporary file that is re-created for each model.
                if (file is PdfFileModel || ".pdf".EqualsWith(StringUtil.GetFileExtensions(file.FileNameOrDefault)))
                {
                    tempFile = new TemporaryFile(GetResourceAsStream("dummy.pdf"), false).FileInfo.FullName;
                }
                else
                {
                    dummyFileToVault.CreateEmpty();
                    tempFile = dummyFileToVault.FileInfo.FullName;
                }
                _logger.Debug("PrepareBatchAdd: temporary file " + tempFile + ", targetDir: " + Path.GetDirectoryName(file.LocalPath) + ".");
                _logger.Debug("PrepareBatchAdd: File " + sourceFile + " not linked to SwPDM, adding to the batch");

                // The placeholder is added into the model's target directory under the model's
                // file name, with InternalUid as the argument the commit reports back.
                batchAdd.AddFileFromPathToPath(tempFile, Path.GetDirectoryName(file.LocalPath), file.InternalUid, sourceFile, 0);
                linkedPathes.Add(file.LocalPath);

                addedFiles++;
            }
            return batchAdd;
        }

        private void ProcessDuplicate(BaseFileModel file, ref List<String> duplicatedFiles)
        {
            //EPDM-109 EPDM-110 if BS%-file and BS*-bomHeader have the same local path in the model - it is a duplicate
            //Let's add some additional information for such elements
            var bomHeaderForFile = file as BomHeaderFileModel;
            var additionalId = (file as FileModel)?.EdaFile?.SweId;
            if (bomHeaderForFile != null)
                additionalId = bomHeaderForFile.EdaBomHeader?.PlmName;
            // For a model named Motor with no id the description is "Motor ()"; a BOM header shows
            // its PLM name in place of the file id.
            string descrDupl = file.FileNameOrDefault + " (" + additionalId + ")";
            duplicatedFiles.Add(descrDupl);
            _logger.Warn("PrepareBatchAdd: duplicated file found: " + descrDupl + ".Skipping");
        }

        /// <summary>
        /// Checks in the folder's changed linked files, lets the user review them, checks missing
        /// BOM parts, then refreshes each checked-in file from the vault.
        /// </summary>
        public virtual void CheckinFolder(FolderModel folder)
        {
            _logger.Debug($"CheckinFolder: folder {folder}, interactive {Interactive}");

            IEdmBatchUnlock2 unlocker = this.PrepareBatchUnlocker(folder);

            if (unlocker == null)
            {
                _logger.Debug("CheckinFolder: Nothing to checkin, returning.");
                return;
            }
            // Without a dialog, nobody can enter a comment, so a fixed comment is used.
            if (!Interactive)
            {
                //this default comment is generated by SWE, no need to expose this to localizeble resources
                unlocker.Comment = "Updated by SOLIDWORKS Electrical-SOLIDWORKS PDM Integration";
            }
            if (Interactive && !unlocker.ShowDlg(Hwnd))
            {
                _logger.Debug("CheckinFolder: cancelled by user.");
                throw new UserAbortedException("CheckinFolder: cancelled by user.");
            }

            List<FileReferenceDiff> missingBomLine = new List<FileReferenceDiff>();
            IEdmRefItemContainer itemsContainer = (IEdmRefItemContainer)unlocker;
            object[] refItems = null;
            // Reads back the items held by the unlocker to see what is selected for check-in.
            itemsContainer.GetItems(EdmRefItemType.EdmRefItem_File, out refItems);
            for (int i = 0; i < refItems.Length; i++)
            {
                IEdmRefItem refItem = (IEdmRefItem)refItems[i];
                object path = null;
                object extName = null;
                refItem.GetProperty(EdmRefItemProperty.EdmRefItem_PathName, out path);
                refItem.GetProperty(EdmRefItemProperty.EdmRefItem_ExtName, out extName);
                _logger.Debug($"CheckinFolder: user selected for checkin {path} in {extName}.");
                object selected = null;
                refItem.GetProperty(EdmRefItemProperty.EdmRefItem_Selected, out selected);
                object canUndo = null;
                refItem.GetProperty(EdmRefItemProperty.EdmRefItem_CanUndoFlag, out canUndo);
                object unused = null;
                refItem.GetProperty(EdmRefItemProperty.EdmRefItem_Unused625, out unused);
                BaseFileModel fileModel = folder.GetModelByName((string)path);
                var fm = fileModel as FileModel;
                if (fm != null)
                {
                    // A file whose check-in can be undone and that has a source file gets its
                    // local copy marked for removal.
                    if ((bool)canUndo && fm.EdaFile != null)
                    {
                        fm.EdaFile.RemoveLocal = true;
                    }
                }
                var bomHeaderModel = fileModel as BomHeaderFileModel;
                if (bomHeaderModel != null)
                {
                    // Only BOM headers selected for check-in add their missing diff lines to the
                    // report.
                    if ((bool)selected)
                    {
                        _logger.Debug("CheckinFolder: this is a BOM.");
                        missingBomLine.AddRange(bomHeaderModel.BomDiff.DiffList.FindAll(l => l.Missing));
                    }
                }
            }

            // The missing-parts report is always saved; only interactive runs ask, and a refusal
            // aborts before any file is unlocked.
            if (missingBomLine.Count > 0)
            {
                LibraryModel.SaveMissingPartsReport(CreateMissingPartsList(missingBomLine), "");
                if (UserInteractionProvider.InteractiveMode && !UiHelper.ShowMissingPartsDialog(missingBomLine))
                {
                    throw new UserAbortedException();
                }
            }

            var callback = new CheckinCallback(this);
            _logger.Debug($"CheckinFolder: calling checkin API");
            unlocker.UnlockFiles(Hwnd, callback);
            _logger.Debug($"CheckinFolder: checkin API fininshed");

            // After unlocking, each listed file's model refreshes its vault object so later reads
            // see the checked-in state.
            for (int i = 0; i < refItems.Length; i++)
            {
                IEdmRefItem refItem = (IEdmRefItem)refItems[i];
                object path = null;
                refItem.GetProperty(EdmRefItemProperty.EdmRefItem_PathName, out path);
                _logger.Debug($"CheckinFolder: Refreshing information from pdm for checked-in file: {path}");
                folder.GetModelByName((string)path)?.GetEdmFile.Refresh();
            }
            _logger.Debug($"CheckinFolder: done.");

        }

        /// <summary>
        /// Every diff line's modified reference must be a BomLine; its manufacturer and reference
        /// become one missing part.
        /// </summary>
        private List<MissingPart> CreateMissingPartsList(List<FileReferenceDiff> missingBomLines)
        {
            var res = new List<MissingPart>();
            foreach (var bomRef in missingBomLines)
            {
                res.Add(new MissingPart(((BomLine)bomRef.ModifiedReference).Manufacturer, ((BomLine)bomRef.ModifiedReference).Reference));
            }

            return res;
        }

        //https://help.solidworks.com/2015/English/PDMWorks_Enterprise/pdmworks_servers/c_eis_capi_batch_unlock.htm
        public void CheckoutFiles(List<BaseFileModel> fileModels)
        {
            _logger.Debug($"Checkout called for {fileModels.Count} files");

            // Checks out the given files: each model adds its file and parent folder id, the get
            // tree is built with the lock flag, the interactive user may review, and the files are
            // fetched.
            var vault = (IEdmVault7)Vault;
            var get = (IEdmBatchGet)vault.CreateUtility(EdmUtility.EdmUtil_BatchGet);
            List<EdmSelItem> selections = new List<EdmSelItem>();
            foreach (BaseFileModel fileModel in fileModels)
            {
                selections.Add(new EdmSelItem()
                {
                    mlDocID = fileModel.FileId,
                    mlProjID = fileModel.ParentFolderId
                });
            }

            var selectionsArray = new EdmSelItem[selections.Count];
            selections.CopyTo(selectionsArray);
            get.AddSelection((EdmVault5)vault, ref selectionsArray);

            get.CreateTree(0, (int)EdmGetCmdFlags.Egcf_Lock);

            if (UserInteractionProvider.InteractiveMode && !get.ShowDlg(Hwnd))
            {
                throw new UserAbortedException();
            }

            get.GetFiles(0, null);
        }

        /// <summary>
        /// Null or empty input returns at once; otherwise the files are unlocked through a batch
        /// unlock built with the given flag value and this class's callback.
        /// </summary>
        public void UndoFilesCheckout(List<BaseFileModel> fileModels)
        {
            _logger.Debug($"Undo checkout called for {fileModels?.Count} files");
            if (fileModels == null || fileModels.Count == 0)
            {
                return;
            }

            var selections = new EdmSelItem[fileModels.Count];
            List<EdmSelItem> lst = new List<EdmSelItem>(fileModels.Count);
            foreach (BaseFileModel fileModel in fileModels)
            {
                EdmSelItem item = default(EdmSelItem);
                item.mlDocID = fileModel.FileId;
                item.mlProjID = fileModel.ParentFolderId;
                lst.Add(item);
            }
            lst.CopyTo(selections);
            IEdmBatchUnlock unlocker = (IEdmBatchUnlock)(Vault as IEdmVault7).CreateUtility(EdmUtility.EdmUtil_BatchUnlock);
            unlocker.AddSelection((EdmVault5)Vault, ref selections);
            // The same callback type as check-in handles conflicts here, so the user may retry or
            // abort per file.
            unlocker.CreateTree(Hwnd, 1026, new CheckinCallback(this));
            if (UserInteractionProvider.InteractiveMode && !unlocker.ShowDlg(Hwnd))
            {
                throw new UserAbortedException();
            }
            unlocker.UnlockFiles(Hwnd, new CheckinCallback(this));
        }

        /// <summary>
        /// Single-file form of CheckoutFiles.
        /// </summary>
        public void CheckoutFile(BaseFileModel fileModel)
        {
            CheckoutFiles(new List<BaseFileModel>() { fileModel });
        }

        public void UndoFileCheckout(BaseFileModel fileModel)
        { 
            UndoFilesCheckout(new List<BaseFileModel>() { fileModel});
        }

        //https://help.solidworks.com/2019/English/api/sldworksapi/Check_In_Files_and_Immediately_Check_Out.htm
        //https://2019.help.solidworks.com/2019/english/api/epdmapi/Batch_Unlock_API_Overview.htm
        internal IEdmBatchUnlock2 PrepareBatchUnlocker(FolderModel folder)
        {
            int arrayLen = 0;
            _logger.Debug($"PrepareBatchUnlocker: for folder {folder}.");

            IEdmVault7 vault = (IEdmVault7)Vault;
            List<EdmSelItem> selections = new List<EdmSelItem>();
            List<BaseFileModel> filesForCheckin = new List<BaseFileModel>();
            // Collects the files to check in; 0 means nothing changed, and null is returned so
            // callers skip check-in.
            arrayLen = GetFilesReadyForCheckin(folder, selections, filesForCheckin);

            if (arrayLen == 0)
            {
                _logger.Debug("PrepareBatchUnlocker: No files for modification, returning null.");
                return null;
            }

            // The project container's references are rebuilt from the vault, and every other
            // vault-linked model in the folder is merged in with quantity 1 and its file id as
            // reference id.
            var projectFile = folder.FileModels.Find(fModel => fModel is ProjectContainerFileModel);
            if (projectFile != null && projectFile.GetEdmFile != null)
            {
                projectFile.PdmReferences.Clear();
                ReadPDMFileReferences(projectFile.PdmReferences, projectFile.GetEdmFile);

                FileReferenceList fromTheModel = new FileReferenceList();
                foreach (var fileModel in folder.FileModels)
                {
                    if (fileModel is ProjectContainerFileModel || fileModel.GetEdmFile == null)
                        continue; //skipping the project file itself and everything that is not in the vault

                    var newLine = fromTheModel.NewReference();
                    newLine.fileModel = fileModel;
                    newLine.FileRefID = fileModel.FileId.ToString();
                    newLine.Quantity = 1;
                    fromTheModel.AddReference(newLine);
                }

                projectFile.CadReferences.MergeWith(fromTheModel);
            }


            _logger.Debug($"PrepareBatchUnlocker: EdmUtil_BatchUnlock, total files: {arrayLen}.");

            var selectionsArray = new EdmSelItem[selections.Count];
            selections.CopyTo(selectionsArray);

            // For each file: write changed properties, apply the reference diff between vault and
            // model, then make the vault list equal to the model list so a second pass finds no
            // diff.
            foreach (var file in filesForCheckin)
            {
                CheckUserCancellation();
                file.SetProperties(file.ChangedValuesToPlm);
                UpdateFileReferences(file.GetEdmFile, new FileReferenceDiffList(file.PdmReferences, file.CadReferences));
                file.PdmReferences.Clear();
                file.PdmReferences.CopyFrom(file.CadReferences);
            }

            IEdmBatchUnlock2 unlocker = (IEdmBatchUnlock2)vault.CreateUtility(EdmUtility.EdmUtil_BatchUnlock);
            unlocker.AddSelection((EdmVault5)Vault, ref selectionsArray);

            // 128 is added to the base flags only when the configuration sets
            // RemoveProjectAfterCheckin.
            int flags = 1025;

            if (SWPDMConfigManager.SweConfig(false)?.General?.RemoveProjectAfterCheckin == true)
                flags += 128;
            unlocker.CreateTree(Hwnd, flags, new CheckinCallback(this));
            _logger.Debug($"PrepareBatchUnlocker: done for folder {folder}.");
            return unlocker;
        }

        /// <summary>
        /// Returns the count of files added to selections; it always equals the number of entries
        /// added to filesToCheckin.
        /// </summary>
        private int GetFilesReadyForCheckin(FolderModel folder, List<EdmSelItem> selections, List<BaseFileModel> filesToCheckin)
        {
            int arrayLen = 0;
            foreach (BaseFileModel file in folder.FileModels)
            {
                CheckUserCancellation();

                _logger.Debug($"GetFilesReadyForCheckin: for file {file}.");
                if (!file.Config.DoExport)
                {
                    _logger.Debug("File model is marked as not for export, so skipping");
                    continue;
                }

                // Unlinked and non-export models are skipped, so only files already in the vault
                // are ever checked in here.
                var sel = new EdmSelItem();
                if (!file.IsLinked)
                {
                    _logger.Debug("GetFilesReadyForCheckin: not linked to SwPDM, skip.");
                    continue;
                }
                object versionArg = file.ParentFolderId;
                // No known local version and no file on disk: the vault copy is fetched and made
                // writable so it can be overwritten before check-in.
                if (file.GetEdmFile.GetLocalVersionNo(ref versionArg) == -1 && !File.Exists(file.LocalPath))
                {
                    _logger.Debug("GetFilesReadyForCheckin: Local file is not of known version, restoring it.");
                    versionArg = "";
                    object folderArg = file.ParentFolderId;
                    file.GetEdmFile.GetFileCopy(0, ref versionArg, ref folderArg, 1, "");
                    file.GetEdmFile.Refresh();
                    TemporaryFile.MakeFileWriteEnabled(file.LocalPath);
                }
                // Vault references are read only when the model has none yet, so earlier reads are
                // reused.
                if (file.PdmReferences.Count() == 0)
                {
                    ReadPDMFileReferences(file.PdmReferences, file.GetEdmFile);
                }
                _logger.Debug($"GetFilesReadyForCheckin: Check for changes in compare to SwPDM state");
                // A file without changes is still checked in when it is checked out, so it does
                // not stay locked.
                if (!file.HasChangesToPlm)
                {
                    if (file.GetEdmFile.IsLocked)
                    {
                        _logger.Debug($"GetFilesReadyForCheckin: has no changes to SwPDM, but checked out, adding for checkin");
                    }
                    else
                    {
                        _logger.Debug($"GetFilesReadyForCheckin: has no changes needed for SwPDM, skip.");
                        continue;
                    }
                }

                var fm = file as FileModel;
                var eFile = fm?.EdaFile;
                if (eFile != null)
                {
                    string targetInVault = file.LocalPath;
                    FileInfo fi = new FileInfo(targetInVault);
                    _logger.Debug("GetFilesReadyForCheckin: target path in Vault " + targetInVault + ".");


                    // An existing local file that is not locked is checked out first so the copy
                    // below can overwrite it.
                    if (fi.Exists && !file.GetEdmFile.IsLocked)
                    {
                        file.CheckOut();
                    }

                    if (!eFile.IsVirtual)
                    {
                        try
                        {
                            CopyEdaFileToVault(folder, file);
                        }
                        catch (FileNotFoundException e)
                        {
                            // A missing source file is shown to the user and rethrown, which stops
                            // preparing the whole folder.
                            _logger.Error("Error happened when trying to copy file to the vault: " + e.ToString());
                            UserInteractionProvider.ShowError(ResourceHelper.GetResourceString("FileCopyToVaultError", file.LocalPath), _logger.FileName);
                            throw;
                        }
                    }

                    AddFilePropertiesToList(file);
                }

                // BOM headers always record their properties and are checked out if needed; the
                // change test only picks the log message.
                if (file is BomHeaderFileModel bomHeaderFile)
                {
                    _logger.Debug($"GetFilesReadyForCheckin: preparing bom header {bomHeaderFile}.");
                    AddFilePropertiesToList(bomHeaderFile);

                    if (!file.GetEdmFile.IsLocked)
                    {
                        file.CheckOut();
                    }
                    if (bomHeaderFile.BomDiff?.Changed == true)
                    {
                        _logger.Debug("GetFilesReadyForCheckin: GlobalBom is changed, WriteBomDiff.");
                    }
                    else
                    {
                        _logger.Debug("GetFilesReadyForCheckin: GlobalBom is not modified, no BOM update is required.");
                    }
                }

                // The selection pairs file id with parent folder id, as the batch unlock utility
                // needs.
                sel.mlDocID = file.FileId;
                sel.mlProjID = file.ParentFolderId;
                _logger.Debug($"GetFilesReadyForCheckin: Modifications found, adding {sel.mlDocID} in {sel.mlProjID}.");
                arrayLen++;
                selections.Add(sel);
                filesToCheckin.Add(file);
            }

            return arrayLen;
        }

        /// <summary>
        /// Walks a copy of the key list, because the loop writes into the same dictionary, and
        /// replaces each value with the vault variable's id.
        /// </summary>
        private void FillVaultVariablesIds(ref Dictionary<string, int> variablesWithIds)
        {
            IEdmVariableMgr5 var5 = (IEdmVariableMgr5)Vault;
            foreach (var variableName in new List<string>(variablesWithIds.Keys))
            {
                object name = variableName;
                variablesWithIds[variableName] = (var5.GetVariable(ref name)).ID;
            }
        }

        /// <summary>
        /// Adds the vault variable names of this file's outgoing properties to the shared name
        /// list, once each.
        /// </summary>
        private void AddFilePropertiesToList(BaseFileModel file)
        {
            //save properties needed to be written into  VAULT
            foreach (var pair in file.ValuesToSwPdm(EpdmFieldDirection.SwePlmToPlm))
            {
                //each pair  always has form KEY=PREFIX:PROPNAME
                var swePdmPropName = pair.Key.Split(':')[1];

                // The existing comment's KEY=PREFIX:PROPNAME means "Variable:Title" gives "Title";
                // a name already present is not added again.
                if (!_vaultVariables.ContainsKey(swePdmPropName))
                {
                    _vaultVariables.Add(swePdmPropName, 0);
                }
            }
        }

        /// <summary>
        /// Overwrites the vault's local copy with the model's source file; virtual or sourceless
        /// models copy nothing.
        /// </summary>
        private void CopyEdaFileToVault(FolderModel folder, BaseFileModel file)
        {
            var fm = file as FileModel;
            var eFile = fm?.EdaFile;
            if (eFile != null)
            {
                string targetInVault = file.LocalPath;
                if (!eFile.IsVirtual)
                {
                    _logger.Debug("CopyEdaFileToVault: target path in Vault " + targetInVault + ". Source path: " + eFile.FilePath);

                    //these is an issue with EPDM - it locks XML files without changes inside. Let's check it if file is already locked
                    //failing on AccessDenied was introduced 4.2.0.0 for EPDM-116 (files got really damaged in SWPDM vault)
                    // 4.1.1.3 can put a warning (unlockable file state - no changes were added)
                    // 4.3.0.11 return doing nothing in AddFilesWithConfiguration after exception -> project in EAW is unchanged, v.7 is saved with success
                    try
                    {
                        // Write access is set before and after the copy, since the target and the
                        // copied file may both be read-only.
                        TemporaryFile.MakeFileWriteEnabled(targetInVault);
                        File.Copy(eFile.FilePath, targetInVault, true);
                        TemporaryFile.MakeFileWriteEnabled(targetInVault);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        _logger.Debug("CopyEdaFileToVault: failed to copy - probably file is under Vault control - EPDM-116. Need to skip copying.");
                    }
                }
            }
        }


        /// <summary>
        /// Creates the model's folder in the vault under its parent, or under the root when the
        /// parent has none, then writes its properties.
        /// </summary>
        public virtual void CreateFolder(FolderModel folderModel, Dictionary<string, object> values = null, bool interactive = false)
        {
            _logger.Debug($"CreateFolder: Creating folder: {folderModel}, with values {values}, mode {interactive}");
            if (folderModel.GetEdmFolder != null)
            {
                _logger.Error($"CreateFolder: Creating folder: {folderModel} - already exists");
                throw new InvalidOperationException("SWPDM: Folder " + folderModel.Name + " already exists");
            }

            var parentFolder = folderModel.ParentFolder;
            var newName = folderModel.NameForCreation(values); //Eda-311

            _logger.Info("CreateFolder: Creating new folder with name '" + newName + "'");
            IEdmFolder5 vaultFolder;

            // Interactive creation lets the user pick the parent, starting from the model id or,
            // if defined, its localized display name.
            if (interactive)
            {
                _logger.Debug("CreateFolder: selecting parent folder interactively");
                var defaultFolderPath = folderModel.Config.ModelId ?? "";
                var ssaconfig = SWPDMConfigManager.SsaConfig(false);
                if (ssaconfig != null)
                {
                    var modelIdResource = ssaconfig.FindObjectByModelId(folderModel.Config.ModelId);
                    if (modelIdResource != null && !String.IsNullOrWhiteSpace(modelIdResource.UIName))
                    {
                        defaultFolderPath = ResourceHelper.GetResourceString(modelIdResource.UIName);
                    }
                }
                parentFolder.SelectInteractively(defaultFolderPath);
            }
            vaultFolder = parentFolder.GetEdmFolder;
            if (vaultFolder == null)
            {
                vaultFolder = Vault.RootFolder;
            }

            // A name that starts with the vault root path is made relative, for example root
            // C:\Vault and name C:\Vault\Projects\P1 become Projects\P1.
            var rootFolder = (RootFolderPath + "\\").ToLower();
            if (newName.StartsWith(rootFolder, true, null))
            {
                newName = StringUtil.ReplaceCaseInsensitive(newName, rootFolder, "");
            }
            _logger.Debug("CreateFolder: adding " + newName + " to Vault");
            // CreateFolderPath builds every missing level of the relative path in one call.
            var folder = vaultFolder.CreateFolderPath(newName, Hwnd);

            folderModel.SetEdmFolder = folder;

            _logger.Debug($"CreateFolder: created with ID {folder.ID}, writing attributes");

            folderModel.SetProperties(values);
            _logger.Debug("CreateFolder: created");
        }

        /// <summary>
        /// Deletes through the parent folder; a COM failure is only logged as a warning, and the
        /// caller is not told.
        /// </summary>
        public void DeleteFolder(FolderModel folderModel)
        {
            _logger.Info($"Deleting folder {folderModel.FolderId} with name {folderModel.Name}");
            var parentFolder = folderModel.ParentFolder;

            try
            {
                parentFolder.GetEdmFolder.DeleteFolder(0, folderModel.FolderId, true);
            }
            catch (COMException e)
            {
                _logger.Warn("Folder deletion error: " + e.Message);
                return;
            }

            _logger.Info($"Folder deleted successfully");
        }

        /// <summary>
        /// A folder counts as empty only when it has neither a first file nor a first subfolder.
        /// </summary>
        public bool IsEmptyFolder(FolderModel folderModel)
        {
            _logger.Debug($"Verifying if folder is empty for folder with ID {folderModel.FolderId} and name {folderModel.GetEdmFolder.Name}");
            // Get the position of the first file in the folder
            IEdmPos5 FilePos = null;
            IEdmFolder5 ContFolder = folderModel.GetEdmFolder;
            FilePos = ContFolder.GetFirstFilePosition();
            // Get the position of the first subfolder in the folder
            IEdmPos5 FolderPos = null;
            FolderPos = ContFolder.GetFirstSubFolderPosition();
            // If no files or folders, the folder is empty
            bool Empty = FilePos.IsNull && FolderPos.IsNull;
            if (Empty)
            {
                _logger.Debug("Folder is empty");
                return Empty;
            }
            else
            {
                _logger.Debug("Folder is not empty");
            }

            return Empty;
        }

        /// <summary>
        /// Allocates the next value from the named serial number generator; each call takes a new
        /// number.
        /// </summary>
        public virtual string GenerateSerialNumber(string newSerialNumber)
        {
            _logger.Debug("GenerateSerialNumber: " + newSerialNumber);
            IEdmSerNoGen7 ser = (IEdmSerNoGen7)((IEdmVault7)Vault).CreateUtility(EdmUtility.EdmUtil_SerNoGen);
            var newName = ser.AllocSerNoValue(newSerialNumber, 0, "0", 0, 0, 0, 0).Value;
            _logger.Debug("GenerateSerialNumber: " + newSerialNumber + " - " + newName);
            return newName;
        }


        /// <summary>
        /// Non-interactive runs return null with no parent; otherwise the user browses for one file
        /// with the given extension.
        /// </summary>
        public virtual IEdmFile5 SelectFile(string extension, out IEdmFolder5 parentFolder)
        {
            _logger.Debug("Asking user to select file with extension " + extension);

            if (!UserInteractionProvider.InteractiveMode)
            {
                _logger.Debug("Cannot perform this operation in non-interactive mode");
                parentFolder = null;
                return null;
            }
            var strings = Vault.BrowseForFile(Hwnd, 8, "Project Container|" + extension + "||", "", "", "", ResourceHelper.GetResourceString("SelectProjectContainerPrompt"));
            if (strings == null)
            {
                _logger.Debug("Nothing selected");
                parentFolder = null;
                return null;
            }
            // Only the first selected path is used.
            IEdmPos5 pos = strings.GetHeadPosition();
            string resultFile = strings.GetNext(pos);
            _logger.Debug("Selected file: " + resultFile);



            // A chosen path the vault does not know is an error, unlike an empty selection, which
            // gives null.
            var file = Vault.GetFileFromPath(resultFile, out parentFolder);

            if (file != null)
            {
                _logger.Debug($"User selected file with id: {file.ID}");
            }
            else
            {
                var msg = "Selected file " + resultFile + " is not recongnized as file in Vault";
                _logger.Error(msg);
                throw new InvalidOperationException(msg);
            }
            return file;
        }

        /// <summary>
        /// Checks derived BOMs in order and returns the id of the first exact, case-sensitive name
        /// match, or 0 when none match.
        /// </summary>
        public virtual int search_derived_bom(IEdmFile7 aFile, String derived_bom_name)
        {
            _logger.Debug($"{nameof(search_derived_bom)}: {aFile.ID} - {derived_bom_name}");

            EdmBomInfo[] ppoInfo = null;
            aFile.GetDerivedBOMs(out ppoInfo);
            for (int q = 0; q < ppoInfo.Length; q++)
            {
                if (ppoInfo[q].mbsBomName == derived_bom_name)
                {
                    int bomId = ppoInfo[q].mlBomID;
                    _logger.Debug($"{nameof(search_derived_bom)}: found {bomId}");

                    return bomId;
                }
            }
            _logger.Debug("search_derived_bom: not found");
            return 0;
        }

        /// <summary>
        /// Reference-type BOMs, and those with no type, are built from vault references; every
        /// other type goes to ReadBomComputedOrDerived.
        /// </summary>
        public virtual BomBase ReadBom(IEdmFile5 edmFile, EpdmBomConfiguration bomConfig, FileReferenceList arbitraryReferences = null)
        {
            if (String.IsNullOrEmpty(bomConfig.BomType) || bomConfig.BomType == "Reference")
            {
                BomBase tempBom = new BomBase(null);
                ReadPDMFileReferences(tempBom, edmFile, bomConfig.ChildModelConfig);
                BomBase bom = new BomBase(null);
                // ReadPDMFileReferences sets purchased parts' ids to file names and all others to
                // file ids, so only parts keep an extension here; the rest go to
                // arbitraryReferences when it is given.
                foreach (BomLine line in tempBom.References)
                {
                    //EPDM-108 let's remove extension from the file name of the child 
                    if (StringUtil.GetFileExtensions(line.FileRefID).EndsWith(EdaPurchasedPartModel.PURCHASED_PART_EXTENSION))
                    {
                        // For example "Motor." plus the purchased-part extension becomes "Motor",
                        // which is the BOM line id.
                        line.FileRefID = StringUtil.GetFileNameWithoutExtensions(line.FileRefID);
                        bom.AddBomLine(line);
                    }
                    else
                    {
                        arbitraryReferences?.AddReference(line);
                    }
                }
                return bom;

            }

            return ReadBomComputedOrDerived(edmFile, bomConfig);
        }

        /// <summary>
        /// Walks the reference tree from the file's first folder at the given version and adds one
        /// line per child with quantity 1 and both version numbers.
        /// </summary>
        public virtual void ReadPDMFileReferencesWithVersions(FileReferenceList fileReferenceList, IEdmFile5 edmFile, string fileConfig = "", int fileVersion = 0)
        {
            _logger.Debug($"{nameof(ReadPDMFileReferencesWithVersions)}: fileId {edmFile.ID}");

            IEdmFolder5 folder = GetFirstFolder(edmFile);
            IEdmReference11 refs = (IEdmReference11)edmFile.GetReferenceTree(folder.ID, 0);
            string prop = "tewzip_refs";
            IEdmPos5 childPos = refs.GetFirstChildPosition4(ref prop, true, false, true, 1, "", fileVersion);
            while (!childPos.IsNull)
            {
                var edmRef = (IEdmReference11)refs.GetNextChild(childPos);

                FileReference line = fileReferenceList.NewReference();
                FileModel childFileModel = new FileModel(this, null, null, fileConfig);
                childFileModel.FileId = edmRef.FileID;
                // Each child is resolved with its own vault lookup, so time grows with the number
                // of references.
                childFileModel.SearchInPlm();
                line.FileRefID = childFileModel.FileName;
                line.fileModel = childFileModel;
                line.Quantity = 1;
                line.VersionLatest = edmRef.VersionLocal;
                line.VersionReferenced = edmRef.VersionRef;
                _logger.Debug($"Found reference for file '{childFileModel.FileName}' with Latest version: {edmRef.VersionLocal} and Referenced version: {edmRef.VersionRef}");
                fileReferenceList.AddReference(line);
            }
        }


        /// <summary>
        /// Reads references of a file in PDM and convert them to sw pdm file references
        /// Note: this operation can be very long - depends on the references number.
        /// </summary>
        /// <returns></returns>
        public virtual void ReadPDMFileReferences(FileReferenceList fileReferenceList, IEdmFile5 edmFile, string fileConfig = "")
        {
            _logger.Debug($"ReadPDMFileReferences: fileId {edmFile.ID}");

            var vfile2 = (IEdmFile7)edmFile;
            // Files whose object does not offer the custom-reference enumerator are left with the
            // list unchanged.
            var refEnumerator = edmFile as IEdmEnumeratorCustomReference7;
            if (refEnumerator == null)
            {
                _logger.Debug("SWPDM API do not support reading of references. Skipping");
                return;
            }
            var refPos = refEnumerator.GetFirstRefPosition();

            while (refPos != null && !refPos.IsNull)
            {
                int fileId;
                int unusedint1;
                string unused;
                int quantity;
                refEnumerator.GetNextRef2(refPos, out fileId, out unusedint1, out unused, out quantity);

                // A child model is built and looked up per reference, which is the slow part noted
                // above.
                FileModel childFileModel = new FileModel(this, null, null, fileConfig);
                childFileModel.FileId = fileId;
                childFileModel.SearchInPlm();

                // Purchased parts are referenced by file name, all other children by their numeric
                // file id as text.
                FileReference line = fileReferenceList.NewReference();

                //EPDM-108 let's remove extension from the file name of the child 
                if (StringUtil.GetFileExtensions(childFileModel.FileName).EndsWith(EdaPurchasedPartModel.PURCHASED_PART_EXTENSION, true, null))
                {
                    line.FileRefID = childFileModel.FileName;
                }
                else
                {
                    line.FileRefID = childFileModel.FileId.ToString();
                }
                line.fileModel = childFileModel;
                line.Quantity = quantity;

                fileReferenceList.AddReference(line);
            }

            _logger.Debug($"ReadPDMFileReferences: done, lines: {fileReferenceList.References.Count}");
        }

        /// <summary>
        /// Shows a vault message box owned by Hwnd with a fixed caption.
        /// </summary>
        private EdmMBoxResult ShowSWEMessageBox(string message, EdmMBoxType mBoxParams)
        {
            return Vault.MsgBox(Hwnd, message, mBoxParams, "SWE-SW PDM Connector");
        }

        /// <summary>
        /// These message helpers pass through to the interaction provider, so they need one to be
        /// set.
        /// </summary>
        public virtual void InfoMsgBox(string message)
        {
            UserInteractionProvider.ShowInfo(message);
        }

        public virtual void WarningMsgBox(string message)
        {
            UserInteractionProvider.ShowWarn(message);
        }

        public virtual void ErrorMsgBox(string message)
        {
            UserInteractionProvider.ShowError(message, _logger.FileName);
        }

        public virtual bool OkCancelMsgBox(string message, string okBtnText = null, string cancelBtnText = null)
        {
            return UserInteractionProvider.AskUserYesNo(message, okBtnText, cancelBtnText);
        }

        public virtual UserChoice YesNoCancelMsgBox(string message, string yesBtnText = null, string noBtnText = null, string cancelBtnText = null)
        {
            return UserInteractionProvider.AskUserYesNoCancel(message, yesBtnText, noBtnText, cancelBtnText);
        }


        /// <summary>
        /// Checks the folder against one combined rights value for the current user.
        /// </summary>
        public virtual bool FolderHasRightsForIntegration(IEdmFolder5 folder)
        {
            return folder.HasRightsEx(16777739, 0);
        }

        /// <summary>
        /// Applies each diff line to the file's custom references: changed or removed lines lose
        /// their old reference, then changed lines not removed get the new one.
        /// </summary>
        public virtual void UpdateFileReferences(IEdmFile5 rootFile, FileReferenceDiffList diffList)
        {
            _logger.Debug($"{nameof(UpdateFileReferences)}: fileId {rootFile.ID}, number of lines {diffList.DiffList.Count}");

            IEdmFile7 vfile2 = (IEdmFile7)rootFile;
            IEdmEnumeratorCustomReference7 refsEnumerator = (IEdmEnumeratorCustomReference7)rootFile;
            // Example: a line changed from quantity 2 to 3 is removed, then added back with 3; a
            // new line (Added) is only added, and a Removed line is only removed.
            foreach (var l in diffList.DiffList)
            {
                //changing removing, but not added lines
                if ((l.Changed && !l.Added) || l.Removed)
                {
                    _logger.Debug($"{nameof(UpdateFileReferences)}: removing line {l.OriginalReference.InformationString}");

                    _logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel {l.OriginalReference.fileModel}");
                    _logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel.FileId {(l.OriginalReference.fileModel as BaseFileModel)?.FileId}");
                    _logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel.Parent {(l.OriginalReference.fileModel as BaseFileModel)?.Parent}");
                    _logger.Debug($"{nameof(UpdateFileReferences)}: Original ChildModel.ParentFolderId {(l.OriginalReference.fileModel as BaseFileModel)?.ParentFolderId}");
                    refsEnumerator.RemoveReference(((BaseFileModel)l.OriginalReference.fileModel).FileId, ((BaseFileModel)l.OriginalReference.fileModel).ParentFolderId);
                }

                //adding lines after removal, this is in case of substitute -- if we remove first, we do not need to adjust quantities
                if (l.Changed && !l.Removed)
                {
                    //skip lines existing in the diff, but not existing in the model - EPDM-91
                    if (l.Missing)
                    {
                        _logger.Debug($"{nameof(UpdateFileReferences)}: skip line {l.ModifiedReference.InformationString} -- it is missing");
                        continue;
                    }
                    _logger.Debug($"{nameof(UpdateFileReferences)}: adding line {l.ModifiedReference.InformationString}");

                    refsEnumerator.AddReference3(((BaseFileModel)l.ModifiedReference.fileModel).FileId, ((BaseFileModel)l.ModifiedReference.fileModel).ParentFolderId, (int)(l.ModifiedReference.Quantity), true);
                }
            }
        }


        /// <summary>
        /// Write modified cache into file
        /// </summary>
        /// <returns></returns>
        public virtual void WriteBomDiff(IEdmFile5 edmFile, BomDiffBase bom, EpdmBomConfiguration bomConfig)
        {
            _logger.Debug($"{nameof(WriteBomDiff)}: fileId {edmFile.ID}, number of lines {bom.DiffList.Count}");

            // Writes the BOM diff as file references; bomConfig plays no part here.
            UpdateFileReferences(edmFile, bom);
            _logger.Debug("WriteBomDiff: done");
        }


        /// <summary>
        /// Searches all subfolders from the default start and returns the first file hit, or null.
        /// </summary>
        public virtual IEdmFile5 SearchFileByName(string fileName)
        {
            _logger.Debug("SearchFileByName: " + fileName);
            var res = SearchObjectByName(fileName, EdmObjectType.EdmObject_File, -1, true) as IEdmFile5;
            _logger.Debug($"{nameof(SearchFileByName)}: {fileName} id: {res?.ID}");

            return res;
        }


        /// <summary>
        /// Reads the named variables of a file or folder into a dictionary keyed by name; a
        /// repeated name keeps its last value.
        /// </summary>
        public virtual Dictionary<string, object> ReadVariables(IEdmObject5 file, IEnumerable<string> names)
        {
            _logger.Debug($"{nameof(ReadVariables)}: {file.ID}");

            IEdmEnumeratorVariable10 oEnumVar = null;

            IEdmEnumeratorVariable5 oLocalVar;
            // Files read values from the database through an enumerator that is closed in finally;
            // folders are read directly through the object.
            if (file is IEdmFile5)
            {
                var tmpVar = ((IEdmFile7)file).GetEnumeratorVariable("");
                oEnumVar = ((IEdmEnumeratorVariable10)tmpVar);
                oLocalVar = tmpVar;
            }
            else
            {
                oLocalVar = (IEdmEnumeratorVariable5)file;
            }

            Dictionary<string, object> res = new Dictionary<string, object>();

            try
            {
                foreach (var name in names)
                {
                    _logger.Debug($"{nameof(ReadVariables)}: {file.ID}; reading {name}");
                    object vResult = null;
                    if (oEnumVar == null)
                    {
                        oLocalVar?.GetVar(name, "", out vResult);
                    }
                    else
                    {
                        oEnumVar.GetVarFromDb(name, "", out vResult);
                    }
                    _logger.Debug($"{nameof(ReadVariables)}: {file.ID}: {name} = '{vResult}'");

                    res[name] = vResult;
                }
            }
            finally
            {
                // Closed without saving, because only reads were made.
                if (oEnumVar != null)
                {
                    oEnumVar.CloseFile(false);
                }
            }

            _logger.Debug($"{nameof(ReadVariables)}: {file.ID} done");

            return res;
        }

        /// <summary>
        /// Returns null when the vault reports this one not-found code; any other COM failure is
        /// wrapped in an ArgumentException.
        /// </summary>
        public virtual IEdmFile5 GetFileInFolder(IEdmFolder5 folder, string name)
        {
            _logger.Debug($"{nameof(GetFileInFolder)}: {folder.ID}, {nameof(name)}: {name}");

            try
            {
                var file = folder.GetFile(name);
                _logger.Debug($"{nameof(GetFileInFolder)}: found id: {file?.ID}");


                return file;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                if (e.ErrorCode == -2147220963)
                {
                    _logger.Debug("EPDM: File " + name + " was not found in folder " + folder.LocalPath + ", returning null");
                    return null;
                }
                throw new ArgumentException("EPDM: File " + name + " was not found in folder " + folder.LocalPath, "FileName", e);
            }
        }

        /// <summary>
        /// Only "SerNo:" fields are served, for example "SerNo:Drawing" draws the next number from
        /// generator "Drawing"; any other field throws.
        /// </summary>
        public virtual object GetFieldValue(string field)
        {
            if (field.StartsWith("SerNo:"))
            {
                var serial = field.Replace("SerNo:", "");
                return GenerateSerialNumber(serial);

            }
            throw new ArgumentException("SwPdm: cannot get value for " + field);
        }

        public void RefreshVaultLinksForFiles(FolderModel folderModel)
        {
            RefreshVaultLinksForFiles(folderModel.FileModels);
        }

        /// <summary>
        /// Loads vault objects in one batch for models that have an id but no object yet, and
        /// clears ids that turn out deleted or purged.
        /// </summary>
        public void RefreshVaultLinksForFiles(List<BaseFileModel> fileModels)
        {
            _logger.Debug($"{nameof(RefreshVaultLinksForFiles)} called for {fileModels.Count} files");

            var vault = Vault as IEdmVault9;

            List<BaseFileModel> filesWithIds = new List<BaseFileModel>();
            foreach (BaseFileModel file in fileModels)
            {
                // Models with id 0, or with an object already loaded, are left alone.
                if (file.FileId > 0 && (file.EdmFile == null))
                {
                    filesWithIds.Add(file);
                }
            }

            _logger.Debug($"Files with IDs count: {filesWithIds.Count} ");
            if (filesWithIds.Count == 0)
            {
                return;
            }

            var array = new EdmObjectInfo[filesWithIds.Count];
            for (int i = 0; i < array.Length; i++)
            {
                var info = new EdmObjectInfo() { meType = EdmObjectType.EdmObject_File, moObjectID = filesWithIds[i].FileId };
                array[i] = info;
            }

            _logger.Debug($"Calling GetObjects for {array.Length} files");
            // GetObjects fills each entry's object and result code in place.
            vault.GetObjects(ref array);
            foreach (var fileInfo in array)
            {
                CheckUserCancellation();

                // Each result is matched back to its model by file id.
                BaseFileModel file = filesWithIds.Find(x => x.FileId == (Int32)fileInfo.moObjectID);
                if (fileInfo.mhResult != 0)
                {
                    ProcessGetObjectsError(fileInfo, file.FileName);
                    continue;
                }

                // The user is told about a deleted file; declining aborts, accepting clears the
                // model's id so it can be registered again.
                if (IsObjectDeleted(fileInfo.mpoObject))
                {
                    var objectName = !String.IsNullOrWhiteSpace(fileInfo.mpoObject?.Name) ? fileInfo.mpoObject?.Name : file.DefaultFileNameFromEda;
                    _logger.Warn($"File {objectName} with ID {fileInfo.moObjectID} has been deleted from the vault");
                    if (!UserInteractionProvider.AskUserAboutError("FileDeletedError", objectName, true))
                    {
                        throw new UserAbortedException();
                    }
                    file.FileId = 0;
                    continue;
                }
                file.EdmFile = fileInfo.mpoObject as IEdmFile5;
                if (file.EdmFile != null)
                {
                    /* reading the local path reveals purged files 
                     * (they have matching IDs, but the files are gone in transaction log) */
                    string localPath = "";
                    // Reading LocalPath throws InvalidOperationException for a purged file; that
                    // clears both id and object.
                    try
                    {
                        localPath = file.LocalPath;
                        _logger.Debug($"Found SW PDM object file with ID {fileInfo.moObjectID} and path {localPath}");
                        file.SearchedInPlm = true;
                    }
                    catch (InvalidOperationException)
                    {
                        _logger.Debug($"File with ID {fileInfo.moObjectID} has been deleted. Stored ID is not valid anymore");
                        file.FileId = 0;
                        file.EdmFile = null;
                    }

                }
            }
        }

        /// <summary>
        /// Logs the vault's name and description for a bad result code; nothing is thrown.
        /// </summary>
        private void ProcessGetObjectsError(EdmObjectInfo objectInfo, string objectName)
        {
            string errorName;
            string errorDescription;
            Vault.GetErrorString(objectInfo.mhResult, out errorName, out errorDescription);
            _logger.Warn($"GetObects call returned bad result for object {objectName}. HRESULT: {objectInfo.mhResult}. '{errorName} : {errorDescription}'");
        }

        /// <summary>
        /// One search for all purchased-part files assigns ids by case-insensitive name match, so
        /// each part does not need its own search.
        /// </summary>
        private void SearchForParts(List<BaseFileModel> fileModelsToSearch, int parentFolderId = -1, bool searchInSubfolders = false)
        {
            _logger.Debug($"{nameof(SearchForParts)} called for {fileModelsToSearch.Count} files. parentFolderId={parentFolderId}. searchInSubfolders = {searchInSubfolders} ");
            Stopwatch stopwatch = Stopwatch.StartNew();
            var searchResult = SearchObjectsByName("%." + PurchasedPartFileModel.PURCHASED_PART_EXTENSION, EdmObjectType.EdmObject_File, parentFolderId, searchInSubfolders);
            foreach (IEdmObject5 part in searchResult)
            {
                CheckUserCancellation();
                // Trims both base name and extension, so a vault name with stray spaces still
                // matches the model name.
                string linkedPartName = StringUtil.GetFileNameWithoutExtensions(part.Name).Trim() + StringUtil.GetFileExtensions(part.Name.Trim());
                BaseFileModel partModel = fileModelsToSearch.Find(x => String.Equals(x.FileNameOrDefault, linkedPartName, StringComparison.OrdinalIgnoreCase));
                if (partModel != null)
                {
                    _logger.Debug("Found part " + linkedPartName);
                    partModel.FileId = part.ID;
                }
            }
            //fix EPDM-82 - for purchased parts, that are not found by SearchFilesInVault, we need to avoid the repetitional search
            fileModelsToSearch.FindAll(x => x is PurchasedPartFileModel).ForEach(delegate (BaseFileModel fileModel)
            {
                fileModel.SearchedInPlm = true;
            });

            stopwatch.Stop();
            _logger.Debug($"{nameof(SearchForParts)} took {stopwatch.ElapsedMilliseconds} mls");
        }

        /// <summary>
        /// Searches each file by name and links the first hit unless another model already holds
        /// that id.
        /// </summary>
        private void SearchForFiles(List<BaseFileModel> filesList, int parentFolderId, bool searchInSubfolders, List<int> existingIDs)
        {
            _logger.Debug($"{nameof(SearchForFiles)} called for {filesList.Count} files. parentFolderId={parentFolderId}. searchInSubfolders = {searchInSubfolders} ");

            foreach (BaseFileModel file in filesList)
            {
                CheckUserCancellation();
                string fileName = file.FileNameOrDefault;
                IEdmFile5 foundFile = SearchObjectByName(fileName, EdmObjectType.EdmObject_File, parentFolderId, searchInSubfolders) as IEdmFile5;

                if (foundFile == null)
                {
                    _logger.Debug("File " + fileName + " was not found in the vault");
                    continue;
                }
                //here we catch the case when the file in in Vault - but pointing to already known model item 
                if (existingIDs.Contains(foundFile.ID))
                {
                    _logger.Debug("File " + fileName + " was found in the vault - but pointing to already known datamodel item");
                    continue;
                }

                // The id is recorded right away, so a later model with the same name cannot claim
                // the same vault file.
                file.SetEdmFile(foundFile);
                existingIDs.Add(foundFile.ID);   
                _logger.Debug($"Found file {fileName} with ID {foundFile.ID}");
            }
        }

        /// <summary>
        /// Searches files by name in the vault, updated FileId property and refreshes current properties
        /// </summary>
        /// <param name="fileModelsToSearch">Files to search for</param>
        /// <param name="parentFolderId"></param>
        /// <param name="searchInSubfolders"></param>
        /// <param name="refreshProperties"></param>
        public void SearchFilesInVault(List<BaseFileModel> fileModelsToSearch, int parentFolderId = -1, bool searchInSubfolders = false, bool refreshProperties = true)
        {
            // Order matters: parts get ids first, remaining unsearched models are searched by
            // name, objects are loaded, then properties.
            _logger.Debug($"{nameof(SearchFilesInVault)} called for {fileModelsToSearch.Count} file models; Parent folder id is: {parentFolderId}; Subfolders search : {searchInSubfolders}");
            if (fileModelsToSearch?.Count == 0)
            {
                return;
            }

            // The batch part search runs only when the list holds at least one purchased-part
            // model.
            if (fileModelsToSearch.Any(x => x is PurchasedPartFileModel))
            {
                SearchForParts(fileModelsToSearch, parentFolderId, searchInSubfolders);
            }

            // find all files that are not resolved and were not searched yet
            var fileModelsToSearchFiles = fileModelsToSearch.FindAll(x => x.FileId == 0 && !x.SearchedInPlm);
            // Ids already held by any model in the list are passed in so name search never links
            // two models to one file.
            SearchForFiles(fileModelsToSearchFiles, parentFolderId, searchInSubfolders, new List<int>(fileModelsToSearch.Select(x => x.FileId)));

            RefreshVaultLinksForFiles(fileModelsToSearch);

            // The properties read are the union over all models, and each model later keeps only
            // the ones it lists.
            if (refreshProperties)
            {
                HashSet<string> propertiesForUpdate = new HashSet<string>();
                foreach (BaseFileModel fileModel in fileModelsToSearch)
                {
                    propertiesForUpdate.UnionWith(fileModel.GetPdmRelatedPropertiesList());
                }
                RefreshFilesPropertiesFromPDM(fileModelsToSearch, propertiesForUpdate.ToList());
            }
        }

        /// <summary>
        /// Reads the given variables for all linked models in one batch listing and stores them in
        /// each model's PdmProperties.
        /// </summary>
        public virtual void RefreshFilesPropertiesFromPDM(List<BaseFileModel> fileModelsToSearch, List<string> properties)
        {
            _logger.Debug($"Refresh Files Properties called for {fileModelsToSearch.Count} files");

            IEdmBatchListing3 batchLister = (IEdmBatchListing3)(Vault as IEdmVault7).CreateUtility(EdmUtility.EdmUtil_BatchList);

            // Search ids start at 1, so 0 means not queued; three linked models get 1, 2 and 3 and
            // leave the counter at 4.
            int maxSearchId = 1;
            foreach (BaseFileModel fileModel in fileModelsToSearch)
            {
                // A model that is not queued now keeps no id from an earlier refresh.
                fileModel.batchSearchId = 0;
                if (fileModel.IsLinked)
                {
                    string path = "";
                    try
                    {
                        path = fileModel.LocalPath;
                    }
                    catch (System.InvalidOperationException)
                    {
                        //vbatron-4150.Such exception occured under localization
                        continue;
                    }
                    fileModel.batchSearchId = maxSearchId;
                    batchLister.AddFile(path, DateTime.Now, maxSearchId, 0);
                    maxSearchId++;
                }
            }

            // Still 1 means no model was queued, so no listing is made.
            if (maxSearchId == 1) //no files to process, skip
            {
                return;
            }

            EdmListCol[] columns = null;
            StringBuilder varString = new StringBuilder();
            // Builds a newline-led, newline-separated column list, for example properties A and B
            // give "\nA\nB".
            varString.Append("\n").Append(String.Join("\n", properties));
            batchLister.CreateListEx(varString.ToString(), 0, ref columns, null);

            EdmListFile[] listedFiles = null;
            batchLister.GetFiles(ref listedFiles);
            foreach (EdmListFile file in listedFiles)
            {
                CheckUserCancellation();

                int foundSearchId = file.mlParam;
                int foundFileID = file.mlFileID;

                // Results are matched to models by the search id passed in as the file's
                // parameter.
                BaseFileModel fileModel = fileModelsToSearch.Find(x => x.batchSearchId == foundSearchId);
                if (fileModel == null)
                {
                    _logger.Warn("SearchFilesInVault: SWPDM search returned file not listed in the model. File id: " + foundFileID.ToString());
                    continue;
                }
                var propertiesList = fileModel.GetPdmRelatedPropertiesList();
                var varvals = (object[])file.moColumnData;

                // Column data is matched to captions by index; only captions the model lists are
                // stored, under the key "Variable:" plus the caption.
                for (var i = varvals.GetLowerBound(0); i <= varvals.GetUpperBound(0); i++)
                {
                    var varName = columns[i].mbsCaption;

                    if (!string.IsNullOrWhiteSpace(varName) && propertiesList.Contains(varName))  // VBATRON-4150
                    {
                        fileModel.PdmProperties["Variable:" + varName] = varvals[i];
                    }
                }
            }
        }


        /// <summary>
        /// Null when the vault object or the user lacks the needed interface.
        /// </summary>
        public IEdmUser10 GetCurrentUser()
        {
            return (Vault as IEdmUserMgr9)?.GetLoggedInUser() as IEdmUser10;
        }

        /// <summary>
        /// An empty path gives an empty name; otherwise a new vault object that is not logged in
        /// resolves the name.
        /// </summary>
        public string GetVaultNameFromPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return "";
            }
            var dsVault = (IEdmVault5)new EdmVault5Class();
            return dsVault.GetVaultNameFromPath(path);
        }

        /// <summary>
        /// Lists every vault variable name, sorted.
        /// </summary>
        public List<string> GetVaultVariablesList()
        {
            IEdmVariableMgr5 vMngr = (IEdmVariableMgr5)Vault;
            IEdmPos5 pos = vMngr.GetFirstVariablePosition();
            var res = new List<string>();
            while (!pos.IsNull)
            {
                IEdmVariable5 objVariable = vMngr.GetNextVariable(pos);
                res.Add(objVariable.Name);
            }
            res.Sort();
            return res;

        }

        public List<string> GetVaultSerialsGeneratorsList()
        {
            IEdmSerNoGen7 ser = (IEdmSerNoGen7)(Vault as IEdmVault11).CreateUtility(EdmUtility.EdmUtil_SerNoGen);

            string[] objectList = new string[0];
            ser.GetSerialNumberNames(out objectList);

            return objectList.ToList();
        }

        //https://help.solidworks.com/2015/English/PDMWorks_Enterprise/pdmworks_servers/c_eis_capi_batch_unlock.htm
        private class CheckinCallback : IEdmUnlockOpCallback
        {
            /// <summary>
            /// Kept to reach the owner's interaction provider when check-in hits a conflict.
            /// </summary>
            private EpdmConnectionManager _epdm;

            private readonly ILog _logger = LogManager.GetLogger("EdmUnlockOpCallback");

            public CheckinCallback(EpdmConnectionManager epdm)
            {
                _epdm = epdm;
            }

            /// <summary>
            /// Asks the user about each check-in problem; yes retries the file, anything else
            /// aborts the operation.
            /// </summary>
            public EdmUnlockOpReply MsgBox(EdmUnlockOpMsg message, int docId, int projID, string path, ref EdmUnlockErrInfo err)
            {
                //EdmUnlockErrInfo error has properties mlID and mbsVarName that provide more information about the conflict. 
                //This error report contains information about the metadata card variable concerned by the conflict (value of mlID : 200) 
                //and its name (mbsVarName contains "SWE\Error").

                _logger.Error($"MsgBox: message: {message}, docId: {docId} projId: {projID} path: {path} variable: {err.mbsVarName}.");
                if (_epdm.UserInteractionProvider.AskUserAboutError(ResourceHelper.GetResourceString("SwPDMFileCheckinIssue", path), GetMessageDescr(message), false))
                {
                    return EdmUnlockOpReply.EdmUnlockReply_Retry;
                }
                return EdmUnlockOpReply.EdmUnlockReply_Abort;

            }


            /// <summary>
            /// Uses the enum member's name as the resource key, so each message value needs a
            /// matching resource.
            /// </summary>
            private string GetMessageDescr(EdmUnlockOpMsg edmUnlockOpMsg)
            {
                return ResourceHelper.GetResourceString(Enum.GetName(typeof(EdmUnlockOpMsg), edmUnlockOpMsg));

            }

            public void ProgressBegin(EdmProgressType type, EdmUnlockEvent events, int steps)
            {

            }

            public void ProgressEnd(EdmProgressType type)
            {
                _logger.Debug($"ProgressEnd: type: {type}");
            }

            /// <summary>
            /// Returning true lets the operation continue; there is no progress display.
            /// </summary>
            public bool ProgressStep(EdmProgressType type, string msgText, int progressPos)
            {
                return true;
            }

            public bool ProgressStepEvent(EdmProgressType type, EdmUnlockEventMsg opText, int progressPos)
            {
                return true;
            }
        }

        //Window for showing datacard. Pretty simple since we cannot save anything - just a window
        public class CardEditCallback : EdmCallback, IEdmCallback
        {
            /// <summary>
            /// Every callback is empty, so the card view gets no progress or status handling.
            /// </summary>
            public void SetModifiedFlag() { }
            public void SetProgressRange(int lMin, int lMax) { }
            public void SetProgressPos(int lPos) { }
            public void SetStatusMessage(string bsMessage) { }
        }

        //https://help.solidworks.com/2019/English/api/epdmapi/Add_Add_a_File.htm
        public class CallbackBatchAdd : IEdmCallback6
        {
            /// <summary>
            /// Answers that carry over to later conflicts in the same add; set once, they apply
            /// until the callback is discarded.
            /// </summary>
            bool yesToAll = false;
            bool noToAll = false;
            private EpdmConnectionManager _connectionManager;
            private bool _interactive;
            private readonly ILog _logger = LogManager.GetLogger("CallbackBatchAdd");
            /// <summary>
            /// Each key is one bit of the conflict flags the vault sends, mapped to the resource
            /// key of its description.
            /// </summary>
            private Dictionary<int, string> reportedProblems = new Dictionary<int, string>
            {
                {1,"SwPDMFileAlreadyInFolder"},
                {2,"SwPDMFileCheckedOutCurrentUser"},
                {4,"SwPDMSourceAndDestAreTheSame"},
                {8,"SwPDMSourceHasConstrains"},
                {16,"SwPDMSourceContainsSerialNumbers"},
                {32,"SwPDMFolderAlreadyExists"},
                {64,"SwPDMFileNameUsed"},
            };

            public CallbackBatchAdd(EpdmConnectionManager connectionManager, bool interactive = false)
            {
                _connectionManager = connectionManager;
                _interactive = interactive;
            }


            public void SetProgressRange(int lBarIndex, int lMax) { }

            public bool SetProgress(int lBarIndex, int lPos, string bsMsg) { return true; }

            public void SetStatusMessage(int lBarIndex, string bsMessage) { }

            /// <summary>
            /// Every vault message during add is answered OK without showing it.
            /// </summary>
            public EdmMBoxResult MsgBox(int lParentWnd, int lMsgID, string bsMsg, EdmMBoxType eType = EdmMBoxType.EdmMbt_OK)
            {
                return EdmMBoxResult.EdmMbr_OK;
            }

            /// <summary>
            /// Adds one description line per set bit, for example flags 5 (1 and 4) give the
            /// already-in-folder and same-source lines.
            /// </summary>
            private string GetProblemDescr(int descrFlag)
            {
                StringBuilder res = new StringBuilder();
                foreach (var pair in reportedProblems)
                {
                    if ((pair.Key & descrFlag) > 0)
                    {
                        res.Append(ResourceHelper.GetResourceString(pair.Value)).Append(Environment.NewLine);
                    }
                }
                return res.ToString();
            }

            /// <summary>
            /// Answers each conflicting item the vault sends: skip by default, overwrite when the
            /// user says yes; the answer goes back in mlLongData2.
            /// </summary>
            public void Resolve(int lParentWnd, ref EdmCmdData[] ppoItems)
            {
                for (int i = 0; i < ppoItems.Length; i++)
                {
                    EdmCmdData data = ppoItems[i];
                    // Items with no conflict flags are left untouched.
                    if (data.mlLongData1 != 0)
                    {
                        string name = Path.GetFileName(data.mbsStrData2);
                        _logger.Debug("CallbackBatchAdd:  SWPDM called Resolve for a file " + name + " with reason " + GetProblemDescr(data.mlLongData1) + " ");

                        int eCommand = (int)EdmAddCmdResFlags.EdmAddCmdRes_Skip; //Let's skip the file with other reasons

                        // Non-interactive runs never prompt, so every conflict is skipped.
                        if (!_interactive) //interactive was set Thin callback c-tor using app properties or addins
                        {
                            noToAll = true;
                        }

                        // No answered case leaves the default: "No" skips only this file, and
                        // Cancel throws out of CommitAdd.
                        if (!yesToAll && !noToAll)
                        {
                            switch (_connectionManager.YesNoCancelMsgBox(ResourceHelper.GetResourceString("SwPDMFileCannotbeAddedInVault", name, GetProblemDescr(data.mlLongData1)), null, null, null))
                            {
                                // Yes adds this file over the one in the vault.
                                case UserChoice.Yes:
                                    eCommand = (int)EdmAddCmdResFlags.EdmAddCmdRes_Overwrite;
                                    break;
                                // Retry is treated as "no to all", so this and every later
                                // conflict are skipped. yesToAll is never set.
                                case UserChoice.Retry:
                                    noToAll = true;
                                    break;
                                case UserChoice.Cancel:
                                    throw new UserAbortedException();
                            }
                        }

                        if (yesToAll)
                        { //user clicked 'yes to all 
                            eCommand = (int)EdmAddCmdResFlags.EdmAddCmdRes_Overwrite;
                        }

                        //here we replace the system file with an empty .swe_exported
                        ppoItems[i].mlLongData2 = eCommand;
                        _logger.Debug($"CallbackBatchAdd: Responsed to SW PDM: {eCommand}");

                    }
                }
            }

            public void SetModifiedFlag() { }

            public void SetProgressPos(int lPos) { }

            public void SetStatusMessage(string bsMessage) { }
        }
    }
}
