/*
 * Exposes undo-checkout as an add-in command. Each run creates a new UndoCheckOutModule and runs
 * it with null arguments.
 */
using undocheckout;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UndoCheckoutCommand : SWECommandBase
    {
        
        public UndoCheckoutCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandUndoCheckout";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            // As in the other commands in this file set, the command context is ignored and
            // nothing is passed to the module.
            new UndoCheckOutModule().Run(null);
        }
    }
}
