/*
 * Lists BOM component properties; CouldNotParse is zero, so it is the enum's default.
 */
namespace epdmconnector
{
    public enum EdaBomComponentProperties
    {
        CouldNotParse = 0,
        Type,
    }
}
