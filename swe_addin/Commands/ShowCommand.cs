/*
 * Exposes the show action as an add-in command. Each run creates a new ShowModule and runs it with
 * null arguments.
 */
using show;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShowCommand : SWECommandBase
    {
        public ShowCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandShow";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            new ShowModule().Run(null);
        }
    }
}
