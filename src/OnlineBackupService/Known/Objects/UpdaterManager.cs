namespace BackupAgent.Known.Objects
{
    using System;

    using Utils;

    public class UpdaterManager : MarshalByRefObject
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

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
