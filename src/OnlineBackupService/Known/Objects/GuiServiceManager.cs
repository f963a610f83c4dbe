namespace BackupAgent.Known.Objects
{
    using System;
    using System.Collections;

    using Backuper;
    using Entities;
    using Utils;

    public delegate void GetStatusDelegate(out string[] notifications, out ArrayList remoteBackupInformations, int id);

    public class GuiServiceManager : MarshalByRefObject
    {
        public GetStatusDelegate GetStatusHandler { get; set; }

        public Function<bool> IsServiceBusyHandler { get; set; }

        public Function<BackuperState> ServiceStateHandler { get; set; }

        public Function<RemoteBackupInformation> CancelBackupHandler { get; set; }

        public Func<int, bool, bool> SetActiveClientHandler { get; set; }

        public Action<int> ResetActiveClientHandler { get; set; }

        public Func<string, RemoteBackupInformation> BackupTaskHandler { get; set; }

        public Action StopServiceHandler { get; set; }

        public Function<bool> IsClientInTSHandler { get; set; }

        public void GetStatus(out string[] notifications, out ArrayList remoteBackupInformations, int id)
        {
            GetStatusHandler(out notifications, out remoteBackupInformations, id);
        }

        public bool IsServiceBusy()
        {
            return IsServiceBusyHandler();
        }

        public BackuperState ServiceState()
        {
            return ServiceStateHandler();
        }

        public RemoteBackupInformation CancelBackup()
        {
            return CancelBackupHandler();
        }

        public bool SetActiveClient(int pid, bool isClientInTS)
        {
            return SetActiveClientHandler(pid, isClientInTS);
        }

        public void ResetActiveClient(int pid)
        {
            ResetActiveClientHandler(pid);
        }

        public RemoteBackupInformation BackupTask(string taskName)
        {
            return BackupTaskHandler(taskName);
        }

        public void StopService()
        {
            StopServiceHandler();
        }

        public bool IsClientInTS()
        {
            return IsClientInTSHandler();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
