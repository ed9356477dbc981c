using System;
using System.Collections;
using System.Collections.Generic;

namespace PENLib
{
    /// <summary>
    /// One user account found in the directory, with what the notifications and reports need.
    /// </summary>
    public class SUserInfo
    {
        /// <summary>
        /// Report columns that start with this prefix name a property of the user's parent container.
        /// </summary>
        public const string CPARENTPROP_STARTSWITH = CTaskInfo.CUSTOM_PARENTPROP_PREFIX;

        public int NDaysToExp;
        public string SAmAccountName;
        public string SID;
        public string[] SEmail = new string[0];
        public string EmailNameFromProperty;
        public long NPwdLastSet;
        public TimeSpan pwdAge;
        public int NFlags;
        public bool BPwdNeverExpires;
        public bool accountExpires;
        /// <summary>
        /// The name of the container the account is in.
        /// </summary>
        public string Parent;
        public Dictionary<string, string> CustomProperties = new Dictionary<string, string>();
        public Dictionary<string, string> CustomParentProperties = new Dictionary<string, string>();
        /// <summary>
        /// Template placeholders and their values for this user.
        /// </summary>
        public IDictionary MProps = new Hashtable();
    }

    /// <summary>
    /// Orders users by the days left to expiration, then by account name.
    /// </summary>
    public class PenObjectComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            SUserInfo first = (SUserInfo)x;
            SUserInfo second = (SUserInfo)y;
            int result = first.NDaysToExp.CompareTo(second.NDaysToExp);
            return result != 0 ? result : string.Compare(first.SAmAccountName, second.SAmAccountName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
