/*
 * Wraps the EwAPI automation interface of the running SWE application in one object. It finds or
 * starts that application, lazily caches the application, environment, current project and
 * application settings, and forwards project work such as PDF and PDM export, archive restore,
 * create, open, close and remove. Most calls write the API's out error code into the shared
 * errcode field and hand it to SweHelper.CheckSWEError. Settings are read from three sources: SWE
 * environment values with ($Name) references expanded, a local-machine registry key probed in the
 * 64-bit then 32-bit view, and PdmConfig.conf beside the entry assembly. ResetProjectReference,
 * CreateProjectFromTemplate and Dispose clear the cached project.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using epdmconnector.Swe;
using EwAPI;
using Microsoft.Win32;
using SW.Common;
using SW.Common.Configs.Sections;
using SW.Common.Enums;
using SW.Common.Exceptions;
using SW.Common.Helpers;
using ILog = SW.Common.Interfaces.ILog;
using LogManager = SW.Common.Logger.LogManager;

#endregion

namespace epdmconnector
{
    /// <summary>
    /// Holds lazily created EwAPI objects for its lifetime. Only the project reference is ever
    /// cleared outside Dispose, so the environment and settings objects stay cached until the proxy
    /// is discarded.
    /// </summary>
    public class SweApplicationProxy : IDisposable, ISweApplicationProxy
    {
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that both the registry probe and GetValueFromRegistry
        /// open; its value names include LOCAL_VAULT_DIR_PATH.
        /// </summary>
        private static readonly string PDM_CONFIG_REGISTRY_PATH =
            @"SOFTWARE\Trace Software\SolidWorks Electrical\PdmConfig";

        /// <summary>
        /// SWE environment setting names, read through GetExpandedSettingValue, so their values may
        /// hold ($Name) references.
        /// </summary>
        private static readonly string BOM_REPORTS_TEMPLATES_DIRECTORY = "EPDMBOMTemplateFolderPath";
        private static readonly string PROJECT_TEMPLATE_DIRECTORY = "ProjectTemplateFolderPath";
        /// <summary>
        /// File name of the PDM configuration looked up in the entry assembly's directory by both
        /// GetValueFromConfig and ExportAll.
        /// </summary>
        private static readonly string CONFIG_NAME = "PdmConfig.conf";
        private static readonly string CONFIG_MAIN_SECTION = "PdmConfig";
        private static readonly string PROJECT_PATH_KEY = "ProjectPath";
        private const string LOCAL_VAULT_DIR_PATH = "LocalVaultDirPath";
        private EwAPI.EwApplicationX _sweApplication;
        private EwAPI.EwProjectX _sweProject;
        private EwEnvironmentX _sweEnvironment;
        private EwApplicationSettingsX _applicationSettings;
        /// <summary>
        /// Error code of the most recent EwAPI call made through this field. It is shared by every
        /// method and overwritten on each call, so it is only meaningful right after the call that
        /// set it.
        /// </summary>
        internal EwAPI.EwErrorCode errcode;

        private readonly ILog logger = LogManager.GetLogger("sweAPI");
        private EwInteropFactoryX _sweInterop;
        private bool disposedValue;
        private Microsoft.Win32.RegistryView _registryViewInternal;
        /// <summary>
        /// Loaded on first use by GetValueFromConfig and reused for all later config lookups.
        /// </summary>
        private PDMConfig pdmConfig;
        private SweConfigurationSection config;

        /// <summary>
        /// Takes an optional interop factory. When it is null, the factory is looked up from the
        /// running application the first time SweApplication is read.
        /// </summary>
        public SweApplicationProxy(SweConfigurationSection config, EwInteropFactoryX sweInterop = null)
        {
            this.config = config;
            _sweInterop = sweInterop;
        }

        /// <summary>
        /// Created once from SweApplication and cached. Reading it may therefore attach to or
        /// create the interop factory as a side effect.
        /// </summary>
        public EwEnvironmentX SweEnvironment
        {
            get
            {
                if (_sweEnvironment == null)
                {
                    _sweEnvironment = SweApplication.getEwEnvironment(out errcode);
                    SweHelper.CheckSWEError(errcode, "getEwEnvironment");
                }

                return _sweEnvironment;
            }
        }

        /// <summary>
        /// The first read resolves the interop factory (the injected one, or the active one) and
        /// requests the application object. Later reads return the cached object without any new
        /// EwAPI calls.
        /// </summary>
        public EwApplicationX SweApplication
        {
            get
            {
                if (_sweApplication == null)
                {
                    // Starts as EW_UNDEFINED_ERROR so that, when no factory is obtained and
                    // getEwApplication is never called, the check below gets an error code rather
                    // than success.
                    EwErrorCode errcode = EwErrorCode.EW_UNDEFINED_ERROR;
                    if (_sweInterop == null)
                    {
                        _sweInterop =
                            GetActiveInteropFactory();
                    }

                    if (_sweInterop != null)
                    {
                        _sweApplication = _sweInterop.getEwApplication(
                            "<SWE_API_KEY>",
                            out errcode);
                    }

                    SweHelper.CheckSWEError(errcode, "getEwApplication");
                }

                return _sweApplication;
            }
        }

        /// <summary>
        /// Looks up the registered EwAPI.EwInteropFactoryX COM object through
        /// Marshal.GetActiveObject. Other exceptions, such as the COMException raised when no
        /// instance is registered, reach the caller; LaunchSwe relies on this to keep polling.
        /// </summary>
        private static EwInteropFactoryX GetActiveInteropFactory()
        {
            try
            {
                return (EwInteropFactoryX) Marshal.GetActiveObject("EwAPI.EwInteropFactoryX");
            }
            catch (Exception e) when (e is NotImplementedException || e is PlatformNotSupportedException)
            {
                // No COM on this platform: the application is reached in process.
                return new EwInteropFactoryX();
            }
        }

        /// <summary>
        /// Makes the next SweProject read ask the application for its current project again, for
        /// example after another project has been opened.
        /// </summary>
        public void ResetProjectReference()
        {
            _sweProject = null;
        }

        /// <summary>
        /// Cached current project. A failed lookup throws only when the error code is positive and
        /// no project came back. EW_NO_ACTIVEPROJECT becomes a WarningException whose
        /// AdditionalAction brings the SWE window to the front; any other failure becomes an
        /// InvalidOperationException.
        /// </summary>
        public EwProjectX SweProject
        {
            get
            {
                if (_sweProject == null)
                {
                    logger.Debug("SweProject: getting current project");
                    _sweProject = SweApplication.getEwProjectCurrent(out errcode);
                    if (errcode > 0 && _sweProject == null)
                    {
                        if (errcode == EwErrorCode.EW_NO_ACTIVEPROJECT)
                        {
                            var warning = new WarningException("SweNoActiveProject");
                            warning.AdditionalAction = ActivateSweUI;
                            throw warning;
                        }

                        throw new InvalidOperationException(
                            $"SolidWorksElectrical: Failed to get active project. Errorcode: {errcode}");
                    }

                    logger.Debug($"{nameof(SweProject)}: current project ID {_sweProject.getID()}");
                }

                return _sweProject;
            }
        }

        /// <summary>
        /// Reading this may fetch and cache the current project through SweProject.
        /// </summary>
        public int CurrentProjectId => SweProject.getID();

        /// <summary>
        /// Reads the one-PDF-per-book flag after loading the project's print configuration, so the
        /// result reflects the settings stored in the SWE project rather than a default.
        /// </summary>
        public bool GetExportOnePdfPerBookSetting(int projectId)
        {
            logger.Debug($"{nameof(GetExportOnePdfPerBookSetting)}: projectId {projectId}.");
            EwProjectX project = SweEnvironment.getEwProjectManager(out errcode).findEwProjectByID(projectId, out errcode);
            SweHelper.CheckSWEError(errcode, "findEwProjectByID " + projectId);
            EwProjectExportPDFX exportPDF = project.newEwProjectExportPDF(out errcode);
            errcode = exportPDF.initializeFromPrintProjectConfiguration();
            return exportPDF.getExportOnePDFFileByBook(out errcode);
        }

        /// <summary>
        /// Either uses pdfPerBook or, when useSWEExportSettings is true, loads the project's print
        /// configuration instead; the two branches exclude each other. The target directory is
        /// created before the file name is handed to the exporter.
        /// </summary>
        public void ExportProjectPdf(int projectId, string fullPathToPDF, bool pdfPerBook, bool useSWEExportSettings)
        {
            logger.Debug($"{nameof(ExportProjectPdf)}: projectId {projectId}. Pdf per book: {pdfPerBook}. Use SWE settings: {useSWEExportSettings}");
            EwProjectX project = SweEnvironment.getEwProjectManager(out errcode).findEwProjectByID(projectId, out errcode);
            SweHelper.CheckSWEError(errcode, "findEwProjectByID " + projectId);
            EwProjectExportPDFX exportPDF = project.newEwProjectExportPDF(out errcode);

            if (!useSWEExportSettings)
            {
                exportPDF.setExportOnePDFFileByBook(pdfPerBook);
            }

            // Settings defined in SWE project
            if (useSWEExportSettings)
            {
                errcode = exportPDF.initializeFromPrintProjectConfiguration();
            }

            // For a path such as C:\out\a.pdf this gives C:\out, which is created when it is
            // missing.
            string dirName = Path.GetDirectoryName(fullPathToPDF);

            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            errcode = exportPDF.setExportToPDFFileName(fullPathToPDF);
            SweHelper.CheckSWEError(errcode, "setExportToPDFFileName " + fullPathToPDF);
            logger.Debug("Calling SWE api for export PDF to file " + fullPathToPDF);
            errcode = exportPDF.exportPDF();
            // Success is only logged here; any failure code is left to the check that follows.
            if (errcode == EwErrorCode.EW_SUCCESS)
            {
                logger.Debug("Export of PDF Successfull");
            }

            SweHelper.CheckSWEError(errcode, nameof(exportPDF.exportPDF));
        }

        /// <summary>
        /// Exports the project to PDM output under the parent of ProjectsExportDirectory, using
        /// either the PdmConfig.conf beside the entry assembly or a copy of customPDMConfig saved
        /// into ProjectsExportDirectory. The project is reopened in the finally block whether or
        /// not the export succeeded.
        /// </summary>
        public void ExportAll(int projectId, PDMConfig customPDMConfig = null)
        {
            logger.Debug($"{nameof(ExportAll)}: projectId {projectId}");
            EwProjectX project = SweEnvironment.getEwProjectManager(out errcode).findEwProjectByID(projectId, out errcode);
            SweHelper.CheckSWEError(errcode, "findEwProjectByID " + projectId);
            EwProjectExportPDMX exportPdm = project.newEwProjectExportPDM(out errcode);
            SweHelper.CheckSWEError(errcode, nameof(project.newEwProjectExportPDM));
            string applicationStartupPath =
                Path.GetDirectoryName(new Uri((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase).LocalPath);
            // GetDirectoryName drops the last path segment, so for a working directory such as
            // C:\work\electrical_projects the output folder is C:\work, which is then passed with
            // a trailing backslash.
            string outputDir = Path.GetDirectoryName(ProjectsExportDirectory);
            logger.Debug("Setting output folder for exporting data to " + outputDir);
            errcode = exportPdm.setOutputFolderPath(outputDir + "\\");
            SweHelper.CheckSWEError(errcode, "SetOutputFolderPath");
            string pdmConfigPath = Path.Combine(applicationStartupPath, "PdmConfig.conf");

            if (customPDMConfig != null)
            {
                // The custom configuration is written to disk because the exporter takes a file
                // path, not an object.
                pdmConfigPath = Path.Combine(ProjectsExportDirectory, "PdmConfig_forexport.conf");
                customPDMConfig.SaveToFile(pdmConfigPath);
            }

            logger.Debug("Setting path to PDMConfig equal to " + pdmConfigPath);
            // Path.Combine returns its second argument unchanged when that argument is rooted, so
            // an absolute pdmConfigPath passes through as is.
            errcode = exportPdm.setPDMConfigFilePath(Path.Combine(applicationStartupPath, pdmConfigPath));
            SweHelper.CheckSWEError(errcode, nameof(exportPdm.setPDMConfigFilePath));
            try
            {
                logger.Debug("Calling SWE for project export");
                errcode = exportPdm.exportToPDM();
                SweHelper.CheckSWEError(errcode, nameof(exportPdm.exportToPDM), false);
                // A positive code is turned into an IntegrationException here, after the check has
                // been called with false.
                if (errcode > 0)
                {
                    throw new IntegrationException("ProjectExportError");
                }

                logger.Debug($"{nameof(ExportAll)}: exported");
            }
            finally
            {
                errcode = SweApplication.openEwProjectID(projectId);
                SweHelper.CheckSWEError(errcode, nameof(SweApplication.openEwProjectID));
                logger.Debug($"{nameof(ExportAll)}: reopened");
            }
        }

        /// <summary>
        /// Directory name resolved by the logger's WorkingDir; ExportAll uses both this path and
        /// its parent.
        /// </summary>
        public string ProjectsExportDirectory => logger.WorkingDir("electrical_projects");

        /// <summary>
        /// The template directory comes from the BomReportLocalCopyDirectoryFullPath setting, that
        /// is the expanded EPDMBOMTemplateFolderPath environment value without a trailing
        /// backslash.
        /// </summary>
        public List<string> GetMissingBOMTemplates()
        {
            return InstallationValidation.GetMissingBOMTemplates(
                GetSettingValue(SsaSettingCode.BomReportLocalCopyDirectoryFullPath));
        }

        /// <summary>
        /// Returns the name of each library in the order the library manager reports them.
        /// Per-library getName error codes are not checked.
        /// </summary>
        public List<string> GetLibraryList()
        {
            logger.Debug("Getting list of SWE libraries");
            EwLibraryManagerX libraryManager = SweEnvironment.getEwLibraryManager(out errcode);
            SweHelper.CheckSWEError(errcode, nameof(SweEnvironment.getEwLibraryManager));
            dynamic libraries = libraryManager.getEwLibraryArray(out errcode);
            
            SweHelper.CheckSWEError(errcode, nameof(libraryManager.getEwLibraryArray));

            List<string> libraryList = new List<string>();
            foreach (EwLibraryX library in libraries)
            {
                libraryList.Add(library.getName(out errcode));
            }

            logger.Debug($"Found {libraryList.Count} SWE libraries");
            return libraryList;
        }

        public string GetSWEVersion()
        {
            return SweApplication.getApplicationVersion();
        }

        /// <summary>
        /// Writes the current project through its update call, which first fetches and caches the
        /// current project if needed.
        /// </summary>
        public void Save()
        {
            logger.Debug("Saving design in SWE");
            SweProject.update();
        }

        /// <summary>
        /// Only drops the cached project and application references. The environment, settings and
        /// interop factory fields keep their objects, and a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                _sweProject = null;
                _sweApplication = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Relies on the ewNewProjectNoProperties command making the new project current. The cache
        /// is cleared first so that SweProject then fetches that new project, renames it to
        /// projectName and saves it. Returns its ID.
        /// </summary>
        public int CreateProjectFromTemplate(string projectName)
        {
            _sweProject = null;
            // The name is quoted, so a name with spaces stays one argument of the command line.
            string command = "ewNewProjectNoProperties \"" + projectName + "\" EN";
            logger.Debug("SweApplication.runCommand(" + command + ")");
            SweApplication.runCommand(command);
            logger.Debug("SweProject.setName" + projectName);
            SweProject.setName(projectName);
            logger.Debug("SweProject.update");
            SweProject.update();
            logger.Debug($"Extracted Id: {SweProject.getID()}");
            return SweProject.getID();
        }

        /// <summary>
        /// Unarchives with the second argument true and expects the returned array to hold project
        /// IDs. An archive that yields more than one project is rejected with a resource-based
        /// message, otherwise the first ID is returned.
        /// </summary>
        public int UnarchiveProject(string archivePath)
        {
            EwErrorCode errorCode;
            dynamic unarchivedProject =
                SweEnvironment.getEwProjectManager(out errorCode)
                    .unarchive(archivePath, true, out errorCode);
            SweHelper.CheckSWEError(errorCode, "unarchive " + archivePath);
            if (unarchivedProject.Length > 1)
            {
                throw new IntegrationException(ResourceHelper.GetResourceString("ProjectArchiveManyProjectsError"));
            }

            return unarchivedProject[0];
        }

        /// <summary>
        /// Builds a fresh SweDesignModel for the current project's ID on each call; nothing is
        /// cached between property reads or writes.
        /// </summary>
        public object GetCurrentProjectProperty(string field)
        {
            return new SweDesignModel(SweProject.getID(), config, this).GetFieldValue(field);
        }

        /// <summary>
        /// Wraps the single field and value in a dictionary because SetProperties takes a batch of
        /// properties.
        /// </summary>
        public void SetCurrentProjectProperty(string field, object oValue)
        {
            SweDesignModel designModel = new SweDesignModel(SweProject.getID(), config, this);
            Dictionary<string, object> valueToSet = new Dictionary<string, object> {{field, oValue}};
            designModel.SetProperties(valueToSet);
        }

        /// <summary>
        /// Opens the project before looking it up and removing it. Returns true only when remove
        /// reports EW_SUCCESS; other codes are passed to the check with false and then give false.
        /// </summary>
        public bool RemoveDesign(int projectIdToRemove)
        {
            SweApplication.openEwProjectID(projectIdToRemove);
            EwProjectX project = SweEnvironment.getEwProjectManager(out errcode)
                .findEwProjectByID(projectIdToRemove, out errcode);
            SweHelper.CheckSWEError(errcode, $"findEwProjectByID. Project Id: {projectIdToRemove}");
            errcode = project.remove();
            SweHelper.CheckSWEError(errcode, "Remove project", false);
            if (errcode == EwErrorCode.EW_SUCCESS)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads an environment setting and replaces each ($Name) reference, with Name made only of
        /// ASCII letters, by that setting's own expanded value plus one backslash. For example,
        /// "($Root)Templates" with Root = "C:\Data\" gives "C:\Data" + "\" + "Templates". A null
        /// value yields "".
        /// </summary>
        private string GetExpandedSettingValue(string setting, bool removeSlash = false)
        {
            string expanded = SweEnvironment.getValue(setting, out errcode);
            SweHelper.CheckSWEError(errcode, $"SweEnvironment.getValue for setting {setting}", false);
            // A positive code becomes an InvalidOperationException here, after the check has been
            // called with false.
            if (errcode > 0)
            {
                throw new InvalidOperationException(
                    $"SolidWorksElectrical: Failed to get environment setting {setting}. Errorcode: {errcode}");
            }

            if (expanded == null)
            {
                return "";
            }

            Regex variablePattern = new Regex(@"\(\$([A-Za-z]+)\)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
            // The recursive call strips any trailing backslash before one is appended, so a
            // reference never produces a doubled separator.
            string result = (variablePattern.Replace(expanded, match => GetExpandedSettingValue(match.Groups[1].Value, true) + "\\"));
            if (removeSlash && result.EndsWith("\\"))
            {
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }
        
        /// <summary>
        /// Proves the PDM config subkey can be opened and enumerated in the given view. Any
        /// exception, including the one thrown for a missing subkey, is turned into false with its
        /// message.
        /// </summary>
        private bool TryAccessRegistry(out string message, Microsoft.Win32.RegistryView registryView)
        {
            message = string.Empty;
            try
            {
                using (var view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (var key = view.OpenSubKey(PDM_CONFIG_REGISTRY_PATH))
                    {
                        if (key != null)
                        {
                            // The names are read only to force an access check; the results are
                            // discarded.
                            key.GetSubKeyNames();
                            key.GetValueNames();
                        }
                        else
                        {
                            throw new IntegrationException("RegistryKeysNotFound", PDM_CONFIG_REGISTRY_PATH);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Re-probes on every read: the 64-bit view is tried first, then the 32-bit one. When both
        /// fail, the 32-bit failure's message is thrown. The field only records the last result.
        /// </summary>
        private Microsoft.Win32.RegistryView registryView
        {
            get
            {
                if (this.TryAccessRegistry(out string message, Microsoft.Win32.RegistryView.Registry64))
                    this._registryViewInternal = Microsoft.Win32.RegistryView.Registry64;
                else if (this.TryAccessRegistry(out message, Microsoft.Win32.RegistryView.Registry32))
                    this._registryViewInternal = Microsoft.Win32.RegistryView.Registry32;
                else
                    throw new InvalidOperationException(message);
                return this._registryViewInternal;
            }
        }

        /// <summary>
        /// Registry.SetValue takes a full key path starting with a root name and creates the key if
        /// it is missing.
        /// </summary>
        public static void SetValueToRegistry(string path, string key, string value)
        {
            Registry.SetValue(path, key, value);
        }
        
        /// <summary>
        /// Reading registryView just before this confirms that the subkey opens in the chosen view,
        /// so pdmConfigKey can be used here. A value that is absent or not a string throws an
        /// IntegrationException naming the key.
        /// </summary>
        private string GetValueFromRegistry(string key, bool removeSlash = false)
        {
            string value;
            using (var view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, this.registryView))
            {
                using (var pdmConfigKey = view.OpenSubKey(PDM_CONFIG_REGISTRY_PATH))
                {
                    value = pdmConfigKey.GetValue(key) as string;
                }
            }

            if (value == null)
            {
                throw new IntegrationException("RegistryKeysNotFound", PDM_CONFIG_REGISTRY_PATH + @"\" + key);
            }

            if (removeSlash && value.EndsWith("\\"))
            {
                value = value.Substring(0, value.Length - 1);
            }

            return value;
        }

        /// <summary>
        /// Returns a property of a section in PdmConfig.conf. removeSlash trims one trailing
        /// backslash, so "Archive\" becomes "Archive".
        /// </summary>
        private string GetValueFromConfig(string section, string key, bool removeSlash = false)
        {
            // The config file is loaded once, on the first request, and reused afterwards; a
            // missing file throws on every request, because pdmConfig is set only after the check.
            if (pdmConfig == null)
            {
                string applicationStartupPath = Path.GetDirectoryName(
                    new Uri((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase).LocalPath);
                string configPath = Path.Combine(applicationStartupPath, CONFIG_NAME);
                if (!File.Exists(configPath))
                {
                    throw new IntegrationException("ConfigFileNotFound", configPath);
                }

                pdmConfig = new PDMConfig();
                pdmConfig.LoadFromFile(Path.Combine(applicationStartupPath, CONFIG_NAME));
            }

            string value = pdmConfig.GetProperty(section, key);
            if (removeSlash && value.EndsWith("\\"))
            {
                value = value.Substring(0, value.Length - 1);
            }

            return value;
        }

        /// <summary>
        /// Maps each setting code to its source: the registry plus the config file for the project
        /// copy path, the config file for per-type subdirectories, or SWE environment values for
        /// template paths, catalog names and database credentials. VaultRoot and unlisted codes
        /// throw NotImplementedException.
        /// </summary>
        public string GetSettingValue(SsaSettingCode settingCode)
        {
            string value = "";
            switch (settingCode)
            {
                case SsaSettingCode.VaultRoot:
                    throw new NotImplementedException();
                case SsaSettingCode.ProjectLocalCopyDirectoryFullPath:
                    // Both parts are trimmed of a trailing backslash before joining, so
                    // "D:\Vault\" and "Projects" give "D:\Vault\Projects". A rooted ProjectPath
                    // would replace the vault part entirely.
                    return Path.Combine(GetValueFromRegistry(LOCAL_VAULT_DIR_PATH, true),
                        GetValueFromConfig(CONFIG_MAIN_SECTION, PROJECT_PATH_KEY, true));
                case SsaSettingCode.ProjectTemplateReportsPath:
                    return GetExpandedSettingValue(PROJECT_TEMPLATE_DIRECTORY, true);
                case SsaSettingCode.ProjectArchiveLocalCopyDirectoryFullPath:
                    return GetValueFromConfig(PDMConfig.ARCHIVE_SECTION, PDMConfig.SUBDIR, true);
                case SsaSettingCode.Dxf_DwgLocalCopyDirectoryFullPath:
                    return GetValueFromConfig(PDMConfig.DWG_SECTION, PDMConfig.SUBDIR, true);
                case SsaSettingCode.Pdf_DocumentsLocalCopyFullPath:
                    return GetValueFromConfig(PDMConfig.PDF_SECTION, PDMConfig.SUBDIR, true);
                case SsaSettingCode.SsaBomLocalCopyDirectoryFullPath:
                    return GetValueFromConfig(PDMConfig.EPDM_BOM_SECTION, PDMConfig.SUBDIR, true);
                case SsaSettingCode.BomReportLocalCopyDirectoryFullPath:
                    return GetExpandedSettingValue(BOM_REPORTS_TEMPLATES_DIRECTORY, true);
                case SsaSettingCode.DatabaseServerHost:
                    // Each database credential below uses a three-step fallback. A blank
                    // environment value, or one starting with "<crypt>", is replaced by the
                    // configured database value, and a value still blank after that is replaced by
                    // the built-in default.
                    value = SweEnvironment.getHostname(out errcode);
                    SweHelper.CheckSWEError(errcode, nameof(SweEnvironment.getHostname));
                    if (string.IsNullOrWhiteSpace(value) || value.StartsWith("<crypt>"))
                    {
                        value = config.Database.HostName;
                    }

                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = "localhost\\TEW_SQLEXPRESS";
                    }

                    return value;
                case SsaSettingCode.DatabaseUserName:
                    value = SweEnvironment.getUserID(out errcode);
                    SweHelper.CheckSWEError(errcode, nameof(SweEnvironment.getUserID));
                    if (string.IsNullOrWhiteSpace(value) || value.StartsWith("<crypt>"))
                    {
                        value = config.Database.UserID;
                    }

                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = "tew";
                    }

                    return value;
                case SsaSettingCode.DatabasePassword:
                    value = SweEnvironment.getPassword(out errcode);
                    SweHelper.CheckSWEError(errcode, nameof(SweEnvironment.getPassword));
                    if (string.IsNullOrWhiteSpace(value) || value.StartsWith("<crypt>"))
                    {
                        value = config.Database.Password;
                    }

                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = "<DEFAULT_DB_PASSWORD>";
                    }

                    return value;
                case SsaSettingCode.CatalogDatabaseServerName:
                    return GetExpandedSettingValue("CatalogDbName", true);
                case SsaSettingCode.CatalogCableDatabaseServerName:
                    return GetExpandedSettingValue("CableCatalogDbName", true);
                case SsaSettingCode.ClassificationDatabaseServerName:
                    return GetExpandedSettingValue("ClassificationDbName", true);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reads the password, user name and host through GetSettingValue, so each part gets the
        /// same fallbacks, then adds the database name last.
        /// </summary>
        public string BuildConnectionString(string name)
        {
            string password = GetSettingValue(SsaSettingCode.DatabasePassword);
            string userID = GetSettingValue(SsaSettingCode.DatabaseUserName);
            string host = GetSettingValue(SsaSettingCode.DatabaseServerHost);
            return $"Server={host};Trusted_Connection=no;User ID={userID};Password={password};MultipleActiveResultSets=True" +
                   $@";Database={name}";
        }

        /// <summary>
        /// Returns the ID of the first project whose name matches exactly, with case-sensitive
        /// ordinal comparison, and 0 when none matches.
        /// </summary>
        public int ProjectExists(string name)
        {
            dynamic arrayOfProjects =
                SweEnvironment.getEwProjectManager(out errcode).getEwProjectArray(out errcode);
            
            SweHelper.CheckSWEError(errcode, "getEwProjectArray");

            foreach (EwProjectX existingProject in arrayOfProjects)
            {
                if (existingProject.getName(out errcode).Equals(name))
                {
                    return existingProject.getID();
                }
            }

            return 0;
        }

        /// <summary>
        /// Closes by ID and checks the result. The cached current project is left in place.
        /// </summary>
        public void CloseProject(int projectId)
        {
            logger.Debug($"Closing the project with id {projectId}");
            errcode = SweApplication.closeEwProjectID(projectId);
            SweHelper.CheckSWEError(errcode, nameof(SweApplication.closeEwProjectID));
        }

        /// <summary>
        /// The result of the open call is not checked here.
        /// </summary>
        public void OpenProject(int projectId)
        {
            SweApplication.openEwProjectID(projectId);
        }

        /// <summary>
        /// Looks the file up in the current project. The check is called with false, so the caller
        /// receives whatever object the lookup returned.
        /// </summary>
        public EwProjectFileX FileById(int sweFileId)
        {
            EwProjectFileX file =
                SweProject.getEwProjectFileManager(out errcode).findEwProjectFileByID(sweFileId, out errcode);
            SweHelper.CheckSWEError(errcode, $"findEwProjectFileByID. FileId: {sweFileId}", false);
            return file;
        }

        /// <summary>
        /// The returned sequence is lazy. Each array element is cast with "as", so an element of
        /// another type would show up as null.
        /// </summary>
        public IEnumerable<EwProjectFileX> Files()
        {
            EwProjectFileManagerX fileManager = SweProject.getEwProjectFileManager(out errcode);
            object[] swFiles = fileManager.getEwProjectFileArray(out errcode);
            SweHelper.CheckSWEError(errcode, nameof(fileManager.getEwProjectFileArray),
                false);
            return swFiles.Select(p => p as EwProjectFileX);
        }

        /// <summary>
        /// The error code is preset so that the shared field does not keep a stale success if the
        /// manager call never sets it.
        /// </summary>
        public EwProjectLocationX LocationById(int sweLocationId)
        {
            errcode = EwErrorCode.EW_UNDEFINED_ERROR;
            EwProjectLocationX location = SweProject.getEwProjectLocationManager(out errcode)
                .findEwProjectLocationByID(sweLocationId, out errcode);
            SweHelper.CheckSWEError(errcode, $"findEwProjectLocationByID. LocId: {sweLocationId}", false);
            return location;
        }

        /// <summary>
        /// True when no current project has been fetched since creation or the last reset.
        /// </summary>
        public bool IsProjectUncached => _sweProject == null;

        /// <summary>
        /// Read from SWE on every access with no caching. Any element that is not a location makes
        /// the Cast throw.
        /// </summary>
        public List<EwProjectLocationX> Locations
        {
            get
            {
                logger.Debug("Swe: Locations: Reading from SWE");

                EwProjectLocationManagerX projectLocationManager = SweProject.getEwProjectLocationManager(out errcode);
                if (errcode != EwErrorCode.EW_SUCCESS)
                {
                    throw new InvalidOperationException(
                        $"SolidWorksElectrical: Failed to get location manager. Errorcode: {errcode}");
                }

                dynamic projectLocations =
                    projectLocationManager.getEwProjectLocationArray(
                        out errcode);
                
                SweHelper.CheckSWEError(errcode, nameof(projectLocationManager.getEwProjectLocationArray));

                return ((IEnumerable) projectLocations).Cast<EwProjectLocationX>().ToList();
            }
        }

        /// <summary>
        /// Fetched once from SweApplication. Any code other than EW_SUCCESS throws, and the field
        /// stays null, so the next read tries again.
        /// </summary>
        public EwApplicationSettingsX SweApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                {
                    _applicationSettings = SweApplication.getEwApplicationSettings(out errcode);
                    if (errcode != EwErrorCode.EW_SUCCESS)
                    {
                        throw new InvalidOperationException(
                            $"SolidWorksElectrical: Failed to get application settings. Errorcode: {errcode}");
                    }
                }

                return _applicationSettings;
            }
        }

        /// <summary>
        /// The value is typed dynamic and converted to string when returned.
        /// </summary>
        public string SweApplicationLanguage
        {
            get
            {
                dynamic data =
                    SweApplicationSettings.getValue(
                        EwApplicationSettingsValue.kLanguageCode, out errcode);
                if (errcode != EwErrorCode.EW_SUCCESS)
                {
                    throw new InvalidOperationException(
                        $"SolidWorksElectrical: Failed to get application language. Errorcode: {errcode}");
                }

                return data;
            }
        }

        public void RunCommand(string commandName)
        {
            errcode = SweApplication.runCommand(commandName);
            SweHelper.CheckSWEError(errcode, "RunCommand: " + commandName, false);
        }

        /// <summary>
        /// Returns true at once if the interop object is already registered. Otherwise it starts
        /// the executable from the installer-reported product location and polls for the object.
        /// Any failure, including a failure to start the process, is logged and results in false.
        /// </summary>
        public bool LaunchSwe()
        {
            logger.Debug("Trying to Launch SWE");
            try
            {
                EwInteropFactoryX interopFactory = null;
                try
                {
                    interopFactory = GetActiveInteropFactory();
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.ToString());
                }

                if (interopFactory != null)
                {
                    logger.Debug("SWE launched");
                    return true;
                }

                ProcessHelper.StartProcess(
                    MsiHelper.GetProductLocationFromInstaller(GlobalConst.SWE_PRODUCT_UPGRADE_CODE) +
                    @"\bin\SOLIDWORKSElectrical.exe", "");

                // First attempt after 3 seconds, then up to 20 more checks at 3-second intervals,
                // about one minute in all; false is returned when the object never appears.
                Thread.Sleep(3000);
                for (int i = 1; i <= 20 /*60s*/; i++)
                {
                    try
                    {
                        interopFactory = GetActiveInteropFactory();
                    }
                    catch (Exception ex)
                    {
                        logger.Debug(ex.ToString());
                    }

                    if (interopFactory != null)
                    {
                        logger.Debug("SWE launched");
                        return true;
                    }

                    Thread.Sleep(3000);
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Folder path reported by the SWE environment; its return code is not checked.
        /// </summary>
        public string PathTo3DParts => SweEnvironment.getSOLIDWORKSFolderPath();

        public void ActivateSweUI()
        {
            logger.Debug("Bringing SWE UI to front");
            SweApplication.activate();
        }

        /// <summary>
        /// Clears the list first, then appends part classes followed by cable classes, so the list
        /// holds only this call's results.
        /// </summary>
        public void ReadClassifications(List<ClassificationInfo> classificationInfos)
        {
            logger.Debug("Reading SWE classifications ");
            classificationInfos.Clear();
            EwErrorCode errorCode = EwErrorCode.EW_UNDEFINED_ERROR;
            EwClassificationManagerX classificationManager = SweEnvironment.getEwClassificationManager(out errorCode);
            ReadClassificationTypeInfo(classificationManager, classificationInfos, SweLibraryType.Part);
            ReadClassificationTypeInfo(classificationManager, classificationInfos, SweLibraryType.Cable);
            logger.Debug($"Read {classificationInfos.Count} classes");
        }

        /// <summary>
        /// Copies each class of one classification type, IDs and parent ID included, into a
        /// ClassificationInfo. Its name is filled with one translation per SweLanguage member.
        /// </summary>
        private static void ReadClassificationTypeInfo(IEwClassificationManagerX classificationManager,
            List<ClassificationInfo> classificationInfos,
            SweLibraryType classificationType)
        {
            EwErrorCode errorCode;
            EwClassificationType swClassificationType = classificationType == SweLibraryType.Part ? EwClassificationType.swClassificationTypePart : EwClassificationType.swClassificationTypeCable;
            dynamic classList =
                classificationManager.getEwClassification(swClassificationType, out errorCode)
                    .getEwClassArray(out errorCode);
            foreach (IEwClassX c in classList)
            {
                ClassificationInfo ownClass = new ClassificationInfo();
                ownClass.classId = c.getClassID(out errorCode);
                ownClass.internalClassId = c.getID();
                ownClass.classificationId = c.getClassificationID(out errorCode);
                ownClass.internalParentId = c.getParentID(out errorCode);

                foreach (SweLanguage language in
                    Enum.GetValues(typeof(SweLanguage)))
                {
                    string languageString = language.ToString();
                    // Enum member names cannot contain hyphens, so an underscore stands in: a
                    // member named pt_BR is passed as "pt-BR".
                    if (languageString.Contains("_"))
                    {
                        languageString = languageString.Replace("_", "-");
                    }
                    ownClass
                        .className
                        .Add(
                            languageString,
                            c.getTranslatedData(0, languageString,
                                out errorCode)
                        );
                }

                ownClass.classType = classificationType;
                classificationInfos.Add(ownClass);
            }
        }

        /// <summary>
        /// Reads the environment flag each time; the out code lands in errcode but is not checked.
        /// </summary>
        public bool GetCopy3DPartsSettingValue => SweEnvironment.getCopy3DParts(out errcode);

        /// <summary>
        /// Finds the first cabinet layout file whose path matches knownFilePath case-insensitively
        /// (or any path when knownFilePath is blank) and whose location has the given ID. A
        /// locationId of -1 selects files with no location. Returns "" when nothing matches or the
        /// project's file list raises a WarningException.
        /// </summary>
        public string GetLocationSw3DFilePath(string knownFilePath, int locationId)
        {
            var filePath = "";
            IEnumerable<EwProjectFileX> files = null;
            try
            {
                files = Files();
            }
            catch (WarningException ex)
            {
                logger.Debug(ex.ToString());
                return "";
            }

            foreach (EwProjectFileX file in files)
            {
                // The path is read and checked before the file type filter, so an error on any
                // file stops the search, even for a file that is then skipped.
                string path = file.getFilePath(out errcode);
                SweHelper.CheckSWEError(errcode, nameof(file.getFilePath));
                if (file.getFileType() != EwFileType.kFileSWCabinetLayout)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(knownFilePath) || knownFilePath.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    EwProjectLocationX fileLocation = file.getEwProjectLocation(out errcode);
                    if ((fileLocation != null && fileLocation.getID() == locationId) ||
                        (fileLocation == null && locationId == -1))
                    {
                        string fileSw3DPath = path;
                        // For a file whose extension ends in lnk, ignoring case, the real target
                        // comes from the fil_scfilepath property. An empty result lets the search
                        // go on to the next file.
                        if (Path.GetExtension(fileSw3DPath).EndsWith("lnk", true, null))
                        {
                            fileSw3DPath = file.getProperty("fil_scfilepath", out errcode);
                            SweHelper.CheckSWEError(errcode, "get fil_scfilepath");
                        }

                        if (!string.IsNullOrWhiteSpace(fileSw3DPath))
                        {
                            filePath = fileSw3DPath;
                            break;
                        }
                    }
                }
            }

            return filePath;
        }

        /// <summary>
        /// Passes no known path and -1, so the first cabinet layout file that has no location and a
        /// non-blank path wins.
        /// </summary>
        public string GetProjectSw3DFilePath()
        {
            return GetLocationSw3DFilePath(null, -1);
        }
    }
}
