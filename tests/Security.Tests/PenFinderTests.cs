/*
 * Tests CExpPassFinder's user filter and its password-age resolution without a directory server.
 * Call reaches the finder's private methods by reflection. Result builds a SearchResult by hand
 * through the internal members Mono's System.DirectoryServices uses, so the finder reads the given
 * attributes as if they came from a search. The age tests call GetMaxPwdAge on the finder before
 * ResolvePwdAge. The last test also seeds the private domainPwdAge field, which is the age a
 * failed settings lookup falls back to.
 */
using System;
using System.DirectoryServices;
using System.Reflection;
using PENLib;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The directory search that finds users whose passwords expire, run without a directory:
    /// the filter it builds and the password age it takes from a search result.
    /// </summary>
    public class PenFinderTests
    {
        /// <summary>
        /// Binding flags for the private instance members the tests reach by reflection.
        /// </summary>
        private const BindingFlags Inner = BindingFlags.Instance | BindingFlags.NonPublic;

        private static object Call(CExpPassFinder finder, string method, params object[] args)
        {
            // GetMethod returns null for a missing or renamed method, so a rename shows up here as
            // a NullReferenceException rather than as an assertion failure.
            return typeof(CExpPassFinder).GetMethod(method, Inner).Invoke(finder, args);
        }

        /// <summary>
        /// A search result as the directory search hands it out, with one value per attribute
        /// (built through the members Mono's System.DirectoryServices fills it with).
        /// </summary>
        private static SearchResult Result(params object[] namesAndValues)
        {
            // The constructor is found with non-public binding flags and takes the DirectoryEntry
            // the result belongs to.
            var result = (SearchResult)Activator.CreateInstance(typeof(SearchResult), Inner, null,
                new object[] { new DirectoryEntry("LDAP://127.0.0.1:1/CN=User,DC=example,DC=invalid") }, null);
            var properties = (ResultPropertyCollection)Activator.CreateInstance(typeof(ResultPropertyCollection), true);
            // Arguments alternate name and value: Result("a", 1, "b", 2) gives attribute a the
            // single value 1 and attribute b the single value 2.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                var values = (ResultPropertyValueCollection)Activator.CreateInstance(typeof(ResultPropertyValueCollection), true);
                typeof(ResultPropertyValueCollection).GetMethod("Add", Inner).Invoke(values, new[] { namesAndValues[i + 1] });
                typeof(ResultPropertyCollection).GetMethod("Add", Inner).Invoke(properties, new[] { namesAndValues[i], values });
            }
            // Both fields are written so that the result hands out the property collection built
            // above.
            typeof(SearchResult).GetField("_Properties", Inner).SetValue(result, properties);
            typeof(SearchResult).GetField("ispropnull", Inner).SetValue(result, false);
            return result;
        }

        [Fact]
        public void UserFilter_RequiresTheNormalAccountTypeAlongWithItsConditions()
        {
            // Only BIgnoreUsersWithoutEmails is set, which is what adds the (mail=*) term to the
            // filter.
            var task = new CTaskInfo { BIgnoreUsersWithoutEmails = true };

            var filter = (string)Call(new CExpPassFinder(), "BuildUserFilter", task);

            // The exact string fixes the nesting. The UserAccountControl negation, mail,
            // objectCategory and pwdLastSet terms are ANDed together, and that whole condition is
            // ANDed again with the sAmAccountType term.
            Assert.Equal("((&((&(&(&(!(UserAccountControl:1.2.840.113556.1.4.803:=2))(mail=*))(objectCategory=user))(pwdLastSet=*)))"
                + "(sAmAccountType=805306368)))", filter);
        }

        [Fact]
        public void ComputedExpiryTime_GivesThePasswordAge()
        {
            var task = new CTaskInfo { IsWorkOnlyWithFineGrandedPolicies = true };
            var finder = new CExpPassFinder();
            finder.GetMaxPwdAge(task);
            // pwdLastSet is a file time ten days back, and each computed expiry below adds a
            // number of days to it. The expected age is that difference: adding 42 days gives an
            // age of 42 days.
            long pwdLastSet = DateTime.Now.AddDays(-10).ToFileTime();
            var user = new SUserInfo { NPwdLastSet = pwdLastSet };
            var neverExpires = new SUserInfo { NPwdLastSet = pwdLastSet };
            var withDomainPolicy = new SUserInfo { NPwdLastSet = pwdLastSet };

            Call(finder, "ResolvePwdAge", Result("msDS-UserPasswordExpiryTimeComputed", pwdLastSet + TimeSpan.FromDays(42).Ticks), user);
            // long.MaxValue as the computed expiry marks a password that never expires. The age
            // becomes TimeSpan.MinValue and flag bit 65536 is set on the user.
            Call(finder, "ResolvePwdAge", Result("msDS-UserPasswordExpiryTimeComputed", long.MaxValue), neverExpires);
            // With the flag turned off on the same task, the age still comes from the computed
            // expiry: 30 days here.
            task.IsWorkOnlyWithFineGrandedPolicies = false;
            Call(finder, "ResolvePwdAge", Result("msDS-UserPasswordExpiryTimeComputed", pwdLastSet + TimeSpan.FromDays(30).Ticks), withDomainPolicy);

            Assert.Equal(TimeSpan.FromDays(42), user.pwdAge);
            Assert.Equal(TimeSpan.MinValue, neverExpires.pwdAge);
            Assert.Equal(65536, neverExpires.NFlags & 65536);
            Assert.Equal(TimeSpan.FromDays(30), withDomainPolicy.pwdAge);
        }

        [Fact]
        public void FailedPasswordSettingsLookup_FallsBackToTheDomainAge()
        {
            var task = new CTaskInfo { NManMaxPwdAge = 42 };
            var finder = new CExpPassFinder();
            // domainPwdAge is seeded with what GetMaxPwdAge returns for NManMaxPwdAge 42, the
            // value the fallback must produce.
            typeof(CExpPassFinder).GetField("domainPwdAge", Inner).SetValue(finder, finder.GetMaxPwdAge(task));
            var user = new SUserInfo { NPwdLastSet = DateTime.Now.AddDays(-10).ToFileTime() };

            // The result carries only msDS-PSOApplied, naming a settings object whose lookup fails
            // here, so the user gets the 42-day domain age.
            Call(finder, "ResolvePwdAge",
                Result("msDS-PSOApplied", "CN=Short,CN=Password Settings Container,CN=System,DC=example,DC=invalid"), user);

            Assert.Equal(TimeSpan.FromDays(42), user.pwdAge);
        }
    }
}
