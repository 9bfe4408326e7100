using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using SW.Common.Helpers;
using SW.Common.Interfaces;

namespace SW.Common.Logger
{
    public static class LogManager
    {
        private static readonly Dictionary<string, ILog> Loggers = new Dictionary<string, ILog>();

        public static ILog GetLogger(string name)
        {
            lock (Loggers)
            {
                if (!Loggers.TryGetValue(name, out var logger))
                {
                    logger = new Log(name);
                    Loggers[name] = logger;
                }
                return logger;
            }
        }

        /// <summary>
        /// All loggers of the process write to one file under the logs folder of the user settings directory.
        /// </summary>
        private class Log : ILog
        {
            private static readonly object FileLock = new object();
            private static readonly string LogFile = Path.Combine(PathHelper.ResolveEnvVariables(GlobalConst.USER_SETTINGS_DIR), "logs",
                $"{Assembly.GetEntryAssembly()?.GetName().Name ?? Process.GetCurrentProcess().ProcessName}_{DateTime.Now:yyyyMMdd}.log");
            private static readonly string WorkingRoot = Path.Combine(Path.GetTempPath(), "SWPDM", DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Process.GetCurrentProcess().Id);
            private static int _errorsCount;
            private readonly string _name;

            public Log(string name)
            {
                _name = name;
            }

            public int ErrorsCount => _errorsCount;

            public SourceLevels LogLevel => SourceLevels.Verbose;

            public string FileName => LogFile;

            public string WorkingDir(string subDirectory)
            {
                return Directory.CreateDirectory(Path.Combine(WorkingRoot, subDirectory)).FullName;
            }

            public void Debug(string message) => Write(TraceEventType.Verbose, message);

            public void DebugFormat(string format, params object[] args) => Debug(string.Format(format, args));

            public void Info(string message) => Write(TraceEventType.Information, message);

            public void Warn(string message) => Write(TraceEventType.Warning, message);

            public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));

            public void Error(string message) => Write(TraceEventType.Error, message);

            public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));

            public void Fatal(string message) => Write(TraceEventType.Critical, message);

            private void Write(TraceEventType level, string message)
            {
                if (level <= TraceEventType.Error)
                {
                    Interlocked.Increment(ref _errorsCount);
                }
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-11} [{_name}] {message}{Environment.NewLine}");
                }
            }
        }
    }
}
