/*
 * Finds directory user accounts whose password or account is close to expiring and sorts them into
 * the lists that drive user, SMS, admin and manager notices. CollectUsers works out the maximum
 * password age and an LDAP filter, then runs DoQuery once for the whole domain or once per
 * selected OU, merging the per-OU results. DoQuery loads the exclude list and the attribute names
 * the report templates need, runs the search, and starts one worker thread per processor to pop
 * results from a shared stack; each result becomes an SUserInfo, gets a password age from the
 * domain, a password settings object or the computed expiry attribute, and is checked against the
 * task's day periods. The fields hold one run's state (task, target lists, caches, progress
 * counters), so a DoQuery run and its workers must finish before another starts on the same
 * instance, and shared lists, caches and counters are changed only under locks.
 */
using System;
using Microsoft.Win32;
using EllaVanLib;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using ActiveDs;
using System.Text.RegularExpressions;
using sessioninterfaces;
using System.Threading;

namespace PENLib
{
    public class CExpPassFinder
    {
        /// <summary>
        /// Seconds before the client-side search timeout; 60 unless the constructor reads another
        /// value, and applied to every searcher built here.
        /// </summary>
        public readonly int NSearchTimeout = 60;
        /// <summary>
        /// Appended to "sAmAccountType=" by GetAccountTypeFilter as the last AND clause of every
        /// user filter.
        /// </summary>
        public const string SsAmAccountType = "805306368";
        /// <summary>
        /// Optional progress display; every use checks it for null, and ReportProgress locks on it
        /// because workers report at the same time.
        /// </summary>
        public ProgressBarF Pbar;
        /// <summary>
        /// Maximum password age per escaped password settings object path, so each such object is
        /// read from the directory once; failed reads store maxPwdAge here as well.
        /// </summary>
        private readonly Dictionary<string, TimeSpan> pwdAgeCache = new Dictionary<string, TimeSpan>();
        /// <summary>
        /// Password age already chosen for an msDS-PSOApplied value collection, filled by GetPwdAge
        /// after it picks among the listed objects.
        /// </summary>
        private readonly Dictionary<ResultPropertyValueCollection, TimeSpan> psoPwdAgeCache = new Dictionary<ResultPropertyValueCollection, TimeSpan>();
        /// <summary>
        /// Message of the last failure in DoQuery or GetMaxPwdAge with the inner exception text
        /// appended; a later success does not clear it.
        /// </summary>
        public string SLastError = string.Empty;
        /// <summary>
        /// Target list for admin notices during a DoQuery run; workers add under a lock, and
        /// AddParentProperties later fills parent container data for its users.
        /// </summary>
        private ArrayList adminUsers;
        /// <summary>
        /// Attribute names to request; GetPropertiesToLoad builds it from the templates, then
        /// DoQuery replaces it with the de-duplicated list actually sent, which AddParentProperties
        /// also loads on parent containers.
        /// </summary>
        private List<string> propertiesToLoad;
        /// <summary>
        /// Set from outside through LclIsCanceled; workers stop taking results once it is true and
        /// DoQuery then returns false.
        /// </summary>
        private bool isCanceled;
        /// <summary>
        /// List receiving users due for e-mail or SMS notices in the current DoQuery run; when
        /// filtering by OU it points at a scratch list for one OU.
        /// </summary>
        private ArrayList notifyUsers;
        /// <summary>
        /// Caller's user list for the whole CollectUsers call; DoQuery does not rebind it, so each
        /// OU's scratch results can be appended to it.
        /// </summary>
        private ArrayList collectedUsers;
        /// <summary>
        /// Account-expiry users gathered over all OUs in one CollectUsers call.
        /// </summary>
        private List<SUserInfo> collectedAccountExpiresUsers;
        /// <summary>
        /// Receives users whose account, not password, expires soon in the current DoQuery run; it
        /// is the same object DoQuery hands back through its out parameter.
        /// </summary>
        private List<SUserInfo> accountExpiresUsers;
        /// <summary>
        /// Manager distinguished name to the users reported to that manager, rebuilt by every
        /// DoQuery call.
        /// </summary>
        private Hashtable managers; // <string, ArrayList>
        /// <summary>
        /// Users counted so far for the progress bar; it starts at the bar's current value and only
        /// advances while a bar is attached.
        /// </summary>
        private int processedCount;
        /// <summary>
        /// Number of users between progress bar redraws, at least 1.
        /// </summary>
        private int progressStep;
        /// <summary>
        /// Maximum password age for the run, from GetMaxPwdAge or the value passed to DoQuery; also
        /// what GetPwdAge falls back to when a settings object has no readable age.
        /// </summary>
        private TimeSpan maxPwdAge;
        /// <summary>
        /// Copy of maxPwdAge taken after the search; users with no applied settings object, or
        /// whose lookup fails, get this age.
        /// </summary>
        private TimeSpan domainPwdAge;
        /// <summary>
        /// Mail template file names for users; index 0 serves the single-threshold mode and higher
        /// indexes pair with the same indexes of the day-period arrays.
        /// </summary>
        private string[] userTemplates;
        /// <summary>
        /// Task settings shared by every worker; console runs overwrite its day periods per user,
        /// which is why EvaluateUser locks on it in that case.
        /// </summary>
        private CTaskInfo taskInfo;
        /// <summary>
        /// Lines from ExcludeList.txt; a search result whose path matches any of them is skipped.
        /// </summary>
        private readonly List<string> excludeWildcards = new List<string>();
        /// <summary>
        /// Results still to be evaluated, pushed by DoQuery and popped by the workers under a lock
        /// on the stack itself.
        /// </summary>
        private readonly Stack<SearchResult> pendingResults = new Stack<SearchResult>();
        /// <summary>
        /// Security identifiers of a group and of all groups it is nested in, keyed by the group's
        /// distinguished name and shared by the workers.
        /// </summary>
        private readonly Dictionary<string, List<string>> groupSidCache = new Dictionary<string, List<string>>();

        /// <summary>
        /// The timeout is read once here, so a changed registry value only applies to a new
        /// instance.
        /// </summary>
        public CExpPassFinder()
        {
            NSearchTimeout = GetSearchTimeout();
            Trace.TraceInformation("SearchTimeout in seconds: {0}", NSearchTimeout);
        }

        /// <summary>
        /// Read by the workers before each result and by DoQuery before and after they run; setting
        /// it makes the run end with false.
        /// </summary>
        public bool LclIsCanceled
        {
            get { return isCanceled; }
            set { isCanceled = value; }
        }

        /// <summary>
        /// Returns each name written between a '[' and the next ']', in order. For "Hi [givenName],
        /// due in [$NSP]" it finds '[' at 3 and ']' at 13, takes the 9 characters "givenName",
        /// carries on with ", due in [$NSP]" and adds "$NSP". An unclosed '[' or a text with no '['
        /// ends the scan, and an empty text gives an empty list.
        /// </summary>
        private static IEnumerable<string> ExtractBracketedNames(string text)
        {
            var names = new List<string>();

            while (true)
            {
                int mustStartStrIndex = text.IndexOf("[");
                if (mustStartStrIndex == -1)
                    break;
                int mustEndStrIndex = text.IndexOf("]");

                if (mustEndStrIndex != -1)
                {
                    names.Add(text.Substring(mustStartStrIndex + 1, mustEndStrIndex - mustStartStrIndex - 1));

                    // Cutting after the ']' lets the next IndexOf calls find the following pair
                    // from position 0.
                    text = text.Substring(mustEndStrIndex + 1);
                }
                else
                    break;
            }
            return names;
        }

        /// <summary>
        /// Fills the caller's lists with the users found for the task and returns whether a search
        /// succeeded. With OU filtering each OU gets its own searcher and DoQuery run into scratch
        /// lists, whose users are appended to the caller's lists while the manager tables are
        /// merged; the result is true if any OU's run returned true, and false when there are no
        /// OUs or no searcher could be built. Without OU filtering a single domain-wide DoQuery
        /// writes straight into the caller's lists. Exceptions are logged and rethrown.
        /// </summary>
        public bool CollectUsers(CTaskInfo tiInternal, ref ArrayList lstUsersPassInternal, ref ArrayList lstUsersForAdmPass, out Hashtable htManagers, out List<SUserInfo> usersWithAccountExpires)
        {
            htManagers = new Hashtable();
            taskInfo = tiInternal;
            // notifyUsers and collectedUsers start as the same caller list; DoQuery later rebinds
            // notifyUsers, so collectedUsers keeps the list the per-OU results are appended to.
            notifyUsers = lstUsersPassInternal;
            collectedUsers = lstUsersPassInternal;
            collectedAccountExpiresUsers = new List<SUserInfo>();
            usersWithAccountExpires = new List<SUserInfo>();

            try
            {
                // Done before the filter and searchers are built because GetMaxPwdAge may cut the
                // task's domain name at its first backslash, and everything bound afterwards reads
                // that name.
                maxPwdAge = GetMaxPwdAge(taskInfo);
                if (Program.TraceLevel > 5)
                {
                    Trace.WriteLine(string.Format("pwdAge in ticks: {0}", maxPwdAge.Ticks));
                }

                string sQuery = BuildUserFilter(taskInfo);

                // Manager to users table combined over all OUs; the table from each OU's DoQuery
                // is folded in here.
                var mergedManagers = new Hashtable();
                if (taskInfo.BFilterByOU)
                {
                    if (Program.TraceLevel > 5)
                    {
                        Trace.WriteLine("BFilterByOU");
                    }
                    bool returned = false;
                    foreach (string sOuName in taskInfo.LstOUs)
                    {
                        // ConvertOuToLdapPath throws FormatException for a name with fewer than
                        // two parts, which ends the whole call through the catch below.
                        var ouLdapPath = ConvertOuToLdapPath(sOuName); // from OU in short format to Active Directory Path

                        var ouSearcher = CreateOuSearcher(ouLdapPath, taskInfo);
                        if (Program.TraceLevel > 1)
                        {
                            Trace.WriteLine(string.Format("Check OU {0}", sOuName));
                        }
                        // A null searcher means construction failed and was logged; that OU is
                        // skipped and adds nothing.
                        if (ouSearcher != null)
                        {
                            ArrayList tempUsers = new ArrayList();
                            ArrayList tempUsersAdmin = new ArrayList();
                            if (Program.TraceLevel > 5)
                            {
                                Trace.WriteLine(
                                    string.Format(
                                        "Before DoQuery pwdAge: {0}, tiInternal={1}, lstTotal={2}, lstTotalForAdm={3}, templates= {4}",
                                        sQuery, ouSearcher, maxPwdAge, taskInfo, tempUsers, tempUsersAdmin, taskInfo.UserReportTemplates));
                            }
                            // The |= keeps true once any OU's query succeeded. DoQuery assigns
                            // fresh objects to htManagers and usersWithAccountExpires on each run,
                            // so they are consumed below before the next OU's run.
                            returned |= DoQuery(sQuery, ouSearcher, maxPwdAge, taskInfo, ref tempUsers, ref tempUsersAdmin, taskInfo.UserReportTemplates, out htManagers, out usersWithAccountExpires);
                            foreach (DictionaryEntry de in htManagers)
                            {
                                // Users already listed for a manager from an earlier OU are not
                                // added again; ArrayList.Contains decides this through Equals.
                                if (mergedManagers.ContainsKey(de.Key))
                                {
                                    var managerUsers = de.Value as ArrayList;
                                    if (managerUsers != null)
                                    {
                                        foreach (SUserInfo user in managerUsers)
                                        {
                                            if (!((ArrayList) mergedManagers[de.Key]).Contains(user))
                                            {
                                                ((ArrayList) mergedManagers[de.Key]).Add(user);
                                            }
                                        }
                                    }
                                }
                                else
                                    mergedManagers.Add(de.Key, de.Value);
                            }

                            // Appending keeps the caller's list objects and places this OU's users
                            // after those of earlier OUs.
                            if (collectedUsers != null)
                                collectedUsers.AddRange(tempUsers);
                            if (lstUsersForAdmPass != null)
                                lstUsersForAdmPass.AddRange(tempUsersAdmin);

                            if (collectedAccountExpiresUsers != null)
                                collectedAccountExpiresUsers.AddRange(usersWithAccountExpires);
                        }
                    }
                    // The out and ref parameters are switched from the last OU's objects to the
                    // combined ones before returning.
                    htManagers = mergedManagers;
                    lstUsersPassInternal = collectedUsers;
                    usersWithAccountExpires = collectedAccountExpiresUsers;

                    return returned;
                }
                if (Program.TraceLevel > 5)
                {
                    Trace.WriteLine("BFilterByOU = false");
                }
                var mySearcher = CreateDomainSearcher(taskInfo);
                // A failed bind or searcher construction ends the call with false and leaves the
                // out parameters empty.
                if ( mySearcher == null )
                {
                    return false;
                }
                if (Program.TraceLevel > 5)
                {
                    Trace.WriteLine(string.Format(
                        "Before DoQuery pwdAge: {0}, tiInternal={1}, lstTotal={2}, lstTotalForAdm={3}, templates= {4}",
                        sQuery, mySearcher, maxPwdAge, taskInfo, notifyUsers, lstUsersForAdmPass, taskInfo.UserReportTemplates));
                }
                // notifyUsers still refers to the caller's list here, so DoQuery's additions land
                // in it directly; the admin list is passed through the same way.
                return DoQuery(sQuery, mySearcher, maxPwdAge, taskInfo, ref notifyUsers, ref lstUsersForAdmPass, taskInfo.UserReportTemplates, out htManagers, out usersWithAccountExpires);
            }
            catch ( Exception ex )
            {
                Trace.TraceError( ex.ToString() );
                throw;
            }
        }

        /// <summary>
        /// Reads ExcludeList.txt beside the assembly into excludeWildcards once; an already filled
        /// list is kept for later DoQuery calls, while a file with no usable lines is read again on
        /// each call. Lines starting with ';' are comments and every other line, empty ones
        /// included, becomes a wildcard. If the file is missing, one is written with a single
        /// commented sample line, so nothing is excluded on that run.
        /// </summary>
        private void LoadExcludeList()
        {
            if (excludeWildcards.Count > 0)
                return;
            var pathToExcludeList = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ExcludeList.txt");

            if (File.Exists(pathToExcludeList))
            {
                using (var sr = new StreamReader(pathToExcludeList))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line != null)
                        {
                            Trace.WriteLine(line);
                            if (!line.StartsWith(";"))
                            {
                                excludeWildcards.Add(line);
                            }
                        }
                    }
                }
            }
            else
            {
                using (var sw = new StreamWriter(pathToExcludeList))
                {
                    sw.Write(";SampleLabel \\\\dc\\sysvol\\pengtest.local\\Policies\\{5E8B451D-B162-4AA9-8DD8-78E89AE97687}\r\n");
                }
            }
        }

        private DirectorySearcher CreateOuSearcher(string ouPath, CTaskInfo task)
        {
            try
            {
                string strDomainName = task.StrDomainName;

                if (strDomainName.Contains(@"\"))
                {
                    strDomainName = strDomainName.Substring(0, strDomainName.IndexOf(@"\"));
                }

                DirectoryEntry ds;
                if (task.BFilterByOU)
                {
                    ds = task.Credentials.UseCreds
                             ? new DirectoryEntry(string.Format("LDAP://{0}/{1}", strDomainName, ouPath), task.Credentials.Login, task.Credentials.Password, AuthenticationTypes.Secure)
                             : new DirectoryEntry(string.Format("LDAP://{0}/{1}", strDomainName, ouPath));
                }
                else
                {
                    ds = task.Credentials.UseCreds
                             ? new DirectoryEntry(string.Format("LDAP://{0}", ouPath), task.Credentials.Login, task.Credentials.Password, AuthenticationTypes.Secure)
                             : new DirectoryEntry(string.Format("LDAP://{0}", ouPath));
                }

                // A non-zero PageSize makes the search paged, so results past the server's size
                // limit still arrive; ClientTimeout bounds how long the client waits.
                var mySearcher = new DirectorySearcher(ds) { PageSize = 1000 };
                mySearcher.ClientTimeout = new TimeSpan(0, 0, NSearchTimeout);
                return mySearcher;
            }
            catch ( Exception ex )
            {
                Trace.TraceError( ex.ToString() );
                return null;
            }
        }

        private DirectorySearcher CreateDomainSearcher(CTaskInfo task)
        {
            try
            {
                string strFullDomainName = task.StrDomainName;
                string strDomainName = task.StrDomainName;

                if (strDomainName.Contains(@"\"))
                {
                    strDomainName = strDomainName.Substring(0, strDomainName.IndexOf(@"\"));
                }

                DirectoryEntry oLDAP;
                if (task.BFilterByOU)
                {
                    oLDAP = task.Credentials.UseCreds
                                ? new DirectoryEntry(string.Format("LDAP://{0}/{1}", strDomainName, strFullDomainName), task.Credentials.Login,
                                  task.Credentials.Password, AuthenticationTypes.Secure)
                                : new DirectoryEntry(string.Format("LDAP://{0}/{1}", strDomainName, strFullDomainName));
                }
                else
                {
                    oLDAP = task.Credentials.UseCreds
                                ? new DirectoryEntry(string.Format("LDAP://{0}", strFullDomainName), task.Credentials.Login, task.Credentials.Password,
                                  AuthenticationTypes.Secure)
                                : new DirectoryEntry(string.Format("LDAP://{0}", strFullDomainName));
                    // RefreshCache binds to the directory here, so an unreachable domain or
                    // rejected credentials fail inside this try and give null rather than failing
                    // later in FindAll.
                    oLDAP.RefreshCache();

                    if (task.BisOU)
                    {
                        foreach (DirectoryEntry de in oLDAP.Children)
                        {
                            // For a child named "OU=Sales" actualName is "Sales"; a name without
                            // "OU=" loses its first two characters, so "CN=Users" becomes
                            // "=Users".
                            var s = de.Name.Replace(@"CN\=", "OU=");
                            var actualName = s.Substring(s.IndexOf("OU=") + "OU=".Length);

                            // The profile name's part after its first '/' is compared, with "\/"
                            // turned into ",": "dom.local/Sales" gives "Sales", which matches that
                            // child in any case. Without a match the searcher stays on the domain
                            // root.
                            var subOUName = task.profilenameforsessions.Substring(task.profilenameforsessions.IndexOf('/') + 1);
                            subOUName = subOUName.Replace(@"\/", ",");
                            if (actualName.Equals(subOUName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                oLDAP = de;
                                break;
                            }
                        }
                    }
                }

                var mySearcher = new DirectorySearcher(oLDAP) { PageSize = 1000 };
                mySearcher.ClientTimeout = new TimeSpan(0, 0, NSearchTimeout);
                return mySearcher;
            }
            catch ( Exception ex )
            {
                Trace.TraceError( ex.ToString() );
                return null;
            }
        }

        /// <summary>
        /// Builds the LDAP filter from the task flags. Each option wraps the filter so far in one
        /// more AND with its own clause: mail present, then pwdLastSet not 0, then
        /// objectCategory=user, then pwdLastSet present, or msDS-UserPasswordExpiryTimeComputed
        /// present in fine-grained-only mode; the account-type clause and an outer pair of
        /// parentheses come last.
        /// </summary>
        private string BuildUserFilter(CTaskInfo task)
        {
            // Bit 2 in userAccountControl is ACCOUNTDISABLE, so disabled accounts are left out.
            // The finished filter ANDs this user filter with the normal-account sAMAccountType, so
            // only normal accounts match.
            string sFilter = "(!(UserAccountControl:1.2.840.113556.1.4.803:=2))";
            if (task.BIgnoreUsersWithoutEmails)
                sFilter = string.Format("(&{0}(mail=*))", sFilter);
            if (task.BIgnoreNextLogonChangePwdUsers)
                sFilter = string.Format("(&{0}(!(pwdLastSet=0)))", sFilter);
            sFilter = string.Format("(&{0}{1})", sFilter, "(objectCategory=user)");
            // Requiring the attribute that ResolvePwdAge reads in fine-grained-only mode means
            // users without it are never returned by the server.
            sFilter = string.Format(!task.IsWorkOnlyWithFineGrandedPolicies
                                        ? "(&{0}(pwdLastSet=*))"
                                        : "(&{0}(msDS-UserPasswordExpiryTimeComputed=*))",
                                    sFilter);
            sFilter = string.Format("(&({0})({1}))", sFilter, GetAccountTypeFilter());
            sFilter = string.Format("({0})", sFilter);
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("Filter = " + sFilter);
            }
            return sFilter;
        }

        /// <summary>
        /// Runs one search and evaluates every result in parallel, adding users to the given lists.
        /// It first resets the manager table and stores the arguments in fields the workers read,
        /// then assembles the attribute list: names in brackets in the first user template's
        /// subject and header, followed by every name from GetPropertiesToLoad except tokenGroups.
        /// Any failure or cancellation returns false with SLastError set; managersInternal is
        /// assigned in finally, so it holds the table on those paths too.
        /// </summary>
        public bool DoQuery(string strFilter, DirectorySearcher mySearcher, TimeSpan pwdAgeInternal, CTaskInfo tiInternal,
                            ref ArrayList lstUsersPassInternal, ref ArrayList admLstUsersPassInternal, string[] templateFilenameInternal, out Hashtable managersInternal,
                            out List<SUserInfo> usersWithAccountExpires)
        {
            // Loaded before the workers start, so they only ever read excludeWildcards.
            LoadExcludeList();
            // A new table per run; CollectUsers merges the tables of separate runs.
            managers = new Hashtable();
            maxPwdAge = pwdAgeInternal;
            taskInfo = tiInternal;
            userTemplates = templateFilenameInternal;
            adminUsers = admLstUsersPassInternal;
            notifyUsers = lstUsersPassInternal;
            ShowProcessingTitle();
            mySearcher.Filter = strFilter;

            propertiesToLoad = GetPropertiesToLoad();
            var attributesToLoad = new List<string>();
            try
            {
                // Only template 0 feeds the names requested up front; a missing template or any
                // other error here is logged and the search goes on with the remaining attributes.
                if (userTemplates.Length > 0)
                {
                    var mcr = new CustomMailReport(userTemplates[0], Program.MbFullVersion);
                    // An empty header or subject falls back to a resource text, whose bracketed
                    // names are then requested instead.
                    var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                    var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                    var bracketedNames = ExtractBracketedNames(rawSubject + rawHeader);

                    foreach (var name in bracketedNames)
                    {
                        if (!attributesToLoad.Contains(name))
                            attributesToLoad.Add(name);
                    }
                }
            }
            catch ( Exception ex )
            {
                Trace.TraceError("SetUpCustomAttributesTask: " + ex);
            }

            // The out list and accountExpiresUsers are one object, so users the workers add show
            // up in the caller's list.
            usersWithAccountExpires = new List<SUserInfo>();
            accountExpiresUsers = usersWithAccountExpires;

            foreach (string str in propertiesToLoad)
            {
                // tokenGroups is kept out of the search request; IsExcludedByGroup loads it per
                // user on the entry. Names already present are not added twice, which also removes
                // the repeats GetPropertiesToLoad appends.
                if (str != "tokenGroups" && !attributesToLoad.Contains(str)) { attributesToLoad.Add(str);}
            }
            // From here on propertiesToLoad is this final list, and AddParentProperties later
            // loads the same names on parent containers.
            propertiesToLoad = attributesToLoad;

            mySearcher.PropertiesToLoad.AddRange(attributesToLoad.ToArray());

            TraceTaskSettings(strFilter);

            SearchResultCollection mySearchResultColl = null;
            try
            {
                processedCount = 0;
                progressStep = 1;
                mySearchResultColl = mySearcher.FindAll();
                progressStep = InitProgress(mySearchResultColl);
                // Fixed before any worker starts; users with no applied settings object get this
                // age.
                domainPwdAge = maxPwdAge;
                TraceSearchSummary(mySearchResultColl);

                var workers = new List<Thread>(Environment.ProcessorCount);

                // Every result is pushed before a worker starts, so a worker that finds the stack
                // empty can stop for good; being a stack, results are taken last first.
                lock (pendingResults)
                {
                    foreach (SearchResult sr in mySearchResultColl)
                        pendingResults.Push(sr);
                }

                // A cancel during the search fails the run before any user is evaluated; the catch
                // below turns it into false with SLastError "LclIsCanceled".
                if (LclIsCanceled)
                    throw new ApplicationException("LclIsCanceled");

                Stopwatch stopWatch = new Stopwatch();
                if (Program.TraceLevel > 5)
                    stopWatch.Start();

                // One thread per processor, each draining the shared stack until it is empty or
                // the run is cancelled.
                for (int i = 0; i < Environment.ProcessorCount; i++)
                {
                    workers.Add(new Thread(ProcessResultsWorker));
                    workers[i].Start();
                }

                // Join waits for every worker, so the lists and manager table are complete and the
                // search results unused by other threads before parent properties are loaded and
                // the collection is disposed in finally.
                foreach (Thread thr in workers)
                    thr.Join();

                // A cancel during processing also returns false, while the lists keep the users
                // already added.
                if (LclIsCanceled)
                    throw new ApplicationException("LclIsCanceled");

                if (Program.TraceLevel > 5)
                {
                    stopWatch.Stop();
                    Trace.TraceInformation("Handling LDAP query result takes {0}.", stopWatch.Elapsed);
                }

                // Parent container attributes are loaded for admin-list users only, after all
                // workers finished adding to that list.
                AddParentProperties(adminUsers, propertiesToLoad.ToArray());

                return true;
            }
            catch ( Exception ex )
            {
                Trace.TraceError("Error:{0}", ex);
                SLastError = ex.Message + Convert.ToString(ex.InnerException);
                return false;
            }
            finally
            {
                // Assigned in finally so the out parameter is set on the failure paths as well.
                managersInternal = managers;
                // Disposal happens only after the workers were joined, since they read these
                // results.
                if (mySearchResultColl != null)
                    mySearchResultColl.Dispose();
            }
        }

        /// <summary>
        /// The Count check runs without the lock, so two workers may both see one last item;
        /// ProcessNextResult checks again under the lock and does nothing when the stack is already
        /// empty.
        /// </summary>
        private void ProcessResultsWorker()
        {
            while (pendingResults.Count > 0)
            {
                if (LclIsCanceled)
                {
                    return;
                }
                ProcessNextResult();
            }
        }

        /// <summary>
        /// Pops one result under the lock and evaluates it outside the lock so the workers run in
        /// parallel.
        /// </summary>
        private void ProcessNextResult()
        {
            SearchResult currentSearchResult = null;

            lock (pendingResults)
            {
                if (pendingResults.Count > 0)
                    currentSearchResult = pendingResults.Pop();
            }

            if (currentSearchResult != null)
                ProcessSearchResult(currentSearchResult);
        }

        /// <summary>
        /// Evaluates one user: path exclusions first, then progress, reading the attributes,
        /// settling password age and SID, and last the notification checks. ReadUserInfo and
        /// ResolvePwdAge return true for a user to skip. Exceptions are logged and swallowed, so
        /// one bad entry does not stop the worker.
        /// </summary>
        private void ProcessSearchResult(SearchResult searchResult)
        {
            foreach (var excludeVal in excludeWildcards)
            {
                // A result whose ADsPath matches an exclude wildcard is dropped before any
                // attribute is read or progress is counted.
                if (EllaVanLib.AD_Utils.IsInWildcards((searchResult.Path), excludeVal))
                {
                    if (Program.TraceLevel > 5)
                        Trace.WriteLine(string.Format("The item '{0}' has been excluded using wildcard '{1}'", searchResult.Path, excludeVal));
                    return;
                }
            }

            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                ReportProgress();
                LogElapsed(stopWatch, "t: {0}");

                LogElapsed(stopWatch, "CopyUserInfo: {0}");

                SUserInfo data;
                if (ReadUserInfo(searchResult, searchResult, out data))
                    return;

                LogElapsed(stopWatch, "GetUserInfo: {0}");
                if (ResolvePwdAge(searchResult, data))
                    return;

                LogElapsed(stopWatch, "GetFineGrainedPolicy: {0}");
                ReadUserSid(searchResult, data);

                LogElapsed(stopWatch, "GetUserSID: {0}");
                TraceUserIdentity(searchResult, data);

                LogElapsed(stopWatch, "CopyExtensibleProperties: {0}");
                // Console runs set the task's periods to each user's own days left, so those
                // evaluations run one at a time.
                if (Program.IsConsoleRun)
                {
                    lock (taskInfo)
                        EvaluateUser(searchResult, data);
                }
                else
                    EvaluateUser(searchResult, data);

                LogElapsed(stopWatch, "End SearchResultElaborate: {0}");

            }
            catch (Exception ex)
            {
                Trace.TraceError("ProcessSearchResult Exception: " + ex);
            }
        }

        /// <summary>
        /// Traces the time since the previous call under the given label and restarts the watch, so
        /// each label reports the span before it; output needs a trace level above 6, while the
        /// timing always runs.
        /// </summary>
        private void LogElapsed(Stopwatch stopWatch, string label)
        {
            stopWatch.Stop();
            if (Program.TraceLevel > 6)
                Trace.TraceInformation(label + stopWatch.Elapsed);

            stopWatch.Reset();
            stopWatch.Start();
        }

        /// <summary>
        /// Decides which lists one user goes into. The notice time is the sooner of password and,
        /// when tracked, account expiry, in whole days, with negative days raised to 0. E-mail
        /// notices use one threshold (template 0, period[0] at or above the days) or exact day
        /// matches for templates 1 and up; admin and SMS notices follow, and the user lands in
        /// notifyUsers at most once. Unless skipped at the start, the user is finally offered to
        /// AddToManagers, disabled accounts included.
        /// </summary>
        private void EvaluateUser(SearchResult searchResult, SUserInfo user)
        {
            if ( Program.IsConsoleRun )
            {
                // In console runs the days left are computed first and copied into all of the
                // task's periods, so for a user with zero or more days left every period check
                // below passes.
                TimeSpan ts = GetTimeToExpiration(user, searchResult, user.pwdAge, out user.accountExpires);
                if ( !user.BPwdNeverExpires )
                {
                    GetTimeToPwdExpiration(user.NPwdLastSet, user.pwdAge);
                }
                user.NDaysToExp = ts.Days;
                SetPeriodsToDaysLeft(user);
            }
            // Users with the never-expires flag are dropped here when the task ignores them;
            // ResolvePwdAge may have set that flag. Users leaving here are not passed to
            // AddToManagers.
            if (!IsPwdExpirationRelevant(user))
            {
                if ( Program.TraceLevel > 0 )
                {
                    Trace.TraceInformation("Skip User: ");
                }
                return;
            }

            bool secondNotify = false;

            if (IsAccountEnabled(user))
            {
                TraceUserPwdInfo(user);
                TimeSpan ts = GetTimeToExpiration(user, searchResult, user.pwdAge, out user.accountExpires);
                // The password-only time is kept apart for the admin list, which reports password
                // days unless account expiry is tracked.
                TimeSpan pTimeSpanForMail = user.BPwdNeverExpires ? new TimeSpan(0, 0, 0, 0) : GetTimeToPwdExpiration(user.NPwdLastSet, user.pwdAge);

                // Days truncates toward zero: 2 days 23 hours gives 2, and minus 10 hours gives 0.
                user.NDaysToExp = ts.Days;

                // Decided from the untruncated time before clamping, so an expired user is allowed
                // only if expired users are not ignored or the never-expires flag is set.
                bool isNotificationAllowed = IsNotificationAllowed(user, taskInfo, ts);
                // Negative days become 0, so an allowed expired user meets every "period at or
                // above days" check whose period is 0 or more.
                ClampDaysToExp(user);
                if ( userTemplates != null && (taskInfo.BNotifyUser || taskInfo.BSingleAccountExp) && notifyUsers != null )
                {
                    if ( ( taskInfo.BSingleUsrExp || taskInfo.BSingleAccountExp ) )
                    {
                        // Single-threshold password notice: template 0 with period[0] means
                        // "notify when this many days or fewer remain", so a period of 14 covers
                        // every user with 0 to 14 days. Users whose account expires first are left
                        // to the account branch below.
                        if (taskInfo.BSingleUsrExp && taskInfo.BNotifyUser && !user.accountExpires)
                        {
                            if ( isNotificationAllowed && taskInfo.NDayExpPeriodNotify[0] >=  user.NDaysToExp)
                            {
                                // With account-name filtering on, only names matching one of the
                                // task's wildcards go on; the rest are traced and skipped.
                                if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                                {
                                    if ( Program.TraceLevel > 0 )
                                    {
                                        Trace.TraceInformation("\tUser Skiped");
                                    }
                                }
                                else
                                {
                                    var mcr = new CustomMailReport(userTemplates[0], Program.MbFullVersion);
                                    var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                    var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                    var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                    // Only the names bracketed in template 0's subject and header
                                    // are copied into the user's report properties.
                                    FillReportProperties(strList, ref user, searchResult);
                                    lock (notifyUsers)
                                    {
                                        notifyUsers.Add(user);
                                    }
                                    // Marks the user as already in notifyUsers so the SMS branches
                                    // below don't add it again.
                                    secondNotify = true;
                                }
                            }
                            else
                            {
                                if (Program.TraceLevel > 0)
                                {
                                    Trace.TraceInformation(string.Format("Skip User: Due to the event that period in task is different from the one for user",
                                                                         user.NDaysToExp, user.NPwdLastSet, user.pwdAge.Days));
                                }
                            }
                        }
                        // Account-expiry notice: uses its own period and template and fills
                        // accountExpiresUsers, a list apart from notifyUsers, so secondNotify
                        // stays unchanged.
                        if (taskInfo.BSingleAccountExp && user.accountExpires)
                        {
                            if ( isNotificationAllowed && taskInfo.nDayAccountExpPeriod >=  user.NDaysToExp)
                            {
                                if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                                {
                                    if ( Program.TraceLevel > 0 )
                                    {
                                        Trace.TraceInformation("\tUser Skiped");
                                    }
                                }
                                else
                                {
                                    var mcr = new CustomMailReport(taskInfo.AccountExpTemplate, Program.MbFullVersion);
                                    var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                    var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                    var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                    FillReportProperties(strList, ref user, searchResult);
                                    lock (accountExpiresUsers)
                                    {
                                        accountExpiresUsers.Add(user);
                                    }
                                }
                            }
                            else
                            {
                                if (Program.TraceLevel > 0)
                                {
                                    Trace.TraceInformation(string.Format("Skip User: Due to the event that period in task is different from the one for user",
                                                                         user.NDaysToExp, user.NPwdLastSet, user.pwdAge.Days));
                                }
                            }
                        }
                    }
                    // Multi-template mode: template i, from 1 up, is chosen only when period[i]
                    // equals the days left, so periods {_, 7, 3, 1} pick template 2 for a user
                    // with 3 days and none for 5 days. NDayExpPeriodNotify needs at least as many
                    // entries as there are templates, else the index error ends this user's
                    // evaluation through the catch in ProcessSearchResult.
                    if (!taskInfo.BSingleUsrExp)
                    {
                        for (int i = 1; i < userTemplates.Length; i++)
                        {
                            if ( isNotificationAllowed && taskInfo.NDayExpPeriodNotify[i] ==  user.NDaysToExp)
                            {
                                var mcr = new CustomMailReport(userTemplates[i], Program.MbFullVersion);
                                var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                                {
                                    if ( Program.TraceLevel > 0 )
                                    {
                                        Trace.TraceInformation("\tUser Skiped");
                                    }
                                }
                                else
                                {
                                    FillReportProperties(strList, ref user, searchResult);
                                    Trace.TraceInformation("Add " + user.SAmAccountName + " for notification on " +
                                                           taskInfo.NDayExpPeriodNotify[i] + " days before expiration");
                                    if (secondNotify) break;
                                    lock (notifyUsers)
                                    {
                                        notifyUsers.Add(user);
                                    }
                                    secondNotify = true;
                                    // Stops at the first matching template, so the user is filled
                                    // and added once.
                                    break;
                                }
                            }
                            else
                            {
                                if (Program.TraceLevel > 0)
                                {
                                    Trace.TraceInformation("Skip User: Due to the event that period in task {0} is different from the one for user {1} or difference for period in template #{2}",
                                                           user.NDaysToExp, user.NPwdLastSet, i);
                                }
                            }
                        }
                    }
                }
                // Admin list: every allowed user with days at or below the admin period, filtered
                // by account name like the user notices.
                if (( isNotificationAllowed && taskInfo.NDayExpPeriodAdmNotify >=  user.NDaysToExp ) && adminUsers != null)
                {
                    if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                    {
                        if ( Program.TraceLevel > 0 )
                        {
                            Trace.TraceInformation("\tUser Skiped");
                        }
                    }
                    else
                    {
                        Trace.TraceInformation("Added user for admin notification: " + user.SAmAccountName);
                        // Unless account expiry is tracked, the admin entry reports password days
                        // (clamped) and not account expiry. The same object may already sit in
                        // notifyUsers, and that entry sees the changed days too.
                        if ( !taskInfo.TrackExpiringUsers )
                        {
                            user.NDaysToExp = pTimeSpanForMail.Days;
                            ClampDaysToExp(user);
                            user.accountExpires = false;
                        }
                        lock (adminUsers)
                        {
                            adminUsers.Add(user);
                        }
                    }
                }
                else
                {
                    if (Program.TraceLevel > 0)
                    {
                        Trace.TraceInformation(string.Format("Skip User: Due to the event that period in task {0} is different from the one for user {1}, pwdAge = {2}",
                                                             user.NDaysToExp, user.NPwdLastSet, user.pwdAge.Days));
                    }
                }
                // SMS notices need the full version and share notifyUsers, adding the user only if
                // no e-mail branch already did.
                if (taskInfo.SendSms && Program.MbFullVersion && userTemplates != null && notifyUsers != null)
                {
                    // Single-threshold SMS works like the e-mail case with the SMS periods; report
                    // fields come from SMS template 0, or from user template 0 when there are no
                    // SMS templates.
                    if (taskInfo.BSmsSingleUsrExp)
                    {
                        if ( isNotificationAllowed && taskInfo.NSmsDayExpPeriodNotify[0] >=  user.NDaysToExp)
                        {
                            if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                            {
                                if ( Program.TraceLevel > 0 )
                                {
                                    Trace.TraceInformation("\tUser Skipped");
                                }
                            }
                            else
                            {
                                if (taskInfo.UserSmsReportTemplates != null && taskInfo.UserSmsReportTemplates.Length > 0)
                                {
                                    var mcr = new CustomMailReport(taskInfo.UserSmsReportTemplates[0], Program.MbFullVersion);
                                    var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                    var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                    var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                    FillReportProperties(strList, ref user, searchResult);
                                    // secondNotify is not set here because no later branch adds to
                                    // notifyUsers.
                                    if (!secondNotify)
                                    {
                                        lock (notifyUsers)
                                        {
                                            notifyUsers.Add(user);
                                        }
                                    }
                                }
                                else
                                {
                                    var mcr = new CustomMailReport(userTemplates[0], Program.MbFullVersion);
                                    var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                    var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                    var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                    FillReportProperties(strList, ref user, searchResult);
                                    if (!secondNotify)
                                    {
                                        lock (notifyUsers)
                                        {
                                            notifyUsers.Add(user);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Program.TraceLevel > 0)
                            {
                                Trace.TraceInformation(string.Format("Skip User: Due to the event that period in task {0} is different from the one for user {1} or difference for period in sms-template #{2}",
                                                                     user.NDaysToExp, user.NPwdLastSet, user.pwdAge.Days));
                            }
                        }
                    }
                    else if (taskInfo.UserSmsReportTemplates != null && taskInfo.UserSmsReportTemplates.Length > 0)
                    {
                        // Exact-day SMS matching over the SMS templates from index 1; unlike the
                        // e-mail loop there is no break, so every matching template fills report
                        // fields while the user is added once.
                        for (int i = 1; i < taskInfo.UserSmsReportTemplates.Length; i++)
                        {
                            if ( isNotificationAllowed && taskInfo.NSmsDayExpPeriodNotify[i] ==  user.NDaysToExp)
                            {
                                var mcr = new CustomMailReport(taskInfo.UserSmsReportTemplates[i], Program.MbFullVersion);
                                var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                                {
                                    if ( Program.TraceLevel > 0 )
                                    {
                                        Trace.TraceInformation("\tUser Skipped");
                                    }
                                }
                                else
                                {
                                    FillReportProperties(strList, ref user, searchResult);
                                    Trace.TraceInformation("Add " + user.SAmAccountName + " for notification on " +
                                                           taskInfo.NSmsDayExpPeriodNotify[i] + " days before expiration");
                                    if (!secondNotify)
                                    {
                                        lock (notifyUsers)
                                        {
                                            notifyUsers.Add(user);
                                        }
                                        secondNotify = true;
                                    }
                                }
                            }
                            else
                            {
                                if (Program.TraceLevel > 0)
                                {
                                    Trace.TraceInformation("Skip User: Due to the event that period in task {0} is different from the one for user {1} or difference for period in sms-template #{2}",
                                                           user.NDaysToExp, user.NPwdLastSet, i);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without SMS templates the user templates are walked, still compared with
                        // the SMS periods.
                        for (int i = 1; i < userTemplates.Length; i++)
                        {
                            if ( isNotificationAllowed && taskInfo.NSmsDayExpPeriodNotify[i] ==  user.NDaysToExp)
                            {
                                var mcr = new CustomMailReport(userTemplates[i], Program.MbFullVersion);
                                var rawHeader = string.IsNullOrEmpty(mcr.Header) ? Resources2.GetResourceString34() : mcr.Header;
                                var rawSubject = string.IsNullOrEmpty(mcr.Subject) ? Resources2.GetResourceString34() : mcr.Subject;
                                var strList = ExtractBracketedNames(rawSubject + rawHeader);
                                if (taskInfo.BFilterByAccountName && !MatchesAnyWildcard(user.SAmAccountName, taskInfo.LstUsersWildcards))
                                {
                                    if ( Program.TraceLevel > 0 )
                                    {
                                        Trace.TraceInformation("\tUser Skipped");
                                    }
                                }
                                else
                                {
                                    FillReportProperties(strList, ref user, searchResult);
                                    Trace.TraceInformation("Add " + user.SAmAccountName + " for notification on " +
                                                           taskInfo.NSmsDayExpPeriodNotify[i] + " days before expiration");
                                    if (!secondNotify)
                                    {
                                        lock (notifyUsers)
                                        {
                                            notifyUsers.Add(user);
                                        }
                                        secondNotify = true;
                                    }
                                }
                            }
                            else
                            {
                                if (Program.TraceLevel > 0)
                                {
                                    Trace.TraceInformation("Skip User: Due to the event that period in task {0} is different from the one for user {1} or difference for period in sms-template #{2}",
                                                           user.NDaysToExp, user.NPwdLastSet, i);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if ( Program.TraceLevel > 0 )
                {
                    Trace.TraceInformation("Skip User: Due to exclusion settings");
                }
            }
            // Runs for enabled and disabled accounts alike, using the days as possibly reset by
            // the admin branch.
            AddToManagers(user, searchResult);
        }

        /// <summary>
        /// Overwrites the shared task's account, admin, e-mail and SMS periods with this user's
        /// days, four entries per array. The caller runs this under the lock on taskInfo, as every
        /// console-run evaluation does, so no other evaluation reads another user's periods.
        /// </summary>
        private void SetPeriodsToDaysLeft(SUserInfo user)
        {
            taskInfo.nDayAccountExpPeriod = user.NDaysToExp;
            taskInfo.NDayExpPeriodAdmNotify = user.NDaysToExp;
            taskInfo.NDayExpPeriodNotify = new int[]
                                         {
                                             user.NDaysToExp, user.NDaysToExp, user.NDaysToExp,
                                             user.NDaysToExp
                                         };
            taskInfo.NSmsDayExpPeriodNotify = new int[]
                                         {
                                             user.NDaysToExp, user.NDaysToExp, user.NDaysToExp,
                                             user.NDaysToExp
                                         };
        }

        /// <summary>
        /// Maps negative days, meaning already expired, to 0: -5 becomes 0.
        /// </summary>
        private void ClampDaysToExp(SUserInfo user)
        {
            if (user.NDaysToExp < 0)
                user.NDaysToExp = 0;
        }

        /// <summary>
        /// A time not yet passed is always allowed. For a negative time, such as a password expired
        /// 3 days ago, the user is allowed unless the task ignores expired users, and allowed
        /// anyway when the never-expires flag is in NFlags.
        /// </summary>
        private bool IsNotificationAllowed(SUserInfo user, CTaskInfo task, TimeSpan timeToExpiration)
        {
            if (timeToExpiration.Ticks < 0)
                return !task.BIgnoreExpiredUsers || Convert.ToBoolean(user.NFlags & (int)AdObjectFlags.UfDontExpirePasswd);
            return true;
        }

        private void TraceUserPwdInfo(SUserInfo user)
        {
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("pwdLastSet: " + user.NPwdLastSet);
                Trace.WriteLine("   pwdAge:" + user.pwdAge);
            }
        }

        /// <summary>
        /// False only for a user with the never-expires flag when the task ignores such users.
        /// </summary>
        private bool IsPwdExpirationRelevant(SUserInfo user)
        {
            if (Convert.ToBoolean(user.NFlags & (int)AdObjectFlags.UfDontExpirePasswd))
            {
                return !taskInfo.BIgnorePwdNeveExpUsers;
            }
            return true;
        }

        /// <summary>
        /// True unless the disable bit is set; NFlags is 0 when userAccountControl was absent,
        /// which counts as enabled.
        /// </summary>
        private bool IsAccountEnabled(SUserInfo user)
        {
            return !Convert.ToBoolean(user.NFlags & (int)AdObjectFlags.UfAccountdisable);
        }

        /// <summary>
        /// Adds the user under its first manager DN when manager notices are on and the days are at
        /// or below the admin period. Workers share the table, so lookup and insert sit in one
        /// lock; otherwise two threads could both create a key and Hashtable.Add would throw.
        /// </summary>
        private void AddToManagers(SUserInfo user, SearchResult searchResult)
        {
            if (taskInfo.BNotifyManagers && user.NDaysToExp <= taskInfo.NDayExpPeriodAdmNotify && searchResult.Properties.Contains("manager"))
            {
                string strManagerDN = (string) searchResult.Properties["manager"][0];
                lock (managers)
                {
                    if (!managers.Contains(strManagerDN))
                    {
                        managers.Add(strManagerDN, new ArrayList());
                    }
                    ((ArrayList)managers[strManagerDN]).Add(user);
                }
            }
        }

        private void TraceUserIdentity(SearchResult searchResult, SUserInfo user)
        {
            if ( Program.TraceLevel > 1 )
            {
                Trace.TraceInformation("Sam Account Name: {0}", user.SAmAccountName);
                Trace.TraceInformation(searchResult.Path);
                Trace.TraceInformation(user.SID);
            }
        }

        /// <summary>
        /// Turns the binary objectSid into its S-1-... string form. If that fails, as when the
        /// attribute is missing, the user gets a placeholder with a random part so two such users
        /// never share one SID.
        /// </summary>
        private void ReadUserSid(SearchResult searchResult, SUserInfo user)
        {
            try
            {
                var objSID = new SecurityIdentifier((byte[])searchResult.Properties["objectSid"][0], 0);
                user.SID = objSID.ToString();
            }
            catch
            {
                user.SID = "UnknownSID[" + Path.GetRandomFileName() + "]";
            }
        }

        /// <summary>
        /// Sets user.pwdAge and returns true when the user should be skipped. Never-expires users
        /// get TimeSpan.MinValue. In fine-grained-only mode the age comes from
        /// msDS-UserPasswordExpiryTimeComputed, and lacking it skips the user. Otherwise the
        /// applied settings object, or the domain age when none applies, gives a first value that
        /// the computed attribute overrides when present. A TimeSpan.MinValue age adds the
        /// never-expires flag to NFlags, and such users are skipped when the task ignores them.
        /// </summary>
        private bool ResolvePwdAge(SearchResult searchResult, SUserInfo user)
        {
            if (user.BPwdNeverExpires)
            {
                user.pwdAge = TimeSpan.MinValue;
                return taskInfo.BIgnorePwdNeveExpUsers;
            }

            if (taskInfo.IsWorkOnlyWithFineGrandedPolicies)
            {
                if (Program.TraceLevel > 5)
                    Trace.WriteLine("IsWorkOnlyWithFineGranedPolicies");
                try
                {
                    if (searchResult.Properties.Contains("msDS-UserPasswordExpiryTimeComputed"))
                    {
                        var userPasswordExpiryTimeComputed =
                            Convert.ToInt64(searchResult.Properties["msDS-UserPasswordExpiryTimeComputed"][0]);
                        // The computed expiry time is a file time, so the age is its distance from
                        // pwdLastSet; Int64.MaxValue means the password never expires.
                        user.pwdAge = userPasswordExpiryTimeComputed == Int64.MaxValue ? TimeSpan.MinValue : new TimeSpan(userPasswordExpiryTimeComputed - user.NPwdLastSet);
                        if (user.pwdAge == TimeSpan.MinValue)
                        {
                            user.NFlags = user.NFlags | (int)AdObjectFlags.UfDontExpirePasswd;
                            Trace.WriteLine("Works fine but user has NeverExpires = true");
                            if (taskInfo.BIgnorePwdNeveExpUsers)
                                return true;
                        }
                        if (Program.TraceLevel > 5)
                        {
                            Trace.WriteLine("   pwdAge:" + user.pwdAge);
                        }
                    }
                    else
                    {
                        if ( Program.TraceLevel > 5 )
                            Trace.WriteLine( "!msDS-UserPasswordExpiryTimeComputed" );
                        return true;
                    }
                }
                catch ( Exception ex )
                {
                    // A read or conversion failure keeps the user, with pwdAge left at its earlier
                    // value.
                    TraceException(ex);
                    return false;
                }
            }
            else
            {
                if ( Program.TraceLevel > 5 ) Trace.WriteLine( "!IsWorkOnlyWithFineGranedPolicies" );
                if (searchResult.Properties.Contains("msDS-PSOApplied"))
                {
                    try
                    {
                        // GetPwdAge throws when the settings object cannot be read, having cached
                        // maxPwdAge for that path first.
                        user.pwdAge = GetPwdAge(searchResult.Properties["msDS-PSOApplied"]);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Get Pwd age info using GetPssoObject fails: " + e);
                        // As with a failed lookup in GetPwdAge, the domain maximum age stands in.
                        user.pwdAge = domainPwdAge;
                    }
                    if (user.pwdAge == TimeSpan.MinValue)
                    {
                        user.NFlags = user.NFlags | (int)AdObjectFlags.UfDontExpirePasswd;
                        Trace.WriteLine("Works fine but user has NeverExpires = true");
                        if (taskInfo.BIgnorePwdNeveExpUsers)
                            return true;
                    }
                }
                else
                {
                    user.pwdAge = domainPwdAge;
                }

                if ( Program.TraceLevel > 5 )
                {
                    Trace.WriteLine( "   msds-pssoapplied:" + searchResult.Properties.Contains( "msDS-PSOApplied" ) );
                    Trace.WriteLine( "   pwdAge:" + user.pwdAge );
                }
                try
                {
                    if (searchResult.Properties.Contains("msDS-UserPasswordExpiryTimeComputed"))
                    {
                        if ( Program.TraceLevel > 5 )
                        {
                            Trace.WriteLine("Try to get user password age with property msDS-UserPasswordExpiryTimeComputed specified for user");
                        }
                        var userPasswordExpiryTimeComputed =
                            Convert.ToInt64(searchResult.Properties["msDS-UserPasswordExpiryTimeComputed"][0]);
                        // The computed attribute takes precedence over the settings-object or
                        // domain value set above: an expiry 42 days after pwdLastSet gives 42
                        // days.
                        user.pwdAge = userPasswordExpiryTimeComputed == Int64.MaxValue ? TimeSpan.MinValue : new TimeSpan(userPasswordExpiryTimeComputed - user.NPwdLastSet);
                        if (user.pwdAge == TimeSpan.MinValue)
                        {
                            user.NFlags = user.NFlags | (int)AdObjectFlags.UfDontExpirePasswd;
                            Trace.WriteLine("Works fine but user has NeverExpires = true");
                            if (taskInfo.BIgnorePwdNeveExpUsers)
                                return true;
                        }
                        if ( Program.TraceLevel > 5 )
                        {
                            Trace.WriteLine("msDS-UserPasswordExpiryTimeComputed: " + searchResult.Properties.Contains("msDS-UserPasswordExpiryTimeComputed"));
                            Trace.WriteLine("   pwdAge:" + user.pwdAge );
                        }
                    }
                }
                catch ( Exception ex )
                {
                    // Errors here are only traced; the age from the settings object or domain
                    // stays.
                    TraceException( ex );
                }
            }
            return false;
        }

        /// <summary>
        /// Fills a new SUserInfo in a fixed order and returns true when the user is to be skipped.
        /// ProcessSearchResult passes the same result for both parameters. The never-expires test
        /// reads userAccountControl without a presence check, so a result lacking it throws to the
        /// caller's catch.
        /// </summary>
        private bool ReadUserInfo(SearchResult searchResult, SearchResult searchResultPE, out SUserInfo user)
        {
            user = new SUserInfo();
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            ReadSamAccountName(searchResultPE, user);
            LogElapsed(stopWatch, "HandleThumbnailPhoto: {0}");

            bool dontExpire = HasDontExpirePasswordFlag(searchResult, user);

            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("dontExpire = " + dontExpire + " & " + !taskInfo.BSingleAccountExp + " & " + !taskInfo.TrackExpiringUsers);
            }
            // Never-expires users are dropped this early only when the task ignores them and
            // neither account-expiry notices nor account-expiry tracking could still report them.
            if (dontExpire && taskInfo.BIgnorePwdNeveExpUsers && !taskInfo.BSingleAccountExp && !taskInfo.TrackExpiringUsers)
            {
                return true;
            }

            user.BPwdNeverExpires = dontExpire;

            LogElapsed(stopWatch, "Start Group Handling: {0}");

            // Group filtering runs before e-mail and custom properties are read, so non-members
            // are dropped after only the group lookup.
            if (IsExcludedByGroup(searchResultPE, user))
            {
                return true;
            }

            LogElapsed(stopWatch, "End Group Handling: {0}");

            ReadEmailAddresses(searchResultPE, user);

            LogElapsed(stopWatch, "GetEmailAddresses: {0}");

            ReadEmailNameFromProperty(searchResultPE, user);

            LogElapsed(stopWatch, "GetCustomProperties: {0}");

            ReadUserAccountControl(searchResult, searchResultPE, user);

            LogElapsed(stopWatch, "GetUseAccountControl: {0}");

            ReadPwdLastSet(searchResult, user);

            LogElapsed(stopWatch, "GetUserPwdLastSet: {0}");

            ReadCustomProperties(searchResultPE, user);

            LogElapsed(stopWatch, "GetUserParent: {0}");
            return false;
        }

        /// <summary>
        /// Copies the first value of every loaded attribute, as a string, into CustomProperties and
        /// sets Parent from the path. An ArgumentException, such as Dictionary.Add meeting a name
        /// twice, ends the copy with the names read so far and is traced.
        /// </summary>
        private void ReadCustomProperties(SearchResult searchResult, SUserInfo user)
        {
            user.CustomProperties = new Dictionary<string, string>(searchResult.Properties.Count);
            user.Parent = GetParentPath(searchResult.Path);
            if (user.Parent == null)
                Trace.TraceWarning("Failed to detect Parent Name from path: " + searchResult.Path);

            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("Custom Properties");
            }

            try
            {
                if (searchResult.Properties.PropertyNames != null)
                    foreach (string propertyName in searchResult.Properties.PropertyNames)
                    {
                        user.CustomProperties.Add(propertyName, searchResult.Properties[propertyName][0].ToString());

                        if (Program.TraceLevel > 5)
                        {
                            try
                            {
                                Trace.WriteLine(propertyName + ":" + searchResult.Properties[propertyName][0]);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(string.Format("Failed to retrieve property '{0}'", propertyName));
                                Trace.WriteLine(string.Format("Exception Message: {0}", ex));
                                Trace.WriteLine(string.Empty);
                            }

                        }
                    }
            }
            catch (ArgumentException ae)
            {
                TraceException(ae);
            }
        }

        /// <summary>
        /// Works on paths whose levels are separated by "\/". The first loop drops text up to the
        /// backslash of the first "\/", repeating while that pair sits right after a comma; the
        /// second finds the next "\/" past the start that does not follow a comma, and the text
        /// before it becomes the parent. A path without "\/" makes every search return -1 and is
        /// returned whole, and a parent starting with "OU=Builtin," gives null.
        /// </summary>
        private string GetParentPath(string path)
        {
            var parent = path;
            int slashIndex, commaIndex;
            do
            {
                slashIndex = path.IndexOf(@"\/");
                commaIndex = path.IndexOf(@",") + 1;
                path = path.Substring(slashIndex + 1);
            } while (slashIndex == commaIndex);
            slashIndex = commaIndex = 0;
            while (true)
            {
                slashIndex = path.IndexOf(@"\/", slashIndex + 1, StringComparison.Ordinal);
                commaIndex = path.IndexOf(@",", commaIndex, StringComparison.Ordinal) + 1;
                if (slashIndex != commaIndex)
                    break;
            }
            if (slashIndex > 0)
                parent = path.Substring(0, slashIndex);
            if ( parent.StartsWith( @"OU=Builtin," ) )
                parent = null;
            return parent;
        }

        /// <summary>
        /// pwdLastSet is a file time, 100 ns units since 1601 UTC; a missing value gives 0, which
        /// later turns into a date in 1601 and so a long-past expiry.
        /// </summary>
        private void ReadPwdLastSet(SearchResult searchResult, SUserInfo user)
        {
            user.NPwdLastSet = searchResult.Properties.Contains("pwdLastSet") ? (long) searchResult.Properties["pwdLastSet"][0] : 0;
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("pwdLastSet: " + user.NPwdLastSet);
            }
        }

        /// <summary>
        /// Presence is checked on one result and the value read from the other, both the same
        /// object here. A missing attribute gives 0, which matches no flag test.
        /// </summary>
        private void ReadUserAccountControl(SearchResult searchResult, SearchResult searchResultPE, SUserInfo user)
        {
            user.NFlags = searchResult.Properties.Contains("userAccountControl")
                           ? (int)searchResultPE.Properties["userAccountControl"][0]
                           : 0;
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("userAccountControl: " + user.NFlags);
            }

        }

        /// <summary>
        /// Used for SMS: reads the configured attribute and, when the value has no '@', appends '@'
        /// and the task's provider, so "12345" with provider "gw" becomes "12345@gw". A user
        /// without the attribute gets an empty string; with SMS off the field is left untouched.
        /// </summary>
        private void ReadEmailNameFromProperty(SearchResult searchResult, SUserInfo user)
        {
            if ( taskInfo.SendSms && !string.IsNullOrEmpty( taskInfo.StrPropertyForEmailAdress ) )
            {
                if ( searchResult.Properties.Contains( taskInfo.StrPropertyForEmailAdress ) )
                {
                    user.EmailNameFromProperty = searchResult.Properties[ taskInfo.StrPropertyForEmailAdress ][ 0 ].ToString();
                    if ( !user.EmailNameFromProperty.Contains( "@" ) )
                        user.EmailNameFromProperty = string.Format( "{0}@{1}", user.EmailNameFromProperty, taskInfo.StrProvider );
                }
                else
                {
                    user.EmailNameFromProperty = string.Empty;
                }
            }
        }

        /// <summary>
        /// The first mail value always comes first in SEmail. In the full version with a notify
        /// type set, proxy addresses whose prefix equals that type plus ':' in any case are added
        /// without the prefix; with type "smtp", "SMTP:alias" adds "alias". When the first proxy
        /// value is not an array, only that value is examined. Users without mail get an empty
        /// array.
        /// </summary>
        private void ReadEmailAddresses(SearchResult searchResult, SUserInfo user)
        {
            if (searchResult.Properties.Contains("mail") && (searchResult.Properties["mail"].Count > 0))
            {
                List<string> addresses = new List<string>();
                addresses.Add(searchResult.Properties["mail"][0].ToString());
                if (Program.MbFullVersion && (!string.IsNullOrEmpty(Program.StrNotifyEmailType)))
                {
                    if (searchResult.Properties.Contains("proxyaddresses"))
                    {
                        string[] laProxyAddresses;
                        if ((searchResult.Properties["proxyaddresses"].Count > 0) && searchResult.Properties["proxyaddresses"][0].GetType().IsArray)
                            laProxyAddresses = Array.ConvertAll((object[])searchResult.Properties["proxyaddresses"][0], ToStringValue);
                        else
                            laProxyAddresses = new string[] { (string)searchResult.Properties["proxyaddresses"][0] };

                        foreach (string laProxyAddress in laProxyAddresses)
                        {
                            if (laProxyAddress.ToLower().StartsWith(string.Format("{0}:", Program.StrNotifyEmailType.ToLower())))
                            {
                                addresses.Add(laProxyAddress.Substring(Program.StrNotifyEmailType.Length + 1));
                            }
                        }
                    }
                }
                user.SEmail = addresses.ToArray();
                if ( Program.TraceLevel > 5 )
                {
                    Trace.WriteLine("Email Addresses: " + user.SEmail);
                }
            }
            else
            {
                user.SEmail = new string[0];
                if ( Program.TraceLevel > 5 )
                {
                    Trace.WriteLine("User doesn't have an Email!");
                }
            }
        }

        /// <summary>
        /// Returns true to skip a user who belongs to none of the task's groups. tokenGroups is
        /// loaded per entry since it is computed on request and not in the search request; each SID
        /// is compared case-insensitively with the task's SIDs. If none matches, each memberOf
        /// group is expanded to its own SID plus those of every group above it, cached per DN, and
        /// checked with Contains. A user whose entry yields no tokenGroups is kept.
        /// </summary>
        private bool IsExcludedByGroup(SearchResult searchResult, SUserInfo user)
        {
            if (taskInfo.BFilterByGroup)
            {
                var entry = searchResult.GetDirectoryEntry();
                // This binds to the user's entry, one directory round trip per filtered user.
                entry.RefreshCache(new[] { "tokenGroups", "memberOf" });

                if (entry.Properties.Contains("tokenGroups"))
                {
                    bool isMember = false;
                    var lmGroups = new List<string>(entry.Properties["tokenGroups"].Count);
                    foreach (byte[] sid in entry.Properties["tokenGroups"])
                    {
                        var lcSidString = EllaVanLib.AD_Utils.GetSidString(sid);
                        lmGroups.Add(lcSidString);

                        foreach (string groupSid in taskInfo.LstGroups)
                        {
                            if (groupSid.Equals(lcSidString, StringComparison.OrdinalIgnoreCase))
                            {
                                isMember = true;
                                break;
                            }
                        }
                    }

                    if (!isMember && entry.Properties.Contains("memberOf"))
                    {
                        foreach (string lcDn in (entry.Properties["memberOf"]))
                        {
                            bool isCached;
                            // Check and insert use separate locks, so two workers may expand the
                            // same group; AddToCacheSafe keeps whichever list arrives first.
                            lock ( groupSidCache )
                                isCached = groupSidCache.ContainsKey( lcDn );
                            if ( !isCached )
                            {
                                var groupSids = GetGroupSidList( lcDn );
                                AddToCacheSafe( groupSidCache, lcDn, groupSids );
                            }

                            List<string> cachedSids;
                            lock ( groupSidCache )
                                cachedSids = groupSidCache[ lcDn ];
                            foreach ( string groupSid in taskInfo.LstGroups )
                            {
                                if ( cachedSids.Contains( groupSid ) )
                                {
                                    isMember = true;
                                    break;
                                }
                            }
                            if ( isMember )
                                break;
                        }
                    }

                    if (!isMember)
                    {
                        if (Program.TraceLevel > 0) Trace.TraceInformation("Skipping user {0} : Not a Member!", user.SAmAccountName);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the never-expires bit is set in userAccountControl; the caller decides whether
        /// that drops the user.
        /// </summary>
        private bool HasDontExpirePasswordFlag(SearchResult searchResult, SUserInfo user)
        {
            if ( ( (int)searchResult.Properties["userAccountControl"][0] & (int)AdObjectFlags.UfDontExpirePasswd ) != 0 )
            {
                if ( Program.TraceLevel > 0 )
                    Trace.TraceInformation( "Password of {0} has UF_DONT_EXPIRE_PASSWD flag, skipping..." , user.SAmAccountName );

                return true;
            }

            return false;
        }

        private void ReadSamAccountName(SearchResult searchResult, SUserInfo user)
        {
            // An absent attribute gives an empty name, which the wildcard filters then test like
            // any other.
            user.SAmAccountName = searchResult.Properties.Contains("sAmAccountName")
                                          ? searchResult.Properties["sAmAccountName"][0].ToString()
                                          : string.Empty;

            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("sAmAccountName:" + user.SAmAccountName);
            }
        }

        /// <summary>
        /// Counts one user and redraws every progressStep users and at the last one: with 250
        /// results the step is 2, so the bar updates on even counts and at 250. The counter is
        /// guarded by the bar's lock since workers report at the same time.
        /// </summary>
        private void ReportProgress()
        {
            if (Pbar != null)
            {
                lock (Pbar)
                {
                    processedCount++;
                    if (((processedCount % progressStep) == 0) || (processedCount == Pbar.max))
                    {
                        Pbar.ShowProgress(processedCount, string.Format("User {0} of {1}", Pbar.current, Pbar.max));
                    }
                }
            }
        }

        private void TraceSearchSummary(SearchResultCollection results)
        {
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("pwdAge: " + this.domainPwdAge);
                Trace.WriteLine("Number of users: " + results.Count);
            }
        }

        /// <summary>
        /// Sizes the bar to the result count, at least 1, and returns the redraw step, max/100 but
        /// at least 1: 50 results give 0, raised to 1, and 12000 give 120. Without a bar the step
        /// stays as it was. Counting resumes from the bar's current position.
        /// </summary>
        private int InitProgress(SearchResultCollection results)
        {
            if (Pbar != null)
            {
                Pbar.ShowProgress("Getting accounts data");
                Pbar.min = 0;
                Pbar.max = results.Count;
                if (Pbar.max < 1)
                    Pbar.max = 1;
                processedCount = Pbar.current;
                progressStep = (Pbar.max/100);
                if (progressStep < 1)
                {
                    progressStep = 1;
                }
            }
            return progressStep;
        }

        /// <summary>
        /// Traces the filter, the maximum age and both period arrays; the e-mail and SMS arrays and
        /// the wildcard list are enumerated unconditionally, so they must not be null.
        /// </summary>
        private void TraceTaskSettings(string filter)
        {
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("StrFilter: ");
            }

            Trace.TraceInformation("StrFilter: " + filter);
            Trace.TraceInformation("MaxPwdAge :" + maxPwdAge);
            var sb = new StringBuilder();
            foreach (int i in taskInfo.NDayExpPeriodNotify)
            {
                sb.AppendFormat("d={0};", i);
            }
            Trace.TraceInformation("NDayExpPeriodNotify: " + sb);
            Trace.TraceInformation("MaxPwdAge :" + maxPwdAge);
            {
                var sbSms = new StringBuilder();
                foreach (int i in taskInfo.NSmsDayExpPeriodNotify)
                {
                    sbSms.AppendFormat("d={0};", i);
                }
                Trace.TraceInformation("NDayExpPeriodNotify: " + sbSms);
                Trace.TraceInformation("BFilterByAccountName: " + taskInfo.BFilterByAccountName);
                Trace.TraceInformation("LstUsersWildcards: " + string.Join(CmdLineParser.Separator, (string[])taskInfo.LstUsersWildcards.ToArray(typeof(string))));
                Trace.TraceInformation("BFilterByOU: " + taskInfo.BFilterByOU);
                Trace.TraceInformation("BFilterByGroup: " + taskInfo.BFilterByGroup);
            }
        }

        private void ShowProcessingTitle()
        {
            if (Pbar != null)
            {
                Pbar.ShowTitle("Processing results");
                Pbar.ShowProgress(0, string.Empty);
            }
        }

        /// <summary>
        /// Adds each brace-enclosed key of each template file to propertiesToLoad unless already
        /// present; a null sequence adds nothing.
        /// </summary>
        private void AddTemplateProperties(IEnumerable<string> templates)
        {
            if (templates != null)
            {
                foreach (var template in templates)
                {
                    if ( Program.TraceLevel > 5 )
                    {
                        Trace.WriteLine("ReportConfig: ");
                    }
                    var keys = GetBracedKeysFromFile(template);
                    foreach (var key in keys)
                    {
                        if (!propertiesToLoad.Contains(key))
                        {
                            propertiesToLoad.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the admin template's keys, adds the braced keys of the user and SMS
        /// templates and then the manager template's keys, skipping repeats, and finally appends
        /// the attributes the evaluation reads. Those fixed names are appended without checks, so
        /// some appear twice; DoQuery drops the repeats when it builds the request.
        /// </summary>
        private List<string> GetPropertiesToLoad()
        {
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("AdminReportConfig: ");
            }

            propertiesToLoad = ParseTemplateKeys(taskInfo.AdminReportTemplate);
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("ManagerReportConfig: ");
            }

            var managerKeys = ParseTemplateKeys(taskInfo.ManagerReportTemplate);
            AddTemplateProperties(taskInfo.UserReportTemplates);
            AddTemplateProperties(taskInfo.UserSmsReportTemplates);
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("TemplateReportConfig: ");
            }
            foreach (var key in managerKeys)
            {
                if (!propertiesToLoad.Contains(key))
                    propertiesToLoad.Add(key);
            }
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("StrList: ");
                foreach (var property in propertiesToLoad)
                {
                    Trace.WriteLine(property);
                }
            }
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine("Required attributes");
            }

            propertiesToLoad.Add("manager");

            propertiesToLoad.Add("accountExpires");

            // Listed here, but DoQuery removes it from the search request.
            propertiesToLoad.Add("tokenGroups");

            propertiesToLoad.Add("msDS-UserPasswordExpiryTimeComputed");

            propertiesToLoad.Add("sAmAccountName");

            propertiesToLoad.Add("userAccountControl");

            propertiesToLoad.Add("memberOf");

            propertiesToLoad.Add("mail");

            propertiesToLoad.Add("proxyaddresses");

            propertiesToLoad.Add("pwdLastSet");

            propertiesToLoad.Add("msDS-PSOApplied");

            propertiesToLoad.Add("msDS-UserPasswordExpiryTimeComputed");

            propertiesToLoad.Add("objectSid");
            // Requested only when SMS is on and an attribute is named, the same condition
            // ReadEmailNameFromProperty uses.
            if ( taskInfo.SendSms && !string.IsNullOrEmpty( taskInfo.StrPropertyForEmailAdress ) )
            {
                propertiesToLoad.Add( taskInfo.StrPropertyForEmailAdress );
            }
            if (taskInfo.BFilterByGroup)
            {
                propertiesToLoad.Add("memberOf");
            }

            if ( taskInfo.BNotifyManagers )
            {
                propertiesToLoad.Add( "manager" );
            }

            return propertiesToLoad;
        }

        /// <summary>
        /// Traces the exception and then each inner exception in turn, only above trace level 5.
        /// </summary>
        private void TraceException(Exception exception)
        {
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine( "Excep:" );
                while ( exception != null )
                {
                    Trace.TraceError( exception.ToString() );
                    if ( exception.InnerException != null )
                    {
                        exception = exception.InnerException;
                        Trace.WriteLine( "Inner Exception" );
                    }
                    else
                        exception = null;
                }
            }
        }

        /// <summary>
        /// Returns the expanded SID list for one group DN; it is empty when the first bind or read
        /// fails.
        /// </summary>
        private static List<string> GetGroupSidList(string strDn)
        {
            var groupSids = new List<string>();
            CollectGroupSids(strDn, ref groupSids);
            return groupSids;
        }

        /// <summary>
        /// Adds the SID of the group at strDn and, recursively, of every group it is a member of.
        /// The list doubles as the visited set: a SID already present stops the walk, so nesting
        /// loops end. A bind or read error is traced and leaves the SIDs found so far.
        /// </summary>
        private static void CollectGroupSids(string strDn, ref List<string> groupSids)
        {
            try
            {
                var groupDe = new DirectoryEntry(string.Format("LDAP://{0}", strDn));
                groupDe.RefreshCache(new[] { "objectSid", "memberOf" });

                if (groupDe.Properties.Contains("objectSid"))
                {
                    string strSid = EllaVanLib.AD_Utils.GetSidString((byte[])groupDe.Properties["objectSid"].Value);
                    if (!groupSids.Contains(strSid))
                    {
                        groupSids.Add(strSid);
                        if (groupDe.Properties.Contains("memberOf"))
                        {
                             foreach (string parentGroupDn in groupDe.Properties["memberOf"])
                                 CollectGroupSids(parentGroupDn, ref groupSids);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError(string.Format("GetGroupSidList Exception : {0}", exc));
            }
        }

        /// <summary>
        /// Picks one password age from the settings objects listed in msDS-PSOApplied. When the
        /// first value is an array, each object's msDS-PasswordSettingsPrecedence is read and the
        /// lowest precedence wins, with ties going to the smaller maximum age; precedences 20 and
        /// 10 choose the second. A single value is looked up directly. The result is cached under
        /// the collection object.
        /// </summary>
        private TimeSpan GetPwdAge(ResultPropertyValueCollection psoAppliedValues)
        {
            lock (psoPwdAgeCache)
            {
                if (psoPwdAgeCache.ContainsKey(psoAppliedValues))
                {
                    return psoPwdAgeCache[psoAppliedValues];
                }
            }
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine( "Get pwd age by Getting msDS-PSOAppliesTo..." );
            }
            if ( psoAppliedValues[0] is Array )
            {
                int minPrecedence = int.MaxValue;
                string sPsoPath = string.Empty;
                for ( int i = 0; i < ((object[])(psoAppliedValues[0])).Length; i++ )
                {
                    string psoPath = string.Format("LDAP://{0}", ((object[])(psoAppliedValues[0]))[i]);
                    psoPath = EscapeLdapPsoPath(psoPath);
                    if (Program.TraceLevel > 5)
                    {
                        Trace.WriteLine(psoPath + ":");
                    }
                    using (var psoEntry = new DirectoryEntry(psoPath))
                    {
                        var precedence = (int)psoEntry.Properties["msDS-PasswordSettingsPrecedence"].Value;
                        if ( precedence < minPrecedence )
                        {
                            minPrecedence = precedence;
                            sPsoPath = psoPath;
                        }
                        else if ( precedence == minPrecedence )
                        {
                            // Both paths are already escaped; escaping again in GetPwdAge changes
                            // nothing since no '/' remains in the name.
                            if (GetPwdAge(psoPath) < GetPwdAge(sPsoPath))
                                sPsoPath = psoPath;
                        }
                    }
                }
                var result = GetPwdAge(sPsoPath);
                AddToCacheSafe(psoPwdAgeCache, psoAppliedValues, result);
                return result;
            }

            var result2 = GetPwdAge(string.Format("LDAP://{0}", psoAppliedValues[0]));
            AddToCacheSafe(psoPwdAgeCache, psoAppliedValues, result2);
            return result2;
        }

        /// <summary>
        /// Adds under a lock on the cache and keeps the first value stored for a key, so two
        /// threads computing the same key never make Add throw.
        /// </summary>
        private void AddToCacheSafe(IDictionary cache, object key, object value)
        {
            lock (cache)
            {
                if (!cache.Contains(key))
                {
                    cache.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Converts accountExpires, a file time, to local time. 0, long.MaxValue and the other
        /// listed value all become DateTime.MinValue, which GetTimeToExpiration reads as no expiry
        /// date; so do a missing value and a read error.
        /// </summary>
        private static DateTime GetAccountExpirationDate(SearchResult searchResult)
        {
            try
            {
                long accountExpirationDate;

                if (searchResult.Properties["accountExpires"].Count > 0)
                    accountExpirationDate = (long)searchResult.Properties["accountExpires"][0];
                else
                    return DateTime.MinValue;

                DateTime sValDT = ((accountExpirationDate == 9223372032559808511L) || (accountExpirationDate == long.MaxValue) || (accountExpirationDate == 0))
                                      ? DateTime.MinValue
                                      : DateTime.FromFileTime(accountExpirationDate);

                return sValDT;
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Unable to get accountExpires property for user {0}, the error is : {1}", searchResult.Properties["sAmAccountName"][0], e);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the maximum password age of one settings object, reading msDS-MaximumPasswordAge
        /// once per escaped path and caching it. The value arrives as a COM large integer holding a
        /// negative interval, so its halves are joined and negated. On any failure maxPwdAge is
        /// cached for the path before rethrowing, so later users of that object get the fallback
        /// without another bind.
        /// </summary>
        private TimeSpan GetPwdAge(string psoPath)
        {
            try
            {
                psoPath = EscapeLdapPsoPath(psoPath);
                lock (pwdAgeCache)
                {
                    if (pwdAgeCache.ContainsKey(psoPath))
                    {
                        return pwdAgeCache[psoPath];
                    }
                }
                if ( Program.TraceLevel > 5 )
                {
                    Trace.WriteLine("GetPwdAge:" + psoPath);
                }
                using (var entry = CreateEntry(psoPath))
                {
                    if (!entry.Properties.Contains("msDS-MaximumPasswordAge"))
                    {
                        entry.RefreshCache(new[] {"msDS-MaximumPasswordAge"});
                    }
                    if (!entry.Properties.Contains("msDS-MaximumPasswordAge"))
                    {
                        var sLog = "Cannot get property \"msDS-MaximumPasswordAge\" from LDAP://" + psoPath;
                        Trace.WriteLine("GetPwdAge failed: " + sLog);
                        throw new Exception(sLog);
                    }

                    foreach ( var value in entry.Properties["msDS-MaximumPasswordAge"] )
                    {
                        var largeInteger = (LargeIntegerClass)Marshal.CreateWrapperOfType(value, typeof (LargeIntegerClass));
                        // LowPart is cast to uint so its sign bit is not spread into the high
                        // half: HighPart -1 with LowPart -1000 gives -4294967296 + 4294966296 =
                        // -1000, negated to 1000 ticks. Negating long.MinValue leaves it unchanged
                        // in unchecked arithmetic, so that value reaches the check that maps it to
                        // TimeSpan.MinValue.
                        var ticks = -(((long)largeInteger.HighPart << 32) + (uint)largeInteger.LowPart);
                        if ( Program.TraceLevel > 5 )
                        {
                            Trace.WriteLine("msDS-MaximumPasswordAge: " + ticks);
                            try
                            {
                                Trace.WriteLine("PasswordAge: " + new TimeSpan(ticks));
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("Overflow: ");
                                while (e != null)
                                {
                                    Trace.WriteLine(e);
                                    e = e.InnerException;
                                }
                            }
                        }
                        // The wrapper is released right away rather than left to the finalizer.
                        Marshal.ReleaseComObject(largeInteger);

                        TimeSpan result = ticks == Int64.MinValue ? TimeSpan.MinValue : new TimeSpan(ticks);

                        AddToCacheSafe(pwdAgeCache, psoPath, result);

                        return result;
                    }

                    // Reached only when the attribute has no values; this fallback is not cached.
                    return maxPwdAge;
                }
            }
            catch (Exception)
            {
                AddToCacheSafe(pwdAgeCache, psoPath, maxPwdAge);
                throw;
            }
        }

        /// <summary>
        /// Binds with the task's credentials when it has them, otherwise with the process identity.
        /// </summary>
        private DirectoryEntry CreateEntry(string path)
        {
            if (!taskInfo.Credentials.UseCreds)
                return new DirectoryEntry(path);
            return new DirectoryEntry(path, taskInfo.Credentials.Login, taskInfo.Credentials.Password);
        }

        public static string EscapeLdapPsoPath(string psoPath)
        {
            int idx = psoPath.IndexOf("CN=", StringComparison.Ordinal);
            string root = psoPath.Substring(0, idx + "CN=".Length);
            psoPath = psoPath.Remove(0, idx + "CN=".Length);
            idx = psoPath.IndexOf(",CN=Password Settings Container,CN=System,", StringComparison.Ordinal);
            string tail = psoPath.Substring(idx);
            psoPath = psoPath.Remove(idx);

            string psoName = EscapeValueForLdap(psoPath);
            return root + psoName + tail;
        }

        /// <summary>
        /// Replaces each '/' with the hex escape "\2F" so the ADsPath parser does not read it as a
        /// path separator; every other character passes unchanged.
        /// </summary>
        public static string EscapeValueForLdap(string value)
        {
            var escaped = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                var c = value[i];
                switch (c)
                {
                    case '/':
                        {
                            escaped.Append(@"\2F");
                            break;
                        }
                    default:
                        {
                            escaped.Append(c);
                            break;
                        }
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Copies the named attributes into user.MProps but keeps any value already there, so when
        /// several templates match, the first one's values stay. "$NSP" in exact case is the days
        /// to expiry, "NSP" in any case is skipped, and a name the result lacks is only warned
        /// about.
        /// </summary>
        private static void FillReportProperties(IEnumerable<string> aLstReportProperties, ref SUserInfo user, SearchResult searchResult)
        {
            foreach (var propertyName in aLstReportProperties)
            {
                if (propertyName.Equals("NSP", StringComparison.OrdinalIgnoreCase))
                    continue;
                if ( !user.MProps.Contains( propertyName ) )
                {
                    if (string.CompareOrdinal(propertyName, "$NSP") == 0)
                        user.MProps[propertyName] = user.NDaysToExp.ToString();
                    else if (searchResult.Properties.Contains(propertyName))
                        user.MProps[propertyName] = searchResult.Properties[propertyName][0].ToString();
                    else
                    {
                        Trace.TraceWarning(string.Format("The user '{0}' doesn't have attribute '{1}' so it will be omitted", user.SAmAccountName, propertyName));
                    }
                }
            }
        }

        /// <summary>
        /// Turns each wildcard into an anchored, case-insensitive regex: spaces trimmed, '\'
        /// doubled and '*' made ".*", so "adm*" becomes "^adm.*$" and matches "Admin01". An empty
        /// wildcard matches any name, other characters keep their regex meaning, and an empty list
        /// matches nothing.
        /// </summary>
        private static bool MatchesAnyWildcard(string accountName, ArrayList wildcards)
        {
            foreach (string wildcard in wildcards)
            {
                string pattern = wildcard.Trim();
                pattern = pattern.Replace("\\", "\\\\");
                pattern = pattern.Replace("*", ".*");
                pattern = pattern.Replace(".**", ".*");
                if (pattern.Length == 0)
                    pattern = ".*";
                if (Regex.IsMatch(accountName, string.Format(@"^{0}$", pattern), RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses the maximum password age by priority: a fixed 1001 days in fine-grained-only
        /// mode, then the task's manual day count, then a positive LogonDays registry value, and
        /// only then the domain's maxPwdAge attribute. Before the directory read the task's domain
        /// name is cut at its first backslash, and that change stays on the task. Directory
        /// failures set SLastError and are rethrown as InvalidOperationException with a resource
        /// message.
        /// </summary>
        public TimeSpan GetMaxPwdAge(CTaskInfo tiInternal)
        {
            taskInfo = tiInternal;
            if (taskInfo.IsWorkOnlyWithFineGrandedPolicies)
                return new TimeSpan(1001, 0, 0, 0);

            if (taskInfo.NManMaxPwdAge != null)
            {
                return new TimeSpan(taskInfo.NManMaxPwdAge.Value, 0, 0, 0);
            }

            int? iMaxPwdAgeFromReg;
            try
            {
                // A missing or non-numeric value leaves the registry option unset, as does 0 or
                // less below.
                iMaxPwdAgeFromReg = int.Parse(Shared_Methods.GetProviderRegistryValue(Program.Productcode, "LogonDays"));
            }
            catch
            {
                iMaxPwdAgeFromReg = null;
            }

            if ((iMaxPwdAgeFromReg != null) && (iMaxPwdAgeFromReg.Value > 0))
            {
                if (Program.TraceLevel > 5)
                {
                    Trace.WriteLine(new TimeSpan(iMaxPwdAgeFromReg.Value, 0, 0, 0).ToString());
                }

                return new TimeSpan(iMaxPwdAgeFromReg.Value, 0, 0, 0);
            }

            string connectionString = Resources2.GetResourceString22();
            // Persists on the task: "dom.local\dc1" becomes "dom.local" for every later bind.
            taskInfo.StrDomainName = taskInfo.StrDomainName.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)[0];
            var domainStr = string.Format("LDAP://{0}", taskInfo.StrDomainName);

            Trace.TraceInformation(string.Format("Getting MaxPwdAge value from {0}...", domainStr));
            DirectoryEntry entry;
            try
            {
                if (taskInfo.Credentials.UseCreds)
                    entry = new DirectoryEntry(domainStr, taskInfo.Credentials.Login, taskInfo.Credentials.Password);
                else
                    entry = new DirectoryEntry(domainStr);
            }
            catch (COMException exc)
            {
                SLastError = exc.Message + Convert.ToString(exc.InnerException);
                Trace.TraceError(string.Format("DirectorySearcher.FindOne fails: {0}", exc));
                throw new InvalidOperationException(string.Format("{0} {1}", connectionString, SLastError));
            }

            string[] requiredProperty = new[] { "maxPwdAge" };

            using (entry)
            using (var finder = new DirectorySearcher(entry, "(objectClass=*)", requiredProperty, SearchScope.Base))
            {
                try
                {
                    var result = finder.FindOne();

                    ResultPropertyCollection props = result.Properties;
                    if (props.Contains("maxPwdAge"))
                    {
                        Trace.TraceInformation(string.Format("Value: {0}, Count: {1}", props["maxPwdAge"][0],
                                                             props["maxPwdAge"].Count));

                        // The smallest long is rejected with a resource message unless
                        // fine-grained-only mode is on, which already returned above, so here it
                        // always throws; the generic catch below wraps it as
                        // InvalidOperationException.
                        if ((Convert.ToInt64(props["maxPwdAge"][0]) == Int64.MinValue) && !taskInfo.IsWorkOnlyWithFineGrandedPolicies)
                            throw new Exception(Resources2.GetResourceString37());
                        try
                        {
                            // maxPwdAge holds a negative interval in ticks, so the absolute value
                            // gives the age: -36288000000000 becomes 42 days. A conversion failure
                            // yields zero.
                            var maxPwdAgeTicks = GetMaxPwdAge(props["maxPwdAge"][0]);
                            if(Program.TraceLevel > 5)
                            {
                                Trace.WriteLine(maxPwdAgeTicks);
                            }
                            return TimeSpan.FromTicks(maxPwdAgeTicks);
                        }
                        catch
                        {
                            Trace.TraceInformation("No Info");
                            return TimeSpan.Zero;
                        }
                    }
                    Trace.TraceInformation("No Info");
                    // No maxPwdAge attribute gives TimeSpan.MaxValue.
                    return TimeSpan.MaxValue;

                }
                catch (COMException exc)
                {
                    SLastError = exc.Message + Convert.ToString(exc.InnerException);
                    Trace.TraceError(string.Format("DirectorySearcher.FindOne fails: {0}", exc));
                    throw new InvalidOperationException(string.Format("{0} {1}", connectionString, SLastError));
                }
                catch (Exception exc)
                {
                    SLastError = exc.Message + Convert.ToString(exc.InnerException);
                    Trace.TraceError(string.Format("DirectorySearcher.FindOne fails: {0}", exc));
                    throw new InvalidOperationException(string.Format("{0} {1}", connectionString, SLastError));
                }
            }
        }

        // Absolute value of the maximum password age in ticks
        private static long GetMaxPwdAge(object maxPwdAge)
        {
            return Math.Abs((long)maxPwdAge);
        }

        private static string GetAccountTypeFilter()
        {
            return "sAmAccountType=" + SsAmAccountType;
        }

        /// <summary>
        /// Starts from the password time, zero for never-expires users, and, when account expiry is
        /// tracked and a date is set, switches to the account time if the password never expires or
        /// the account runs out in fewer whole days, setting accountExpires. Password in 30 days
        /// and account in 10 gives 10 days with accountExpires true; an account in 40 days keeps
        /// 30.
        /// </summary>
        private TimeSpan GetTimeToExpiration(SUserInfo user, SearchResult searchResult, TimeSpan pwdAge, out bool accountExpires)
        {
            accountExpires = false;
            TimeSpan result = user.BPwdNeverExpires ? new TimeSpan(0, 0, 0, 0) : GetTimeToPwdExpiration(user.NPwdLastSet, pwdAge);
            if ( taskInfo.TrackExpiringUsers )
            {
                DateTime accountExpirationDate = GetAccountExpirationDate( searchResult );

                if ( accountExpirationDate != DateTime.MinValue )
                {
                    TimeSpan timeToAccountExpiry = accountExpirationDate - DateTime.Now;
                    if ( user.BPwdNeverExpires || timeToAccountExpiry.Days < result.Days )
                    {
                        result = timeToAccountExpiry;
                        accountExpires = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts pwdLastSet to local time, adds the age and subtracts now: set 10 days ago with
        /// a 42-day age leaves about 32 days. A file time that cannot be converted is retried as
        /// its absolute value and rethrown if that fails too. If the addition overflows, as adding
        /// TimeSpan.MinValue does, the result is zero.
        /// </summary>
        private static TimeSpan GetTimeToPwdExpiration(long pwdLastSet, TimeSpan pwdAge)
        {
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine( "Last Password Change:" );
            }
            DateTime dt;
            try
            {
                dt = DateTime.FromFileTime( pwdLastSet );
            }
            catch ( Exception ex )
            {
                if ( Program.TraceLevel > 5 )
                {
                    while ( ex != null )
                    {
                        Trace.WriteLine( ex.ToString() );
                        ex = ex.InnerException;
                    }
                }
                try
                {
                    dt = DateTime.FromFileTime( Math.Abs( pwdLastSet ) );
                }
                catch ( Exception retryEx )
                {
                    if ( Program.TraceLevel > 5 )
                    {
                        while ( retryEx != null )
                        {
                            Trace.WriteLine( retryEx.ToString() );
                            retryEx = retryEx.InnerException;
                        }
                    }
                    throw;
                }
            }
            if ( Program.TraceLevel > 5 )
            {
                Trace.WriteLine( "dt = " + dt );
                Trace.WriteLine( "y = " + pwdAge );
            }
            TimeSpan result;
            try
            {
                dt = dt.Add( pwdAge );
                result = new TimeSpan( dt.Ticks - DateTime.Now.Ticks );
            }
            catch ( Exception e )
            {
                if ( Program.TraceLevel > 5 ) Trace.WriteLine( e );
                result = new TimeSpan( 0 );
            }
            return result;
        }

        /// <summary>
        /// Reads every key written between '{' and the next '}' on each line, so "Dear {givenName},
        /// {$NSP} days" yields givenName and $NSP. A read or parse error is traced and returns the
        /// keys found so far; a null or empty file name gives an empty list.
        /// </summary>
        private static IEnumerable<string> GetBracedKeysFromFile(string fileName)
        {
            var keys = new List<string>();
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    string[] lines = File.ReadAllLines(fileName);
                    int idx = 0;
                    for (; idx < lines.Length; idx++)
                    {
                        string buf = lines[idx];
                        while (true)
                        {
                            int l = buf.IndexOf('{');
                            int r = buf.IndexOf('}');
                            // A key is read wherever its braces stand, also at the start of a
                            // line.
                            if (l >= 0 && r > 0)
                            {
                                string key = buf.Substring(l + 1, r - l - 1);
                                keys.Add(key);
                                buf = buf.Substring(r + 1);
                            }
                            else
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("GetLstFineGrainedPolicesFromFile:" + ex);
                }
            }
            return keys;
        }

        /// <summary>
        /// Returns the key names of a template's lookup table with a leading "Mail_" removed in any
        /// case, so "Mail_Subject" gives "Subject". The file is parsed only in the full version and
        /// when it exists; otherwise a default ConfigParser supplies the keys. A null path gives an
        /// empty list.
        /// </summary>
        private static List<string> ParseTemplateKeys(string templatePath)
        {
            if ( templatePath == null )
                return new List<string>();
            ConfigParser parser;
            if ( Program.MbFullVersion && File.Exists( templatePath ) )
            {
                var templateText = File.ReadAllText( templatePath );
                parser = new ConfigParser( templateText );
            }
            else
                parser = new ConfigParser();
            var keys = new List<string>( parser.GetLookup().Keys.Count );
            if ( Program.TraceLevel > 2 )
                Trace.WriteLine( "Parsing file " + templatePath );
            foreach ( string key in parser.GetLookup().Keys )
            {
                keys.Add( key.StartsWith( "Mail_", StringComparison.OrdinalIgnoreCase ) ? key.Substring( "Mail_".Length ) : key);
                if ( Program.TraceLevel > 2 )
                    Trace.WriteLine( key );
            }

            return keys;
        }

        /// <summary>
        /// Splits at each '/' not preceded by a backslash and drops one leading slash:
        /// "dom.local/Sales/East" gives dom.local, Sales and East, while "dom.local/A\/B" keeps
        /// "A\/B" as one part because the escaped slash is stepped over. The last part is always
        /// added, so text without '/' yields one element.
        /// </summary>
        private static string[] SplitPath(string path)
        {
            string rest = path;
            var parts = new List<string>();
			int slashIndex = 0;
            while ((slashIndex = rest.IndexOf('/',slashIndex))!=-1)
            {
				if(slashIndex > 0)
				{
					if (rest[slashIndex-1] != '\\')
					{
						string part = rest.Substring(0, slashIndex);
						rest = rest.Substring(slashIndex+1);
						slashIndex = 0;
						parts.Add(part);
					}
					else slashIndex++;
				}
				else
				{
					rest = rest.Substring(1);
					slashIndex++;
				}
            }
            parts.Add(rest);

            return parts.ToArray();
        }

        /// <summary>
        /// Turns "domain/OU/subOU" into a path listed from the deepest OU up, joined by "\/":
        /// "dom.local/Sales/East" gives "OU=East\/OU=Sales\/DC=dom\/DC=local". An escaped "\/"
        /// inside an OU name becomes ','. Fewer than two parts throws FormatException, and a single
        /// level named BUILTIN or INTERNAL gets "CN\=" in place of "OU=".
        /// </summary>
        private static string ConvertOuToLdapPath(string ouName)
        {
            string[] subNodeHierarchy = SplitPath(ouName);
            if (subNodeHierarchy.Length < 2)
                throw new FormatException();
            string path = string.Empty;
            for (int ldx = subNodeHierarchy.Length - 1; ldx >= 0; ldx--)
            {
                if (ldx == 0)
                {
                    string s = subNodeHierarchy[ldx];

                    string[] subNodeRootDomain = s.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int ldx2 = 0; ldx2 < subNodeRootDomain.Length; ldx2++)
                    {
                        path = string.Concat(path, string.Format(@"DC={0}", subNodeRootDomain[ldx2]),
                                             ldx2 == subNodeRootDomain.Length - 1 ? string.Empty : @"\/");
                    }
                }
                else
                {
                    path += string.Format(@"OU={0}", subNodeHierarchy[ldx]).Replace(@"\/", ",");
                    path += @"\/";
                }
            }

            // Manage Special Cases
            if (subNodeHierarchy.Length == 2 &&
                subNodeHierarchy[1].Equals("BUILTIN", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("OU=", @"CN\=");
            }

            if (subNodeHierarchy.Length == 2 &&
                subNodeHierarchy[1].Equals("INTERNAL", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("OU=", @"CN\=");
            }
            return path;
        }

        /// <summary>
        /// Loads the given attributes on each distinct parent container of the listed users and
        /// copies their first values into each user's CustomParentProperties. One search ORs all
        /// parents under objectCategory=container, lowercased, and results are matched to users by
        /// comparing the entry's Name with user.Parent. Null inputs return early; errors while
        /// collecting parents or building the filter are rethrown, making DoQuery return false,
        /// while search and read errors are only traced.
        /// </summary>
        private void AddParentProperties(ArrayList users, string[] propertyNames)
        {
            if (IsNotInitialized(users, "Not Extended Policy List"))
                return;
            if (IsNotInitialized(propertyNames, "Not Template List"))
                return;
            var parents = new List<string>(users.Count);
            try
            {
                foreach (SUserInfo user in users)
                {
                    if (user == null)
                        Trace.TraceError("Invalid User!");
                    else if (user.Parent != null && !parents.Contains(user.Parent))
                        parents.Add(user.Parent);
                }
                if ( parents.Count < 1 )
                    return;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to collect user parents: " + ex.Message);
                throw;
            }

            var filter = new StringBuilder();
            try
            {
                try
                {
                    // The capacity assumes about 20 characters per parent; it only sizes the
                    // buffer.
                    filter = new StringBuilder( 20 * parents.Count );
                }
                catch
                {
                    throw new Exception( string.Format( "Can't create filter string with capacity for users = {0}", 20*parents.Count ) );
                }
                filter.Append( "(&(objectCategory=container)(|" );
                foreach ( string s in parents )
                {
                    filter.Append( "(" );
                    filter.Append( s );
                    filter.Append( ")" );
                }
                filter.Append( "))" );
            }
            catch ( Exception )
            {
                throw new Exception( string.Format( "Can't append data to filter. length = {0}", filter.Length ) );
            }

            var filterText = filter.ToString().ToLower();

            try
            {
                var domainEntry = taskInfo.Credentials.UseCreds
                             ? new DirectoryEntry( string.Format( "LDAP://{0}", taskInfo.StrDomainName ), taskInfo.Credentials.Login,
                                                   taskInfo.Credentials.Password )
                             : new DirectoryEntry( string.Format( "LDAP://{0}", taskInfo.StrDomainName ) );
                var searcher = new DirectorySearcher(domainEntry) { PageSize = 1000 };
                searcher.ClientTimeout = new TimeSpan(0, 0, NSearchTimeout);
                searcher.Filter = filterText;
                // Paged and timed like the main search, rooted at the task's domain.
                var results = searcher.FindAll();
                foreach (SearchResult sResult in results)
                {
                    var parentEntry = sResult.GetDirectoryEntry();
                    parentEntry.RefreshCache(propertyNames);
                    foreach (SUserInfo user in users)
                    {
                        if (user != null && parentEntry.Name == user.Parent)
                        {
                            user.CustomParentProperties = new Dictionary<string, string>(parentEntry.Properties.Count);
                            foreach (string sPropertyName in parentEntry.Properties.PropertyNames)
                            {
                                try
                                {
                                    if (parentEntry.Properties[sPropertyName] != null && parentEntry.Properties[sPropertyName].Count > 0)
                                    {
                                        user.CustomParentProperties.Add(sPropertyName, parentEntry.Properties[sPropertyName][0].ToString());
                                    }
                                }
                                catch (COMException ex)
                                {
                                    Trace.TraceError(string.Format("Filter for attributes fails: {0}", ex));
                                }
                            }
                        }
                    }
                }
            }
            catch (COMException ex)
            {
                Trace.TraceError(string.Format("Filter for attributes fails: {0}", ex));
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Filter for attributes fails: {0}", ex));
            }
        }

        /// <summary>
        /// Traces that the named value is missing and returns true when it is null.
        /// </summary>
        private bool IsNotInitialized(object value, string name)
        {
            if (value == null)
            {
                Trace.TraceError(name + " is not initialized yet!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the LDAP search timeout in seconds from the SearchTimeout registry value of the product.
        /// The default value is 60.
        /// </summary>
        private static int GetSearchTimeout()
        {
            RegistryKey openedKey = null;
            var searchTimeoutValue = 60;

            try
            {
                // The plain key path is tried first, then the Wow6432Node one.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"Software\EllaVan\Products\PEN", Program.Productcode), false) ??
                                   Registry.LocalMachine.OpenSubKey(string.Format(@"Software\Wow6432Node\EllaVan\Products\PEN", Program.Productcode), false);
                if (key != null)
                {
                    openedKey = key;
                    // The cast needs a DWORD value; any other type throws, is traced, and leaves
                    // the default of 60.
                    searchTimeoutValue = (int)openedKey.GetValue("SearchTimeout", searchTimeoutValue);
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError(@"Reading rgistry parameters fails: {0}", exc);
            }
            finally
            {
                if (openedKey != null)
                    openedKey.Close();
            }

            return searchTimeoutValue;
        }

        /// <summary>
        /// Used by Array.ConvertAll on proxy addresses; a non-string element throws
        /// InvalidCastException, which the catch in ProcessSearchResult logs.
        /// </summary>
        private static string ToStringValue(object value)
        {
            return (string)value;
        }
    }
}
