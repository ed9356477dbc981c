/*
 * A session list that raises AddEvent and RemoveEvent around its mutating operations, in a fixed
 * order, for its owners to observe. The ICollection<T>.Remove implementation is the exception: it
 * changes the list silently.
 */
namespace sessioninterfaces.Sessions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// List-backed and allows duplicates. Add, Remove, RemoveAt, Clear and the indexer raise events
    /// so that owners such as SessionManager can track changes.
    /// </summary>
    public class SessionCollection<T> : ICollection<T>, IEnumerable<T>, ISessionCollection<T>, IEnumerable where T: ISession
    {
        /// <summary>
        /// Insertion order is kept, and indexes passed to RemoveAt and the indexer refer to this
        /// list.
        /// </summary>
        private List<T> items = new List<T>();
        private EventHandler<CollectionChangedEventArgs<T>> addEvent;
        private EventHandler<CollectionChangedEventArgs<T>> removeEvent;

        public event EventHandler<CollectionChangedEventArgs<T>> AddEvent
        {
            // Only subscribing and unsubscribing lock the instance. Add, Remove, Clear and raising
            // the events take no lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.addEvent = (EventHandler<CollectionChangedEventArgs<T>>) Delegate.Combine(this.addEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.addEvent = (EventHandler<CollectionChangedEventArgs<T>>) Delegate.Remove(this.addEvent, value);
            }
        }

        public event EventHandler<CollectionChangedEventArgs<T>> RemoveEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.removeEvent = (EventHandler<CollectionChangedEventArgs<T>>) Delegate.Combine(this.removeEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.removeEvent = (EventHandler<CollectionChangedEventArgs<T>>) Delegate.Remove(this.removeEvent, value);
            }
        }

        /// <summary>
        /// The item is in the list before AddEvent fires, so handlers already see it in the
        /// collection.
        /// </summary>
        public void Add(T session)
        {
            this.items.Add(session);
            this.OnAddEvent(new CollectionChangedEventArgs<T>(session));
        }

        public bool Contains(T session)
        {
            return this.items.Contains(session);
        }

        /// <summary>
        /// RemoveEvent fires even when the session was not in the list, because List.Remove's
        /// result is ignored. With duplicates, only the first occurrence is removed.
        /// </summary>
        public void Remove(T session)
        {
            this.items.Remove(session);
            this.OnRemoveEvent(new CollectionChangedEventArgs<T>(session));
        }

        /// <summary>
        /// The element is read before removal so the event can carry it. An out-of-range index
        /// throws from the list before any event is raised.
        /// </summary>
        public void RemoveAt(int index)
        {
            T element = this.items[index];
            this.items.RemoveAt(index);
            this.OnRemoveEvent(new CollectionChangedEventArgs<T>(element));
        }

        /// <summary>
        /// RemoveEvent fires for every item while the items are still in the list, and the list is
        /// emptied only afterwards. A handler that changes the collection during this loop makes
        /// the list enumerator throw.
        /// </summary>
        public void Clear()
        {
            foreach (T element in this.items)
            {
                this.OnRemoveEvent(new CollectionChangedEventArgs<T>(element));
            }
            this.items.Clear();
        }

        /// <summary>
        /// With no subscribers the null check makes raising a no-op.
        /// </summary>
        protected void OnAddEvent(CollectionChangedEventArgs<T> e)
        {
            if (this.addEvent != null)
            {
                this.addEvent(this, e);
            }
        }

        protected void OnRemoveEvent(CollectionChangedEventArgs<T> e)
        {
            if (this.removeEvent != null)
            {
                this.removeEvent(this, e);
            }
        }

        /// <summary>
        /// foreach over a SessionCollection binds to this non-generic enumerator, so elements
        /// arrive as object and are cast to the loop variable's type.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reached only through an ICollection&lt;T&gt; reference. It removes the first match and
        /// reports whether one was found, but raises no RemoveEvent, so listeners such as
        /// SessionManager's shadow are not updated.
        /// </summary>
        bool ICollection<T>.Remove(T e)
        {
            return this.items.Remove(e);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        public T this[int index]
        {
            get
            {
                return this.items[index];
            }
            // Raises RemoveEvent for the replaced item, then AddEvent for the new one.
            set
            {
                // The old element is read before it is overwritten so RemoveEvent can report it.
                T element = this.items[index];
                this.items[index] = value;
                this.OnRemoveEvent(new CollectionChangedEventArgs<T>(element));
                this.OnAddEvent(new CollectionChangedEventArgs<T>(value));
            }
        }

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
    }
}
