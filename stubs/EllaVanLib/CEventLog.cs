// Stand-in for the maker's EllaVanLib.CEventLog, which cannot be had: writes to the Windows event
// log (and the trace), only the members pen.exe and PENLib call, written from those callers.
using System;
using System.Diagnostics;

namespace EllaVanLib
{
    public class CEventLog
    {
        /// <summary>
        /// The entry types the callers pass to LogEvent.
        /// </summary>
        public static class EventColl
        {
            public const string LOG = "Information";
            public const string ERR = "Error";
        }

        private static readonly CEventLog instance = new CEventLog();
        private static string sourceId = "EllaVan";

        public static void SetSourceId(string id)
        {
            sourceId = id;
        }

        public static CEventLog GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Writes text to the Application log under the source set by SetSourceId (created when
        /// missing) and to the trace. Never throws: a failure of the event log is traced.
        /// </summary>
        public void LogEvent(string type, string text)
        {
            Trace.WriteLine(text, type);
            try
            {
                EventLogEntryType entryType;
                if (!Enum.TryParse(type, true, out entryType))
                    entryType = EventLogEntryType.Information;
                if (!EventLog.SourceExists(sourceId))
                    EventLog.CreateEventSource(sourceId, "Application");
                EventLog.WriteEntry(sourceId, text, entryType);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CEventLog: cannot write to the event log: " + ex.Message);
            }
        }
    }
}
