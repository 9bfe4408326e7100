using System.Collections.Generic;
using System.IO;
using System.Linq;
using epdmconnector;
using EPDM.Interop.epdm;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Exceptions;
using SW.Tests.ProjectModules;
using Xunit;

namespace SW.Tests
{
    public class EpdmConnectorTests : StandInTest
    {
        /// <summary>Answers the overwrite question of a restore as the test says; can see files without a parent folder.</summary>
        private class Connection : EpdmConnectionManager
        {
            /// <summary>
            /// Defaults to Yes, so a restore overwrites unless a test sets another answer.
            /// </summary>
            public UserChoice Answer = UserChoice.Yes;
            public bool NoParentFolders;

            public Connection() : base("Demo", 0, new UserInteractionProvider(false))
            {
                // Each Connection calls Init again on the process-wide SWPDMConfigManager, reading
                // from this vault's provider.
                SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(this), true);
            }

            public override UserChoice YesNoCancelMsgBox(string message, string yesBtnText = null, string noBtnText = null, string cancelBtnText = null) => Answer;

            /// <summary>
            /// When set, every file looks like it has no parent folder.
            /// </summary>
            public override IEdmFolder5 GetFirstFolder(IEdmFile5 edmFile) => NoParentFolders ? null : base.GetFirstFolder(edmFile);
        }

        /// <summary>The save job's calls, without prompts; with a library the BOM lines are linked to its parts.</summary>
        private static ProjectModel CheckIn(Connection epdm, LibraryModel library = null)
        {
            var project = Read(epdm, out var design);
            project.CreateInEpdm(false);
            project.SaveToDesign();
            design.ExportAll(false);
            // With no library the loop has nothing to run; otherwise each BOM header's lines, read
            // from the design, are searched in the library before the PDF export and publishing.
            foreach (var bomHeader in library == null ? Enumerable.Empty<BomHeaderFileModel>() : project.BomHeaderModels)
            {
                library.SearchPartsFromBOM(bomHeader.EdaBomHeader.ReadEdaBom(true, false));
            }
            design.ExportPdf(design.DesignPdf.FilePathForExport);
            project.PublishToEpdm(false);
            project.SaveProjectMetadata();
            return project;
        }

        [Fact]
        public void CheckInNamesTheProjectFolderAndFilesByTheRulesSavedInTheVault()
        {
            new Connection();
            SWPDMConfigManager.EpdmConfig().Folders["SWEProject"].NameRule = "E-[PROJECT.Name]";
            // The rule is saved to the vault because the next Connection reads the configuration
            // from there again.
            SWPDMConfigManager.SaveSections();

            var project = CheckIn(new Connection());

            // The rule E-[PROJECT.Name] with project name Sample project gives the folder E-Sample
            // project.
            var folder = Path.Combine(Dir, "vaults", "Demo", "Projects", "E-Sample project");
            Assert.Equal(folder, project.RootFolder.LocalPath);
            Assert.True(File.Exists(Path.Combine(folder, "Sample project.tewzip")));
            Assert.True(File.Exists(Path.Combine(folder, "Sample project.pdf")));
            // One DWG per drawing, named by project, book and sheet number.
            Assert.Equal(new[] { "Sample project_B1_1.dwg", "Sample project_B1_2.dwg", "Sample project_B2_1.dwg" },
                project.FileModels.OfType<FileModel>().Where(f => f.EdaFile is DrawingModel).Select(f => f.FileName).OrderBy(n => n));
        }

        [Fact]
        public void ValuesGoFromSweToVaultVariablesAndBack()
        {
            var epdm = new Connection();
            var project = CheckIn(epdm);
            Assert.Equal("Sample machine wiring", project.RootFolder.GetFieldValue("Variable:Description"));
            Assert.Equal("Sample project", project.ProjectContainerModel.GetFieldValue("Variable:Project Name"));

            project.RootFolder.SetProperties(new Dictionary<string, object> { { "Variable:Description", "Rewired machine" } });
            // A value changed on the vault folder is copied back into the design, as a fresh
            // design model then reads.
            project.UpdateDesignAttributesFromProjectFolder();

            Assert.Equal("Rewired machine", new SweDesignModel(0, SWPDMConfigManager.SweConfig(), null).GetFieldValue("Description"));
        }

        [Fact]
        public void BomOfTheDesignIsComparedWithTheBomInTheVault()
        {
            var epdm = new Connection();
            // Cables are left out of the BOM export so that only the parts are compared.
            SWPDMConfigManager.SweConfig().BomExport.IncludeCables = false;
            var library = new LibraryModel(epdm, new SweLibraryModel(SWPDMConfigManager.SweConfig(), null));
            library.SearchParts(new List<MissingPart> { new MissingPart("Acme", "ACM-100"), new MissingPart("Acme", "ACM-200") });
            epdm.AddItemsToFolder(library.RootFolder);
            epdm.CheckinFolder(library.RootFolder);

            CheckIn(epdm, new LibraryModel(epdm, new SweLibraryModel(SWPDMConfigManager.SweConfig(), null)));
            // ACM-100 and ACM-200 are in the library, so the check-in reports only Bolt BT-10 as
            // missing.
            Assert.Equal("Bolt BT-10", LibraryModel.LoadMissingPartsReport().Select(p => p.Manufacturer + " " + p.Reference).Single());

            SWPDMConfigManager.EpdmConfig().Files["BomHeader"].Bom.BomType = "Computed";
            // With parts left out of the export the design BOM is empty, so the vault BOM's two
            // lines, ACM-100 at quantity 2 and ACM-200 at 1, both show as removed.
            SWPDMConfigManager.SweConfig().BomExport.IncludeParts = false;
            var bomHeader = Read(epdm, out _).BomHeaderModels.Single();
            bomHeader.ReadPdmBom();
            Assert.Equal(new[] { "Acme_ACM-100 2", "Acme_ACM-200 1" }, bomHeader.PdmBom.Lines.Select(l => l.FileRefID + " " + l.Quantity));
            Assert.Equal(new[] { "Acme_ACM-100 removed", "Acme_ACM-200 removed" },
                bomHeader.BomDiff.DiffList.Select(d => (d.OriginalReference ?? d.ModifiedReference).FileRefID + (d.Removed ? " removed" : " kept")));
        }

        [Fact]
        public void ProjectNameComesFromTheFolderVariableOrElseFromTheArchiveName()
        {
            var epdm = new Connection();
            var folder = CheckIn(epdm).RootFolder;
            folder.SetProperties(new Dictionary<string, object> { { "Variable:Project Name", "Line 2" } });
            // The folder variable wins when set; an empty value falls back to the archive name.
            Assert.Equal("Line 2", Open(epdm).EvaluateProjectName());

            folder.SetProperties(new Dictionary<string, object> { { "Variable:Project Name", "" } });
            Assert.Equal("Sample project", Open(epdm).EvaluateProjectName());
        }

        [Fact]
        public void RestoreFromArchiveAsksBeforeReplacingTheProjectOfTheSameName()
        {
            var epdm = new Connection();
            var folderId = CheckIn(epdm).RootFolder.FolderId;
            var design = new SweDesignModel(-1, SWPDMConfigManager.SweConfig(), null);

            epdm.Answer = UserChoice.Cancel;
            // Cancel aborts and leaves project 1 holding the name.
            Assert.Throws<UserAbortedException>(() => Restore(epdm, design));
            Assert.Equal(1, design.Exists("Sample project"));

            epdm.Answer = UserChoice.Yes;
            // Yes replaces the project: the restored one gets a new id and takes the name, while
            // the vault folder stays the same.
            var project = Restore(epdm, design);
            Assert.NotEqual(1, design.ProjectId);
            Assert.Equal(design.ProjectId, design.Exists("Sample project"));
            Assert.Equal(folderId, project.RootFolder.FolderId);

            epdm.Answer = UserChoice.No;
            var replaced = design.ProjectId;
            // No restores alongside: the restored project gets a new id and the project found
            // under the name is still the one before.
            Restore(epdm, design);
            Assert.NotEqual(replaced, design.ProjectId);
            Assert.Equal(replaced, design.Exists("Sample project"));
        }

        [Fact]
        public void MovedFileIsFoundInItsNewFolder()
        {
            var epdm = new Connection();
            var drawing = CheckIn(epdm).FileModels.OfType<FileModel>().First(f => f.EdaFile is DrawingModel);
            var library = epdm.GetFolderFromPath("Library");
            drawing.Move(library.ID);
            // After the move the file's local path points into the library folder.
            Assert.Equal(Path.Combine(library.LocalPath, drawing.FileName), drawing.LocalPath);
        }

        [Fact]
        public void FileWithoutParentFolderIsNotFoundWhenDeletedFilesAreChecked()
        {
            var epdm = new Connection();
            var id = CheckIn(epdm).ProjectContainerModel.FileId;
            epdm.Config.EnsureFileIsNotDeleted = true;
            epdm.NoParentFolders = true;
            // With deleted-file checking on, a file whose parent folder is not found is reported
            // as absent.
            Assert.Null(epdm.GetObject(EdmObjectType.EdmObject_File, id));
        }

        [Fact]
        public void ConnectingWithNoVaultNameTakesTheOnlyVault()
        {
            var epdm = new EpdmConnectionManager();
            epdm.Connect();
            // With no vault name the connection takes the only vault, Demo.
            Assert.Equal(Path.Combine(Dir, "vaults", "Demo"), epdm.RootFolderPath);
        }

        [Fact]
        public void YesToAConflictOfABatchAddOverwritesTheFile()
        {
            var epdm = new Connection();
            epdm.Connect();
            var items = new[] { new EdmCmdData { mlLongData1 = 1, mbsStrData2 = "Sample project.pdf" } };
            // With a Yes answer, resolving the add conflict for the existing PDF sets the
            // overwrite flag in the item's result field.
            new EpdmConnectionManager.CallbackBatchAdd(epdm, true).Resolve(0, ref items);
            Assert.Equal((int)EdmAddCmdResFlags.EdmAddCmdRes_Overwrite, items[0].mlLongData2);
        }

        [Fact]
        public void ProjectFromTemplateKeepsANameWithSpaces()
        {
            new Connection();
            var proxy = new SweApplicationProxy(SWPDMConfigManager.SweConfig());
            var design = new SweDesignModel(proxy.CreateProjectFromTemplate("New machine"), SWPDMConfigManager.SweConfig(), proxy);
            // The name with a space comes back as given, and the new project has English as its
            // only language.
            Assert.Equal("New machine", design.GetFieldValue("Name"));
            Assert.Equal(new[] { "en" }, design.GetProjectLanguages());
        }

        [Fact]
        public void LocationFindsItsAssemblyAfterItsPointerWasReset()
        {
            new Connection();
            var location = new SweDesignModel(0, SWPDMConfigManager.SweConfig(), null).Locations.Single(l => l.TagPath == "L1");
            location.ResetSweFileComPointer();
            // After its COM pointer is reset the location still finds its assembly, here L1
            // cabinet.ewl.
            Assert.Equal("L1 cabinet.ewl", Path.GetFileName(location.Get3DAssemblyPath()));
        }

        [Fact]
        public void LibraryWithoutProxyNamesAClassWithItsParents()
        {
            new Connection();
            // Without a proxy the class name is built from the class and its parents, joined by a
            // backslash.
            Assert.Equal("Electrical\\Relays", new SweLibraryModel(SWPDMConfigManager.SweConfig(), null).PartClassName(SweLibraryType.Part, 110, ""));
        }

        [Fact]
        public void CatalogIsOpenedAgainAfterAFailedOpen()
        {
            new Connection();
            var library = new SweLibraryModel(SWPDMConfigManager.SweConfig(), null);
            string catalog = Directory.CreateDirectory(Path.Combine(Dir, "swe", "tew_catalog.db")).FullName; // a folder in the database's place
            // A folder where the catalog file should be makes the open fail with ConfigException;
            // once it is deleted the next search opens the catalog again, so the failure is not
            // kept.
            Assert.Throws<ConfigException>(() => library.SearchManufacturerParts("1=1"));

            Directory.Delete(catalog);
            Assert.NotEmpty(library.SearchManufacturerParts("1=1"));
        }

        /// <summary>The open job's calls up to the restore of the checked-in archive.</summary>
        private static ProjectModel Open(Connection epdm)
        {
            // Builds a project model for a fresh design and points its container at the sample
            // archive in the vault's Projects folder.
            var design = new SweDesignModel(-1, SWPDMConfigManager.SweConfig(), null);
            var project = new ProjectModel(epdm, design);
            design.ToProjectModel(project);
            project.SetContainerFile(Path.Combine(epdm.RootFolderPath, "Projects", "Sample project", "Sample project.tewzip"));
            return project;
        }

        private static ProjectModel Restore(Connection epdm, SweDesignModel design)
        {
            var project = Open(epdm);
            // Restores the design from the archive file the project container points at.
            project.RestoreDesignFromArchive(design, project.ProjectContainerModel.LocalPath);
            return project;
        }

        private static ProjectModel Read(Connection epdm, out SweDesignModel design)
        {
            design = new SweDesignModel(0, SWPDMConfigManager.SweConfig(), null);
            var project = new ProjectModel(epdm, design);
            // The project folder is linked from the design's stored vault file id before the
            // design fills the project model and the project is linked with PLM.
            project.LinkEdaRootFolder(design.EpdmFileId);
            design.ToProjectModel(project);
            project.LinkWithPlm();
            return project;
        }
    }
}
