/*
 * Tests the parts-sync module, which checks catalogue parts into the vault's Library folders.
 * Results are read from the files under Library and, through the EwAPI manufacturer part manager,
 * from the catalogue. The tests cover a full sync, syncs limited by a parts file or by a library
 * filter, and a part whose library code changes between two syncs.
 */
using System.Collections.Generic;
using System.IO;
using epdmconnector;
using EwAPI;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using sync_parts;
using Xunit;

namespace SW.Tests.ProjectModules
{
    public class SyncPartsTests : StandInTest
    {
        /// <summary>
        /// Lists every file under Library, in all subfolders, for the count and path assertions.
        /// </summary>
        private string[] LibraryFiles() => Directory.GetFiles(Path.Combine(Dir, "vaults", "Demo", "Library"), "*", SearchOption.AllDirectories);

        private static EwManufacturerPartX CatalogPart(string reference)
        {
            // The error outputs of these calls are not checked.
            var environment = new EwInteropFactoryX().getEwApplication("", out var error).getEwEnvironment(out error);
            return environment.getEwManufacturerPartManager(out error).findByManufacturerAndReference("Acme", reference, out error);
        }

        [Fact]
        public void WholeLibraryGivesOneCheckedInFilePerPartAndCable()
        {
            Connect();
            // Maps the vault file id into the catalogue's StockNumber, so after the sync the
            // part's stock number must equal its file's ID.
            SWPDMConfigManager.EpdmConfig().Files["PurchasedPart"].Fields.Add(new FieldConfiguration { Name = "StockNumber", Value = "[FILE.FileId]", MappingDirection = FieldMappingDirection.FromPdmToSwe, Directions = EpdmFieldDirection.FullIn });
            SWPDMConfigManager.SaveSections();

            Run(new SyncPartsModule());

            // A full sync must leave seven files under Library.
            Assert.Equal(7, LibraryFiles().Length);
            var file = VaultFile("Library", "Standard", "Acme_ACM-100.swe.cvd");
            Assert.False(file.IsLocked);
            Assert.Equal(1, file.CurrentVersion);
            Assert.Equal(file.ID.ToString(), CatalogPart("ACM-100").getStockNumber(out _));
        }

        [Fact]
        public void PartsFileLimitsTheSyncToItsParts()
        {
            string report = Path.Combine(Dir, "missing.xml");
            // Writes a missing-parts report that names only Bolt BT-10, and the partsfile argument
            // then passes it to the module.
            LibraryModel.SaveMissingPartsReport(new List<MissingPart> { new MissingPart("Bolt", "BT-10") }, report);
            Run(new SyncPartsModule(), "partsfile=" + report);
            Assert.Equal(new[] { Path.Combine(Dir, "vaults", "Demo", "Library", "Connectors", "Bolt_BT-10.swe.cvd") }, LibraryFiles());
        }

        [Fact]
        public void LibraryFilterLimitsTheSyncToThoseLibraries()
        {
            Connect();
            // Limiting the libraries to Connectors must leave just the Bolt file, the same result
            // as the parts file test.
            SWPDMConfigManager.SweConfig().Library.Libraries = "Connectors";
            SWPDMConfigManager.SaveSections();
            Run(new SyncPartsModule());
            Assert.Equal(new[] { Path.Combine(Dir, "vaults", "Demo", "Library", "Connectors", "Bolt_BT-10.swe.cvd") }, LibraryFiles());
        }

        [Fact]
        public void PartWhoseLibraryChangedIsMoved()
        {
            Run(new SyncPartsModule());
            var part = CatalogPart("ACM-200");
            // Moving ACM-200 to the Protection library in the catalogue and syncing again must
            // move its file out of Standard.
            part.setLibraryCode("Protection");
            part.update();

            Run(new SyncPartsModule());

            Assert.NotNull(VaultFile("Library", "Protection", "Acme_ACM-200.swe.cvd"));
            Assert.False(File.Exists(Path.Combine(Dir, "vaults", "Demo", "Library", "Standard", "Acme_ACM-200.swe.cvd")));
        }
    }
}
