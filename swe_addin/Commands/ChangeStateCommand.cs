/*
 * Exposes the change-state action as an add-in command. Each run creates a new ChangeStateModule
 * and runs it with null arguments, and the supplied command context is ignored.
 */
using changestate;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ChangeStateCommand : SWECommandBase
    {
        public ChangeStateCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            // This fixed string is the name this command reports through GetCommandName.
            return "PdmConnectorCommandChangeState";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            new ChangeStateModule().Run(null);
        }
    }
}
