/*
 * Polls the server on a background thread every ten minutes: a failed login marks the service
 * expired, a successful one clears that flag, and each pass then refreshes the account's used
 * size. Events fire only when the expired flag flips and after each size refresh, and any failure
 * in a pass is logged without stopping the loop.
 */
namespace BackupAgent.Service.Business
{
    using System;
    using System.Threading;

    using Common.Entities.Settings;
    using Communication;
    using Diagnostics;
    using Diagnostics.Interfaces;

    public class WebServiceChecker
    {
        public static readonly WebServiceChecker Instance = new WebServiceChecker();

        public event EventHandler OnlineBackupServiceModeChanged;

        public event Action<long> AccountInfoRefreshed;

        public void RunChecking()
        {
            // Background, so the loop never keeps the process alive; each call to RunChecking
            // starts another loop.
            new Thread(() =>
            {
                while (true)
                {
                    Check();
                    Thread.Sleep(TimeSpan.FromMinutes(10));
                }
            }) { IsBackground = true, Name = "WebServiceCheckerThread" }.Start();
        }

        public void RefreshAccountInfo()
        {
            long usedSize = CommunicationService.Instance.Call((server, user, password) => server.GetUsedSize(user, password));
            AccountInfoRefreshed?.Invoke(usedSize);
        }

        private void Check()
        {
            try
            {
                ServiceSettings settings = ServiceSettingsEngine.Instance.Settings;
                bool expired = !CommunicationService.Instance.Call((server, user, password) => server.Login(user, password));
                // The flag changes in memory only; it is not saved here.
                if (expired != settings.OnlineBackupServiceIsExpired)
                {
                    settings.OnlineBackupServiceIsExpired = expired;
                    OnlineBackupServiceModeChanged?.Invoke(this, EventArgs.Empty);
                }

                RefreshAccountInfo();
            }
            catch (Exception exception)
            {
                DiagnosticsService.GetDiagnosticsService(DiagnosticsService.LoggerInstance.Background).ReportDiaganostigInformation(DiagnosticLevel.Warning, new object[0], exception);
            }
        }
    }
}
