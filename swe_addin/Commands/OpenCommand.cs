/*
 * Exposes opening as an add-in command that runs a new OpenModule with parameters from the base
 * class.
 */
using open;

namespace swe_addin.Commands
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OpenCommand : SWECommandBase
    {
        public OpenCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandOpen";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            // The module gets the list returned by the base class's getParameterList rather than
            // null, so it receives whatever parameters the base class provides.
            new OpenModule().Run(getParameterList());
        }
    }
}
