using System;
using System.Linq;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Helpers;

namespace undocheckout
{
    /// <summary>
    /// Undoes the check-out of the files of the project open in SWE that the current user holds.
    /// </summary>
    public class UndoCheckOutModule : ProjectModule
    {
        public override string LoggerComponent => "UndoCheckOut";

        public override string ModuleName => "UndoCheckOut";

        public override void Run(string[] args)
        {
            Steps = new Action[]
            {
                ConnectingVault,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                UndoingCheckOut,
                Done
            };
            base.Run(args);
        }

        [Step("UndoingCheckOut", true)]
        public void UndoingCheckOut()
        {
            // Only this user's check-outs on this computer can be undone from here.
            var files = projectModel.RootFolder.FileModels.Where(f => f.IsCheckedOutByCurrentUser(false)).ToList();
            if (files.Count == 0)
            {
                ShowInfo(ResourceHelper.GetResourceString("NoFilesCheckedOut"));
                return;
            }
            epdm.UndoFilesCheckout(files);
        }
    }
}
