/*
 * Sends HTML reports over SMTP to managers, administrators and individual users, and sends short
 * text messages through the same mail path. Manager addresses are looked up in Active Directory
 * over LDAP. Subjects and bodies come from template files or CReport, with per-user placeholders
 * filled in. Each failure is appended to lastError and, for most paths, to sentErrors. The admin
 * report embeds sentErrors, so it lists the failures of user or manager sends that ran earlier on
 * the same instance. The user loops check IsCanceled before each user and report progress to Pbar
 * when one is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.DirectoryServices;
using EllaVanLib;

namespace PENLib
{
    ///
    /// Почтовый клиент, рассылающий отчеты
    ///
    public class CMailer
    {
        /// <summary>
        /// Optional progress window; when it is null the user loops write progress to Trace
        /// instead.
        /// </summary>
        public ProgressBarF Pbar;
        /// <summary>
        /// Accumulates one line per failed delivery for the life of the instance; nothing shown
        /// here clears it, and the admin and CSV report bodies read it through StrSentErrors.
        /// </summary>
        private readonly List<string> sentErrors = new List<string>();
        /// <summary>
        /// Passed on to CReport.CreateReportBodyForAdmin when the admin body is built; defaults to
        /// true.
        /// </summary>
        private bool zeroUsrNotify = true;
        /// <summary>
        /// Grows by concatenation: each failure appends text, usually ending in a newline, and
        /// nothing shown here resets it.
        /// </summary>
        private string lastError = string.Empty;

        public CMailer()
        {
        }

        ///
        /// Текст последней ошибки
        ///
        public string LastError
        {
            get
            {
                return this.lastError;
            }
        }

        ///
        /// Ошибки при рассылке
        ///
        public List<string> StrSentErrors
        {
            get
            {
                return this.sentErrors;
            }
        }

        ///
        /// Отправка прервана
        ///
        public bool IsCanceled
        {
            // Read by VerifyCancelation before each user is processed; setting it stops the user
            // loops at the next user rather than in the middle of a send.
            get;
            set;
        }

        /// <summary>
        /// Only affects the generated admin report body; it is forwarded unchanged to
        /// CReport.CreateReportBodyForAdmin.
        /// </summary>
        public bool ZeroUsrNotify
        {
            get
            {
                return this.zeroUsrNotify;
            }
            set
            {
                this.zeroUsrNotify = value;
            }
        }

        ///
        /// Вывести дополнительную информацию и пользователе
        ///
        /// Unchanged input string
        /// Users data
        /// Modified string with user info placed
        private static string ReplaceProperties(string text, SUserInfo user)
        {
            // Replacement is sequential in the order MProps, CustomProperties,
            // CustomParentProperties, then %Login%, so a value inserted by an earlier pass that
            // itself contains %Name% can be replaced again by a later pass. Example: "Dear
            // %Login%" for SAmAccountName "user1" becomes "Dear user1".
            string result = text;
            if (user.MProps != null)
            {
                foreach (DictionaryEntry property in user.MProps)
                {
                    // Each key is wrapped in percent signs, so a key Dept replaces every
                    // occurrence of %Dept%; matching is case-sensitive, as string.Replace is
                    // ordinal.
                    result = result.Replace(@"%" + property.Key + @"%", property.Value.ToString());
                }
            }

            if (user.CustomProperties != null)
            {
                foreach (KeyValuePair<string, string> kv in user.CustomProperties)
                {
                    result = result.Replace(@"%" + kv.Key + @"%", kv.Value.ToString());
                }
            }

            if (user.CustomParentProperties != null)
            {
                foreach (KeyValuePair<string, string> kv in user.CustomParentProperties)
                {
                    result = result.Replace(@"%" + kv.Key + @"%", kv.Value.ToString());
                }
            }

            // %Login% is replaced last, so a property with the key Login already took its place in
            // one of the loops above.
            result = result.Replace(@"%Login%", user.SAmAccountName);
            return result;
        }
        ///
        /// Отправка отчета менеджерам
        ///
        public void SendMailToManagers(CTaskInfo ti, Hashtable managers, string body)
        {
            // Returns without touching the error state when manager notification is off.
            if (!ti.BNotifyManagers) return;
            // Each managers entry has an LDAP path of the manager as its key and an ArrayList of
            // that manager's users as its value.
            foreach (DictionaryEntry manager in managers)
            {
                // Starts as the raw key and becomes the displayName if the directory entry has
                // one; it is used only in error texts.
                string strManagerName = manager.Key as string;
                try
                {
                    string strManagerEmail = string.Empty;
                    string strDomainPath = string.Format(@"LDAP://{0}", ti.StrDomainName);
                    DirectoryEntry user = null;
                    try
                    {
                        // First attempt: bind directly to the key as an LDAP path, with the task's
                        // credentials when UseCreds is set, and read mail and displayName.
                        user = ti.Credentials.UseCreds 
                                    ? new DirectoryEntry(string.Format(@"LDAP://{0}", manager.Key), ti.Credentials.Login, ti.Credentials.Password) 
                                    : new DirectoryEntry(string.Format(@"LDAP://{0}",manager.Key));
                        if (user.Properties.Contains("mail")) strManagerEmail = (string)user.Properties["mail"][0];
                        if (user.Properties.Contains("displayName")) strManagerName = (string)user.Properties["displayName"][0];
                        user.Dispose();

                        // The first lookup succeeded but gave no mail value, so a trace is written
                        // before the fallback search below.
                        if (String.IsNullOrEmpty(strManagerEmail))
                        {
                            Trace.TraceError(string.Format(StringDecoder.DecodeString(-1679862938), manager.Key));
                        }
                    }
                    catch
                    {
                        // Any bind or read failure is only traced; the fallback search below still
                        // runs because strManagerEmail is still empty.
                        Trace.TraceError(String.Format("SendMailToManagers: Error issue search {0}", manager.Key));
                    }

                    // Fallback: search the whole domain for a user whose sAMAccountName is derived
                    // from the key.
                    if (String.IsNullOrEmpty(strManagerEmail))
                    {
                        string[] props =  new[] {"displayName", "mail"};

                        DirectoryEntry domainEntry = ti.Credentials.UseCreds 
                        ? new DirectoryEntry(strDomainPath, ti.Credentials.Login, ti.Credentials.Password) 
                        : new DirectoryEntry(strDomainPath);

                        // The key is lowercased, cut off at the first occurrence of one marker
                        // string, and has three characters removed where a second marker starts.
                        // The result is used as the sAMAccountName value.
                        string accountName = manager.Key.ToString();
                        accountName = accountName.ToLower();
                        int index = accountName.IndexOf(StringDecoder.DecodeString(-1679854624));
                        if (index >= 0)
                        {
                            accountName = accountName.Remove(index, accountName.Length - index);
                        }
                        index = accountName.IndexOf(StringDecoder.DecodeString(-1679862564));
                        if (index >= 0)
                        {
                            // Removes exactly three characters starting at the marker; this
                            // assumes the key has at least three characters from that point on,
                            // otherwise Remove throws and the outer catch handles it.
                            accountName = accountName.Remove(index, 3);
                        }

                        // The account name is escaped before it goes into the filter, so
                        // characters such as '*' or '(' in the key can't change the meaning of the
                        // query.
                        DirectorySearcher search = new DirectorySearcher(domainEntry, string.Format(@"(&(objectClass=user)(sAMAccountName={0}))", EscapeLdapFilterValue(accountName)),
                                                                         props, SearchScope.Subtree);

                        SearchResult res = search.FindOne();

                        // FindOne returns null when there is no match; the manager is then
                        // reported below as having no email address.
                        if (res != null)
                        {
                            user = res.GetDirectoryEntry();

                            if (user.Properties.Contains("mail")) strManagerEmail = (string) user.Properties["mail"][0];
                            user.Dispose();
                        }
                        search.Dispose();
                        domainEntry.Dispose();
                    }

                    // The value is cast to ArrayList; any other value type throws here and reaches
                    // the outer catch.
                    var managedUsers = (ArrayList)manager.Value;
                    // A manager with no users gets no mail and no error entry.
                    if (managedUsers.Count > 0)
                    {
                        // The users are sorted in place with PenObjectComparer before the report
                        // is built, so the caller's list is reordered.
                        managedUsers.Sort(new PenObjectComparer());
                        if (!string.IsNullOrEmpty(strManagerEmail))
                        {
                            MailMessage mess = new MailMessage();
                            // The template file is opened once per manager, and only its label
                            // (the subject) is used here.
                            var template = OpenPenTemplate(ti.ManagerReportTemplate);
                            string subject = template.GetLabel();
                            mess.Subject = !string.IsNullOrEmpty(subject) ? subject : Resources2.GetResourceString35();
                            mess.Subject = mess.Subject.Replace(@"%domain%", ti.StrDomainName);
                            mess.IsBodyHtml = true;
                            // A non-empty body argument is sent unchanged to every manager; only
                            // when it is empty is a per-manager report built from that manager's
                            // users.
                            mess.Body = body.Length > 0? body : CReport.CreateReportBodyForManager(ti, managedUsers);
                            if (String.IsNullOrEmpty(mess.Body))
                            {
                                // An empty generated report skips this manager silently and moves
                                // on to the next entry.
                                continue;
                            }
                            try
                            {
                                mess.To.Add(strManagerEmail);
                                // One MailSender is created per manager from the task settings and
                                // the program-wide SMTP timeout.
                                var mailSender = new MailSender(ti, mess, Program.SMTPTimeout);
                                mailSender.SmartSendMail();
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("Message sent failed: " + ex);
                                lastError += @"Problem with sending report to '" + strManagerName + @"': " + ex.Message + Environment.NewLine;
                                sentErrors.Add("Problem with sending report to " + strManagerName);
                                CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString50(), mess.To, ex.Message));
                            }
                        }
                        else
                        {
                            // Reached when neither the direct bind nor the search produced a mail
                            // value.
                            lastError += @"Problem with sending report to '" + strManagerName + @"': there is no email address " + Environment.NewLine;
                            sentErrors.Add(@"Problem with sending report to '" + strManagerName + @"': there is no email address ");
                            Trace.TraceWarning(string.Format("SendMailToManagers: There is no strLogins for manager {0}", manager.Key));
                        }
                    }
                }
                catch (Exception ex)
                {
                    lastError += @"Problem with sending report to " + strManagerName + @": " + ex.Message + Environment.NewLine;
                    sentErrors.Add("Problem with sending report to " + strManagerName);
                    CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862381), StringDecoder.DecodeString(-1679862417) + ex.Message);
                    Trace.TraceError(string.Format("SendMailToManagers: Error during sending report to manager with message{0}", ex.Message));
                    return;
                }
            }
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP search filter values as a backslash and
        /// two hex digits. Example: "a*b(c)" becomes "a\2ab\28c\29". All other characters are
        /// copied unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// 
        /// открывает шаблоны для письма (или нулевой шаблон, если программа бесплатная
        /// 
        private ConfigParser OpenPenTemplate(string path)
        {
            // Templates are read only in the full version and only if the file exists; otherwise
            // an empty ConfigParser is returned, and callers fall back to a resource string when
            // its label is empty.
            if (Program.MbFullVersion && File.Exists(path))
            {
                string xml = File.ReadAllText(path);
                return new ConfigParser(xml);
            }
            return new ConfigParser();
        }

        ///
        /// Отправка отчета Администраторам
        ///
        public bool SendMailToAdmins(CTaskInfo ti, ArrayList lstUsers, string body)
        {
            // Returns true in every path, so the result doesn't show whether the admin mail was
            // delivered; failures appear only in lastError and the event log.
            if (!ti.BNotifyAdmins)
            {
                return true;
            }

            // In CSV mode the report goes out as an attachment, one message per admin address, and
            // the HTML path below is skipped.
            if (ti.IsUseCSV)
            {
                SendCSVReport(ti, lstUsers);
                return true;
            }
            
            var mess = new MailMessage();
            var template = OpenPenTemplate(ti.AdminReportTemplate);
            string subject = template.GetLabel();
            mess.Subject = !string.IsNullOrEmpty(subject) ? subject : Resources2.GetResourceString35();
            mess.Subject = mess.Subject.Replace(@"%domain%", ti.StrDomainName);
            mess.IsBodyHtml = true;
            // A caller-supplied body wins; otherwise the body is generated and includes the
            // current sentErrors, so earlier user and manager sends should have finished first.
            if (body.Length > 0)
            {
                mess.Body = body;
            }
            else
            {
                mess.Body = CReport.CreateReportBodyForAdmin(ti, lstUsers, StrSentErrors.ToArray(), ZeroUsrNotify);
            }
            
            try
            {
                // All admin addresses are put on one message and sent once; an invalid address
                // throws out of the loop before anything is sent.
                foreach (string str in ti.LstAdminAddrs)
                {
                    mess.To.Add(str);
                }
                var mailSender = new MailSender(ti, mess, Program.SMTPTimeout);
                mailSender.SmartSendMail();
            }
            catch (Exception ex)
            {
                // Unlike the CSV path, a failure here is not added to sentErrors.
                Trace.TraceError("SendMailToAdmins: " + ex);
                lastError = lastError + "Problem with sending report to admins: " + ex.Message + Environment.NewLine;
                CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString50(), mess.To, ex.Message));
            }

            return true;
        }

        private void SendCSVReport(CTaskInfo ti, ArrayList users)
        {
            // The CSV file path comes from a resource string, so every run writes to and deletes
            // the same path.
            string filePath = Resources2.GetResourceString05();
            try
            {
                // The CSV file is disposed before CleanUp runs, so the file can be deleted after
                // the mail is sent.
                using (CsvFile file = new CsvFile(filePath))
                {
                    CSVReportBuilder reportBuilder = new CSVReportBuilder(file);

                    var template = OpenPenTemplate(ti.AdminReportTemplate);
                    // The builder fills the file from the user list, using the lookup from the
                    // admin template.
                    ReportDirector.Construct(reportBuilder, users, template.GetLookup());

                    // The attachment is created inside CreateCSVReportMessage and returned through
                    // the out parameter so this finally block can dispose it even if sending
                    // throws.
                    Attachment csvReportAttachment = null;
                    try
                    {
                        MailMessage mess = CreateCSVReportMessage(ti, reportBuilder, out csvReportAttachment);
                        SendMessageToAdmins(mess, ti);
                    }
                    finally
                    {
                        if (csvReportAttachment != null)
                        {
                            csvReportAttachment.Dispose();
                        }
                    }
                }
                // Not reached if building or sending throws; in that case the catch below sends an
                // error mail instead and the file is not deleted.
                CleanUp(filePath);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("SendMailToAdmins: CSV: Exception {0}", ex));
                // A failure while building the CSV or sending it is reported by mail to the same
                // admin list, with the exception message in the body.
                SendErrorMessageToAdmin(ti, ex);
            }
        }

        private void SendErrorMessageToAdmin(CTaskInfo ti, Exception ex)
        {
            MailMessage message = CreateErrorCSVReportMessage(ti, ex);
            SendMessageToAdmins(message, ti);
        }

        private void CleanUp(string filepath)
        {
            try
            {
                // File.Delete does not throw for a missing file; other I/O failures are traced and
                // ignored.
                File.Delete(filepath);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("SendMailToAdmins: CSV: Removing file {0} error: {1}", filepath, ex));
            }
        }

        /// <summary>
        /// Sends the same message once per admin address by clearing To each time, so one bad
        /// address only loses that recipient's copy and the rest are still tried.
        /// </summary>
        private void SendMessageToAdmins(MailMessage mess, CTaskInfo ti)
        {
            Trace.TraceInformation(string.Format("SendMessagesToAdmins: CSV: Number of admin addresses {0}", ti.LstAdminAddrs.Count));
            foreach (string str in ti.LstAdminAddrs)
            {
                // Clearing first means that after an Add failure the next iteration starts with an
                // empty recipient list.
                mess.To.Clear();

                try
                {
                    mess.To.Add(str);
                    var mailSender = new MailSender(ti, mess, Program.SMTPTimeout);
                    mailSender.SmartSendMail();                    
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("SendMailToAdmins: CSV: Message cannot be sent: {0}", ex));
                    // Failures go to lastError and the event log but not to sentErrors.
                    lastError += string.Format("Problem with sending report to admins: {0}{1}", ex.Message, Environment.NewLine);
                    CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString51(), mess.To, ex.Message));
                }
            }

            Trace.TraceInformation(StringDecoder.DecodeString(-1679861844));
        }

        private MailMessage CreateCSVReportMessage(CTaskInfo ti, CSVReportBuilder csvReport, out Attachment csvAttachment)
        {
            MailMessage mess = new MailMessage();

            var template = OpenPenTemplate(ti.AdminReportTemplate);
            
            // The attachment is built from the stream or content returned by GetReport and added
            // to the message; the caller disposes it after sending.
            csvAttachment = new Attachment(csvReport.GetReport());
            mess.Attachments.Add(csvAttachment);
            // The body is generated by CReport from the task and the current sentErrors; the
            // template argument passed in is not used.
            mess.Body = FormMessageBody(ti, template);
            mess.IsBodyHtml = true;
            // The template label is the subject if it is non-empty; otherwise a resource string is
            // used. In both cases %domain% is then filled in.
            mess.Subject = string.IsNullOrEmpty(template.GetLabel()) ? Resources2.GetResourceString35() : template.GetLabel();
            mess.Subject = mess.Subject.Replace(@"%domain%", ti.StrDomainName);

            return mess;
        }

        private string FormMessageBody(CTaskInfo ti, ConfigParser template)
        {
            return CReport.CreateReportBodyForCSVAdmin(ti, StrSentErrors.ToArray());
        }

        /// <summary>
        /// Builds the error mail sent when the CSV report fails; it takes its subject the same way
        /// as the regular CSV mail, so the two are told apart by the body.
        /// </summary>
        private MailMessage CreateErrorCSVReportMessage(CTaskInfo ti, Exception ex)
        {
            MailMessage mailMessage = new MailMessage();
            var penTemplate = OpenPenTemplate(ti.AdminReportTemplate);
            mailMessage.Body = FormErrorReportBody(ti, ex.Message);
            mailMessage.IsBodyHtml = true;
            mailMessage.Subject = string.IsNullOrEmpty(penTemplate.GetLabel()) ? Resources2.GetResourceString35() : penTemplate.GetLabel();
            mailMessage.Subject = mailMessage.Subject.Replace(@"%domain%", ti.StrDomainName);
            return mailMessage;
        }

        private string FormErrorReportBody(CTaskInfo ti, string exceptionMessage)
        {
            return CReport.CreateErrorReportBodyForCSVAdmin(ti, StrSentErrors.ToArray(), exceptionMessage);
        }
        
        /// 
        /// Отправка отчета по пользователям
        /// 
        public bool SendMailToUsers(CTaskInfo ti, ArrayList lstUsers, string templateFname)
        {
            
            // The SMTP settings are copied from the task once; BUseAlterFromAddress picks the
            // alternate From address over the normal one.
            var smtpSettings = new SMTPSettings
            {
                SmtpAuth = ti.SmtpAuth,
                SmtpPass = ti.SmtpPass,
                SmtpPort = ti.SmtpPort,
                SmtpServer = ti.SmtpServer,
                SmtpUserName = ti.SmtpUserName,
                SmtpUseSSL = ti.SmtpUseSSL,
                UseSSLImplicit = ti.UseSSLImplicit,
                SmtpUserFrom = ti.BUseAlterFromAddress ? ti.StrAlterFrom : ti.SmtpUserFrom
            };

            // Returns true at once, without sending, when both user mail and SMS are off.
            if (ti.BNotifyUser || ti.SendSms)
            {
                int current = 0;
                int step = 1;
                if (Pbar != null)
                {
                    Pbar.ShowTitle(Resources2.GetResourceString40());
                    Pbar.ShowProgress(0, "Preparing to send reports");
                    Pbar.min = 0;
                    // The maximum is the full list size, at least 1. step is one percent of it:
                    // with 250 users step is 2, so the bar is redrawn on every second user and on
                    // the last one; with fewer than 200 users step is 1.
                    Pbar.max = lstUsers.Count;
                    if (Pbar.max < 1) Pbar.max = 1;
                    // The counter continues from the bar's current value rather than from zero.
                    current = Pbar.current;
                    step = Pbar.max/100;
                    if (step < 1) step = 1;
                }
                else
                {
                    Trace.TraceInformation("Preparing to send reports");
                    Trace.TraceInformation("{0} user reports need to be sent", lstUsers.Count);
                }

                foreach (SUserInfo user in lstUsers)
                {
                    // Users flagged by accountExpires are skipped here; they are handled by
                    // SendMailToUsersWithExpiringAccounts.
                    if (user.accountExpires)
                    {
                        continue;
                    }

                    try
                    {
                        Trace.TraceInformation("Processing mail for {0} in {1}", user.SAmAccountName, user.Parent);
                        // Throws when IsCanceled is set. The catch below recognizes it by its
                        // message and returns false without trying the remaining users.
                        VerifyCancelation();
                        if (Pbar != null)
                        {
                            current++;
                            // The non-short-circuit '|' evaluates both sides; the bar is updated
                            // when the counter is a multiple of step or equals max.
                            if (current%step == 0 | current == Pbar.max)
                                Pbar.ShowProgress(current, string.Format("Processed {0} of {1}", Pbar.current, Pbar.max));
                        }

                        // A new MailSender is made for each user from the shared settings.
                        var mSender = new MailSender(smtpSettings, Program.SMTPTimeout);

                        // The SMS is sent before the mail, and only in the full version. Both
                        // helpers catch their own exceptions, so one failing doesn't stop the
                        // other.
                        if (ti.SendSms && Program.MbFullVersion)
                        {
                            SendSms(ti, templateFname, user, mSender);
                        }

                        if (ti.BNotifyUser)
                        {
                            SendUserMail(ti, templateFname, user, mSender);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The cancellation exception is recognized by comparing its message with
                        // the text VerifyCancelation throws. It is logged and makes the method
                        // return false.
                        if (ex.Message == StringDecoder.DecodeString(-1679853392))
                        {
                            Trace.TraceError("SendMailToUsers: User's messages were not sent: " + ex);
                            lastError = lastError + StringDecoder.DecodeString(-1679861981) + user.SAmAccountName + @"': " + ex.Message + Environment.NewLine;
                            Trace.TraceInformation(ex + " " + ex.StackTrace);
                            CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString52(), user.SAmAccountName, ex.Message));
                            return false;
                        }
                        
                        // Any other exception is recorded, and the loop carries on with the next
                        // user.
                        Trace.TraceError("SendMailToUsers: User's messages were not sent: " + ex);
                        sentErrors.Add("Problem with sending report for " + user.SAmAccountName + ": '" + ex.Message);
                        CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString52(), user.SAmAccountName, ex.Message));
                        
                    }
                }
            }

            return true;
        }


        private void SendUserMail(CTaskInfo ti, string templateFname, SUserInfo user, MailSender mSender)
        {
            try
            {
                // A user without addresses is skipped with a warning. In console runs an exception
                // is thrown instead; the catch below records it in lastError and sentErrors.
                if (user.SEmail.Length == 0)
                {
                    Trace.TraceWarning("SendUserMail: there is no Email for user " + user.SAmAccountName + ". Report wasn't send");
                    if (Program.IsConsoleRun)
                    {
                        throw new Exception("No e-mail address in AD");
                    }
                    return;
                }

                // With no template override, the template is chosen from NDayExpPeriodNotify and
                // UserReportTemplates, which are indexed in parallel.
                if (string.IsNullOrEmpty(templateFname))
                {
                    // Single-notification mode: index 0 is a threshold. Example: with
                    // NDayExpPeriodNotify {14, 7, 3} and 5 days left, 14 >= 5 sends
                    // UserReportTemplates[0]; with 20 days left the else branch below runs.
                    if (ti.BSingleUsrExp && ti.NDayExpPeriodNotify[0] >= user.NDaysToExp)
                    {
                        var message = CreateUserMailMessage(ti.UserReportTemplates[0], user,
                            ti.StrDomainName, DateTime.Now.ToString(), true);

                        mSender.SmartSendMail(message);
                    }
                    else
                    {
                        // The search starts at index 1, so index 0 (the single-mode threshold)
                        // never matches. Mail is sent only on an exact match: with {14, 7, 3}, 7
                        // days left gives index 1 and UserReportTemplates[1], while 5 days left
                        // gives -1 and nothing is sent.
                        int mIndex = Array.IndexOf(ti.NDayExpPeriodNotify, user.NDaysToExp, 1);
                        if (mIndex > 0)
                        {
                            if (ti.NDayExpPeriodNotify[mIndex] < user.NDaysToExp)
                            {
                                return;
                            }
                            var message = CreateUserMailMessage(ti.UserReportTemplates[mIndex],
                                user, ti.StrDomainName, DateTime.Now.ToString(), true);
                            
                            mSender.SmartSendMail(message);
                        }
                        else
                        {
                            Trace.TraceInformation("SendUserMail: User result is not send id:{0} (NDaysToExp failed)", user.SAmAccountName);
                        }
                    }
                }
                else
                {
                    // An explicit template file overrides the day-based choice for every user.
                    var message = CreateUserMailMessage(templateFname, user, ti.StrDomainName, DateTime.Now.ToString(), true);
                    mSender.SmartSendMail(message);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or sending is recorded here and not thrown, so
                // SendMailToUsers goes on to the next step for this user.
                lastError = lastError + "Problem with sending report for " + user.SAmAccountName + ": " + "'" + ex.Message + Environment.NewLine;
                sentErrors.Add("Problem with sending report for " + user.SAmAccountName + ": " + "'" + ex.Message);
            }
        }

        private void SendSms(CTaskInfo ti, string templateFname, SUserInfo user, MailSender mSender)
        {
            try
            {
                // The SMS address comes from the AD property named by StrPropertyForEmailAdress.
                // Without it, nothing is sent; console runs also throw, and the catch below
                // records the error again together with sentErrors.
                if (string.IsNullOrEmpty(user.EmailNameFromProperty))
                {
                    Trace.TraceWarning(string.Format("SendUserMail: SMS: There is {0} property for user in AD. Message wasn't send", ti.StrPropertyForEmailAdress));
                    lastError = lastError + "Problem with sending SMS for " + user.SAmAccountName + ": " + string.Format("Property {0} not found for user in AD", ti.StrPropertyForEmailAdress) + Environment.NewLine;
                    if (Program.IsConsoleRun)
                    {
                        throw new Exception(string.Format("Property {0} not found for user in AD", ti.StrPropertyForEmailAdress));
                    }
                    return;
                }
                if (string.IsNullOrEmpty(templateFname))
                {
                    // Same scheme as for user mail, using the SMS arrays. But when single mode is
                    // on and the threshold is below the days left, neither branch runs, so no SMS
                    // is sent and nothing is traced.
                    if (ti.BSmsSingleUsrExp && ti.NSmsDayExpPeriodNotify[0] >= user.NDaysToExp)
                    {

                        var message = CreateUserMailMessage(ti.UserSmsReportTemplates[0], user,
                            ti.StrDomainName, string.Empty, false);

                        mSender.SmartSendMail(message);
                    }
                    else if (!ti.BSmsSingleUsrExp)
                    {
                        // Only an exact match of the remaining days at index 1 or higher selects a
                        // template; index 0 is reserved for the single-mode threshold.
                        int mIndex = Array.IndexOf(ti.NSmsDayExpPeriodNotify, user.NDaysToExp, 1);
                        if (mIndex > 0)
                        {
                            if (ti.NSmsDayExpPeriodNotify[mIndex] < user.NDaysToExp)
                            {
                                return;
                            }

                            // The SMS message is built with an empty title and isNotSms false, so
                            // it has no HTML wrapper.
                            var message = CreateUserMailMessage(ti.UserSmsReportTemplates[mIndex],
                                user, ti.StrDomainName, string.Empty, false);
                            mSender.SmartSendMail(message);
                        }
                        else
                        {
                            Trace.TraceInformation("SendUserMail: SMS: User result is not send: id:{0} (NDaysToExp failed)", user.SAmAccountName);
                        }
                    }
                }
                else
                {

                    var message = CreateUserMailMessage(templateFname, user, ti.StrDomainName, string.Empty, false);
                    mSender.SmartSendMail(message);
                }

            }
            catch (Exception ex)
            {
                // Compared with the cancellation text; here that case is only logged and not
                // rethrown, so the caller's loop carries on.
                if (ex.Message == StringDecoder.DecodeString(-1679853392))
                {
                    Trace.TraceError("SendUserMail: messages were not sent: " + ex);
                    lastError = lastError + ex.Message + Environment.NewLine;
                    Trace.TraceInformation(ex.Message + " " + ex.StackTrace);
                    CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString52(), user.SAmAccountName, ex.Message));
                }
                else
                {
                    Trace.TraceError("SendUserMail: messages were not sent: " + ex);
                    lastError += string.Format("Problem with sending report for {0}: '{1}", user.SAmAccountName, ex.Message);
                    sentErrors.Add("Problem with sending SMS for " + user.SAmAccountName + ": " + "'" + ex.Message);
                    CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString52(), user.SAmAccountName, ex.Message));
                }
            }
        }
        
        ///
        /// Generates Message that can be used to send report to a user
        ///
        ///         Path to template
        ///         Provider of inforamtion about users
        ///         Name of the domain
        ///         Generation Time
        ///         Set to true if a message should include regular strings (Report Header, Subject, Body), false if a message is addressed to mobile phone in SMS format
        public static MailMessage CreateUserMailMessage(string templatePath, SUserInfo user,
                                                         string strDomainName,
                                                         string strForTitle, bool isNotSms)
        {
            // The template is read by CustomMailReport. The version flag is passed with it, so
            // what the free version reads from the template is decided there.
            var customReport = new CustomMailReport(templatePath, Program.MbFullVersion);
            
            MailMessage mess = new MailMessage();
            // For mail, every address in SEmail is tried. An address that
            // MailAddressCollection.Add rejects is traced and skipped, so the message can end up
            // with no recipients.
            if (isNotSms)
            {
                foreach (string address in user.SEmail)
                {
                    try
                    {
                        mess.To.Add(address);
                    }
                    catch (Exception)
                    {
                        Trace.TraceWarning("Error when sending Email to: " + user.SAmAccountName + " " + address);
                    }
                }
            }
            else
            {
                // For SMS the only recipient is the address taken from the configured property.
                // Without it, an exception is thrown outside console runs.
                if (!string.IsNullOrEmpty(user.EmailNameFromProperty))
                {
                    mess.To.Add(user.EmailNameFromProperty);
                }
                else
                {
                    //isn't actually used in Console
                    if (!Program.IsConsoleRun)
                    {
                        throw new Exception(@"There is no telephone number present");
                    }
                }
            }
            
            // The template subject, or a resource default, gets its user placeholders first and
            // %domain% second. So a user property with the key domain takes precedence over the
            // domain name.
            string localSubject = string.IsNullOrEmpty(customReport.Subject) ? Resources2.GetResourceString36() : customReport.Subject;
            localSubject = ReplaceProperties(localSubject, user);
            mess.Subject = localSubject.Replace(@"%domain%", strDomainName);

            // The default header is a resource string followed by a line break. %ReportGenerator%
            // is replaced with the value from AD_Utils.GetServer().
            string localHeader = string.IsNullOrEmpty(customReport.Header) ? Resources2.GetResourceString34() + "<br />" : customReport.Header;
            localHeader = localHeader.Replace("%ReportGenerator%", EllaVanLib.AD_Utils.GetServer());

            // Only mail gets the HTML and PRE wrapper and a title line that includes strForTitle;
            // for SMS the body is just the header with its placeholders filled in.
            string body = isNotSms ? "<HTML><PRE> " + Resources2.GetResourceString43() + string.Format(Resources2.GetResourceString44(), strForTitle) + "<br /><br />" : string.Empty;
            body += ReplaceProperties(localHeader, user);
            body += (isNotSms ? @"</PRE></HTML>" : string.Empty);
            //получаем лист с линкедресурсами
            
            if (isNotSms)
            {
                // Must run before the view is created: it rewrites image paths in body to cid:
                // references, and those references have to match the ContentIds of the resources
                // added to the view.
                var linkedResources = GetListOfLinkedResources(ref body);
                // The HTML alternate view carries the embedded images; the same HTML is also put
                // in Body below.
                AlternateView av = AlternateView.CreateAlternateViewFromString(body, null, "text/html");

                foreach (var linkedResource in linkedResources)
                    av.LinkedResources.Add(linkedResource);

                mess.AlternateViews.Add(av);
                mess.IsBodyHtml = true;
                
            }
            // For SMS, HTML tags are removed so the text arrives as plain text.
            mess.Body += isNotSms ? body : sessioninterfaces.Shared_Methods.RemoveHTMLTags(body);

            return mess;
        }

        ///
        /// Вытаскивает из тэгов IMG пути к картинкам и преобразует их в Linked Resources
        ///
        /// строка для тела письма
        /// возвращает список линкед ресурсов из исходной строки
        private static IEnumerable<LinkedResource> GetListOfLinkedResources(ref string body)
        {
            // For each match of imageRx, group 1 is taken as an image file path. Only paths that
            // exist on disk and have a .jpg, .gif, .jpeg, .jfif or .png extension, compared
            // case-insensitively, become linked resources.
            Regex imageRx = null;
            List<LinkedResource> list = new List<LinkedResource>();
            string result = body;

            if (string.IsNullOrEmpty(body))
                return list;
            
            try
            {
                imageRx = new Regex("]+(?( )|>))");
                for (Match match = imageRx.Match(body); match.Success; match = match.NextMatch())
                    if (match.Groups.Count > 1)
                    {
                        string filepath = match.Groups[1].Value;
                        string extension = Path.GetExtension(filepath);

                        if (File.Exists(filepath) && extension != null)
                            if (extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                extension.Equals(".gif", StringComparison.OrdinalIgnoreCase) ||
                                extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                extension.Equals(".jfif", StringComparison.OrdinalIgnoreCase) ||
                                extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                            {
                                var res = new LinkedResource(filepath);
                                // The ContentId is a new GUID in "N" format (32 hex digits, no
                                // dashes), so each image gets its own id, even if the same file
                                // appears twice.
                                res.ContentId = Guid.NewGuid().ToString("N");
                                list.Add(res);

                                // Only the quoted form of the path is replaced, and the quotes go
                                // with it. So src="C:\img\a.png" becomes src=cid: followed by the
                                // 32-digit id, and an unquoted path is left unchanged.
                                result = result.Replace("\"" + filepath + "\"", @"cid:" + res.ContentId);
                            }
                    }
            }
            catch (Exception e)
            {
                //если не получилось создать регекс - 
                Trace.TraceError(e.ToString());
                // On any exception the body is left as it was and no resources are returned, so
                // the mail goes out without embedded images.
                result = body;
                list.Clear();
            }

           // The rewritten text is written back through the ref parameter, so the caller builds
           // its HTML view from the cid version.
           body = result;
            return list;
        }

        #region send user's mails

        /// <summary>
        /// Throws ApplicationException with a fixed message; the callers compare exception messages
        /// against this same text to tell cancellation from send failures.
        /// </summary>
        private void VerifyCancelation()
        {
            if (IsCanceled)
            {
                throw new ApplicationException(StringDecoder.DecodeString(-1679853392));
            }
        }
        
        ///
        /// Отправка отчета по пользователям, аккаунты которых истекают
        ///
        public bool SendMailToUsersWithExpiringAccounts(CTaskInfo ti, List<SUserInfo> lstUsers, string templateFname)
        {
            
            var smtpSettings = new SMTPSettings
            {
                SmtpAuth = ti.SmtpAuth,
                SmtpPass = ti.SmtpPass,
                SmtpPort = ti.SmtpPort,
                SmtpServer = ti.SmtpServer,
                SmtpUserName = ti.SmtpUserName,
                SmtpUseSSL = ti.SmtpUseSSL,
                UseSSLImplicit = ti.UseSSLImplicit,
                SmtpUserFrom = ti.BUseAlterFromAddress ? ti.StrAlterFrom : ti.SmtpUserFrom
            };

            // Does nothing and returns true unless BSingleAccountExp is set on the task.
            if (ti.BSingleAccountExp)
            {
                Trace.TraceInformation(StringDecoder.DecodeString(-1679860880));
                int current = 0;
                int step = 1;
                if (Pbar != null)
                {
                    Pbar.ShowTitle(Resources2.GetResourceString40());
                    Pbar.ShowProgress(0, "Preparing to send reports");
                    Pbar.min = 0;
                    // The maximum counts every user in the list, but the counter only moves for
                    // users that pass the filter below, so the bar can stop short of the maximum.
                    Pbar.max = lstUsers.Count;
                    if (Pbar.max < 1) Pbar.max = 1;
                    current = Pbar.current;
                    step = Pbar.max/100;
                    if (step < 1) step = 1;
                }
                else
                {
                    Trace.TraceInformation("Preparing to send reports");
                    Trace.TraceInformation("{0} user reports need to be sent", lstUsers.Count);
                }

                foreach (SUserInfo user in lstUsers)
                {
                    // Only users flagged by accountExpires that have at least one mail address are
                    // processed; the others are skipped without a trace or an error entry.
                    if (user.accountExpires && user.SEmail.Length != 0)
                    {
                        try
                        {
                            Trace.TraceInformation("Processing mail for {0} in {1}", user.SAmAccountName, user.Parent);
                            VerifyCancelation();
                            if (Pbar != null)
                            {
                                current++;
                                if (current%step == 0 | current == Pbar.max)
                                    Pbar.ShowProgress(current, string.Format("Processed {0} of {1}", Pbar.current, Pbar.max));
                            }

                            var mailSender = new MailSender(smtpSettings, Program.SMTPTimeout);

                            if (user.SEmail.Length == 0)
                            {
                                throw new Exception("No e-mail address in AD");
                            }

                            if (string.IsNullOrEmpty(templateFname))
                            {
                                // With no override, AccountExpTemplate is used for every user; the
                                // title carries the current local time as text.
                                var message = CreateUserMailMessage(ti.AccountExpTemplate, user, ti.StrDomainName, DateTime.Now.ToString(), true);
                                mailSender.SmartSendMail(message);
                            }
                            else
                            {
                                var message = CreateUserMailMessage(templateFname, user, ti.StrDomainName, DateTime.Now.ToString(), true);
                                mailSender.SmartSendMail(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Cancellation returns false at once; the remaining users are not
                            // tried.
                            if (ex.Message == StringDecoder.DecodeString(-1679853392))
                            {
                                Trace.TraceError("SendMailToUsersWithExpiringAccounts: User's messages were not sent: " + ex);
                                lastError = lastError + ex.Message;
                                Trace.TraceInformation(ex.Message + " " + ex.StackTrace);
                                CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString52(), user.SAmAccountName, ex.Message));
                                return false;
                            }
                            
                            Trace.TraceError("SendMailToUsersWithExpiringAccounts: User's messages were not sent: " + ex);
                            // Unlike the other paths, these lastError entries end without a
                            // newline, so consecutive failures run together on one line.
                            lastError = lastError + "Problem with sending report for " + user.SAmAccountName + ": " + "'" + ex.Message;
                            sentErrors.Add("Problem with sending report for " + user.SAmAccountName + ": " + "'" + ex.Message);
                            CEventLog.GetInstance().LogEvent(StringDecoder.DecodeString(-1679862287), string.Format(Resources2.GetResourceString52(), user.SAmAccountName, ex.Message));
                        }
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
