/*
 * Runs the backup agent as a Windows service, or in-process with a "console" argument, and brings
 * it up on background threads so the service control manager is not kept waiting. Startup loads
 * settings from the client application-data folder, wires the communication, e-mail and
 * remote-object handlers, then starts a scheduler thread, which ticks the scheduler every ten
 * seconds, and a heartbeat thread that restarts the scheduler thread if it has died. The instance
 * observes BackupService and ReporterService and queues each notification with its payload in two
 * parallel lists. A connected client drains those lists through GetStatus. Both loop threads end
 * once the shared StopEvent is set.
 */
using System;
using System.Threading;
using System.Collections;
using System.ServiceProcess;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace BackupAgent.Service
{
    using System.Configuration.Install;

    using Common;
    using Common.Scheduler;
    using Common.Entities;
    using Common.Entities.Settings;
    using Common.ExceptionHandling;

    using Communication;
    using Entities;
    using Interfaces;
    using Reporter;
    using ResourceModel;
    using Utils.System;

    using WebService.BAService;

    using BackupAgent.Service.Business;
    using BackupAgent.Service.Business.Progress;
    using BackupAgent.Service.Updater;
    using Backuper;
    using Diagnostics;
    using Diagnostics.Interfaces;
    using Logging;
    using Remoting.Service.Factory;
    using Known.Objects;
    using Known.Objects.Framework;
    using Utils;
    using Utils.Common;
    using System.Collections.Generic;

    public partial class BAService : ServiceBase, IObserver
    {
        /// <summary>
        /// Shared stop signal, created unset. The heartbeat and scheduler loops wait on it with a
        /// timeout and return as soon as it is set.
        /// </summary>
        private static readonly ManualResetEvent StopEvent = new ManualResetEvent(false);

        private const string ChangedToManualMessage =
            "OnlineBackupService mode has been changed to manual. Perhaps your credentials are expired, please contact your Administrator";

        private const string ChangedToAutomaticMessage =
            "OnlineBackupService mode has been changed to automatic and it works in a usual way";

        /// <summary>
        /// Fed by StartServiceThreaded with the local UTC offset and the server host.
        /// </summary>
        private AnalyticsLogger analytics = new AnalyticsLogger();

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Payloads of queued notifications, kept index-aligned with notificationReceived. Entry i
        /// here belongs to the mode string at entry i there. Both lists are always locked together,
        /// notificationReceived first, then status.
        /// </summary>
        private static volatile ArrayList status = new ArrayList();

        /// <summary>
        /// Guards the updates to activeClient and isClientInTerminalSession in SetActiveClient.
        /// </summary>
        private static object serviceLock = new object();
        /// <summary>
        /// Thread running OnStartImpl. StartServiceThreaded checks IsAlive so a second start does
        /// not run initialization twice.
        /// </summary>
        public Thread LoadingThread;

        /// <summary>
        /// Mode strings of queued notifications, filled by Update and emptied by GetStatus.
        /// </summary>
        private static volatile ArrayList notificationReceived = new ArrayList();

        /// <summary>
        /// The single instance created in Main. Static members use it to read the service name and
        /// to stop the service.
        /// </summary>
        private static BAService service;

        /// <summary>
        /// Process id of the connected client, where 0 means no client. While it is 0, Update
        /// discards queued notifications instead of adding to them.
        /// </summary>
        private static int activeClient;

        /// <summary>
        /// Whether the current client reported running in a terminal session. Set together with
        /// activeClient.
        /// </summary>
        private static bool isClientInTerminalSession;

        public BAService()
        {
            // Names the constructing thread so its trace lines can be told apart.
            Thread.CurrentThread.Name = "BAService";
            Tracing.Instance.TraceMessage("BAService");
            InitializeComponent();

            // Makes the folder holding this assembly's first module the working directory, so
            // relative paths used later resolve there and not in the service host's default
            // folder.
            Module m = Assembly.GetExecutingAssembly().GetModules()[0];
            Directory.SetCurrentDirectory(Directory.GetParent(m.FullyQualifiedName).FullName);
        }

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        private static void Main(string[] args)
        {
            // Installed before anything else so failures during construction or startup still
            // reach the diagnostics log and the event log.
            ExceptionHandler.DefaultExceptionHandler = HandlerForUnhandledException;
            service = new BAService();

            // With "console" as the first argument, the service runs in the current process:
            // OnStart, wait for a key, then OnStop. Any other input hands the instance to the
            // service control manager.
            if (args.Length > 0 && args[0] == "console")
            {
                service.OnStart(args);

                Console.WriteLine("Press any key to exit");
                Console.Read();
                service.OnStop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }

        /// <summary>
        /// Default exception handler. It writes the message to the diagnostics log as critical,
        /// records the exception details and writes the exception to the event log.
        /// </summary>
        private static void HandlerForUnhandledException(Exception exception, string message, params object[] args)
        {
            DiagnosticsService.GetDiagnosticsService().Log(DiagnosticLevel.Critical, "SERVICE UNHANDLED EXCEPTION - " + message);
            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], exception);
            EventLogWriter.WriteError(exception);
        }

        /// <summary>
        /// Runs on the OnStartImpl thread. Order matters: settings must be loaded before the
        /// factory and services read them. The remote-object factory must exist before
        /// InitSubscribes assigns handlers on it.
        /// </summary>
        private static void InitializeService()
        {
            BackupAgent.Resources.Constants.Language.ResourceStrings.Language =
                "EN";

            try
            {
                // The settings file is looked up under the client application-data folder, not the
                // working directory.
                string baSettingsPath = @"ServiceSettings.xml";
                string appData = Win32.GetClientApplicationData();
                string settingsPath = Path.Combine(appData, baSettingsPath);

                if (File.Exists(settingsPath))
                {
                    // The settings location is supplied lazily as a function returning the
                    // application-data folder, so the engine resolves it itself when loading.
                    ServiceSettingsEngine.Instance.SettingsLocation = delegate
                    {
                        return new Function<string>(Win32.GetClientApplicationData);
                    };
                    ServiceSettingsEngine.Instance.Load();

                    // The event log writer is configured from the loaded LogReports setting before
                    // any further logging.
                    EventLogWriter.InitEventLogWriter(ServiceSettingsEngine.Instance.Settings.LogReports);
                }
                else
                {
                    EventLogWriter.WriteMessage("SETTINGS_PATH_NOT_FOUND");
                    // A missing settings file ends the process at once through FailFast, so no
                    // later step runs.
                    Environment.FailFast(BackupAgent.Resources.Constants.Language.ResourceStrings.GetString("SETTINGS_PATH_NOT_FOUND"));
                }
            }
            catch (Win32.SettingsNotFoundException)
            {
                EventLogWriter.WriteMessage("SETTINGS_PATH_NOT_FOUND");
                Environment.FailFast(BackupAgent.Resources.Constants.Language.ResourceStrings.GetString("SETTINGS_PATH_NOT_FOUND"));
                return;
            }

            // With default settings in use, only a message is written. Tracing, the factory, the
            // services and all subscriptions are skipped.
            if (ServiceSettingsEngine.Instance.Settings.UseDefaultSettings)
            {
                EventLogWriter.WriteMessage("SERVICE_SETTINGS_FILE_NOT_FOUND");
                return;
            }

            if (ServiceSettingsEngine.Instance.Settings.UseTracing)
            {
                Tracing.Instance.Start(TraceModes.File);
            }

            // Must be set before InitSubscribes, because every Subscribe method reaches
            // ServerRemoteObjectsFatory through FactoryManager.
            FactoryManager.Instance.ServerRemoteObjectsFatory = new ServerRemoteObjectsFatoryImpl();

            InitCommunicationService();
            InitEMailService();
            InitBusinessObjects();

            // The communication framework is configured from this application domain's
            // configuration file.
            FactoryManager.Instance.CFManager.InitCommunicationFramework(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            // Runs last, once the services the handlers point at have been initialized.
            InitSubscribes();            
        }

        /// <summary>
        /// Sets the service name and attaches this instance as an observer of the backup and
        /// reporter subjects, so Update receives their notifications. Dispose detaches both
        /// subjects and the TasksSaved handler again.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "OnlineBackupService";

            BackupService.Instance.Subject.Attach(this);
            ReporterService.Instance.Subject.Attach(this);

            SchedulerService.Instance.TasksSaved += OnSchedulerTasksSaved;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Observer links and the TasksSaved handler are only removed on explicit disposal, not
            // during finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                BackupService.Instance.Subject.Detach(this);
                ReporterService.Instance.Subject.Detach(this);

                SchedulerService.Instance.TasksSaved -= OnSchedulerTasksSaved;
            }
            // Base disposal runs in both cases, after the managed cleanup.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Set things in motion so your service can do its work.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            
            // OnStart only starts a thread and logs. All real work happens on StartServiceThreaded
            // and the threads it starts.
            DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.Background).Log(DiagnosticLevel.Warning, "OnStart triggered");
            //  Do this on background thread so as to exit OnStart without blocking

            ParameterizedThreadStart loadingThreadStart = new ParameterizedThreadStart(StartServiceThreaded);
            // The thread is not stored. The lasting threads are kept in LoadingThread and
            // AppConstants.HeartbeatThread.
            Thread loadingThread = new Thread(loadingThreadStart);
            loadingThread.Start(args);
            
            DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.Background).Log(DiagnosticLevel.Warning, "Service started");
        }



        /// <summary>
        /// Starts OnStartImpl unless a previous one is still alive, reports analytics data, then
        /// starts the heartbeat thread unless one is running. The IsAlive checks let a repeated
        /// start reuse live threads rather than duplicating them.
        /// </summary>
        private void StartServiceThreaded(object arg)
        {
            //
            // This was moved off of OnStart() so that OnStart() doesn't block
            //

            string[] args = arg as string[];

            if (LoadingThread == null || !LoadingThread.IsAlive)
            {
                LoadingThread = RunThread(OnStartImpl, "OnStartImplThread", args);
            }

            //
            // Analytics Code

            this.analytics.Start();

            // The offset is formatted with an explicit plus sign only when positive. For example 2
            // gives "UTC +2", -5 gives "UTC -5", and 0 gives "UTC 0".
            double offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
            string sign = offset > 0 ? "+" + offset : offset.ToString();
            this.analytics.TrackCustomDataR("Timezone", "UTC " + sign);

            string appToTrim = @"/BackupAgentServices/BAWebService.asmx";
            // Strips the web service path and the http or https scheme from the configured
            // address, so a webref made of scheme, host and the BAWebService.asmx path is reported
            // as just the host.
            string trimmedAddress = ServiceSettingsEngine.Instance.Settings.webref.Replace(appToTrim, string.Empty).Replace("http://", string.Empty).Replace("https://", string.Empty);
            this.analytics.TrackCustomDataR("Server", trimmedAddress);

            if (AppConstants.HeartbeatThread == null || !AppConstants.HeartbeatThread.IsAlive)
            {
                AppConstants.HeartbeatThread = RunThread(this.CheckHeartbeat, "CheckHeartbeatThread");
            }
        }

        /// <summary>
        /// Each cycle waits up to 10 seconds for the stop signal, then sleeps a further minute
        /// before checking. A live scheduler thread is thus checked about every 70 seconds. A stop
        /// set during the minute-long sleep is only seen at the next wait.
        /// </summary>
        private void CheckHeartbeat()
        {
            while (true)
            {
                if (StopEvent.WaitOne(10000, true))
                {
                    DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "CheckHeartbeat: Service shutdown; exit heartbeat thread");
                    Tracing.Instance.TraceMessage("CheckHeartbeat: Service shutdown; exit heartbeat thread");
                    return;
                }

                Thread.Sleep(1000 * 60); //check in 1 minute

                DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "CheckHeartbeat");

                // A null thread counts as dead too, so the first check after startup also starts
                // the scheduler if DoLoadSettings has not.
                if (AppConstants.SchedulerServiceThread == null || !AppConstants.SchedulerServiceThread.IsAlive)
                {
                    string message = "CheckHeartbeat: RELOAD SchedulerServiceThread.IsAlive = false; try to restart";
                    DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], message);
                    EventLogWriter.WriteWarning(message, LogAction.StartRomoteService, LogType.None);

                    DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "STARTING SchedulerServiceThread");

                    // The condition is tested again before starting, so a thread started between
                    // the two checks is not replaced.
                    if (AppConstants.SchedulerServiceThread == null || !AppConstants.SchedulerServiceThread.IsAlive)
                    {
                        string startedMessage = "RESTARTED SchedulerServiceThread";

                        // The new thread replaces the shared reference, which DoLoadSettings also
                        // checks.
                        AppConstants.SchedulerServiceThread = RunThread(this.DoRunScheduler, "SchedulerServiceThread");
                        
                        DiagnosticsService.GetDiagnosticsService().Log(DiagnosticLevel.Critical, startedMessage);
                        EventLogWriter.WriteInformation(startedMessage, LogAction.StartRomoteService, LogType.None);
                    }
                }
                else
                {
                    DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "CheckHeartbeat: SchedulerServiceThread.IsAlive = true;");
                }
            }
        }

        /// <summary>
        /// Receives the startup arguments as an object because it runs as a parameterized thread.
        /// The console argument here only chooses which log line is written.
        /// </summary>
        private void OnStartImpl(object param)
        {
            #region OnStart code
            string[] args = (string[])param;

            // Yields the processor once before starting the heavy initialization.
            Thread.Sleep(0);

            InitializeService();
            Tracing.Instance.TraceMessage("Onstart");
            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[] { args }, "Onstart");

            if (args.Length > 0 && args[0] == "console")
            {
                DiagnosticsService.GetDiagnosticsService().Log(DiagnosticLevel.Critical, "Run as console app");
            }
            else
            {
                DiagnosticsService.GetDiagnosticsService().Log(DiagnosticLevel.Critical, "Run as service");
            }
            // Loads settings a second time and starts the worker threads, after InitializeService
            // has set up the services it relies on.
            DoLoadSettings();

            // The service is reported as started only after settings and threads are in place.
            ServiceHelper.SetServiceStartedState();
            #endregion
        }

        /// <summary>
        /// Passes the account credentials, time-out, server address and response-tracking options
        /// from current settings. DoLoadSettings calls it again after reloading, so the service
        /// picks up changed values.
        /// </summary>
        private static void InitCommunicationService()
        {
            Account account = ServiceSettingsEngine.Instance.Settings.Account;
            CommunicationService.InitCommunicationService(account.UserName, account.Password, ServiceSettingsEngine.Instance.Settings.ServiceTimeOut, ServiceSettingsEngine.Instance.Settings.webref, ServiceSettingsEngine.Instance.Settings.TrackLogsFolder, ServiceSettingsEngine.Instance.Settings.TrackServerResponse);
        }

        /// <summary>
        /// Initializes e-mail with the same account, time-out and server address plus the
        /// configured language.
        /// </summary>
        private static void InitEMailService()
        {
            Account account = ServiceSettingsEngine.Instance.Settings.Account;
            EMailService.InitService(
                ServiceSettingsEngine.Instance.Settings.Language,
                ServiceSettingsEngine.Instance.Settings.ServiceTimeOut,
                account.UserName,
                account.Password,
                ServiceSettingsEngine.Instance.Settings.webref);
        }

        /// <summary>
        /// Runs the subscriptions one after another, then lets the progress handler and account
        /// engine subscribe.
        /// </summary>
        private static void InitSubscribes()
        {
            SubscribeLogging();
            SubscribeReporting();
            SubscribeBackup();
            SubscribeSettings();
            SubscribeApplicationStatus();
            SubscribeGuiService();
            SubscribeEMailService();            
            SubscribeSoftwareUpdater();

            ProgressHandler.Instance.Subscribe();
            AccountEngine.Instance.Subscribe();
        }

        /// <summary>
        /// Remote status queries are answered from ApplicationStatus, and every status change is
        /// forwarded to connected remote listeners.
        /// </summary>
        private static void SubscribeApplicationStatus()
        {
            FactoryManager.Instance.ServerRemoteObjectsFatory.AppStatusManager.StatusHandler = ApplicationStatus.Instance.GetCurrentStatus;
            ApplicationStatus.Instance.OnApplicationStatusChanged += OnApplicationStatusChanged;
        }

        private static void OnApplicationStatusChanged()
        {
            FactoryManager.Instance.ServerRemoteObjectsFatory.AppStatusManager.FireStatusChanged(ApplicationStatus.Instance);
        }

        /// <summary>
        /// Connects each remote backup request to the matching BackupService method, so calls from
        /// the client run directly on the singleton backup service.
        /// </summary>
        private static void SubscribeBackup()
        {
            FactoryManager.Instance.ServerRemoteObjectsFatory.Backuper.StartBackupHandler = new Action<ScheduleTask, string>(BackupService.Instance.StartBackup);
            FactoryManager.Instance.ServerRemoteObjectsFatory.Backuper.StartBackupByNameHandler = new Action<string>(BackupService.Instance.StartBackupByName);
            FactoryManager.Instance.ServerRemoteObjectsFatory.Backuper.StartRestoreHandler = new Action<RestoreTask, string>(BackupService.Instance.StartRestore);
            FactoryManager.Instance.ServerRemoteObjectsFatory.Backuper.CancelProcessHandler = new Action<BackuperCancelReason>(BackupService.Instance.CancelProcess);
            FactoryManager.Instance.ServerRemoteObjectsFatory.Backuper.StartDeleteHandler = new Action<Resources, string, DeleteCriteria>(BackupService.Instance.StartDelete);
            FactoryManager.Instance.ServerRemoteObjectsFatory.Backuper.StartAlterRetentionHandler = new Action<Resources, string, int>(BackupService.Instance.StartAlterRetention);
        }

        /// <summary>
        /// When settings are saved, OnSettingsSaved reloads them. Remote get and set requests go
        /// straight to the settings engine.
        /// </summary>
        private static void SubscribeSettings()
        {
            ServiceSettingsEngine.Instance.Settings.SettingsSaved += OnSettingsSaved;
            FactoryManager.Instance.ServerRemoteObjectsFatory.ServiceSettingsManager.GetSettingsHandler = ServiceSettingsEngine.Instance.GetSettingsHandler;
            FactoryManager.Instance.ServerRemoteObjectsFatory.ServiceSettingsManager.SetSettingsHandler = ServiceSettingsEngine.Instance.SetSettingsHandler;
        }

        /// <summary>
        /// Checking starts before the mode-change handler is attached.
        /// </summary>
        private static void InitBusinessObjects()
        {
            WebServiceChecker.Instance.RunChecking();
            WebServiceChecker.Instance.OnlineBackupServiceModeChanged += ChangeOnlineBackupServiceMode;
        }

        /// <summary>
        /// Keeps the service start mode in step with the account's expiry flag. Expired means
        /// Manual, otherwise Automatic. The mode is only changed, and a warning logged, when it
        /// differs from the current one. The handler reads the static service instance set in Main.
        /// </summary>
        private static void ChangeOnlineBackupServiceMode(object sender, EventArgs e)
        {
            var controller = new ServiceController(service.ServiceName);
            ServiceStartMode expectedMode = ServiceSettingsEngine.Instance.Settings.OnlineBackupServiceIsExpired
                                                ? ServiceStartMode.Manual
                                                : ServiceStartMode.Automatic;

            ServiceStartMode currentMode = ServiceHelper.GetStartupType(controller);

            if (currentMode != expectedMode)
            {
                ServiceHelper.ChangeStartMode(controller, expectedMode);

                switch (expectedMode)
                {
                    case ServiceStartMode.Manual:
                        EventLogWriter.WriteWarning(ChangedToManualMessage, LogAction.ChangeOnlineBackupServiceModeIfNecessary, LogType.None);
                        break;
                    case ServiceStartMode.Automatic:
                        EventLogWriter.WriteWarning(ChangedToAutomaticMessage, LogAction.ChangeOnlineBackupServiceModeIfNecessary, LogType.None);
                        break;
                }
            }

            // When the account is expired and no client is running, the service shuts itself down
            // by calling OnStop and then Stop.
            if (expectedMode == ServiceStartMode.Manual && !SchedulerService.IsClientRunning())
            {
                service.OnStop();
                service.Stop();
            }
        }

        /// <summary>
        /// Lowers the whole process's priority to BelowNormal, reloads settings and re-creates the
        /// communication service with them.
        /// </summary>
        private void DoLoadSettings()
        {
            var process = Process.GetCurrentProcess();
            process.PriorityClass = ProcessPriorityClass.BelowNormal; 

            // Load all service settings
            ServiceSettingsEngine.Instance.Load();

            // Then reinitialize CommunicationService
            InitCommunicationService();
            
            // Plugin initialization starts in the background only when an account name was given
            // and the plugins are not ready yet. An existing live init thread is reused.
            if (!ServiceSettingsEngine.Instance.Settings.StartedWithoutAccountName)
            {
                if (!ServiceSettingsEngine.Instance.Settings.PluginsReady)
                {
                    if (AppConstants.InitPluginsThread == null || !AppConstants.InitPluginsThread.IsAlive)
                    {
                        AppConstants.InitPluginsThread = RunThread(BackupHelper.DoInitPlugins, "InitPluginsForClientThread");
                    }
                }
            }

            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "STARTING SchedulerServiceThread");

            // Starts the scheduler thread unless a live one exists. If this is skipped, the
            // heartbeat thread will start it later.
            if (AppConstants.SchedulerServiceThread == null || !AppConstants.SchedulerServiceThread.IsAlive)
            {
                AppConstants.SchedulerServiceThread = RunThread(this.DoRunScheduler, "SchedulerServiceThread");
                
                DiagnosticsService.GetDiagnosticsService().Log(DiagnosticLevel.Critical, "STARTED SchedulerServiceThread"); 
            }
            
            string secretKey = ServiceSettingsEngine.Instance.Settings.Account.SecretKey;
            // Only when redeposit is requested and a key is present: the key is stored once and
            // the flag is cleared so it is not stored again.
            if (ServiceSettingsEngine.Instance.Settings.RedepositeEncryptionKey && !string.IsNullOrEmpty(secretKey))
            {                
                SecretKeyService.StoreSecretKey(secretKey);
                ServiceSettingsEngine.Instance.Settings.RedepositeEncryptionKey = false;
            }
        }
        /// <summary>
        /// Body of the scheduler thread. It waits for tasks to load, then ticks every ten seconds
        /// until StopEvent is set. An exception ends the thread after logging, and the heartbeat
        /// thread then starts a new one.
        /// </summary>
        private void DoRunScheduler()
        {
            try
            {
                DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "First Line DoRunScheduler");
                
                //  During the first 60 seconds, SchedulerService might not have loaded all the tasks (since the
                //  the client still might not have the built plugin DLL list).  We'll wait for up to 60 seconds 
                //  for the scheduler service to finish loading.  Most times, the loading seems to finish within
                //  5 to 10 seconds.
                for (int x = 0; (!SchedulerService.Instance.IsTasksLoaded) && (x < 60); x++)
                {
                    Thread.Sleep(1000);     //  Sleep for 1000 ms == 1 second
                }
                
                while (true)
                {
                    // The ten-second wait sets the tick interval and also serves as the stop
                    // check.
                    if(StopEvent.WaitOne(1000 * 10, true))
                    {
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "DoRunScheduler Broke out of while loop after WaitOne returned true");
                        Tracing.Instance.TraceMessage("DoRunScheduler Broke out of while loop after WaitOne returned true");
                        break;
                    }

                    // No tick while the backup service is locked or already processing. The same
                    // condition backs IsServiceBusy.
                    if (BackupService.Instance.IsLocked || BackupService.Instance.IsProcessing)
                    {
                        string message = string.Format( "DoRunScheduler Cancelled (BackupService.Instance.IsLocked  = {0} || BackupService.Instance.IsProcessing = {1}", BackupService.Instance.IsLocked, BackupService.Instance.IsProcessing);
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], message);
                        Tracing.Instance.TraceMessage(message);

                        continue;
                    }

                    DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "DoRunScheduler through SchedulerService.Instance.Load() and Tick()");

                    // Ticks only when all plugins are ready. Otherwise it logs the readiness flag
                    // of each plugin kind and writes an informational event, and retries on the
                    // next cycle.
                    if (ServiceSettingsEngine.Instance.Settings.PluginsReady)
                    {
                        SchedulerService.Instance.Tick(true);
                        DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "SchedulerService Instance Ticked");
                    }
                    else
                    {
                        const string msg = "Cannot run scheduler; plugins not ready";
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], msg);
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "PluginReadyExchange == " + ServiceSettingsEngine.Instance.Settings.PluginReadyExchange);
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "PluginReadyMAPI == " + ServiceSettingsEngine.Instance.Settings.PluginReadyMAPI);
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "PluginReadySQLServer == " + ServiceSettingsEngine.Instance.Settings.PluginReadySQLServer);
                        DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], "PluginReadySystemState == " + ServiceSettingsEngine.Instance.Settings.PluginReadySystemState);
                        
                        EventLogWriter.WriteInformation(msg, LogAction.StartSchedulerJob, LogType.None);
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).Log(DiagnosticLevel.Critical, "Exception in DoRunScheduler!!!");
                Tracing.Instance.TraceMessage(ex.ToString());
                DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.SchedulerBackground).ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[0], string.Empty, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles service control custom commands. 136 cancels the running process, 137 locks the
        /// backup service, and 138 unlocks it and ticks the scheduler at once instead of waiting
        /// for the next cycle. 141 reloads the reporter and 142 the logger. Any other code goes to
        /// the base class.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[] { command }, string.Empty);
            switch (command)
            {
                case 136:
                    BackupService.Instance.CancelProcess(BackuperCancelReason.None);
                    break;
                case 137:
                    BackupService.Instance.LockService();
                    break;
                case 138:
                    BackupService.Instance.UnlockService();
                    SchedulerService.Instance.Tick(true);
                    break;
                case 141:
                    ReporterService.Instance.Load();
                    break;
                case 142:
                    LoggerService.Instance.Load();
                    break;
                default:
                    base.OnCustomCommand(command);
                    break;
            }
        }

        /// <summary>
        /// Hands the queued notifications and their payloads to a client, then empties both queues,
        /// so each notification is delivered once. id only labels the log lines. Both locks are
        /// taken in the same order as in Update.
        /// </summary>
        internal static void GetStatus(out String[] notifications, out ArrayList remoteBackupInformations, int id)
        {
            lock (notificationReceived)
            {
                lock (status)
                {
                    // The out values are assigned before the try, so the caller gets arrays even
                    // if copying fails, and the queues are still cleared afterwards.
                    notifications = new String[notificationReceived.Count];
                    remoteBackupInformations = new ArrayList();
                    try
                    {
                        // Mismatched counts are only logged. Copying still goes ahead with
                        // whatever each list holds.
                        if (notificationReceived.Count != status.Count)
                            LoggerService.LogWarning("Service notifications out of sync.");
                        notificationReceived.CopyTo(notifications);
                        // The clone is shallow: the payload objects themselves are shared with the
                        // caller.
                        remoteBackupInformations = (ArrayList)status.Clone();
                        for (int i = 0; i < notificationReceived.Count; i++)
                        {
                            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Warning, new object[0], "******* " + id + " notificationReceived[" + i + "] = " + notificationReceived[i]);
                        }

                        for (int i = 0; i < status.Count; i++)
                        {
                            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Warning, new object[0], "******* " + id + " status[" + i + "] = " + (status[i] == null ? "null" : status[i].GetType().ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Warning, new object[0], string.Empty, ex.Message, ex.StackTrace);
                    }

                    notificationReceived.Clear();
                    status.Clear();
                }
            }
        }

        internal static bool IsServiceBusy
        {
            get { return BackupService.Instance.IsProcessing || BackupService.Instance.IsLocked; }
        }

        internal static BackuperState ServiceState
        {
            get { return BackupService.Instance.State; }
        }

        /// <summary>
        /// Cancels the running backup and process with the extra flag set. Always returns null.
        /// </summary>
        internal static RemoteBackupInformation CancelBackup()
        {
            BackupService.Instance.CancelProcess(BackuperCancelReason.None, true);
            return null;
        }

        private static void StopService()
        {
            service.Stop();
        }

        internal static bool IsClientInTS
        {
            get { return isClientInTerminalSession; }
        }

        /// <summary>
        /// Records the calling client. The scheduler is only told the process id when the client is
        /// outside a terminal session and the id is positive. Always returns true.
        /// </summary>
        internal static bool SetActiveClient(int pid, bool isClientInTS)
        {
            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[] { pid, isClientInTS }, string.Empty);
            lock (serviceLock)
            {
                if (!isClientInTS && pid > 0)
                {
                    SchedulerService.Instance.ActiveClientProcessID = pid;
                }

                activeClient = pid;
                isClientInTerminalSession = isClientInTS;

                return true;
            }
        }

        /// <summary>
        /// The pid argument is only logged: any nonzero active client is cleared, whichever process
        /// calls. If the plugins are not ready, a plugin-init thread for the service is then
        /// started.
        /// </summary>
        internal static void ResetActiveClient(int pid)
        {
            DiagnosticsService.GetDiagnosticsService().ReportDiaganostigInformation(DiagnosticLevel.Critical, new object[] { pid }, string.Empty);

            if (activeClient != 0)
            {
                SchedulerService.Instance.ActiveClientProcessID = 0;
                activeClient = 0;
                isClientInTerminalSession = false;

                if (!ServiceSettingsEngine.Instance.Settings.PluginsReady)
                {
                    AppConstants.InitPluginsThread = RunThread(BackupHelper.DoInitPlugins, "InitPluginsForServiceThread");
                }
            }
        }

        /// <summary>
        /// Creates, names and starts a thread, and returns it so callers can keep it and check
        /// IsAlive later.
        /// </summary>
        internal static Thread RunThread(ThreadStart routine, string threadName)
        {
            var thread = new Thread(routine) { Name = threadName };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Same as the other overload, but passes the parameter to the thread routine.
        /// </summary>
        internal static Thread RunThread(ParameterizedThreadStart routine, string threadName, object parameter)
        {
            var thread = new Thread(routine) { Name = threadName };
            thread.Start(parameter);
            return thread;
        }

        /// <summary>
        /// Launch backup task
        /// </summary>
        /// <param name="taskName"></param>
        internal static RemoteBackupInformation BackupTask(String taskName)
        {
            // Reloads the tasks before the lookup, so a task saved since the last load can be
            // found by name. Always returns null.
            SchedulerService.Instance.Load();

            ScheduleTask task = SchedulerService.Instance.Tasks.GetTask(taskName);
            SchedulerService.Instance.BackupTask(task);
            return null;
        }

        /// <summary>
        /// A settings save triggers a full reload followed by a forced refresh of the communication
        /// service.
        /// </summary>
        private static void OnSettingsSaved(object sender, EventArgs e)
        {
            ServiceSettingsEngine.Instance.Load();
            CommunicationService.Instance.RefreshService(true);
        }

        private void OnSchedulerTasksSaved(object sender, EventArgs args)
        {
        }



        #region IObserver Members

        /// <summary>
        /// Attention: when format of arguments changes, sync it with
        /// ApplicationStatus.UpdateStatus method.
        /// </summary>
        public void Update(ISubject subject, string mode, object data)
        {
            // Runs side effects for a few modes first. Every mode then reaches the queueing step
            // below, whether or not the side effect succeeded.
            switch (mode)
            {
                case "new-account-usedsize":
                    try
                    {
                        // The payload must be a boxed long. Any failure in the cast or the call is
                        // ignored.
                        var usedSize = (long)data;
                        AccountEngine.Instance.SetAccountUsedSize(usedSize);
                    }
                    catch
                    {
                    }
                    break;
                case "backuped-sql-database":
                case "backuped-exchange-store":
                case "backuped-newfile":
                case "backuped-patchfile":
                case "backuped-bacth":
                    try
                    {
                        // After any backed-up item, account information is refreshed only when the
                        // server version compares lower than 3.10.2.0.
                        if (
                            BackupAgent.Common.Backuper.BackupHelper.CompareVersions(ServerService.Instance.Version.ToString(),
                                                         new[] { 3, 10, 2, 0 }) < 0)
                        {
                            WebServiceChecker.Instance.RefreshAccountInfo();
                        }
                    }
                    catch
                    {
                    }
                    break;
            }

            lock (notificationReceived)
            {
                lock (status)
                {
                    // Entries are only queued while a client is connected. When none is connected,
                    // everything pending is discarded, so a client that connects later does not
                    // receive old notifications.
                    if (activeClient != 0)       // if client is active -- notify it saying statuses are changed
                    {
                        switch (mode)
                        {
                            case "application-settings-saved":
                                // A settings save reaches the client as a reload request with a
                                // null payload, which keeps both lists the same length.
                                notificationReceived.Add("application-settings-reload");
                                status.Add(null);
                                break;

                            case "restore-finished":
                            case "backup-finished":
                                notificationReceived.Add(mode);
                                status.Add(data);
                                break;
                            default:
                                notificationReceived.Add(mode);
                                status.Add(data);
                                break;
                        }
                    }
                    else        //  else drop statuses
                    {
                        notificationReceived.Clear();
                        status.Clear();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Reports whether the software updater currently has an update running.
        /// </summary>
        private static bool IsUpdateInProgress()
        {
            return SoftwareUpdater.Instance.IsUpdateInProgress;
        }

        /// <summary>
        /// Returns the software updater's temporary directory.
        /// </summary>
        private static String GetUpdateTempDirectory()
        {
            return SoftwareUpdater.Instance.TempDirectory;
        }
    }
}
