/*
 * Holds the service configuration that ServiceSettingsEngine writes to and reads from XML. Plugin
 * readiness is derived from four flags, and the SettingsSaved event survives replacement of the
 * whole object through TakeSubscribers, which the engine calls before swapping instances.
 */
namespace BackupAgent.Common.Entities.Settings
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class ServiceSettings
    {
        /// <summary>
        /// Kept out of binary serialization, so a copy sent to a remote client carries no handlers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SettingsSaved;

        public string webref { get; set; } = string.Empty;

        public Account Account { get; set; } = new Account();

        public int ServiceTimeOut { get; set; } = 100;

        public string TrackLogsFolder { get; set; }

        public bool TrackServerResponse { get; set; }

        public string Language { get; set; } = "EN";

        public bool LogReports { get; set; }

        public bool UseTracing { get; set; }

        public bool OnlineBackupServiceIsExpired { get; set; }

        public bool RedepositeEncryptionKey { get; set; }

        public bool PluginReadyExchange { get; set; }

        public bool PluginReadyMAPI { get; set; }

        public bool PluginReadySQLServer { get; set; }

        public bool PluginReadySystemState { get; set; }

        /// <summary>
        /// Not written to XML, so a freshly deserialized instance keeps true until the engine's
        /// Load sets it false.
        /// </summary>
        [XmlIgnore]
        public bool UseDefaultSettings { get; set; } = true;

        /// <summary>
        /// Read-only, so XmlSerializer never writes it to the settings file.
        /// </summary>
        public bool PluginsReady
        {
            get { return PluginReadyExchange && PluginReadyMAPI && PluginReadySQLServer && PluginReadySystemState; }
        }

        public bool StartedWithoutAccountName
        {
            get { return string.IsNullOrEmpty(Account.UserName); }
        }

        internal void TakeSubscribers(ServiceSettings previous)
        {
            SettingsSaved = previous.SettingsSaved;
        }

        internal void RaiseSettingsSaved()
        {
            SettingsSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
