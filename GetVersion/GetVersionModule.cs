using System;
using System.Collections.Generic;
using System.Linq;
using EPDM.Interop.epdm;
using epdmconnector;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace GetVersion
{
    /// <summary>
    /// Replaces the project open in SWE by a version of its archive in the vault: the newest with
    /// "latest", otherwise the one the user picks. The version taken is recorded in the metadata.
    /// </summary>
    public class GetVersionModule : ProjectModule
    {
        private IEdmFile5 containerFile;

        private int version;

        private bool Latest => Arguments.HasWord("latest");

        /// <summary>
        /// The project counts as in the vault when its archive has a vault file.
        /// </summary>
        protected override bool IsInVault => projectModel.ProjectContainerModel?.EdmFile != null;

        public override string LoggerComponent => "GetVersion";

        public override string ModuleName => "GetVersion";

        public override void Run(string[] args)
        {
            Steps = new Action[]
            {
                ConnectingVault,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                CheckingOpenedDrawings,
                SelectingVersion,
                GettingFilesFromSwPDM,
                RestoringDesignFromArchive,
                UpdatingMetadata,
                Done
            };
            base.Run(args);
        }

        [Step("ReadingDesignInformation", true)]
        public override void ReadingDesignInformation()
        {
            // Only the archive is linked: the project's other files are read after the restore.
            projectModel.LinkProjectDesignModel(design.Tewzip);
        }

        [Step("CheckingOpenedDrawings", true)]
        public void CheckingOpenedDrawings()
        {
            if (design.CheckIfDrawingsOpened())
            {
                ShowWarn(ResourceHelper.GetResourceString("ProjectDrawingsOpened"));
                throw new UserAbortedException();
            }
        }

        [Step("SelectingVersion", true)]
        public void SelectingVersion()
        {
            containerFile = projectModel.ProjectContainerModel.EdmFile;
            List<IEdmVersion8> versions = epdm.GetFileVersions(containerFile).OrderByDescending(v => v.VersionNo).ToList();
            int choice = Latest ? 0 : userInteractionProvider.ChooseFromList(ResourceHelper.GetResourceString("SelectProjectVersion"), versions.Select(v => $"{v.VersionNo}  {v.Comment}").ToList());
            if (choice < 0)
            {
                throw new UserAbortedException();
            }
            version = versions[choice].VersionNo;
        }

        [Step("GettingFilesFromSwPDM", true)]
        public void GettingFilesFromSwPDM()
        {
            object versionArg = version;
            object folder = projectModel.ProjectContainerModel.ParentFolderId;
            containerFile.GetFileCopy(0, ref versionArg, ref folder, 1, "");
        }

        [Step("RestoringDesignFromArchive", true)]
        public void RestoringDesignFromArchive()
        {
            // "latest" replaces the project without asking.
            projectModel.RestoreDesignFromArchive(design, projectModel.ProjectContainerModel.LocalPath, !Latest);
        }

        [Step("UpdatingMetadata", true)]
        public void UpdatingMetadata()
        {
            design.ToProjectModel(projectModel);
            projectModel.ProjectContainerModel.SetEdmFile(containerFile);
            // Recording the version taken makes the next check-in ask "ProjectVersionIsOld".
            projectModel.ProjectContainerModel.SetFakeFileVersion(version);
            projectModel.LinkWithPlm();
            projectModel.SaveProjectMetadata();
        }
    }
}
