using epdmconnector;

namespace SW.Common.Configs
{
    /// <summary>
    /// Compiled into epdmconnector because the vault provider needs the connection manager.
    /// </summary>
    public static class ConfigProviderFactory
    {
        public static IConfigProvider GetVaultConfigProvider(IEpdmConnectionManager connection)
        {
            return new VaultConfigProvider(connection);
        }
    }

    /// <summary>
    /// Keeps each configuration section's XML under the section's name in one vault dictionary. The
    /// dictionary is opened on first use, as the connection is not yet connected when the provider
    /// is created.
    /// </summary>
    internal class VaultConfigProvider : IConfigProvider
    {
        private const string DictionaryName = "SWPDMConfiguration";

        private readonly IEpdmConnectionManager _connection;

        public VaultConfigProvider(IEpdmConnectionManager connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Null while the vault holds no such section, so the default configuration is served.
        /// </summary>
        public string ReadSection(string sectionName)
        {
            var dictionary = _connection.GetOrCreateDictionary(DictionaryName, false);
            return dictionary == null ? null : _connection.GetDictionaryString(dictionary, sectionName);
        }

        public void WriteSection(string sectionName, string xml)
        {
            _connection.SetDictionaryString(_connection.GetOrCreateDictionary(DictionaryName), sectionName, xml);
        }
    }
}
