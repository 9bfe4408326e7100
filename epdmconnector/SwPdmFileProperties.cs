namespace epdmconnector
{
    public enum SwPdmFileProperties
    {
        /// <summary>
        /// Zero marks an unparsed name, so a default value is never mistaken for a file property.
        /// </summary>
        CouldNotParse = 0,
        FileName,
        FileNameWithoutExtension,
        FileId,
        FileState,
        Variable
    }
}
