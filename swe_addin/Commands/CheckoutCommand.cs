/*
 * Exposes checkout as an add-in command. Each run creates a new CheckOutModule and runs it with
 * null arguments.
 */
using checkout;

namespace swe_addin.Commands
{
    /// <summary>
    /// ComVisible(false) hides this class from COM clients, even when the assembly itself is
    /// COM-visible.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CheckoutCommand : SWECommandBase
    {
        public CheckoutCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandCheckout";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            new CheckOutModule().Run(null);
        }
    }
}
