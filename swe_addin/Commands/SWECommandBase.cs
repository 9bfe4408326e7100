/*
 * Adapts a command object to SWE's command interface. SWE reads the name through getName and calls
 * execute, which stores the argument text, logs it and then calls the subclass's RunCommand with
 * an empty context. Subclasses read that text back as words through getParameterList, so the words
 * are only there during or after an execute call. An exception from RunCommand is logged and
 * returned as EW_UNDEFINED_ERROR instead of reaching SWE.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using epdmconnector;
using EwAPI;
using ILog = SW.Common.Interfaces.ILog;
using LogManager = SW.Common.Logger.LogManager;

namespace swe_addin.Commands
{
    /// <summary>
    /// A command SWE runs by its name; the rest of the command line is kept as its parameters.
    /// </summary>
    public abstract class SWECommandBase : EwCommandX
    {
        protected ISweApplicationProxy sweConnection;
        protected IEpdmConnectionManager swpdmConnection;
        protected readonly ILog logger = LogManager.GetLogger("SWECommand");
        private string arguments = "";

        public SWECommandBase(ISweApplicationProxy sweConnection, IEpdmConnectionManager swpdmConnection)
        {
            this.sweConnection = sweConnection;
            this.swpdmConnection = swpdmConnection;
        }

        public abstract string GetCommandName();

        public abstract void RunCommand(CommandContext commandContext);

        public string getName(out EwErrorCode errorCode)
        {
            errorCode = EwErrorCode.EW_NO_ERROR;
            return GetCommandName();
        }

        public EwErrorCode execute(EwCommandContextX context)
        {
            try
            {
                arguments = context.getArguments(out _) ?? "";
                logger.Debug($"Running {GetCommandName()} {arguments}");
                RunCommand(new CommandContext());
                return EwErrorCode.EW_NO_ERROR;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                return EwErrorCode.EW_UNDEFINED_ERROR;
            }
        }

        /// <summary>
        /// The words after the command name; double quotes group words and are dropped.
        /// </summary>
        protected string[] getParameterList()
        {
            // Each match is a run of quoted pieces and non-space characters, so "tewzip=C:\a
            // b\x.tewzip" interactive=false gives two words, tewzip=C:\a b\x.tewzip and
            // interactive=false; an unclosed quote runs to the end, and empty arguments give an
            // empty array.
            return Regex.Matches(arguments, "(?:\"[^\"]*\"?|[^\\s\"])+").Cast<Match>()
                .Select(m => m.Value.Replace("\"", "")).ToArray();
        }
    }
}
