using System;

namespace SW.Common.Attributes
{
    /// <summary>
    /// Marks a module step; the name is the resource key of its progress caption.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class StepAttribute : Attribute
    {
        public StepAttribute(string name, bool showProgress)
        {
            Name = name;
            ShowProgress = showProgress;
        }

        public string Name { get; }

        public bool ShowProgress { get; }
    }
}
