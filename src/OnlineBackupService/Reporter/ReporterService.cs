/*
 * Turns finished-backup and finished-restore notifications into report lines stored through its
 * base file type, then passes each added line on to its own observers.
 */
namespace BackupAgent.Reporter
{
    using Interfaces;
    using Known.Objects.Framework;
    using Logging;

    public class ReporterService : LinesFile, IObserver
    {
        public static readonly ReporterService Instance = new ReporterService();

        private ReporterService()
            : base("Reports.txt")
        {
        }

        public Subject Subject { get; } = new Subject();

        public void Update(ISubject subject, string mode, object data)
        {
            // Any other mode is ignored.
            if (mode == "backup-finished" || mode == "restore-finished")
            {
                // For example, mode "backup-finished" with data 42 adds "backup-finished 42"; null
                // data leaves a trailing space.
                Subject.Notify("report-added", Add(mode + " " + data));
            }
        }
    }
}
