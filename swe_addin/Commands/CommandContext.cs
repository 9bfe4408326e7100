namespace swe_addin.Commands
{
    /// <summary>
    /// What a command is run with; the commands read nothing from it.
    /// </summary>
    public class CommandContext
    {
    }
}
