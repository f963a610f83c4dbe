/*
 * Marks the service as started and reads or writes a Windows service's start mode directly in its
 * registry key under CurrentControlSet\Services.
 */
namespace BackupAgent.Service.Business
{
    using System.ServiceProcess;

    using Microsoft.Win32;

    public static class ServiceHelper
    {
        public static void SetServiceStartedState()
        {
            ApplicationStatus.Instance.UpdateStatus("service-started", null);
        }

        public static ServiceStartMode GetStartupType(ServiceController controller)
        {
            using (RegistryKey key = OpenServiceKey(controller, false))
            {
                // Start is stored as a DWORD whose number maps onto ServiceStartMode, e.g. 2 is
                // Automatic and 4 is Disabled.
                return (ServiceStartMode)key.GetValue("Start");
            }
        }

        public static void ChangeStartMode(ServiceController controller, ServiceStartMode mode)
        {
            using (RegistryKey key = OpenServiceKey(controller, true))
            {
                key.SetValue("Start", (int)mode, RegistryValueKind.DWord);
            }
        }

        private static RegistryKey OpenServiceKey(ServiceController controller, bool writable)
        {
            // Opening the key for writing needs administrative rights.
            return Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + controller.ServiceName, writable);
        }
    }
}
