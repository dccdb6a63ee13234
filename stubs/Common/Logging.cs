// Stand-in for the VALRELIO runtime's logging: lines to a file under BaseLogPath when it is set, else to standard error.
using System;
using System.IO;
using System.Threading;

namespace VALRELIO.Runtime.Common.Logging
{
    public enum LogLevel
    {
        DEBUG,
        WARN,
        ERROR,
        Debug = DEBUG,
        Error = ERROR
    }

    public delegate void LogMessage(string format, params object[] args);

    public interface IGTPLog
    {
        void WriteTraceLog(LogLevel level, string message);

        void WriteTraceLog(LogLevel level, Action<LogMessage> message);

        long BeginWriteTraceLog(LogLevel level, Action<LogMessage> message);

        void EndWriteTraceLog(long groupId, LogLevel level, string message);

        void WriteExceptionLog(Exception ex);

        void WriteExceptionLog(Exception ex, string message);

        void WriteSystemLog(LogLevel level, string message);
    }

    public static class VALRELIOLogManager
    {
        private static readonly object _fileLock = new object();
        private static long _groupId;

        /// <summary>
        /// 日志目录，为null时写到标准错误
        /// </summary>
        public static string BaseLogPath { get; set; }

        public static IGTPLog GetLogger<T>()
        {
            return new Logger(typeof(T).FullName);
        }

        private class Logger : IGTPLog
        {
            private readonly string _name;

            public Logger(string name)
            {
                _name = name;
            }

            public void WriteTraceLog(LogLevel level, string message)
            {
                Write(level, message);
            }

            public void WriteTraceLog(LogLevel level, Action<LogMessage> message)
            {
                message((format, args) => Write(level, args.Length == 0 ? format : string.Format(format, args)));
            }

            public long BeginWriteTraceLog(LogLevel level, Action<LogMessage> message)
            {
                long groupId = Interlocked.Increment(ref _groupId);
                message((format, args) => Write(level, "[" + groupId + "] " + (args.Length == 0 ? format : string.Format(format, args))));
                return groupId;
            }

            public void EndWriteTraceLog(long groupId, LogLevel level, string message)
            {
                Write(level, "[" + groupId + "] " + message);
            }

            public void WriteExceptionLog(Exception ex)
            {
                Write(LogLevel.ERROR, ex.ToString());
            }

            public void WriteExceptionLog(Exception ex, string message)
            {
                Write(LogLevel.ERROR, message + Environment.NewLine + ex);
            }

            public void WriteSystemLog(LogLevel level, string message)
            {
                Write(level, message);
            }

            private void Write(LogLevel level, string message)
            {
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}{4}", DateTime.Now, level, _name, message, Environment.NewLine);
                string dir = BaseLogPath;
                lock (_fileLock)
                {
                    if (dir == null)
                    {
                        Console.Error.Write(line);
                    }
                    else
                    {
                        File.AppendAllText(Path.Combine(dir, "VALRELIO.log"), line);
                    }
                }
            }
        }
    }
}
