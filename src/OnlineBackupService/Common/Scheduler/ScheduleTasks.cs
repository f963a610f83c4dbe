/*
 * Serializable backup schedule entries and a list type that finds an entry by exact,
 * case-sensitive name.
 */
namespace BackupAgent.Common.Scheduler
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class ScheduleTask
    {
        public string Name { get; set; }

        public List<string> Folders { get; set; } = new List<string>();

        public int IntervalMinutes { get; set; }

        public DateTime LastRun { get; set; }
    }

    public class ScheduleTasks : List<ScheduleTask>
    {
        public ScheduleTask GetTask(string name)
        {
            // Returns the first match, or null when no task has that name.
            return Find(task => task.Name == name);
        }
    }
}
