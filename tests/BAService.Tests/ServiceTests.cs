/*
 * End-to-end tests against BAService.exe, which runs under mono as its own process and is reached
 * over .NET remoting on tcp port 8730. ServiceFixture, shared by ServiceTests through
 * IClassFixture, writes the settings, starts the process, waits for its first scheduled backup and
 * stops it on dispose; its static helpers also serve InProcessTests. Id gives each test run its
 * own temp folders and server host names.
 */
namespace BackupAgent.Tests
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Threading;

    using Common.Entities;
    using Common.Scheduler;
    using Entities;
    using Known.Objects;
    using ResourceModel;
    using Resources.Constants.Language;
    using WebService.BAService;
    using Xunit;

    using static ServiceFixture;

    // BAService.exe in the console with the samples; a line of input must stop it.
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Used both in temp paths and in host names such as service plus Id, which the stub turns
        /// into its account folder.
        /// </summary>
        public static readonly string Id = "t" + Guid.NewGuid().ToString("N");

        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Static, so the settings exist before the instance field below starts the process.
        /// </summary>
        public static readonly string Data = Settings("service");

        private readonly Process service = Start("service");

        public ServiceFixture()
        {
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            // The two files are the a.txt and b.txt that Settings writes, so this waits until the
            // first scheduled backup has reached the server.
            Until(() => Stored("service", Data).Length == 2);
        }

        /// <summary>
        /// Writes Documents/a.txt and b.txt, then copies two samples: ServiceSettings.xml with
        /// localhost turned into name plus Id, and ScheduleTasks.xml with /tmp/OnlineBackup turned
        /// into the data folder. It also writes a Mono registry values.xml that points
        /// ClientApplicationData at that folder.
        /// </summary>
        public static string Settings(string name)
        {
            string data = Folder(name);
            File.WriteAllText(Folder(name + "/Documents") + "/a.txt", "a");
            File.WriteAllText(data + "/Documents/b.txt", "b");
            File.WriteAllText(data + "/ServiceSettings.xml", File.ReadAllText(Path.Combine(Bin, "ServiceSettings.xml")).Replace("localhost", name + Id).Replace("Key>false", "Key>true"));
            File.WriteAllText(data + "/ScheduleTasks.xml", File.ReadAllText(Path.Combine(Bin, "ScheduleTasks.xml")).Replace("/tmp/OnlineBackup", data));
            File.WriteAllText(Folder(name + "-registry/LocalMachine/software/onlinebackupservice") + "/values.xml", "<values><value name=\"ClientApplicationData\" type=\"string\">" + data + "</value></values>");
            return data;
        }

        public static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Id, name)).FullName;
        }

        /// <summary>
        /// A fresh stub for host name plus Id reads the same temp account folder the service writes
        /// to, so tests inspect the server straight from disk.
        /// </summary>
        public static string[] Stored(string name, string path)
        {
            return new BAWebService { Url = "http://" + name + Id }.ListFiles("demo", "demo-password", Environment.MachineName, path);
        }

        /// <summary>
        /// Standard input is redirected so Dispose can send the stop line, and standard output so a
        /// test can read messages. For a name with no Settings, such as none, the registry folder
        /// is empty.
        /// </summary>
        public static Process Start(string name)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Bin, "BAService.exe") + " console") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Folder(name + "-registry");
            return Process.Start(start);
        }

        /// <summary>
        /// Polls every 100 ms and fails after 900 checks, about 90 seconds.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < 900);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            service.StandardInput.WriteLine();
            Assert.True(service.WaitForExit(150000));
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Activator.GetObject only builds a proxy; the service is contacted on the first call.
        /// </summary>
        private static readonly GuiServiceManager Gui = Remote<GuiServiceManager>();

        private static readonly BackuperManager Backuper = Remote<BackuperManager>();

        private readonly string computer = Environment.MachineName;

        [Fact]
        public void StartWithoutSettingsFolderFailsWithItsMessage()
        {
            Assert.Contains(ResourceStrings.GetString("SETTINGS_PATH_NOT_FOUND"), Start("none").StandardOutput.ReadToEnd());
        }

        [Fact]
        public void StartBacksUpTheDueTaskLogsReportsAndMailsIt()
        {
            string report = "backup-finished Documents: 2 files";
            string account = Path.Combine(Path.GetTempPath(), "BAWebService", "service" + Id, "demo");
            // Each wait covers a different output of the same scheduled backup of Documents: the
            // mail in the stub's outbox, the report and the log entry.
            Until(() => Directory.Exists(account + "/outbox") && Directory.GetFiles(account + "/outbox").Any(mail => File.ReadAllText(mail).Contains(report)));
            Until(() => File.ReadAllText(Data + "/Reports.txt").Contains(report));
            Until(() => File.ReadAllText(Data + "/ServiceLog.txt").Contains("backuped-newfile " + Data + "/Documents/a.txt"));
            Assert.Equal("demo-secret-key", File.ReadAllText(account + "/secret.key"));
            Assert.Contains("STARTED SchedulerServiceThread", File.ReadAllText(Path.Combine(Bin, "Logs/Default.log")));
        }

        [Fact]
        public void ActiveClientGetsTheNotificationsOfItsBackupAndAnUnknownTaskStartsNothing()
        {
            // The first backup runs before this client is active, so its notifications must not
            // reach it. The second backup's result appears at the same index in informations.
            int pid = Process.GetCurrentProcess().Id;
            string[] notifications;
            ArrayList informations;
            Gui.ResetActiveClient(pid);
            Run(() => Gui.BackupTask("Documents"));
            Gui.SetActiveClient(pid, false);
            Gui.GetStatus(out notifications, out informations, 1);
            Assert.DoesNotContain("new-account-usedsize", notifications);
            Gui.BackupTask("Documents");
            Until(() =>
            {
                Gui.GetStatus(out notifications, out informations, 1);
                return notifications.Contains("backup-finished");
            });
            Assert.Equal("Documents", ((RemoteBackupInformation)informations[Array.IndexOf(notifications, "backup-finished")]).TaskName);
            Gui.BackupTask("Unknown");
            Until(() => File.ReadAllText(Data + "/ServiceLog.txt").Contains("Backup task not started: unknown task"));
        }

        [Fact]
        public void RestoreRetentionDeleteAndCancelWorkOnTheStoredVersions()
        {
            string folder = Folder("versions");
            File.WriteAllText(folder + "/x.txt", "0123456789");
            var resources = new Resources { folder };
            long before = UsedSize();
            // Each stored version of x.txt is 10 bytes, so the asserts count versions: two after
            // retention 2, one after deleting old ones and none after deleting all.
            for (int i = 0; i < 3; i++)
            {
                Run(() => Backuper.StartBackup(new ScheduleTask { Folders = { folder } }, computer));
            }

            Run(() => Backuper.StartAlterRetention(resources, computer, 2));
            Assert.Equal(before + 20, UsedSize());
            Run(() => Backuper.StartDelete(resources, computer, DeleteCriteria.OldVersions));
            Assert.Equal(before + 10, UsedSize());
            Run(() => Backuper.StartRestore(new RestoreTask { Resources = resources, Destination = Data + "/restored" }, computer));
            // The restore nests the folder's absolute path under Destination after trimming its
            // leading separator.
            Assert.Equal("0123456789", File.ReadAllText(Data + "/restored" + folder + "/x.txt"));
            Run(() => Backuper.StartDelete(resources, computer, DeleteCriteria.AllVersions));
            Assert.Equal(before, UsedSize());
            for (int i = 0; i < 300; i++)
            {
                File.WriteAllText(folder + "/" + i, "x");
            }

            // With 301 files the backup is still running when CancelBackup is sent; the test
            // expects the service idle right after, and fewer than 300 files stored.
            Backuper.StartBackup(new ScheduleTask { Folders = { folder } }, computer);
            Gui.CancelBackup();
            Assert.False(Gui.IsServiceBusy());
            Assert.InRange(Stored("service", folder).Length, 0, 299);
        }

        [Fact]
        public void SettingsSetByTheClientAreSavedAndReloaded()
        {
            var manager = Remote<ServiceSettingsManager>();
            // Each round saves a new tracking folder, then checks the XML and that a backup writes
            // ServerResponses.log there; the last value must read back.
            foreach (string folder in new[] { Folder("track1"), Folder("track2") })
            {
                var settings = manager.GetSettings();
                settings.TrackServerResponse = true;
                settings.TrackLogsFolder = folder;
                manager.SetSettings(settings);
                Assert.Contains(folder, File.ReadAllText(Data + "/ServiceSettings.xml"));
                Run(() => Gui.BackupTask("Documents"));
                Assert.True(File.Exists(folder + "/ServerResponses.log"));
            }

            Assert.Equal(Folder("track2"), manager.GetSettings().TrackLogsFolder);
        }

        [Fact]
        public void ClientReadsTheApplicationStatusAndTheUpdaterState()
        {
            Assert.True(Remote<AppStatusManager>().GetStatus().ServiceStarted);
            var updater = Remote<UpdaterManager>();
            Directory.CreateDirectory(updater.GetUpdateTempDirectory());
            // The test expects an update in progress exactly while the update temp directory
            // exists.
            Assert.True(updater.IsUpdateInProgress());
            Directory.Delete(updater.GetUpdateTempDirectory());
            Assert.False(updater.IsUpdateInProgress());
        }

        private static T Remote<T>()
        {
            return (T)Activator.GetObject(typeof(T), "tcp://localhost:8730/" + typeof(T).Name);
        }

        private static void Run(Action start)
        {
            start();
            Until(() => !Gui.IsServiceBusy());
        }

        private static long UsedSize()
        {
            return new BAWebService { Url = "http://service" + Id }.GetUsedSize("demo", "demo-password");
        }
    }
}
