using System.Linq;
using sessioninterfaces;
using Xunit;

namespace Security.Tests
{
    // Both classes keep process-wide tables: every test resets them first, and only this class touches them.
    public class SessionInterfacesLicenseTests
    {
        [Fact]
        public void LicenseHelperNMC_FirstValueWins_ChangeReportersShareTheAdcrEntry()
        {
            LicenseHelperNMC.htLicInfoAllProducts = null;
            bool used = true;
            Assert.Equal(LicenseType.UnLicensed, LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espPen, ref used));
            Assert.False(used);

            LicenseHelperNMC.SetLicInfoThisProvider(eSessionProvider.espADCR, LicenseType.Enterprise);
            LicenseHelperNMC.SetLicInfoThisProvider(eSessionProvider.espADCR, LicenseType.Free); // ignored
            LicenseHelperNMC.SetLicInfoThisProvider(eSessionProvider.espPen, LicenseType.Free);

            Assert.Equal(LicenseType.Enterprise, LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espGPCR, ref used));
            Assert.True(used);
            Assert.True(LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espECR));
            Assert.False(LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espPen));
            Assert.True(LicenseHelperNMC.IsThisProviderSimpleCommercial(eSessionProvider.espPen));
            Assert.Equal(LicenseType.UnLicensed, LicenseHelperNMC.IsThisProviderLicensed(eSessionProvider.espIUT, ref used));
            Assert.False(used);
            LicenseHelperNMC.htLicInfoAllProducts = null;
        }

        [Fact]
        public void FullVersionChecker_ProductsWithoutAnInstalledEditionAreFree()
        {
            FullVersionChecker.FreeFullVersionsTable = null;
            Assert.True(FullVersionChecker.IsAllProvidersFree());
            Assert.False(FullVersionChecker.IsProividerFullVersion(eSessionProvider.espPen));

            FullVersionChecker.InitFreeFull(eSessionProvider.espPen);
            Assert.False(FullVersionChecker.IsProividerFullVersion(eSessionProvider.espPen));
            Assert.False(FullVersionChecker.MBProividerFullVersion(eSessionProvider.espPen));
            Assert.Equal("Pen", FullVersionChecker.GetFreeOrExpiredProviderNames());

            FullVersionChecker.InitFreeFull(eSessionProvider.espADCR);
            Assert.Equal(new[] { "ADCR", "Pen" }, FullVersionChecker.GetFreeOrExpiredProviderNames().Split(new[] { " and " }, 0).OrderBy(s => s));
            FullVersionChecker.InitFreeFull(eSessionProvider.espIUT);
            Assert.Equal(new[] { "ADCR", "IUT", "Pen" }, FullVersionChecker.GetFreeOrExpiredProviderNames().Split(new[] { ", " }, 0).OrderBy(s => s));

            FullVersionChecker.FreeFullVersionsTable[eSessionProvider.espADCR] = true; // as if ADCR's full edition were installed
            Assert.False(FullVersionChecker.IsAllProvidersFree());
            Assert.Equal(new[] { "IUT", "Pen" }, FullVersionChecker.GetFreeOrExpiredProviderNames().Split(new[] { " and " }, 0).OrderBy(s => s));
            FullVersionChecker.FreeFullVersionsTable = null;
        }
    }
}
