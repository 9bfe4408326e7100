/*
 * Exposes search as an add-in command. Each run creates a new SearchModule and runs it with null
 * arguments.
 */
using search;

namespace swe_addin.Commands{
    
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SearchCommand : SWECommandBase
    {
        public SearchCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorCommandSearch";
        }
        
        public override void RunCommand(CommandContext commandContext)
        {
            // The command context is ignored here, and the module receives null in place of
            // arguments.
            new SearchModule().Run(null);
        }
    }
}
