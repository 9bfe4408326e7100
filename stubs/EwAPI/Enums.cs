// Stand-in for SWE's API (EwAPI): the enums its callers name.
namespace EwAPI
{
    /// <summary>
    /// EW_SUCCESS and EW_NO_ERROR share zero, so either name tests success.
    /// </summary>
    public enum EwErrorCode
    {
        EW_SUCCESS = 0,
        EW_NO_ERROR = 0,
        EW_UNDEFINED_ERROR = 1,
        EW_NO_ACTIVEPROJECT = 2,
        EW_OBJECT_NOT_FOUND = 3,
        EW_INVALID_PARAMETER = 4,
        EW_UNKNOWN_COMMAND = 5,
        EW_FILE_LOCKED = 6
    }

    public enum EwFileType
    {
        kFileScheme,
        kFileSWCabinetLayout,
        kFileOther
    }

    public enum EwProjectFolderPathValue
    {
        kProjectFolderPath
    }

    public enum EwApplicationSettingsValue
    {
        kLanguageCode
    }

    public enum EwClassificationType
    {
        swClassificationTypePart,
        swClassificationTypeCable
    }

    public enum EwWireSizeStandard
    {
        kWireSizeMetric,
        kWireSizeAwg
    }
}
