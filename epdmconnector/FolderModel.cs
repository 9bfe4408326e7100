using EPDM.Interop.epdm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace epdmconnector
{
    /// <summary>
    /// Stores information about folder and contents
    /// </summary>
    public class FolderModel : EpdmModelBase, IFieldValueGetter, IHasPdmConfig
    {
        #region Fields
        /// <summary>
        /// Folder object
        /// </summary>
        IEdmFolder5 _folder = null;

        /// <summary>
        /// Folder Id
        /// </summary>
        int _epdmId = 0;
        private readonly string _configName;

        /// <summary>
        /// File models
        /// </summary>
        readonly List<BaseFileModel> _fileModels = new List<BaseFileModel>();

        #endregion

        readonly ILog _logger = LogManager.GetLogger("epdm");

        #region Constructors
        
        /// <summary>
        /// Create StoredFolderModel
        /// </summary>
        /// <param name="connection">EPDM connection</param>
        /// <param name="config">Configuration of the folder</param>
        public FolderModel(IEpdmConnectionManager connection, string config = "Default") 
            : base(connection)
        {
            _configName = config;
            // The indexer throws for an unknown configuration name, so a model cannot be built for
            // a name the configuration lacks.
            Config = SWPDMConfigManager.EpdmConfig().Folders[config];            
        }
        #endregion

        protected override string ToStringShort()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"FolderModel: {_configName}: FolderId: {_epdmId}, FolderName: {_folder?.Name}");
            sb.AppendLine($"  FileModels: {_fileModels.Count}");
            return sb.ToString();
        }
        protected override string ToStringFull()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"FolderModel: {_configName}: FolderId: {_epdmId}, Name: {Name}");
            sb.AppendLine($"  FileModels: {_fileModels.Count}");
            foreach (var fileModel in _fileModels)
            {
                sb.Append("    ");
                sb.AppendLine(fileModel.ToString("F"));
            }
            return sb.ToString();
        }
        #region Parameter evaluation
        /// <summary>
        /// Middleware between generic evaluator and epdmconnector. Used to evaluate object independently from code implementation
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public object GetFieldValue(string field)
        {
            string variablename = null;
            // The field string is split into a property code and, for variables, the variable
            // name, which is returned through the out argument.
            switch (StringUtil.GetPropertyCodeAndVariable<SwPdmFolderProperties>(field, out variablename))
            {
                case SwPdmFolderProperties.Name:
                    return Name;

                case SwPdmFolderProperties.ID:
                    return FolderId;

                case SwPdmFolderProperties.Variable:
                    IEdmFolder5 folder = GetEdmFolder;
                    // Reads from the linked folder object; when the folder is not linked, the
                    // behaviour depends on ReadVariables receiving null.
                    return Connection.ReadVariables(folder, new List<string>() { variablename })[variablename];

                default:
                    throw new ArgumentException("Unkown property for evaluation: " + field);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Object has values, that link it to the PDM (ID or name substitution)
        /// </summary>
        public override bool HasLinkValues
        {
            get
            {
                //according to doc, we need to parse all properties in config. But for now we need to check only Id and Path properties
                return (FolderId != 0 || !string.IsNullOrEmpty(EdaName) || !string.IsNullOrEmpty(Config.FolderPath));
            }
        }

        /// <summary>
        /// Folder link to the PDM
        /// </summary>
        public override bool IsLinked
        {
            get
            {
                return _folder != null;
            }
        }


        /// <summary>
        /// Refresh data from the PDM
        /// </summary>
        public void Refresh()
        {
            if(_folder!=null)
                _folder.Refresh();
        }

        /// <summary>
        /// Get name from the PDM/EDA
        /// </summary>
        public string Name
        {
            get
            {
                if (_folder != null)
                {
                    return _folder.Name;
                }
                else
                {
                   return EdaName;
                }
            }
        }

        /// <summary>
        /// Search folder in PDM
        /// Throws exceptions if PDM state contradicts an EDA data. 
        /// </summary>
        public void SearchInPlm()
        {
            // Runs once: after a search, or once the folder is linked, later calls do nothing
            // until FolderId is reset.
            if (_folder == null && !this.SearchedInPlm)
            {
                if (_epdmId != 0)
                {
                    // Record the id before the lookup; it stays set only if the folder is not
                    // found, and State then reports Removed.
                    WasUnlinked = _epdmId; //Unlink EPDM file

                    //Find folder object
                    SetEdmFolder = (IEdmFolder5)Connection.GetObject(EdmObjectType.EdmObject_Folder, _epdmId); 

                    if (_folder == null)//if not found
                    {
                        _logger.WarnFormat("EPDM: Folder not found by ID: {0}, setting ID to 0", WasUnlinked);
                    }
                    else //found by ID
                    {
                        WasUnlinked = 0;
                        _logger.DebugFormat("EPDM: Folder was found by ID: {0}, LocalPath: {1}", _epdmId, _folder.LocalPath);
                    }
                    // Set after SetEdmFolder, which clears the flag on a miss, so a failed id
                    // lookup still counts as searched.
                    this.SearchedInPlm = true;
                }

                // Lookup by name uses LocalPath, which builds the path from the parent folder and
                // the EDA name.
                if (_epdmId == 0 && !string.IsNullOrEmpty(EdaName))//if identifier is not yet found
                {
                    SetEdmFolder = Connection.GetFolderFromPath(LocalPath);
                    this.SearchedInPlm = true;
                }

                // A configured fixed path is tried last, and only if neither the id nor the name
                // resolved.
                if (_epdmId == 0 && !string.IsNullOrEmpty(Config.FolderPath)) //if identifier is not yet found
                {
                    SetEdmFolder = Connection.GetFolderFromPath(Config.FolderPath);
                    this.SearchedInPlm = true;
                }
            }
        }

        /// <summary>
        /// PDM Identifieer
        /// </summary>
        public int FolderId
        {
            get
            {
                return _epdmId;
            }
            set
            {
                // Changing the id drops the cached folder and the search flag, so the next
                // SearchInPlm looks up the new id.
                this.CleanSearchedInPlm();
                SetEdmFolder = null;
                // Assigned after SetEdmFolder = null, because that setter zeroes _epdmId.
                _epdmId = value;
            }
        }

        /// <summary>
        /// Add file model to the folder. Parent property auto added, no tie automatically added to the parent folder.
        /// </summary>
        /// <param name="fileModel"></param>
        /// <returns></returns>
        public BaseFileModel AddFileModel(BaseFileModel fileModel)
        {
            // Uses reference or Equals identity; the same instance is never added twice, and an
            // existing Parent is never overwritten.
            if (!_fileModels.Contains(fileModel))
            {
                _fileModels.Add(fileModel);
                if (fileModel.Parent == null)
                {
                    fileModel.Parent = this;
                }
            }
            return fileModel;
        }

        string EdaName
        {
            get
            {
                object edaName = null;
                // Evaluates every FullBack field on each read just to get Name; null when the
                // configuration maps no Name field.
                ValuesToSwPdm(EpdmFieldDirection.FullBack).TryGetValue("Name", out edaName);
                return (string)edaName;
            }
        }



        public BaseFileModel GetFile(string fileName)
        {
            // Searches first so that _folder is set when the folder can be resolved.
            this.SearchInPlm();

            IEdmFile5 edmFile = Connection.GetFileInFolder(_folder, fileName);
            if (edmFile == null)
                return null;

            // Pass null as the EDA file: the result is a vault-only model with no EDA counterpart.
            FileModel fm = new FileModel(Connection, this, null);
            fm.SetEdmFile(edmFile);
            return fm;
        }

        /// <summary>
        /// Internal file models
        /// </summary>
        public List<BaseFileModel> FileModels
        {
            get
            {
                return _fileModels;
            }
        }

        /// <summary>
        /// Edm object acquired from PDM API
        /// </summary>
        public IEdmFolder5 GetEdmFolder
        {
            get
            {
                return _folder;
            }
        }

        /// <summary>
        /// Edm object acquired from PDM API
        /// </summary>
        public IEdmFolder5 SetEdmFolder
        {
            set
            {
                _folder = value;
                // The folder object, the id and the searched flag are always set together here,
                // which keeps State consistent.
                if (_folder == null)
                {
                    _epdmId = 0;
                    SearchedInPlm = false;
                }
                else
                {
                    _epdmId = _folder.ID;
                    SearchedInPlm = true;
                }
            }
        }

        #region Path

        /// <summary>
        /// Local path to the folder in a PDM. Ro request value path to full length. Can read c drive through the pdm.
        /// Do not depend on thr ROOT FOLDER. 
        /// </summary>
        public string LocalPath
        {
            get
            {
                if (_folder == null)
                {
                    if (string.IsNullOrEmpty(EdaName))
                        throw new InvalidOperationException("EPDM: LocalPath: Requested folder object has no EdaName, no EdmFolder");
                    // Without a vault folder the path is built from the parent, which for an
                    // unlinked folder is the default root.
                    return System.IO.Path.Combine(this.ParentFolder.LocalPath, EdaName);
                }
                else
                    return _folder.LocalPath;
            }
        }
        #endregion

        #region SetProperties
        /// <summary>
        /// Write variable values to the folder. No operation if values == null.
        /// </summary>
        /// <returns>True if all values were written</returns>
        public bool SetProperties(Dictionary<string, object> values)
        {
            // Null is treated as nothing to write and counts as success.
            if (values == null) return true;

            var epdmValues = new Dictionary<string, object>();

            string fieldname = null;
            foreach (var entry in values)
            {
                var propertyType = StringUtil.GetPropertyCodeAndVariable<SwPdmFolderProperties>(entry.Key, out fieldname);

                switch (propertyType)
                {
                    case SwPdmFolderProperties.Name:
                        // Name and ID come from the vault and cannot be written; any such key
                        // fails the whole call before anything is written.
                        throw new ArgumentException(string.Format("Folder property {0} is Readonly", SwPdmFolderProperties.Name));
                    case SwPdmFolderProperties.ID:
                        throw new ArgumentException(string.Format("Folder property {0} is Readonly", SwPdmFolderProperties.ID));
                    case SwPdmFolderProperties.Variable:
                        epdmValues[fieldname] = entry.Value;
                        break;
                    default:
                        throw new ArgumentException("SwPdm: Folder: Unkown property for evaluation: " + entry.Key);
                }
            }
            if (epdmValues.Count > 0)
            {
                // Needs a linked folder; the folder object is cast to the variable enumerator
                // interface.
                var varEnum = (IEdmEnumeratorVariable5)_folder;
                return this.WriteVariables(varEnum, epdmValues);
            }
            return true;
        }
        #endregion

        /// <summary>
        ///  Configuration link
        /// </summary>
        public EpdmFolderConfiguration Config { get; }

        public virtual System.Collections.Generic.List<string> GetPdmRelatedPropertiesList()
        {
            return this.Config.GetPdmRelatedPropertiesList();
        }

        public void DeleteFolder()
        {
            Connection.DeleteFolder(this);
            // Clearing the link resets the id and the searched flag, so the model reads as New
            // afterwards.
            SetEdmFolder = null;
        }

        public bool IsEmptyFolder()
        {
            return Connection.IsEmptyFolder(this);
        }
        #endregion
        #region Parent
        /// <summary>
        /// Returns neraest parent folder. 
        /// </summary>
        public FolderModel ParentFolder
        {
            get
            {
                if (_folder==null)
                {
                    // An unlinked folder has no real parent, so its parent is the configured
                    // default root, used for building new paths.
                    string path = Config.DefaultRootFolder;
                    FolderModel res = new FolderModel(Connection, "Default");
                    res.SetEdmFolder =  Connection.GetFolderFromPath(path);
                    return res;

                }
                else
                {
                    // Each call builds a new model with the Default configuration, so parent
                    // models are never shared or cached.
                    FolderModel res = new FolderModel(Connection, "Default");
                    res.SetEdmFolder = _folder.ParentFolder;
                    return res;
                }
            }
        }

        public bool HasRightsForIntegration
        {
            get
            {
                // Rights are only checked for a linked folder; an unlinked folder always reports
                // false.
                return IsLinked && Connection.FolderHasRightsForIntegration(this.GetEdmFolder);
            }
        }
        #endregion
        #region Fields

        /// <summary>
        /// Evaluate all fields froom tree node and compose a dictionary.
        /// </summary>
        /// <param name="direction">Field direction</param>
        /// <returns></returns>
        public Dictionary<string, object> ValuesToSwPdm(EpdmFieldDirection direction)
        {
            var fields = Config.ToSwPdmFiltered(direction);
            return EvaluateFields(fields);
        }

        /// <summary>
        ///  Evaluate all values from SWPDM objects
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public Dictionary<string, object> ValuesFromSwPdm(EpdmFieldDirection direction)
        {
            var fields = Config.FromSwPdmFiltered(direction);
            return EvaluateFields(fields);
        }
        #endregion

        #region Parameters evaluation
        /// <summary>
        /// Get rules context evaluator
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> RuleContext()
        {
            var rules = base.RuleContext();
            rules["FOLDER"] = this;
            return rules;
        }
        #endregion

        #region Control&Operate

        /// <summary>
        /// Show the folder in Windows
        /// </summary>
        public void Show()
        {
            if (IsLinked)
                Connection.ShowFolder(this._epdmId);
        }

        /// <summary>
        /// core code!!! Match all file models with PDM. Throws exceptions if incorrect links are detected.
        /// </summary>
        /// <returns></returns>
        public void SearchAllInPlm()
        {
            SearchInPlm();
            //search for files
            if (IsLinked)
            {
                // Files are matched only when the folder resolved; if not, file models keep their
                // current state.
                Connection.SearchFilesInVault(FileModels, _epdmId);
            }
        }

        /// <summary>
        /// Queiries user to select a folder in the PDM
        /// </summary>
        /// <exception cref="UserAbortedException">The user is recomended to abort the operation if exception is thrown</exception>
        public void SelectInteractively(string message)
        {
            _logger.Debug(string.Format("Folder: Selecting interactively for {0}, config {1}", message, Config));
            //Move folder reference point to the Default root folder
            string startPath = Config.DefaultRootFolder;

            // Start browsing from the linked folder if there is one, otherwise from the default
            // root.
            if (this.GetEdmFolder != null)
                startPath = this.GetEdmFolder.LocalPath;

            var selectedFolder = Connection.SelectFolder(startPath, ResourceHelper.GetResourceString("SelectFolderPrompt", message));
            // A null selection means the dialog was cancelled, and it is turned into an abort that
            // leaves the current link untouched.
            if (selectedFolder == null)
                throw new UserAbortedException();
            SetEdmFolder = selectedFolder;
        }
        #endregion

        #region Selection
        public void SelectFileInteractively(FileModel projectContainerModel)
        {
            IEdmFolder5 folder = null;
            // The filter uses the container's EDA extension, so the model must have an EDA file.
            var file = Connection.SelectFile($"*.{projectContainerModel.EdaFile.Extension}", out folder);
            if (file != null)
            {

                projectContainerModel.SetEdmFile(file);
                // The folder is only changed when a file was picked; a cancel leaves the current
                // link untouched.
                SetEdmFolder = folder;
            }
        }

        /// <summary>
        /// Get first file model in folder with requested name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public BaseFileModel GetModelByName(string fileName)
        {
            return this.FileModels.FirstOrDefault(m => m.FileName == fileName);
        }
        #endregion

        #region Creation
        public string NameForCreation(Dictionary<string, object> values)
        {
            string fullName;
            object edaName = null;
            // Name is removed from the caller's dictionary so it is not written later as a folder
            // variable.
            values?.TryGetValue("Name", out edaName);
            values?.Remove("Name");

            // A blank supplied name falls back to the configured name rule.
            if (edaName == null || string.IsNullOrWhiteSpace(((System.String)edaName)))
            {
                string name_rule = Config.NameRule;
                _logger.Debug("CreateFolder: Evaluting name for new folder from " + name_rule);
                fullName = StringUtil.MakeValidFileName(
                    new RuleEvaluator(this.RuleContext()).EvaluateRule(name_rule));
            }
            else
            {
                fullName = (string)edaName;
            }

            // Fallback order: supplied name, then name rule, then the fixed configured path, then
            // a fixed placeholder, so the result is never blank.
            if (string.IsNullOrWhiteSpace(fullName) && !string.IsNullOrWhiteSpace(Config.FolderPath))
            {
                fullName = Config.FolderPath;
            }
            if (string.IsNullOrWhiteSpace(fullName))
            {
                fullName = "UNSPECIFIEDFILE.RULE.FOR.FOLDER.NAME";
            }
            fullName = fullName.MakeValidPathName();
            return fullName;

        }
        #endregion
    }
}
