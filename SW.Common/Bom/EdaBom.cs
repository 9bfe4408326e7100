using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SW.Common.Configs.Sections;

namespace SW.Common.Bom
{
    /// <summary>
    /// A BOM of the design, read from the project or from a BOM report.
    /// </summary>
    public class EdaBom : BomBase
    {
        public EdaBom(SweBomConfiguration config) : base(config)
        {
        }

        /// <summary>
        /// Adds a line per row of a comma-separated BOM report whose first row names the columns.
        /// The columns are those the configuration names; the part id column holds
        /// "Manufacturer_Reference", and a row without a quantity column counts once.
        /// </summary>
        public void LoadFromReportFile(string csvPath)
        {
            var rows = File.ReadAllLines(csvPath).Where(l => l.Trim().Length > 0).Select(Split).ToList();
            var header = rows[0].ToList();
            foreach (var row in rows.Skip(1))
            {
                string Column(string name) => string.IsNullOrEmpty(name) || header.IndexOf(name) < 0 ? null : row[header.IndexOf(name)];
                var partId = Column(Config.PartID);
                var separator = partId.IndexOf('_');
                var quantity = Column(Config.Quantity);
                AddBomLine(new BomLine
                {
                    FileRefID = partId,
                    Manufacturer = separator < 0 ? "" : partId.Substring(0, separator),
                    Reference = partId.Substring(separator + 1),
                    Location = Column(Config.Location),
                    Tag = Column(Config.Tag),
                    Quantity = quantity == null ? 1 : double.Parse(quantity, CultureInfo.InvariantCulture)
                });
            }
        }

        private static string[] Split(string line)
        {
            return line.Split(',').Select(v => v.Trim().Trim('"')).ToArray();
        }
    }
}
