/*
 * Observer that emails report text through the web service whenever it is told a report was added,
 * using the credentials and language set by InitService.
 */
namespace BackupAgent.Communication
{
    using Interfaces;
    using WebService.BAService;

    public class EMailService : IObserver
    {
        private BAWebService server;

        private string language;

        private string userName;

        private string password;

        public static EMailService Instance { get; private set; }

        public static void InitService(string language, int timeout, string userName, string password, string webref)
        {
            Instance = new EMailService
            {
                server = new BAWebService { Url = webref, Timeout = timeout * 1000 },
                language = language,
                userName = userName,
                password = password
            };
        }

        public void Update(ISubject subject, string mode, object data)
        {
            // Every other mode is ignored; for this mode data must be a string, or the cast
            // throws.
            if (mode == "report-added")
            {
                server.SendEMail(userName, password, language, "OnlineBackupService report", (string)data);
            }
        }
    }
}
