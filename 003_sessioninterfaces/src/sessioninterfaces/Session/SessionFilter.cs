/*
 * Wraps a ReflectiveFilter over SessionCollection<T> so session filters can be built up by
 * property name and then applied. Conditions accumulate in one filter instance across AddFilter
 * calls, and Filter applies all of them.
 */
namespace sessioninterfaces.Session
{
    using sessioninterfaces.Filter;
    using sessioninterfaces.Sessions;
    using System;

    public class SessionFilter<T> where T: ISession
    {
        /// <summary>
        /// One ReflectiveFilter per SessionFilter, so a reused SessionFilter keeps every condition
        /// added earlier.
        /// </summary>
        private ReflectiveFilter<T, SessionCollection<T>> reflectiveFilter = new ReflectiveFilter<T, SessionCollection<T>>();

        public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
        {
            this.reflectiveFilter.AddFilter(property, obj, fc, fo);
        }

        public void AddFilter(string property, IComparable obj, FilterClause fc)
        {
            this.reflectiveFilter.AddFilter(property, obj, fc);
        }

        /// <summary>
        /// Returns what ReflectiveFilter.Filter produces for the given collection.
        /// </summary>
        public SessionCollection<T> Filter(SessionCollection<T> collection)
        {
            return this.reflectiveFilter.Filter(collection);
        }
    }
}
