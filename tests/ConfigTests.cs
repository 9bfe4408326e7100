/*
 * Tests the configuration layer without a vault: an in-memory provider stores the sections,
 * SWPDMConfigManager is initialised on it, and the tests read the EPDM, SWE and SSA models, field
 * mappings filtered by direction, a BOM report read through configured column names and the
 * per-user vault choice kept under APPDATA.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SW.Common.Bom;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using Xunit;

namespace SW.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Keeps each section's XML in a dictionary: an unknown section reads as null and a write
        /// replaces what was there.
        /// </summary>
        private class MemoryProvider : IConfigProvider
        {
            public readonly Dictionary<string, string> Sections = new Dictionary<string, string>();

            public string ReadSection(string sectionName) => Sections.TryGetValue(sectionName, out var xml) ? xml : null;

            public void WriteSection(string sectionName, string xml) => Sections[sectionName] = xml;
        }

        [Fact]
        public void DefaultConfigurationHoldsEveryModelTheCodeAsksFor()
        {
            SWPDMConfigManager.Init(new MemoryProvider(), true);
            var epdm = SWPDMConfigManager.EpdmConfig();
            foreach (var id in new[] { "SWEProject", "Default", "LibraryFolder" })
            {
                Assert.Equal(id, epdm.Folders[id].ModelId);
            }
            foreach (var id in new[] { "File", "Default", "Tewzip", "Pdf", "Drawing", "BomHeader", "PurchasedPart", "PurchasedCable" })
            {
                Assert.Equal(id, epdm.Files[id].ModelId);
            }
            // Unknown model ids and BOM names give null instead of throwing.
            Assert.Null(epdm.Files["Unknown"]);
            Assert.Equal("PurchasedPart", epdm.Files["BomHeader"].Bom.ChildModelConfig);
            var swe = SWPDMConfigManager.SweConfig(true);
            Assert.NotNull(swe.Boms["Parts"]);
            Assert.Null(swe.Boms["Harnesses"]);
            Assert.Equal("ModelSWEProject", SWPDMConfigManager.SsaConfig(false).FindObjectByModelId("SWEProject").UIName);
        }

        [Fact]
        public void FieldMappingsAreFilteredByDirection()
        {
            SWPDMConfigManager.Init(new MemoryProvider(), true);
            var project = SWPDMConfigManager.EpdmConfig().Folders["SWEProject"];
            // A direction chooses which mappings go out: Create sends the two folder variables,
            // while ToPlm sends none.
            Assert.Equal(new[] { "Variable:Project Name", "Variable:Description" }, project.ToSwPdmFiltered(EpdmFieldDirection.Create).Select(f => f.Name));
            Assert.Empty(project.ToSwPdmFiltered(EpdmFieldDirection.ToPlm));
            Assert.Equal(new[] { "Name", "Description" }, project.FromSwPdmFiltered(EpdmFieldDirection.FullIn).Select(f => f.Name));
            // The Name field is read back from the folder variable through a rule on the FOLDER
            // root.
            Assert.Equal("[FOLDER.Variable:Project Name]", project.FromSwPdm["Name"].Value);
            // The property list gives the variable names without their Variable: prefix.
            Assert.Equal(new[] { "Project Name", "Description" }, project.GetPdmRelatedPropertiesList());
            Assert.Same(project, project.GetFields()["Name"].ParentObjectConfig);
        }

        [Fact]
        public void BomReportLoadsByItsConfiguredColumns()
        {
            var csv = Path.GetTempFileName();
            File.WriteAllLines(csv, new[] { "Qty,Item,Mark,Place", "2,ACME_K1,K1,\"+A1\"", "1,ACME_Q2,Q2,+A2" });
            // The configuration names the CSV columns, so their order in the file does not matter.
            var bom = new EdaBom(new SweBomConfiguration { Location = "Place", Quantity = "Qty", Tag = "Mark", PartID = "Item" });
            bom.LoadFromReportFile(csv);
            File.Delete(csv);

            var line = bom.Lines[0];
            Assert.Equal(2, bom.Lines.Count);
            // ACME_K1 is split at the underscore into manufacturer ACME and reference K1, the
            // quotes around +A1 are dropped, and Qty 2 becomes 2.0.
            Assert.Equal(("ACME_K1", "ACME", "K1", "+A1", "K1", 2.0), (line.FileRefID, line.Manufacturer, line.Reference, line.Location, line.Tag, line.Quantity));
        }

        [Fact]
        public void VaultChoiceSurvivesSaveAndLoad()
        {
            var appData = Environment.GetEnvironmentVariable("APPDATA");
            // A fresh folder gives the test an empty user configuration and leaves the real one
            // alone; the finally block restores the variable.
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            try
            {
                var vaults = new List<string> { "Demo", "Other" };
                // With no saved choice, two vaults give null and a single vault is taken as the
                // answer.
                Assert.Null(UserConfigManager.GetVault(false, vaults));
                Assert.Equal("Other", UserConfigManager.GetVault(false, new List<string> { "Other" }));

                UserConfigManager.SaveUserConfig("Demo");
                Assert.Equal("Demo", UserConfigManager.GetVault());
                Assert.Equal("Demo", UserConfigManager.GetVault(true, vaults));
            }
            finally
            {
                Environment.SetEnvironmentVariable("APPDATA", appData);
            }
        }
    }
}
