using EwAPI;

namespace swe_addin.Commands
{
    /// <summary>
    /// What SWE passes to a command when it runs it.
    /// </summary>
    public class CommandContext
    {
        public CommandContext(EwCommandContextX commandContextX)
        {
            CommandContextX = commandContextX;
        }

        public EwCommandContextX CommandContextX { get; }
    }
}
