/*
 * Checks that field-mapping edits made through the mapping renderer are saved to the vault and
 * read back in order. The sections are loaded once, edited and saved, then loaded again through a
 * fresh initialisation.
 */
using System.Linq;
using epdmconnector;
using SSA.Helpers;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Tests.ProjectModules;
using Xunit;

namespace SW.Tests
{
    public class SsaConfigTests : StandInTest
    {
        /// <summary>The SSA window's start from the vault add-in: the named vault's sections.</summary>
        private static FieldsConfiguration ProjectFolderFields()
        {
            // Each call re-initialises the config manager, so the second call reads the sections
            // back from the vault.
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(new EpdmConnectionManager("Demo", 0, new UserInteractionProvider(true))), true);
            return SWPDMConfigManager.EpdmConfig().Folders["SWEProject"].GetFields();
        }

        [Fact]
        public void MappingRulesAddedAndRemovedInTheWindowAreSavedToTheVault()
        {
            var renderer = new FieldsMappingRenderer(ProjectFolderFields());
            renderer.Add(new FieldConfiguration { Name = "Variable:Number", Value = "[PROJECT.Name]", MappingDirection = FieldMappingDirection.FromSweToPdm, Directions = EpdmFieldDirection.Create });
            renderer.Remove(renderer.Mapping["Description"]);
            // After one field is added and one removed, four field renderers remain.
            Assert.Equal(4, renderer.Cast<FieldMappingRenderer>().Count());
            SWPDMConfigManager.SaveSections();

            var fields = ProjectFolderFields();
            // The added field comes back last, after the kept fields in their saved order.
            Assert.Equal(new[] { "Variable:Project Name", "Variable:Description", "Name", "Variable:Number" }, fields.Select(f => f.Name));
            Assert.Equal(EpdmFieldDirection.Create, fields["Variable:Number"].Directions);
        }
    }
}
