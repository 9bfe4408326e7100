using System.Diagnostics;

namespace SW.Common.Interfaces
{
    public interface ILog
    {
        void Debug(string message);
        void DebugFormat(string format, params object[] args);
        void Info(string message);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void ErrorFormat(string format, params object[] args);
        void Fatal(string message);

        /// <summary>
        /// Errors and fatal messages logged by every logger of the process.
        /// </summary>
        int ErrorsCount { get; }

        SourceLevels LogLevel { get; }

        string FileName { get; }

        /// <summary>
        /// A folder below the working directory of the process, created when missing.
        /// </summary>
        string WorkingDir(string subDirectory);
    }
}
