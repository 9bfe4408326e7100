/*
 * Represents one vault file of the EPDM interop and links it to an IEdmFile5. The link is made by
 * a stored ID, by a name search across the vault, or by a path under a linked parent folder. Once
 * linked, the class exposes the file's name, path, version and lock state and its PDM variables,
 * and it can check the file out, undo the checkout, move it and write variables back. Several
 * caches are shared between members (file_id, _localPath, _pdmProperties, _calculatedFileName and
 * _config), and assigning EdmFile resets the ID, the path and the property cache. The named file
 * configuration supplies the naming rule, subfolder, extension, virtual flag and the fields
 * exchanged with PDM.
 */
using SW.Common;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EPDM.Interop.epdm;
using System.Runtime.InteropServices;
using SW.Common.Interfaces;

namespace epdmconnector
{

    public class BaseFileModel : EpdmModelBase, IFieldValueGetter, IBaseFileModel, IHasPdmConfig
    {
        /// <summary>
        /// Zero means no ID is known. The EdmFile setter overwrites it with the new file's ID, or
        /// with 0 when the file is set to null.
        /// </summary>
        private int file_id;
        private FolderModel parent;
        /// <summary>
        /// The name produced by the configuration's naming rule. It is computed on first use in
        /// FileNameOrDefault and reused afterwards.
        /// </summary>
        private string _calculatedFileName;
        private EPDM.Interop.epdm.IEdmFile5 _edmFile;
        private EpdmFileConfiguration _config;
        private readonly string _configName;
        /// <summary>
        /// Empty or whitespace means the path has not been resolved yet, and LocalPath will compute
        /// it again.
        /// </summary>
        private string _localPath;
        /// <summary>
        /// Caches PDM values keyed as "Variable:&lt;name&gt;". It is filled by GetFieldValue and
        /// replaced after a successful SetProperties.
        /// </summary>
        private Dictionary<string, object> _pdmProperties = new Dictionary<string, object>();
        /// <summary>
        /// A negative value means no override. Any value of 0 or more is returned by FileVersion
        /// without asking the vault.
        /// </summary>
        private int _fakeFileVersion = -1;
        private FileReferenceList _cadReferences = new FileReferenceList();
        private FileReferenceList _pdmReferences = new FileReferenceList();

        private readonly ILog logger =
                 LogManager.GetLogger("epdm");

        public BaseFileModel(IEpdmConnectionManager connection, FolderModel parent, string config = "Default") : base(connection)
        {
            _configName = config;
            this.parent = parent;
        }

        public IEdmFile5 EdmFile
        {
            get { return _edmFile; }
            // Both caches are reset here, so the path and the variables are resolved again from
            // the new file. Setting null also drops file_id to 0.
            set
            {
                _edmFile = value;
                _localPath = "";
                file_id = value?.ID ?? 0;
                ClearPdmProperties();
            }
        }

        public FileReferenceList CadReferences
        {
            get { return _cadReferences; }
            set { _cadReferences = value; }
        }
        public FileReferenceList PdmReferences
        {
            get { return _pdmReferences; }
            set { _pdmReferences = value; }
        }


        /// <summary>
        /// Returns false and adds nothing when the path does not start with the vault root or no
        /// vault file exists there. Only a found file becomes a reference.
        /// </summary>
        public bool AddCadReferenceToFile(string filePath)
        {
            logger.Debug("AddReferenceToFile called with the reference path " + filePath);
            if (!filePath.StartsWith(Connection.RootFolderPath))
            {
                logger.Debug("The path " + filePath + " is outside of the vault. Skipping");
                return false;
            }
            var file = Connection.GetFileFromPath(filePath);
            if (file == null)
            {
                logger.Warn("File in vault is not found by specified path");
                return false;
            }
            // The reference model has no parent and uses the "File" configuration. SetEdmFile
            // marks it as already searched, so it never runs its own lookup.
            BaseFileModel fileModel = new FileModel(Connection, null, null, "File");
            fileModel.SetEdmFile(file);
            logger.Debug("Adding the reference");
            // The reference ID is the decimal string of the linked file's ID.
            CadReferences.AddReference(new FileReference() { fileModel = fileModel, FileRefID = fileModel.FileId.ToString() });
            return true;
        }

        public int batchSearchId { get; set; }

        public bool IsVirtual
        {
            get { return Config.IsVirtual; }
        }

        private void ClearPdmProperties()
        {
            PdmProperties.Clear();
        }

        public virtual List<string> GetPdmRelatedPropertiesList()
        {
            return Config.GetPdmRelatedPropertiesList();
        }

        public Dictionary<string, object> PdmProperties
        {
            get { return _pdmProperties; }
        }

        public bool CheckedOut
        {
            get { return _edmFile != null && _edmFile.IsLocked; }
        }

        /// <summary>
        /// True only when the file is locked, the lock owner's ID equals the current user's ID, and
        /// either ignoreComputer is set or the lock machine equals Environment.MachineName. For
        /// example, a file locked by user 5 on WS1 and checked from WS2 gives false unless
        /// ignoreComputer is true.
        /// </summary>
        public bool IsCheckedOutByCurrentUser(bool ignoreComputer = false)
        {
            if (_edmFile == null || !_edmFile.IsLocked)
            {
                return false;
            }

            int currentUserId = -1;

            currentUserId = Connection.GetCurrentUser().ID;

            bool checkedOutByCurrentUser = false;
            // The owner comparison runs only for a non-negative user ID. Otherwise the result
            // stays false.
            if (currentUserId >= 0)
            {
                var lockedByUser = _edmFile.LockedByUser;
                var lockedByComputer = _edmFile.LockedOnComputer;
                if (currentUserId == lockedByUser.ID)
                {
                    if (ignoreComputer || lockedByComputer == Environment.MachineName)
                    {
                        checkedOutByCurrentUser = true;
                    }
                }
            }
            return checkedOutByCurrentUser;
        }


        /// <summary>
        /// Runs its lookup only while no file is linked and SearchedInPlm is false. Setting FileId
        /// clears that flag, so the lookup can run again for a new ID.
        /// </summary>
        public virtual void SearchInPlm()
        {
            if (EdmFile == null && !SearchedInPlm)
            {
                logger.Debug($"Searching file with id {file_id} in PDM");
                if (file_id != 0)
                { //if we have specified document ID for the part, we must try to get it directly
                    // The ID is saved in WasUnlinked before the lookup because a null result
                    // passes through the EdmFile setter, which resets file_id to 0. The saved ID
                    // is cleared once the file is found.
                    WasUnlinked = file_id;
                    EdmFile =
                        (IEdmFile5)Connection.GetObject(EdmObjectType.EdmObject_File, file_id);
                    SearchedInPlm = true;
                    if (EdmFile == null)
                    {
                        logger.WarnFormat("EPDM: File not found by ID: {0}, setting ID to 0", WasUnlinked);
                    }
                    else
                    {
                        WasUnlinked = 0;
                        logger.DebugFormat("EPDM: File was found by ID: {0}, FileName: {1}", file_id, EdmFile.Name);
                    }
                }
                // After a failed ID lookup file_id is already 0, so a name-based search follows in
                // the same call whenever DefaultFileNameFromEda is set.
                if (file_id == 0 && !string.IsNullOrEmpty(DefaultFileNameFromEda))
                { //otherwise we try to search the document by name in the vault, or by its path in the linked parent folder
                    // Without a parent, the whole vault is searched by name. With a linked parent,
                    // the file is resolved by LocalPath, built from the parent path and the
                    // calculated name. With an unlinked parent, SearchedInPlm stays false, so a
                    // later call tries again.
                    if (parent == null)
                    {
                        SearchedInPlm = true;
                        EdmFile = Connection.SearchFileByName(DefaultFileNameFromEda); //try to find existing file
                    }
                    else if (parent.IsLinked)
                    {
                        SearchedInPlm = true;
                        EdmFile = Connection.GetFileFromPath(LocalPath);
                    }
                }
            }
        }

        /// <summary>
        /// Reading this property triggers the lazy vault lookup before returning the linked file.
        /// </summary>
        public IEdmFile5 GetEdmFile
        {
            get
            {
                SearchInPlm();
                return EdmFile;
            }
        }
        /// <summary>
        /// Passing null leaves SearchedInPlm false and file_id at 0, so a later GetEdmFile still
        /// searches by name.
        /// </summary>
        public void SetEdmFile(IEdmFile5 file)
        {
            SearchedInPlm = file != null;
            EdmFile = file;
        }


        /// <summary>
        /// The getter copies the ID from the linked file on first need and keeps it cached.
        /// </summary>
        public int FileId
        {
            get
            {
                if (file_id != 0)
                {
                    return file_id;
                }
                if (_edmFile != null)
                {
                    file_id = _edmFile.ID;
                }
                return file_id;
            }
            // Order matters here. Clearing EdmFile sets file_id to 0, so the new value must be
            // assigned after that.
            set
            {
                if (file_id != 0)
                {
                    EdmFile = null; //reset file if it was already linked, because we are trying to link a different one
                }
                CleanSearchedInPlm();
                file_id = value;
            }
        }

        /// <summary>
        /// Calls Refresh before reading CurrentVersion so the vault's current version is returned.
        /// Returns 0 for an unlinked file unless a fake version is set.
        /// </summary>
        public int FileVersion
        {
            get
            {
                if (_fakeFileVersion >= 0)
                {
                    return _fakeFileVersion;
                }
                if (EdmFile == null)
                {
                    return 0;
                }
                EdmFile.Refresh();
                return EdmFile.CurrentVersion;
            }
        }

        public void SetFakeFileVersion(int fakeVersion)
        {
            _fakeFileVersion = fakeVersion;
        }
        /// <summary>
        /// Resolves the folder that holds LocalPath. For example, C:\Vault\A\b.sldprt maps to the
        /// vault folder C:\Vault\A.
        /// </summary>
        public int ParentFolderId
        {
            get
            {
                if (IsLinked)
                { 
                    return Connection.GetFolderFromPath(Path.GetDirectoryName(LocalPath)).ID;
                }
                else
                {
                    throw new IntegrationException("File " + ToStringShort() + " is not linked, cannot obtain parent folder id");
                }
            }
        }

        /// <summary>
        /// Throws if the file is not linked, because ParentFolderId requires a link. The cached
        /// local path is dropped, so later calls resolve the new folder.
        /// </summary>
        public void Move(int newFolderId)
        {   
            ((IEdmFile6)_edmFile).Move( (this.Connection as epdmconnector.EpdmConnectionManager)?.Hwnd ?? 0, this.ParentFolderId, newFolderId, 0);
            ResetLocalPath();
        }

        /// <summary>
        /// LockFile needs the parent folder ID, so an unlinked file fails with the ParentFolderId
        /// exception before any lock is attempted.
        /// </summary>
        public void CheckOut()
        {
            logger.Debug("CheckOut: locking file " + LocalPath);
            try
            { 
                // The window handle comes from EpdmConnectionManager and is 0 when the connection
                // is of another type.
                _edmFile.LockFile( ParentFolderId, (this.Connection as epdmconnector.EpdmConnectionManager)?.Hwnd ?? 0 , 0);
            }
            catch (COMException ex)
            {
                // This one COM error code is turned into the "FileCannotCheckout" integration
                // error with the file path. Any other COM error is rethrown with its original
                // stack.
                if (ex.ErrorCode == -2147220469)
                {
                    throw new IntegrationException("FileCannotCheckout", LocalPath);
                }
                throw;
            }
            logger.Debug($"File is locked by user with id {_edmFile.LockedByUserID}.");
        }

        /// <summary>
        /// Requires a linked file, as _edmFile is used directly.
        /// </summary>
        public void UndoCheckOut()
        {
            logger.Debug("UndoCheckOut: undo checkout for file " + LocalPath);
            _edmFile.UndoLockFile((this.Connection as epdmconnector.EpdmConnectionManager)?.Hwnd ?? 0, true);
        }

        /// <summary>
        /// FileName comes only from a linked EdmFile, so this is true when an ID is stored or a
        /// file is linked.
        /// </summary>
        public override bool HasLinkValues
        {
            get
            {
                return file_id != 0 || !string.IsNullOrEmpty(FileName);
            }
        }

        public override bool IsLinked
        {
            get { return EdmFile != null; }
        }

        /// <summary>
        /// Picks the name in this order: the linked file's name, the rule-derived name, the EDA
        /// default name, then the fixed placeholder.
        /// </summary>
        public string FileNameOrDefault
        {
            get
            {
                if (FileName != null)
                {
                    return FileName;
                }
                if (!string.IsNullOrEmpty(Config.NameRule))
                {
                    if (_calculatedFileName == null)
                    {
                        var evaluator = new RuleEvaluator(RuleContext());
                        _calculatedFileName = evaluator.EvaluateRule(Config.NameRule);

                        _calculatedFileName = _calculatedFileName.MakeValidFileName();

                        var extension = Config.Extension;
                        if (!string.IsNullOrWhiteSpace(extension))
                        {
                            // Leading and trailing dots are trimmed from the extension. For a
                            // virtual file, a rule result "Board" with extension ".pcb" becomes
                            // "Board.pcb.cvd", and "Board.pcb" also becomes "Board.pcb.cvd".
                            extension = extension.Trim('.');
                            if (Config.IsVirtual)
                            {
                                if (!_calculatedFileName.EndsWith("." + extension + ".cvd"))
                                {
                                    if (!_calculatedFileName.EndsWith("." + extension))
                                    {
                                        _calculatedFileName += "." + extension;
                                    }
                                    _calculatedFileName += ".cvd";
                                }
                            }
                            else if (Path.GetExtension(_calculatedFileName) != "." + extension)
                            {
                                _calculatedFileName += "." + extension;
                            }
                        }
                    }
                    // A blank rule result falls through to the EDA name. A usable one is sanitised
                    // again because the extension was appended after the first pass.
                    if (!string.IsNullOrWhiteSpace(_calculatedFileName))
                    {
                        return _calculatedFileName.MakeValidFileName();
                    }
                }
                if (!string.IsNullOrWhiteSpace(DefaultFileNameFromEda))
                {
                    return DefaultFileNameFromEda.MakeValidFileName();
                }
                return "UNSPECIFIEDFILE.RULE";
            }
        }

        public virtual string FileName
        {
            get { return EdmFile?.Name; }
        }

        /// <summary>
        /// Requires a linked file. Virtual files lose two extensions, so "Board.pcb.cvd" yields
        /// "Board".
        /// </summary>
        public string FileNameWithoutExtension
        {
            get
            {
                var nameWithoutExtension = Path.GetFileNameWithoutExtension(EdmFile.Name);
                if (IsVirtual)
                {
                    nameWithoutExtension = Path.GetFileNameWithoutExtension(nameWithoutExtension);
                }

                return nameWithoutExtension;
            }
        }

        public void Refresh()
        {
            _edmFile?.Refresh();
        }

        public void ResetLocalPath()
        {
            _localPath = "";
        }

        /// <summary>
        /// Resolved once and then cached until EdmFile is set or ResetLocalPath is called.
        /// </summary>
        public string LocalPath
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_localPath))
                {
                    return _localPath;
                }
                if (EdmFile == null)
                {
                    if (string.IsNullOrEmpty(FileNameOrDefault))
                    {
                        throw new InvalidOperationException("GetLocalPath: Requested file object has no FileName and no linked EdmFile");
                    }
                    // An unlinked file is placed under its parent's path, so a parent model must
                    // be set in this branch.
                    _localPath = Path.Combine(parent.LocalPath, CalculatedFileNameWithSubfolder);
                }
                else
                { //this is a linked file object with the path loaded
                    // A linked file's path is taken from the first vault folder that holds it plus
                    // its current name.
                    var parentEdmFolder = Connection.GetFirstFolder(EdmFile);
                    if (parentEdmFolder == null)
                    {
                        throw new InvalidOperationException("EPDM: LocalPath:  File " + FileNameOrDefault + " has no parent SWPDM folder. Probably it was deleted");
                    }
                    _localPath = Path.Combine(parentEdmFolder.LocalPath, FileName);
                }
                return _localPath;
            }
        }

        /// <summary>
        /// Example: a name "Board.pcb" and a subfolder rule evaluating to "\Boards\" give
        /// "Boards\Board.pcb".
        /// </summary>
        public string CalculatedFileNameWithSubfolder
        {
            get
            {
                var fileName = FileNameOrDefault;
                var subfolder = Config.SubFolder;
                if (string.IsNullOrEmpty(subfolder))
                {
                    return fileName;
                }

                var evaluator = new RuleEvaluator(RuleContext());
                subfolder = evaluator.EvaluateRule(subfolder);
                subfolder = subfolder.MakeValidPathName();
                // Backslashes are trimmed because Path.Combine would otherwise treat "\Boards" as
                // rooted, and the result would drop the parent path in LocalPath.
                subfolder = subfolder.Trim('\\');

                return Path.Combine(subfolder, fileName);
            }
        }

        /// <summary>
        /// A null input is a no-op that returns true. Every key is validated before anything is
        /// written, so one read-only or unknown property aborts the call with no variable changed.
        /// </summary>
        public bool SetProperties(Dictionary<string, object> values)
        {
            if (values == null)
            {
                return true;
            }
            logger.Debug($"{nameof(SetProperties)}: File: {this}: Properties: {values.DictionaryToString()}");
            var varValues = new Dictionary<string, object>();

            string variableName;
            foreach (var entry in values)
            {
                var type = StringUtil.GetPropertyCodeAndVariable<SwPdmFileProperties>(entry.Key, out variableName);
                switch (type)
                {
                    case SwPdmFileProperties.FileName:
                        throw new ArgumentException($"File property {type} is Readonly");
                    case SwPdmFileProperties.FileNameWithoutExtension:
                        throw new ArgumentException($"File property {type} is Readonly");
                    case SwPdmFileProperties.FileId:
                        throw new ArgumentException($"File property {type} is Readonly");
                    case SwPdmFileProperties.FileState:
                        throw new ArgumentException($"File property {type} is Readonly");
                    case SwPdmFileProperties.Variable:
                        varValues[variableName] = entry.Value;
                        break;
                    default:
                        throw new ArgumentException("Unkown property for evaluation: " + entry.Key);
                }
            }
            if (varValues.Count > 0)
            {
                // Only variables are written, and GetEdmFile may trigger a lookup first.
                var variables = (IEdmEnumeratorVariable9)((IEdmFile8)GetEdmFile).GetEnumeratorVariable("");
                var result = WriteVariables(variables, varValues);
                if (result)
                {
                    // On success the cache is replaced by just the written values, so other cached
                    // variables are read again from PDM on their next request.
                    ClearPdmProperties();
                    _pdmProperties = varValues.ToDictionary(entry => "Variable:" + entry.Key, entry => entry.Value);
                }
                return result;
            }
            return true;
        }

        /// <summary>
        /// Forces the lazy lookup and throws ArgumentException when no vault file can be linked.
        /// </summary>
        public object GetFieldValue(string field)
        {
            var file = GetEdmFile;
            if (file == null)
            {
                throw new ArgumentException("FileModel: Could not get file property " + field + " - no Edm file is linked: " + ToString());
            }
            string variableName = null;
            switch (StringUtil.GetPropertyCodeAndVariable<SwPdmFileProperties>(field, out variableName))
            {
                case SwPdmFileProperties.FileName:
                    return FileName;
                case SwPdmFileProperties.FileNameWithoutExtension:
                    return FileNameWithoutExtension;
                case SwPdmFileProperties.FileId:
                    return FileId;
                case SwPdmFileProperties.FileState:
                    return file.CurrentState?.Name;
                case SwPdmFileProperties.Variable:
                    // Variables are read through the cache. A variable whose value reads back as
                    // null is fetched from PDM again on each call, because a null entry counts as
                    // not cached.
                    Object result = null;
                    PdmProperties.TryGetValue("Variable:" + variableName, out result);
                    if (result == null)
                    {
                        result = Connection.ReadVariables(GetEdmFile, new List<string> { variableName })[variableName];
                        PdmProperties["Variable:" + variableName] = result;
                    }
                    return result;
                default:
                    throw new ArgumentException("Unkown property for evaluation: " + field);
            }
        }

        /// <summary>
        /// Compares the values evaluated for the PDM direction with the PDM side. The PDM side is
        /// the cached properties when any exist, otherwise a fresh read of each configured field.
        /// </summary>
        public virtual Dictionary<string, object> ChangedValuesToPlm
        {
            get
            {
                var actualSwPdmValues = ValuesToSwPdm(EpdmFieldDirection.ToPlm); //the actual values from SW
                var currentSwPdmValues = PdmProperties.Count > 0 ? PdmProperties : CurrentSwPdmValues(Config.ToSwPdmFiltered(EpdmFieldDirection.ToPlm)); //the values current in Pdm
                return StringUtil.CompareDictionaries(actualSwPdmValues, currentSwPdmValues);
            }
        }

        /// <summary>
        /// Non-virtual files always report changes. Virtual files report changes only when field
        /// values or the PDM and CAD reference lists differ.
        /// </summary>
        public virtual bool HasChangesToPlm
        {
            get
            {
                var diffCadReferences = new FileReferenceDiffList(PdmReferences, CadReferences);
                return ChangedValuesToPlm.Count > 0 || diffCadReferences.Changed || !IsVirtual;
            }
        }

        /// <summary>
        /// Each configured field name serves both as the result key and as the property code passed
        /// to GetFieldValue.
        /// </summary>
        public virtual Dictionary<string, object> CurrentSwPdmValues(IEnumerable<FieldConfiguration> fieldConfigurations)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (var fieldConfiguration in fieldConfigurations)
            {
                result[fieldConfiguration.Name] = GetFieldValue(fieldConfiguration.Name);
            }
            return result;
        }

        /// <summary>
        /// Resolved once from the connection's file configurations. A null configuration name, or a
        /// lookup that yields null, raises IntegrationException.
        /// </summary>
        public EpdmFileConfiguration Config
        {
            get
            {
                if (_config == null)
                {
                    if (_configName == null)
                    {
                        throw new IntegrationException("Epdm: no configuration name for this file: " + ToString());
                    }
                    _config = Connection.Config.Files[_configName];
                    if (_config == null)
                    {
                        throw new IntegrationException("Epdm: wrong configuration name for file: " + _configName);
                    }
                }
                return _config;
            }
        }

        /// <summary>
        /// A linked file without a parent gets a "Default" folder model built from its first vault
        /// folder, and that model is kept for later calls.
        /// </summary>
        public FolderModel Parent
        {
            get
            {
                if (parent == null && IsLinked)
                {
                    parent = new FolderModel(Connection, "Default");
                    parent.SetEdmFolder = Connection.GetFirstFolder(_edmFile);
                }
                return parent;
            }
            set { parent = value; }
        }

        /// <summary>
        /// The base returns null, so name searches and the EDA fallback in FileNameOrDefault take
        /// effect only when a derived class supplies a name.
        /// </summary>
        public virtual string DefaultFileNameFromEda
        {
            get { return null; }
        }

        public Dictionary<string, object> ValuesToSwPdm(EpdmFieldDirection direction)
        {
            return EvaluateFields(Config.ToSwPdmFiltered(direction));
        }

        public Dictionary<string, object> ValuesFromSwPdm(EpdmFieldDirection direction)
        {
            return EvaluateFields(Config.FromSwPdmFiltered(direction));
        }

        /// <summary>
        /// The file is exposed as "FILE". Entries from a project folder parent are added only for
        /// keys not already present, so the base entries and "FILE" take precedence.
        /// </summary>
        public override Dictionary<string, object> RuleContext()
        {
            var context = base.RuleContext();
            context["FILE"] = this;
            var folder = parent as ProjectFolderModel;
            if (folder != null)
            {
                foreach (KeyValuePair<string, object> entry in folder.RuleContext())
                {
                    if (!context.ContainsKey(entry.Key))
                    {
                        context[entry.Key] = entry.Value;
                    }
                }
            }
            return context;
        }

        /// <summary>
        /// Does nothing for an unlinked file. Otherwise the file is shown by its cached ID.
        /// </summary>
        public void Show()
        {
            if (IsLinked)
            {
                Connection.ShowFile(file_id);
            }
        }

        /// <summary>
        /// The short form adds the linked file name to the ID and state. The full form below omits
        /// it.
        /// </summary>
        protected override string ToStringShort()
        {
            return string.Format("FileId: {0}, State: {1}, FileName {2}", file_id, State, FileName);
        }

        protected override string ToStringFull()
        {
            return string.Format("FileId: {0}, State: {1}", file_id, State);
        }
    }
}
