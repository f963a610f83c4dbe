namespace BackupAgent.Known.Objects
{
    using System;

    using Backuper;
    using Common.Entities;
    using Common.Scheduler;
    using ResourceModel;

    public class BackuperManager : MarshalByRefObject
    {
        public Action<ScheduleTask, string> StartBackupHandler { get; set; }

        public Action<string> StartBackupByNameHandler { get; set; }

        public Action<RestoreTask, string> StartRestoreHandler { get; set; }

        public Action<BackuperCancelReason> CancelProcessHandler { get; set; }

        public Action<Resources, string, DeleteCriteria> StartDeleteHandler { get; set; }

        public Action<Resources, string, int> StartAlterRetentionHandler { get; set; }

        public void StartBackup(ScheduleTask task, string computer)
        {
            StartBackupHandler(task, computer);
        }

        public void StartBackupByName(string taskName)
        {
            StartBackupByNameHandler(taskName);
        }

        public void StartRestore(RestoreTask task, string computer)
        {
            StartRestoreHandler(task, computer);
        }

        public void CancelProcess(BackuperCancelReason reason)
        {
            CancelProcessHandler(reason);
        }

        public void StartDelete(Resources resources, string computer, DeleteCriteria criteria)
        {
            StartDeleteHandler(resources, computer, criteria);
        }

        public void StartAlterRetention(Resources resources, string computer, int versions)
        {
            StartAlterRetentionHandler(resources, computer, versions);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
