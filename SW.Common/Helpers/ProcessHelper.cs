using System.Diagnostics;

namespace SW.Common.Helpers
{
    public static class ProcessHelper
    {
        public static Process StartProcess(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
        }
    }
}
