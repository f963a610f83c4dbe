namespace BackupAgent.Interfaces
{
    public interface IObserver
    {
        void Update(ISubject subject, string mode, object data);
    }
}
