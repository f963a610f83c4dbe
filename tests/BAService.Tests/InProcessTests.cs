/*
 * Tests the service's classes inside the test process, against the stub web service and with
 * ServiceFixture's helpers. The static constructor runs once before any test: it points Mono's
 * registry at a test folder, writes the "inprocess" settings, connects with the demo password and
 * creates the one Service that all tests share. The nested Service only exposes OnCustomCommand as
 * Command, so tests can send custom command numbers.
 */
namespace BackupAgent.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using Backuper;
    using Common.Entities.Settings;
    using Common.Scheduler;
    using Communication;
    using Entities;
    using Logging;
    using Reporter;
    using Service;
    using Service.Business;
    using Xunit;

    using static ServiceFixture;

    public class InProcessTests
    {
        private static readonly string Data;

        private static readonly Service BAService;

        static InProcessTests()
        {
            // Set first so that registry reads in this process find the values.xml that Settings
            // writes under inprocess-registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder("inprocess-registry"));
            Data = Settings("inprocess");
            Connect("demo-password");
            BAService = Task.Run(() => new Service()).Result;
        }

        [Fact]
        public void SchedulerBacksUpOnlyTheDueTaskAndItsNewFilesAndNothingWhileLocked()
        {
            // The due task ran 2 hours ago on a 60-minute interval and the other ran 30 minutes
            // ago; in the due folder, only new was written after the due run.
            string due = Folder("due");
            string notDue = Folder("notdue");
            File.WriteAllText(due + "/old", "old");
            File.SetLastWriteTime(due + "/old", DateTime.Now.AddHours(-3));
            File.WriteAllText(due + "/new", "new");
            File.WriteAllText(notDue + "/file", "file");
            var tasks = new ScheduleTasks
            {
                new ScheduleTask { Folders = { notDue }, IntervalMinutes = 60, LastRun = DateTime.Now.AddMinutes(-30) },
                new ScheduleTask { Folders = { due }, IntervalMinutes = 60, LastRun = DateTime.Now.AddHours(-2) }
            };
            using (Stream stream = File.Create(Data + "/ScheduleTasks.xml"))
            {
                new XmlSerializer(typeof(ScheduleTasks)).Serialize(stream, tasks);
            }

            // The test expects 137 to keep the forced tick from storing anything, and 138 to bring
            // the backup about with no further Tick.
            BAService.Command(137);
            SchedulerService.Instance.Tick(true);
            Assert.Empty(Stored("inprocess", due));
            BAService.Command(138);
            Until(() => !BackupService.Instance.IsProcessing);
            Assert.Equal(new[] { due + "/new" }, Stored("inprocess", due));
            Assert.Empty(Stored("inprocess", notDue));
        }

        [Fact]
        public void CustomCommandsReloadTheReportsAndTheServiceLog()
        {
            Reloads(141, "Reports.txt", () => ReporterService.Instance.Update(null, "backup-finished", new RemoteBackupInformation()));
            Reloads(142, "ServiceLog.txt", () => LoggerService.LogWarning("test"));
        }

        [Fact]
        public void RefusedLoginMarksTheServiceExpiredOnceAndAGoodOneClearsIt()
        {
            // A count of 2 means the wrong password and the second good one each changed the mode,
            // and the first check did not.
            int changes = 0;
            var refreshed = new AutoResetEvent(false);
            var changed = new AutoResetEvent(false);
            WebServiceChecker.Instance.AccountInfoRefreshed += usedSize => refreshed.Set();
            WebServiceChecker.Instance.OnlineBackupServiceModeChanged += (sender, e) =>
            {
                changes++;
                changed.Set();
            };
            Check("demo-password", refreshed);
            Check("wrong", changed);
            Assert.True(ServiceSettingsEngine.Instance.Settings.OnlineBackupServiceIsExpired);
            Check("demo-password", changed);
            Assert.False(ServiceSettingsEngine.Instance.Settings.OnlineBackupServiceIsExpired);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void CompareVersionsComparesPartByPart()
        {
            int[] version = { 3, 10, 2, 0 };
            Assert.Equal(-1, Common.Backuper.BackupHelper.CompareVersions("3.10", version));
            Assert.Equal(0, Common.Backuper.BackupHelper.CompareVersions("3.10.2.0", version));
            Assert.Equal(1, Common.Backuper.BackupHelper.CompareVersions("3.10.2.0.1", version));
        }

        private static void Connect(string password)
        {
            // The host inprocess plus Id matches Stored("inprocess", ...), so the stub keeps this
            // account apart from the fixture's.
            CommunicationService.InitCommunicationService("demo", password, 100, "http://inprocess" + Id, null, false);
        }

        /// <summary>
        /// Reconnects with the given password, runs one check and waits up to 30 seconds for the
        /// event.
        /// </summary>
        private static void Check(string password, WaitHandle done)
        {
            Connect(password);
            WebServiceChecker.Instance.RunChecking();
            Assert.True(done.WaitOne(30000));
        }

        /// <summary>
        /// The first line stays kept only if the entry added after the command goes onto the file
        /// as it is on disk, rather than over it from what was held before the command.
        /// </summary>
        private static void Reloads(int command, string file, Action add)
        {
            add();
            File.WriteAllText(Path.Combine(Data, file), "kept\n");
            BAService.Command(command);
            add();
            Assert.Equal("kept", File.ReadAllLines(Path.Combine(Data, file))[0]);
        }

        private class Service : BAService
        {
            public void Command(int command)
            {
                OnCustomCommand(command);
            }
        }
    }
}
