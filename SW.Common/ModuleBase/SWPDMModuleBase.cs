using System;
using System.Reflection;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace SW.Common.ModuleBase
{
    /// <summary>
    /// A module runs its Steps in order; an exception stops the run and reaches the caller of Run.
    /// </summary>
    public abstract class SWPDMModuleBase
    {
        protected UserInteractionProvider userInteractionProvider;

        public Action[] Steps { get; set; }

        public ILog Logger { get; private set; }

        /// <summary>
        /// The module's "key=value" parameters and words such as "latest".
        /// </summary>
        protected CommandLineArgs Arguments { get; private set; }

        public abstract string LoggerComponent { get; }

        public abstract string ModuleName { get; }

        /// <summary>
        /// "interactive=false" among the arguments runs the module without any window.
        /// </summary>
        protected void Init(string[] args)
        {
            Arguments = new CommandLineArgs(args);
            Logger = LogManager.GetLogger(LoggerComponent);
            userInteractionProvider = new UserInteractionProvider(Arguments.GetValue("interactive") != "false");
        }

        public virtual void Run(string[] args)
        {
            for (int i = 0; i < Steps.Length; i++)
            {
                if (userInteractionProvider.CancellationRequested)
                {
                    throw new UserAbortedException();
                }
                var step = Steps[i].Method.GetCustomAttribute<StepAttribute>();
                Logger.Info($"{ModuleName}: {step.Name}");
                if (step.ShowProgress)
                {
                    userInteractionProvider.ShowProgress(ResourceHelper.GetResourceString(step.Name) ?? step.Name, i, Steps.Length);
                }
                Steps[i]();
            }
        }

        protected abstract void ShowInfo(string message);

        protected abstract void ShowWarn(string message);

        protected abstract void ShowError(string message);

        protected abstract bool AskUser(string message);

        protected abstract UserChoice AskUserYesNoCancel(string message);
    }
}
