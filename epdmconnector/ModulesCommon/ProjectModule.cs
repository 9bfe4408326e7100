using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace epdmconnector.ModulesCommon
{
    /// <summary>
    /// Base for modules that work on the project open in SWE once it is in the vault; the modules
    /// list these steps around their own in Run.
    /// </summary>
    public abstract class ProjectModule : SWPDMModule
    {
        protected SweDesignModel design;

        protected ProjectModel projectModel;

        /// <summary>
        /// The project counts as in the vault when its archive is linked.
        /// </summary>
        protected virtual bool IsInVault => projectModel.ProjectContainerModel?.IsLinked == true;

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
        public virtual void ReadingDesignInformation()
        {
            design.ToProjectModel(projectModel);
        }

        [Step("CheckLinkWithSWPDM", true)]
        public void CheckLinkWithSWPDM()
        {
            projectModel.LinkWithPlm();
            if (!IsInVault)
            {
                ShowWarn(ResourceHelper.GetResourceString("ProjectNotInVault"));
                throw new UserAbortedException();
            }
        }

        [Step("Done", true)]
        public void Done()
        {
        }
    }
}
