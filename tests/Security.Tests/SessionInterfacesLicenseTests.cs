/*
 * Tests two static license tables. LicenseHelperNMC keeps one license type per provider and
 * answers lookups for related providers. FullVersionChecker marks each initialized provider as
 * free or full and joins the names of the free ones into one message.
 */
using System.Linq;
using sessioninterfaces;
using Xunit;

namespace Security.Tests;

// Both classes keep process-wide tables: each test resets them, and only this class touches them.
public class SessionInterfacesLicenseTests
{
    [Fact]
    public void LicenseHelperNMC_FirstValueWins_ChangeReportersShareTheAdcrEntry()
    {
        // Null empties the table so that no entry from another test is seen; it is reset again at
        // the end.
        LicenseHelperNMC.htLicInfoAllProducts = null;
        bool used = false;
        LicenseHelperNMC.SetLicInfoThisProvider(eSessionProvider.espADCR, LicenseType.Enterprise);
        LicenseHelperNMC.SetLicInfoThisProvider(eSessionProvider.espADCR, LicenseType.Free); // ignored
        LicenseHelperNMC.SetLicInfoThisProvider(eSessionProvider.espPen, LicenseType.Free);
        // GPCR has no entry of its own; its lookup is answered from the ADCR entry (Enterprise,
        // not the ignored Free), and used becomes true.
        Assert.Equal(LicenseType.Enterprise, LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espGPCR, ref used));
        Assert.True(used);
        // Free counts as not licensed for this bool overload, yet it counts as simple commercial
        // on the next line.
        Assert.False(LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espPen));
        Assert.True(LicenseHelperNMC.IsThisProviderSimpleCommercial(eSessionProvider.espPen));
        // A provider with no entry gives UnLicensed and leaves used false.
        Assert.Equal(LicenseType.UnLicensed, LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espIUT, ref used));
        Assert.False(used);
        LicenseHelperNMC.htLicInfoAllProducts = null;
    }

    /// <summary>
    /// Splits the message on the separator and sorts the names, so the test does not depend on the
    /// table's order.
    /// </summary>
    private static string[] Names(string separator) => FullVersionChecker.GetFreeOrExpiredProviderNames().Split(new[] { separator }, 0).OrderBy(s => s).ToArray();

    [Fact]
    public void FullVersionChecker_ProductsWithoutAnInstalledEditionAreFree()
    {
        FullVersionChecker.FreeFullVersionsTable = null;
        // An empty table counts as all providers free.
        Assert.True(FullVersionChecker.IsAllProvidersFree());
        // Without an installed full edition, InitFreeFull records pen as free.
        FullVersionChecker.InitFreeFull(eSessionProvider.espPen);
        Assert.False(FullVersionChecker.IsProividerFullVersion(eSessionProvider.espPen));
        Assert.Equal("Pen", FullVersionChecker.GetFreeOrExpiredProviderNames());
        FullVersionChecker.InitFreeFull(eSessionProvider.espADCR);
        // Two free names are joined with " and ", three with ", ".
        Assert.Equal(new[] { "ADCR", "Pen" }, Names(" and "));
        FullVersionChecker.InitFreeFull(eSessionProvider.espIUT);
        Assert.Equal(new[] { "ADCR", "IUT", "Pen" }, Names(", "));

        FullVersionChecker.FreeFullVersionsTable[eSessionProvider.espADCR] = true; // as if ADCR's full edition were installed
        Assert.False(FullVersionChecker.IsAllProvidersFree());
        // Once ADCR is marked full it leaves the list, and the two remaining names are joined with
        // " and " again.
        Assert.Equal(new[] { "IUT", "Pen" }, Names(" and "));
        FullVersionChecker.FreeFullVersionsTable = null;
    }
}
