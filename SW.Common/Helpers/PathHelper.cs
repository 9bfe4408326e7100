using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SW.Common.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// Expands %VAR% (APPDATA falls back to the platform's application data folder) and uses the platform's separator.
        /// </summary>
        public static string ResolveEnvVariables(string path)
        {
            var expanded = Regex.Replace(path, "%([^%]+)%", m =>
                Environment.GetEnvironmentVariable(m.Groups[1].Value)
                ?? (m.Groups[1].Value.Equals("APPDATA", StringComparison.OrdinalIgnoreCase)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    : m.Value));
            return expanded.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
