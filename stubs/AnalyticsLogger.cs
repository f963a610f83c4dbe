// Stand-in for the analytics client: it appends what the service tracks to analytics.log in the temp folder.
namespace BackupAgent.Utils.Common
{
    using global::System;
    using global::System.IO;

    public class AnalyticsLogger
    {
        public void Start()
        {
            Append("Start");
        }

        public void TrackCustomDataR(string name, string value)
        {
            Append(name + ": " + value);
        }

        private static void Append(string line)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "analytics.log"), DateTime.Now + " " + line + Environment.NewLine);
        }
    }
}
