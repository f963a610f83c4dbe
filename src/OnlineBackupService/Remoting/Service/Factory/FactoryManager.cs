/*
 * Holds shared access points for remoting: one static FactoryManager with an assignable factory
 * and a CFManager, plus a factory class that builds its five managers once each, at construction.
 */
namespace BackupAgent.Remoting.Service.Factory
{
    using Known.Objects;
    using Known.Objects.Framework;

    public class FactoryManager
    {
        public static readonly FactoryManager Instance = new FactoryManager();

        /// <summary>
        /// This is null until a caller assigns it, so reading a manager through it before then
        /// throws NullReferenceException.
        /// </summary>
        public ServerRemoteObjectsFatoryImpl ServerRemoteObjectsFatory { get; set; }

        public CFManager CFManager { get; } = new CFManager();
    }

    public class ServerRemoteObjectsFatoryImpl
    {
        /// <summary>
        /// These getter-only properties are initialized once, so every caller of the same factory
        /// gets the same manager instances.
        /// </summary>
        public AppStatusManager AppStatusManager { get; } = new AppStatusManager();

        public BackuperManager Backuper { get; } = new BackuperManager();

        public ServiceSettingsManager ServiceSettingsManager { get; } = new ServiceSettingsManager();

        public GuiServiceManager GuiService { get; } = new GuiServiceManager();

        public UpdaterManager Updater { get; } = new UpdaterManager();
    }
}
