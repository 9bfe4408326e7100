/*
 * Wraps one SWE electrical project for the PDM connector, reading it through the EwAPI COM objects
 * and an application proxy. It gathers the project's drawings, PDFs, custom extract files and BOMs
 * and links them into a ProjectModel. Project and per-file PDM ids and expected versions are kept
 * in memory and stored in a metadata.xml in the project folder, which is written to disk only by
 * SaveMetadata (also called from Save). Drawings, PDFs, the TEWZIP model, the language list, the
 * global BOM and the two SQL connections are built on first use and cached, so after an export or
 * restore ResetComPointersInSwe refreshes the COM handles. Project properties are read and written
 * by parsing a field name into a property code, an index and a language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using epdmconnector.Swe;
using EwAPI;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Configs;
using SW.Common.Configs.Elements;
using SW.Common.Configs.Sections;
using SW.Common.Enums;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace epdmconnector {
    public class SweDesignModel : SW.Common.Interfaces.IFieldValueGetter, IDisposable {
        
        /// <summary>
        /// Keys into Config.Boms that pick the BOM configuration for parts, cables and harnesses in
        /// GetGlobalBom.
        /// </summary>
        public const string PARTS_BOM_CONFIG = "Parts";
        public const string CABLES_BOM_CONFIG = "Cables";
        public const string HARNESSES_BOM_CONFIG = "Harnesses";
        /// <summary>
        /// Compared case-sensitively against SweBomConfiguration.BomType in GetBomForComponentType;
        /// any other BomType yields an empty BOM.
        /// </summary>
        public const string BOM_TYPE_REPORT = "Report";
        public const string BOM_TYPE_DESIGN = "Design";
        ILog logger = SW.Common.Logger.LogManager.GetLogger("sweDesign");
        /// <summary>
        /// Created on first read of Tewzip and kept for the life of this object, including across
        /// ResetComPointersInSwe.
        /// </summary>
        private TewzipModel _tewzip = null;

        /// <summary>
        /// Fallback language: GetPrimaryLanguage uses it when the project defines no languages, and
        /// SetProperties and GetFieldValue use it when the field name carries no language.
        /// </summary>
        private string defaultLanguage = "en";

        /// <summary>
        /// Either passed to the constructor or created on first read of SweImplementation.
        /// </summary>
        private ISweApplicationProxy sweApplicationProxy = null;

        /// <summary>
        /// Both caches are filled on first read of Drawings and DesignPdfs and are never cleared by
        /// this class.
        /// </summary>
        private List<DrawingModel> drawings;
        private List<PdfModel> PDFs;


        /// <summary>
        /// Null when the model was built for a negative ProjectId; set again by
        /// ResetComPointersInSwe and RestoreProject.
        /// </summary>
        private EwProjectX _sweProject = null;
        private EwProjectBookManagerX _booksManager;
        /// <summary>
        /// Filled by RefreshDesignBundlesList; null until that first runs, then cleared and
        /// refilled by ResetComPointersInSwe.
        /// </summary>
        private List<SweBundle> _sweBundles;
        private List<SweLocation> _locations;
        /// <summary>
        /// Cached result of GetGlobalBom, replaced only when forceRead is true.
        /// </summary>
        private BomBase _designBom;
        /// <summary>
        /// Cached by GetProjectLanguages; once filled it is never reloaded, even after
        /// ResetComPointersInSwe or RestoreProject.
        /// </summary>
        private List<string> languageList;
        /// <summary>
        /// Opened lazily by ProjectDbConnection and ProjectsDbConnection and closed only by
        /// Dispose.
        /// </summary>
        private SqlConnection _projectDbConnection;
        private SqlConnection _projectsDbConnection;


        /// <summary>
        /// In-memory copy of metadata.xml, addressed by section and property name; changes reach
        /// disk only through SaveMetadata.
        /// </summary>
        private SW.Common.Metadata metadata = new Metadata();

        /// <summary>
        /// A ProjectId of 0 means the project currently open in SWE. A positive id binds the
        /// project COM object and loads its metadata. A negative id leaves _sweProject null and the
        /// metadata empty.
        /// </summary>
        public SweDesignModel(int projectId, SweConfigurationSection config, ISweApplicationProxy proxy = null) {
            Config = config;
            ProjectId = projectId;
            sweApplicationProxy = proxy;
            // Config is assigned before this line because this first use of SweImplementation
            // creates a SweApplicationProxy from Config when no proxy was passed.
            if (ProjectId == 0) ProjectId = SweImplementation.CurrentProjectId;
            logger.Debug($"{nameof(SweDesignModel)}: {ProjectId}");

            if (ProjectId > 0) {
                _sweProject = SweImplementation.SweProject;
                LoadMetadata();
            }

            // Starts empty; ToProjectModel fills it through SetupBomStrategies from
            // Config.BomExport.BomKind.
            BOMHeadersStrategies = new List<BomHeaderStrategy>();
        }

        public List<BomHeaderStrategy> BOMHeadersStrategies { get; set; }

        /// <summary>
        /// Concatenates the headers of every strategy in list order; with no strategies the result
        /// is an empty list.
        /// </summary>
        public List<EdaBomHeaderModel> GetBomHeaders()
        {
            List<EdaBomHeaderModel> bom_headers = new List<EdaBomHeaderModel>();
            foreach(var strategy in BOMHeadersStrategies)
            {
                bom_headers.AddRange(strategy.GetBomHeaders());
            }
            return bom_headers;
        }

        /// <summary>
        /// Recomputed on each read through GetPrimaryLanguage, which itself reuses the cached
        /// language list.
        /// </summary>
        public string CurrentLanguage
        {
            get {
                return GetPrimaryLanguage();
            }
        }
        /// <summary>
        /// Queries the project database once and caches the list; later calls return the same list
        /// instance, even when it came back empty. Rows are ordered by cod_no, so the value for
        /// cod_no 9 comes first when it is present, and GetPrimaryLanguage treats that first entry
        /// as primary.
        /// </summary>
        public List<string> GetProjectLanguages() {

            if(languageList != null) {
                return languageList;
            }
            languageList = new List<string>();

            IterateSqlSelect(true, "select cod_no,cod_value from [tew_configdata] where (cod_no = 9) or (cod_no = 10) or (cod_no = 11) order by cod_no", (f) => {
                languageList.Add(f["cod_value"].ToString());
            });
                    
            return languageList;
        }

        /// <summary>
        /// Returns an empty string when no SWE project is bound, without querying the database.
        /// Otherwise it returns the first project language, or "en" when the project defines none.
        /// </summary>
        public string GetPrimaryLanguage() {
            
            if (_sweProject == null)
                return "";
            var language = defaultLanguage;
            // Called only for its side effect of filling languageList, which is read directly
            // below.
            GetProjectLanguages();
            if (languageList.Count > 0) {
                language = languageList[0];
            }

            return language;
        }
        /// <summary>
        /// Built once from every project file, keeping only files whose DrawingModel reports
        /// IsSheet. ResetComPointersInSwe keeps this list and only resets each drawing's file
        /// pointer.
        /// </summary>
        public List<DrawingModel> Drawings {
            get {
                if (drawings != null)
                    return drawings;

                var files = SweImplementation.Files();

                drawings = new List<DrawingModel>();
                foreach (var file in files) {
                    var drw = new DrawingModel(this, file);
                    if (drw.IsSheet) {
                        drawings.Add(drw);
                    }
                }

                return drawings;
            }
        }
        /// <summary>
        /// Stored in the metadata section named by the TEWZIP model's SweId, under
        /// ExpectedEpdmFileVersion, and reads 0 when unset. Setting it changes only the in-memory
        /// metadata until SaveMetadata runs.
        /// </summary>
        public int PDMVersion
        {
            get
            {
                return GetEpdmFileVersion(Tewzip);
            }
            set
            {
                SetEpdmFileVersion(Tewzip, value);
            }
        }
        public string PDMUser { get; set; }

        public bool ReadOnlyMode { get; set; }
        /// <summary>
        /// Returns the bundle whose Tag sorts first under the default string comparer; for example,
        /// tags B2, A10 and A1 give A1. _sweBundles must already be loaded, and with no bundles
        /// First throws InvalidOperationException.
        /// </summary>
        private SweBundle FindFirstBook()
        {
            var booksTags = new List<string>();

            foreach (var book in _sweBundles)
            {
                booksTags.Add(book.Tag);
            }
             
            booksTags.Sort();
            return _sweBundles.Find(book => book.Tag == booksTags.Take(1).First());
        }
        /// <summary>
        /// Builds the PDF list once. The bundle list is reloaded first, and SWE's per-book setting
        /// is queried only when the config says to follow SWE settings.
        /// </summary>
        public List<PdfModel> DesignPdfs {
            get {
                if (PDFs != null)
                {
                    return PDFs;
                }

                PDFs = new List<PdfModel>();


                logger.Debug($"Building PDFs design model");

                bool exportPerBookSetting = false;
                RefreshDesignBundlesList();
                if (Config.Project.PDFUseSWESettings) {
                    exportPerBookSetting = sweApplicationProxy.GetExportOnePdfPerBookSetting(this.ProjectId);
                }

                logger.Debug($"PDF related settings: Config use SWE settings: {Config.Project.PDFUseSWESettings}, Config use PDF per book: {Config.Project.PDFExportPerBook}, SWE Setting for PDF Per book: {exportPerBookSetting} ");

                // Makes one PDF per book either when the config asks for it without deferring to
                // SWE, or when it defers and SWE's setting is on. For example, PDFUseSWESettings
                // true, SWE setting false and PDFExportPerBook true still gives a single PDF,
                // because the config's own flag is ignored once SWE settings are used.
                if ((!Config.Project.PDFUseSWESettings && Config.Project.PDFExportPerBook)  ||
                    (Config.Project.PDFUseSWESettings && exportPerBookSetting)) {
                    foreach (var b in _sweBundles) {
                        // Books with no sheet drawing get no PDF; a project with three books, one
                        // of them without sheets, yields two PDFs.
                        if (!isBookValidForPDF(b))
                        {
                            continue;
                        }

                        var pdf = new PdfModel(this, b) {
                            UseBook = true
                        };

                        PDFs.Add(pdf);

                    }
                }
                else {

                    // Single-PDF mode uses the book whose tag sorts first. If that book has no
                    // sheet, no PDF is produced at all, even when other books have sheets.
                    SweBundle bundleToUse = FindFirstBook();
                    if (isBookValidForPDF(bundleToUse))
                    {
                        var pdf = new PdfModel(this, bundleToUse) {
                            UseBook = false
                        };

                        PDFs.Add(pdf);
                    }
                }

                return PDFs;
            }
        }

        /// <summary>
        /// A book qualifies when at least one sheet drawing in Drawings has a BookNumber that
        /// EqualsWith its Tag. The first call therefore builds the Drawings list if it does not
        /// exist yet.
        /// </summary>
        public bool isBookValidForPDF(SweBundle book)
        {                  
            foreach (var drwFile in Drawings)
            {
                if (drwFile.BookNumber.EqualsWith(book.Tag))
                {
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Returns the first PDF from DesignPdfs, or null when no book qualified; reading it builds
        /// the PDF list if needed.
        /// </summary>
        public PdfModel DesignPdf {
            get {
                if(DesignPdfs.Count > 0) {
                    return DesignPdfs.First();
                }

                return null;
                

            }
        }
        /// <summary>
        /// Each project gets its own folder; for example, ProjectId 42 gives
        /// ProjectsExportDirectory\42.
        /// </summary>
        public string ExportProjectDir
        {
            get
            {
                return Path.Combine(
                    SweImplementation.ProjectsExportDirectory,
                    ProjectId.ToString()
                );
            }
        }

        /// <summary>
        /// The subfolder names below come from SWE settings. As with any Path.Combine, a setting
        /// that holds an absolute path replaces the project export folder entirely.
        /// </summary>
        public string ExportProjectDrawingDir {
            get {
                return Path.Combine(ExportProjectDir, SweImplementation.GetSettingValue(SsaSettingCode.kSettingFilePDF));
            }
        }

        public string ExportProjectArchiveDir {
            get {
                return Path.Combine(ExportProjectDir, SweImplementation.GetSettingValue(SsaSettingCode.kSettingProjectArchiveDirectory));
            }
        }

        public string ExportProjectPdfDir {
            get {
                return Path.Combine(ExportProjectDir, SweImplementation.GetSettingValue(SsaSettingCode.kSettingProjectPDFFileDirectory));
            }
        }

        public string ExportProjectBomDir {
            get {
                return Path.Combine(ExportProjectDir, SweImplementation.GetSettingValue(SsaSettingCode.kSettingProjectBOMFileDirectory));
            }
        }
        /// <summary>
        /// The order of steps matters. File states are reset first, then the TEWZIP design model is
        /// linked, and a negative ProjectId stops there without linking PDFs, drawings, extracts or
        /// BOM headers. Strategies are rebuilt from config just before the headers are taken, so
        /// any earlier contents of BOMHeadersStrategies are discarded.
        /// </summary>
        public void ToProjectModel(ProjectModel projectModel) {

            projectModel.ResetFileModelsState(false);

            // When 3D processing is on, the TEWZIP model gets the project's 3D assembly path
            // before it is linked.
            if (GlobalConst.PROCESS_3D_PROJECT)
            {
                string path3D = SweImplementation.GetProjectSw3DFilePath();
                Tewzip.Assembly3DPath = path3D;
            }


            projectModel.LinkProjectDesignModel(Tewzip);

            if (this.ProjectId < 0)
                return;


            foreach (var pdf in DesignPdfs) {
                projectModel.LinkPdfFileModel(pdf);
            }

            foreach (var drw in Drawings) {
                projectModel.LinkEdaFileModel(drw);
            }

            var customExtracts = this.GetCustomExtracts();

            foreach (var ce in customExtracts)
            {
                projectModel.LinkEdaFileModel(ce);
            }

            SetupBomStrategies();
            var bomHeaders = this.GetBomHeaders();
            foreach (var bh in bomHeaders)
            {
                projectModel.LinkEdaBomHeader(bh);
            }
        }

        /// <summary>
        /// Pairs project files with export-enabled file configurations that have a nonblank
        /// FileMask. A mask may hold several wildcards separated by '|', and every matching
        /// wildcard adds its own SWERealFileModel, so a file matching two wildcards or two
        /// configurations is linked twice.
        /// </summary>
        private IEnumerable<SWERealFileModel> GetCustomExtracts()

        {
            var files = SweImplementation.Files();

            // The query is deferred, so its filter runs again for every project file in the loop
            // below.
            var fileConfigs = from _fileConfig in ((BasicConfigCollection)SWPDMConfigManager.EpdmConfig(false).Files).ConfigElements
                              where
              !string.IsNullOrWhiteSpace(((EpdmFileConfiguration)_fileConfig.Value).FileMask)
              && ((EpdmFileConfiguration)_fileConfig.Value).DoExport
                              select _fileConfig.Value;

            EwErrorCode err;
            List<SWERealFileModel> customExtracts = new List<SWERealFileModel>();

            foreach (EwAPI.EwProjectFileX file in files)
            {
             
                string filePath = file.getFilePath(out err);
                // Masks are matched against the file name only, not against the folder part of the
                // path.
                string fileName = Path.GetFileName(filePath);
                foreach (var fileConfig in fileConfigs)
                {
                    var fc = (EpdmFileConfiguration)fileConfig;
                   
                    foreach (var m in fc.FileMask.Split(new char[] { '|' }))
                    {
                        // Each wildcard becomes a case-insensitive regex, so the letter case of
                        // the file name does not affect the match.
                        Regex regFileMask = new Regex(StringUtil.ConvertWildcardToRegexp(m), RegexOptions.IgnoreCase);
                        if (regFileMask.IsMatch(fileName))
                        {
                            SWERealFileModel ce = new SWERealFileModel(this, file);
                            ce.FilePath = filePath;  
                            ce.PlmConfig = fc.ModelId;
                            customExtracts.Add(ce);
                        }
                    }

                }
            }

            return customExtracts;
        }

        /// <summary>
        /// Keeps at most one strategy, chosen by an exact, case-sensitive match of BomKind against
        /// ByLocation, Global or ByComponentType. Any other value, such as "global", leaves the
        /// list empty, and ToProjectModel then links no BOM headers.
        /// </summary>
        private void SetupBomStrategies()
        {
            BOMHeadersStrategies.Clear();
            if (Config.BomExport.BomKind.Equals("ByLocation")) {
                BOMHeadersStrategies.Add(new BomHeaderByLocationStrategy(this));
            } else if (Config.BomExport.BomKind.Equals("Global")) {
                BOMHeadersStrategies.Add(new BomHeaderGlobalStrategy(this));
            } else if (Config.BomExport.BomKind.Equals("ByComponentType"))
            {
                BOMHeadersStrategies.Add(new BomHeaderByEntityTypeStrategy(this));
            }
        }

        

        /// <summary>
        /// Get the current directory of SWE project
        /// </summary>
        public string ProjectDir {
            // Reads the folder from the bound project, so _sweProject must be set. This folder
            // also locates metadata.xml.
            get {
                EwErrorCode err;
                return _sweProject.getFolderPath(EwProjectFolderPathValue.kProjectFolderPath, out err);
            }
        }
        /// <summary>
        /// Get the TEWZIP model for the current SWE project
        /// </summary>
        public TewzipModel Tewzip {

            get {
                if (_tewzip == null) {
                    _tewzip = new TewzipModel(this);
                }
                return _tewzip;
            }
        }


        /// <summary>
        /// project name (user version of project ID)
        /// </summary>
        public string Name {
            // Goes through the proxy's current project rather than _sweProject.
            get {
                return SweImplementation.GetCurrentProjectProperty(SweProperties.Name.ToString()) as string;
            }
            set {
                SweImplementation.SetCurrentProjectProperty(SweProperties.Name.ToString(), value);
            }
        }

        public SweConfigurationSection Config { get; }
        public int ProjectId { get; private set; }

        /// <summary>
        /// wrapper for metadata build in SWE
        /// </summary>
        public int MetadataProjectId {
            // Stored in the Project section under SweID. A missing value reads as 0, because
            // Convert.ToInt32 of a null string is 0; text that is not a number throws
            // FormatException.
            get {
                return Convert.ToInt32(GetMetadataProperty(SweIdFromModel(null), "SweID"));
            }
            set {
                SetMetadataProperty(SweIdFromModel(null), "SweID", value.ToString());
            }
        }

        /// <summary>
        /// General-section entries are plain strings and read back as whatever the metadata holds,
        /// including nothing when absent.
        /// </summary>
        public string MetadataVaultName {
            get {
                return GetMetadataProperty("General", "Vault");
            }
            set {
                SetMetadataProperty("General", "Vault", value);
            }
        }

        public string MetadataSWEDatabase {
            get {
                return GetMetadataProperty("General", "SWEDB");
            }
            set {
                SetMetadataProperty("General", "SWEDB", value);
            }
        }

        /// <summary>
        /// Builds a one-piece BOM line for a part that belongs to a harness. The Tag is the harness
        /// tag when bom_har_id is positive and the harness is found, otherwise null, and Location
        /// is always empty.
        /// </summary>
        private BomLine ReadHarnessPart(EwProjectManufacturerPartX harness, EwProjectHarnessManagerX harnessManager) {
            EwErrorCode err;
            int harnessId = harness.getProperty("bom_har_id", out err);
            string reference = harness.getReference(out err);
            string manufacturer = harness.getManufacturer(out err);

            EwProjectHarnessX swHarness = null;

            if (harnessId > 0) {
                swHarness = harnessManager.findEwProjectHarnessByID(harnessId, out err);
            }

            string location = "";

            var pm = new BomLine {
                Manufacturer = manufacturer,
                Reference = reference,
                Location = location,
                Tag = swHarness != null ? swHarness.getTag(out err) : null,
                Quantity = 1
            };
            // FileRefID is set after the initializer so that GetUniqueID runs on the fully
            // populated line.
            pm.FileRefID = pm.GetUniqueID();
            pm.Attributes.Add("COMPONENT_TYPE", BOM_COMPONENTS_TYPE.Harness);
            return pm;
        }

        /// <summary>
        /// Works like ReadHarnessPart but for cables, taking the harness id from cab_har_id;
        /// Location stays empty here as well.
        /// </summary>
        private BomLine ReadHarnessCable(ewProjectCableX cable, EwProjectHarnessManagerX harnessManager, EwProjectLocationManagerX locationManager) {
            EwErrorCode err;
            int harnessId = cable.getProperty("cab_har_id", out err);
            string reference = cable.getReference(out err);
            string manufacturer = cable.getManufacturer(out err);

            EwProjectHarnessX swHarness = null;

            if (harnessId > 0) {
                swHarness = harnessManager.findEwProjectHarnessByID(harnessId, out err);
            }

            string location = "";

            var pm = new BomLine {
                Manufacturer = manufacturer,
                Reference = reference,
                Location = location,
                Tag = swHarness != null ? swHarness.getTag(out err) : null,
                Quantity = 1
            };
            pm.FileRefID = pm.GetUniqueID();
            pm.Attributes.Add("COMPONENT_TYPE", BOM_COMPONENTS_TYPE.Harness);
            return pm;
        }

        /// <summary>
        /// Takes the location from the component's com_loc_id when the part has a component,
        /// otherwise from the part's own location. A part whose location resolves to blank returns
        /// null and is left out of the BOM; for example, a placed component with no location is
        /// dropped.
        /// </summary>
        private BomLine ReadPart(EwProjectManufacturerPartX partX, EwProjectLocationManagerX locationManager) {

            EwErrorCode err;
            EwProjectComponentX component = partX.getEwProjectComponent(out err);
            string reference = partX.getReference(out err);
            string manufacturer = partX.getManufacturer(out err);

            string tag = component != null ? component.getTagPath(out err) : null;

            string location = "";
            if (component != null) {
                int locationId = component.getProperty("com_loc_id", out err);
                // Only a negative id skips the lookup; an id of 0 is still looked up.
                if (locationId >= 0) {
                    EwProjectLocationX swLocation = locationManager.findEwProjectLocationByID(locationId, out err);
                    if (swLocation != null) {
                        location = swLocation.getTagPath(out err);
                    }
                }
            } else {
                EwProjectLocationX compLocation = partX.getEwProjectLocation(out err);
                if (compLocation != null) {
                    location = compLocation.getTagPath(out err);
                }
            }

            if (string.IsNullOrWhiteSpace(location)) {
                return null;
            }

            var pm = new BomLine {
                Manufacturer = manufacturer,
                Reference = reference,
                Location = location,
                Tag = tag,
                Quantity = 1
            };
            pm.FileRefID = pm.GetUniqueID();
            pm.Attributes.Add("COMPONENT_TYPE", BOM_COMPONENTS_TYPE.Part);
            return pm;
        }

        /// <summary>
        /// Unlike ReadPart, keeps a cable even when its location is blank. The location is the tag
        /// path of the location in cab_loc_id_from, used when that id is not negative and resolves
        /// to a location.
        /// </summary>
        private BomLine ReadCable(ewProjectCableX cable, EwProjectLocationManagerX locationManager) {

            EwErrorCode err;
            string reference = cable.getReference(out err);
            string manufacturer = cable.getManufacturer(out err);
            string tag = cable.getTag(out err);
            string location = "";
            int locationId = cable.getProperty("cab_loc_id_from", out err);
            if (locationId >= 0) {
                EwProjectLocationX swLocation = locationManager.findEwProjectLocationByID(locationId, out err);
                if (swLocation != null) {
                    location = swLocation.getTagPath(out err);
                }
            }
            var pm = new BomLine {
                Manufacturer = manufacturer,
                Reference = reference,
                Location = location,
                Tag = tag,
                Quantity = 1
            };
            pm.FileRefID = pm.GetUniqueID();
            // Here COMPONENT_TYPE holds the enum's name as a string, whereas the part and harness
            // readers store the enum value itself.
            pm.Attributes.Add("COMPONENT_TYPE", BOM_COMPONENTS_TYPE.Cable.ToString());
            return pm;
        }

        /// <summary>
        /// Reads one kind of BOM directly from the design objects. Part mode reads every
        /// manufacturer part through ReadPart, harness-bound ones included. Harness mode keeps only
        /// parts and cables with a positive harness id, and Cable mode reads every cable. Every
        /// line has quantity 1, and library codes are attached at the end.
        /// </summary>
        public BomBase ReadBomFromDesign(BOM_COMPONENTS_TYPE bomComponentsType) {
            logger.Debug($"Reading {bomComponentsType} BOM from design ");
            BomBase bom = new BomBase();

            EwErrorCode err;
            // All four managers are fetched whatever the mode, and each one needs a bound
            // _sweProject.
            EwProjectManufacturerPartManagerX partMngr = _sweProject.getEwProjectManufacturerPartManager(out err);
            EwProjectCableManagerX cableMngr = _sweProject.getEwProjectCableManager(out err);
            EwProjectLocationManagerX locationMngr = _sweProject.getEwProjectLocationManager(out err);
            EwProjectHarnessManagerX harMngr = _sweProject.getEwProjectHarnessManager(out err);

            /* Reading parts */
            if (bomComponentsType == BOM_COMPONENTS_TYPE.Part || 
                bomComponentsType == BOM_COMPONENTS_TYPE.Harness) {
                foreach (EwProjectManufacturerPartX part in partMngr.getEwProjectManufacturerPartArray(out err)) {
                    part.getEwProjectComponent(out err);
                    int harnessId = part.getProperty("bom_har_id", out err);
                    BomLine pm = null;
                    // In Harness mode a part with bom_har_id 0 leaves pm null and is skipped. In
                    // Part mode the assignment below sets pm regardless, so harness membership
                    // does not matter there.
                    if (harnessId > 0 && bomComponentsType == BOM_COMPONENTS_TYPE.Harness) {
                        /*part belongs to harness */
                        pm = ReadHarnessPart(part, harMngr);
                    }

                    if (bomComponentsType == BOM_COMPONENTS_TYPE.Part) {
                        pm = ReadPart(part, locationMngr);
                    }

                    bool excludeFromBill = part.getExcludeFromBillOfMaterials(out err);
                    // A part is dropped for exclusion only when its own flag and
                    // RespectExcludeFromBOM are both true; the cable loop below makes no such
                    // check.
                    if (pm != null && !(excludeFromBill && Config.BomExport.RespectExcludeFromBOM)) {
                        bom.AddBomLine(pm);
                    }
                }
            }

            /* Reading cables */
            if (bomComponentsType == BOM_COMPONENTS_TYPE.Cable || 
                bomComponentsType == BOM_COMPONENTS_TYPE.Harness) {
                foreach (ewProjectCableX cable in cableMngr.getEwProjectCableArray(out err)) {
                    BomLine pm = null;
                    int harnessId = cable.getProperty("cab_har_id", out err);
                    if (harnessId > 0 && bomComponentsType == BOM_COMPONENTS_TYPE.Harness) {
                        /* cable belongs to harness */
                        pm = ReadHarnessCable(cable, harMngr, locationMngr);
                    } 
                    if (bomComponentsType == BOM_COMPONENTS_TYPE.Cable) {
                        pm = ReadCable(cable, locationMngr);
                    }
                    if (pm != null) {
                        bom.AddBomLine(pm);
                    }
                }
            }
            // Runs over every collected line, so an empty BOM triggers no library lookups.
            AddLibraryInfoForBom(bom);
            logger.Debug($"Read {bom.Lines.Count} components from design ");
            return bom;
        }

        /// <summary>
        /// Looks up each line by manufacturer and reference in a new SweLibraryModel. When a part
        /// is found with a non-null LibraryCode, the line's Library attribute is set or
        /// overwritten; lines without a match get no Library attribute.
        /// </summary>
        private void AddLibraryInfoForBom(BomBase bomBase) {
            IEdaLibrary librarymodel = new SweLibraryModel(Config, SweImplementation);
            foreach (var line in bomBase.Lines) {
                var partModel = librarymodel.SearchPartByManufacturerAndReference(line.Manufacturer, line.Reference);

                if(partModel != null) {
                    var lcode = partModel.GetFieldValue("LibraryCode");
                    if(lcode != null) {
                        line.Attributes["Library"] = lcode;
                    }
                }
            }
        }

        /// <summary>
        /// A missing configuration or BomType Design reads the BOM from the design. Report loads a
        /// CSV from the project's BOM export folder, with BomReport as the file name. The extension
        /// check is case-sensitive, so a name ending in .CSV only logs an error, and any other
        /// BomType leaves the BOM empty.
        /// </summary>
        private EdaBom GetBomForComponentType( SweBomConfiguration bomConfig, BOM_COMPONENTS_TYPE componentsType) {
            
            var bom = new EdaBom(bomConfig);
            if (bomConfig ==null || bomConfig.BomType.Equals(BOM_TYPE_DESIGN))
            { 
                bom.AddFromBom(ReadBomFromDesign(componentsType));
            } else if (bomConfig.BomType.Equals(BOM_TYPE_REPORT))
            {
                if (bomConfig.BomReport.EndsWith(".csv")){
                    bom.LoadFromReportFile(Path.Combine(ExportProjectBomDir, bomConfig.BomReport));
                }
                else {
                    logger.Error($"BOM Report for must be a CSV file ({bomConfig.BomReport.EndsWith(".csv")})");
                }
            }
            logger.Debug($"Read Bom for component type {componentsType.ToString()}. Size: {bom.Lines.Count}");
            return bom;
        }

        /// <summary>
        /// Returns the cached global BOM unless forceRead is set. Each rebuild reads all three
        /// component BOMs, including those that the Include flags then leave out.
        /// </summary>
        public BomBase GetGlobalBom(bool forceRead = false) {

            if (_designBom != null && !forceRead)                
                return _designBom;

            // The cache field is replaced before reading, so merging starts from an empty BOM.
            _designBom = new BomBase();

            logger.Debug("GetGlobalBom: Reading Parts BOM from SWE");
            var partConf = Config.Boms[PARTS_BOM_CONFIG];
            var BomParts = GetBomForComponentType(partConf, BOM_COMPONENTS_TYPE.Part);
            logger.Debug("GetGlobalBom: Reading Cables BOM from SWE");
            var cableConf = Config.Boms[CABLES_BOM_CONFIG];
            var BomCables = GetBomForComponentType(cableConf, BOM_COMPONENTS_TYPE.Cable);
            logger.Debug("GetGlobalBom: Reading Harnesses BOM from SWE");
            var harnessConf = Config.Boms[HARNESSES_BOM_CONFIG];
            var BomHarness = GetBomForComponentType(harnessConf, BOM_COMPONENTS_TYPE.Harness);

            // Lines are merged in the order parts, cables, harnesses.
            if (Config.BomExport.IncludeParts)
            {
                _designBom.AddFromBom(BomParts);
            }

            if (Config.BomExport.IncludeCables)
            {
                _designBom.AddFromBom(BomCables);
            }

            if (Config.BomExport.IncludeHarnesses)
            {
                _designBom.AddFromBom(BomHarness);
            }

            return _designBom;
        }

        /// <summary>
        /// Unlike Drawings, this is rebuilt from the proxy's locations on every read, so each read
        /// returns new SweLocation objects.
        /// </summary>
        public List<SweLocation> Locations {
            get {
                _locations = new List<SweLocation>();

                var locations = SweImplementation.Locations;
                foreach (var location in locations) {
                    _locations.Add(new SweLocation(this, location));
                }
                return _locations;
            }
        }

        /// <summary>
        /// Creates a SweApplicationProxy from Config when none is set. The setter replaces the
        /// proxy for later calls, but drawings, PDFs and bundles already cached are not rebuilt.
        /// </summary>
        public ISweApplicationProxy SweImplementation {
            get {
                if (sweApplicationProxy == null)
                    sweApplicationProxy = new SweApplicationProxy(Config, null);
                return sweApplicationProxy;
            }
            set {
                this.sweApplicationProxy = value;
            }
        }


        /// <summary>
        /// Closes only the two SQL connections; the COM objects are left as they are, and unsaved
        /// metadata is not written.
        /// </summary>
        public void Dispose() {
            _projectDbConnection?.Dispose();
            _projectsDbConnection?.Dispose();
        }


        /// <summary>
        /// Saves the SWE project first, then writes metadata.xml.
        /// </summary>
        public void Save() {
            SweImplementation.Save();
            SaveMetadata();
        }

        public void SaveMetadata() {
            metadata.Save(MetadataFile);
        }

        /// <summary>
        /// A missing file leaves the in-memory metadata unchanged.
        /// </summary>
        private void LoadMetadata() {
            if (File.Exists(MetadataFile)) {
                metadata.Load(MetadataFile);
            }
        }

        /// <summary>
        /// Removes both the file and the in-memory values, so none of the old values survives a
        /// later SaveMetadata.
        /// </summary>
        public void ClearMetadata() {
            if (File.Exists(MetadataFile)) {
                File.Delete(MetadataFile);
            }

            metadata.Clear();
        }

        /// <summary>
        /// Lives in the project folder, so it follows ProjectDir and needs a bound project.
        /// </summary>
        private string MetadataFile {
            get {
                return Path.Combine(ProjectDir, "metadata.xml");
            }
        }

        /// <summary>
        /// Holds the project-level PDM file id in the Project section; reads 0 when unset.
        /// </summary>
        public int EpdmFileId {
            get {
                return GetEpdmFileId(null);
            }
            set {
                SetEpdmFileId(null, value);
            }
        }



        /// <summary>
        /// Resets the SW model to a new load, should be used after an operation that could have invalidated the com objects loaded
        /// </summary>
        public void ResetComPointersInSwe() {
            // The proxy reloads its project reference first, so that SweProject below returns the
            // fresh COM object. Drawings keep their models but reset their file pointers, and the
            // bundle list is rebuilt; cached PDFs and the TEWZIP model are kept.
            this.SweImplementation.ResetProjectReference();
            _sweProject = SweImplementation.SweProject;
            if (drawings != null) {
                foreach(var d in drawings) {
                    d.ResetSweFileComPointer();
                }
            }
            _sweBundles = null;
            RefreshDesignBundlesList();
        }


        public void OpenInSwe() {
            this.SweImplementation.OpenProject(this.ProjectId);
        }

        /// <summary>
        /// Passes both PDF flags to the proxy, which decides between one PDF and one per book.
        /// </summary>
        public void ExportPdf(string fullPathToPdf) {
            SweImplementation.ExportProjectPdf(ProjectId, fullPathToPdf, Config.Project.PDFExportPerBook,Config.Project.PDFUseSWESettings);
        }
        /// <summary>
        /// Export options are read from PdmConfig.conf next to the entry assembly, or next to this
        /// assembly when there is no entry assembly. If no object is selected for export, nothing
        /// is exported. After the SWE export the project is reopened and its COM pointers
        /// refreshed.
        /// </summary>
        public void ExportAll(bool exportPdf = false) {
            var customPdmConfig = new SW.Common.PDMConfig();

            // CodeBase is a URI, so it is turned into a local path before taking the directory.
            var exeLocation = Path.GetDirectoryName(new System.Uri((System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).CodeBase).LocalPath);

            customPdmConfig.LoadFromFile(Path.Combine(exeLocation, "PdmConfig.conf"));


            if (!SetObjectsExportOptions(customPdmConfig)){
                logger.Debug("No derived data selected for export, so skipping export from SWE operation");
                return;
            }

            SweImplementation.ExportAll(ProjectId, customPdmConfig);

            // The PDF is written to the first design PDF's path; this extra export runs only when
            // requested and only when a PDF qualified.
            if (exportPdf && DesignPdf != null) {
                ExportPdf(DesignPdf.FilePath);
            }

            // Reopening and resetting after the export keeps the cached COM handles in step with
            // the project that SWE now has open.
            OpenInSwe();
            ResetComPointersInSwe();
        }
        /// <summary>
        /// True only when the EPDM configuration exists, has an entry for the key and that entry's
        /// DoExport is true. A missing entry gives false through the null-conditional operator.
        /// </summary>
        public bool IsObjectToExport(string plmConfigKey) {
            var configurationSection = SW.Common.Configs.SWPDMConfigManager.EpdmConfig(false);
            if (configurationSection == null)
                return false;
            return configurationSection.Files[plmConfigKey]?.DoExport == true;
        }
        /// <summary>
        /// Writes the SWE export flags into customPdmConfig and reports whether the TEWZIP, the
        /// design PDF or the drawings are selected. The PDF selection only counts towards the
        /// result, because the PDF export flag itself is set to false here. All drawings follow the
        /// PlmConfig of the first drawing.
        /// </summary>
        private bool SetObjectsExportOptions(SW.Common.PDMConfig customPdmConfig) {
            var export_something = false;
            if (Tewzip != null) {
                var export = IsObjectToExport(Tewzip.PlmConfig);
                customPdmConfig.SetTewzipExport(export);
                export_something |= export;
            }
            if (DesignPdf != null) {
                var export = IsObjectToExport(DesignPdf.PlmConfig);
                customPdmConfig.SetPDFExport(false);
                export_something |= export;
            }
            if (Drawings.Count > 0) {
                var export = IsObjectToExport(Drawings.First().PlmConfig);
                customPdmConfig.SetDrawingExport(export);
                customPdmConfig.SetDrawingsFormat(this.Config.Project.DWGFormat);

                // TryGetValue writes null into version when the key is missing, so the fallback
                // "23" has to be set again.
                string version = "23";
                if (!GlobalConst.DRAWING_VERSIONS.TryGetValue(this.Config.Project.DWGDXFVersion, out version)) {
                    version = "23";
                }

                customPdmConfig.SetDWG_DXF_Version(version);


                export_something |= export;
            }

            // These two flags are set even when nothing is selected and the method returns false.
            customPdmConfig.SetPDFPerBookExport(Config.Project.PDFExportPerBook);
            customPdmConfig.SetEPDMBOMExport(false);
            return export_something;

        }
        /// <summary>
        /// Maps a file model to its metadata section: null means the project itself, giving the
        /// section Project; otherwise the model's SweId names the section.
        /// </summary>
        private static string SweIdFromModel(EdaFileModel edaFileModel) {
            string sectionName = "Project";
            if (edaFileModel != null) {
                sectionName = edaFileModel.SweId;
            }
            return sectionName;
        }

        internal void SetEpdmFileId(EdaFileModel edaFileModel, int value) {
            SetMetadataProperty(SweIdFromModel(edaFileModel), "EpdmFileID", value.ToString());
        }
        /// <summary>
        /// A missing value reads as 0; text that is not a number throws from Convert.ToInt32.
        /// </summary>
        internal int GetEpdmFileId(EdaFileModel edaFileModel) {
            var v = GetMetadataProperty(SweIdFromModel(edaFileModel), "EpdmFileID");
            if (v == null) return 0;
            return Convert.ToInt32(v);
        }

        internal void SetEpdmFileVersion(EdaFileModel edaFileModel, int value) {
            SetMetadataProperty(SweIdFromModel(edaFileModel), "ExpectedEpdmFileVersion", value.ToString());
        }
        internal int GetEpdmFileVersion(EdaFileModel edaFileModel) {
            var v = GetMetadataProperty(SweIdFromModel(edaFileModel), "ExpectedEpdmFileVersion");
            if (v == null) return 0;
            return Convert.ToInt32(v);
        }

        private string GetMetadataProperty(string sectionName, string propertyName) {
            return metadata.GetValue(sectionName, propertyName);
        }

        private void SetMetadataProperty(string sectionName, string propertyName, string propertyValue) {
            metadata.SetValue(sectionName, propertyName, propertyValue);
        }

        /// <summary>
        /// The order of steps matters. Unarchiving gives the new ProjectId, and the project is
        /// opened and the proxy reference reset before _sweProject is taken. Name is set through
        /// the proxy's current project only after opening. Metadata is then read from the restored
        /// project's folder, while cached drawings, bundles, PDFs and the language list are kept.
        /// </summary>
        public void RestoreProject(string projectName, string containerPath) {
            ProjectId = SweImplementation.UnarchiveProject(containerPath);
            SweImplementation.OpenProject(ProjectId);
            SweImplementation.ResetProjectReference();
            _sweProject = SweImplementation.SweProject;
            Name = projectName;

            LoadMetadata();
        }

        /// <summary>
        /// Templates folder reader
        /// </summary>
        public string ProjectsTemplatesDir {
            get {
                return SweImplementation.GetSettingValue(SsaSettingCode.kSettingUserTemplatesDirectory);
            }
        }
        /// <summary>
        /// Reads each field through GetFieldValue, so an unknown name gives the "Unkown property"
        /// text rather than an error; a field listed twice keeps a single entry.
        /// </summary>
        public Dictionary<string,object> GetProperties(List<string> fields) {
            Dictionary<string, object> values = new Dictionary<string, object>();

            foreach(var f in fields) {
                values[f] = this.GetFieldValue(f);
            }
            return values;
        }
        /// <summary>
        /// Applies properties in dictionary order. The first invalid name, the read-only ID or a
        /// SWE error throws, and properties applied earlier stay applied in the project. Values
        /// must be non-null, because each is turned into text with ToString.
        /// </summary>
        public void SetProperties(Dictionary<string, object> props) {

            foreach (var kp in props) {
                int idx = 0;
                string language;
                string name = kp.Key;
                object value = kp.Value;

                // idx is -1 when the name has no index part, and that -1 is passed unchanged to
                // the indexed setters.
                var code = GetPropertyCodeAndIndex(name, out idx, out language);


                if (string.IsNullOrEmpty(language)) {
                    language = defaultLanguage;
                }


                string strValue = value.ToString();

                logger.Debug("Project SetProperties: name " + name + " = value " + strValue);
                EwErrorCode err;
                switch (code) {
                    case SweProperties.ContractNumber:
                        err = _sweProject.setContractNumber(strValue); break;
                    case SweProperties.CustomerAddress1:
                        err = _sweProject.setCustomerAddress1(strValue); break;
                    case SweProperties.CustomerAddress2:
                        err = _sweProject.setCustomerAddress2(strValue); break;
                    case SweProperties.CustomerAddress3:
                        err = _sweProject.setCustomerAddress3(strValue); break;
                    case SweProperties.CustomerName:
                        err = _sweProject.setCustomerName(strValue); break;
                    case SweProperties.DrawingOfficeAddress1:
                        err = _sweProject.setDrawingOfficeAddress1(strValue); break;
                    case SweProperties.DrawingOfficeAddress2:
                        err = _sweProject.setDrawingOfficeAddress2(strValue); break;
                    case SweProperties.DrawingOfficeAddress3:
                        err = _sweProject.setDrawingOfficeAddress3(strValue); break;
                    case SweProperties.DrawingOfficeName:
                        err = _sweProject.setDrawingOfficeName(strValue); break;
                    case SweProperties.ID:
                        throw new ArgumentException(string.Format("Swe Project property {0} is Readonly", code));
                    case SweProperties.Name:
                        err = _sweProject.setName(strValue); break;
                    case SweProperties.Description:
                        // Description always writes translation slot 0 in the primary project
                        // language. DescriptionLang writes slot 0 in the language taken from the
                        // name, which defaults to "en".
                        err = _sweProject.setTranslatedData(0, CurrentLanguage, strValue); break;
                    case SweProperties.DescriptionLang:
                        err = _sweProject.setTranslatedData(0, language, strValue); break;
                    case SweProperties.TranslatedData:
                        err = _sweProject.setTranslatedData(idx, CurrentLanguage, strValue); break;
                    case SweProperties.TranslatedDataLang:
                        err = _sweProject.setTranslatedData(idx, language, strValue); break;
                    case SweProperties.UserData:
                        err = _sweProject.setUserData(idx, strValue); break;
                    default:
                        throw new ArgumentException("SWE: set property: Not valid property name for SWE: " + name);
                }
                // Any positive SWE error code counts as failure.
                if (err > 0) {
                    throw new InvalidOperationException(string.Format("SWE: set property: error {0} while updating {1} with {2}", err, name, strValue));
                }
            }

        }
        /// <summary>
        /// Reads one project property by its parsed name. Unlike SetProperties, an unrecognised
        /// name does not throw but returns an "Unkown property" message string; a positive SWE
        /// error code throws InvalidOperationException.
        /// </summary>
        public virtual object GetFieldValue(string field) {

            logger.Debug("Project: GetFieldValue: " +field);
            object value;
            int idx = 0;
            string language;
            

            var code = GetPropertyCodeAndIndex(field, out idx, out language);

           
            EwErrorCode err = EwErrorCode.EW_NO_ERROR;
            if (string.IsNullOrEmpty(language)) {
                language = defaultLanguage;
            }
             
            switch (code) {
                case SweProperties.ContractNumber:
                    value =  _sweProject.getContractNumber(out err); break;
                case SweProperties.CustomerAddress1:
                    value =  _sweProject.getCustomerAddress1(out err); break;
                case SweProperties.CustomerAddress2:
                    value =  _sweProject.getCustomerAddress2(out err); break;
                case SweProperties.CustomerAddress3:
                    value =  _sweProject.getCustomerAddress3(out err); break;
                case SweProperties.CustomerName:
                    value =  _sweProject.getCustomerName(out err); break;
                case SweProperties.DrawingOfficeAddress1:
                    value =  _sweProject.getDrawingOfficeAddress1(out err); break;
                case SweProperties.DrawingOfficeAddress2:
                    value =  _sweProject.getDrawingOfficeAddress2(out err); break;
                case SweProperties.DrawingOfficeAddress3:
                    value =  _sweProject.getDrawingOfficeAddress3(out err); break;
                case SweProperties.DrawingOfficeName:
                    value =  _sweProject.getDrawingOfficeName(out err); break;
                case SweProperties.ID:
                    // ID is read without an error code, so err keeps its initial EW_NO_ERROR.
                    value =  _sweProject.getID(); break;
                case SweProperties.Name:
                    value =  _sweProject.getName(out err); break;
                case SweProperties.Description:
                    value =  _sweProject.getTranslatedData(0, CurrentLanguage, out err); break;
                case SweProperties.DescriptionLang:
                    value =  _sweProject.getTranslatedData(0, language, out err); break;
                case SweProperties.TranslatedData:
                    value =  _sweProject.getTranslatedData(idx, CurrentLanguage, out err); break;
                case SweProperties.TranslatedDataLang:
                    value = _sweProject.getTranslatedData(idx, language, out err); break;
                case SweProperties.UserData:
                    value =  _sweProject.getUserData(idx, out err); break;
                default:
                    value = "Unkown property: " + field;
                    break;
            }

            if (err > 0) {
                throw new InvalidOperationException(String.Format(string.Format("SWE: get property: error {0} while reading {1}", err, field)));
            }
            return value;
        }

        public bool RemoveDesign(int projectIdToRemove) {
            logger.Debug($"{nameof(RemoveDesign)}: Removing SWE design {projectIdToRemove}");
            bool res = SweImplementation.RemoveDesign(projectIdToRemove);

            logger.Debug($"Remove SWE design operation result is : {res}");
            return res;

        }

        public int Exists(string name) {
            return SweImplementation.ProjectExists(name);
        }

        /// <summary>
        /// Splits a field name into a property code, index text and language through StringUtil.
        /// Index text that parses gives that number, for example "3" gives 3; text that does not
        /// parse gives 0; no index text gives -1.
        /// </summary>
        public static SweProperties GetPropertyCodeAndIndex(string field, out int index, out string language) {
            string sIndex = null;
            var property = SW.Common.StringUtil.GetPropertyCodeAndVariable<SweProperties>(field, out sIndex, out language);
            if (!string.IsNullOrEmpty(sIndex)) {
                index = (int.TryParse(sIndex, out index) ? index : 0);
                return property;
            } else {
                index = -1;
                return property;
            }
        }


        /// <summary>
        /// Opened lazily on first use and kept open until Dispose; a failed open is tried again on
        /// the next use. The database name is built from
        /// ProjectId, so the connection stays bound to the id in effect when it was first opened.
        /// </summary>
        public SqlConnection ProjectDbConnection {
            get {

                if (_projectDbConnection == null) {
                    // For example, ProjectId 42 gives the database tew_project_data_42.
                    string connectionString = SweImplementation.BuildConnectionString($"tew_project_data_{ProjectId}");

                    _projectDbConnection = new SqlConnection(connectionString);
                    try { 
                        _projectDbConnection.Open();
                    } catch (SqlException e) {
                        _projectDbConnection = null;
                        throw new ConfigException("ProjectDBConnectionError", e, connectionString);
                    }
                }
                return _projectDbConnection;
            }
        }

        /// <summary>
        /// Follows the same lazy open-and-retry pattern as ProjectDbConnection, but against the
        /// shared tew_app_project database, so it does not depend on ProjectId.
        /// </summary>
        public SqlConnection ProjectsDbConnection {
            get {

                if (_projectsDbConnection == null) {
                    string connectionString = SweImplementation.BuildConnectionString("tew_app_project");

                    _projectsDbConnection = new SqlConnection(connectionString);
                    try { 
                        _projectsDbConnection.Open();
                    } catch (SqlException e) {
                        _projectsDbConnection = null;
                        throw new ConfigException("ProjectDBConnectionError", e, connectionString);
                    }
                }

                return _projectsDbConnection;
            }
        }
        /// <summary>
        /// The command is disposed when the method returns, but the reader stays open on the shared
        /// connection and the caller must dispose it. With SqlClient, a connection holds one open
        /// reader at a time unless its connection string enables multiple active result sets.
        /// </summary>
        public SqlDataReader SQLExecute(string select, bool project = true) {
            logger.Debug("SQLExecute: "+ select);
            using (var cmd = (project ? ProjectDbConnection : ProjectsDbConnection).CreateCommand()) {
                cmd.CommandText = select;

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there are no rows; a database
        /// NULL comes back as DBNull.Value, not null.
        /// </summary>
        public object SQLReadSingleValue(string select, bool project = true) {
            using (SqlDataReader reader = SQLExecute(select, project)) {
                while (reader.Read()) {
                    return reader.GetValue(0);
                }
            }

            return null;
        }

        /// <summary>
        /// Calls action once per row with a new dictionary keyed by column name; when column names
        /// repeat, the later column wins. SQL errors are logged with the statement and rethrown,
        /// while exceptions from action propagate without logging.
        /// </summary>
        public void IterateSqlSelect(bool project, string sqlText, Action<Dictionary<string,object>> action) {
            try { 
                using (SqlDataReader reader = SQLExecute(sqlText, project)) {

                    while (reader.Read()) {
                       var dict = new Dictionary<string, object>();

                       for(int i=0; i < reader.FieldCount; i++) {
                            dict[reader.GetName(i)] = reader.GetValue(i);
                        }
                        action(dict);
                      
                    }
                }
            }
            catch(SqlException e) {
                logger.ErrorFormat("Failed to execute SQL {0}. Message: {1}", sqlText, e.ToString());
                throw;
            }
         
        }
        
        /// <summary>
        /// Null until RefreshDesignBundlesList has run, for example before DesignPdfs or Bundle is
        /// first used.
        /// </summary>
        public List<SweBundle> SweBundles {
            get {
                return _sweBundles;
            }
        }

        /// <summary>
        /// Loads the bundles on demand; returns null when no bundle has that ID.
        /// </summary>
        public SweBundle Bundle(int bundleId) {
            if (_sweBundles == null)
                RefreshDesignBundlesList();
            return _sweBundles.Find(b => b.ID == bundleId);
        }
        /// <summary>
        /// Replaces the bundle list with new SweBundle objects for every book and requires a bound
        /// project. The book array's error code passes through SweHelper.CheckSWEError before the
        /// list is touched.
        /// </summary>
        public void RefreshDesignBundlesList() {
            EwErrorCode err;
            _booksManager = _sweProject.getEwProjectBookManager(out err);
            var booksArray = _booksManager.getEwProjectBookArray(out err);
            SweHelper.CheckSWEError(err, "getEwProjectBookArray");
            _sweBundles = new List<SweBundle>();
            foreach (EwAPI.EwProjectBookX b in booksArray) {
                 _sweBundles.Add(new SweBundle(this, b));
            }
        }
        /// <summary>
        /// Checks if any files from the project are opened.
        /// </summary>
        /// <returns>True if any of the files are opened.</returns>
        public bool CheckIfDrawingsOpened()
        {
            logger.Debug("Checking if any SWE files are opened");
            EwErrorCode err;
            
            var files_manager = _sweProject.getEwProjectFileManager(out err);
            SweHelper.CheckSWEError(err, "getEwProjectFileManager");
            var files_array = (Array)files_manager.getEwProjectFileArray(out err);
            SweHelper.CheckSWEError(err, "getEwProjectFileArray");

            bool any_opened = false;
            // A file counts as open when its lock fails; a successful lock is released straight
            // away. The loop stops at the first open file, so only that file is logged.
            foreach (IEwProjectFileX f in files_array)
            {
                err = f.@lock();
                if (err == 0)
                {
                    err = f.unLock();
                }
                else
                {
                    logger.Debug("Project file " + f.getFilePath(out err) + " is opened");
                    any_opened = true;
                    break;
                }
            }
            return any_opened;
        }
    }
}
