namespace SW.Common.Configs
{
    /// <summary>
    /// Store of the configuration sections as XML. ReadSection gives null when the store holds no such section.
    /// </summary>
    public interface IConfigProvider
    {
        string ReadSection(string sectionName);

        void WriteSection(string sectionName, string xml);
    }
}
