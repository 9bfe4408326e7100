using System.Xml.Serialization;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [XmlRoot("Swe")]
    public class SweConfigurationSection
    {
        public SweGeneralConfiguration General { get; set; } = new SweGeneralConfiguration();

        public SweProjectConfiguration Project { get; set; } = new SweProjectConfiguration();

        public SweLibraryConfiguration Library { get; set; }

        /// <summary>
        /// "Parts", "Cables" and "Harnesses"; a missing one is read from the design.
        /// </summary>
        [XmlArrayItem("Bom")]
        public ConfigCollection<SweBomConfiguration> Boms { get; } = new ConfigCollection<SweBomConfiguration>();

        public SweBomExportConfiguration BomExport { get; set; } = new SweBomExportConfiguration();

        /// <summary>
        /// Used where SWE gives no usable database setting.
        /// </summary>
        public SweDatabaseConfiguration Database { get; set; } = new SweDatabaseConfiguration();
    }

    public class SweGeneralConfiguration
    {
        [XmlAttribute]
        public bool UseDefaultRootFolder { get; set; }

        [XmlAttribute]
        public bool RemoveProjectAfterCheckin { get; set; }

        [XmlAttribute]
        public bool AllowBlankNames { get; set; }
    }

    public class SweProjectConfiguration
    {
        [XmlAttribute]
        public bool PDFExportPerBook { get; set; }

        [XmlAttribute]
        public bool PDFUseSWESettings { get; set; }

        /// <summary>
        /// True for DWG, false for DXF.
        /// </summary>
        [XmlAttribute]
        public bool DWGFormat { get; set; }

        /// <summary>
        /// A key of GlobalConst.DRAWING_VERSIONS.
        /// </summary>
        [XmlAttribute]
        public string DWGDXFVersion { get; set; }
    }

    public class SweLibraryConfiguration
    {
        /// <summary>
        /// Library names separated by commas; empty means all libraries.
        /// </summary>
        [XmlAttribute]
        public string Libraries { get; set; }

        /// <summary>
        /// SQL WHERE clauses that replace the library list.
        /// </summary>
        [XmlAttribute]
        public string PartFilter { get; set; }

        [XmlAttribute]
        public string CableFilter { get; set; }
    }

    /// <summary>
    /// Where a BOM comes from: "Design" (the project) or "Report" (a CSV report whose columns are named here).
    /// </summary>
    public class SweBomConfiguration : IKeyedConfigElement
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string BomType { get; set; } = "Design";

        [XmlAttribute]
        public string BomReport { get; set; }

        [XmlAttribute]
        public string Location { get; set; }

        [XmlAttribute]
        public string Quantity { get; set; }

        [XmlAttribute]
        public string Tag { get; set; }

        [XmlAttribute]
        public string PartID { get; set; }

        string IKeyedConfigElement.Key
        {
            get { return Name; }
            set { Name = value; }
        }
    }

    public class SweBomExportConfiguration
    {
        [XmlAttribute]
        public bool IncludeParts { get; set; }

        [XmlAttribute]
        public bool IncludeCables { get; set; }

        [XmlAttribute]
        public bool IncludeHarnesses { get; set; }

        [XmlAttribute]
        public bool RespectExcludeFromBOM { get; set; }

        /// <summary>
        /// "ByLocation", "Global" or "ByComponentType".
        /// </summary>
        [XmlAttribute]
        public string BomKind { get; set; }
    }

    public class SweDatabaseConfiguration
    {
        [XmlAttribute]
        public string HostName { get; set; }

        [XmlAttribute]
        public string UserID { get; set; }

        [XmlAttribute]
        public string Password { get; set; }
    }
}
