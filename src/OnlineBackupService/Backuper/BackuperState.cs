/*
 * Activity states the backup service reports, plus a cancel reason.
 */
namespace BackupAgent.Backuper
{
    public enum BackuperState
    {
        Idle,
        Backup,
        Restore,
        Delete,
        AlterRetention
    }

    public enum BackuperCancelReason
    {
        None
    }
}
