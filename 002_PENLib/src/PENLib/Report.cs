/*
 * Builds the HTML bodies of report messages and writes delimited text files. Every report method
 * except CreateReportBodyError loads a template through CreateReport, then appends in turn a dated
 * header, the template's head text, licence, support and update notices, any failure lines, an
 * optional user table and the template tail. In that tail, CReportStyle.PDC_STRING is replaced by
 * the value of AD_Utils.GetServer(). Those methods catch any exception and return the formatted
 * error text in place of the report. CsvFile writes delimited values line by line to a file.
 * CSVReportBuilder feeds it a header and rows, and its GetReport must come last because it closes
 * the writer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Globalization;
using EllaVanLib;

namespace PENLib
{
    /// <summary>
    /// Stateless report composers; each public method builds one complete HTML document as a string
    /// and keeps nothing between calls.
    /// </summary>
    public static class CReport
    {

        /// <summary>
        /// Parses the template file only when Program.MbFullVersion is set and the file exists; in
        /// every other case the parameterless ConfigParser is used. The callers treat
        /// Report.IsFallback() as the signal to skip the template head text and to add a notice
        /// line instead.
        /// </summary>
        private static ConfigParser CreateReport(string fileName)
        {
            ConfigParser Report;
            // A missing file and a non-full version both take the else branch, so a template path
            // that does not exist raises no error here.
            if (Program.MbFullVersion && File.Exists(fileName))
            {
                string sText = File.ReadAllText(fileName);
                Report = new ConfigParser(sText);
            }
            else
            {
                Report = new ConfigParser();
            }
            return Report;
        }

        /// <summary>
        /// Create Report for managers whose accounts will expired
        /// </summary>
        public static string CreateReportBodyForManager(CTaskInfo ti, ArrayList lstUsers)
        {
            try
            {
                // ManagerReportTemplate selects which template file supplies this report's
                // columns, head text and tail text.
                ConfigParser Report = CreateReport(ti.ManagerReportTemplate);
                // Only an initial capacity, assuming about 50 characters per row; for example 10
                // users give 50 * 11 = 550, and a null list gives 50. The builder grows past it as
                // needed.
                StringBuilder sReport = new StringBuilder(50 * (lstUsers == null ? 1 : lstUsers.Count + 1));
                int count = 0;
                sReport.Append("<html><body>");
                sReport.Append(Resources2.GetResourceString43());
                // The second format argument depends on the accounts-only option, so the header
                // states which kind of expiry the report covers.
                sReport.Append(string.Format(STR.STR_30510, DateTime.Now, ti.BNotifyManagersOnlyAboutAccounts ? STR.STR_30513 : STR.STR_30512));
                sReport.Append("</table>");
                // The template head text is used only when it is non-empty and the template was
                // not a fallback; the fallback case gets the notice appended further down instead.
                if (!string.IsNullOrEmpty(Report.GetHeadText()) && !Report.IsFallback())
                {
                    sReport.Append(Report.GetHeadText());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }
                // The trial-days line appears only in the full version while the licence is an
                // evaluation one.
                if (Program.MbFullVersion && Program.License.IsEval())
                {
                    string sTrialPeriod = String.Format(Resources2.GetResourceString27(), Program.License.GetDaysLeft());
                    sReport.Append(sTrialPeriod);
                }
                sReport.Append(Program.License.GenSupportExpireInfo(About.title));
                // The update notice is appended only when GenerateUpdateInfo returns non-empty
                // text. In this report it comes before the user table, while the admin reports put
                // it after.
                string sUpdateMessage = Updater.GenerateUpdateInfo(About.title, About.productCode, About.version, Program.Productcode);
                if (!string.IsNullOrEmpty(sUpdateMessage))
                {
                    sUpdateMessage += CReportStyle.EMPTY_STRING;
                    sReport.Append(sUpdateMessage);
                }
                if (Report.IsFallback())
                {
                    sReport.Append(Resources2.GetResourceString53());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                } 
                
                //build report body
                if(lstUsers != null)
                {
                    // An empty list still yields a message, but count stays 0, so the method
                    // returns null for it.
                    if(lstUsers.Count == 0)
                    {
                        sReport.Append(ti.BNotifyManagersOnlyAboutAccounts ? STR.STR_30529 : Resources2.GetResourceString38());
                        sReport.Append(CReportStyle.EMPTY_STRING);
                    }
                    else
                    {
                        // The intro line depends on the accounts-only option, matching the header
                        // choice above.
                        sReport.Append(ti.BNotifyManagersOnlyAboutAccounts ? STR.STR_30528 : Resources2.GetResourceString33());
                        sReport.Append(CReportStyle.EMPTY_STRING);
                        sReport.Append("<table class=\"itemTable\" width=\"100%\" cellspacing=\"0\" \">");
                        // Header cells come from the lookup's values and each row's cells from its
                        // keys, both enumerated from GetLookup(). A header and the cells under it
                        // therefore pair up by position.
                        foreach (string value in Report.GetLookup().Values)
                        {
                            sReport.Append("<th>" + value + "</th>");
                        }
                        sReport.Append("</tr>");
                        // Sorts the caller's ArrayList in place, so the caller sees the new order
                        // after this call.
                        lstUsers.Sort(new PenObjectComparer());
                        // Every element must be an SUserInfo; any other element type throws
                        // InvalidCastException, which the outer catch turns into the returned
                        // error text. With the accounts-only option set, entries without
                        // accountExpires are skipped and do not advance count.
                        foreach (SUserInfo info in lstUsers)
                        {
                            //remove passwords expire notification if option is selected
                            if(!ti.BNotifyManagersOnlyAboutAccounts || info.accountExpires)
                            {
                                // count is incremented only for rows actually written, so stripes
                                // alternate over visible rows. The first row written is even.
                                sReport.Append(count%2 == 0 ? "<tr class=\"itemTableEven\">" : "<tr class=\"itemTableOdd\">");
                                // One cell is written per lookup key. The email key is compared
                                // ignoring case, while the days key below is matched
                                // case-sensitively.
                                foreach (string key in Report.GetLookup().Keys)
                                {
                                    // Builds the email cell from the user's addresses, adding the
                                    // value read from the configured email property when one is
                                    // present.
                                    if (key.Equals(CTaskInfo.USER_Email, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string strEmail = string.Empty;
                                        // info.SEmail must not be null; a null here would throw
                                        // and the outer catch would return the error text.
                                        // Example: addresses "a@x" and "b@x" with no property
                                        // value give "a@x; b@x; ".
                                        if (info.SEmail.Length > 0)
                                        {
                                            foreach (string email in info.SEmail)
                                            {
                                                strEmail += WebUtility.HtmlEncode(email) + "; ";
                                            }
                                            if (!String.IsNullOrEmpty(info.EmailNameFromProperty))
                                            {
                                                strEmail += " (" + WebUtility.HtmlEncode(ti.StrPropertyForEmailAdress) + ": ";
                                                strEmail += WebUtility.HtmlEncode(info.EmailNameFromProperty) + "; ";
                                            }

                                        }
                                        else if (!String.IsNullOrEmpty(info.EmailNameFromProperty))
                                        {
                                            // With no addresses but a property value, the cell
                                            // holds only the property label and its value, each
                                            // HTML-encoded and followed by "; ".
                                            strEmail += " (" + WebUtility.HtmlEncode(ti.StrPropertyForEmailAdress) + ": ";
                                            strEmail += WebUtility.HtmlEncode(info.EmailNameFromProperty) + "; ";
                                        }
                                        else
                                        {
                                            // Neither addresses nor a property value leaves the
                                            // cell showing the NONE placeholder rather than an
                                            // empty cell.
                                            strEmail = CReportStyle.NONE_STRING;
                                        }

                                        // Addresses were encoded one by one above, so the joined
                                        // string is appended without further encoding.
                                        sReport.Append("<td>" + strEmail + "</td>");
                                    }
                                    else if ( key.Equals("#MAKEPENDAYSTOEXPIRE#") )
                                    {
                                        // An account expiry shows the day count alone. A
                                        // password expiry shows the count followed by "(pwd: )",
                                        // with "NWR" inside when BPwdNeverExpires is set.
                                        sReport.Append("<td>" + info.NDaysToExp + (info.accountExpires ? string.Empty : "(pwd: "
                                               + (info.BPwdNeverExpires ? "NWR" : string.Empty) + ")") + "</td>");
                                    }
                                    else
                                    {
                                        // Tracks whether any cell was written for this key, so
                                        // that exactly one cell is appended per column.
                                        bool bPropertyFound = false;

                                        // Keys carrying the parent-property prefix are looked up
                                        // in CustomParentProperties after the prefix is removed.
                                        // All other keys are matched directly against
                                        // CustomProperties.
                                        if (key.StartsWith(CTaskInfo.CUSTOM_PARENTPROP_PREFIX, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // For example, a key equal to the prefix followed by
                                            // "dept" searches the parent properties for "dept",
                                            // ignoring case.
                                            string strPropertyName = key.Substring(CTaskInfo.CUSTOM_PARENTPROP_PREFIX.Length);
                                            // Only the first case-insensitive match is written;
                                            // the break stops duplicates from adding extra cells.
                                            foreach (KeyValuePair<string, string> pair in info.CustomParentProperties)
                                            {
                                                if (pair.Key.Equals(strPropertyName, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    sReport.Append("<td>");
                                                    sReport.Append(WebUtility.HtmlEncode(pair.Value));
                                                    sReport.Append("</td>");
                                                    bPropertyFound = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Direct lookup by the full key, case-insensitive; the
                                            // value is HTML-encoded before it is written.
                                            foreach (KeyValuePair<string, string> pair in info.CustomProperties)
                                            {
                                                if (pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    sReport.Append("<td>");
                                                    sReport.Append(WebUtility.HtmlEncode(pair.Value));
                                                    sReport.Append("</td>");
                                                    bPropertyFound = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // A missing property still produces a placeholder cell,
                                        // which keeps the row aligned with the header columns.
                                        if (!bPropertyFound)
                                        {
                                            sReport.Append("<td>");
                                            sReport.Append(Resources2.GetResourceString39());
                                            sReport.Append("</td>");
                                        }
                                    }
                                }
                                // The row is closed and counted only inside the filter, so
                                // filtered users affect neither the striping nor the null return.
                                sReport.Append("</tr>");
                                count++;
                            }
                        }
                        sReport.Append("</table>");
                    }
                }
                // A separator is appended even when lstUsers is null and no table was built.
                sReport.Append(CReportStyle.EMPTY_STRING);
                // The tail text is appended with every CReportStyle.PDC_STRING replaced by the
                // value of AD_Utils.GetServer().
                sReport.Append(Report.GetTailText().Replace(CReportStyle.PDC_STRING, AD_Utils.GetServer()));
                sReport.Append("</body></html>");
                // null means no user row was written: the list was null, empty or fully filtered
                // out. Callers can test for null to skip sending.
                return count > 0 ? sReport.ToString() : null;
            }
            catch (Exception ex)
            {
                // The error message plus stack trace is logged and returned as the body, so a
                // caller gets a non-null string on failure just as on success.
                string sMessage = string.Format(Resources2.GetResourceString21(), ex.Message, ex.StackTrace);
                Trace.TraceWarning(sMessage);
                return sMessage;
            }
        }

        /// <summary>
        /// Create publish report for admin
        /// </summary>
        public static string CreateReportBodyForAdmin(CTaskInfo ti, ArrayList lstUsers, string[] fails, bool includeUserTable)
        {
            // Any exception in this method is caught below and its formatted text is returned in
            // place of the report.
            try
            {
                // The admin report uses AdminReportTemplate, so its columns and texts can differ
                // from the manager report's.
                ConfigParser Report = CreateReport(ti.AdminReportTemplate);
                StringBuilder sReport = new StringBuilder(50 * (lstUsers == null ? 1 : lstUsers.Count + 1));
                sReport.Append("<html><body>");
                sReport.Append(Resources2.GetResourceString43());
                // Unlike the manager header, this one has only the date as its format argument.
                sReport.Append(string.Format(Resources2.GetResourceString44(), DateTime.Now));
                sReport.Append("</table>");
                if (!string.IsNullOrEmpty(Report.GetHeadText()) && !Report.IsFallback())
                {
                    sReport.Append(Report.GetHeadText());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }

                if (Program.MbFullVersion && Program.License.IsEval())
                {
                    string sTrialPeriod = String.Format(Resources2.GetResourceString26(), Program.License.GetDaysLeft());
                    sReport.Append(sTrialPeriod);
                }
                sReport.Append(Program.License.GenSupportExpireInfo(About.title));
                
                // fails must not be null; each entry is appended unchanged and followed by a
                // separator, so entries are expected to carry their own markup.
                if(fails.Length > 0)
                {
                    sReport.Append("<table border=\"0\" cellspacing=\"0\" width=\"100%\">");
                    foreach( string s in fails)
                    {
                        sReport.Append(s + CReportStyle.EMPTY_STRING);
                    }
                    sReport.Append("</table>");
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }
                
                // The fallback notice follows the failure lines, so problems appear before the
                // user table.
                if (Report.IsFallback())
                {
                    sReport.Append(Resources2.GetResourceString53());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }                

                //build report body
                if (lstUsers != null)
                {
                    // The user table is built only when includeUserTable is true. Otherwise no user
                    // section is added even though lstUsers is not null.
                    if (includeUserTable)
                    {
                        // With includeUserTable set, an empty list gives the no-users message;
                        // unlike the manager report, the method still returns the full document.
                        if (lstUsers.Count == 0)
                        {
                            sReport.Append(Resources2.GetResourceString38());
                            sReport.Append(CReportStyle.EMPTY_STRING);
                        }
                        else
                        {
                            sReport.Append(Resources2.GetResourceString29());
                            sReport.Append(CReportStyle.EMPTY_STRING);

                            sReport.Append("<table class=\"itemTable\" width=\"100%\" cellspacing=\"0\" \">");
                            foreach (string value in Report.GetLookup().Values)
                            {
                                sReport.Append("<th>" + value + "</th>");
                            }
                            sReport.Append("</tr>");

                            // Sorts the caller's list in place, as the manager report does.
                            lstUsers.Sort(new PenObjectComparer());

                            // Here count serves only for row striping and has no effect on the
                            // return value.
                            int count = 0;
                            // No accounts-only filter applies here, so every user in the list gets
                            // a row.
                            foreach (SUserInfo info in lstUsers)
                            {
                                sReport.Append(count % 2 == 0 ? "<tr class=\"itemTableEven\">" : "<tr class=\"itemTableOdd\">");
                                foreach (string key in Report.GetLookup().Keys)
                                {
                                    if (key.Equals(CTaskInfo.USER_Email, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string strEmail = string.Empty;
                                        if (info.SEmail.Length > 0)
                                        {
                                            foreach (string email in info.SEmail)
                                            {
                                                strEmail += WebUtility.HtmlEncode(email) + "; ";
                                            }
                                            if (!String.IsNullOrEmpty(info.EmailNameFromProperty))
                                            {
                                                strEmail += " (" + WebUtility.HtmlEncode(ti.StrPropertyForEmailAdress) + ": ";
                                                strEmail += WebUtility.HtmlEncode(info.EmailNameFromProperty) + "; ";
                                            }

                                        }
                                        else if (!String.IsNullOrEmpty(info.EmailNameFromProperty))
                                        {
                                            strEmail += " (" + WebUtility.HtmlEncode(ti.StrPropertyForEmailAdress) + ": ";
                                            strEmail += WebUtility.HtmlEncode(info.EmailNameFromProperty) + "; ";
                                        }
                                        else
                                        {
                                            strEmail = CReportStyle.NONE_STRING;
                                        }

                                        sReport.Append("<td>" + strEmail + "</td>");
                                    }
                                    else if ( key.Equals("#MAKEPENDAYSTOEXPIRE#") )
                                    {
                                        // For example, NDaysToExp 5 on a password expiry gives
                                        // "5(pwd: )", and gives "5(pwd: NWR)" when
                                        // BPwdNeverExpires is set; an account expiry gives just
                                        // "5".
                                        sReport.Append("<td>" + info.NDaysToExp + (info.accountExpires ? string.Empty : "(pwd: "
                                                       + (info.BPwdNeverExpires ? "NWR" : string.Empty) + ")") + "</td>");
                                    }
                                    else
                                    {
                                        bool bPropertyFound = false;

                                        // Same column lookup as the manager report: the prefix
                                        // chooses parent properties, otherwise custom properties,
                                        // matched ignoring case.
                                        if (key.StartsWith(CTaskInfo.CUSTOM_PARENTPROP_PREFIX, StringComparison.OrdinalIgnoreCase))
                                        {
                                            string strPropertyName = key.Substring(CTaskInfo.CUSTOM_PARENTPROP_PREFIX.Length);
                                            foreach (KeyValuePair<string, string> pair in info.CustomParentProperties)
                                            {
                                                if (pair.Key.Equals(strPropertyName, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    sReport.Append("<td>");
                                                    sReport.Append(WebUtility.HtmlEncode(pair.Value));
                                                    sReport.Append("</td>");
                                                    bPropertyFound = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            foreach (KeyValuePair<string, string> pair in info.CustomProperties)
                                            {
                                                if (pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    sReport.Append("<td>");
                                                    sReport.Append(WebUtility.HtmlEncode(pair.Value));
                                                    sReport.Append("</td>");
                                                    bPropertyFound = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // A placeholder cell keeps the column count equal to the
                                        // header count when no property matches.
                                        if (!bPropertyFound)
                                        {
                                            sReport.Append("<td>");
                                            sReport.Append(Resources2.GetResourceString39());
                                            sReport.Append("</td>");
                                        }
                                    }
                                }
                                sReport.Append("</tr>");
                                count++;
                            }

                            sReport.Append("</table>");
                        }
                    }
                    else
                    {
                        sReport.Append("");
                    }
                }
                sReport.Append(CReportStyle.EMPTY_STRING);

                // In the admin report the update notice sits after the user section and before the
                // tail.
                string sUpdateMessage = Updater.GenerateUpdateInfo(About.title, About.productCode, About.version, Program.Productcode);
                if (!string.IsNullOrEmpty(sUpdateMessage))
                {
                    sUpdateMessage += CReportStyle.EMPTY_STRING;
                    sReport.Append(sUpdateMessage);
                }

                // The same tail handling as in the manager report: CReportStyle.PDC_STRING is
                // replaced before the closing tags.
                sReport.Append(Report.GetTailText().Replace(CReportStyle.PDC_STRING, AD_Utils.GetServer()));
                sReport.Append("</body></html>");

                // Returned even with no users, since an admin report is produced on every run that
                // reaches this line.
                return sReport.ToString();
            }
            catch (Exception ex)
            {
                // Logs the exception message and stack trace and returns that text as the body.
                var sMessage = String.Format(Resources2.GetResourceString21(), ex.Message, ex.StackTrace);
                Trace.TraceWarning(sMessage);
                return sMessage;
            }
        }

        /// <summary>
        /// Create csv error report for admin
        /// </summary>
        public static string CreateErrorReportBodyForCSVAdmin(CTaskInfo ti, string[] fails, string error)
        {
            try
            {
                // Builds the admin report for a run that stopped with an error; it has no user
                // table and shows the error text in its place.
                ConfigParser Report = CreateReport(ti.AdminReportTemplate);
                StringBuilder sReport = new StringBuilder(1024);
                sReport.Append("<html><body>");
                sReport.Append(Resources2.GetResourceString43());
                sReport.Append(String.Format(Resources2.GetResourceString44(), DateTime.Now));
                sReport.Append("</table>");
                if (!string.IsNullOrEmpty(Report.GetHeadText()) && !Report.IsFallback())
                {
                    sReport.Append(Report.GetHeadText());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }


                if (Program.MbFullVersion && Program.License.IsEval())
                {
                    string sTrialPeriod = String.Format(Resources2.GetResourceString26(), Program.License.GetDaysLeft());
                    sReport.Append(sTrialPeriod);
                }
                sReport.Append(Program.License.GenSupportExpireInfo(About.title));

                // fails must not be null; each failure line is appended unchanged with a
                // separator, as in the admin report.
                if(fails.Length > 0)
                {
                    sReport.Append("<table border=\"0\" cellspacing=\"0\" width=\"100%\">");
                    foreach( string s in fails)
                    {
                        sReport.Append(s + CReportStyle.EMPTY_STRING);
                    }
                    sReport.Append("</table>");
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }

                if (Report.IsFallback())
                {
                    sReport.Append(Resources2.GetResourceString53());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }

                sReport.Append(STR.STR_30706);

                // error is passed as a format argument, so braces inside it are not parsed as
                // format items.
                sReport.AppendFormat(Resources2.GetResourceString04(), error);

                sReport.Append(STR.STR_30508);
                sReport.Append(CReportStyle.EMPTY_STRING);
                

                string sUpdateMessage = Updater.GenerateUpdateInfo(About.title, About.productCode, About.version, Program.Productcode);
                if (!string.IsNullOrEmpty(sUpdateMessage))
                {
                    sUpdateMessage += CReportStyle.EMPTY_STRING;
                    sReport.Append(sUpdateMessage);
                }

                sReport.Append(Report.GetTailText().Replace(CReportStyle.PDC_STRING, AD_Utils.GetServer()));
                sReport.Append("</body></html>");

                // Returns the full document even when fails is empty.
                return sReport.ToString();
            }
            catch (Exception ex)
            {
                // Unlike the user-table reports, this one drops the stack trace and passes an
                // empty string in its place.
                string sMessage = string.Format(Resources2.GetResourceString21(), ex.Message, string.Empty);
                Trace.TraceWarning(sMessage);
                return sMessage;
            }
        }

        /// <summary>
        /// Create csv report for admin
        /// </summary>
        public static string CreateReportBodyForCSVAdmin(CTaskInfo ti, string[] fails)
        {
            try
            {
                // Same layout as the CSV error report, but a fixed success line replaces the error
                // section.
                ConfigParser Report = CreateReport(ti.AdminReportTemplate);
                StringBuilder sReport = new StringBuilder(1024);
                sReport.Append("<html><body>");
                sReport.Append(Resources2.GetResourceString43());
                sReport.Append(String.Format(Resources2.GetResourceString44(), DateTime.Now));
                sReport.Append("</table>");
                if (!string.IsNullOrEmpty(Report.GetHeadText()) && !Report.IsFallback())
                {
                    sReport.Append(Report.GetHeadText());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }
                if (Program.MbFullVersion && Program.License.IsEval())
                {
                    string sTrialPeriod = String.Format(Resources2.GetResourceString26(), Program.License.GetDaysLeft());
                    sReport.Append(sTrialPeriod);
                }
                sReport.Append(Program.License.GenSupportExpireInfo(About.title));

                if (fails.Length > 0)
                {
                    sReport.Append("<table border=\"0\" cellspacing=\"0\" width=\"100%\">");
                    foreach (string s in fails)
                    {
                        sReport.Append(s + CReportStyle.EMPTY_STRING);
                    }
                    sReport.Append("</table>");
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }

                if (Report.IsFallback())
                {
                    sReport.Append(Resources2.GetResourceString53());
                    sReport.Append(CReportStyle.EMPTY_STRING);
                }

                // The success line and its separator take the place of the user table.
                sReport.Append(Resources2.GetResourceString03());
                sReport.Append(CReportStyle.EMPTY_STRING);

                string sUpdateMessage = Updater.GenerateUpdateInfo(About.title, About.productCode, About.version, Program.Productcode);
                if (!string.IsNullOrEmpty(sUpdateMessage))
                {
                    sUpdateMessage += CReportStyle.EMPTY_STRING;
                    sReport.Append(sUpdateMessage);
                }
                sReport.Append(Report.GetTailText().Replace(CReportStyle.PDC_STRING, AD_Utils.GetServer()));
                sReport.Append("</body></html>");

                return sReport.ToString();
            }
            catch (Exception ex)
            {
                // As in the CSV error report, only the exception message goes into the returned
                // text.
                string sMessage = string.Format(Resources2.GetResourceString21(), ex.Message, string.Empty);
                Trace.TraceWarning(sMessage);
                return sMessage;
            }
        }


        /// <summary>
        /// Create error report for admin
        /// </summary>
        public static string CreateReportBodyError(string strError)
        {
            // Builds a minimal error document without a template, licence support notice or update
            // notice. STR_30509 receives the header resource and the dated line as its two
            // arguments.
            string sMessage = string.Format(STR.STR_30509, Resources2.GetResourceString43(), string.Format(Resources2.GetResourceString44(), DateTime.Now));
            // The trial-days line follows the same full-version and evaluation condition as in the
            // other reports.
            if (Program.MbFullVersion && Program.License.IsEval())
            {
                sMessage += string.Format(Resources2.GetResourceString26(), Program.License.GetDaysLeft());
            }
            sMessage += CReportStyle.EMPTY_STRING;
            // The error text is a format argument, and two separators follow it before the closing
            // tags.
            sMessage += string.Format(Resources2.GetResourceString30(), strError);
            sMessage += CReportStyle.EMPTY_STRING;
            sMessage += CReportStyle.EMPTY_STRING;
            sMessage += "</body></html>";
            // This method has no try/catch, so any exception from formatting or licence calls
            // reaches the caller.
            return sMessage;
        }
    }

    /// <summary>
    /// Writes delimited values to a file one line at a time; it must be closed through Dispose or
    /// CloseWriter so buffered text reaches the disk.
    /// </summary>
    public class CsvFile : IDisposable
    {

        private string _outputFile = string.Empty;

        private StreamWriter _stream;

        private bool _isDisposed;

        /// <summary>
        /// Starts as the current culture's list separator; the constructor may replace it before
        /// anything is written.
        /// </summary>
        private string _delimiter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>
        /// True at the start of the file and after each InsertNewLine, so the first value on a line
        /// gets no leading delimiter.
        /// </summary>
        private bool _isLineEnd = true;

        /// <summary>
        /// The delimiter is settled before any write, and an existing file is deleted before the
        /// writer opens. A failed delete throws out of the constructor.
        /// </summary>
        public CsvFile(string outputFile)
        {
            _outputFile = outputFile;
            KeepDelimiterAndSeparatorOfDecimalDifferent();
            CheckIfFileExistedBeforeDelete();
            _stream = new StreamWriter(outputFile);
        }

        public string FileName
        {
            get
            {
                return _outputFile;
            }
        }

        /// <summary>
        /// An existing output file is logged at error level and then deleted, so every run starts
        /// from an empty file.
        /// </summary>
        private void CheckIfFileExistedBeforeDelete()
        {
            if (File.Exists(_outputFile))
            {
                Trace.TraceError(string.Format(STR.STR_30712, _outputFile));
                File.Delete(_outputFile);
            }
        }
        
        /// <summary>
        /// Throws ObjectDisposedException once the writer has been closed or disposed. value must
        /// not be null, since Contains would throw on it.
        /// </summary>
        public void AppendValue(string value)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }

            // delimit columns
            if (_isLineEnd)
            {
                _isLineEnd = false;
            }
            else
            {
                // Example: AppendValue("a"), AppendValue("b"), InsertNewLine() writes a,
                // delimiter, b, newline.
                _stream.Write(_delimiter);
            }
            
            // check need text delimiters
            if (value.Contains(_delimiter) || value.Contains(STR.STR_30800) || value.Contains(Environment.NewLine))
            {
                // escape text-delimiters
                value = value.Replace(STR.STR_30800, STR.STR_30711);
                // Values holding the delimiter, STR_30800 or a newline get each STR_30800 replaced
                // by STR_30711 and are then wrapped in STR_30800 on both sides. Their delimiters
                // and line breaks are then read as data.
                value = STR.STR_30800 + value + STR.STR_30800;
            }

            _stream.Write(value);
        }

        /// <summary>
        /// Ends the current line and resets _isLineEnd, so the next value starts a new row without
        /// a leading delimiter.
        /// </summary>
        public void InsertNewLine()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            _stream.Write(Environment.NewLine);
            _isLineEnd = true;
        }

        /// <summary>
        /// A numeric value written with the culture's formatting must not contain the delimiter.
        /// For example, if both are ",", the delimiter becomes STR_30515.
        /// </summary>
        private void KeepDelimiterAndSeparatorOfDecimalDifferent()
        {
            if (!string.Equals(_delimiter, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                return;
            }

            // Decimal separator and delimiter are the same here, so change the delimiter
            _delimiter = STR.STR_30515;
        }

        #region IDisposable Members

        /// <summary>
        /// Release all resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Only an explicit Dispose flushes and disposes the stream, and errors there are traced
        /// rather than thrown. The finalizer path only sets the flag, and a repeated call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    if (_stream != null)
                    {
                        try
                        {
                            _stream.Flush();
                            _stream.Dispose();
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError(STR.STR_30713 + _outputFile + STR.STR_30801 + e);
                        }
                    }
                }
            }
            // Set on both paths, so after any Dispose call AppendValue and InsertNewLine throw.
            this._isDisposed = true;
        }

        ~CsvFile()
        {
            // Passes false so the finalizer does not touch the StreamWriter, which may already
            // have been finalized itself.
            this.Dispose(false);
        }

        #endregion

        /// <summary>
        /// Closes the stream, which flushes it, and marks the object disposed, so a later Dispose
        /// skips the stream and appends throw. Calling it again does nothing.
        /// </summary>
        internal void CloseWriter()
        {
            if (!this._isDisposed && _stream != null)
            {
                _stream.Close();
                _stream.Dispose();
                this._isDisposed = true;
            }
        }
    }

    /// <summary>
    /// Feeds report headers and rows into a CsvFile. The expected order is BuildHeader, then any
    /// number of BuildRow calls, then GetReport, after which the file is closed.
    /// </summary>
    public sealed class CSVReportBuilder : ReportBuilder
    {
        private CsvFile _csvFile;

        public CSVReportBuilder(CsvFile file)
        {
            _csvFile = file;
        }

        /// <summary>
        /// Writes the column titles, which are the dictionary values, in key order as one line. The
        /// rows must list cells in the same order to line up.
        /// </summary>
        public override void BuildHeader(IDictionary<string,string> columns)
        {
            foreach (string key in columns.Keys)
            {
                _csvFile.AppendValue(columns[key]);
            }
            _csvFile.InsertNewLine();
        }

        /// <summary>
        /// One line per call; an empty sequence still writes an empty line.
        /// </summary>
        public override void BuildRow(IEnumerable<string> cells)
        {
            foreach (var cell in cells)
            {
                _csvFile.AppendValue(cell);      
            }
            _csvFile.InsertNewLine();
        }
        
        /// <summary>
        /// Closes the file and returns its path instead of the content, so any later BuildRow
        /// throws ObjectDisposedException.
        /// </summary>
        public override string GetReport()
        {
            _csvFile.CloseWriter();
            return _csvFile.FileName;
        }
    }

}
