namespace BackupAgent.Interfaces
{
    public interface ISubject
    {
        void Attach(IObserver observer);

        void Detach(IObserver observer);

        void Notify(string mode, object data);
    }
}
