/*
 * Lists top-level properties such as contract, customer and drawing office fields; CouldNotParse
 * is zero, so an unset value equals it.
 */
namespace epdmconnector
{
    public enum SweProperties
    {
        CouldNotParse = 0,
        ContractNumber,
        /// <summary>
        /// Each address is split into three numbered lines, for the customer here and for the
        /// drawing office below.
        /// </summary>
        CustomerAddress1,
        CustomerAddress2,
        CustomerAddress3,
        CustomerName,
        DrawingOfficeAddress1,
        DrawingOfficeAddress2,
        DrawingOfficeAddress3,
        DrawingOfficeName,
        ID,
        Name,
        Description,
        DescriptionLang,
        TranslatedData,
        TranslatedDataLang,
        UserData
    }
}
