using System;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;

namespace show
{
    /// <summary>
    /// Opens the vault at the archive of the project open in SWE, or at its folder when the archive
    /// is not in the vault.
    /// </summary>
    public class ShowModule : ProjectModule
    {
        public override string LoggerComponent => "Show";

        public override string ModuleName => "Show";

        // Shown at its folder when the archive is not in the vault, so a linked folder is enough.
        protected override bool IsInVault => projectModel.RootFolder.IsLinked;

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
    }
}
