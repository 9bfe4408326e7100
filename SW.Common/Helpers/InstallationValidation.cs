using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SW.Common.Configs;

namespace SW.Common.Helpers
{
    public static class InstallationValidation
    {
        /// <summary>
        /// The report BOMs are made with a template of the report's name; gives the names of those
        /// the templates directory lacks.
        /// </summary>
        public static List<string> GetMissingBOMTemplates(string templatesDirectory)
        {
            var templates = Directory.Exists(templatesDirectory)
                ? Directory.GetFiles(templatesDirectory).Select(StringUtil.GetFileNameWithoutExtensions).ToList()
                : new List<string>();
            var boms = SWPDMConfigManager.SweConfig(false)?.Boms;
            return (boms == null ? Enumerable.Empty<string>() : boms
                    .Where(b => "Report".Equals(b.BomType) && !string.IsNullOrEmpty(b.BomReport))
                    .Select(b => StringUtil.GetFileNameWithoutExtensions(b.BomReport)))
                .Where(name => !templates.Contains(name, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
