using System;


namespace sessioninterfaces.Sessions
{
    /// <summary>
    /// This interface represents a collection of PC-session's changes 
    /// </summary>
    public interface ISession
    {

        /// <summary>
        /// Settable here, unlike DateTimeGenerated on IChangeReporterSession, which is get-only.
        /// </summary>
        DateTime DateTimeGenerated { get; set; }

        SessionStatus Status { get; set; }

        /// <summary>
        /// The session provider's type
        /// </summary>
        eSessionProvider Provider { get; }
        


    }
}
