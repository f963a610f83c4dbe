/*
 * Static slots that hold the service's long-running thread objects for process-wide access.
 */
namespace BackupAgent.Common
{
    using System.Threading;

    public static class AppConstants
    {
        public static Thread HeartbeatThread;

        public static Thread SchedulerServiceThread;

        public static Thread InitPluginsThread;
    }
}
