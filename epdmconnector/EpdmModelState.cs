/*
 * Enumerates model states; Unknown comes first, so it is zero and the default.
 */
namespace epdmconnector
{
    public enum EpdmModelState
    {
        Unknown,
        NotChecked,
        New,
        Linked,
        Removed,
    }
}
