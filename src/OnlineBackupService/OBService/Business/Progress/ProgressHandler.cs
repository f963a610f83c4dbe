/*
 * Observer that forwards every backup service notification to ApplicationStatus once Subscribe has
 * attached it; calling Subscribe twice forwards each notification twice.
 */
namespace BackupAgent.Service.Business.Progress
{
    using Backuper;
    using Interfaces;

    public class ProgressHandler : IObserver
    {
        public static readonly ProgressHandler Instance = new ProgressHandler();

        public void Subscribe()
        {
            BackupService.Instance.Subject.Attach(this);
        }

        public void Update(ISubject subject, string mode, object data)
        {
            ApplicationStatus.Instance.UpdateStatus(mode, data);
        }
    }
}
