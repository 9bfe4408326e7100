/*
 * Runs as an ordered list of steps: connect, read the design, check the link, then check out the
 * linked files. Before checking out, it stops when another user holds the project container, and
 * asks before going on when the design holds an older version than the vault.
 */
using System;
using System.Linq;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;

namespace checkout
{
    /// <summary>
    /// Checks out the vault files of the project open in SWE, after the checks the check-in makes
    /// on its archive.
    /// </summary>
    public class CheckOutModule : ProjectModule
    {
        public override string LoggerComponent => "CheckOut";

        public override string ModuleName => "CheckOut";

        public override void Run(string[] args)
        {
            Steps = new Action[]
            {
                ConnectingVault,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                CheckingOutFiles,
                Done
            };
            base.Run(args);
        }

        [Step("CheckingOutFiles", true)]
        public void CheckingOutFiles()
        {
            var projectContainerModel = projectModel.ProjectContainerModel;
            // Checked out but not by the current user means someone else holds it; the warning
            // names that user and computer.
            if (!projectContainerModel.IsCheckedOutByCurrentUser(false) && projectContainerModel.CheckedOut)
            {
                ShowWarn(ResourceHelper.GetResourceString("CheckedOutByAnotherUser", projectContainerModel.GetEdmFile.LockedByUser.Name, projectContainerModel.GetEdmFile.LockedOnComputer));
                throw new UserAbortedException();
            }
            // Only a positive PDMVersion is compared: a design at version 3 against a vault file
            // at version 5 asks, and a No answer stops the run.
            if (projectModel.PDMVersion > 0 && projectModel.PDMVersion < projectContainerModel.FileVersion && !AskUser(ResourceHelper.GetResourceString("ProjectVersionIsOld")))
            {
                throw new UserAbortedException();
            }
            // Files already checked out are left as they are.
            epdm.CheckoutFiles(projectModel.RootFolder.FileModels.Where(f => f.IsLinked && !f.CheckedOut).ToList());
        }
    }
}
