namespace BackupAgent.Service
{
    using Backuper;
    using Communication;
    using Logging;
    using Remoting.Service.Factory;
    using Reporter;

    public partial class BAService
    {
        protected override void OnStop()
        {
            StopEvent.Set();
            BackupService.Instance.CancelProcess(BackuperCancelReason.None);
        }

        private static void SubscribeLogging()
        {
            BackupService.Instance.Subject.Attach(LoggerService.Instance);
        }

        private static void SubscribeReporting()
        {
            BackupService.Instance.Subject.Attach(ReporterService.Instance);
        }

        private static void SubscribeEMailService()
        {
            ReporterService.Instance.Subject.Attach(EMailService.Instance);
        }

        private static void SubscribeGuiService()
        {
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.GetStatusHandler = GetStatus;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.IsServiceBusyHandler = () => IsServiceBusy;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.ServiceStateHandler = () => ServiceState;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.CancelBackupHandler = CancelBackup;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.SetActiveClientHandler = SetActiveClient;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.ResetActiveClientHandler = ResetActiveClient;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.BackupTaskHandler = BackupTask;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.StopServiceHandler = StopService;
            FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService.IsClientInTSHandler = () => IsClientInTS;
        }

        private static void SubscribeSoftwareUpdater()
        {
            FactoryManager.Instance.ServerRemoteObjectsFatory.Updater.IsUpdateInProgressHandler = IsUpdateInProgress;
            FactoryManager.Instance.ServerRemoteObjectsFatory.Updater.GetUpdateTempDirectoryHandler = GetUpdateTempDirectory;
        }
    }
}
