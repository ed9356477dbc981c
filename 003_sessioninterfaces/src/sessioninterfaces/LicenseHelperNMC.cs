/*
 * Keeps a static table of license types per session provider. It is filled by
 * SetLicInfoThisProvider and read through product-code matching. The two boolean helpers narrow
 * the full lookup to Enterprise, or to Commercial-or-Free.
 */
namespace sessioninterfaces
{
    using System;
    using System.Collections;

    public class LicenseHelperNMC
    {
        public static Hashtable htLicInfoAllProducts;

        public static bool IsThisProviderLicensed(eSessionProvider prov)
        {
            bool flag = false;
            if (IsThisProviderLicensed(prov, ref flag) == LicenseType.Enterprise)
            {
                return true;
            }
            return false;
        }

        public static bool IsThisProviderSimpleCommercial(eSessionProvider prov)
        {
            bool flag = false;
            LicenseType type = IsThisProviderLicensed(prov, ref flag);
            if ((type == LicenseType.Commercial) || (type == LicenseType.Free))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the license by comparing product codes, not table keys. Any stored provider whose
        /// code equals the requested one answers, and it is the first match in hashtable
        /// enumeration order. one_time_used becomes true only when a match is found. It is false
        /// for a missing table or no match.
        /// </summary>
        public static LicenseType IsThisProviderLicensed(eSessionProvider prov, ref bool one_time_used)
        {
            LicenseType unLicensed = LicenseType.UnLicensed;
            if (htLicInfoAllProducts == null)
            {
                one_time_used = false;
                return LicenseType.UnLicensed;
            }
            eSessionProvider provider = prov;
            // espGPCR and espECR are looked up under espADCR's product code, so all three share
            // one license entry.
            if (((provider == eSessionProvider.espADCR) || (provider == eSessionProvider.espGPCR)) || (provider == eSessionProvider.espECR))
            {
                prov = eSessionProvider.espADCR;
            }
            string providerProductCode = Shared_Methods.GetProviderProductCode(prov);
            foreach (DictionaryEntry entry in htLicInfoAllProducts)
            {
                if (Shared_Methods.GetProviderProductCode((eSessionProvider) entry.Key) == providerProductCode)
                {
                    one_time_used = true;
                    return (LicenseType) entry.Value;
                }
            }
            unLicensed = LicenseType.UnLicensed;
            one_time_used = false;
            return unLicensed;
        }

        /// <summary>
        /// The first value stored for a provider wins. Later calls with a different LicenseType for
        /// the same provider are ignored.
        /// </summary>
        public static void SetLicInfoThisProvider(eSessionProvider enum_prov, LicenseType setting_val)
        {
            if (htLicInfoAllProducts == null)
            {
                htLicInfoAllProducts = new Hashtable();
            }
            if (!htLicInfoAllProducts.Contains(enum_prov))
            {
                htLicInfoAllProducts.Add(enum_prov, setting_val);
            }
        }
    }
}
