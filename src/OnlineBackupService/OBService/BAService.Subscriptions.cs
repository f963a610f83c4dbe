/*
 * Wires the service together: attaches logging and reporting observers to the backup service's
 * notifications, chains report emails behind the reporter, and binds the remote GUI and updater
 * endpoints to members of this service class. Each Subscribe method must run after the singletons
 * it touches exist, since EMailService.Instance stays null until InitService is called.
 */
namespace BackupAgent.Service
{
    using Backuper;
    using Communication;
    using Known.Objects;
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
            // Observers on one subject are notified in attach order, so the call order of these
            // methods sets whether logging or reporting runs first.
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
            GuiServiceManager guiService = FactoryManager.Instance.ServerRemoteObjectsFatory.GuiService;
            guiService.GetStatusHandler = GetStatus;
            // Lambdas wrap the properties so each remote call reads the value current at that
            // moment.
            guiService.IsServiceBusyHandler = () => IsServiceBusy;
            guiService.ServiceStateHandler = () => ServiceState;
            guiService.CancelBackupHandler = CancelBackup;
            guiService.SetActiveClientHandler = SetActiveClient;
            guiService.ResetActiveClientHandler = ResetActiveClient;
            guiService.BackupTaskHandler = BackupTask;
            guiService.StopServiceHandler = StopService;
            guiService.IsClientInTSHandler = () => IsClientInTS;
        }

        private static void SubscribeSoftwareUpdater()
        {
            FactoryManager.Instance.ServerRemoteObjectsFatory.Updater.IsUpdateInProgressHandler = IsUpdateInProgress;
            FactoryManager.Instance.ServerRemoteObjectsFatory.Updater.GetUpdateTempDirectoryHandler = GetUpdateTempDirectory;
        }
    }
}
