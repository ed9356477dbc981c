/*
 * Exposes the stored sessions of one managed object as interface sessions. Initialize must run
 * first: it reads them through SessionManager, turns each into a SessionNMC with a local time, a
 * mapped status and a name built from that time, and keeps them in memory. DeleteSession removes a
 * matching session from that list and then from the stored file, finding the stored entry by
 * converting the local time back to UTC. GetSessionByName searches the same in-memory list.
 */
using System;
using System.Collections.Generic;
using EllaVanLib;
using sessioninterfaces;

namespace PENLib
{
    /// <summary>
    /// Class provides NetWrixChageMonitor sessions to GUI.
    /// Each such object returns only one session.
    /// </summary>
    public class SessionsNMC : IChangeReporterSessionProvider
    {
        /// <summary>
        /// Null until Initialize creates it, so Sessions, DeleteSession and GetSessionByName need
        /// Initialize to run first.
        /// </summary>
        List<SessionNMC> m_Sessions;
        ProviderInitStatus m_Status;
        List<string> m_statuslist;

        internal string managedObjectName = string.Empty;

        public SessionsNMC()
        {
        }
        public List<string> StatusList
        {
            get
            {
                return m_statuslist;
            }
        }

        public ProviderInitStatus Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
            }
        }

        public void Initialize(string reposPath, string strManagedObject, eSessionProvider provider) {
            managedObjectName = strManagedObject;
            // Both lists are replaced on every Initialize, so a second call reloads the sessions
            // instead of appending to them.
            m_Sessions = new List<SessionNMC>();
            m_statuslist = new List<string>();

            try {
                SessionManager sManager = new SessionManager(strManagedObject);
                foreach (Session s in sManager.Sessions) {
                    SessionNMC sess = new SessionNMC();
                    //session date logged in local time
                    sess.DateTimeGenerated = s.Date.ToLocalTime();
                    sess.Provider = provider;

                    // Results are matched case-sensitively; any other text leaves Status at the
                    // enum's default value.
                    switch (s.Result) {
                        case "Error":
                            sess.Status = SessionStatus.ssError;
                            break;
                        case "Success":
                            sess.Status = SessionStatus.ssSuccess;
                            break;
                        case "Warning":
                            sess.Status = SessionStatus.ssWarning;
                            break;

                        default:
                            break;
                    }

                    // A null error becomes an empty string so consumers of ErrorText get a
                    // non-null value.
                    sess.ErrorText = String.IsNullOrEmpty(s.Error) ? string.Empty : s.Error;
                    sess.ProviderInnerObject = strManagedObject;
                    sess.Description = Program.Productcode;
                    // The name uses the current culture's long date and time formats, so two
                    // sessions within the same second get the same name and GetSessionByName
                    // returns the earlier one in the list.
                    sess.Name = sess.DateTimeGenerated.ToLongDateString() + " " + sess.DateTimeGenerated.ToLongTimeString();

                    m_Sessions.Add(sess);
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.TraceInformation(ex.Message);
            }
        }

        public List<IChangeReporterSession> Sessions
        {
            get
            {
                // A new list is built on every read, so changes to it do not affect the provider's
                // own list.
                List<IChangeReporterSession> lstSess = new List<IChangeReporterSession>();

                foreach (SessionNMC sess in m_Sessions)
                    lstSess.Add(sess);

                return lstSess;
            }
        }
        /// <summary>
        /// Deletes specified session
        /// (updates NetWrix session manager\session).
        /// </summary>
        public void DeleteSession(string repositoryPath, string managedObject, IChangeReporterSession session)
        {
            // Sessions of any other type are ignored.
            SessionNMC sesToDel = session as SessionNMC;
            if (sesToDel == null)
                return;

            //find such session
            SessionNMC currentSession = null;
            foreach (SessionNMC sess in m_Sessions) {
                // Matching uses SessionNMC.Equals, so the argument may be a different instance
                // with the same values.
                if (sess.Equals(sesToDel)) {
                    currentSession = sess;
                    break;
                }
            }
            if (currentSession == null)
                return;

            if (!m_Sessions.Remove(currentSession))
                return;

            // A fresh manager re-reads the file instead of reusing data from Initialize, so the
            // file is edited as it currently stands.
            SessionManager sessMgr = new SessionManager(managedObject);
            Session netwrSess = null;
            foreach (Session sess in sessMgr.Sessions) {
                // The local time converted back to UTC has to equal the stored Date to the tick
                // for the entry to be found.
                if (sess.Date == currentSession.DateTimeGenerated.ToUniversalTime()) {
                    netwrSess = sess;
                    break;
                }
            }
            if (netwrSess == null)
                return;

            if (!sessMgr.Sessions.Remove(netwrSess))
                return;

            // The in-memory removal above happens first, so the session is already gone from
            // Sessions whether or not this write succeeds.
            sessMgr.Save();
        }
        /// <summary>
        /// Retrieves a session
        /// without adding a new session to yet another NetWrix class
        /// container...
        /// </summary>
        public SessionNMC GetSessionByName(string sessionName)
        {
            // Exact, case-sensitive name comparison; null is returned when nothing matches.
            foreach (SessionNMC sess in m_Sessions) {
                if (sess.Name == sessionName)
                    return sess;
            }

            return null;
        }
    }
}
