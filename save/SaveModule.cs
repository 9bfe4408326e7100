/*
 * Checks a design project into a PDM vault as a console module. Main passes its arguments to Run,
 * which registers an ordered list of step methods before handing over to the base class.
 * ConnectingVault builds the design, library and project models, and every later step shares them.
 * The later steps read and link the project, create vault objects, export data and the PDF,
 * publish, and finally remove the local design and export folder. The checks in CheckLinkWithSWPDM
 * and CheckProjectFileReferences throw UserAbortedException when the user refuses or the project
 * is locked by someone else. If publishing reports missing parts, a nested parts-sync module runs
 * and publishing is repeated.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using epdmconnector;
using epdmconnector.EpdmObjects;
using epdmconnector.ModulesCommon;
using SW.Common;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.FileReferences;
using SW.Common.Helpers;
using SW.Common.ModuleBase;
using sync_parts;

namespace save
{
	/// <summary>
	/// Модуль сохранения проекта
	/// </summary>
	public class SaveModule : SWPDMModule
	{
		private SweDesignModel design;

		private SweLibraryModel sweLibrary;

		private LibraryModel library;

		private ProjectModel projectModel;

		/// <summary>
		/// Set only by SavingDataToSwPDM when publishing throws SyncPartsRequiredException; while
		/// it is false, SynchronizeMissingParts returns at once.
		/// </summary>
		private bool performSyncPartsMode;

		[STAThread]
		private static void Main(string[] args)
		{
			new SaveModule().Run(args);
		}

		/// <inheritdoc />
		public override string LoggerComponent => "CheckIn";

		/// <inheritdoc />
		public override string ModuleName => "CheckIn";

		/// <inheritdoc />
		public override void Run(string[] args)
		{
			// The steps run in this order, and each one relies on state the earlier ones set up,
			// so reordering them breaks the chain.
			Steps = new Action[]
			{
				ConnectingVault,
				ReadingDesignInformation,
				CheckLinkWithSWPDM,
				CheckProjectFileReferences,
				UpdatingRootFolderToDesign,
				CreatingObjectsInSwPDM,
				UpdatingPropertiesToSWE,
				ExportingDataFromSWE,
				ExportingPdfFromSWE,
				SavingDataToSwPDM,
				RemovingDesign,
				Done
			};
			base.Run(args);
		}

		/// <summary>
		/// Подключение к хранилищу SWPDM
		/// </summary>
		[Step("ConnectingVault", true)]
		public void ConnectingVault()
		{
			// The vault connection comes first because LibraryModel and ProjectModel below are
			// built with epdm.
			ConnectToVault("");
			design = new SweDesignModel(0, SweConfiguration, null);
			sweLibrary = new SweLibraryModel(SweConfiguration, design.SweImplementation);
			library = new LibraryModel(epdm, sweLibrary);
			projectModel = new ProjectModel(epdm, design);
			// The duplicate check runs before the root folder is linked to the design's vault file
			// id.
			CheckForDuplicatedProject(projectModel);
			projectModel.LinkEdaRootFolder(design.EpdmFileId);
		}

		/// <summary>
		/// Чтение информации о проекте
		/// </summary>
		[Step("ReadingDesignInformation", true)]
		public void ReadingDesignInformation()
		{
			design.ToProjectModel(projectModel);
		}

		/// <summary>
		/// Проверка привязки к SWPDM
		/// </summary>
		[Step("CheckLinkWithSWPDM", true)]
		public void CheckLinkWithSWPDM()
		{
			projectModel.LinkWithPlm();
			// A root folder marked Removed in the vault lets the user unlink the project and
			// reload the design data into the model; refusing aborts the check-in.
			if (projectModel.RootFolder.State == EpdmModelState.Removed)
			{
				if (!AskUser(ResourceHelper.GetResourceString("ProjectFolderNotFound")))
				{
					throw new UserAbortedException();
				}
				projectModel.UnlinkFromPlm();
				design.ToProjectModel(projectModel);
			}
			// A root folder that is not linked gets a new project folder, with prompts allowed.
			if (!projectModel.RootFolder.IsLinked)
			{
				projectModel.CreateProjectFolder(interactive: true);
			}
			ProjectContainerFileModel projectContainerModel = projectModel.ProjectContainerModel;
			if (projectContainerModel != null && projectContainerModel.IsLinked)
			{
				// A lock held by another user stops the check-in outright with a warning, before
				// any version or checkout question is asked.
				if (!projectContainerModel.IsCheckedOutByCurrentUser(false) && projectContainerModel.CheckedOut)
				{
					ShowWarn(ResourceHelper.GetResourceString("CheckedOutByAnotherUser", projectContainerModel.GetEdmFile.LockedByUser.Name, projectContainerModel.GetEdmFile.LockedOnComputer));
					throw new UserAbortedException();
				}
				// A PDMVersion of zero or less skips this check; with PDMVersion 3 and a container
				// FileVersion of 5, the local project is older and the user must confirm.
				if (projectModel.PDMVersion > 0 && projectModel.PDMVersion < projectContainerModel.FileVersion && !AskUser(ResourceHelper.GetResourceString("ProjectVersionIsOld")))
				{
					throw new UserAbortedException();
				}
				if (!projectContainerModel.IsCheckedOutByCurrentUser(false) && !AskUser(ResourceHelper.GetResourceString("ProjectIsNotCheckedOut")))
				{
					throw new UserAbortedException();
				}
			}
		}

		/// <summary>
		/// Проверка ссылок на чертежи
		/// </summary>
		[Step("CheckProjectFileReferences", true)]
		public void CheckProjectFileReferences()
		{
			FileReferenceList fileReferenceList = projectModel.CheckProjectFileReferences();
			// A null list or one with no references passes without asking.
			if (fileReferenceList != null && fileReferenceList.References.Count > 0 && !AskUser(ResourceHelper.GetResourceString("IncorrectReferencedVersionsSave", fileReferenceList.GetReferencesInfoString())))
			{
				throw new UserAbortedException();
			}
		}

		/// <summary>
		/// Обновление свойств проекта из корневой папки в SWPDM
		/// </summary>
		[Step("UpdatingPropertiesToSWE", true)]
		public void UpdatingRootFolderToDesign()
		{
			projectModel.UpdateDesignAttributesFromProjectFolder();
		}

		/// <summary>
		/// Создание объектов в SWPDM
		/// </summary>
		[Step("CreatingObjectsInSwPDM", true)]
		public void CreatingObjectsInSwPDM()
		{
			projectModel.CreateInEpdm(true);
		}

		/// <summary>
		/// Обновление данных в проекте SWE
		/// </summary>
		[Step("UpdatingPropertiesToSWE", true)]
		public void UpdatingPropertiesToSWE()
		{
			projectModel.SaveToDesign();
		}

		/// <summary>
		/// Экспорт данных из SWE
		/// </summary>
		[Step("ExportingDataFromSWE", true)]
		public void ExportingDataFromSWE()
		{
			// The PDF is exported by its own step, so it is left out here.
			design.ExportAll(exportPdf: false);
			// The BOM part search runs only when there is at least one BOM header and the first
			// one is linked. A null BomHeaderModels makes the comparison false.
			if (projectModel.BomHeaderModels?.Count() > 0 && projectModel.BomHeaderModels.First().IsLinked)
			{
				foreach (BomHeaderFileModel bomHeaderModel in projectModel.BomHeaderModels)
				{
					base.Logger.Debug("Searching for parts from BOM header '" + bomHeaderModel.FileNameOrDefault + "'");
					library.SearchPartsFromBOM(bomHeaderModel.EdaBomHeader.ReadEdaBom(quantityBom: true, forceRead: false));
				}
			}
		}

		/// <summary>
		/// Экспорт PDF из SWE.
		/// </summary>
		[Step("ExportingPdfFromSWE", true)]
		public void ExportingPdfFromSWE()
		{
			PdfModel designPdf = design.DesignPdf;
			if (designPdf != null)
			{
				// The PDF is exported only when its configuration is selected for export.
				if (!design.IsObjectToExport(designPdf.PlmConfig))
				{
					base.Logger.Debug("PDF is not selected for export, so skipping");
				}
				else
				{
					design.ExportPdf(designPdf.FilePathForExport);
				}
			}
		}

		private void VerifyBomReportTemplates()
		{
			var missingBOMTemplates = new System.Collections.Generic.List<string>();
			try
			{
				missingBOMTemplates = design.SweImplementation.GetMissingBOMTemplates();
			}
			catch (Exception ex)
			{
				Logger.Warn("Failed to check reports templates. Exception: " + ex.Message);
			}

			if (missingBOMTemplates.Count > 0 && !AskUser(ResourceHelper.GetResourceString("BomReportTemplatesMissing", StringUtil.ListToString(missingBOMTemplates, ","))))
			{
				throw new UserAbortedException();
			}
		}

		/// <summary>
		/// Сохранение данных в хранилище SW PDM
		/// </summary>
		[Step("SavingDataToSwPDM", true)]
		public void SavingDataToSwPDM()
		{
			try
			{
				// Metadata is saved only after a successful publish. When
				// SyncPartsRequiredException is thrown, both calls are repeated inside
				// SynchronizeMissingParts.
				projectModel.PublishToEpdm(interactive: true);
				projectModel.SaveProjectMetadata();
			}
			catch (SyncPartsRequiredException)
			{
				base.Logger.Debug("Found missing parts. Require synchronization of missing parts");
				performSyncPartsMode = true;
				SynchronizeMissingParts();
			}
		}

		/// <summary>
		/// Синхронизация недостающих деталей
		/// </summary>
		public void SynchronizeMissingParts()
		{
			if (!performSyncPartsMode)
			{
				return;
			}
			// Runs the sync module without prompts on the missing-parts report file named by
			// LibraryModel.
			new SyncPartsModule().Run(new[] { "interactive=false", "partsfile=" + LibraryModel.MissingPartsReportName() });
			// The library model is rebuilt after the sync, and each header's earlier BOM
			// comparison results are cleared before the search is repeated.
			library = new LibraryModel(epdm, sweLibrary);
			if (projectModel.BomHeaderModels?.Count() > 0 && projectModel.BomHeaderModels.First().IsLinked)
			{
				foreach (BomHeaderFileModel bomHeaderModel in projectModel.BomHeaderModels)
				{
					// Resetting BomDiff, PdmBom and PdmReferences drops the results of the first
					// pass, so the second search and publish start from the re-read BOM.
					bomHeaderModel.BomDiff = null;
					bomHeaderModel.PdmBom = null;
					bomHeaderModel.PdmReferences.Clear();
					base.Logger.Debug("Searching for parts from BOM header '" + bomHeaderModel.FileNameOrDefault + "'");
					library.SearchPartsFromBOM(bomHeaderModel.EdaBomHeader.ReadEdaBom(quantityBom: true, forceRead: false));
				}
			}
			// This second publish has no catch, so a further SyncPartsRequiredException leaves the
			// step.
			projectModel.PublishToEpdm(interactive: true);
			projectModel.SaveProjectMetadata();
		}

		/// <summary>
		/// Удаление проекта
		/// </summary>
		[Step("RemovingDesign", true)]
		public void RemovingDesign()
		{
			// Either the container's local-removal flag or the configuration option triggers
			// removal. A null anywhere in either chain counts as false.
			if (projectModel.ProjectContainerModel.EdaFile?.RemoveLocal == true || design?.Config?.General?.RemoveProjectAfterCheckin == true)
			{
				design.RemoveDesign(design.ProjectId);
			}
		}

		/// <summary>
		/// Завершение выполнения
		/// </summary>
		[Step("Done", true)]
		public void Done()
		{
			try
			{
				// At full logging (SourceLevels.All), the export directory is kept on disk.
				if (base.Logger.LogLevel.Equals(SourceLevels.All))
				{
					return;
				}
				// Any failure while deleting is logged at Info level and does not fail the step.
				if (Directory.Exists(design.SweImplementation.ProjectsExportDirectory))
				{
					base.Logger.Info("Deleting project exports directory " + design.SweImplementation.ProjectsExportDirectory);
					Directory.Delete(design.SweImplementation.ProjectsExportDirectory, recursive: true);
				}
			}
			catch (Exception ex)
			{
				base.Logger.Info(string.Format("Failed to clean staging directory: {0}", ex));
			}
		}
	}
}
