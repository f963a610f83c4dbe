/*
 * Exposes the server's version, fetched through a fresh remote call and parsed on every read.
 */
namespace BackupAgent.Communication
{
    using System;

    public class ServerService
    {
        public static readonly ServerService Instance = new ServerService();

        public Version Version
        {
            get { return new Version(CommunicationService.Instance.Call((server, user, password) => server.GetVersion())); }
        }
    }
}
