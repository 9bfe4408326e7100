/*
 * Declares the contract for working with a document vault through the EPDM interop API:
 * connecting, browsing folders and files, check-in and check-out, dictionaries, workflow
 * transitions, BOM and file-reference reading, and user prompts. Members take either the program's
 * own models (FolderModel, BaseFileModel) or raw interop objects (IEdmFile5, IEdmFolder5), so
 * callers can move between the two. Nullable annotations are on, so any member returning a type
 * marked with ? may give back null and callers must check for it.
 */
#nullable enable
using EPDM.Interop.epdm;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Configs.Sections;
using SW.Common.FileReferences;
using System.Collections.Generic;

namespace epdmconnector
{
    public interface IEpdmConnectionManager
    {
        EpdmConfigurationSection Config { get; }

        bool Connected { get; }
        bool Interactive { get; set; }
        UserInteractionProvider? UserInteractionProvider { get; set; }

        /// <summary>
        /// With no argument, loggedInOnly is false.
        /// </summary>
        List<string> GetVaultsList(bool loggedInOnly = false);
        List<string> GetVaultVariablesList();
        List<string> GetVaultSerialsGeneratorsList();

        string RootFolderPath { get; }
        /// <summary>
        /// vaultName may be omitted or passed as null.
        /// </summary>
        void Connect(string? vaultName = null);
        string? GetVaultName();
        FolderModel SearchFolderByName(string name);
        /// <summary>
        /// By default parentFolderId is -1, subfolders are not searched and properties are
        /// refreshed. Nothing is returned, so any result reaches the caller only through side
        /// effects such as changes to the passed models.
        /// </summary>
        void SearchFilesInVault(List<BaseFileModel> fileModelsToSearch, int parentFolderId = -1, bool searchInSubfolders = false,
            bool refreshProperties = true);
        void RefreshFilesPropertiesFromPDM(List<BaseFileModel> fileModelsToSearch, List<string> properties);
        void AddItemsToFolder(FolderModel rootFolder);
        void CheckinFolder(FolderModel folder);
        void CheckoutFiles(List<BaseFileModel> fileModels);
        void UndoFilesCheckout(List<BaseFileModel> fileModels);
        void CheckoutFile(BaseFileModel fileModel);
        void UndoFileCheckout(BaseFileModel fileModel);
        /// <summary>
        /// values is optional and nullable and defaults to null; interactive defaults to false.
        /// </summary>
        void CreateFolder(FolderModel folderModel, Dictionary<string, object?>? values = null, bool interactive = false);
        void DeleteFolder(FolderModel folderModel);
        bool IsEmptyFolder(FolderModel folderModel);
        string GenerateSerialNumber(string newSerialNumber);
        IEdmObject5? GetObject(EdmObjectType type, int objectId);
        List<IEdmVersion8> GetFileVersions(IEdmFile5 file);
        IEdmFile5? GetFileFromPath(string localPath);
        IEdmFolder5? GetFolderFromPath(string localPath);
        void ShowFolder(int epdmId);
        void ShowFile(int epdmId);
        void ShowSearchDialog(int parentHwnd = 0);
        /// <summary>
        /// createNew defaults to true; the result is nullable, so a call can yield no dictionary.
        /// </summary>
        IEdmDictionary5? GetOrCreateDictionary(string dictionaryName, bool createNew = true);
        Dictionary<string, string> ReadDictionary(IEdmDictionary5 dictionary);
        void SetDictionaryString(IEdmDictionary5 dictionary, string key, string value);
        string? GetDictionaryString(IEdmDictionary5 dictionary, string key);
        void DeleteDictionary(string dictionaryName);
        /// <summary>
        /// transitions is passed by ref so the method can replace the caller's array; the returned
        /// nullable batch object is the input PerformWorkflowTransition takes, so a null result
        /// leaves nothing to transition.
        /// </summary>
        IEdmBatchChangeState4? GetAvailableWorkflowTransitions(List<BaseFileModel> fileModels, ref EdmChangeStateTransitionInfo[] transitions);
        bool PerformWorkflowTransition(IEdmBatchChangeState4 batchChangeState, string newState);
        /// <summary>
        /// The card's size comes back through the two out parameters; hWndParent, xPos and yPos set
        /// where it is shown.
        /// </summary>
        IEdmCardView63 CreateDatacardView(IEdmFolder10 datacardFolder, int fileId, int hWndParent, bool allowEdit, int xPos, int yPos, out int cardWidth,
            out int cardHeight);
        IEdmFolder5 CreateSubFolder(FolderModel folderModel, string subFolder);
        IEdmFolder5? GetFirstFolder(IEdmFile5 edmFile);
        IEdmFolder5 SelectFolder(object defaultFolderPath, string message);
        /// <summary>
        /// parentFolder is an out parameter whose type allows null.
        /// </summary>
        IEdmFile5 SelectFile(string extension, out IEdmFolder5? parentFolder);
        /// <summary>
        /// arbitraryReferences is optional and may be null.
        /// </summary>
        BomBase ReadBom(IEdmFile5 edmFile, EpdmBomConfiguration bomConfig, FileReferenceList? arbitraryReferences = null);
        /// <summary>
        /// fileConfig and fileVersion have defaults, with fileVersion at 0; nothing is returned, so
        /// results reach the caller only through fileReferenceList or other side effects.
        /// </summary>
        void ReadPDMFileReferencesWithVersions(FileReferenceList fileReferenceList, IEdmFile5 edmFile, string fileConfig = "", int fileVersion = 0);
        void ReadPDMFileReferences(FileReferenceList fileReferenceList, IEdmFile5 edmFile, string fileConfig = "");
        void UpdateFileReferences(IEdmFile5 rootFile, FileReferenceDiffList diffList);
        void WriteBomDiff(IEdmFile5 edmFile, BomDiffBase bom, EpdmBomConfiguration bomConfig);
        IEdmFile5? SearchFileByName(string fileName);
        Dictionary<string, object?> ReadVariables(IEdmObject5 file, IEnumerable<string> names);
        IEdmFile5? GetFileInFolder(IEdmFolder5 folder, string name);
        void ErrorMsgBox(string message);
        /// <summary>
        /// Button texts are optional and default to null; this form answers with a bool.
        /// </summary>
        bool OkCancelMsgBox(string message, string okBtnText = null, string cancelBtnText = null);
        /// <summary>
        /// The three-button form returns a UserChoice instead of a bool.
        /// </summary>
        UserChoice YesNoCancelMsgBox(string message, string yesBtnText = null, string noBtnText = null, string cancelBtnText = null);
        bool FolderHasRightsForIntegration(IEdmFolder5 folder);
        IEdmUser10 GetCurrentUser();
        string GetVaultNameFromPath(string path);
    }
}
