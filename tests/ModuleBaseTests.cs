/*
 * Checks the step-running module base through a small subclass whose three steps append their
 * names to a shared list. Public wrappers read back the arguments and interaction mode held in
 * protected members. Run installs the step array, parses the arguments and hands over to the base
 * runner. The message and question overrides keep every test free of prompts.
 */
using System;
using System.Collections.Generic;
using SW.Common;
using SW.Common.Attributes;
using SW.Common.Exceptions;
using SW.Common.ModuleBase;
using Xunit;

public class ModuleBaseTests
{
    private class TestModule : SWPDMModuleBase
    {
        public readonly List<string> Done = new List<string>();
        public bool AbortInSecond;

        public override string LoggerComponent => "test";
        public override string ModuleName => "Test";
        /// <summary>
        /// Reads the protected interaction provider, whose mode is set from the arguments.
        /// </summary>
        public bool Interactive => userInteractionProvider.InteractiveMode;
        public string Value(string key) => Arguments.GetValue(key);
        public bool HasWord(string word) => Arguments.HasWord(word);

        public void Start(string[] args) => Init(args);

        public override void Run(string[] args)
        {
            // The array order is the order that StepsRunInOrder expects to find in Done.
            Steps = new Action[] { First, Second, Third };
            Init(args);
            base.Run(args);
        }

        [Step("First", true)]
        public void First() => Done.Add("First");

        [Step("Second", true)]
        public void Second()
        {
            // Throwing before the Add leaves Done holding only First, which
            // AbortStopsRemainingSteps checks.
            if (AbortInSecond)
            {
                throw new UserAbortedException();
            }
            Done.Add("Second");
        }

        [Step("Third", false)]
        public void Third() => Done.Add("Third");

        protected override void ShowInfo(string message) { }
        protected override void ShowWarn(string message) { }
        protected override void ShowError(string message) { }
        protected override bool AskUser(string message) => true;
        protected override UserChoice AskUserYesNoCancel(string message) => UserChoice.Yes;
    }

    [Fact]
    public void ArgumentsGiveParametersAndInteractiveMode()
    {
        var module = new TestModule();
        // With no arguments at all the mode stays interactive and any key reads as null.
        module.Start(null);
        Assert.True(module.Interactive);
        Assert.Null(module.Value("partsfile"));

        // Only the first '=' splits key from value, so partsfile keeps "C:\a=b.csv" whole, and a
        // bare token such as "latest" counts as a word.
        module.Start(new[] { "GetVersion", "latest", "interactive=false", "partsfile=C:\\a=b.csv" });
        Assert.False(module.Interactive);
        Assert.Equal("C:\\a=b.csv", module.Value("partsfile"));
        Assert.True(module.HasWord("latest"));
    }

    [Fact]
    public void StepsRunInOrder()
    {
        var module = new TestModule();
        module.Run(new[] { "interactive=false" });
        Assert.Equal(new[] { "First", "Second", "Third" }, module.Done);
    }

    [Fact]
    public void AbortStopsRemainingSteps()
    {
        var module = new TestModule { AbortInSecond = true };
        // The abort exception escapes Run itself, and Third never runs.
        Assert.Throws<UserAbortedException>(() => module.Run(new[] { "interactive=false" }));
        Assert.Equal(new[] { "First" }, module.Done);
    }
}
