using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SW.Common.Interfaces;

namespace SW.Common
{
    /// <summary>
    /// A rule is text in which "[CONTEXT.field]" stands for a field of a context object, e.g.
    /// "[PROJECT.Name]_[BOOK.Tag]" or "[FOLDER.Variable:Project Number]". The field is read with
    /// IFieldValueGetter.GetFieldValue; the rest of the text is kept as it is.
    /// </summary>
    public class RuleEvaluator
    {
        private static readonly Regex Reference = new Regex(@"\[([A-Za-z_0-9]+)\.([^\]]*)\]");
        private readonly Dictionary<string, object> _context;

        public RuleEvaluator(Dictionary<string, object> context)
        {
            _context = new Dictionary<string, object>(context, StringComparer.OrdinalIgnoreCase);
        }

        public string EvaluateRule(string rule)
        {
            return EvaluateRule(rule, false)?.ToString();
        }

        /// <summary>
        /// With keepType, a rule that is a single reference gives the field's value as it is; otherwise the text.
        /// </summary>
        public object EvaluateRule(string rule, bool keepType)
        {
            if (rule == null)
            {
                return null;
            }
            var single = Reference.Match(rule);
            if (keepType && single.Success && single.Length == rule.Length)
            {
                return GetValue(single);
            }
            return Reference.Replace(rule, m => GetValue(m)?.ToString() ?? "");
        }

        /// <summary>
        /// The rule for display: references to the target context show as their field only.
        /// </summary>
        public static string FormatRule(string rule, string targetContext)
        {
            return rule == null ? null : Reference.Replace(rule, m =>
                m.Groups[1].Value.Equals(targetContext, StringComparison.OrdinalIgnoreCase) ? m.Groups[2].Value : m.Value);
        }

        private object GetValue(Match reference)
        {
            var name = reference.Groups[1].Value;
            if (!_context.TryGetValue(name, out var target))
            {
                throw new ArgumentException($"Unknown object {name} in the rule reference {reference.Value}");
            }
            if (target == null)
            {
                return null;
            }
            if (!(target is IFieldValueGetter getter))
            {
                throw new ArgumentException($"The object {name} of the rule reference {reference.Value} has no fields");
            }
            return getter.GetFieldValue(reference.Groups[2].Value);
        }
    }
}
