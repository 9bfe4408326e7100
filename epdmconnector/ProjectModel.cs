using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;
using SW.Common;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Interfaces;
using SW.Common.Logger;
using SW.Common.Helpers;
using SW.Common.Enums;


namespace epdmconnector
{
    /// <summary>
    /// Provides SW-objects to EPDM link. Uses SWPDMContainerManager and PDMConnectionManager
    /// </summary>
    public class ProjectModel
    {
        #region Actions

        internal IEpdmConnectionManager Connection;
        private readonly SweDesignModel _design;
        readonly ILog _logger = LogManager.GetLogger("project");

        public Dictionary<string, object> ModelProperties { get; set; } = new Dictionary<string, object>();

        #region Instance management
        /// <summary>
        /// Creates bew project model
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="designModel"></param>
        public ProjectModel(IEpdmConnectionManager connection, SweDesignModel designModel)
        {
            this.Connection = connection;
            this._design = designModel;
            // The root folder always uses the SWEProject configuration.
            RootFolder = new ProjectFolderModel(connection, designModel, "SWEProject");
            

        }

        #endregion
        #endregion
        

        public IEnumerable<FileModel> FileModels
        {
            get
            {
                return RootFolder.FileModels.OfType<FileModel>();
            }
        }

        public IEnumerable<BomHeaderFileModel> BomHeaderModels
        {
            get
            {
                return RootFolder.FileModels.OfType<BomHeaderFileModel>();
            }
        }

        

        #region Properties
        #region Root folder
        /// <summary>
        /// Get RootFolder model
        /// </summary>
        /// <value></value>
        public ProjectFolderModel RootFolder { get; }
        #endregion
        #endregion

        #region Operations
        #region Create
        #region API

        /// <summary>
        /// Creates new project in the EPDM vault
        /// </summary>
        public void CreateInEpdm(bool interactive)
        {
            if (!RootFolder.IsLinked)
            {
                CreateProjectFolder(interactive);
            }
            // Set before adding items so the connection knows whether it may prompt.
            Connection.Interactive = interactive;
            try
            {
                Connection.AddItemsToFolder(RootFolder);
            }
            catch (UserAbortedException)
            {
                // On abort the folder is removed only if it is still empty, so files already added
                // in the vault are never deleted with it.
                if (RootFolder.IsEmptyFolder())
                {
                    RootFolder.DeleteFolder();
                    // The design metadata is cleared together with the folder so it does not point
                    // at a deleted folder id.
                    _design.ClearMetadata();
                }
                // The abort is always passed on after cleanup.
                throw;
            }
            
        }
        #endregion
        #endregion
        #region Update
        #region API

        /// <summary>
        /// Save all files wuthin folder and put new values form EDA to PDM
        /// </summary>
        /// <param name="interactive"></param>
        public void PublishToEpdm(bool interactive)
        {
            //Update method
            _logger.Debug($"Publishing to epdm: ${this}");
            if (!RootFolder.IsLinked)
            {
                _logger.Debug($"RootFolder is not linked - nothing to publish");
                return;
            }
            
            // Folder variables are written before the check-in, so the check-in includes them.
            RootFolder.SetProperties(RootFolder.ValuesToSwPdm(EpdmFieldDirection.FullIn));

            Connection.Interactive = interactive;
            this.Connection.CheckinFolder(RootFolder);
        }

        /// <summary>
        /// Queries for the path and name and create project folder in the EPDM
        /// </summary>
        /// <param name="interactive">Allow user interaction</param>
        public void CreateProjectFolder(bool interactive)
        {
            // When the design is set to use the default root, the folder is created without
            // prompting even for interactive calls.
            interactive = interactive && !_design.Config.General.UseDefaultRootFolder;
            Connection.CreateFolder(RootFolder, RootFolder.ValuesToSwPdm(EpdmFieldDirection.Create), interactive);
        }
        #endregion
        #endregion
        #region Model object management
        #region Links object
        /// <summary>
        /// Link the root folder with the EPDM
        /// </summary>
        /// <param name="folderId">Folder ID</param>
        public void LinkEdaRootFolder(int folderId = 0)
        {
            RootFolder.FolderId = folderId;
        }

        /// <summary>
        /// Add BOM header to the folder
        /// </summary>
        /// <param name="bomHeader">BOM header to be linked to folder and written to the vault when neccessary</param>
        public void LinkEdaBomHeader(EdaBomHeaderModel bomHeader)
        {

            // A null header is passed through; the model constructor must then handle a null
            // header.
            var fileModel = new BomHeaderFileModel(Connection, RootFolder, bomHeader, bomHeader?.PlmConfig);
            if (GlobalConst.PROCESS_3D_LOCATIONS)
            {

                if (!string.IsNullOrWhiteSpace(bomHeader?.Assembly3DPath))
                {
                    fileModel.AddCadReferenceToFile(bomHeader.Assembly3DPath);
                }
            }

            RootFolder.AddFileModel(fileModel);
        }

        /// <summary>
        /// Link projet design model with folder
        /// </summary>
        /// <param name="tewzipModel"></param>
        /// <returns></returns>
        public BaseFileModel LinkProjectDesignModel(EdaBaseFileModel tewzipModel)
        {
            var prjModel = new ProjectContainerFileModel(Connection, RootFolder, tewzipModel, tewzipModel?.PlmConfig);
            if (tewzipModel is TewzipModel tewzip)
            {
                if (!string.IsNullOrWhiteSpace(tewzip.Assembly3DPath))
                {
                    prjModel.AddCadReferenceToFile(tewzip.Assembly3DPath);
                }
            }

            return RootFolder.AddFileModel(prjModel);
        }


        /// <summary>
        /// Link given file in EDA with the projet folder
        /// </summary>
        public BaseFileModel LinkEdaFileModel(EdaBaseFileModel edaFileModel)
        {
            return RootFolder.AddFileModel(
                new FileModel(Connection, RootFolder, edaFileModel, edaFileModel?.PlmConfig)
                );
        }

        /// <summary>
        /// Link project pdf with PDM folder
        /// </summary>
        /// <param name="pdfModel"></param>
        public BaseFileModel LinkPdfFileModel(PdfModel pdfModel)
        {
            return RootFolder.AddFileModel(new PdfFileModel(Connection, RootFolder, pdfModel, pdfModel?.PlmConfig));
        }

        #endregion



        /// <summary>
        /// Check file references of the file
        /// </summary>
        public FileReferenceList CheckProjectFileReferences()
        {
            var file = this.ProjectContainerModel;
            // With no vault file for the container there is nothing to check, and null is returned
            // instead of an empty list.
            if (file.GetEdmFile == null)
            {
                return null;
            }
            return file.ValidateProjectFilesReferences();
        }

        #endregion

        /// <summary>
        /// Returns all metadata
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "RootFolder: " + RootFolder?.ToString();
        }

        /// <summary>
        /// Check if MetadataId(ECAD) is duplicated or not
        /// </summary>
        /// <returns>true - duplicated, false - not duplicated</returns>
        public bool isECADDuplicatedProject()
        {
            // MetadataProjectId = 0 - No.1 case
            // MetadataProjectId > 0 && != ProjectId - No.2 case  
            return _design.MetadataProjectId > 0 && (_design.MetadataProjectId != _design.ProjectId);
        }

        /// <summary>
        /// Check if file id(PDM) is duplicated or not 
        /// </summary>
        /// <returns></returns>
        public bool isPDMDuplicatedProject()
        {
            //if it doesn't have an archive (new project - true)
            //if it has an archive => do file id and migrated file id match? 
            //return true if they don't match - false if they do            
            return _design?.Tewzip?.EpdmFileId > 0
                ? _design?.Tewzip?.EpdmFileId != ProjectContainerModel?.FileId
                : false;
        }
        #region Link Unlink
        /// <summary>
        /// Set link to null, clean metadata in DB
        /// </summary>
        public void UnlinkFromPlm()
        {
            //Update method
            _logger.Info("Unlinking Project from PDM. Removing stored metadata");
            _design.ClearMetadata();
        }

        /// <summary>
        /// Search for the project in PDM folder structure and link the objecs
        /// </summary>
        public void LinkWithPlm()
        {
            RootFolder.SearchAllInPlm();
        }


        /// <summary>
        /// Save links to the folder, files and erase shadow copy
        /// </summary>
        public void SaveProjectMetadata()
        {
            _logger.Debug("Saving project metadata");
            _design.EpdmFileId = RootFolder.FolderId;
            // Storing the current project id is what isECADDuplicatedProject later compares
            // against to detect copies.
            _design.MetadataProjectId = _design.ProjectId;
            _design.MetadataVaultName = Connection.GetVaultName();
            _design.MetadataSWEDatabase = _design.SweImplementation.GetSettingValue(SsaSettingCode.CR_LOCALDSINST);
            foreach (FileModel filemodel in FileModels)
            {
                //Save metadata onmost derived object
                if (filemodel.EdaFile != null)
                {
                    // FileVersion is saved as the expected version; DisconnectedFiles compares it
                    // with the vault's current version.
                    filemodel.EdaFile.EpdmFileId = filemodel.FileId;
                    filemodel.EdaFile.EpdmFileVersion = filemodel.FileVersion;
                    _logger.Debug($"Saving metadata for file '{filemodel.LocalPath}' with ID={filemodel.FileId} and ExpectedVersion={filemodel.EdaFile.EpdmFileVersion}");
                }
            }

            foreach (BomHeaderFileModel filemodel in BomHeaderModels)
            {
                //Save metadata onmost derived object
                if (filemodel.EdaBomHeader != null)
                {
                    filemodel.EdaBomHeader.EpdmFileId = filemodel.FileId;
                    filemodel.EdaBomHeader.EpdmFileVersion = filemodel.FileVersion;
                    _logger.Debug($"Saving metadata for BOM header '{filemodel.LocalPath}' with ID={filemodel.FileId} and ExpectedVersion={filemodel.EdaBomHeader.EpdmFileVersion}");
                }
            }
            _design.SaveMetadata();
        }


        /// <summary>
        /// Save all properties from PDM
        /// </summary>
        public void SaveToDesign()
        {
            // Metadata is saved first so the folder id on the design is current before properties
            // are read back.
            SaveProjectMetadata();
            UpdateDesignAttributesFromProjectFolder();
            UpdateFilesAttributes();
        }

        private void UpdateFilesAttributes()
        {
            _logger.Debug("Update SWE files properties from PDM ");
            foreach (FileModel file in FileModels)
            {
                // Only linked real SWE files are updated; other file kinds and unlinked files keep
                // their values.
                if (file.EdaFile is epdmconnector.Swe.SWERealFileModel && file.IsLinked)
                {
                    var sweFile = file.EdaFile as epdmconnector.Swe.SWERealFileModel;
                    _logger.Debug("Updating properties of SWE file " + sweFile.FilePath);
                    sweFile.UpdateFileProperties(
                        file.ValuesFromSwPdm(EpdmFieldDirection.FullIn)
                         );

                }
            }
        }

        /// <summary>
        /// Save changes in PDM into Design
        /// </summary>
        public void UpdateDesignAttributesFromProjectFolder()
        {
            _design.EpdmFileId = RootFolder.FolderId;
            _design.SaveMetadata();

            _logger.Debug("Updating SWE project properties from PDM");
            _design.SetProperties(RootFolder.ValuesFromSwPdm(EpdmFieldDirection.FullIn));
            _design.Save();
        }
        #endregion
        #region Getters

        #region Tewzip
        /// <summary>
        /// Container file model is single in the project
        /// </summary>
        public ProjectContainerFileModel ProjectContainerModel
        {
            get
            {
                // Only the first container is used; ResetFileModelsState keeps just that one.
                return this.FileModels.Where(f=> f is ProjectContainerFileModel).FirstOrDefault() as ProjectContainerFileModel;
            }
        }
        #endregion

        /// <summary>
        /// Files on disk are different from files in EPDM
        /// The file check in status can be different from the file local
        /// AT THE MOEMNT THIS IS OBLY CHECKED ON IMPORT
        /// </summary>
        public System.Collections.IEnumerable DisconnectedFiles {
            get
            {
                return FileModels.Where(
                        f => f.EdaFile != null 
                        && f.IsLinked
                        && !(f.EdaFile.EpdmFileVersion == f.GetEdmFile.CurrentVersion)
                );
            }
        }
        #endregion
        #region Setters

        #region Files

        /// <summary>
        /// Set physical file for container file
        /// </summary>
        /// <param name="path"></param>
        public void SetContainerFile(string path)
        {
            var file = Connection.GetFileFromPath(path);
            if (file == null)
                throw new IntegrationException($"Looks like tewzip file {path} do not belong to the vault {Connection.GetVaultName()}");

            ProjectContainerModel.SetEdmFile(file);
            // The root becomes the container's first vault folder; a file shared into several
            // folders links to whichever comes first.
            RootFolder.SetEdmFolder = Connection.GetFirstFolder(file);

        }


        /// <summary>
        /// Get file from PDM
        /// </summary>
        /// <returns></returns>
        public bool SelectContainerInPlm()
        {
            RootFolder.SelectFileInteractively(ProjectContainerModel);
            return ProjectContainerModel.IsLinked;
        }

        /// <summary>
        /// Removes all file models from current instance, to use with updateModel method. 
        /// </summary>
        /// <param name="preserveProjectContainer">Preserve tewzip object</param>
        public void ResetFileModelsState(bool preserveProjectContainer = true)
        {
            // Read before clearing, because the getter looks in the list being cleared; a null
            // container is added back as null.
            var storedContainer = ProjectContainerModel;
            RootFolder.FileModels.Clear();
            if (preserveProjectContainer)
                RootFolder.AddFileModel(storedContainer);
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Load project data from archive
        /// </summary>
        /// <param name="design"></param>
        /// <param name="pathToArchive"></param>
        public void RestoreDesignFromArchive(SweDesignModel design, string pathToArchive, bool overwriteConfirmation=true)
        {
            _logger.Debug("Extracting container to design from path " + pathToArchive);
            string projectName = EvaluateProjectName();
            int existedProjectId = design.Exists(projectName);

            // FIX #8295 - Duplicate Project with Name of Project & same ID
            if (existedProjectId > 0 && design.ProjectId > 0 && design.Name.Equals(projectName) && existedProjectId != design.ProjectId)
            {   
                existedProjectId = design.ProjectId;
            }

            bool isLoadArchive = true;
            if (existedProjectId>0 && overwriteConfirmation)
            {
                var msg = ResourceHelper.GetResourceString("OpenOverwriteExistingProject", projectName);
                var btnDelOverWrite = ResourceHelper.GetResourceString("Delete");
                var btnNewDesign = ResourceHelper.GetResourceString("New");
                var ans = Connection.YesNoCancelMsgBox(msg, btnDelOverWrite, btnNewDesign);

                switch (ans)
                {
                    // Cancel keeps the existing project and aborts; No ("New") loads as a new design
                    // without removing; Yes ("Delete") removes the old one first.
                    case UserChoice.Cancel:
                        {
                            _logger.Debug($"RestoreDesignFromArchive: User decided to keep project untouched in SWE.");
                            throw new UserAbortedException();
                        }
                    case UserChoice.No:
                        {
                            isLoadArchive = false;
                            break;
                        }
                }
            }

            if (isLoadArchive && existedProjectId>0)
            {
                // Removing runs for a confirmed overwrite and also whenever confirmation is turned
                // off.
                design.RemoveDesign(existedProjectId);
            }

            // Clears file models but keeps the container, which is needed below to find the vault
            // folder.
            ResetFileModelsState();
            design.RestoreProject(projectName, pathToArchive);

            int folderId = design.EpdmFileId;
            _logger.Debug($"Project's parent folder from metadata is {folderId}");
            _logger.Debug("Checking that Project's parent folder from metadata corresponds to real folder where tewzip if located");

            IEdmFile5 containerFile = ProjectContainerModel.EdmFile;
            IEdmFolder5 metadataFolder = null;
            bool useContainerFolder = false;
            if (folderId == 0)
            {
                useContainerFolder = true;
            }
            else
            {
                metadataFolder = Connection.GetObject(EdmObjectType.EdmObject_Folder, folderId) as IEdmFolder5;
                // The stored folder is trusted only when the archive really lies under it;
                // otherwise the folder holding the archive is used.
                if (metadataFolder == null || !IsFileUnderFolder(containerFile, metadataFolder))
                {
                    useContainerFolder = true;
                }
            }

            IEdmFolder5 projectFolder = null;
            if (useContainerFolder)
            {
                projectFolder = Connection.GetFirstFolder(containerFile);
                if (projectFolder == null)
                {
                    _logger.Debug("Project archive file parent folder do not exists in the vault. Unlinking");
                    UnlinkFromPlm();
                    // With no vault folder for the archive, the metadata is cleared and RootFolder
                    // is left as it was.
                    return;
                }
            }
            else
            {
                projectFolder = metadataFolder;
            }

            if (projectFolder != null)
            {
                RootFolder.SetEdmFolder = projectFolder;
            }
        }

        /// <summary>
        /// Check whether the file is located under the folder
        /// </summary>
        /// <param name="file"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool IsFileUnderFolder(IEdmFile5 file, IEdmFolder5 folder)
        {
            if (file == null || folder == null)
            {
                return false;
            }

            IEdmPos5 position = file.GetFirstFolderPosition();
            IEdmFolder5 firstFolder = file.GetNextFolder(position);
            // Uses the first folder the file is in; a file shared into several folders is checked
            // against that one path only.
            string filePath = file.GetLocalPath(firstFolder.ID);
            // The trailing separator stops a sibling with a longer name, like Proj2 for Proj, from
            // matching; the comparison ignores case.
            string folderPath = folder.LocalPath + "\\";
            _logger.Debug("Checking if file " + filePath + " located under folder " + folderPath);
            bool result = filePath.StartsWith(folderPath, true, CultureInfo.InvariantCulture);
            _logger.Debug($"Result is {result}");
            return result;
        }

        /// <summary>
        /// Evalcuate project name
        /// </summary>
        /// <returns></returns>
        public string EvaluateProjectName()
        {
            var evaluator = new RuleEvaluator(new Dictionary<string, object>()
                                                    {
                                                        {"FOLDER", RootFolder},
                                                        {"SWPDM", Connection},
                                                        {"PROJECTCONTAINER", ProjectContainerModel}
                                                    });

            string name = null;
            var from = RootFolder.Config.FromSwPdm["Name"]?.Value;

            // The Name mapping must exist; if it evaluates to blank, the container's file name is
            // used.
            name = evaluator.EvaluateRule(from);
            _logger.Debug("Evaluated design name: '" + name + "'");
            if (string.IsNullOrWhiteSpace(name))
            {
                name = ProjectContainerModel.FileNameWithoutExtension;
                _logger.Debug("Evaluated empty, using filename " + name);
            }
            return name;
        }


        #region PDMFields
        public int PDMVersion
        {
            get { return _design.PDMVersion; }
            set { _design.PDMVersion = value; }
        }

        public string PDMUser
        {
            get { return _design.PDMUser; }
            set { _design.PDMUser = value; }
        }

        public bool ReadOnlyMode
        {
            get { return _design.ReadOnlyMode; }
            set { _design.ReadOnlyMode = value; }
        }
        #endregion
    }
}
