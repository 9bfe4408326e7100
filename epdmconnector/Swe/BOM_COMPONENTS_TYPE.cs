/*
 * Classifies BOM components; Part is listed first, so it is zero and the default.
 */
namespace epdmconnector.Swe
{
    public enum BOM_COMPONENTS_TYPE
    {
        Part,
        Cable,
        Harness
    }
}
