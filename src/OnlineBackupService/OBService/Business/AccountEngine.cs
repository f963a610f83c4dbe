/*
 * Keeps the in-memory account used size in step with each refresh from WebServiceChecker, without
 * saving the settings.
 */
namespace BackupAgent.Service.Business
{
    using Common.Entities.Settings;

    public class AccountEngine
    {
        public static readonly AccountEngine Instance = new AccountEngine();

        public void Subscribe()
        {
            // Each call adds another handler.
            WebServiceChecker.Instance.AccountInfoRefreshed += SetAccountUsedSize;
        }

        public void SetAccountUsedSize(long usedSize)
        {
            ServiceSettingsEngine.Instance.Settings.Account.UsedSize = usedSize;
        }
    }
}
