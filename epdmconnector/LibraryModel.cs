/*
 * Keeps the library root folder's purchased-part file models in step with the EDA library.
 * SearchParts finds EDA parts, creates one PurchasedPartFileModel per part under RootFolder unless
 * a model with the same default name exists, then searches the vault for models not yet found. The
 * other instance methods work on those models: they tie BOM lines to them, add 3D CAD references
 * and move files whose calculated location changed. CheckLibraryFolder creates the root folder in
 * the vault when it is absent, so it runs before searches. Static helpers save and load a
 * missing-parts report as Metadata sections named Part_0, Part_1 and so on, each holding
 * Manufacturer and Reference values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPDM.Interop.epdm;
using epdmconnector.EpdmObjects;
using SW.Common;
using SW.Common.Bom;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;
using StringUtil = SW.Common.StringUtil;

namespace epdmconnector
{
    /// <summary>
    /// Library model manages library for file models
    /// All file models and folders are created inside library root folder.
    /// The path of the model inside the library reflects path of part in library.
    /// </summary>
    public class LibraryModel
    {
        internal IEpdmConnectionManager Connection;
        internal IEdaLibrary EdaLibrary;

        private static readonly ILog _logger = LogManager.GetLogger("library");

        /// <summary>
        /// Report file name, placed under the user settings directory by MissingPartsReportName.
        /// </summary>
        private const string MISSING_PARTS_REPORT_FILE = "missing_parts_report.xml";
        private const string MISSING_PARTS_REPORT_SECTION_NAME = "Part";
        private const string MISSING_PARTS_REPORT_MANUFACTURER = "Manufacturer";
        private const string MISSING_PARTS_REPORT_REFERENCE = "Reference";

        public LibraryModel(IEpdmConnectionManager connection, IEdaLibrary sweLibrary)
        {
            this.Connection = connection;
            this.EdaLibrary = sweLibrary;
            // The root folder is resolved from the "LibraryFolder" config entry.
            this.RootFolder = new FolderModel(connection, "LibraryFolder");
        }

        /// <summary>
        /// Library root folder model.
        /// </summary>
        public FolderModel RootFolder { get; }

        /// <summary>
        /// Return file models collection for file models types of the library.
        /// </summary>
        public IEnumerable<FileModel> FileModels
        {
            // Only PurchasedPartFileModel entries are returned, so other model types in the root
            // folder are skipped here.
            get { return this.RootFolder.FileModels.OfType<PurchasedPartFileModel>(); }
        }

        /// <summary>
        /// Search parts by given names in PLM, create file model and link them. 
        /// </summary>
        /// <param name="partsList">List of parts to search</param>
        public void SearchParts(List<MissingPart> partsList)
        {
            // library folder and related locations might be absent, we need them for searching
            this.CheckLibraryFolder(false, false);

            IEnumerable<EdaPurchasedPartModel> parts;
            // A null or empty list means the whole EDA library is searched. Otherwise each
            // manufacturer/reference pair is looked up on its own, and pairs with no match are
            // dropped without notice.
            if (partsList == null || partsList.Count == 0)
            {
                parts = this.EdaLibrary.SearchParts();
            }
            else
            {
                List<EdaPurchasedPartModel> searchResults =
                    new List<EdaPurchasedPartModel>(partsList.Count);
                foreach (var missingPart in partsList)
                {
                    var foundPart = this.EdaLibrary.SearchPartByManufacturerAndReference(missingPart.Manufacturer, missingPart.Reference);
                    if (foundPart != null)
                        searchResults.Add(foundPart);
                }
                parts = searchResults;
            }

            foreach (var edaPart in parts)
            {
                // Skips any part whose name already matches an existing model, ignoring case, so
                // calling this again does not add duplicate models.
                if (RootFolder.FileModels.Exists(part =>
                    string.Equals(part.DefaultFileNameFromEda, edaPart.PlmNameWithExtension,
                        StringComparison.OrdinalIgnoreCase))) continue;
                var m = new PurchasedPartFileModel(this.Connection, RootFolder, edaPart, edaPart.PlmConfig);
                this.RootFolder.AddFileModel(m);
            }

            // The count covers every model in the root folder, including ones added by earlier
            // calls.
            _logger.Debug($"Found {this.RootFolder.FileModels.Count()} parts in SWE library");

            // second pass search for files for which search concrete search was not got results
            _logger.Debug("Searching for parts in PDM folder " + RootFolder.LocalPath);
            // Only models not yet marked as searched are passed to the vault search.
            this.Connection.SearchFilesInVault(this.RootFolder.FileModels.FindAll(part => !part.SearchedInPlm), this.RootFolder.FolderId, true, true);
        }

        /// <summary>
        /// Add external links of new versions for parts to file cards from part configuration 3D representation
        /// </summary>
        public void AddExternalLinksForParts()
        {
            _logger.Debug("Updating external links in PDM for parts started");

            // EdaLibrary must be a SweLibraryModel here, because the cast result is used directly.
            var path3DParts = ((EdaLibrary as SweLibraryModel).SweImplementation).PathTo3DParts;

            var folder3d = Connection.GetFolderFromPath(path3DParts);
            // A folder outside the vault is only logged, and the parts are still processed.
            if (folder3d == null)
            {
                _logger.Warn("3D folder path is not inside the vault!");
            }

            if (((EdaLibrary as SweLibraryModel).SweImplementation).GetCopy3DPartsSettingValue)
            {
                _logger.Warn("Copy 3D parts setting is set!");
            }

            foreach (var f in FileModels)
            {
                if (!(f.EdaFile is EdaPurchasedPartModel))
                    continue;
                var part = f.EdaFile as SweManufacturerPart;
                // Requires a SweManufacturerPart with a non-null swePart. Other EDA file types are
                // skipped.
                if (part is not { swePart: not null })
                    continue;
                try
                {
                    // Parts with a blank 3D path are skipped. The path is then combined with the
                    // 3D folder and normalised: for example, "C:\Lib\3D" with "..\Res\a.step"
                    // gives "C:\Lib\Res\a.step", and a rooted path replaces the folder entirely.
                    if (string.IsNullOrWhiteSpace(part.swePart.get3DPartPath(out var result)))
                        continue;
                    var path = part.swePart.get3DPartPath(out result);
                    var fullPath = Path.GetFullPath(Path.Combine(path3DParts, path));
                    _logger.Debug("Part " + part.PartId + " has 3D representation set to the path " + fullPath);
                    f.AddCadReferenceToFile(fullPath);
                }
                catch (Exception ex)
                {
                    // A failure is logged for that part only, and the loop continues with the next
                    // part.
                    _logger.Error("Error while processing the part " + part.PartId + ": " + ex.Message);
                }
            }

            _logger.Debug("Updating external links in PDM for parts complete");
        }

        /// <summary>
        /// Searches Library in PLM and SWE Libraries for all parts from BOM
        /// </summary>
        public void SearchPartsFromBOM(BomBase bom)
        {
            var partsList = new List<MissingPart>();
            // One search entry is made per distinct FileRefID. The reference found must be a
            // BomLine, or the cast throws.
            foreach (var refid in bom.Lines.Select(l => l.FileRefID).Distinct())
            {
                var line = (BomLine)bom.FindReference(refid);
                partsList.Add(new MissingPart(line.Manufacturer, line.Reference));
            }

            // Returning here matters, because SearchParts treats an empty list as a request to
            // search the whole library.
            if (partsList.Count == 0)
            {
                _logger.Debug("BOM is empty, nothing to search for");
                return;
            }
            
            SearchParts(partsList);

            // Every model in the root folder is matched to a BOM line by its file name with
            // extensions removed. Each matching line gets that model assigned.
            foreach (BaseFileModel part in this.RootFolder.FileModels)
            {
                var partLine = bom.FindReference(StringUtil.GetFileNameWithoutExtensions(part.FileNameOrDefault)) as BomLine;
                if (partLine != null)
                {
                    partLine.fileModel = part;
                }
            }
        }

        public void CheckLibraryFolder(bool interactive, bool check_user_rights)
        {
            // Searching first sets IsLinked, which decides whether the folder must be created.
            this.RootFolder.SearchInPlm();

            // Layout root folder does not exists.
            if (this.RootFolder.IsLinked == false)
            {
                Connection.CreateFolder(this.RootFolder, null, false);
            }

            // The rights check runs only when requested, and it throws with the configured folder
            // path.
            if (check_user_rights && !RootFolder.HasRightsForIntegration)
            {
                throw new IntegrationException("LibraryFolderHasNotRights", RootFolder.Config.FolderPath);
            }
        }

        /// <summary>
        /// Moves parts files in the PLM if their EDA path was changed
        /// </summary>
        public void MovePartsToUpdatedLocations()
        {
            foreach (BaseFileModel m in FileModels)
            {
                if (!m.IsLinked) continue;
                // For example, Parent.LocalPath "C:\Vault\Lib" with "Res\r1.sldprt" gives a target
                // of "C:\Vault\Lib\Res\r1.sldprt" and a subfolder of "Res". Files whose target
                // equals their current path, ignoring case, stay where they are.
                string new_name_with_folder = m.CalculatedFileNameWithSubfolder;
                string new_path = Path.GetDirectoryName(new_name_with_folder);
                string new_local_path = Path.Combine(m.Parent.LocalPath, new_name_with_folder);
                if (string.Equals(new_local_path, m.LocalPath, StringComparison.OrdinalIgnoreCase))
                    continue;

                _logger.Debug($"Moving part file from '{m.LocalPath}' to '{new_local_path}'");

                IEdmFolder5 folder = this.Connection.GetFolderFromPath(Path.GetDirectoryName(new_local_path));
                // When the target folder is missing, the subfolder path is created under the
                // library root.
                if (folder == null)
                    folder = this.RootFolder.GetEdmFolder.CreateFolderPath(new_path, 0);

                // Move resets the local path, so the next comparison uses the new location.
                m.Move(folder.ID);
            }
        }

        public static string MissingPartsReportName()
        {
            // Environment variables in the settings directory are expanded before the file name is
            // appended.
            return Path.Combine(PathHelper.ResolveEnvVariables(GlobalConst.USER_SETTINGS_DIR),
                MISSING_PARTS_REPORT_FILE);
        }

        public static void SaveMissingPartsReport(List<MissingPart> missingParts, string fileName = "")
        {
            // A null or empty list writes nothing, so any earlier report file is left unchanged.
            if (missingParts == null || missingParts.Count == 0)
                return;

            if (string.IsNullOrWhiteSpace(fileName))
                fileName = MissingPartsReportName();

            var m = new Metadata();
            for (int i = 0; i < missingParts.Count; i++)
            {
                var part = missingParts[i];
                m.SetValue($"{MISSING_PARTS_REPORT_SECTION_NAME}_{i}", MISSING_PARTS_REPORT_MANUFACTURER,
                    part.Manufacturer);
                m.SetValue($"{MISSING_PARTS_REPORT_SECTION_NAME}_{i}", MISSING_PARTS_REPORT_REFERENCE,
                    part.Reference);
            }

            var folder = System.IO.Path.GetDirectoryName(fileName);
            // The report's directory is created if needed before saving.
            if (!System.IO.Directory.Exists(folder))
                System.IO.Directory.CreateDirectory(folder);

            m.Save(fileName);
        }

        public static List<MissingPart> LoadMissingPartsReport(string fileName = "")
        {
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = MissingPartsReportName();
            // A missing report file yields an empty list rather than an error.
            if (!File.Exists(fileName))
                return new List<MissingPart>();

            _logger.Debug("Loading parts list from file " + fileName);

            var m = new Metadata();
            m.Load(fileName);

            var res = new List<MissingPart>(m.container.Keys.Count);

            // Each section becomes one MissingPart whatever its name, in the order the container's
            // keys enumerate.
            foreach (string sectionName in m.container.Keys)
            {
                var c = new MissingPart(m.GetValue(sectionName, MISSING_PARTS_REPORT_MANUFACTURER),
                    m.GetValue(sectionName, MISSING_PARTS_REPORT_REFERENCE));
                res.Add(c);
            }

            _logger.Debug($"Loaded list of {res.Count} parts");

            return res;
        }
    }

    /// <summary>
    /// Part name, part manufacturer pair
    /// </summary>
    public class MissingPart
    {
        /// <summary>
        /// Manufacturer and Reference together identify a part for
        /// SearchPartByManufacturerAndReference and for the report sections.
        /// </summary>
        public string Manufacturer;
        public string Reference;

        public MissingPart(string manufacturer, string reference)
        {
            this.Manufacturer = manufacturer;
            this.Reference = reference;
        }
    }

}
