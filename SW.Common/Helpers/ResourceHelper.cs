using System.Reflection;
using System.Resources;

namespace SW.Common.Helpers
{
    /// <summary>
    /// The product's texts, from Resources/Strings.resx.
    /// </summary>
    public static class ResourceHelper
    {
        private static readonly ResourceManager Strings = new ResourceManager("SW.Common.Resources.Strings", typeof(ResourceHelper).Assembly);

        /// <summary>
        /// The text of the key formatted with the arguments, or null when no text has that key.
        /// </summary>
        public static string GetResourceString(string key, params object[] args)
        {
            var text = string.IsNullOrEmpty(key) ? null : Strings.GetString(key);
            return text == null || args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
