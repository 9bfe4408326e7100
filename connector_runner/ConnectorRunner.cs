/*
 * Entry point that maps a command-line verb to one module run. Main builds a runner and calls Run,
 * which parses the arguments, opens a vault connection, initializes the vault configuration and
 * then dispatches on args[0], defaulting to SyncParts. Setup happens before the switch, so every
 * module starts with the configuration already loaded. Exceptions thrown from Run are caught and
 * logged in Main and not rethrown.
 */
using System;
using System.Linq;

using epdmconnector;

using SW.Common;
using SW.Common.Configs;
using SW.Common.Helpers;
using SW.Common.Logger;
using SW.Common.Interfaces;
using SW.Common.ModuleBase;

using open;
using save;
using show;
using GetVersion;
using undocheckout;
using sync_parts;

using SSA;

namespace connector_runner
{
    public class ConnectorRunner
    {
        /// <summary>
        /// WPF requires a single-threaded apartment, and the SSA case shows a WPF window through
        /// ShowDialog on this thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var connectorRunner = new ConnectorRunner();
            logger.Debug("Connector runner started");
            try
            {
                connectorRunner.Run(args);
            }
            catch (Exception ex)
            {
                // The failure is only written at debug level, so the process ends normally after
                // an error.
                logger.Debug(ex.ToString());
            }
        }

        public void Run(string[] args)
        {
            logger.Debug("Run method called");
            _commandLineArgs = new CommandLineArgs(args);
            logger.Debug($"Connector runner started with parameters {StringUtil.ListToString(args.ToList(), ",")}");


            // This default applies only when args is empty; the count check below just logs it.
            var command = "SyncParts";
            if (_commandLineArgs.ArgsCount() == 0)
            {
                logger.Debug("Parameters list is empty. Executing Synchronize Libraries");
            }

            // The connection is created and the config initialized even for verbs that match no
            // case.
            _swpdmConnection = new EpdmConnectionManager(null, 0, _userInteraction);
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(_swpdmConnection), true);

            if (args.Length != 0)
            {
                command = args[0];
            }

            // Matching is exact and case-sensitive; an unknown verb runs no case and Run returns
            // silently after setup. Each module receives the full args, verb included.
            switch (command)
            {
                case "Show":
                    logger.Debug("Calling Show from the connector runner");
                    new ShowModule().Run(args);
                    break;

                case "Open":
                    logger.Debug("Calling Open from the connector runner");
                    new OpenModule().Run(args);
                    break;

                case "Save":
                    logger.Debug("Calling Check-in from the connector runner");
                    new SaveModule().Run(args);
                    break;

                case "GetVersion":
                    logger.Debug("Calling GetVersion from the connector runner");
                    new GetVersionModule().Run(args);
                    break;

                case "UndoCheckout":
                    logger.Debug("Calling UndoCheckout from the connector runner");
                    new UndoCheckOutModule().Run(args);
                    break;

                case "SyncParts":
                    // The application is launched before the sync module runs.
                    new SweApplicationProxy(null, null).LaunchSwe();
                    logger.Debug("Calling SyncParts from the connector runner");
                    new SyncPartsModule().Run(args);
                    break;

                case "SelectVault":
                    logger.Debug("Calling select vault from the connector runner");
                    var selectedVault = UserConfigManager.AskVault(_swpdmConnection.GetVaultsList(false), "");
                    // A null or blank choice returns before SaveUserConfig, leaving the stored
                    // config unchanged.
                    if (string.IsNullOrWhiteSpace(selectedVault))
                    {
                        logger.Debug("User did not select the vault");
                        return;
                    }

                    UserConfigManager.SaveUserConfig(selectedVault);
                    break;

                case "SSA":
                    logger.Debug("Calling SSA from the connector runner");
                    ShowSsa();
                    break;
            }

        }

        // Mono has no WPF, and a method that names a WPF type fails as a whole, so the window is
        // shown from a method of its own.
        private void ShowSsa()
        {
            var ssa = new SSA.MainWindow();
            ssa.InitSsa();
            ssa.ShowDialog();
        }

        /// <summary>
        /// Initialized when the runner is constructed, so it exists before Run passes it to the
        /// connection manager.
        /// </summary>
        private UserInteractionProvider _userInteraction =
            new UserInteractionProvider(true);

        private CommandLineArgs _commandLineArgs;
        private IEpdmConnectionManager _swpdmConnection;
        /// <summary>
        /// Static so that static Main can log before and around the instance.
        /// </summary>
        public static ILog logger = LogManager.GetLogger("ConnectorRunner");
    }
}
