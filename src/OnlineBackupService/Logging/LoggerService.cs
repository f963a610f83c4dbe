/*
 * Singleton service log in ServiceLog.txt that records warnings and every notification it observes
 * as "mode data" lines, e.g. "backup-finished Daily: 12 files".
 */
namespace BackupAgent.Logging
{
    using Interfaces;

    public class LoggerService : LinesFile, IObserver
    {
        public static readonly LoggerService Instance = new LoggerService();

        private LoggerService()
            : base("ServiceLog.txt")
        {
        }

        public static void LogWarning(string message)
        {
            Instance.Add("Warning: " + message);
        }

        public void Update(ISubject subject, string mode, object data)
        {
            Add(mode + " " + data);
        }
    }
}
