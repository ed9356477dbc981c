/*
 * Records in a shared static table whether each session provider's product counts as a full
 * version, and answers questions from that table. InitFreeFull must run for a provider before the
 * per-provider and name-listing queries use it. InitFreeFull creates the table on first use and
 * stores the result of AD_Utils.IsFullVersion for the provider's product code. The other static
 * methods only read the table, except MBProividerFullVersion, which asks AD_Utils directly each
 * time.
 */
namespace sessioninterfaces
{
    using System.Collections;
    using System.Collections.Generic;

    public class FullVersionChecker
    {
        /// <summary>
        /// Set up by the static constructor to hold espIUT and espPen.
        /// </summary>
        public static List<eSessionProvider> list_exclude_ADRepNode;
        public static Hashtable FreeFullVersionsTable;

        static FullVersionChecker()
        {
            eSessionProvider[] provArray1 = new eSessionProvider[] { eSessionProvider.espIUT, eSessionProvider.espPen };
            list_exclude_ADRepNode = new List<eSessionProvider>(provArray1);
            FreeFullVersionsTable = null;
        }

        /// <summary>
        /// Expects InitFreeFull to have run at least once, because it enumerates the table
        /// directly. Product codes of non-full entries go in as hashtable keys, so providers
        /// sharing a code are listed once. Two distinct codes A and B give "A and B". Three give
        /// "A, B, C". None gives an empty string. The order follows hashtable enumeration, not call
        /// order.
        /// </summary>
        public static string GetFreeOrExpiredProviderNames()
        {
            Hashtable hashtable = new Hashtable();
            string str = string.Empty;
            foreach (eSessionProvider provider in FreeFullVersionsTable.Keys)
            {
                if (!((bool) FreeFullVersionsTable[provider]))
                {
                    string providerProductCode = Shared_Methods.GetProviderProductCode(provider);
                    hashtable[providerProductCode] = providerProductCode;
                }
            }
            foreach (string str3 in hashtable.Keys)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    if (hashtable.Count == 2)
                    {
                        str = str + " and ";
                    }
                    else
                    {
                        str = str + ", ";
                    }
                }
                str = str + hashtable[str3].ToString();
            }
            return str;
        }

        public static void InitFreeFull(eSessionProvider provider)
        {
            if (FreeFullVersionsTable == null)
            {
                FreeFullVersionsTable = new Hashtable();
            }
            FreeFullVersionsTable[provider] = EllaVanLib.AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(provider));
        }

        /// <summary>
        /// Returns true when the table was never created, when it is empty, or when every stored
        /// value is false. It returns false at the first full-version entry.
        /// </summary>
        public static bool IsAllProvidersFree()
        {
            if (FreeFullVersionsTable == null)
            {
                return true;
            }
            foreach (eSessionProvider provider in FreeFullVersionsTable.Keys)
            {
                if ((bool) FreeFullVersionsTable[provider])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A provider missing from an existing table yields null from the Hashtable, and the
        /// unboxing cast then throws. Call InitFreeFull for it first.
        /// </summary>
        public static bool IsProividerFullVersion(eSessionProvider provider)
        {
            if (FreeFullVersionsTable == null)
            {
                return false;
            }
            return (bool) FreeFullVersionsTable[provider];
        }

        public static bool MBProividerFullVersion(eSessionProvider provider)
        {
            return EllaVanLib.AD_Utils.IsFullVersion(Shared_Methods.GetProviderProductCode(provider));
        }
    }
}
