/*
 * Holds one local staging folder path, which starts as an empty string.
 */
namespace SSA
{
    public class ExternalConfigData
    {
        public string LocalStagingFolder = "";
    }
}
