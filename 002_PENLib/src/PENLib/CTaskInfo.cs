/*
 * Holds the settings of one notification task (SMTP account, report templates, user filters by
 * account name, group and OU, who gets notified and at which expiration periods) and moves them to
 * and from an XML file through XmlUtility. StoreTaskInfo writes the whole object, and LoadTaskInfo
 * reads it back, falling back to GetDefault whenever the file is missing, empty or unreadable. The
 * SMTP password reaches the file only in encoded form: SmtpPass is excluded from XML, and
 * SmtpPassForStore encodes and decodes the same backing field. One flag is kept in the registry
 * instead of the file; it is read lazily per Profile and cached. ToString dumps most of the
 * settings as text for tracing.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using EllaVanLib;
using System.Collections;
using System.Xml.Serialization;
using System.Text;

namespace PENLib
{
    public class CTaskInfo : ISMTPSettings
    {
        /// <summary>
        /// The report column that holds the user's e-mail addresses.
        /// </summary>
        public const string USER_Email = "Email";
        /// <summary>
        /// Report columns that start with this prefix name a property of the user's parent container.
        /// </summary>
        public const string CUSTOM_PARENTPROP_PREFIX = "parent.";

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, so both fresh and
        /// deserialized objects start with empty lists and four-slot arrays; template slots start
        /// null and period slots start at zero.
        /// </summary>
        public CTaskInfo()
        {
            LstUsersWildcards = new ArrayList();
            LstAdminAddrs = new ArrayList();
            LstOUs = new ArrayList();
            LstGroups = new ArrayList();
            UserReportTemplates = new string[4];
            UserSmsReportTemplates = new string[4];
            NDayExpPeriodNotify = new int[4];
            NSmsDayExpPeriodNotify = new int[4];
            Credentials = new Credentials();
        }

        public string AdminReportTemplate;
        public string ManagerReportTemplate;
        public string Profile;
        public string profilenameforsessions;
        public bool SendSms;
        public String[] UserReportTemplates;
        public String[] UserSmsReportTemplates;
        public string AccountExpTemplate;
        string smtpUserFrom;
        bool smtpUseSsl;
        bool useSslImplicit;

        /// <summary>
        /// Cache for BNotifyManagersOnlyAboutAccounts; null means the registry has not yet yielded
        /// a usable value.
        /// </summary>
        private bool? notifyManagersOnlyAboutAccounts;

        public bool BCommercialControlsEnabled;
        public bool BFilterByAccountName;
        public bool TrackExpiringUsers;
        public bool BFilterByGroup;
        public bool BFilterByOU;
        public bool BIgnoreExpiredUsers;
        public bool BNotifyManagers;

        [XmlIgnore]
        public bool BNotifyManagersOnlyAboutAccounts
        {
            // Reads the registry only while the cache is null, passing Profile and the value name.
            // A stored "True" or "false" parses case-insensitively and is cached, so later gets
            // skip the registry. A missing or non-boolean value is traced, the getter returns
            // false, and the cache stays null, so the next get tries the registry again.
            get
            {
                if (!notifyManagersOnlyAboutAccounts.HasValue)
                {
                    bool parsed;

                    var value = HelperFunc.GetRegistryValue(Profile, "AppTracker_NotifyManagersByEmailsIfAccountsExpires");
                    if (bool.TryParse(value == null ? null : value.ToString(), out parsed))
                    {
                        notifyManagersOnlyAboutAccounts = parsed;
                    }
                    else
                    {
                        Trace.TraceError("Can't open key");
                    }
                }
                if (notifyManagersOnlyAboutAccounts == null)
                    return false;

                return notifyManagersOnlyAboutAccounts.Value;
            }
            // Updates the cache and writes through to the registry under the current Profile, so
            // Profile should be set before assigning.
            set
            {
                notifyManagersOnlyAboutAccounts = value;
                HelperFunc.SetRegistryValue(Profile, "AppTracker_NotifyManagersByEmailsIfAccountsExpires", value);
            }
        }

        public bool BUseAlterFromAddress;
        public string StrAlterFrom;
        public bool BIgnoreNextLogonChangePwdUsers;
        public bool BIgnorePwdNeveExpUsers;
        public bool BIgnoreUsersWithoutEmails;
        public bool BisOU;
        public bool BNotifyAdmins;
        public bool BNotifyUser;
        public bool BSmsSingleUsrExp;
        public bool BSingleUsrExp;
        public bool BSingleAccountExp;
        public bool BTaskScgeduled;

        #region SMTP section
        int smtpPort;
        bool smtpAuth;

        Credentials credentials;
        public Credentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        public bool SmtpAuth
        {
            get { return smtpAuth; }
            set { smtpAuth = value; }
        }
        
        //PEN-1397 Task file is storing SMTP account password in clear text
        [XmlIgnore]
        public string SmtpPass
        {
            get { return smtpPass; }
            set { smtpPass = value; }
        }

        string smtpPassOld;
        public string SmtpPassOld { get { return smtpPassOld; } set { smtpPassOld = value; } }

        /// <summary>
        /// This is the form XmlSerializer writes: the getter encodes smtpPass and the setter
        /// decodes it back into the same field SmtpPass uses. Loading a file therefore restores
        /// SmtpPass, while the file itself holds only the encoded text.
        /// </summary>
        public string SmtpPassForStore
        {
            get { return AD_Utils.EncodeString(smtpPass); }
            set { smtpPass = AD_Utils.DecodeString(value); }
        }

        public int SmtpPort
        {
            get { return smtpPort; }
            set { smtpPort = value; }
        }

        string smtpUserName;
        public string SmtpUserName
        {
            get { return smtpUserName; }
            set { smtpUserName = value; }
        }

        string smtpServer;
        public string SmtpServer
        {
            get { return smtpServer; }
            set { smtpServer = value; }
        }

        public string SmtpUserFrom
        {
            get { return smtpUserFrom; }
            set { smtpUserFrom = value; }
        }

        public bool SmtpUseSSL
        {
            get { return smtpUseSsl; }
            set { smtpUseSsl = value; }
        }

        string smtpPass;

        public bool UseSSLImplicit
        {
            get { return useSslImplicit; }
            set { useSslImplicit = value; }
        }
        #endregion

        public bool IsWorkOnlyWithFineGrandedPolicies;

        /// <summary>
        /// Declaring the item type lets XmlSerializer write and read these untyped ArrayLists as
        /// string lists. ToString casts every element to string, so any other item type would throw
        /// there.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(Type = typeof(string))]
        public ArrayList LstAdminAddrs;
        [System.Xml.Serialization.XmlArrayItem(Type = typeof(string))]
        public ArrayList LstGroups;

        [System.Xml.Serialization.XmlArrayItem(Type = typeof(string))]
        public ArrayList LstOUs;

        [System.Xml.Serialization.XmlArrayItem(Type = typeof(string))]
        public ArrayList LstUsersWildcards;
        #region "Period of Expiration"
        public int NDayExpPeriodAdmNotify;
        public int[] NDayExpPeriodNotify;
        public int[] NSmsDayExpPeriodNotify;
        public int nDayAccountExpPeriod;

        public int? NManMaxPwdAge;
        #endregion
        public string StrDomainName;

        public string StrPropertyForEmailAdress;
        public string StrProvider;

        /// <summary>
        /// Builds a starting configuration from the current machine and user. Example: domain
        /// "CORP" and user "admin" give StrDomainName "corp", SmtpServer "corp", SmtpUserFrom and
        /// the only admin address "admin@corp", wildcard "*", and OU entry "corp\*".
        /// </summary>
        public static CTaskInfo GetDefault()
        {
            var ret = new CTaskInfo();
            ret.LstUsersWildcards.Add(@"*");

            // Prefers the USERDOMAIN environment variable and uses Environment.UserDomainName only
            // when that variable is absent; the name is then lowercased.
            ret.StrDomainName = Environment.GetEnvironmentVariable("USERDOMAIN") ?? Environment.UserDomainName;

            if (!string.IsNullOrEmpty(ret.StrDomainName))
                ret.StrDomainName = ret.StrDomainName.ToLower();

            ret.SmtpServer = ret.StrDomainName;
            // With no domain name, the sender falls back to a fixed placeholder address instead of
            // user@domain.
            ret.SmtpUserFrom = string.IsNullOrEmpty(ret.StrDomainName) ? @"AD_task@mail.example" : string.Format(@"{0}@{1}", Environment.UserName, ret.StrDomainName);


            ret.LstAdminAddrs.Add(ret.SmtpUserFrom);
            // A null domain name concatenates as empty here, leaving just "\*".
            ret.LstOUs.Add(ret.StrDomainName + @"\*");
            // Add this computer to the wathing list. If machine doesn't joind to domain then this list will be empty  
            var machineSID = AD_Utils.GetGroupSID(ret.StrDomainName, Environment.MachineName + "$");
            // The machine account is looked up as the computer name plus "$"; its SID is added to
            // the group filter only when the lookup returns a non-empty value.
            if (!string.IsNullOrEmpty(machineSID))
                ret.LstGroups.Add(machineSID);
            return ret;
        }

        /// <summary>
        /// Serializes every XML-visible member. A false result from the write is traced, but any
        /// exception is swallowed, so callers get no sign of failure.
        /// </summary>
        public void StoreTaskInfo(string fileName)
        {
            try
            {
                if (!XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(this), fileName))
                    Trace.WriteLine("Can't store configuration file");
            }
            catch { }
        }

        /// <summary>
        /// Returns a default configuration in three cases: the file does not exist, deserialization
        /// yields null, or reading or parsing throws. Callers therefore always receive an object,
        /// but cannot tell a loaded task from a default one.
        /// </summary>
        public static CTaskInfo LoadTaskInfo(string fileName)
        {
            try
            {
                var ret =  File.Exists(fileName) ? XmlUtility.XmlStr2Obj<CTaskInfo>(XmlUtility.ReadFromFile(fileName)) : GetDefault();
                return ret ?? GetDefault();
            }
            catch
            {
                return GetDefault();
            }
        }

        /// <summary>
        /// Builds a readable dump, one setting per line, with list and array contents printed one
        /// item per line between brackets. Null template slots print as empty lines. The SMTP
        /// password fields are not included in the output.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(1024);
            sb.AppendLine("SMTP");
            sb.AppendLine(string.Format("TrackExpiringUsers: [{0}]", TrackExpiringUsers));
            sb.AppendLine(string.Format("AdminReportTemplate: [{0}]", AdminReportTemplate));
            sb.AppendLine(string.Format("ManagerReportTemplate: [{0}]", ManagerReportTemplate));
            sb.AppendLine(string.Format("AccountExpTemplate: [{0}]", AccountExpTemplate));
            sb.AppendLine(string.Format("Profile: [{0}]", Profile));
            sb.AppendLine(string.Format("SendSms: [{0}]", SendSms));
            sb.AppendLine("UserReportTemplates: [");
            foreach (var s in UserReportTemplates) sb.AppendLine(s);
            sb.AppendLine("];");
            sb.AppendLine("UserSmsReportTemplates: [");
            foreach (var s in UserSmsReportTemplates) sb.AppendLine(s);
            sb.AppendLine("];");
            sb.AppendLine(string.Format("SmtpUserFrom: [{0}]", SmtpUserFrom));
            sb.AppendLine(string.Format("SmtpUseSSL: [{0}]", SmtpUseSSL));
            sb.AppendLine(string.Format("UseSSLImplicit: [{0}]", UseSSLImplicit));
            sb.AppendLine(string.Format("BFilterByAccountName: [{0}]", BFilterByAccountName));
            sb.AppendLine(string.Format("BFilterByGroup: [{0}]", BFilterByGroup));
            sb.AppendLine(string.Format("BFilterByOU: [{0}]", BFilterByOU));
            sb.AppendLine(string.Format("BIgnoreExpiredUsers: [{0}]", BIgnoreExpiredUsers));
            sb.AppendLine(string.Format("BUseAlterFromAddress: [{0}]", BUseAlterFromAddress));
            sb.AppendLine(string.Format("StrAlterFrom: [{0}]", StrAlterFrom));
            sb.AppendLine(string.Format("BIgnoreNextLogonChangePwdUsers: [{0}]", BIgnoreNextLogonChangePwdUsers));
            sb.AppendLine(string.Format("BIgnorePwdNeveExpUsers: [{0}]", BIgnorePwdNeveExpUsers));
            sb.AppendLine(string.Format("BIgnoreUsersWithoutEmails: [{0}]", BIgnoreUsersWithoutEmails));
            sb.AppendLine(string.Format("BisOU: [{0}]", BisOU));

            sb.AppendLine(string.Format("BNotifyAdmins: [{0}]", BNotifyAdmins));
            sb.AppendLine(string.Format("BNotifyUser: [{0}]", BNotifyUser));
            sb.AppendLine(string.Format("BSmsSingleUsrExp: [{0}]", BSmsSingleUsrExp));
            sb.AppendLine(string.Format("BSingleUsrExp: [{0}]", BSingleUsrExp));
            sb.AppendLine(string.Format("BSingleAccountExp: [{0}]", BSingleAccountExp));
            sb.AppendLine(string.Format("BTaskScgeduled: [{0}]", BTaskScgeduled));
            sb.AppendLine("LstAdminAddrs: [");
            foreach (string s in LstAdminAddrs) sb.AppendLine(s);
            sb.AppendLine("];");
            sb.AppendLine("LstOUs: [");
            foreach (string s in LstOUs) sb.AppendLine(s);
            sb.AppendLine("];");
            sb.AppendLine("LstGroups: [");
            foreach (string s in LstGroups) sb.AppendLine(s);
            sb.AppendLine("];");
            // From here on, values are appended by string concatenation rather than string.Format;
            // a null field simply prints nothing after the bracket.
            sb.AppendLine("IsWorkOnlyWithFineGrandedPolicies: [" + IsWorkOnlyWithFineGrandedPolicies);
            sb.AppendLine("StrAlterFrom: [" + StrAlterFrom);
            sb.AppendLine("StrDomainName: [" + StrDomainName);
            sb.AppendLine("UseSSL: [" + SmtpUseSSL);
            sb.AppendLine("UseSSLImplicit: [" + UseSSLImplicit);
            sb.AppendLine("SmtpUserName: [" + SmtpUserName);
            sb.AppendLine("SmtpServer: [" + SmtpServer);
            sb.AppendLine("SmtpPort: [" + SmtpPort);
            sb.AppendLine("LstUsersWildcards: [");
            foreach (string s in LstUsersWildcards) sb.AppendLine(s);
            sb.AppendLine("];");
            sb.AppendLine("StrPropertyForEmailAdress: [" + StrPropertyForEmailAdress);
            sb.AppendLine("StrProvider: [" + StrProvider);
            sb.AppendLine("IsUseCSV: [" + IsUseCSV);
            return sb.ToString();
        }

        /// <summary>
        /// Declared after ToString but is a public field like the rest, so XmlSerializer stores and
        /// loads it along with the other settings.
        /// </summary>
        public bool IsUseCSV;
    }
}
