using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// The occasions on which a field mapping is evaluated; a field lists every occasion it serves.
    /// </summary>
    [Flags]
    public enum EpdmFieldDirection
    {
        ToPlm = 1,
        OUTPUT = 2,
        FullBack = 4,
        FullIn = 8,
        Create = 16,
        SwePlmToPlm = 32
    }

    public enum FieldMappingDirection
    {
        FromSweToPdm,
        FromPdmToSwe
    }

    /// <summary>
    /// An occasion a field serves that the other mapping direction does not evaluate.
    /// </summary>
    public class MappingRestriction
    {
        public EpdmFieldDirection Direction { get; set; }
    }

    /// <summary>
    /// One mapping: Name is the target field, Value the rule that computes it. FromSweToPdm writes
    /// vault fields (e.g. Variable:Description), FromPdmToSwe writes SWE fields.
    /// </summary>
    public class FieldConfiguration : IKeyedConfigElement
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public FieldMappingDirection MappingDirection { get; set; }

        [XmlAttribute]
        public EpdmFieldDirection Directions { get; set; }

        [XmlAttribute]
        public bool Hidden { get; set; }

        [XmlIgnore]
        public EpdmObjectConfiguration ParentObjectConfig { get; set; }

        string IKeyedConfigElement.Key
        {
            get { return Name; }
            set { Name = value; }
        }
    }

    /// <summary>
    /// The fields of a file or folder configuration, by Name.
    /// </summary>
    public class FieldsConfiguration : ConfigCollection<FieldConfiguration>
    {
        public FieldsConfiguration()
        {
        }

        internal FieldsConfiguration(EpdmObjectConfiguration owner)
        {
            Owner = owner;
        }

        internal FieldsConfiguration(IEnumerable<FieldConfiguration> fields)
        {
            foreach (var field in fields)
            {
                ConfigElements[field.Name] = field;
            }
        }

        private EpdmObjectConfiguration Owner { get; }

        public override void AddElement(string key, FieldConfiguration element)
        {
            element.ParentObjectConfig = Owner;
            base.AddElement(key, element);
        }
    }
}
