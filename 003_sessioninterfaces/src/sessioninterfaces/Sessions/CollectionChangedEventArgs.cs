/*
 * Carries the one session that SessionCollection reports through AddEvent or RemoveEvent; the
 * element is fixed at construction.
 */
namespace sessioninterfaces.Sessions
{
    using System;

    public class CollectionChangedEventArgs<T> : EventArgs
    {
        private T element;

        public CollectionChangedEventArgs(T element)
        {
            this.element = element;
        }

        public T Element
        {
            get
            {
                return this.element;
            }
        }
    }
}
