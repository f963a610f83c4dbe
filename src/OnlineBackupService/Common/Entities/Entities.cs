/*
 * Serializable data carried between the service and its clients: account credentials and usage, a
 * restore request, and how a delete picks versions.
 */
namespace BackupAgent.Common.Entities
{
    using System;

    using ResourceModel;

    [Serializable]
    public class Account
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string SecretKey { get; set; }

        /// <summary>
        /// Overwritten in memory by AccountEngine on each account refresh.
        /// </summary>
        public long UsedSize { get; set; }
    }

    [Serializable]
    public class RestoreTask
    {
        public Resources Resources { get; set; }

        public string Destination { get; set; }
    }

    public enum DeleteCriteria
    {
        AllVersions,
        OldVersions
    }
}
