/*
 * Defines two add-in commands that share GetVersionModule and differ only in the argument they
 * pass. The latest-version command passes a one-element array holding "latest", while the plain
 * get-version command passes null.
 */
using GetVersion;

namespace swe_addin.Commands
{

    [System.Runtime.InteropServices.ComVisible(false)]
    public class GetLatestVersionCommand : SWECommandBase
    {
        public GetLatestVersionCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorGetLatestVersion";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            // The single "latest" argument is the only thing that separates this command from
            // GetVersionCommand below.
            new GetVersionModule().Run(new string[] {"latest"});
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class GetVersionCommand : SWECommandBase
    {
        public GetVersionCommand(epdmconnector.ISweApplicationProxy sweConnection, epdmconnector.IEpdmConnectionManager swpdmConnection) : base(sweConnection, swpdmConnection) { }

        public override string GetCommandName()
        {
            return "PdmConnectorGetVersion";
        }

        public override void RunCommand(CommandContext commandContext)
        {
            // Runs the same module as the latest-version command, but passes null instead of an
            // argument array.
            new GetVersionModule().Run(null);
        }
    }
}
