/*
 * Singleton that keeps the backup schedule in ScheduleTasks.xml and starts due tasks. Tick
 * optionally reloads the file, picks the first task whose interval has elapsed since LastRun and
 * hands it to BackupTask, which starts a backup through BackupService, stamps LastRun and saves
 * the list. Load and Save share the static serializer as their lock.
 */
namespace BackupAgent.Common.Scheduler
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Serialization;

    using BackupAgent.Backuper;
    using Logging;
    using Utils.System;

    public class SchedulerService
    {
        public static readonly SchedulerService Instance = new SchedulerService();

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ScheduleTasks));

        public event EventHandler TasksSaved;

        public ScheduleTasks Tasks { get; private set; } = new ScheduleTasks();

        public bool IsTasksLoaded { get; private set; }

        public int ActiveClientProcessID { get; set; }

        private static string TasksPath
        {
            get { return Path.Combine(Win32.GetClientApplicationData(), "ScheduleTasks.xml"); }
        }

        public static bool IsClientRunning()
        {
            try
            {
                // An id of 0 means no client; GetProcessById throws ArgumentException when no
                // process has the id, which counts as not running.
                return Instance.ActiveClientProcessID != 0 && !Process.GetProcessById(Instance.ActiveClientProcessID).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public void Load()
        {
            lock (Serializer)
            {
                // Without a file the current list is kept, yet the tasks still count as loaded.
                if (File.Exists(TasksPath))
                {
                    using (Stream stream = File.OpenRead(TasksPath))
                    {
                        Tasks = (ScheduleTasks)Serializer.Deserialize(stream);
                    }
                }

                IsTasksLoaded = true;
            }
        }

        public void Tick(bool load)
        {
            if (load)
            {
                Load();
            }

            // Only one task starts per tick. A task with LastRun 10:00 and IntervalMinutes 30 is
            // due from 10:30; a task whose LastRun was never set holds DateTime.MinValue and is
            // due at once.
            ScheduleTask due = Tasks.Find(task => task.LastRun.AddMinutes(task.IntervalMinutes) <= DateTime.Now);
            if (due != null)
            {
                BackupTask(due);
            }
        }

        public void BackupTask(ScheduleTask task)
        {
            if (task == null || BackupService.Instance.IsLocked || BackupService.Instance.IsProcessing)
            {
                LoggerService.LogWarning("Backup task not started: " + (task == null ? "unknown task" : task.Name));
                return;
            }

            BackupService.Instance.StartBackup(task, Environment.MachineName);
            // LastRun is stamped only after StartBackup returns, so if it throws the task stays
            // due and nothing is saved.
            task.LastRun = DateTime.Now;
            Save();
        }

        private void Save()
        {
            lock (Serializer)
            {
                using (Stream stream = File.Create(TasksPath))
                {
                    Serializer.Serialize(stream, Tasks);
                }
            }

            TasksSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
