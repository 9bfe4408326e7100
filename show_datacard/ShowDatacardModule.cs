using System;
using System.Drawing;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;

namespace show_datacard
{
    /// <summary>
    /// Shows the data card of the archive of the project open in SWE, read-only, in a window sized to
    /// the card.
    /// </summary>
    public class ShowDatacardModule : ProjectModule
    {
        public override string LoggerComponent => "ShowDatacard";

        public override string ModuleName => "ShowDatacard";

        public override void Run(string[] args)
        {
            Steps = new Action[]
            {
                ConnectingVault,
                ReadingDesignInformation,
                CheckLinkWithSWPDM,
                ShowingDatacard,
                Done
            };
            base.Run(args);
        }

        [Step("ShowingDatacard", true)]
        public void ShowingDatacard()
        {
            var projectContainerModel = projectModel.ProjectContainerModel;
            var folder = (IEdmFolder10)epdm.GetFirstFolder(projectContainerModel.GetEdmFile);
            // Without a user the card gets no host window.
            Form host = epdm.Interactive ? new Form { Text = projectContainerModel.FileName, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen } : null;
            // Nothing can be saved from the card, so it is never opened for editing.
            if (epdm.CreateDatacardView(folder, projectContainerModel.FileId, host == null ? epdm.Hwnd : (int)host.Handle, false, 0, 0, out int width, out int height) != null && host != null)
            {
                host.ClientSize = new Size(width, height);
                host.ShowDialog();
            }
            host?.Dispose();
        }
    }
}
