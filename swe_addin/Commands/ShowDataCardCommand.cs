/*
 * Exposes the data card display as an add-in command. Each run creates a new ShowDatacardModule
 * and runs it with null arguments.
 */
using show_datacard;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShowDataCardCommand : SWECommandBase
    {
        public ShowDataCardCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandShowDatacard";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            // The command context is not used, and the module receives null in place of arguments.
            new ShowDatacardModule().Run(null);
        }
    }
}
