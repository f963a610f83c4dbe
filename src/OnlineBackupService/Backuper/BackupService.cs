/*
 * Runs one server operation at a time (backup, restore, delete or retention change) on a
 * background thread and reports progress and results through Subject notifications. Start, under
 * processLock, drops the request when the service is locked or busy; otherwise it sets state,
 * clears the cancel flag and starts a thread that runs the work through Run, which sets Idle again
 * before sending the finished notification. Every operation walks its items through ForEach, which
 * is where CancelProcess takes effect.
 */
namespace BackupAgent.Backuper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Common.Entities;
    using Common.Scheduler;
    using Communication;
    using Diagnostics;
    using Diagnostics.Interfaces;
    using Entities;
    using Known.Objects.Framework;
    using ResourceModel;
    using Service;

    public class BackupService
    {
        public static readonly BackupService Instance = new BackupService();

        private readonly object processLock = new object();

        /// <summary>
        /// Volatile because the worker writes it in Run while other threads read it without the
        /// lock.
        /// </summary>
        private volatile BackuperState state;

        /// <summary>
        /// Set by CancelProcess and read by ForEach before each item. Start clears it, so a cancel
        /// sent while idle does not stop the next run.
        /// </summary>
        private volatile bool cancelled;

        private Thread processThread;

        public Subject Subject { get; } = new Subject();

        public BackuperState State
        {
            get { return state; }
        }

        public bool IsProcessing
        {
            get { return state != BackuperState.Idle; }
        }

        /// <summary>
        /// Checked only in Start, so locking does not stop an operation that is already running.
        /// </summary>
        public bool IsLocked { get; private set; }

        public void LockService()
        {
            IsLocked = true;
        }

        public void UnlockService()
        {
            IsLocked = false;
        }

        public void StartBackup(ScheduleTask task, string computer)
        {
            // Read on the caller's thread, so the file filter uses LastRun as it was when the
            // backup was requested.
            DateTime lastRun = task.LastRun;
            Start(BackuperState.Backup, "backup-finished", () => Backup(task, computer, lastRun));
        }

        public void StartBackupByName(string taskName)
        {
            BAService.BackupTask(taskName);
        }

        public void StartRestore(RestoreTask task, string computer)
        {
            Start(BackuperState.Restore, "restore-finished", () => Restore(task, computer));
        }

        public void StartDelete(Resources resources, string computer, DeleteCriteria criteria)
        {
            // OldVersions sends true and any other criteria sends false. The notified result is
            // the number of resources handled.
            Start(BackuperState.Delete, "delete-finished", () => ForEach(resources, resource => CommunicationService.Instance.Call((server, user, password) => server.DeleteFiles(user, password, computer, resource, criteria == DeleteCriteria.OldVersions))));
        }

        public void StartAlterRetention(Resources resources, string computer, int versions)
        {
            Start(BackuperState.AlterRetention, "alter-retention-finished", () => ForEach(resources, resource => CommunicationService.Instance.Call((server, user, password) => server.SetRetention(user, password, computer, resource, versions))));
        }

        public void CancelProcess(BackuperCancelReason reason)
        {
            CancelProcess(reason, false);
        }

        public void CancelProcess(BackuperCancelReason reason, bool wait)
        {
            // The item in progress finishes, and ForEach stops before the next one. With wait, the
            // caller blocks until the last started worker ends.
            cancelled = true;
            if (wait)
            {
                processThread?.Join();
            }
        }

        private void Start(BackuperState process, string finishedMode, Func<object> work)
        {
            lock (processLock)
            {
                // A request made while the service is locked or busy is dropped without any
                // notification.
                if (IsLocked || IsProcessing)
                {
                    return;
                }

                state = process;
                cancelled = false;
                processThread = new Thread(() => Run(finishedMode, work)) { Name = process + "Thread" };
                processThread.Start();
            }
        }

        private void Run(string finishedMode, Func<object> work)
        {
            try
            {
                object result;
                // The finally sets Idle even when the work throws. The outer catch then logs the
                // exception as critical, and no finished notification is sent.
                try
                {
                    result = work();
                }
                finally
                {
                    state = BackuperState.Idle;
                }

                Subject.Notify(finishedMode, result);
            }
            catch (Exception exception)
            {
                DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.Background).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[] { finishedMode }, exception);
            }
        }

        private object Backup(ScheduleTask task, string computer, DateTime lastRun)
        {
            // Fetched first so that a run which uploads nothing still notifies the current total;
            // each upload returns the new total.
            long usedSize = CommunicationService.Instance.Call((server, user, password) => server.GetUsedSize(user, password));
            // The test is strictly later: with lastRun at 10:00, a file written at 10:00 is
            // skipped and one written at 10:01 is sent.
            IEnumerable<string> files = task.Folders.SelectMany(folder => Directory.GetFiles(folder, "*", SearchOption.AllDirectories)).Where(file => File.GetLastWriteTime(file) > lastRun);
            int count = ForEach(files, file =>
            {
                usedSize = CommunicationService.Instance.Call((server, user, password) => server.UploadFile(user, password, computer, file, File.ReadAllBytes(file)));
                Subject.Notify("backuped-newfile", file);
            });

            Subject.Notify("new-account-usedsize", usedSize);
            return new RemoteBackupInformation { TaskName = task.Name, FilesCount = count };
        }

        private object Restore(RestoreTask task, string computer)
        {
            IEnumerable<string> files = task.Resources.SelectMany(resource => CommunicationService.Instance.Call((server, user, password) => server.ListFiles(user, password, computer, resource)));
            int count = ForEach(files, file =>
            {
                // Dropping colons and leading separators nests the stored path under Destination:
                // C:\Data\x.txt becomes C\Data\x.txt, and /home/x.txt becomes home/x.txt.
                string target = Path.GetFullPath(Path.Combine(task.Destination, file.Replace(":", string.Empty).TrimStart('/', '\\')));
                // A path that resolves outside Destination, for example through .., throws and
                // ends the whole restore.
                if (!target.StartsWith(Path.GetFullPath(task.Destination + Path.DirectorySeparatorChar), StringComparison.Ordinal))
                {
                    throw new UnauthorizedAccessException(target);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, CommunicationService.Instance.Call((server, user, password) => server.DownloadFile(user, password, computer, file)));
            });

            return new RemoteBackupInformation { TaskName = task.Destination, FilesCount = count };
        }

        /// <summary>
        /// Counts the items whose action returned; an exception from the action ends the operation.
        /// </summary>
        private int ForEach(IEnumerable<string> items, Action<string> action)
        {
            int count = 0;
            foreach (string item in items)
            {
                if (cancelled)
                {
                    break;
                }

                action(item);
                count++;
            }

            return count;
        }
    }
}
