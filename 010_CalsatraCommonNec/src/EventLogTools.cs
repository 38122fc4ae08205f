using System.Diagnostics;

namespace Calsatra.Common
{
    /// <summary> Class used for storing errors to a ServiceLog (windows event log)</summary>
    /// <remarks> Since this is static, it has to be custumized for each service.. </remarks>
    public class EventLogTools
    {
        /// <summary> Name of the service printed to the servicelog/event log  </summary>
        private static string source;

        /// <summary>Name used in the event log  </summary>
        private static readonly string logName = "Calsatra";

        /// <summary> Constructor </summary>
        /// <param name="appName"> Name of the service printed to the servicelog/event log  </param>
        public EventLogTools(string appName)
        {
            // Creates the event source on construction, so the first WriteLog does not depend on a
            // separate setup call.
            CreateLog(appName);
        }

        /// <summary> Creates the event log if this doesnt already exist </summary>
        public void CreateLog(string appName)
        {
            // The source name is static, so the most recently constructed instance decides the
            // source that every instance's WriteLog(message) uses.
            source = appName;
            // Create the source, if it does not already exist.
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, logName);
            }
        }

        /// <summary> Writes to the event log using the source given at creation.</summary>
        /// <param name="message"> Message printed to the servicelog/event log</param>
        public void WriteLog(string message)
        {
            WriteLog(source, message);
        }

        /// <summary> Writes to the event log.</summary>
        /// <param name="source"> Name of the service printed to the servicelog/event log</param>
        /// <param name="message">Message printed to the servicelog/event log</param>
        public void WriteLog(string source, string message)
        {
            EventLog.WriteEntry(source, message);
        }
    }
}
