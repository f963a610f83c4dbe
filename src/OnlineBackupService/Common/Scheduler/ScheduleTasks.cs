namespace BackupAgent.Common.Scheduler
{
    using System.Collections.Generic;

    public class ScheduleTasks : List<ScheduleTask>
    {
        public ScheduleTask GetTask(string name)
        {
            return Find(task => task.Name == name);
        }
    }
}
