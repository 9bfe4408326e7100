/*
 * Copies settings between the main window and the configuration sections, fills the folder and
 * file tree, and lays out the property panel for the selected node. SetValuesToForm and
 * GetValuesFromForm work in opposite directions over the same general, project, library and BOM
 * settings. On the way back, GetValuesFromForm creates the library section and BOM entries when
 * they are missing. ShowTreeProperties fills the panel from a folder or a file, then sizes its
 * grid rows from a ShowPropertiesFlags instance. Small helpers cover registry access, a folder
 * picker and enabling controls from a checkbox.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using SW.Common.Configs.Sections;
using SW.Common.Helpers;


namespace SSA.Helpers
{
	/// <summary>
	/// Switches for the property panel: Show* flags size grid rows, EnableNameRule enables
	/// name-rule editing, and the two Enable*SwPdm flags show the add-rule buttons. The defaults
	/// hide every optional row but leave the name rule editable.
	/// </summary>
	internal class ShowPropertiesFlags
	{
		public bool ShowNameRule = false;
		public bool EnableNameRule = true;
		public bool ShowDefaultRootPath = false;
		public bool ShowFolderPath= false;
		public bool ShowSubFolder= false;
		public bool EnableToSwPdm = false;
		public bool EnableFromSwPdm = false;
		public bool ShowExtension = false;
		public bool ShowDoExport = false;
		public bool ShowFileMask = false;
	}

	internal static class WindowHelper
	{
		/// <summary>
		/// Height in device-independent pixels given to each property row that is shown.
		/// </summary>
		private static double GRID_HEIGHT = 30;
		/// <summary>
		/// Keys into swe.Boms; LIBRARY_FOLDER is the key into epdm.Folders.
		/// </summary>
		private static string BOM_PARTS = "Parts";
		private static string BOM_CABLES = "Cables";
		private static string LIBRARY_FOLDER = "LibraryFolder";
		
		public static void SetValueToRegistry(string path, string key, string value)
		{
			// Registry.SetValue takes the full key path, creates the key if it is missing and
			// stores the string value.
			Registry.SetValue( path, key, value);
		}


		/// <summary>
		/// Prefers the object's UIName and falls back to modelId when the object is not found or
		/// its UIName is blank. The result is then used as a resource key, keeping the name itself
		/// when no resource matches. For example, an unknown model "X" looks up resource "X" and
		/// yields "X" if there is none.
		/// </summary>
		public static string GetModelUIName(string modelId, SsaConfigurationSection ssaConfig)
		{
			var objectConfig = ssaConfig.FindObjectByModelId(modelId);
			string uiName = objectConfig?.UIName;
			if (string.IsNullOrWhiteSpace(uiName))
			{
				uiName = modelId;
			}
			return SW.Common.Helpers.ResourceHelper.GetResourceString(uiName) ?? uiName;
		}

		public static string GetValueFromRegistry(string path, string key, bool removeSlash = false)
		{
			// Registry.GetValue returns null when the value is absent, and that null passes
			// through unchanged.
			string value = (string)Registry.GetValue(path, key, null);

            if (value != null)
			{
				// Only one trailing backslash is removed, so "C:\\Data\\" becomes "C:\\Data".
				if (removeSlash && value.EndsWith("\\"))
				{
					value = value.Substring(0, value.Length - 1);
				}
			}

			return value;
			
		}

		/// <summary>
		/// Only window, epdm and swe are checked; log and externalConfigData are not.
		/// </summary>
		private static void CheckParametersAndThrow(MainWindow window, EpdmConfigurationSection epdm, SweConfigurationSection swe)
		{
			if (window == null)
				throw new ArgumentException("window");
			if (epdm == null)
				throw new ArgumentException("epdm");
			if (swe == null)
				throw new ArgumentException("swe");
		}

		internal static void SetValuesToForm(MainWindow window, EpdmConfigurationSection epdm, SweConfigurationSection swe, LogConfigurationSection log, ExternalConfigData externalConfigData)
		{
			// Runs first because every later line dereferences window, epdm and swe.
			CheckParametersAndThrow(window, epdm, swe);

			window.chkUseDefaultRoot.IsChecked = swe.General.UseDefaultRootFolder;
			window.chkRemoveProject.IsChecked = swe.General.RemoveProjectAfterCheckin;
			window.chkAllowBlankNames.IsChecked = swe.General.AllowBlankNames;

			window.cbkPdfPerBook.IsChecked = swe.Project.PDFExportPerBook;
			window.cbkPDFuseSWE.IsChecked = swe.Project.PDFUseSWESettings;
			window.rbDWGFormat.IsChecked = swe.Project.DWGFormat;
			// The DXF radio button is set as the complement of the DWG flag, so exactly one of the
			// pair is checked.
			window.rbDXFFormat.IsChecked = !swe.Project.DWGFormat;

			// Each item is cast to ComboBoxItem and its Tag text is compared with the stored
			// version; if nothing matches, the current selection is kept.
			foreach (ComboBoxItem item in window.cmbDrawingVersion.Items)
			{
				if (item.Tag.ToString().Equals(swe.Project.DWGDXFVersion))
				{
					window.cmbDrawingVersion.SelectedValue = item;
					break;
				}
			}
			window.txtLibraryFolder.Text = epdm.Folders[LIBRARY_FOLDER].FolderPath;
			string value = swe.Library?.Libraries;
			// A blank library list is shown as the localized "all libraries" text, which
			// GetValuesFromForm turns back into an empty string.
			window.txtSWELibs.Text = string.IsNullOrWhiteSpace(value) ? ResourceHelper.GetResourceString("allSweLibraries") : value;
			
			
			// The BOM text boxes are filled only when the entry exists; otherwise they keep their
			// previous text.
			if(swe.Boms[BOM_PARTS] != null)
			{
				window.txtBomPartsBOMReport.Text = swe.Boms[BOM_PARTS].BomReport;
				window.txtBomPartsLocation.Text = swe.Boms[BOM_PARTS].Location;
				window.txtBomPartsQuantity.Text = swe.Boms[BOM_PARTS].Quantity;
				window.txtBomPartsTag.Text = swe.Boms[BOM_PARTS].Tag;
				window.txtBomPartsPartID.Text = swe.Boms[BOM_PARTS].PartID;
			}
			// The cables BOM has no Quantity box.
			if(swe.Boms[BOM_CABLES] != null)
			{
				window.txtBomCablesBOMReport.Text = swe.Boms[BOM_CABLES].BomReport;
				window.txtBomCablesLocation.Text = swe.Boms[BOM_CABLES].Location;
				window.txtBomCablesTag.Text = swe.Boms[BOM_CABLES].Tag;
				window.txtBomCablesPartID.Text = swe.Boms[BOM_CABLES].PartID;
			}
			
			window.bomIncludeParts.IsChecked =  swe.BomExport.IncludeParts;
			window.bomIncludeCables.IsChecked = swe.BomExport.IncludeCables;
			window.bomIncludeHarness.IsChecked = swe.BomExport.IncludeHarnesses;
			// The comparisons are case-sensitive; an unrecognised kind leaves all three radio
			// buttons as they were.
			if(swe.BomExport.BomKind.Equals("ByLocation"))
				window.bomTypeByLocation.IsChecked = true;
			else if(swe.BomExport.BomKind.Equals("Global"))
				window.bomTypeGlobal.IsChecked = true;
			else if(swe.BomExport.BomKind.Equals("ByComponentType"))
				window.bomTypeByObjectType.IsChecked = true;
		}

		internal static void SetFileValuesToForm(MainWindow window, SsaConfigurationSection ssaConfig, EpdmFileConfiguration file)
		{
			window.lblFleCaption.Content = GetModelUIName(file.ModelId, ssaConfig) + " " + ResourceHelper.GetResourceString("fleFileProperties");

			window.txtFleNameRule.Text = file.NameRule;
			window.txtFleSubFolder.Text = file.SubFolder;
			// Folder-only boxes are cleared so values from a previously selected folder do not
			// linger.
			window.txtFleFolderPath.Text = string.Empty;
			window.txtFleDefaultRootFolder.Text = string.Empty;
			window.txtFileExtension.Text = file.Extension;
			window.chkFle_DoExport.IsChecked = file.DoExport;
			window.txtFileMask.Text = file.FileMask;
			// WPF enumerates this wrapper and gets one FieldMappingRenderer per field.
			window.MappingView.ItemsSource = new FieldsMappingRenderer(file.GetFields());
			// The filter is set on the default view of the new source, so it must follow the
			// ItemsSource assignment; hidden fields are then not listed.
			CollectionViewSource.GetDefaultView(window.MappingView.ItemsSource).Filter = FieldMappingRenderer.FieldMappingFilter;
		}

		internal static void SetFolderValuesToForm(MainWindow window, SsaConfigurationSection ssaConfig, EpdmFolderConfiguration folder)
		{

			// Only folder fields are set here; the sub-folder, extension, export and mask controls
			// keep whatever they held before.
			window.lblFleCaption.Content = GetModelUIName(folder.ModelId, ssaConfig) + " " + ResourceHelper.GetResourceString("fleFolderProperties") ;

			window.txtFleNameRule.Text = folder.NameRule;
			window.txtFleFolderPath.Text = folder.FolderPath;
			window.txtFleDefaultRootFolder.Text = folder.DefaultRootFolder;
			window.MappingView.ItemsSource = new FieldsMappingRenderer(folder.GetFields());
			CollectionViewSource.GetDefaultView(window.MappingView.ItemsSource).Filter = FieldMappingRenderer.FieldMappingFilter;
		}

		internal static void SetValuesToTree(MainWindow window, SsaConfigurationSection ssaConfig, IEnumerable<EpdmFolderConfiguration> folders, IEnumerable<EpdmFileConfiguration> files)
		{
			// Both branches are cleared before they are refilled, so calling this again replaces
			// the items rather than appending. Each label's Tag keeps its configuration object.
			window.treeItemFolders.Items.Clear();
			foreach (EpdmFolderConfiguration folder in folders)
			{
				window.treeItemFolders.Items.Add(new Label() { Content = GetModelUIName(folder.ModelId, ssaConfig), Tag = folder });
			}

			window.treeItemFiles.Items.Clear();
			foreach (EpdmFileConfiguration file in files)
			{
				AddFileConfiguationToTree(window, ssaConfig, file);
			}

		}

		public static void AddFileConfiguationToTree(MainWindow window, SsaConfigurationSection ssaConfig, EpdmFileConfiguration file)
		{
			window.treeItemFiles.Items.Add(new Label() {Content = GetModelUIName(file.ModelId, ssaConfig), Tag = file});
		}

		internal static void ShowTreeProperties(MainWindow window, SsaConfigurationSection ssaConfig, EpdmFolderConfiguration folder = null, EpdmFileConfiguration file = null, ShowPropertiesFlags showPropertiesFlags = null)
		{

			// A folder wins when both a folder and a file are passed. With neither, the caption
			// asks for a selection and the rows are collapsed.
			if (folder != null)
			{
				SetFolderValuesToForm(window, ssaConfig, folder);

				SetVisibleRows(window, true, GRID_HEIGHT, showPropertiesFlags);
			}
			else if (file != null)
			{
				SetFileValuesToForm(window, ssaConfig, file);

				SetVisibleRows(window, true, GRID_HEIGHT, showPropertiesFlags);
			}
			else
			{
				window.lblFleCaption.Content = ResourceHelper.GetResourceString("flePleaseSelect");
				SetVisibleRows(window, false, GRID_HEIGHT, showPropertiesFlags);
			}

			// Without flags, the rows still get their defaults, but the add-rule buttons keep
			// their current visibility.
			if (showPropertiesFlags == null)
			{
				return;
			}
			
			SetEnableTabs(window, showPropertiesFlags);
			SetEnableAddButton(window, showPropertiesFlags);
		}

		private static void SetEnableAddButton(MainWindow window, ShowPropertiesFlags showPropertiesFlags)
		{
			// The PDM add button follows EnableFromSwPdm and the SWE button follows EnableToSwPdm;
			// Hidden keeps their layout space.
			window.AddPDMRuleBtn.Visibility = showPropertiesFlags.EnableFromSwPdm ? Visibility.Visible : Visibility.Hidden;
			window.AddSWERuleBtn.Visibility = showPropertiesFlags.EnableToSwPdm ? Visibility.Visible : Visibility.Hidden;
		}

		private static void SetEnableTabs(MainWindow window, ShowPropertiesFlags showPropertiesFlags)
		{
		}

		private static void SetVisibleRows(MainWindow window, bool visible, double height, ShowPropertiesFlags showPropertiesFlags)
		{
			// Without flags the rows take the defaults: every optional row hidden.
			showPropertiesFlags = showPropertiesFlags ?? new ShowPropertiesFlags();
			// A row is GRID_HEIGHT tall only when the panel is shown and its flag is set;
			// otherwise it is 0, which collapses it. For example, visible with ShowNameRule set
			// gives 30.
			window.rowFleNameRule.Height = new GridLength(visible && showPropertiesFlags.ShowNameRule ? height : 0);
			// Enabling the name rule is independent of whether its row is shown.
			window.txtFleNameRule.IsEnabled = visible && showPropertiesFlags.EnableNameRule;
			window.btnFleNameRuleEdit.IsEnabled = visible && showPropertiesFlags.EnableNameRule;
			
			window.rowFleSubFolder.Height = new GridLength(visible && showPropertiesFlags.ShowSubFolder ? height : 0);
			window.rowFleDefaultRootFolder.Height = new GridLength(visible && showPropertiesFlags.ShowDefaultRootPath ? height : 0);

			window.rowExtension.Height = new GridLength(visible && showPropertiesFlags.ShowExtension ? height : 0); 
			
			window.rowFleFolderPath.Height = new GridLength(visible && showPropertiesFlags.ShowFolderPath ? height : 0);

			window.rowFileMask.Height = new GridLength(visible && showPropertiesFlags.ShowFileMask ? height : 0);
			
			// The tab control takes the remaining space (1 star) when the panel is shown and none
			// (0 star) otherwise.
			window.rowFleTabControl.Height = new GridLength(visible ? 1: 0, GridUnitType.Star);

		}

		internal static void GetValuesFromForm(MainWindow window, EpdmConfigurationSection epdm, SweConfigurationSection swe, LogConfigurationSection log, ExternalConfigData externalConfigData)
		{
			CheckParametersAndThrow(window, epdm, swe);

			// IsChecked is a nullable bool, so an indeterminate checkbox counts as false here, as
			// it does with GetValueOrDefault below.
			swe.General.UseDefaultRootFolder = window.chkUseDefaultRoot.IsChecked == true;
			swe.General.RemoveProjectAfterCheckin = window.chkRemoveProject.IsChecked == true;
			swe.General.AllowBlankNames = window.chkAllowBlankNames.IsChecked == true;
			
			epdm.Folders[LIBRARY_FOLDER].FolderPath = window.txtLibraryFolder.Text;
			// The library section is created when absent so that Libraries can be assigned.
			if (swe.Library == null)
				swe.Library= new SweLibraryConfiguration();
			var sweLibText = window.txtSWELibs.Text;
			// The case-insensitive match on the localized placeholder stores an empty string,
			// reversing what SetValuesToForm displays.
			swe.Library.Libraries = sweLibText.Equals(ResourceHelper.GetResourceString("allSweLibraries"), StringComparison.OrdinalIgnoreCase) ? "" : sweLibText;

			swe.Project.PDFExportPerBook = window.cbkPdfPerBook.IsChecked.GetValueOrDefault();
			swe.Project.PDFUseSWESettings = window.cbkPDFuseSWE.IsChecked.GetValueOrDefault();
			swe.Project.DWGFormat = window.rbDWGFormat.IsChecked.GetValueOrDefault();
			// The selected item is cast to ComboBoxItem and its Tag text is stored as the version.
			swe.Project.DWGDXFVersion = (window.cmbDrawingVersion.SelectedValue as ComboBoxItem).Tag.ToString();

			swe.BomExport.IncludeParts = window.bomIncludeParts.IsChecked.GetValueOrDefault();
			swe.BomExport.IncludeCables = window.bomIncludeCables.IsChecked.GetValueOrDefault();
			swe.BomExport.IncludeHarnesses = window.bomIncludeHarness.IsChecked.GetValueOrDefault();
			// If no BOM kind radio button is checked, BomKind keeps its previous value.
			if(window.bomTypeByLocation.IsChecked == true)
				swe.BomExport.BomKind = "ByLocation";
			else if(window.bomTypeGlobal.IsChecked == true)
				swe.BomExport.BomKind = "Global";
			else if(window.bomTypeByObjectType.IsChecked == true)
				swe.BomExport.BomKind = "ByComponentType";
			
			
			// Missing BOM entries are added first so the indexer lookups below find an element to
			// write into.
			if(swe.Boms[BOM_PARTS] == null)
				swe.Boms.AddElement(BOM_PARTS, new SweBomConfiguration());
			swe.Boms[BOM_PARTS].BomReport = window.txtBomPartsBOMReport.Text;
			swe.Boms[BOM_PARTS].Location = window.txtBomPartsLocation.Text;
			swe.Boms[BOM_PARTS].Quantity = window.txtBomPartsQuantity.Text;
			swe.Boms[BOM_PARTS].Tag = window.txtBomPartsTag.Text;
			swe.Boms[BOM_PARTS].PartID = window.txtBomPartsPartID.Text;
			
			if(swe.Boms[BOM_CABLES] == null)
				swe.Boms.AddElement(BOM_CABLES, new SweBomConfiguration());
			swe.Boms[BOM_CABLES].BomReport = window.txtBomCablesBOMReport.Text;
			swe.Boms[BOM_CABLES].Location = window.txtBomCablesLocation.Text;
			swe.Boms[BOM_CABLES].Tag = window.txtBomCablesTag.Text;
			swe.Boms[BOM_CABLES].PartID = window.txtBomCablesPartID.Text;
		}

		/// <summary>
		/// The picker opens at currentPath when that directory exists, otherwise at the process's
		/// current directory. The callback runs only when the user confirms with OK, and its return
		/// value is ignored.
		/// </summary>
		internal static void ShowFolderDialog(string text, Func<string, string> destinationFunction, string currentPath = null)
		{
			if (destinationFunction == null)
				throw new ArgumentException("destinationFunction");
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.Description = text;
			dialog.SelectedPath = Directory.Exists(currentPath) ? currentPath : Directory.GetCurrentDirectory();


			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				destinationFunction(dialog.SelectedPath);

			}
		}
			
		

		/// <summary>
		/// Walks the enumerator once without resetting it. Every Control except the checkbox itself
		/// and those in except is disabled when the box is checked, and enabled when it is
		/// unchecked or indeterminate. Items that are not controls are skipped.
		/// </summary>
		internal static void SetControlsEnabledByCheckbox(IEnumerator controls, CheckBox checkbox, params Control[] except)
		{
			if (controls == null)
				throw new ArgumentException("controls");
			if (checkbox == null)
				throw new ArgumentException("checkbox");

			while (controls.MoveNext())
			{
				if (controls.Current is Control c && c != checkbox)
				{
					if (except == null || !except.Contains(c))
					{
						c.IsEnabled = (checkbox.IsChecked != true);
					}
				}
			}
		}

	}
}
