/*
 * Lists location properties, including Tag and TagPath; CouldNotParse is zero, the default.
 */
namespace epdmconnector
{
    public enum SweLocationProperties
    {
        CouldNotParse = 0,
        ID,
        DBField,
        Tag,
        TagPath,
        SweId,
        Description,
        DescriptionLang,
        TranslatedData,
        TranslatedDataLang,
        UserData
    }
}
