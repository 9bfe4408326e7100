/*
 * Base class for connector modules that run against SOLIDWORKS PDM. Run initializes the module,
 * creates the EpdmConnectionManager with the progress dialog's window handle, initializes
 * configuration from the vault, logs versions, and then hands off to the base Run. Each exception
 * thrown inside that sequence is caught here, logged, and shown to the user according to its type.
 * Both configuration sections load lazily on first access. Derived classes reach the connection
 * through the epdm property, which works only after Run has created it.
 */
using System;
using System.Runtime.InteropServices;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;
using SW.Common.Helpers;
using SW.Common.ModuleBase;

namespace epdmconnector.ModulesCommon
{
    public abstract class SWPDMModule : SWPDMModuleBase
    {
        /// <summary>
        /// Set only in Run and null before that; ShowError and AskUser use the null state to close
        /// the progress bar before they show a dialog.
        /// </summary>
        private EpdmConnectionManager _epdm;
        private SweConfigurationSection sweConfiguration;
        private EpdmConfigurationSection epdmConfiguration;

        /// <summary>
        /// The getter throws ArgumentException while _epdm is null, so derived code must not touch
        /// it before Run.
        /// </summary>
        protected EpdmConnectionManager epdm
        {
            get
            {
                if (_epdm == null)
                {
                    throw new ArgumentException("Fix code required: _epdm must be set via Run");
                }
                else
                {
                    return _epdm;
                }
            }

            set
            {
            }
        }

        public EpdmConfigurationSection EpdmConfiguration
        {
            get {
                // Loaded through SWPDMConfigManager on first access and then cached for the life
                // of this instance.
                if (epdmConfiguration == null)
                {
                    epdmConfiguration = SWPDMConfigManager.EpdmConfig(true);
                }
                return epdmConfiguration;
            }
        }

        public SweConfigurationSection SweConfiguration
        {
            get {
                // Uses the same lazy load-and-cache as EpdmConfiguration.
                if (sweConfiguration == null)
                {
                    sweConfiguration = SWPDMConfigManager.SweConfig(true);
                }
                return sweConfiguration;
            }
        }

        public override void Run(string[] args)
        {
            try
            {
                // Init is inside the try, so its failures reach the same handlers as the rest of
                // the run.
                Init(args);

                // A null vault name goes to the connection constructor; ConnectToVault can connect
                // with a given name later.
                string vaultName = null;

                Logger.Debug("Initializing SWPDM connection");

                _epdm = new EpdmConnectionManager(
                    vaultName, 
                    (int)userInteractionProvider.ProgressDialog.Hwnd,
                    userInteractionProvider);

                // Must follow the creation of _epdm because the vault config provider is built
                // from that connection; the configuration properties above read through
                // SWPDMConfigManager.
                SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(_epdm), true);

                LogReleaseVersion();

                // The module's real work runs inside base.Run, so its exceptions are handled by
                // the catches below.
                base.Run(args);
            }
            catch (COMException comException)
            {
                Logger.Fatal(comException.ToString());
                // This one COM error code is mapped to the localized SweNotAvailable message; any
                // other COM error shows its own message.
                if (comException.ErrorCode == -2147221021)
                {
                    ShowError(ResourceHelper.GetResourceString("SweNotAvailable"));
                }
                else
                {
                    ShowError(comException.Message);
                }
            }
            catch (UserAbortedException uaEx)
            {
                // A user abort is only logged at info level, and no dialog is shown.
                Logger.Info($"User aborted, exiting ... {uaEx}");
            }
            catch (ConfigException cfgEx)
            {
                Logger.Error($"Invalid Configuration  {cfgEx}");
                ShowError(cfgEx.Message);
            }
            catch (WarningException warnEx)
            {
                Logger.Warn($"{warnEx}");

                // An exception can carry an action, which is handed to the interaction provider as
                // EcadBringToFrontAction before the message appears.
                if (warnEx.AdditionalAction != null)
                {
                    userInteractionProvider.EcadBringToFrontAction = warnEx.AdditionalAction;
                }

                ShowWarn(warnEx.Message);
            }
            catch (IntegrationException iEx)
            {
                Logger.Error($"{iEx}");

                if (iEx.AdditionalAction != null)
                {
                    userInteractionProvider.EcadBringToFrontAction = iEx.AdditionalAction;
                }

                ShowError(iEx.Message);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions log full details, but the user sees only the generic
                // UnkownError resource text.
                Logger.Fatal(ex.ToString());
                ShowError(ResourceHelper.GetResourceString("UnkownError"));
            }

            // The outcome is judged by the logger's error count and not by which catch ran, so
            // errors logged during the work mark the run as failed even without an exception.
            if (Logger.ErrorsCount == 0)
            {
                Logger.Info("Project finished successfully");
            }
            else
            {
                Logger.Info("Project finished with errors");
            }

            // Reached after the try and any handler that completes, so the progress bar is closed
            // whether the run succeeded or failed.
            userInteractionProvider.CloseProgressBar();
        }

        /// <summary>
        /// Logs the connector, Electrical and PDM versions; failures in the Electrical or PDM
        /// lookup are only logged at debug level, except an IntegrationException from PDM.
        /// </summary>
        private void LogReleaseVersion()
        {
            Logger.Info("Connector version: " + GlobalConst.RELEASE_VERSION);

            try
            {
                SweApplicationProxy swe = new SweApplicationProxy(null, null);
                Logger.Info("SOLIDWORKS Electrical version: " + swe.GetSWEVersion());
            }
            catch (Exception)
            {
                Logger.Debug("Unable to determine SOLIDWORKS Electrical version");
            }

            try
            {
                int major = 0;
                int minor = 0;
                // Relies on _epdm, which Run sets before calling this method.
                _epdm.Vault.GetVersion(ref major, ref minor);
                Logger.Info($"SOLIDWORKS PDM version is {major}.{minor}");
            }
            catch (IntegrationException iEx)
            {
                // An IntegrationException from the version query is passed up so that Run's
                // handler reports it to the user.
                throw iEx;
            }
            catch (Exception  e)
            {
                Logger.Debug($"Unable to determine SOLIDWORKS PDM version. Exception: {e}");
            }
        }

        protected override void ShowInfo(string message)
        {
            userInteractionProvider.ShowInfo(message);
        }

        protected override void ShowWarn(string message)
        {
            userInteractionProvider.ShowWarn(message);
        }

        protected override void ShowError(string message)
        {
            // When _epdm is still null, the failure happened before Run created the connection, so
            // the progress bar is closed first; the log file name goes along with the message.
            if (_epdm == null)
            {
                userInteractionProvider.CloseProgressBar();
            }

            userInteractionProvider.ShowError(message, Logger.FileName);
        }

        protected override bool AskUser(string message)
        {
            // Uses the same early progress-bar close as ShowError.
            if (_epdm == null)
            {
                userInteractionProvider.CloseProgressBar();
            }
            return userInteractionProvider.AskUserYesNo(message);
        }

        protected override UserChoice AskUserYesNoCancel(string message)
        {
            return userInteractionProvider.AskUserYesNoCancel(message);
        }

        /// <summary>
        /// Goes through epdm, so calling this before Run throws ArgumentException.
        /// </summary>
        protected void ConnectToVault(string vaultName = "")
        {
            epdm.Connect(vaultName);
        }

        protected void CheckForDuplicatedProject(ProjectModel projectModel)
        {
            Logger.Debug("Checking for duplicated project");

            // Only projects flagged as ECAD duplicates are touched; the others pass through
            // unchanged.
            if (projectModel.isECADDuplicatedProject())
            {
                UserChoice option = UserChoice.noOption;

                if (option == UserChoice.noOption)
                {
                    // Overwrite Document
                    projectModel.UnlinkFromPlm();
                }
                else if (option == UserChoice.yesOption)
                {
                    throw new UserAbortedException();
                }
            }
        }
    }
}
