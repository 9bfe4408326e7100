/*
 * Declares the program's access point to the electrical design application through EwAPI objects:
 * the application, current project, environment and settings, plus project lifecycle calls (create
 * from template, unarchive, open, close, remove), exports, file and location lookups by id, and a
 * few UI actions. Projects are addressed by integer ids, and CurrentProjectId gives the id of the
 * current one.
 */
#nullable enable
using EwAPI;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Configs.Sections;
using SW.Common.Enums;
using System.Collections.Generic;

namespace epdmconnector
{
    public interface ISweApplicationProxy
    {
        EwApplicationX SweApplication { get; }

        void ResetProjectReference();
        EwProjectX SweProject { get; }
        EwEnvironmentX SweEnvironment { get; }
        EwApplicationSettingsX SweApplicationSettings { get; }
        string SweApplicationLanguage { get; }
        int CurrentProjectId { get; }
        List<EwProjectLocationX> Locations { get; }
        bool GetExportOnePdfPerBookSetting(int projectId);
        /// <summary>
        /// pdfPerBook is a separate flag; GetExportOnePdfPerBookSetting can supply it for a given
        /// project.
        /// </summary>
        void ExportProjectPdf(int projectId, string fullPathToPDF, bool pdfPerBook, bool useSWEExportSettings);

        /// <summary>
        /// customPDMConfig is optional and defaults to null.
        /// </summary>
        void ExportAll(int projectId, PDMConfig customPDMConfig = null);
        void Save();
        int CreateProjectFromTemplate(string projectName);
        int UnarchiveProject(string archivePath);
        /// <summary>
        /// Project properties are read and written by field name as untyped objects, so callers
        /// must convert the values themselves.
        /// </summary>
        object GetCurrentProjectProperty(string field);
        void SetCurrentProjectProperty(string field, object oValue);

        bool RemoveDesign(int projectIdToRemove);
        string GetSettingValue(SsaSettingCode settingCode);

        int ProjectExists(string name);
        void CloseProject(int projectId);
        void OpenProject(int projectId);

        EwProjectFileX FileById(int sweFileId);
        IEnumerable<EwProjectFileX> Files();

        string GetLocationSw3DFilePath(string knownFilePath, int locationId);
        string GetProjectSw3DFilePath();

        EwProjectLocationX LocationById(int sweLocationId);

        string BuildConnectionString(string database);

        string ProjectsExportDirectory { get; }

        string PathTo3DParts { get; }
        bool GetCopy3DPartsSettingValue { get; }

        List<string> GetMissingBOMTemplates();
        List<string> GetLibraryList();
        string GetSWEVersion();
        void RunCommand(string commandName);
        bool LaunchSwe();
        void ActivateSweUI();
        void ReadClassifications(List<ClassificationInfo> classificationInfos);
    }
}
