/*
 * Exposes check-in as an add-in command that hands the whole job to a newly created SaveModule on
 * each run.
 */
using save;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CheckInCommand : SWECommandBase
    {
        public CheckInCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandCheckin";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            // Check-in is carried out by SaveModule. The command context is not passed on, and the
            // module receives null in place of arguments.
            new SaveModule().Run(null);
        }
    }
}
