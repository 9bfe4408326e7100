using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SW.Common.Configs.Elements;
using SW.Common.Exceptions;

namespace SW.Common.Configs.Sections
{
    [XmlRoot("Epdm")]
    public class EpdmConfigurationSection
    {
        /// <summary>
        /// Looks a file up again by its path when its stored id no longer leads to it.
        /// </summary>
        [XmlAttribute]
        public bool EnsureFileIsNotDeleted { get; set; }

        [XmlArrayItem("Folder")]
        public EpdmFoldersConfiguration Folders { get; } = new EpdmFoldersConfiguration();

        [XmlArrayItem("File")]
        public ConfigCollection<EpdmFileConfiguration> Files { get; } = new ConfigCollection<EpdmFileConfiguration>();
    }

    /// <summary>
    /// Folder configurations by ModelId; an unknown ModelId throws, as a folder model needs its configuration.
    /// </summary>
    public class EpdmFoldersConfiguration : ConfigCollection<EpdmFolderConfiguration>
    {
        public override EpdmFolderConfiguration this[string key]
        {
            get { return base[key] ?? throw new ConfigException("No folder configuration " + key); }
        }
    }

    /// <summary>
    /// What file and folder configurations share: the name rule and the field mappings.
    /// </summary>
    public abstract class EpdmObjectConfiguration : IKeyedConfigElement
    {
        protected EpdmObjectConfiguration()
        {
            Fields = new FieldsConfiguration(this);
        }

        [XmlAttribute]
        public string ModelId { get; set; }

        [XmlAttribute]
        public string NameRule { get; set; }

        public abstract string ObjectType { get; }

        [XmlArrayItem("Field")]
        public FieldsConfiguration Fields { get; }

        /// <summary>
        /// Mappings from the vault to SWE, by the SWE field they set.
        /// </summary>
        [XmlIgnore]
        public FieldsConfiguration FromSwPdm => new FieldsConfiguration(Fields.Where(f => f.MappingDirection == FieldMappingDirection.FromPdmToSwe));

        string IKeyedConfigElement.Key
        {
            get { return ModelId; }
            set { ModelId = value; }
        }

        public FieldsConfiguration GetFields()
        {
            return Fields;
        }

        public IEnumerable<FieldConfiguration> ToSwPdmFiltered(EpdmFieldDirection direction)
        {
            return Filtered(FieldMappingDirection.FromSweToPdm, direction);
        }

        public IEnumerable<FieldConfiguration> FromSwPdmFiltered(EpdmFieldDirection direction)
        {
            return Filtered(FieldMappingDirection.FromPdmToSwe, direction);
        }

        private IEnumerable<FieldConfiguration> Filtered(FieldMappingDirection mapping, EpdmFieldDirection direction)
        {
            return Fields.Where(f => f.MappingDirection == mapping && (f.Directions & direction) != 0).ToList();
        }

        /// <summary>
        /// The vault variables the mappings write, without the "Variable:" prefix.
        /// </summary>
        public List<string> GetPdmRelatedPropertiesList()
        {
            const string prefix = "Variable:";
            return Fields.Where(f => f.MappingDirection == FieldMappingDirection.FromSweToPdm && f.Name.StartsWith(prefix))
                .Select(f => f.Name.Substring(prefix.Length)).ToList();
        }

        /// <summary>
        /// Vault to SWE mappings are only evaluated on FullIn, so a field may turn that way only when
        /// it serves no other occasion; each other occasion is returned as a restriction.
        /// </summary>
        public bool CanChangeRuleMappingDirection(FieldConfiguration field, FieldMappingDirection newDirection, SsaConfigurationSection ssa, out List<MappingRestriction> restrictions)
        {
            restrictions = new List<MappingRestriction>();
            if (newDirection == FieldMappingDirection.FromPdmToSwe)
            {
                foreach (EpdmFieldDirection direction in System.Enum.GetValues(typeof(EpdmFieldDirection)))
                {
                    if (direction != EpdmFieldDirection.FullIn && (field.Directions & direction) != 0)
                    {
                        restrictions.Add(new MappingRestriction { Direction = direction });
                    }
                }
            }
            return restrictions.Count == 0;
        }
    }

    public class EpdmFolderConfiguration : EpdmObjectConfiguration
    {
        public override string ObjectType => "Folder";

        /// <summary>
        /// A fixed folder, relative to the vault root unless rooted.
        /// </summary>
        [XmlAttribute]
        public string FolderPath { get; set; }

        /// <summary>
        /// The parent of new folders and where folder browsing starts.
        /// </summary>
        [XmlAttribute]
        public string DefaultRootFolder { get; set; }
    }

    public class EpdmFileConfiguration : EpdmObjectConfiguration
    {
        public override string ObjectType => "File";

        [XmlAttribute]
        public string SubFolder { get; set; }

        [XmlAttribute]
        public string Extension { get; set; }

        /// <summary>
        /// Wildcard masks separated by '|' that pick project files as this kind of file.
        /// </summary>
        [XmlAttribute]
        public string FileMask { get; set; }

        [XmlAttribute]
        public bool DoExport { get; set; }

        /// <summary>
        /// The file has only a data card, named "name.ext.cvd".
        /// </summary>
        [XmlAttribute]
        public bool IsVirtual { get; set; }

        public EpdmBomConfiguration Bom { get; set; }
    }

    public class EpdmBomConfiguration
    {
        /// <summary>
        /// Empty or "Reference": the BOM is the file's references.
        /// </summary>
        [XmlAttribute]
        public string BomType { get; set; }

        /// <summary>
        /// The file configuration of the BOM's child files.
        /// </summary>
        [XmlAttribute]
        public string ChildModelConfig { get; set; }
    }
}
