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
    }

    /// <summary>
    /// A model whose vault fields are mapped by the configuration.
    /// </summary>
    public interface IHasPdmConfig
    {
    }
}
