/*
 * Maps message keys to English text through a fixed table.
 */
namespace BackupAgent.Resources.Constants.Language
{
    using System.Collections.Generic;

    public static class ResourceStrings
    {
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "SETTINGS_PATH_NOT_FOUND", @"No settings: HKLM\SOFTWARE\OnlineBackupService\ClientApplicationData must name the folder of ServiceSettings.xml." },
            { "SERVICE_SETTINGS_FILE_NOT_FOUND", "ServiceSettings.xml was not read." }
        };

        public static string Language { get; set; }

        public static string GetString(string key)
        {
            // This is a plain indexer lookup, so an unknown or null key throws instead of
            // returning a default.
            return English[key];
        }
    }
}
