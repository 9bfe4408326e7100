namespace SW.Common.Interfaces
{
    /// <summary>
    /// An object whose fields rules can read, e.g. FILE.Variable:Description.
    /// </summary>
    public interface IFieldValueGetter
    {
        object GetFieldValue(string field);
    }

    /// <summary>
    /// A vault file model, as held by FileReference.fileModel.
    /// </summary>
    public interface IBaseFileModel
    {
        /// <summary>
        /// The vault file's id; 0 while the model is linked to no vault file.
        /// </summary>
        int FileId { get; }
    }

    /// <summary>
    /// A model whose vault fields are mapped by the configuration.
    /// </summary>
    public interface IHasPdmConfig
    {
    }
}
