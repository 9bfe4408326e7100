/*
 * Lets the user choose a vault from the list reported by the PDM connection and stores that choice
 * in the user configuration. RunCommand creates a connection if none was injected, asks through
 * ShowModalDialog, and saves only a non-blank answer. ShowModalDialog preselects the stored vault
 * when it can be read.
 */
using System.Collections.Generic;
using SW.Common.Configs;
using SW.Common.Exceptions;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SelectVaultCommand : SWECommandBase
    {
        public SelectVaultCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandSelectVault";
        }
        
        public override void RunCommand(CommandContext commandContext)
        {
            if (swpdmConnection == null)
            {
                // The new connection is stored in the field, so later runs reuse it instead of
                // building another.
                swpdmConnection = new epdmconnector.EpdmConnectionManager(null);
            }
            var result = this.ShowModalDialog(swpdmConnection.GetVaultsList(false));
            // A null, empty or whitespace answer leaves the stored configuration unchanged and
            // only logs at debug level.
            if (string.IsNullOrWhiteSpace(result))
            {
                logger.Debug("User did not select the vault");
                return;
            }

            UserConfigManager.SaveUserConfig(result);
        }

        /// <summary>
        /// Shows the modal dialog
        /// </summary>
        /// <param name="vaultList"></param>
        /// <returns>the vault that has been selected</returns>
        public string ShowModalDialog(List<string> vaultList)
        {
            var previousVault = "";
            // If reading the stored vault throws IntegrationException, only the preselection is
            // lost and the dialog is still shown.
            try
            {
                previousVault = UserConfigManager.GetVault();
            }
            catch (IntegrationException)
            {
                //ignore the exception since it's not important to the actual proces
            }

            return UserConfigManager.AskVault(vaultList, previousVault);
        }
    }
}
