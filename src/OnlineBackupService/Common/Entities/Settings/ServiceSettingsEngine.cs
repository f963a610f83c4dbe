/*
 * Singleton that persists ServiceSettings as ServiceSettings.xml in a folder supplied through
 * SettingsLocation. Load and SetSettingsHandler both go through Replace, which moves event
 * subscribers onto the new object before swapping it in, and Save raises SettingsSaved on whatever
 * instance is current.
 */
namespace BackupAgent.Common.Entities.Settings
{
    using System.IO;
    using System.Xml.Serialization;

    using Utils;

    public class ServiceSettingsEngine
    {
        public static readonly ServiceSettingsEngine Instance = new ServiceSettingsEngine();

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ServiceSettings));

        /// <summary>
        /// Must be set before Load or Save; it is invoked twice, the first call yielding the
        /// function that returns the folder.
        /// </summary>
        public Function<Function<string>> SettingsLocation { get; set; }

        public ServiceSettings Settings { get; private set; } = new ServiceSettings();

        private string SettingsPath
        {
            get { return Path.Combine(SettingsLocation()(), "ServiceSettings.xml"); }
        }

        public void Load()
        {
            ServiceSettings loaded;
            using (Stream stream = File.OpenRead(SettingsPath))
            {
                loaded = (ServiceSettings)Serializer.Deserialize(stream);
            }

            // UseDefaultSettings is not serialized, so it is cleared here to mark the settings as
            // coming from disk.
            loaded.UseDefaultSettings = false;
            Replace(loaded);
        }

        public void Save()
        {
            using (Stream stream = File.Create(SettingsPath))
            {
                Serializer.Serialize(stream, Settings);
            }

            Settings.RaiseSettingsSaved();
        }

        public ServiceSettings GetSettingsHandler()
        {
            return Settings;
        }

        public void SetSettingsHandler(ServiceSettings settings)
        {
            Replace(settings);
            Save();
        }

        private void Replace(ServiceSettings settings)
        {
            settings.TakeSubscribers(Settings);
            Settings = settings;
        }
    }
}
