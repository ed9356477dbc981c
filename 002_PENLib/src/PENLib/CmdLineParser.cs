/*
 * Converts a task's settings in CTaskInfo to and from a command line of space-separated
 * -name=value tokens. ParseParams splits the line, checks each token's shape and passes its name
 * and value to SetParam. SetParam assigns the matching field through a chain of name comparisons
 * and reports unknown names as failure. GetParamsLine writes the options back in the same form,
 * while GenerateCmdLine writes only a -profile token, which SetParam answers by loading a whole
 * stored task. ParseParams sets a static full-version flag before calling SetParam, and SetParam
 * sets a profile flag that ParseParams reads and then clears.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using EllaVanLib;
using System.Web;
using System.Diagnostics;
using sessioninterfaces;
using System.IO;

namespace PENLib{
/// <summary>
/// Every member is static, so the state of a parse lives in the class's static fields rather than
/// in an instance.
/// </summary>
public class CmdLineParser
{
    /// <summary>
    /// Splits list values (wildcards, OUs, groups) on parse and joins them when writing; admin
    /// addresses are split and joined on ';' instead.
    /// </summary>
    public static string Separator = ",";
    //Domain info
    static protected string OptionDomainName = "DomainName";
    //SMTP server info
    static protected string OptionSMTPSrv = "SmtpSrv";
    /// <summary>
    /// SetParam compares names with ordinal, case-sensitive equality, so "-Port=25" is not
    /// recognised and fails the parse; GetParamsLine writes these same strings.
    /// </summary>
    static protected string OptionSMTPSrvPort = "port";
    static protected string OptionSMTPSrvUser = "SmtpUserF";
    static protected string OptionSMTPSrvPass = "SmtpPassF";
    static protected string OptionSMTPNotifyAdmind = "nap";
    //admin info
    static protected string OptionAdmins = "Admins";
    //users filter info
    static protected string OptionFilterAcc = "AFil";
    static protected string OptionWildcards = "AFelE";
    static protected string OptionAdmExpInt = "AdmmEx";
    static protected string OptionExpInt = "UsrEx";
    static protected string OptionNotifyUser = "nuser";
    static protected string OptionSingleExpInt = "SingleEx";
    static protected string OptionIsOU = "Isou";
    static protected string OptionFilterOU = "FilterOU";    
    static protected string OptionFilterGroup = "FilterGSroup";
    static protected string OptionFilterOULst = "ou-l";
    static protected string OptionFilterGroupLst = "Filter-GSroup";
    static protected string OptionSMTPAuth = "AuthS";
    static protected string OptionSMTPAuthn = "AuthU";
    static protected string OptionSMTPAuthp = "AuthP";
    static protected string OptionAdvIucpnl = "ADVIucpnl";
    static protected string OptionAdvIupne = "ADVIupne";
    static protected string OptionAdvIunea = "ADVIunea";
    static protected string OptionAdvIupae = "ADVIupae";
    static protected string OptionAdvIupAsddE = "ADVIupae";
    static protected string OptionUseSsl = "UseSSL";
    static protected string OptionUseSslImpliced = "UseSSLImpl";
    static protected string OptionSendSms = "AlertS";
    static protected string OptionSendSmsOperator = "AlertSOperator";
    static protected string OptionSendSmsProperty = "AlertSAddressFeld";
    static protected string OptionSendSmsExpInt = "AlertSInterval";
    static protected string OptionSendSmsSingleExp = "AlertSItemwise";

    static protected string OptionProfile = "profile";
    /// <summary>
    /// Emits one token naming the stored profile in encoded form; parsing it back loads that stored
    /// task instead of setting individual options.
    /// </summary>
    public static string GenerateCmdLine(CTaskInfo ti)
    {
        return string.Format("-{0}={1}", OptionProfile, Shared_Methods.ConvertNormalToEncodedManObjName(ti.Profile));
    }

    /// <summary>
    /// Splits on the space character alone: doubled spaces produce an empty token, which has no '='
    /// and fails the parse, and tabs stay inside tokens. The OU and group lists stay in one token
    /// because GetParamsLine URL-encodes them.
    /// </summary>
    public static bool ParseParams(string strParams, ref CTaskInfo ti)
    {
        string[] arrSplittedParams = strParams.Split(" ".ToCharArray());
        return ParseParams(arrSplittedParams, ref ti);
    }


    /// <summary>
    /// Edition flag read by SetParam; when it is false, seven options (the group and OU filters,
    /// their lists and the three SMTP authentication settings) are accepted but ignored.
    /// </summary>
    static bool _b_full_version;
    /// <summary>
    /// Set by SetParam for a -profile token and cleared at the end of ParseParams, so it covers
    /// only the current call.
    /// </summary>
    static bool _b_profile_selected = false;
       
    /// <summary>
    /// Walks the tokens in order and stops at the first failure, leaving values from earlier tokens
    /// in ti. A value that int.Parse or bool.Parse cannot read throws out of this method instead of
    /// returning false. An empty array parses as true.
    /// </summary>
    public static bool ParseParams(string[] arrParams, ref CTaskInfo ti)
    {
        bool bRetVal = true;
        // Refreshed on every call, before any token reaches SetParam, which reads it.
        _b_full_version = EllaVanLib.AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(eSessionProvider.espPen));
        foreach (string strParam in arrParams)
        {
            //each parameter must start with '-'
            if (strParam.Length > 0 && strParam[0] != '-')
            {
                // A token without a leading '-' ends parsing; an empty token passes here but fails
                // the '=' test below.
                bRetVal = false;
                break;
            }
            int nSeparatorIndex = strParam.IndexOf('=');
            // Rejects tokens with no '=' or with '=' first; "-=x" passes this test, gives an empty
            // name and then fails in SetParam as unknown.
            if (nSeparatorIndex == -1 || nSeparatorIndex == 0)
            {
                bRetVal = false;
                break;
            }
            // The name runs from after the '-' to the first '='; later '=' characters stay in the
            // value, e.g. "-AFelE=a=b" gives the value "a=b".
            string strParamName = strParam.Substring(1, nSeparatorIndex - 1);
            string strParamValue = string.Empty;
            // A token ending in '=' leaves the value empty, e.g. "-Admins=" passes an empty string
            // to SetParam.
            int nValueLen = strParam.Length - nSeparatorIndex - 1;
            if (nValueLen > 0)
                strParamValue = strParam.Substring(nSeparatorIndex + 1, strParam.Length - nSeparatorIndex - 1);

            // ti is passed by ref because a -profile token makes SetParam swap it for a loaded
            // object; tokens after it then modify the loaded task, and the caller receives that
            // object.
            bRetVal = SetParam(strParamName, strParamValue, ref ti);
            if (!bRetVal)
                break;
        }
        // Without a -profile token, an OU-based task that parsed is saved under the encoded name of
        // its first OU.
        if (!_b_profile_selected)
        {
            // This reads LstOUs[0], so an OU task reaching this point needs a non-empty OU list.
            // Profile and profilenameforsessions are changed even when parsing failed.
            if (ti.BisOU)
            {
                ti.Profile = ti.StrDomainName;
                ti.profilenameforsessions = ti.LstOUs[0] as string;
                // The task file is written only when every token parsed, and it is named by the
                // encoded first OU under the console default path.
                if (bRetVal)
                    ti.StoreTaskInfo(Path.Combine(HelperFunc.GetConsoleDefaultPath(), Shared_Methods.ConvertNormalToEncodedManObjName(ti.profilenameforsessions)));
            }
            Trace.WriteLine("saveprofile");
        }
        // Cleared here so the next call starts fresh; a stale true would skip that call's OU save.
        _b_profile_selected = false;
        return bRetVal;
    }

    /// <summary>
    /// Compares the name with each option in turn and assigns the converted value to ti. Only an
    /// unrecognised name returns false: "-port=abc" makes int.Parse throw, and bool.Parse accepts
    /// True or False in any case, the text GetParamsLine writes for booleans. Admin addresses are
    /// split on ';' and wildcards on each character of Separator. An empty list value such as
    /// "-Admins=" yields a one-element list holding an empty string. SendSms stays false when
    /// Program.MbFullVersion is false.
    /// </summary>
    protected static bool SetParam(string strParamName, string strParamValue, ref CTaskInfo ti)
    {
        bool bRetVal = true;
        if (strParamName == OptionDomainName)
        {
            ti.StrDomainName = strParamValue;
        }
        else
            if (strParamName == OptionSMTPSrv) ti.SmtpServer = strParamValue;
            else
                if (strParamName == OptionSMTPSrvPort) ti.SmtpPort = int.Parse(strParamValue);
                else
                    if (strParamName == OptionSMTPSrvUser) ti.SmtpUserFrom = strParamValue;
                    else
                        if (strParamName == OptionSMTPSrvPass) ti.SmtpPassOld = strParamValue;
            else
                if (strParamName == OptionSMTPNotifyAdmind)
                    ti.BNotifyAdmins = bool.Parse(strParamValue);
                else
                    if (strParamName == OptionAdmins)
                        ti.LstAdminAddrs = new ArrayList(strParamValue.Split(";".ToCharArray()));
                    else
                        if (strParamName == OptionFilterAcc)
                            ti.BFilterByAccountName = bool.Parse(strParamValue);
                        else
                            if (strParamName == OptionWildcards)
                                ti.LstUsersWildcards = new ArrayList(strParamValue.Split(Separator.ToCharArray()));
                            else
                                if (strParamName == OptionExpInt)
                                    ti.NDayExpPeriodNotify = ParseInterval(strParamValue);
                                else
                                    if (strParamName == OptionAdmExpInt)
                                        ti.NDayExpPeriodAdmNotify = int.Parse(strParamValue);
                                    else
                                        if (strParamName == OptionNotifyUser)
                                            ti.BNotifyUser = bool.Parse(strParamValue);
                                        else
                                            if (strParamName == OptionIsOU)
                                                ti.BisOU = bool.Parse(strParamValue);
                                            else
                                                if (strParamName == OptionFilterGroup)
                                                {
                                                    // Edition gate: without the full version the method
                                                    // returns true at once, so the token is accepted but
                                                    // ignored and ti keeps its prior value. The same
                                                    // gate guards the OU filter, the SMTP authentication
                                                    // settings and both list options below.
                                                    if (!_b_full_version) return bRetVal;
                                                    ti.BFilterByGroup = bool.Parse(strParamValue);
                                                }
                                                else
                                                    if (strParamName == OptionFilterOU)
                                                    {
                                                        if (!_b_full_version) return bRetVal;
                                                        ti.BFilterByOU = bool.Parse(strParamValue);
                                                    }
                                                    else
                                                        if (strParamName == OptionSMTPAuth)
                                                        {
                                                            if (!_b_full_version) return bRetVal;
                                                            ti.SmtpAuth = bool.Parse(strParamValue);
                                                        }
                                                        else
                                                            if (strParamName == OptionSMTPAuthn)
                                                            {
                                                                if (!_b_full_version) return bRetVal;
                                                                ti.SmtpUserName = strParamValue;
                                                            }
                                                            else
                                                                if (strParamName == OptionSMTPAuthp)
                                                                {
                                                                    if (!_b_full_version) return bRetVal;
                                                                    // GetParamsLine writes this value through
                                                                    // EncodeString, so it is decoded here; the
                                                                    // -SmtpPassF value, by contrast, is stored as given.
                                                                    ti.SmtpPass = EllaVanLib.AD_Utils.DecodeString(strParamValue);
                                                                }
                                                                else
                                                                    if (strParamName == OptionFilterOULst)
                                                                    {
                                                                        if (!_b_full_version) return bRetVal;
                                                                        // GetParamsLine URL-encodes the joined list, turning
                                                                        // spaces and commas into escapes, so the value
                                                                        // cannot split into extra tokens. It is decoded
                                                                        // first and split afterwards, e.g. "A%2cB+C" gives
                                                                        // "A" and "B C".
                                                                        ti.LstOUs = new ArrayList(HttpUtility.UrlDecode(strParamValue).Split(Separator.ToCharArray()));
                                                                    }
                                                                    else
                                                                        if (strParamName == OptionFilterGroupLst)
                                                                        {
                                                                            if (!_b_full_version) return bRetVal;
                                                                            // Decoded and split the same way as the OU list.
                                                                            ti.LstGroups = new ArrayList(HttpUtility.UrlDecode(strParamValue).Split(Separator.ToCharArray()));
                                                                        }
                                                                        else
                                                                            if (strParamName == OptionAdvIucpnl)
                                                                                ti.BIgnoreNextLogonChangePwdUsers = bool.Parse(strParamValue);
                                                                            else
                                                                                if (strParamName == OptionAdvIunea)
                                                                                    ti.BIgnoreUsersWithoutEmails = bool.Parse(strParamValue);
                                                                                else
                                                                                    if (strParamName == OptionAdvIupae)
                                                                                        ti.BIgnoreExpiredUsers = bool.Parse(strParamValue);
                                                                                    else
                                                                                        if (strParamName == OptionAdvIupne)
                                                                                            ti.BIgnorePwdNeveExpUsers = bool.Parse(strParamValue);
                                                                                        else
                                                                                            if (strParamName == OptionSingleExpInt)
                                                                                                ti.BSingleUsrExp = bool.Parse(strParamValue);
                                                                                            else
                                                                                                if (strParamName == OptionUseSsl)
                                                                                                    ti.SmtpUseSSL = bool.Parse(strParamValue);
                                                                                                else
                                                                                                    if (strParamName == OptionUseSslImpliced)
                                                                                                        ti.UseSSLImplicit = bool.Parse(strParamValue);
                                                                                                    else
                                                                                                        if (strParamName == OptionSendSms)
                                                                                                        ti.SendSms = bool.Parse(strParamValue) & PENLib.Program.MbFullVersion;
                                                                                                        else
                                                                                                            if (strParamName == OptionSendSmsOperator)
                                                                                                                ti.StrProvider = strParamValue;
                                                                                                            else
                                                                                                                if (strParamName == OptionSendSmsProperty)
                                                                                                                    ti.StrPropertyForEmailAdress = strParamValue;
                                                                                                                else
                                                                                                                    if (strParamName == OptionSendSmsExpInt)
                                                                                                                        ti.NSmsDayExpPeriodNotify = ParseInterval(strParamValue);
                                                                                                                    else
                                                                                                                        if (strParamName == OptionSendSmsSingleExp)
                                                                                                                            ti.BSmsSingleUsrExp = bool.Parse(strParamValue);
                                                                                                                        else
                                                                                                                            if (strParamName == OptionProfile)
                                                                                                                            {
                                                                                                                                // Replaces ti with the task loaded from the console
                                                                                                                                // default path, using the value as the file name, so
                                                                                                                                // fields set by earlier tokens are lost.
                                                                                                                                // GenerateCmdLine writes this value already encoded,
                                                                                                                                // and the OU save in ParseParams uses the same
                                                                                                                                // folder.
                                                                                                                                ti = CTaskInfo.LoadTaskInfo(Path.Combine(HelperFunc.GetConsoleDefaultPath(), strParamValue));
                                                                                                                                // Tells ParseParams to skip the OU save for this
                                                                                                                                // call.
                                                                                                                                _b_profile_selected = true;
                                                                                                                            }
                                                                                                                            else
                                                                                                                                bRetVal = false;
        return bRetVal;
    }

    //interval: one integer or a sequence of four integers, otherwise an empty array
    private static int[] ParseInterval(string str)
    {
        // A single number such as "7" gives a one-element array, the form GetParamsLine writes
        // for a one-element interval.
        string[] arr_str = str.Split(",".ToCharArray());
        // An empty string splits into one empty element, falls through to the length test below
        // and returns an empty array.
        if (arr_str.Length == 1 && str.Length > 0)
            return new int[] { int.Parse(str) };
        // Two, three or five parts, e.g. "3,7", also yield an empty array rather than an error.
        if (arr_str.Length != 4)
            return new int[0];
        int[] arrInt = new int[4];
        // Each of the four parts must be an integer; "1,2,x,4" throws FormatException.
        arrInt[0] = int.Parse(arr_str[0]);
        arrInt[1] = int.Parse(arr_str[1]);
        arrInt[2] = int.Parse(arr_str[2]);
        arrInt[3] = int.Parse(arr_str[3]);
        return arrInt;
    }

    //parameters line getter
    protected static string GetParamsLine(CTaskInfo ti)
    {
        // Names and values alternate, so with 32 options the highest index is 63; adding an option
        // needs two new placeholders. Options are separated by spaces, as ParseParams splits them.
        return string.Format("-{0}={1} -{2}={3} -{4}={5} -{6}={7} -{8}={9} " +
        "-{10}={11} -{12}={13} -{14}={15} -{16}={17} -{18}={19} -{20}={21} -{22}={23} " +
        "-{24}={25} -{26}={27} -{28}={29} -{30}={31} -{32}={33} -{34}={35} -{36}={37} " +
        "-{38}={39} -{40}={41} -{42}={43} -{44}={45} -{46}={47} -{48}={49} -{50}={51} " +
        "-{52}={53} -{54}={55} -{56}={57} -{58}={59} -{60}={61} -{62}={63}"
            ,
        OptionDomainName, ti.StrDomainName,
        OptionSMTPSrv, ti.SmtpServer,
        OptionSMTPSrvPort, ti.SmtpPort,
        OptionSMTPSrvUser, ti.SmtpUserFrom,
        OptionSMTPSrvPass, ti.SmtpPassOld,

        OptionSMTPNotifyAdmind, ti.BNotifyAdmins,
        OptionAdmins, string.Join(";", (string[])ti.LstAdminAddrs.ToArray(typeof(string))),

        OptionFilterAcc, ti.BFilterByAccountName,
        OptionWildcards, string.Join(Separator, (string[])ti.LstUsersWildcards.ToArray(typeof(string))),
        OptionAdmExpInt, ti.NDayExpPeriodAdmNotify,
        OptionExpInt, ti.NDayExpPeriodNotify.Length == 1 ? ti.NDayExpPeriodNotify[0].ToString() : string.Format("{0},{1},{2},{3}", ti.NDayExpPeriodNotify[0], ti.NDayExpPeriodNotify[1], ti.NDayExpPeriodNotify[2], ti.NDayExpPeriodNotify[3]),
        OptionSingleExpInt, ti.BSingleUsrExp,
        OptionNotifyUser, ti.BNotifyUser,

        OptionIsOU, ti.BisOU,
        OptionFilterOU, ti.BFilterByOU,
        OptionFilterOULst, HttpUtility.UrlEncode(string.Join(Separator, (string[])ti.LstOUs.ToArray(typeof(string)))),
        OptionFilterGroup, ti.BFilterByGroup,
        OptionFilterGroupLst, HttpUtility.UrlEncode(string.Join(Separator, (string[])ti.LstGroups.ToArray(typeof(string)))),
        OptionSMTPAuth, ti.SmtpAuth,
        OptionSMTPAuthn, ti.SmtpUserName,
        OptionSMTPAuthp, EllaVanLib.AD_Utils.EncodeString(ti.SmtpPass),
        OptionAdvIucpnl, ti.BIgnoreNextLogonChangePwdUsers,
        OptionAdvIupne, ti.BIgnorePwdNeveExpUsers,
        OptionAdvIunea, ti.BIgnoreUsersWithoutEmails,
        OptionAdvIupae, ti.BIgnoreExpiredUsers,
        OptionUseSsl, ti.SmtpUseSSL,
        OptionUseSslImpliced, ti.UseSSLImplicit,
        OptionSendSms, ti.SendSms,
        OptionSendSmsOperator, ti.StrProvider,
        OptionSendSmsProperty, ti.StrPropertyForEmailAdress,
        OptionSendSmsExpInt, (ti.NSmsDayExpPeriodNotify.Length == 1 ? ti.NSmsDayExpPeriodNotify[0].ToString() : string.Format("{0},{1},{2},{3}", ti.NSmsDayExpPeriodNotify[0], ti.NSmsDayExpPeriodNotify[1], ti.NSmsDayExpPeriodNotify[2], ti.NSmsDayExpPeriodNotify[3])),
        OptionSendSmsSingleExp, ti.BSmsSingleUsrExp
         );
    }
}
}
