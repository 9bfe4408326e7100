/*
 * Lists folder properties; CouldNotParse is zero, the value an unset field holds.
 */
namespace epdmconnector
{
    public enum SwPdmFolderProperties
    {
        CouldNotParse = 0,
        ID,
        Name,
        Variable
    }
}
