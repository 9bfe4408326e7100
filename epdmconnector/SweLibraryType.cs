/*
 * Library kinds; Part is listed first, so it is zero and the default.
 */
namespace epdmconnector
{
    public enum SweLibraryType
    {
        Part,
        Cable
    }
}
