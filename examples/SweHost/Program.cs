// Example host: does SWE's part only. The application loads the add-ins named in its settings
// (swe_addin.dll beside this program) and runs the command line given here.
using System;
using EwAPI;

namespace SweHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var application = new EwInteropFactoryX().getEwApplication("", out var errorCode);
            var line = string.Join(" ", args);
            errorCode = application.runCommand(line);
            Console.WriteLine($"{line}: {errorCode}");
            return errorCode == EwErrorCode.EW_NO_ERROR ? 0 : 1;
        }
    }
}
