/*
 * Serializable summary of one task's backup; ToString gives e.g. "Daily: 12 files", the form the
 * service log records.
 */
namespace BackupAgent.Entities
{
    using System;

    [Serializable]
    public class RemoteBackupInformation
    {
        public string TaskName { get; set; }

        public int FilesCount { get; set; }

        public override string ToString()
        {
            return TaskName + ": " + FilesCount + " files";
        }
    }
}
