/*
 * Loads the settings into a map of section names to key/value maps, with both levels matched
 * without regard to case, and writes that map back out in the same header-then-lines shape. The
 * export setters all go through SetProperty, which creates a missing section on demand and stores
 * flags as "1" or "0". GetProperty only reads and never creates a section. Call LoadFromFile
 * before any setter, because a load clears everything set before it, then call SaveToFile to keep
 * the changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SW.Common
{
    /// <summary>
    /// The export settings file (PdmConfig.conf): "[Section]" lines followed by "Key=Value" lines.
    /// </summary>
    public class PDMConfig
    {
        public const string ARCHIVE_SECTION = "Archive";
        public const string DWG_SECTION = "Drawing";
        public const string PDF_SECTION = "Pdf";
        public const string EPDM_BOM_SECTION = "Bom";
        public const string SUBDIR = "SubDir";
        private const string EXPORT = "Export";

        private readonly Dictionary<string, Dictionary<string, string>> _sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public void LoadFromFile(string path)
        {
            // Clearing first makes a load replace, not merge with, whatever was loaded or set
            // before.
            _sections.Clear();
            // Key lines that come before any header go into an unnamed section, which SaveToFile
            // writes back under a "[]" header.
            string section = "";
            // Lines are trimmed, and blank lines and lines starting with ';' are skipped; a line
            // that is neither a header nor holds '=' is ignored too.
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith(";")))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    // Registering the section here keeps a header with no keys, so it is written
                    // back on save.
                    Section(section);
                }
                else if (line.Contains("="))
                {
                    // Splitting at the first '=' lets a value hold '=': "Version=R=2" gives the
                    // key "Version" and the value "R=2". A repeated key keeps its last value.
                    var pos = line.IndexOf('=');
                    Section(section)[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
                }
            }
        }

        public void SaveToFile(string path)
        {
            // Each section becomes its header, its "Key=Value" lines and one blank line; skipped
            // comment lines are not written back.
            File.WriteAllLines(path, _sections.SelectMany(s =>
                new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(v => v.Key + "=" + v.Value)).Concat(new[] { "" })));
        }

        /// <summary>
        /// The value, or "" when the file has none.
        /// </summary>
        public string GetProperty(string section, string key)
        {
            // Neither the section nor the key is created on a miss.
            return _sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : "";
        }

        private void SetProperty(string section, string key, string value)
        {
            Section(section)[key] = value;
        }

        public void SetTewzipExport(bool export) => SetProperty(ARCHIVE_SECTION, EXPORT, Flag(export));

        public void SetPDFExport(bool export) => SetProperty(PDF_SECTION, EXPORT, Flag(export));

        public void SetDrawingExport(bool export) => SetProperty(DWG_SECTION, EXPORT, Flag(export));

        /// <summary>
        /// True for DWG, false for DXF.
        /// </summary>
        public void SetDrawingsFormat(bool dwgFormat) => SetProperty(DWG_SECTION, "Format", dwgFormat ? "DWG" : "DXF");

        public void SetDWG_DXF_Version(string version) => SetProperty(DWG_SECTION, "Version", version);

        public void SetPDFPerBookExport(bool perBook) => SetProperty(PDF_SECTION, "PerBook", Flag(perBook));

        public void SetEPDMBOMExport(bool export) => SetProperty(EPDM_BOM_SECTION, EXPORT, Flag(export));

        private static string Flag(bool value) => value ? "1" : "0";

        /// <summary>
        /// The returned map is the stored one, so writes to it change the settings directly.
        /// </summary>
        private Dictionary<string, string> Section(string name)
        {
            if (!_sections.TryGetValue(name, out var values))
            {
                values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _sections[name] = values;
            }
            return values;
        }
    }
}
