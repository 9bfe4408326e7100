using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// How the SSA window presents the file and folder configurations.
    /// </summary>
    [XmlRoot("Ssa")]
    public class SsaConfigurationSection
    {
        [XmlArrayItem("Object")]
        public List<SsaObjectConfiguration> Objects { get; } = new List<SsaObjectConfiguration>();

        public SsaObjectConfiguration FindObjectByModelId(string modelId)
        {
            return Objects.FirstOrDefault(o => o.ModelId == modelId);
        }
    }

    public class SsaObjectConfiguration
    {
        [XmlAttribute]
        public string ModelId { get; set; }

        /// <summary>
        /// Resource key of the name shown for the model.
        /// </summary>
        [XmlAttribute]
        public string UIName { get; set; }

        /// <summary>
        /// The rule context that names the SWE side of the model's mappings, e.g. PROJECT.
        /// </summary>
        [XmlAttribute]
        public string SweContext { get; set; }
    }

    [XmlRoot("Log")]
    public class LogConfigurationSection
    {
    }

    public static class ConfigurationHelper
    {
        /// <summary>
        /// The context a mapping's target is written in: the vault object for SWE to PDM, else the
        /// model's SWE context.
        /// </summary>
        public static string GetTargetContext(string modelId, string objectType, FieldMappingDirection direction, SsaConfigurationSection ssa)
        {
            if (direction == FieldMappingDirection.FromSweToPdm)
            {
                return objectType.ToUpperInvariant();
            }
            return ssa?.FindObjectByModelId(modelId)?.SweContext;
        }
    }
}
