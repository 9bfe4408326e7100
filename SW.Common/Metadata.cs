using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SW.Common
{
    /// <summary>
    /// Sections of key/value pairs, saved as XML.
    /// </summary>
    public class Metadata
    {
        public Dictionary<string, Dictionary<string, string>> container = new Dictionary<string, Dictionary<string, string>>();

        public string GetValue(string section, string key)
        {
            return container.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
        }

        public void SetValue(string section, string key, string value)
        {
            if (!container.TryGetValue(section, out var values))
            {
                values = new Dictionary<string, string>();
                container[section] = values;
            }
            values[key] = value;
        }

        public void Clear()
        {
            container.Clear();
        }

        public void Save(string fileName)
        {
            new XElement("metadata",
                container.Select(s => new XElement("section", new XAttribute("name", s.Key),
                    s.Value.Select(v => new XElement("value", new XAttribute("key", v.Key), v.Value)))))
                .Save(fileName);
        }

        public void Load(string fileName)
        {
            Clear();
            foreach (var section in XElement.Load(fileName).Elements("section"))
            {
                foreach (var value in section.Elements("value"))
                {
                    SetValue((string)section.Attribute("name"), (string)value.Attribute("key"), value.Value);
                }
            }
        }
    }
}
