/*
 * Lists bundle properties; CouldNotParse is set to zero so an unset value equals it.
 */
namespace epdmconnector
{
    public enum SweBundleProperties
    {
        CouldNotParse = 0,
        ID,
        DBField,
        SweId,
        Tag,
        Description,
        DescriptionLang,
        TranslatedData,
        TranslatedDataLang,
        UserData
    }
}
