/*
 * Lock-guarded subject that pushes notifications to attached observers.
 */
namespace BackupAgent.Known.Objects.Framework
{
    using System.Collections.Generic;

    using Interfaces;

    public class Subject : ISubject
    {
        /// <summary>
        /// Duplicates are allowed and notified once per entry; Remove drops only the first.
        /// </summary>
        private readonly List<IObserver> observers = new List<IObserver>();

        public void Attach(IObserver observer)
        {
            lock (observers)
            {
                observers.Add(observer);
            }
        }

        public void Detach(IObserver observer)
        {
            lock (observers)
            {
                observers.Remove(observer);
            }
        }

        public void Notify(string mode, object data)
        {
            IObserver[] current;
            lock (observers)
            {
                // Updates run on a snapshot taken under the lock, so observers can attach or
                // detach meanwhile and no lock is held while they run.
                current = observers.ToArray();
            }

            foreach (IObserver observer in current)
            {
                observer.Update(this, mode, data);
            }
        }
    }
}
