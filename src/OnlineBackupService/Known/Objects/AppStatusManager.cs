namespace BackupAgent.Known.Objects
{
    using System;

    using Service.Business;
    using Utils;

    public class AppStatusManager : MarshalByRefObject
    {
        public event Action<ApplicationStatus> StatusChanged;

        public Function<ApplicationStatus> StatusHandler { get; set; }

        public ApplicationStatus GetStatus()
        {
            return StatusHandler();
        }

        public void FireStatusChanged(ApplicationStatus status)
        {
            StatusChanged?.Invoke(status);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
