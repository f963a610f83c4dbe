/*
 * Appends leveled, timestamped lines to per-name log files in a Logs folder beside the
 * application. Each lookup builds a new writer, but one static lock serializes writes from all of
 * them.
 */
namespace BackupAgent.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    using Interfaces;

    public class DiagnosticsService
    {
        private static readonly object WriteLock = new object();

        private readonly string path;

        internal DiagnosticsService(string name)
        {
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", name + ".log");
        }

        public enum LoggerInstance
        {
            Default,
            Background,
            SchedulerBackground
        }

        public static DiagnosticsService GetDiagnosticsService(LoggerInstance instance = LoggerInstance.Default)
        {
            // The enum name becomes the file name, e.g. Background writes to Logs\Background.log.
            return new DiagnosticsService(instance.ToString());
        }

        public void Log(DiagnosticLevel level, string message)
        {
            Write(level + " " + message);
        }

        public void ReportDiaganostigInformation(DiagnosticLevel level, object[] parameters, params object[] details)
        {
            // Frame 1 is the method that called this one, so a call from WebServiceChecker.Check
            // with no parameters logs "Warning Check() " followed by the exception text.
            string caller = new StackFrame(1).GetMethod()?.Name;
            Log(level, caller + "(" + string.Join(", ", parameters) + ") " + string.Join(" ", details));
        }

        internal void Write(string message)
        {
            lock (WriteLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + Thread.CurrentThread.Name + "] " + message + Environment.NewLine);
            }
        }
    }
}
