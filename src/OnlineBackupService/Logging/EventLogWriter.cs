/*
 * Writes messages to the Windows event log under a fixed source name, unless reporting was turned
 * off through InitEventLogWriter. Errors and resource-keyed messages use event id 0; warnings and
 * information use the numeric value of their LogAction as the id.
 */
namespace BackupAgent.Logging
{
    using System;
    using System.Diagnostics;

    using Resources.Constants.Language;

    public static class EventLogWriter
    {
        /// <summary>
        /// True until InitEventLogWriter says otherwise, so writes before initialization do reach
        /// the log.
        /// </summary>
        private static bool logReports = true;

        public static void InitEventLogWriter(bool logReports)
        {
            EventLogWriter.logReports = logReports;
        }

        public static void WriteError(Exception exception)
        {
            Write(exception.ToString(), EventLogEntryType.Error, 0);
        }

        public static void WriteMessage(string key)
        {
            Write(ResourceStrings.GetString(key), EventLogEntryType.Error, 0);
        }

        /// <summary>
        /// E.g. LogAction.StartSchedulerJob is written with event id 1.
        /// </summary>
        public static void WriteWarning(string message, LogAction action, LogType type)
        {
            Write(message, EventLogEntryType.Warning, (int)action);
        }

        public static void WriteInformation(string message, LogAction action, LogType type)
        {
            Write(message, EventLogEntryType.Information, (int)action);
        }

        private static void Write(string message, EventLogEntryType type, int eventId)
        {
            if (logReports)
            {
                EventLog.WriteEntry("OnlineBackupService", message, type, eventId);
            }
        }
    }
}
