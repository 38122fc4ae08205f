using System;
using System.IO;
using System.Text;
using Common.Logging;
using Common.Logging.Simple;
using Calsatra.SeaConfig.Core;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Common.Logging adapter of the program: every logger appends its lines to <see cref="FileName"/> in the context's
    /// log folder. The folder is read from the context at each line, so the file follows the context's paths.
    /// </summary>
    public class LogFileLoggerFactoryAdapter : AbstractSimpleLoggerFactoryAdapter
    {
        /// <summary>The program's log file in <see cref="CoreContext.AppLogFolderPath"/>.</summary>
        public const string FileName = "SignatureDeployment.log";

        private readonly CoreContext context;
        private readonly object fileLock = new object();

        /// <summary>
        /// Logs all levels with level, timestamp and logger name, and the timestamp includes
        /// milliseconds.
        /// </summary>
        public LogFileLoggerFactoryAdapter(CoreContext context)
            : base(LogLevel.All, true, true, true, "yyyy-MM-dd HH:mm:ss.fff")
        {
            this.context = context;
        }

        protected override ILog CreateLogger(string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat)
        {
            return new LogFileLogger(this, name, level, showLevel, showDateTime, showLogName, dateTimeFormat);
        }

        /// <summary>
        /// The lock serialises writers within this process. The file is reopened for every line, so
        /// each line reaches disk when the stream is disposed and a changed log folder takes effect
        /// at once.
        /// </summary>
        private void Append(string line)
        {
            lock (fileLock)
            {
                // shared, so a second running program can write its lines too
                using (var stream = new FileStream(Path.Combine(context.AppLogFolderPath, FileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream))
                {
                    writer.WriteLine(line);
                }
            }
        }

        private class LogFileLogger : AbstractSimpleLogger
        {
            private readonly LogFileLoggerFactoryAdapter adapter;

            public LogFileLogger(LogFileLoggerFactoryAdapter adapter, string name, LogLevel level, bool showLevel, bool showDateTime, bool showLogName, string dateTimeFormat)
                : base(name, level, showLevel, showDateTime, showLogName, dateTimeFormat)
            {
                this.adapter = adapter;
            }

            /// <summary>
            /// Each line is formatted by the base class and then handed to the shared adapter, so
            /// all loggers share one lock and one file.
            /// </summary>
            protected override void WriteInternal(LogLevel level, object message, Exception exception)
            {
                var line = new StringBuilder();
                FormatOutput(line, level, message, exception);
                adapter.Append(line.ToString());
            }
        }
    }
}
