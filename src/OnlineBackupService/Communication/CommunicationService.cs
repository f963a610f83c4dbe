/*
 * Holds the web service proxy and account credentials used for server calls.
 * InitCommunicationService replaces the static Instance with a new object, and RefreshService
 * rebuilds it from the current service settings; Call passes the proxy and credentials to a
 * caller's lambda and, when tracking is on, appends the returned value to a log file.
 */
namespace BackupAgent.Communication
{
    using System;
    using System.IO;

    using Common.Entities.Settings;
    using WebService.BAService;

    public class CommunicationService
    {
        private BAWebService server;

        private string userName;

        private string password;

        private string trackFile;

        public static CommunicationService Instance { get; private set; }

        public static void InitCommunicationService(string userName, string password, int timeout, string webref, string trackLogsFolder, bool trackServerResponse)
        {
            // Timeout is given in seconds and the proxy takes milliseconds, so the settings
            // default of 100 becomes 100000.
            Instance = new CommunicationService
            {
                server = new BAWebService { Url = webref, Timeout = timeout * 1000 },
                userName = userName,
                password = password,
                trackFile = trackServerResponse ? Path.Combine(trackLogsFolder, "ServerResponses.log") : null
            };
        }

        public void RefreshService(bool force)
        {
            ServiceSettings settings = ServiceSettingsEngine.Instance.Settings;
            InitCommunicationService(settings.Account.UserName, settings.Account.Password, settings.ServiceTimeOut, settings.webref, settings.TrackLogsFolder, settings.TrackServerResponse);
        }

        public T Call<T>(Func<BAWebService, string, string, T> request)
        {
            T answer = request(server, userName, password);
            if (trackFile != null)
            {
                // The answer is written through its string form, one timestamped line per call.
                File.AppendAllText(trackFile, DateTime.Now + " " + answer + Environment.NewLine);
            }

            return answer;
        }

        public void Call(Action<BAWebService, string, string> request)
        {
            request(server, userName, password);
        }
    }
}
