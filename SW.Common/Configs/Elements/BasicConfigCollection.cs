using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SW.Common.Configs.Elements
{
    /// <summary>
    /// An element of a keyed collection; the key is one of the element's own attributes.
    /// </summary>
    public interface IKeyedConfigElement
    {
        string Key { get; set; }
    }

    public abstract class BasicConfigCollection
    {
        /// <summary>
        /// Elements by key, in the order they were read or added.
        /// </summary>
        public Dictionary<string, object> ConfigElements { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Elements of one type by key. A missing key gives null. Add is for the XML reader.
    /// </summary>
    public class ConfigCollection<T> : BasicConfigCollection, IEnumerable<T> where T : class, IKeyedConfigElement
    {
        public virtual T this[string key]
        {
            get { return key != null && ConfigElements.TryGetValue(key, out object element) ? (T)element : null; }
        }

        public virtual void AddElement(string key, T element)
        {
            element.Key = key;
            ConfigElements[key] = element;
        }

        public void RemoveElement(string key)
        {
            ConfigElements.Remove(key);
        }

        public void Add(T element)
        {
            AddElement(element.Key, element);
        }

        public IEnumerator<T> GetEnumerator() => ConfigElements.Values.Cast<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
