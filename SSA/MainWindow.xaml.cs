/*
 * Edits the integration configuration for a vault. When a vault name is set, InitSsa points
 * SWPDMConfigManager at that vault, so SetVaultName must come first. InitSsa then reads the Epdm,
 * Swe, Ssa and Log sections, fills the form and tree from them, and takes the staging folder from
 * the registry. Selecting a tree node shows the property panels that suit it, and the rule buttons
 * edit the mapping list in MappingView. OK hands the same section objects to GetValuesFromForm,
 * saves every section read so far and writes the staging folder back to the registry.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using epdmconnector;
using SSA.Helpers;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.Helpers;

namespace SSA
{
    /// <summary>
    /// Edits the integration's configuration sections and saves them to the vault on OK.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The staging folder is the local copy folder SweApplicationProxy reads from its own key.
        /// </summary>
        private static readonly string STAGING_REGISTRY_PATH = @"HKEY_LOCAL_MACHINE\" +
            typeof(SweApplicationProxy).GetField("PDM_CONFIG_REGISTRY_PATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        /// <summary>
        /// Value name under that key; InitSsa reads it and OkButton_Click writes it.
        /// </summary>
        private const string STAGING_REGISTRY_KEY = "LocalVaultDirPath";

        private string _vaultName;
        private EpdmConfigurationSection _epdm;
        private SweConfigurationSection _swe;
        private SsaConfigurationSection _ssa;
        private LogConfigurationSection _log;
        /// <summary>
        /// Holds the staging folder, which lives in the registry rather than in a vault section, so
        /// SaveSections does not store it.
        /// </summary>
        private readonly ExternalConfigData _externalConfigData = new ExternalConfigData();

        public MainWindow()
        {
            InitializeComponent();
            Title = ResourceHelper.GetResourceString("Title");
        }

        public void SetVaultName(string vaultName)
        {
            // Only InitSsa reads this, so it has an effect only when set before InitSsa.
            _vaultName = vaultName;
        }

        public void InitSsa()
        {
            // The vault add-in names its vault; the connector runner has already set up the
            // configuration on its connection to the user's vault.
            if (_vaultName != null)
            {
                var connection = new EpdmConnectionManager(_vaultName, 0, new UserInteractionProvider(true));
                SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(connection), true);
            }
            _epdm = SWPDMConfigManager.EpdmConfig();
            _swe = SWPDMConfigManager.SweConfig();
            _ssa = SWPDMConfigManager.SsaConfig();
            // Read with mandatory false, so an unreadable Log section leaves _log null instead of
            // throwing. A null section is not kept, so SaveSections will not write it.
            _log = SWPDMConfigManager.LogConfig(false);

            WindowHelper.SetValuesToForm(this, _epdm, _swe, _log, _externalConfigData);
            WindowHelper.SetValuesToTree(this, _ssa, _epdm.Folders, _epdm.Files);
            WindowHelper.ShowTreeProperties(this, _ssa, null, null, new ShowPropertiesFlags());

            // A missing registry value gives null, which keeps the default already in
            // _externalConfigData.
            _externalConfigData.LocalStagingFolder = WindowHelper.GetValueFromRegistry(STAGING_REGISTRY_PATH, STAGING_REGISTRY_KEY) ?? _externalConfigData.LocalStagingFolder;
            txtStagingFolder.Text = _externalConfigData.LocalStagingFolder;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The folder and file nodes are labels tagged with their configuration.
            var config = (e.NewValue as Label)?.Tag;
            var folder = config as EpdmFolderConfiguration;
            var file = config as EpdmFileConfiguration;
            // A file node shows the name rule, subfolder, extension, export and mask panels and
            // enables both mapping directions. A folder node shows the folder path and default
            // root instead, and a node without a tag shows none of them.
            var flags = new ShowPropertiesFlags
            {
                ShowNameRule = config != null,
                ShowFolderPath = folder != null,
                ShowDefaultRootPath = folder != null,
                ShowSubFolder = file != null,
                ShowExtension = file != null,
                ShowDoExport = file != null,
                ShowFileMask = file != null,
                EnableToSwPdm = config != null,
                EnableFromSwPdm = config != null
            };
            WindowHelper.ShowTreeProperties(this, _ssa, folder, file, flags);
        }

        private void BrowseLibraryFolder_Click(object sender, RoutedEventArgs e)
        {
            WindowHelper.ShowFolderDialog(WindowHelper.GetModelUIName("LibraryFolder", _ssa), path => txtLibraryFolder.Text = path, txtLibraryFolder.Text);
        }

        private void BrowseStagingFolder_Click(object sender, RoutedEventArgs e)
        {
            WindowHelper.ShowFolderDialog("Local staging folder", path => txtStagingFolder.Text = path, txtStagingFolder.Text);
        }

        /// <summary>
        /// A per-book choice applies only when the project's own PDF settings are not used.
        /// </summary>
        private void cbkPDFuseSWE_Changed(object sender, RoutedEventArgs e)
        {
            // Passes the checkbox's sibling controls in its panel so their enabled state follows
            // the checkbox.
            WindowHelper.SetControlsEnabledByCheckbox(((Panel)cbkPDFuseSWE.Parent).Children.GetEnumerator(), cbkPDFuseSWE);
        }

        private void AddSWERuleBtn_Click(object sender, RoutedEventArgs e)
        {
            // SWE-to-vault rules serve Create, ToPlm and SwePlmToPlm, which gives the flags 16 + 1
            // + 32 = 49.
            AddRule(FieldMappingDirection.FromSweToPdm, EpdmFieldDirection.Create | EpdmFieldDirection.ToPlm | EpdmFieldDirection.SwePlmToPlm);
        }

        /// <summary>
        /// Vault to SWE mappings are evaluated only on FullIn.
        /// </summary>
        private void AddPDMRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            AddRule(FieldMappingDirection.FromPdmToSwe, EpdmFieldDirection.FullIn);
        }

        private void AddRule(FieldMappingDirection mappingDirection, EpdmFieldDirection directions)
        {
            ((FieldsMappingRenderer)MappingView.ItemsSource).Add(new FieldConfiguration { Name = txtRuleName.Text, Value = txtRuleValue.Text, MappingDirection = mappingDirection, Directions = directions });
            // Refreshing the default view makes MappingView show the new rule.
            CollectionViewSource.GetDefaultView(MappingView.ItemsSource).Refresh();
        }

        private void RemoveRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, or a selected item that is not a rule, nothing is removed;
            // removal goes by the underlying FieldMapping.
            if (MappingView.SelectedItem is FieldMappingRenderer rule)
            {
                ((FieldsMappingRenderer)MappingView.ItemsSource).Remove(rule.FieldMapping);
                CollectionViewSource.GetDefaultView(MappingView.ItemsSource).Refresh();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            WindowHelper.GetValuesFromForm(this, _epdm, _swe, _log, _externalConfigData);
            // Writes every section read so far, including those InitSsa read.
            SWPDMConfigManager.SaveSections();
            // The text box value is taken after GetValuesFromForm, so it is the value that reaches
            // the registry.
            _externalConfigData.LocalStagingFolder = txtStagingFolder.Text;
            WindowHelper.SetValueToRegistry(STAGING_REGISTRY_PATH, STAGING_REGISTRY_KEY, _externalConfigData.LocalStagingFolder);
            // Setting DialogResult closes the dialog and reports OK to the caller of ShowDialog.
            DialogResult = true;
        }
    }
}
