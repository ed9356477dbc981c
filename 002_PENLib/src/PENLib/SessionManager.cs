/*
 * Keeps the session list of one managed object in an XML file under the product's sessions
 * directory, named after the object with characters invalid in file names escaped. The constructor
 * loads that file when it exists and keeps an empty list when it is missing, unreadable or has no
 * sessions. Sessions exposes the live list and Save serializes it back, creating the directory
 * first.
 */
using System;
using System.IO;
using EllaVanLib;
using System.Diagnostics;
using System.Collections.Generic;

namespace PENLib
{
    /// <summary>
    /// Loads and saves the sessions of a managed object.
    /// </summary>
    public class SessionManager
    {
        private SessionCollection m_Sessions = new SessionCollection();

        private string m_strSessionPath = string.Empty;

        public SessionManager(string managedObjectName) {
            // A null or empty name throws before any path is built, since it would produce a file
            // name of just ".xml".
            if (String.IsNullOrEmpty(managedObjectName))
                throw new ArgumentNullException();

            string exeDir = HelperFunc.GetPath(Program.Productcode);

            m_strSessionPath = Path.Combine(exeDir, ConstNames.SESSIONS_ALL_DIR);

            // Escaping keeps characters such as ':' or '\' in the object name from producing an
            // invalid file name or an extra path level.
            string fileName = AD_Utils.EscapeString(managedObjectName,new string(Path.GetInvalidFileNameChars())) + ".xml";
            m_strSessionPath = Path.Combine(m_strSessionPath,fileName);

            if (File.Exists(m_strSessionPath)) {
                try {
                    string sessionsXmlString = XmlUtility.ReadFromFile(m_strSessionPath);
                    SessionCollection sessions = XmlUtility.XmlStr2Obj<SessionCollection>(sessionsXmlString);

                    // The loaded collection replaces the default only when it holds at least one
                    // session; otherwise the empty default stays.
                    if (sessions != null && sessions.Sessions.Count > 0)
                        m_Sessions = sessions;
                } catch {
                    Trace.TraceError(Resources.STR_SESSION_ERROR,m_strSessionPath);
                }
            }
        }


        /// <summary>
        /// Returns the underlying list rather than a copy, so callers' additions and removals are
        /// what Save writes.
        /// </summary>
        public List<Session> Sessions
        {
            get {
                return m_Sessions.Sessions;
            }
        }

        /// <summary>
        /// Saves session manager
        /// </summary>
        /// <returns>Returns true, if session manager was successfully save, false - otherwise</returns>
        public bool Save()
        {
            try {
                string dir = Path.GetDirectoryName(m_strSessionPath);
                //create a dir
                if (dir != null && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string strXml = XmlUtility.Obj2XmlStr(m_Sessions);

                // A false return from WriteToFile falls through to the trace below and yields
                // false, the same as an exception.
                if (XmlUtility.WriteToFile(strXml, m_strSessionPath))
                    return true;
            } catch (Exception ex) {
                Trace.TraceError(Resources.STR_SESSION_NOT_SAVE, ex);
            }

            Trace.TraceError(Resources.STR_SESSION_CANNOT_SAVE);
            return false;
        }
    }
}
