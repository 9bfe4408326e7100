using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using SW.Common.Configs.Sections;
using SW.Common.Exceptions;

namespace SW.Common.Configs
{
    /// <summary>
    /// The process's configuration sections. Each is read from the provider on first use (the
    /// provider's store may not be reachable yet at Init) and kept until the next Init that reloads.
    /// A section the store lacks comes from the default configuration resource.
    /// </summary>
    public static class SWPDMConfigManager
    {
        private const string DEFAULT_CONFIG_RESOURCE = "SW.Common.Configs.DefaultConfig.xml";
        private static readonly Dictionary<Type, object> sections = new Dictionary<Type, object>();
        private static IConfigProvider configProvider;

        public static void Init(IConfigProvider provider, bool reload)
        {
            configProvider = provider;
            if (reload)
            {
                sections.Clear();
            }
        }

        /// <summary>
        /// With mandatory false a section that cannot be read gives null instead of a ConfigException.
        /// </summary>
        public static EpdmConfigurationSection EpdmConfig(bool mandatory = true) => GetSection<EpdmConfigurationSection>(mandatory);

        public static SweConfigurationSection SweConfig(bool mandatory = true) => GetSection<SweConfigurationSection>(mandatory);

        public static SsaConfigurationSection SsaConfig(bool mandatory = true) => GetSection<SsaConfigurationSection>(mandatory);

        public static LogConfigurationSection LogConfig(bool mandatory = true) => GetSection<LogConfigurationSection>(mandatory);

        /// <summary>
        /// Writes every section read so far, with the changes made to it, to the provider.
        /// </summary>
        public static void SaveSections()
        {
            foreach (var section in sections.Values)
            {
                var writer = new StringWriter();
                new XmlSerializer(section.GetType()).Serialize(writer, section);
                configProvider.WriteSection(SectionName(section.GetType()), writer.ToString());
            }
        }

        private static T GetSection<T>(bool mandatory) where T : class
        {
            if (!sections.TryGetValue(typeof(T), out object section))
            {
                string name = SectionName(typeof(T));
                try
                {
                    string xml = configProvider.ReadSection(name) ?? DefaultSection(name);
                    section = new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
                }
                catch (Exception ex)
                {
                    if (!mandatory)
                    {
                        return null;
                    }
                    throw new ConfigException("Cannot read the configuration section " + name + ": " + ex.Message, ex);
                }
                sections[typeof(T)] = section;
            }
            return (T)section;
        }

        private static string SectionName(Type sectionType)
        {
            return ((XmlRootAttribute)Attribute.GetCustomAttribute(sectionType, typeof(XmlRootAttribute))).ElementName;
        }

        private static string DefaultSection(string name)
        {
            using (var stream = typeof(SWPDMConfigManager).Assembly.GetManifestResourceStream(DEFAULT_CONFIG_RESOURCE))
            {
                return XDocument.Load(stream).Root.Element(name).ToString();
            }
        }
    }
}
