/*
 * Remote endpoints published to client processes. Each manager holds handler properties that the
 * hosting service assigns, and each public method does nothing but invoke its handler, so the
 * logic lives wherever the handler points and a call made before its handler is set throws
 * NullReferenceException. Lifetime leasing is disabled for all of them through the shared base
 * class.
 */
namespace BackupAgent.Known.Objects
{
    using System;
    using System.Collections;

    using Backuper;
    using Common.Entities;
    using Common.Entities.Settings;
    using Common.Scheduler;
    using Entities;
    using ResourceModel;
    using Service.Business;
    using Utils;

    public abstract class RemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives an infinite lease, so published objects are not collected while
        /// clients stay idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class AppStatusManager : RemoteObject
    {
        public event Action<ApplicationStatus> StatusChanged;

        public Function<ApplicationStatus> StatusHandler { get; set; }

        /// <summary>
        /// Across remoting the serializable ApplicationStatus reaches the client as a copy, without
        /// its change handlers.
        /// </summary>
        public ApplicationStatus GetStatus()
        {
            return StatusHandler();
        }

        public void FireStatusChanged(ApplicationStatus status)
        {
            StatusChanged?.Invoke(status);
        }
    }

    /// <summary>
    /// Entry points clients use to start, cancel, delete and change retention of backups; every
    /// method forwards its arguments unchanged to the matching handler.
    /// </summary>
    public class BackuperManager : RemoteObject
    {
        public Action<ScheduleTask, string> StartBackupHandler { get; set; }

        public Action<string> StartBackupByNameHandler { get; set; }

        public Action<RestoreTask, string> StartRestoreHandler { get; set; }

        public Action<BackuperCancelReason> CancelProcessHandler { get; set; }

        public Action<Resources, string, DeleteCriteria> StartDeleteHandler { get; set; }

        public Action<Resources, string, int> StartAlterRetentionHandler { get; set; }

        /// <summary>
        /// The task and computer name pass through as given; nothing is checked at this layer.
        /// </summary>
        public void StartBackup(ScheduleTask task, string computer)
        {
            StartBackupHandler(task, computer);
        }

        public void StartBackupByName(string taskName)
        {
            StartBackupByNameHandler(taskName);
        }

        public void StartRestore(RestoreTask task, string computer)
        {
            StartRestoreHandler(task, computer);
        }

        public void CancelProcess(BackuperCancelReason reason)
        {
            CancelProcessHandler(reason);
        }

        public void StartDelete(Resources resources, string computer, DeleteCriteria criteria)
        {
            StartDeleteHandler(resources, computer, criteria);
        }

        public void StartAlterRetention(Resources resources, string computer, int versions)
        {
            StartAlterRetentionHandler(resources, computer, versions);
        }
    }

    /// <summary>
    /// Delegate shape for GetStatus: the handler fills notifications and backup summaries for the
    /// given id.
    /// </summary>
    public delegate void GetStatusDelegate(out string[] notifications, out ArrayList remoteBackupInformations, int id);

    /// <summary>
    /// Endpoint clients use to poll status, register as the active client by process id, start or
    /// cancel a task by name and stop the service.
    /// </summary>
    public class GuiServiceManager : RemoteObject
    {
        public GetStatusDelegate GetStatusHandler { get; set; }

        public Function<bool> IsServiceBusyHandler { get; set; }

        public Function<BackuperState> ServiceStateHandler { get; set; }

        public Function<RemoteBackupInformation> CancelBackupHandler { get; set; }

        public Func<int, bool, bool> SetActiveClientHandler { get; set; }

        public Action<int> ResetActiveClientHandler { get; set; }

        public Func<string, RemoteBackupInformation> BackupTaskHandler { get; set; }

        public Action StopServiceHandler { get; set; }

        public Function<bool> IsClientInTSHandler { get; set; }

        public void GetStatus(out string[] notifications, out ArrayList remoteBackupInformations, int id)
        {
            // The out values travel back to the remote caller once the handler returns.
            GetStatusHandler(out notifications, out remoteBackupInformations, id);
        }

        public bool IsServiceBusy()
        {
            return IsServiceBusyHandler();
        }

        public BackuperState ServiceState()
        {
            return ServiceStateHandler();
        }

        /// <summary>
        /// Returns whatever summary the handler builds for the backup it cancels.
        /// </summary>
        public RemoteBackupInformation CancelBackup()
        {
            return CancelBackupHandler();
        }

        public bool SetActiveClient(int pid, bool isClientInTS)
        {
            return SetActiveClientHandler(pid, isClientInTS);
        }

        public void ResetActiveClient(int pid)
        {
            ResetActiveClientHandler(pid);
        }

        public RemoteBackupInformation BackupTask(string taskName)
        {
            return BackupTaskHandler(taskName);
        }

        public void StopService()
        {
            StopServiceHandler();
        }

        public bool IsClientInTS()
        {
            return IsClientInTSHandler();
        }
    }

    /// <summary>
    /// Gives clients read and write access to the service settings; the handlers decide what a set
    /// replaces and saves.
    /// </summary>
    public class ServiceSettingsManager : RemoteObject
    {
        public Function<ServiceSettings> GetSettingsHandler { get; set; }

        public Action<ServiceSettings> SetSettingsHandler { get; set; }

        /// <summary>
        /// ServiceSettings is serializable rather than remote, so clients receive a copy and
        /// changes take effect only through SetSettings.
        /// </summary>
        public ServiceSettings GetSettings()
        {
            return GetSettingsHandler();
        }

        public void SetSettings(ServiceSettings settings)
        {
            SetSettingsHandler(settings);
        }
    }

    /// <summary>
    /// Lets clients ask whether an update is running and where its temporary files go.
    /// </summary>
    public class UpdaterManager : RemoteObject
    {
        public Function<bool> IsUpdateInProgressHandler { get; set; }

        public Function<string> GetUpdateTempDirectoryHandler { get; set; }

        public bool IsUpdateInProgress()
        {
            return IsUpdateInProgressHandler();
        }

        public string GetUpdateTempDirectory()
        {
            return GetUpdateTempDirectoryHandler();
        }
    }
}
