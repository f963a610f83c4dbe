/*
 * Configures .NET Remoting from a configuration file, then publishes five server objects from the
 * factory, each under its runtime type name as the URI.
 */
namespace BackupAgent.Known.Objects.Framework
{
    using System;
    using System.Runtime.Remoting;

    using Remoting.Service.Factory;

    public class CFManager
    {
        public void InitCommunicationFramework(string configFile)
        {
            RemotingConfiguration.Configure(configFile, false);

            ServerRemoteObjectsFatoryImpl fatory = FactoryManager.Instance.ServerRemoteObjectsFatory;
            foreach (MarshalByRefObject remoteObject in new MarshalByRefObject[] { fatory.AppStatusManager, fatory.Backuper, fatory.ServiceSettingsManager, fatory.GuiService, fatory.Updater })
            {
                // E.g. an AppStatusManager instance becomes reachable at the URI
                // "AppStatusManager".
                RemotingServices.Marshal(remoteObject, remoteObject.GetType().Name);
            }
        }
    }
}
