/*
 * Singleton snapshot of service progress that observers feed with notification modes; every update
 * re-reads the backup state and raises OnApplicationStatusChanged, even for modes it ignores.
 */
namespace BackupAgent.Service.Business
{
    using System;

    using Backuper;
    using Entities;

    [Serializable]
    public class ApplicationStatus
    {
        public static readonly ApplicationStatus Instance = new ApplicationStatus();

        [field: NonSerialized]
        public event Action OnApplicationStatusChanged;

        public BackuperState State { get; private set; }

        public int FilesDone { get; private set; }

        public bool ServiceStarted { get; private set; }

        public ApplicationStatus GetCurrentStatus()
        {
            return this;
        }

        public void UpdateStatus(string mode, object data)
        {
            switch (mode)
            {
                case "service-started":
                    ServiceStarted = true;
                    break;
                case "backuped-newfile":
                    // State still holds the previous update's value here: the first file after
                    // another state counts as 1, later ones as 2, 3 and so on.
                    FilesDone = State == BackuperState.Backup ? FilesDone + 1 : 1;
                    break;
                case "backup-finished":
                case "restore-finished":
                    // Finish notifications must carry a RemoteBackupInformation, whose count
                    // replaces the running tally.
                    FilesDone = ((RemoteBackupInformation)data).FilesCount;
                    break;
            }

            State = BackupService.Instance.State;
            OnApplicationStatusChanged?.Invoke();
        }
    }
}
