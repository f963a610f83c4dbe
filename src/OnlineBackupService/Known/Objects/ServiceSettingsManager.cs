namespace BackupAgent.Known.Objects
{
    using System;

    using Common.Entities.Settings;
    using Utils;

    public class ServiceSettingsManager : MarshalByRefObject
    {
        public Function<ServiceSettings> GetSettingsHandler { get; set; }

        public Action<ServiceSettings> SetSettingsHandler { get; set; }

        public ServiceSettings GetSettings()
        {
            return GetSettingsHandler();
        }

        public void SetSettings(ServiceSettings settings)
        {
            SetSettingsHandler(settings);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
