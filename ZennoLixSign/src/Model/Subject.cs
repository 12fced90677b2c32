/*
 * Keeps a list of observers in attach order, ignoring duplicates. Notify calls Update on each
 * observer with the subject and a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Sign.Model
{
    public abstract class Subject
    {
        public virtual void Attach(Observer o)
        {
            if (!_observers.Contains(o))
                _observers.Add(o);
        }

        public virtual void Detach(Observer o)
        {
            _observers.Remove(o);
        }

        public virtual void Notify(object param)
        {
            // An Update that attaches or detaches observers on this same subject during the loop
            // changes the list being enumerated, and the enumerator then throws.
            foreach (Observer observer in _observers)
            {
                observer.Update(this, param);
            }
        }

        /// <summary>
        /// Exposes the live list typed as IEnumerable, so callers see later attaches and detaches.
        /// </summary>
        public IEnumerable<Observer> Observers { get { return _observers; } }

        List<Observer> _observers = new List<Observer>();
    }
}
