namespace SW.Common
{
    /// <summary>
    /// A vault file that holds a whole project.
    /// </summary>
    public interface IProjectContainer
    {
    }
}
