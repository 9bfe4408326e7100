using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SW.Common
{
    public static class StringUtil
    {
        public static string ListToString(List<string> list, string separator = ",")
        {
            return string.Join(separator, list);
        }

        public static List<string> StringToList(string text, string separator = ",")
        {
            return (text ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// "*.xls" becomes "^.*\.xls$": * is any text, ? one character.
        /// </summary>
        public static string ConvertWildcardToRegexp(string wildcard)
        {
            return "^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }

        /// <summary>
        /// Splits a field "NAME:code:variable" into the member NAME of T (CouldNotParse, 0, for an unknown name),
        /// the code and the variable (null when absent).
        /// </summary>
        public static T GetPropertyCodeAndVariable<T>(string field, out string code, out string variable) where T : struct
        {
            var parts = (field ?? "").Split(new[] { ':' }, 3);
            code = parts.Length > 1 ? parts[1] : null;
            variable = parts.Length > 2 ? parts[2] : null;
            return ParseMember<T>(parts[0]);
        }

        /// <summary>
        /// Splits a field "NAME:variable", e.g. "Variable:Description", into the member NAME of T and the variable.
        /// </summary>
        public static T GetPropertyCodeAndVariable<T>(string field, out string variable) where T : struct
        {
            var parts = (field ?? "").Split(new[] { ':' }, 2);
            variable = parts.Length > 1 ? parts[1] : null;
            return ParseMember<T>(parts[0]);
        }

        private static T ParseMember<T>(string name) where T : struct
        {
            return Enum.TryParse(name.Trim(), true, out T value) && Enum.IsDefined(typeof(T), value) ? value : default(T);
        }

        /// <summary>
        /// Replaces the characters a file name cannot hold with '_'.
        /// </summary>
        public static string MakeValidFileName(this string name)
        {
            return string.Concat(name.Select(c => c < ' ' || "<>:\"/\\|?*".IndexOf(c) >= 0 ? '_' : c));
        }

        /// <summary>
        /// Like MakeValidFileName, but keeps the '\' separators.
        /// </summary>
        public static string MakeValidPathName(this string path)
        {
            return string.Join("\\", path.Split('\\').Select(part => part.MakeValidFileName()));
        }

        /// <summary>
        /// Where the trailing extensions begin: the dots followed by letters only, so that the dot in
        /// "WC-3G1.5.swe.cvd" stays in the name.
        /// </summary>
        private static int ExtensionsStart(string name)
        {
            var match = Regex.Match(name, @"(\.[A-Za-z]+)+$");
            return match.Success ? match.Index : name.Length;
        }

        /// <summary>
        /// All extensions with the leading dot: "A_B.swe.cvd" gives ".swe.cvd".
        /// </summary>
        public static string GetFileExtensions(string fileName)
        {
            var name = Path.GetFileName(fileName);
            return name.Substring(ExtensionsStart(name));
        }

        /// <summary>
        /// The name without any extension: "A_B.swe.cvd" gives "A_B".
        /// </summary>
        public static string GetFileNameWithoutExtensions(string fileName)
        {
            var name = Path.GetFileName(fileName);
            return name.Substring(0, ExtensionsStart(name));
        }

        public static string ReplaceCaseInsensitive(string input, string search, string replacement)
        {
            return Regex.Replace(input, Regex.Escape(search), replacement.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The entries of actual whose value differs from the one in current, or that current lacks.
        /// </summary>
        public static Dictionary<string, object> CompareDictionaries(Dictionary<string, object> actual, Dictionary<string, object> current)
        {
            return actual.Where(a => !current.TryGetValue(a.Key, out var c) || !string.Equals(a.Value?.ToString(), c?.ToString()))
                .ToDictionary(a => a.Key, a => a.Value);
        }

        public static string DictionaryToString(this Dictionary<string, object> values)
        {
            return string.Join(", ", values.Select(v => $"{v.Key}={v.Value}"));
        }

        /// <summary>
        /// Case-insensitive comparison; a null receiver equals only null.
        /// </summary>
        public static bool EqualsWith(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
