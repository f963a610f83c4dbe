/*
 * Observer contract: a subject pushes a mode string and loosely typed data to each attached
 * observer.
 */
namespace BackupAgent.Interfaces
{
    public interface IObserver
    {
        void Update(ISubject subject, string mode, object data);
    }

    public interface ISubject
    {
        void Attach(IObserver observer);

        void Detach(IObserver observer);

        void Notify(string mode, object data);
    }
}
