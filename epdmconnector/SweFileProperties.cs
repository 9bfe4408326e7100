/*
 * Lists file properties, adding extension, base name and Mark to the fields the bundle set has;
 * CouldNotParse is zero.
 */
namespace epdmconnector
{
    public enum SweFileProperties
    {
        CouldNotParse = 0,
        ID,
        DBField,
        SweId,
        Description,
        DescriptionLang,
        TranslatedData,
        TranslatedDataLang,
        UserData,
        SweExtension,
        SweNameWithoutExtension,
        Mark
    }
}
