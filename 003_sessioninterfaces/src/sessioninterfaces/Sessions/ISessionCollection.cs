using System;
using System.Collections.Generic;


namespace sessioninterfaces.Sessions
{
    /// <summary>
    /// The list of all Sessions states
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// The session has been Loaded into the collection
        /// </summary>
        Loaded,

        /// <summary>
        /// The session has been changed
        /// </summary> 
        Changed,

        /// <summary>
        /// The session has been removed from the collection
        /// </summary>         
        Removed,

        /// <summary>
        /// The session has been Added to the collection
        /// </summary>         
        Added
    };
    
    
    /// <summary>
    /// Represents a session collection
    /// </summary>
    /// <typeparam name="T">Type of the collection instances - expected to be ISession or its decendant</typeparam>
    public interface ISessionCollection<T>:ICollection<T> where T:ISession
    {        
        /// <summary>
        /// Triggers when an item is added to the collection
        /// </summary>
        event EventHandler<CollectionChangedEventArgs<T>> AddEvent;
        
        /// <summary>
        /// Triggers when an item is removed from the collection
        /// </summary>
        event EventHandler<CollectionChangedEventArgs<T>> RemoveEvent;        
    } 
}
