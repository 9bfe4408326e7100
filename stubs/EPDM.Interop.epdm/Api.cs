// Stand-in for the PDM vault's API (EPDM.Interop.epdm): the interfaces, structs and enums its callers use.
using System;

namespace EPDM.Interop.epdm
{
    public enum EdmObjectType { EdmObject_File = 1, EdmObject_Folder = 2, EdmObject_BOM = 3 }
    public enum EdmUtility { EdmUtil_BatchAdd = 1, EdmUtil_BatchGet, EdmUtil_BatchUnlock, EdmUtil_BatchChangeState, EdmUtil_BatchList, EdmUtil_SerNoGen }
    public enum EdmRefItemType { EdmRefItem_File = 1 }
    public enum EdmRefItemProperty { EdmRefItem_PathName = 1, EdmRefItem_ExtName, EdmRefItem_Selected, EdmRefItem_CanUndoFlag, EdmRefItem_Unused625 }
    public enum EdmGetCmdFlags { Egcf_Lock = 2 }
    public enum EdmCardViewUpdateType { EdmCardViewUpdate_AllowEdit = 1 }
    public enum EdmMBoxType { EdmMbt_OK = 0 }
    public enum EdmMBoxResult { EdmMbr_OK = 1 }
    public enum EdmAddCmdResFlags { EdmAddCmdRes_Skip = 1, EdmAddCmdRes_Overwrite = 2 }
    public enum EdmUnlockOpReply { EdmUnlockReply_Retry = 1, EdmUnlockReply_Abort = 2 }
    public enum EdmUnlockOpMsg { EdmUnlockOp_LockedByOtherUser = 1, EdmUnlockOp_LocalFileMissing }
    /// <summary>
    /// These two enums have no members in this stub, unlike the library, which defines named
    /// values; only the default 0 or a cast number can be passed.
    /// </summary>
    public enum EdmUnlockEvent { }
    public enum EdmUnlockEventMsg { }
    public enum EdmProgressType { EdmProgress_Files = 1 }
    public enum EdmCmdType { EdmCmd_Menu = 1 }
    public enum EdmBomFlag { EdmBf_ShowSelected = 1 }
    public enum EdmBomColumnType { EdmBomCol_Quantity = 1 }

    public struct EdmSelItem { public int mlDocID; public int mlProjID; }
    public struct EdmFileInfo { public int mlArg; public int mhResult; public int mlFileID; public string mbsPath; }
    public struct EdmObjectInfo { public EdmObjectType meType; public object moObjectID; public int mhResult; public IEdmObject5 mpoObject; }
    public struct EdmViewInfo { public string mbsVaultName; public string mbsPath; }
    public struct EdmBomInfo { public string mbsBomName; public int mlBomID; }
    public struct EdmListCol { public string mbsCaption; }
    public struct EdmListFile { public int mlParam; public int mlFileID; public object moColumnData; }
    /// <summary>
    /// EdmCmdData keeps only a few of the library struct's fields; for example, mbsStrData1 and
    /// mlObjectID2 are not present here, so code using them does not build against this stub.
    /// </summary>
    public struct EdmCmdData { public int mlObjectID1; public int mlLongData1; public int mlLongData2; public string mbsStrData2; }
    /// <summary>
    /// EdmCmd keeps only three of the library struct's fields; the library struct also carries the
    /// parent window, a comment and a cancel flag.
    /// </summary>
    public struct EdmCmd { public object mpoVault; public EdmCmdType meCmdType; public int mlCmdID; }
    public struct EdmAddInInfo
    {
        public string mbsAddInName; public string mbsCompany; public string mbsDescription;
        public int mlAddInVersion; public int mlRequiredVersionMajor; public int mlRequiredVersionMinor;
    }
    public struct EdmUnlockErrInfo { public int mlID; public string mbsVarName; }
    public struct EdmChangeStateTransitionInfo { public string mbsTransitionName; }

    public interface IEdmObject5 { int ID { get; } string Name { get; } }
    public interface IEdmPos5 { bool IsNull { get; } }
    public interface IEdmUser10 : IEdmObject5 { }
    public interface IEdmState5 : IEdmObject5 { }
    public interface IEdmVariable5 : IEdmObject5 { }
    public interface IEdmStrLst5 { IEdmPos5 GetHeadPosition(); string GetNext(IEdmPos5 pos); }
    public interface IEdmSerNoValue { string Value { get; } }
    public interface IEdmVersion8 { int VersionNo { get; } string Comment { get; } }

    public interface IEdmVault5
    {
        bool IsLoggedIn { get; }
        string Name { get; }
        IEdmFolder5 RootFolder { get; }
        string RootFolderPath { get; }
        void LoginAuto(string bsVaultName, int lParentWnd);
        void VerifyVersion(int lMajor, int lMinor);
        void GetVersion(ref int plMajor, ref int plMinor);
        IEdmObject5 GetObject(EdmObjectType eType, int lObjectID);
        IEdmFile5 GetFileFromPath(string bsPath, out IEdmFolder5 ppoRetParentFolder);
        IEdmFolder5 GetFolderFromPath(string bsPath);
        IEdmSearch9 CreateSearch();
        IEdmDictionary5 GetDictionary(string bsName, bool bCreate);
        void GetErrorString(int hCode, out string pbsErrorName, out string pbsErrorDescription);
        IEdmStrLst5 BrowseForFile(int lParentWnd, int lEdmBrowseFlags, string bsFilter, string bsDefaultExtension, string bsDefaultFileName, string bsStartPath, string bsCaption);
        EdmMBoxResult MsgBox(int lParentWnd, string bsMsg, EdmMBoxType eType, string bsCaption);
        string GetVaultNameFromPath(string bsPath);
    }
    public interface EdmVault5 : IEdmVault5 { }
    public interface IEdmVault7 : IEdmVault5 { object CreateUtility(EdmUtility eType); }
    public interface IEdmVault8 : IEdmVault7
    {
        void OpenContainingFolder(int lFileID, int lFolderID);
        void GetVaultViews(out EdmViewInfo[] ppoViews, bool bLoggedInOnly);
    }
    public interface IEdmVault9 : IEdmVault8 { void GetObjects(ref EdmObjectInfo[] ppoObjects); }
    public interface IEdmVault11 : IEdmVault9 { IEdmFolder5 BrowseForFolder2(int lParentWnd, string bsMessage, IEdmFolder5 poStartFolder, int lFlags); }
    public interface IEdmVault15 : IEdmVault11 { }
    public interface IEdmVariableMgr5
    {
        IEdmVariable5 GetVariable(ref object oNameOrID);
        IEdmPos5 GetFirstVariablePosition();
        IEdmVariable5 GetNextVariable(IEdmPos5 poPos);
    }
    public interface IEdmUserMgr9 { IEdmUser10 GetLoggedInUser(); }

    public interface IEdmFile5 : IEdmObject5
    {
        bool IsLocked { get; }
        IEdmUser10 LockedByUser { get; }
        int LockedByUserID { get; }
        string LockedOnComputer { get; }
        int CurrentVersion { get; }
        IEdmState5 CurrentState { get; }
        string GetLocalPath(int lFolderID);
        IEdmPos5 GetFirstFolderPosition();
        IEdmFolder5 GetNextFolder(IEdmPos5 poPos);
        void LockFile(int lFolderID, int lParentWnd, int lEdmLockFlags);
        void UndoLockFile(int lParentWnd, bool bUndoLocalChanges);
        void Refresh();
        int GetLocalVersionNo(ref object oFolderIDorPath);
        void GetFileCopy(int lParentWnd, ref object poVersionNoOrRevisionName, ref object poPathOrFolderID, int lEdmGetFlags, string bsNewName);
        IEdmReference11 GetReferenceTree(int lParentFolderID, int lVersion);
    }
    public interface IEdmFile6 : IEdmFile5 { void Move(int lParentWnd, int lSrcFolderID, int lDestFolderID, int lEdmMoveFlags); }
    public interface IEdmFile7 : IEdmFile6
    {
        IEdmEnumeratorVariable5 GetEnumeratorVariable(string bsCompletePathName);
        void GetDerivedBOMs(out EdmBomInfo[] ppoDerivedBOMs);
        IEdmBomView GetComputedBOM(object oBomLayoutNameOrID, int lVersionNo, string bsConfiguration, int lEdmBomFlags);
    }
    public interface IEdmFile8 : IEdmFile7 { }

    public interface IEdmFolder5 : IEdmObject5
    {
        string LocalPath { get; }
        IEdmFolder5 ParentFolder { get; }
        IEdmFolder5 CreateFolderPath(string bsFolderPath, int lParentWnd);
        void DeleteFolder(int lParentWnd, int lFolderID, bool bDeleteFolder);
        IEdmPos5 GetFirstFilePosition();
        IEdmPos5 GetFirstSubFolderPosition();
        bool HasRightsEx(int lEdmRightFlags, int lUserID);
        IEdmFile5 GetFile(string bsFileName);
        void Refresh();
    }
    public interface IEdmFolder10 : IEdmFolder5
    {
        IEdmCardView63 CreateCardView2(int lFileID, int lParentWnd, int lX, int lY, IEdmCallback poCallback, int lEdmCardViewFlags);
    }

    public interface IEdmSearch7 { void LaunchApp(int lParentWnd, string bsSearchName, object oStartFolder, int lFlags); }
    public interface IEdmSearch9 : IEdmSearch7
    {
        bool FindFiles { get; set; }
        bool FindFolders { get; set; }
        bool FindLockedFiles { get; set; }
        bool FindUnlockedFiles { get; set; }
        bool FindHistoricStates { get; set; }
        int StartFolderID { get; set; }
        bool Recursive { get; set; }
        string FileName { get; set; }
        IEdmSearchResult5 GetFirstResult();
        IEdmSearchResult5 GetNextResult();
    }
    public interface IEdmSearchResult5 : IEdmObject5 { }

    public interface IEdmDictionary5
    {
        string Name { get; }
        IEdmPos5 StringGetFirstPosition();
        void StringGetNextAssoc(IEdmPos5 poPos, out string pbsKey, out string pbsValue);
        void StringSetAt(string bsKey, string bsValue);
        bool StringGetAt(string bsKey, out string pbsValue);
        void RemoveDictionary();
    }

    public interface IEdmBatchAdd
    {
        void AddFileFromPathToPath(string bsSrcPath, string bsDestFolderPath, int lArg, string bsNewName, int lEdmAddFlags);
        void CommitAdd(int lParentWnd, ref EdmFileInfo[] ppoFiles, int lEdmBatchAddFlags, IEdmCallback6 poCallback);
    }
    public interface IEdmBatchAdd2 : IEdmBatchAdd { bool ShowDlg(int lParentWnd, int lFlags, string bsCaption, string bsTitle); }
    public interface IEdmBatchGet
    {
        void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);
        void CreateTree(int lParentWnd, int lEdmGetCmdFlags);
        bool ShowDlg(int lParentWnd);
        void GetFiles(int lParentWnd, object poCallback);
    }
    public interface IEdmBatchUnlock
    {
        void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);
        void CreateTree(int lParentWnd, int lEdmUnlockBuildTreeFlags, IEdmUnlockOpCallback poCallback);
        bool ShowDlg(int lParentWnd);
        void UnlockFiles(int lParentWnd, IEdmUnlockOpCallback poCallback);
    }
    public interface IEdmBatchUnlock2 : IEdmBatchUnlock { string Comment { get; set; } }
    public interface IEdmRefItemContainer { void GetItems(EdmRefItemType eType, out object[] ppoItems); }
    public interface IEdmRefItem { void GetProperty(EdmRefItemProperty eProperty, out object poValue); }
    public interface IEdmBatchChangeState4
    {
        void AddFile(int lFileID, int lFolderID);
        void GetAvailableTransitionList(out EdmChangeStateTransitionInfo[] ppoTransitions);
        bool CreateTree(string bsStateOrTransitionName);
        bool ShowDlg(int lParentWnd);
        void ChangeState(int lParentWnd, IEdmCallback poCallback);
    }
    public interface IEdmBatchListing3
    {
        void AddFile(string bsPath, DateTime oDate, int lParam, int lFlags);
        void CreateListEx(string bsColumnNames, int lEdmBatchListFlags, ref EdmListCol[] ppoColumns, object poCallback);
        void GetFiles(ref EdmListFile[] ppoFiles);
    }
    public interface IEdmSerNoGen7
    {
        IEdmSerNoValue AllocSerNoValue(string bsSerNoName, int lParentWnd, string bsPath, int lFolderID, int lFileID, int lCardID, int lCtrlID);
        void GetSerialNumberNames(out string[] ppoNames);
    }

    public interface IEdmEnumeratorVersion5
    {
        IEdmPos5 GetFirstVersionPosition();
        IEdmVersion8 GetNextVersion(IEdmPos5 poPos);
    }
    public interface IEdmEnumeratorVariable5
    {
        bool GetVar(string bsVarName, string bsCfgName, out object poValue);
        void SetVar(string bsVarName, string bsCfgName, ref object poValue, bool bOnlyIfPartOfCard);
        void Flush();
    }
    public interface IEdmEnumeratorVariable8 : IEdmEnumeratorVariable5 { void CloseFile(bool bFlush); }
    public interface IEdmEnumeratorVariable9 : IEdmEnumeratorVariable8 { }
    public interface IEdmEnumeratorVariable10 : IEdmEnumeratorVariable9 { bool GetVarFromDb(string bsVarName, string bsCfgName, out object poValue); }
    public interface IEdmEnumeratorCustomReference7
    {
        IEdmPos5 GetFirstRefPosition();
        void GetNextRef2(IEdmPos5 poPos, out int plFileID, out int plFolderID, out string pbsPath, out int plQuantity);
        void RemoveReference(int lFileID, int lFolderID);
        void AddReference3(int lFileID, int lFolderID, int lQuantity, bool bAllowDuplicates);
    }
    public interface IEdmReference11
    {
        int FileID { get; }
        int VersionLocal { get; }
        int VersionRef { get; }
        IEdmPos5 GetFirstChildPosition4(ref string pbsProjectName, bool bIsTopParent, bool bPermitReadLocal, bool bGetSuppressed, int lEdmRefFlags, string bsConfiguration, int lVersion);
        IEdmReference11 GetNextChild(IEdmPos5 poPos);
    }
    public interface IEdmBom : IEdmObject5 { IEdmBomView GetView(int lVersionNo); }
    public interface IEdmBomView { void GetRows(out object[] ppoRows); }
    public interface IEdmBomCell
    {
        string GetPathName();
        void GetVar(int lVariableID, EdmBomColumnType eColumnType, out object poValue, out object poComputedValue, out string pbsConfiguration, out bool pbReadOnly);
    }
    public interface IEdmCardView63
    {
        void SetFocus(ref object poCtrl);
        void Update(EdmCardViewUpdateType eType, ref object poArg);
        void GetCardSize(out int plWidth, out int plHeight);
        void ShowWindow(bool bShow);
    }

    public interface IEdmCallback
    {
        void SetModifiedFlag();
        void SetProgressRange(int lMin, int lMax);
        void SetProgressPos(int lPos);
        void SetStatusMessage(string bsMessage);
    }
    public interface EdmCallback : IEdmCallback { }
    public interface IEdmCallback6
    {
        void SetProgressRange(int lBarIndex, int lMax);
        bool SetProgress(int lBarIndex, int lPos, string bsMsg);
        void SetStatusMessage(int lBarIndex, string bsMessage);
        EdmMBoxResult MsgBox(int lParentWnd, int lMsgID, string bsMsg, EdmMBoxType eType);
        void Resolve(int lParentWnd, ref EdmCmdData[] ppoItems);
    }
    public interface IEdmUnlockOpCallback
    {
        EdmUnlockOpReply MsgBox(EdmUnlockOpMsg eMsg, int lDocID, int lProjID, string bsPath, ref EdmUnlockErrInfo poError);
        void ProgressBegin(EdmProgressType eType, EdmUnlockEvent eEvents, int lSteps);
        void ProgressEnd(EdmProgressType eType);
        bool ProgressStep(EdmProgressType eType, string bsMsgText, int lProgressPos);
        bool ProgressStepEvent(EdmProgressType eType, EdmUnlockEventMsg eOpText, int lProgressPos);
    }
    public interface IEdmCmdMgr5 { void AddCmd(int lCmdID, string bsMenuString, int lEdmMenuFlags); }
    public interface IEdmAddIn5
    {
        void GetAddInInfo(ref EdmAddInInfo poInfo, IEdmVault5 poVault, IEdmCmdMgr5 poCmdMgr);
        void OnCmd(ref EdmCmd poCmd, ref EdmCmdData[] ppoData);
    }
}
