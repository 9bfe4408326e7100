using System;
using epdmconnector;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace show
{
    /// <summary>
    /// Opens the vault at the archive of the project open in SWE, or at its folder when the archive
    /// is not in the vault.
    /// </summary>
    public class ShowModule : SWPDMModule
    {
        private SweDesignModel design;

        private ProjectModel projectModel;

        public override string LoggerComponent => "Show";

        public override string ModuleName => "Show";

        public override void Run(string[] args)
        {
            Steps = new Action[]
            {
                ConnectingVault,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                ShowingInSwPDM,
                Done
            };
            base.Run(args);
        }

        [Step("ConnectingVault", true)]
        public void ConnectingVault()
        {
            ConnectToVault("");
            design = new SweDesignModel(0, SweConfiguration, null);
            projectModel = new ProjectModel(epdm, design);
            CheckForDuplicatedProject(projectModel);
            projectModel.LinkEdaRootFolder(design.EpdmFileId);
        }

        [Step("ReadingDesignInformation", true)]
        public void ReadingDesignInformation()
        {
            design.ToProjectModel(projectModel);
        }

        [Step("CheckLinkWithSWPDM", true)]
        public void CheckLinkWithSWPDM()
        {
            projectModel.LinkWithPlm();
            if (!projectModel.RootFolder.IsLinked)
            {
                ShowWarn(ResourceHelper.GetResourceString("ProjectNotInVault"));
                throw new UserAbortedException();
            }
        }

        [Step("ShowingInSwPDM", true)]
        public void ShowingInSwPDM()
        {
            if (projectModel.ProjectContainerModel?.IsLinked == true)
            {
                projectModel.ProjectContainerModel.Show();
            }
            else
            {
                projectModel.RootFolder.Show();
            }
        }

        [Step("Done", true)]
        public void Done()
        {
        }
    }
}
