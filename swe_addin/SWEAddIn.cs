/*
 * Registers the connector's eleven commands with the SWE application when the add-in connects and
 * removes them when it disconnects. onConnect keeps the application and the command list in fields
 * because onDisconnect needs both to unregister the same objects. All commands share one
 * application proxy and get null for their vault connection manager.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using epdmconnector;
using EwAPI;
using swe_addin.Commands;
using ILog = SW.Common.Interfaces.ILog;
using LogManager = SW.Common.Logger.LogManager;

namespace swe_addin
{
    /// <summary>
    /// Loaded by SWE: registers the connector's commands under their names and removes them on unload.
    /// </summary>
    [ComVisible(true)]
    public class SWEAddIn : EwAddInX
    {
        private readonly ILog logger = LogManager.GetLogger("SWEAddIn");
        private EwApplicationX application;
        /// <summary>
        /// Starts empty, so an onDisconnect without an earlier onConnect loops over nothing and
        /// never touches the null application.
        /// </summary>
        private List<SWECommandBase> commands = new List<SWECommandBase>();

        public EwErrorCode onConnect(EwApplicationX application)
        {
            this.application = application;
            // The proxy reaches the running application the way every other caller does.
            var sweConnection = new SweApplicationProxy(null, null);
            commands = new List<SWECommandBase>
            {
                new ChangeStateCommand(sweConnection, null),
                new CheckInCommand(sweConnection, null),
                new CheckoutCommand(sweConnection, null),
                new GetLatestVersionCommand(sweConnection, null),
                new GetVersionCommand(sweConnection, null),
                new OpenCommand(sweConnection, null),
                new SearchCommand(sweConnection, null),
                new SelectVaultCommand(sweConnection, null),
                new ShowCommand(sweConnection, null),
                new ShowDataCardCommand(sweConnection, null),
                new UndoCheckoutCommand(sweConnection, null)
            };
            foreach (var command in commands)
            {
                // A command SWE refuses is only logged; the remaining commands are still added and
                // onConnect still reports success.
                var errorCode = application.addCommand(command);
                if (errorCode != EwErrorCode.EW_NO_ERROR)
                {
                    logger.Error($"Command {command.GetCommandName()} was not added: {errorCode}");
                }
            }

            return EwErrorCode.EW_NO_ERROR;
        }

        public EwErrorCode onDisconnect()
        {
            foreach (var command in commands)
            {
                application.removeCommand(command);
            }

            // Clearing the list means a second onDisconnect asks the application to remove
            // nothing.
            commands.Clear();
            return EwErrorCode.EW_NO_ERROR;
        }
    }
}
