/*
 * Singleton trace writer; Start opens a writer for Logs\Trace.log, and TraceMessage drops messages
 * until Start has run.
 */
namespace BackupAgent.Diagnostics
{
    public enum TraceModes
    {
        File
    }

    public class Tracing
    {
        public static readonly Tracing Instance = new Tracing();

        private DiagnosticsService traceFile;

        public void Start(TraceModes mode)
        {
            traceFile = new DiagnosticsService("Trace");
        }

        public void TraceMessage(string message)
        {
            traceFile?.Write(message);
        }
    }
}
