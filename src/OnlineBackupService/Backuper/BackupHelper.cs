/*
 * Marks all four plugins ready in the shared service settings, saves them so PluginsReady becomes
 * true and save subscribers run, then reloads the scheduler's task list.
 */
namespace BackupAgent.Backuper
{
    using Common.Entities.Settings;
    using Common.Scheduler;

    public static class BackupHelper
    {
        public static void DoInitPlugins()
        {
            ServiceSettings settings = ServiceSettingsEngine.Instance.Settings;
            settings.PluginReadyExchange = true;
            settings.PluginReadyMAPI = true;
            settings.PluginReadySQLServer = true;
            settings.PluginReadySystemState = true;
            ServiceSettingsEngine.Instance.Save();
            SchedulerService.Instance.Load();
        }
    }
}
