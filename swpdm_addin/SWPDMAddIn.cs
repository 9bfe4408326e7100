using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using EPDM.Interop.epdm;
using epdmconnector;
using SSA;
using SW.Common.Exceptions;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;
using swpdm_addin;
using Window = System.Windows.Window;

namespace swpdm_addin
{
    /// <summary>
    /// COM-registered so the vault can create the add-in; the Guid identifies it in the vault's
    /// add-in registration and must stay fixed once deployed.
    /// </summary>
    [ComVisible(true)]
    [Guid("30346A9A-81F4-43C1-B82A-2FDDF4AA5D80")]
    public class SWPDMAddIn : IEdmAddIn5
    {
        //
        // CONSTANTS
        //
        const int MENU_CMD_SSA = 1;
        /// <summary>
        /// Command IDs come back in poCmd.mlCmdID and are matched in OnCmd; they must stay unique
        /// and match the ones passed to AddCmd.
        /// </summary>
        const int MENU_CMD_OPEN_SWE = 2;
        const int MENU_CMD_EDIT_SWE = 3;

        /**
         * <summary>LogManager singleton instance</summary>
         */
        private ILog _logger;

        /**
         * <summary>
         * Called by the vault to get initial information about the add-in.
         * </summary>
         *
         * <param name="poInfo">Basic add-in parameters to specify to the vault.</param>
         * <param name="poVault">The vault the add-in is being loaded into.</param>
         * <param name="poCmdMgr">The command manager to be used to describe the custom commands that this
         * add-in will respond to in the future.</param>
         */
        public void GetAddInInfo(ref EdmAddInInfo poInfo, IEdmVault5 poVault,
            IEdmCmdMgr5 poCmdMgr)
        {
            poInfo.mbsAddInName = "SOLIDWORKS Electrical Integration Add-in";
            poInfo.mbsCompany = "Tellenix Systemes";
            poInfo.mbsDescription = "SOLIDWORKS Electrical Integration";
            // The version number the vault shows for this add-in; the required major/minor pair is
            // the lowest vault API version the add-in accepts.
            poInfo.mlAddInVersion = 2301;
            poInfo.mlRequiredVersionMajor = 31;
            poInfo.mlRequiredVersionMinor = 0;

            // The last argument is a set of menu flags passed as a number. The two archive
            // commands share one flag value, and the standards command uses a different one.
            poCmdMgr.AddCmd(MENU_CMD_SSA,
                ResourceHelper.GetResourceString("Title"),
                512);

            poCmdMgr.AddCmd(MENU_CMD_OPEN_SWE,
                ResourceHelper.GetResourceString("PDMAddInOpenSWE"),
                2);

            poCmdMgr.AddCmd(MENU_CMD_EDIT_SWE,
                ResourceHelper.GetResourceString("PDMAddInEditSWE"),
                2);
        }

        /**
         * <summary>Returns {@link ILog} LogManager singleton</summary>
         */
        private ILog Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LogManager.GetLogger("SWPDMAddIn");
                }

                return _logger;
            }
        }
		
        /**
         * <summary>Returns {@link IEdmFolder5} first position</summary>
         *
         * <param name="edmFile">File to obtain the folder from first position</param>
         */
        public virtual IEdmFolder5 GetFirstFolder(IEdmFile5 edmFile)
        {
            var pos = edmFile.GetFirstFolderPosition();
            if (pos.IsNull)
            {
                return null;
            }

            return edmFile.GetNextFolder(pos);
        }

        /**
         * <summary>Opens the .tewzip file depending on the passed boolean</summary>
         *
         * <param name="cmdVault">Vault from the command data passed by {@link OnCmd()}</param>
         * <param name="fileData">Vault file in the EdmCmdData format, passed within the {@link OnCmd()} data
         * vector</param>
         * <params name="edit">When true, it opens .tewzip in internal edit mode, when false, it opens in
         * read-only mode.</params>
         */
        private void LaunchTewzipOpen(Object cmdVault, object fileData, bool edit = true)
        {
            if (fileData == null)
            {
                return;
            }

            // Only the first selected item is used; mlObjectID1 is the file ID, and 0 means the
            // selection holds no file.
            var id = ((EdmCmdData) fileData).mlObjectID1;
            if (id == 0)
            {
                return;
            }

            var vault = (IEdmVault5) cmdVault;

            var file = vault.GetObject(EdmObjectType.EdmObject_File, id);
            if (file == null)
            {
                return;
            }

            // A non-file object would make edmFile null and throw on Name below; OnCmd's general
            // catch then reports it.
            var edmFile = file as IEdmFile5;

            // The comparison is case-sensitive, so ".TEWZIP" is rejected.
            if (Path.GetExtension(edmFile.Name).Equals(".tewzip") == false)
            {
                MessageBox.Show(ResourceHelper.GetResourceString("PDMAddInChooseTewzip"));
                return;
            }

            var swe = new SweApplicationProxy(null, null);
            if (swe == null)
            {
                throw new IntegrationException("");
            }

            // The application is launched before the command is sent, so RunCommand has a running
            // instance to talk to.
            swe.LaunchSwe();

            // Uses the file's first folder; a file that can't give one makes GetFirstFolder return
            // null, and reading LocalPath then throws.
            var path = Path.Combine(GetFirstFolder(edmFile).LocalPath, edmFile.Name);

            var commandLine = new StringBuilder();
            commandLine.Append("PdmConnectorCommandOpen").Append(" ");
            // The path is quoted together with its "tewzip=" key so that spaces in the local path
            // don't split the argument. For example, this gives: PdmConnectorCommandOpen
            // "tewzip=C:\Vault\A B\x.tewzip" checkout_tewzip=false
            commandLine.Append("\"").Append("tewzip=").Append(path).Append("\"");
            commandLine.Append(" ")
                .Append("checkout_tewzip=")
                .Append(edit ? "true" : "false");
            Logger.Debug($"Executing the command {commandLine}");

            swe.RunCommand(commandLine.ToString());
        }

        /**
         * <summary>Launches SSA {@link MainWindow} window in the same thread</summary>
         *
         * <param name="vaultName">Name of the vault</param>
         */
        private static void LaunchSSA(string vaultName)
        {
            var window = new MainWindow();
            window.SetVaultName(vaultName);
            window.InitSsa();
            // ShowDialog is modal, so the vault's menu call waits here until the window is closed.
            window.ShowDialog();
        }

        /**
         * <summary>
         * Starts a process without waiting for it to exit, so the started application
         * runs independently of the add-in.
         * </summary>
         * <param name="path">Path to the process file</param>
         * <param name="args">Arguments passed to the process</param>
         */
        private static void StartProcess(string path, string args = "")
        {
            var processStartInfo = new ProcessStartInfo();
            processStartInfo.CreateNoWindow = false;
            processStartInfo.UseShellExecute = false;
            processStartInfo.FileName = path;
            processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
            processStartInfo.Arguments = args;
            try
            {
                // Exceptions from starting the process are swallowed, so a failed start gives no
                // message and no log entry.
                Process.Start(processStartInfo);
            }
            catch
            {
            }
        }

        /**
         * <summary>
         * This is the callback method from the vault whenever our custom commands are executed, i.e: a
         * button in the GUI is pressed by user.
         * </summary>
         *
         * <param name="poCmd">Command information from the vault.</param>
         * <param name="ppoData">Array of command data for all of the items that were
         * selected.</param>
         */
        public void OnCmd(ref EdmCmd poCmd, ref EdmCmdData[] ppoData)
        {
            try
            {
                // The vault is cast here only to get the standards dialog's name; the archive
                // commands get the raw object and cast it themselves.
                var vault = poCmd.mpoVault as IEdmVault5;

                if (poCmd.meCmdType == EdmCmdType.EdmCmd_Menu)
                {
                    Logger.Debug($"SWPDMAddIn executing command with id {poCmd.mlCmdID}");

                    switch (poCmd.mlCmdID)
                    {
                        case MENU_CMD_SSA:
                            LaunchSSA(vault.Name);
                            break;
                        case MENU_CMD_OPEN_SWE:
                            // The open command passes edit = false for a read-only open; the edit
                            // command relies on the default of true.
                            LaunchTewzipOpen(poCmd.mpoVault, ppoData.GetValue(0), false);
                            break;
                        case MENU_CMD_EDIT_SWE:
                            LaunchTewzipOpen(poCmd.mpoVault, ppoData.GetValue(0));
                            break;
                    }
                }
            }
            catch (COMException e) when (e.ErrorCode == -2147221021)
            {
                // This HRESULT is matched to the "SweNotAvailable" message. Any other COMException
                // goes to the general handler below.
                MessageBox.Show(ResourceHelper.GetResourceString("SweNotAvailable"));
                Logger.Error(ResourceHelper.GetResourceString("SweNotAvailable"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ResourceHelper.GetResourceString("PDMAddInError", ex.ToString()));
                Logger.Error(ex.ToString());
            }
        }
    }
}
