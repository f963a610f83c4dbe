/*
 * Reports whether a software update is underway by checking whether a fixed-named folder exists
 * under the system temp path; one static instance is shared.
 */
namespace BackupAgent.Service.Updater
{
    using System.IO;

    public class SoftwareUpdater
    {
        public static readonly SoftwareUpdater Instance = new SoftwareUpdater();

        public string TempDirectory
        {
            get { return Path.Combine(Path.GetTempPath(), "OnlineBackupServiceUpdate"); }
        }

        public bool IsUpdateInProgress
        {
            // This is true for as long as the folder exists, so whatever creates or deletes that
            // folder controls the result.
            get { return Directory.Exists(TempDirectory); }
        }
    }
}
