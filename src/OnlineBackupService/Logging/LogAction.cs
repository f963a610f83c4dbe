/*
 * Log actions whose numeric values double as event log ids.
 */
namespace BackupAgent.Logging
{
    public enum LogAction
    {
        StartRomoteService,
        StartSchedulerJob,
        ChangeOnlineBackupServiceModeIfNecessary
    }

    public enum LogType
    {
        None
    }
}
