/*
 * Represents one session for the session interfaces: a plain holder of name, provider,
 * description, status, error text, generation time, parameter style and a provider object kept as
 * a string. The managed object type is fixed, and Equals compares the descriptive fields by value,
 * so a separately built session with the same values matches; SessionsNMC relies on this to find
 * sessions it is asked to delete.
 */
using System;
using sessioninterfaces;

namespace PENLib
{
    /// <summary>
    /// Class represents one session, including its name and so on.
    /// </summary>
    public class SessionNMC : System.IEquatable<SessionNMC>, IChangeReporterSession
    {
        /// <summary>
        /// Defaults used until a caller sets Provider or ParameterStyle.
        /// </summary>
        eSessionProvider m_enSessionProvider = eSessionProvider.espADCR;
        ProviderParameterStyle m_pstyle = ProviderParameterStyle.ppsCompCollectionLog;
        string m_strInnerObject;
        DateTime m_dtDateGenerated;
        string m_strDescription;
        string m_strErrorText;
        string m_strName;
        SessionStatus m_Status;

        public SessionNMC()
        {
        }
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        public eSessionProvider Provider
        {
            get
            {
                return m_enSessionProvider;
            }
            set
            {
                m_enSessionProvider = value;
            }
        }

        public string Description
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = value;
            }
        }

        public SessionStatus Status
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

        public string ErrorText
        {
            get
            {
                return m_strErrorText;
            }
            set
            {
                m_strErrorText = value;
            }
        }

        public string ManagedObjectType
        {
            get
            {
                // Fixed for every instance, so it never makes two sessions unequal in Equals.
                return "AD";
            }
        }

        public DateTime DateTimeGenerated
        {
            get
            {
                return m_dtDateGenerated;
            }
            set
            {
                m_dtDateGenerated = value;
            }
        }

        public ProviderParameterStyle ParameterStyle
        {
            get
            {
                return m_pstyle;
            }
            set
            {
                m_pstyle = value;
            }
        }

        public object ProviderInnerObject
        {
            get
            {
                return m_strInnerObject;
            }
            set
            {
                // Any object is stored in its string form; a null value throws
                // NullReferenceException from ToString.
                m_strInnerObject = value.ToString();
            }
        }

        /// <summary>
        /// ErrorText, ParameterStyle and ProviderInnerObject are not compared.
        /// List&lt;SessionNMC&gt; operations such as Remove call this method through the default
        /// equality comparer, because the type implements IEquatable&lt;SessionNMC&gt;.
        /// </summary>
        public bool Equals(SessionNMC other)
        {
            if (other == null) return false;
            // DateTime equality compares ticks only, ignoring Kind, and the string fields compare
            // by value, so two sessions built from the same stored entry match.
            if (other.DateTimeGenerated == this.DateTimeGenerated &&
                other.Description == this.Description &&
                other.Name == this.Name &&
                other.Provider == this.Provider &&
                other.Status == this.Status &&
                other.ManagedObjectType == this.ManagedObjectType)
                return true;

            return false;
        }
    }
}
