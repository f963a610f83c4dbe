/*
 * Sends a secret key to the server with the current account credentials, without response
 * tracking.
 */
namespace BackupAgent.Service.Business
{
    using Communication;

    public static class SecretKeyService
    {
        public static void StoreSecretKey(string key)
        {
            CommunicationService.Instance.Call((server, user, password) => server.StoreSecretKey(user, password, key));
        }
    }
}
