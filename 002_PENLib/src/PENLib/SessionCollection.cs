using System.Collections.Generic;

namespace PENLib
{
    /// <summary>
    /// Defines collection of NetWrix sessions.
    /// </summary>
    public class SessionCollection
    {
        /// <summary>
        /// Public field so the XML serializer can fill it.
        /// </summary>
        public List<Session> Sessions = new List<Session>();
    }
}
