namespace BackupAgent.Resources.Constants.Language
{
    using System.Collections.Generic;

    public static class ResourceStrings
    {
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "SETTINGS_PATH_NOT_FOUND", @"The settings of OnlineBackupService were not found: set ClientApplicationData under HKLM\SOFTWARE\OnlineBackupService to the folder that holds ServiceSettings.xml." },
            { "SERVICE_SETTINGS_FILE_NOT_FOUND", "ServiceSettings.xml was not read: OnlineBackupService runs with its default settings." }
        };

        public static string Language { get; set; }

        public static string GetString(string key)
        {
            return English[key];
        }
    }
}
