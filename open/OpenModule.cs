/*
 * Runs as a step module: Run fills Steps and the base class runs them, while the steps share state
 * through fields. That state is the archive path and checkout flag from the arguments, the design
 * and project models, and the archive's vault file. The archive is taken from the tewzip argument
 * or picked by the user, then fetched as a copy or checked out. After it is restored into SWE, the
 * design is read again, linked with the vault and written back.
 */
using System;
using EPDM.Interop.epdm;
using epdmconnector;
using epdmconnector.EpdmObjects;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace open
{
    /// <summary>
    /// Opens a project from its archive in the vault: checks the archive out (checkout_tewzip=true)
    /// or takes a read-only copy, restores it into SWE and links it to its vault folder.
    /// </summary>
    public class OpenModule : SWPDMModule
    {
        private SweDesignModel design;

        private ProjectModel projectModel;

        /// <summary>
        /// When this is null, SelectingProjectContainer lets the user pick the archive instead.
        /// </summary>
        private string tewzip;

        /// <summary>
        /// This is true only for the exact text "true"; any other value gives a read-only copy.
        /// </summary>
        private bool checkout;

        /// <summary>
        /// Set in SelectingProjectContainer; the steps after it read this field, so they must keep
        /// their place after that step.
        /// </summary>
        private IEdmFile5 containerFile;

        public override string LoggerComponent => "Open";

        public override string ModuleName => "Open";

        public override void Run(string[] args)
        {
            // The order matters: fetching needs the selected container, restoring needs the local
            // file, and linking needs the design read after the restore.
            Steps = new Action[]
            {
                ConnectingVault,
                SelectingProjectContainer,
                GettingFilesFromSwPDM,
                RestoringDesignFromArchive,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                UpdatingPropertiesToSWE,
                Done
            };
            base.Run(args);
        }

        [Step("ConnectingVault", true)]
        public void ConnectingVault()
        {
            tewzip = Arguments.GetValue("tewzip");
            checkout = Arguments.GetValue("checkout_tewzip") == "true";
            ConnectToVault(epdm.GetVaultNameFromPath(tewzip));
            // A negative id: no project in SWE yet, so only the archive is linked.
            design = new SweDesignModel(-1, SweConfiguration, null);
            projectModel = new ProjectModel(epdm, design);
            // This reads the still empty design; ReadingDesignInformation reads it again after the
            // restore.
            design.ToProjectModel(projectModel);
        }

        [Step("SelectingProjectContainer", true)]
        public void SelectingProjectContainer()
        {
            // A given path is used as it stands; otherwise a cancelled choice stops the run.
            if (tewzip != null)
            {
                projectModel.SetContainerFile(tewzip);
            }
            else if (!projectModel.SelectContainerInPlm())
            {
                throw new UserAbortedException();
            }
            containerFile = projectModel.ProjectContainerModel.EdmFile;
        }

        [Step("GettingFilesFromSwPDM", true)]
        public void GettingFilesFromSwPDM()
        {
            ProjectContainerFileModel container = projectModel.ProjectContainerModel;
            // Without checkout, the archive is copied into its parent folder, and the project is
            // marked read-only.
            if (!checkout)
            {
                object version = "";
                object folder = container.ParentFolderId;
                containerFile.GetFileCopy(0, ref version, ref folder, 1, "");
                projectModel.ReadOnlyMode = true;
            }
            else if (container.CheckedOut && !container.IsCheckedOutByCurrentUser(false))
            {
                ShowWarn(ResourceHelper.GetResourceString("CheckedOutByAnotherUser", containerFile.LockedByUser.Name, containerFile.LockedOnComputer));
                throw new UserAbortedException();
            }
            else if (!container.CheckedOut)
            {
                // Only an archive that is not checked out at all is checked out here.
                epdm.CheckoutFile(container);
            }
        }

        [Step("RestoringDesignFromArchive", true)]
        public void RestoringDesignFromArchive()
        {
            projectModel.RestoreDesignFromArchive(design, projectModel.ProjectContainerModel.LocalPath);
            // The archive of another vault file carries that file's links, so they are dropped.
            if (projectModel.isPDMDuplicatedProject())
            {
                projectModel.UnlinkFromPlm();
            }
        }

        [Step("ReadingDesignInformation", true)]
        public void ReadingDesignInformation()
        {
            design.ToProjectModel(projectModel);
            // The container model gets back the vault file found at selection, after the design
            // has been read again.
            projectModel.ProjectContainerModel.SetEdmFile(containerFile);
        }

        [Step("CheckLinkWithSWPDM", true)]
        public void CheckLinkWithSWPDM()
        {
            projectModel.LinkWithPlm();
            // Files that differ from the vault are only logged; they do not stop the open.
            foreach (FileModel file in projectModel.DisconnectedFiles)
            {
                Logger.Info($"File {file.LocalPath} differs from its version in the vault");
            }
        }

        [Step("UpdatingPropertiesToSWE", true)]
        public void UpdatingPropertiesToSWE()
        {
            // This writes the linked project's properties back into the design in SWE.
            projectModel.SaveToDesign();
        }

        [Step("Done", true)]
        public void Done()
        {
        }
    }
}
