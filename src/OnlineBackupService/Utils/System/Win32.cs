/*
 * Returns the ClientApplicationData string from the service's LocalMachine registry key, and
 * throws SettingsNotFoundException when the key or the value is absent or the value is not a
 * string.
 */
namespace BackupAgent.Utils.System
{
    using Microsoft.Win32;

    public static class Win32
    {
        public static string GetClientApplicationData()
        {
            lock (typeof(Win32))
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OnlineBackupService"))
            {
                string folder = key?.GetValue("ClientApplicationData") as string;
                if (folder == null)
                {
                    throw new SettingsNotFoundException();
                }

                return folder;
            }
        }

        public class SettingsNotFoundException : global::System.Exception
        {
        }
    }
}
