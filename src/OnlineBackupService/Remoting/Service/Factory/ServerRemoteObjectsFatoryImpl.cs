namespace BackupAgent.Remoting.Service.Factory
{
    using Known.Objects;

    public class ServerRemoteObjectsFatoryImpl
    {
        public AppStatusManager AppStatusManager { get; } = new AppStatusManager();

        public BackuperManager Backuper { get; } = new BackuperManager();

        public ServiceSettingsManager ServiceSettingsManager { get; } = new ServiceSettingsManager();

        public GuiServiceManager GuiService { get; } = new GuiServiceManager();

        public UpdaterManager Updater { get; } = new UpdaterManager();
    }
}
