namespace BackupAgent.Remoting.Service.Factory
{
    using Known.Objects.Framework;

    public class FactoryManager
    {
        public static readonly FactoryManager Instance = new FactoryManager();

        public ServerRemoteObjectsFatoryImpl ServerRemoteObjectsFatory { get; set; }

        public CFManager CFManager { get; } = new CFManager();
    }
}
