// Stand-in for the maker's EllaVanLib.TraceHelper, which cannot be had: sets up a trace log file,
// only the members pen.exe calls, written from its caller.
using System.Diagnostics;
using System.IO;

namespace EllaVanLib
{
    public static class TraceHelper
    {
        private static TextWriterTraceListener listener;

        /// <summary>
        /// The trace level the program asks for. The log file keeps every trace line whatever the
        /// level (a listener filter would also drop Trace.WriteLine(message, category) lines).
        /// </summary>
        public static TraceLevel TraceLevel = TraceLevel.Info;

        /// <summary>
        /// Adds a listener writing to TEMP\process name.log next to the default listener. Calling it
        /// again does nothing.
        /// </summary>
        public static void InitTracing()
        {
            if (listener != null)
                return;
            string path = Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().ProcessName + ".log");
            listener = new TextWriterTraceListener(path);
            Trace.Listeners.Add(listener);
            Trace.AutoFlush = true;
        }
    }
}
