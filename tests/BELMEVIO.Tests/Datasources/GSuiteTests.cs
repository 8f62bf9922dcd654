/*
 * Tests the GSuite datasource through a TaskManagerHarness built with a signed-in security token.
 * The constructor posts the refresh token that WebApisStandIn will accept, and each test posts the
 * connections to return. Exports keep the refresh token in the GSuite key under HKLM, in a value
 * named after the integration guid. Dispose removes that value and the initial refresh token
 * value. The tests cover preview rows, a 1005-connection export with its stored token, two runs
 * when the token rotates, and a refused refresh token.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BravaLor.Datasource2;
using Microsoft.Win32;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// 030 (GSuite) as the service loads it: its access token comes from the token service stand-in, the
    /// connections from the People API stand-in; the refresh token is kept in the registry key of the datasource.
    /// </summary>
    public class GSuiteTests : IDisposable
    {
        private const string cType = "GSuite";
        private const string cRegistryKey = @"SOFTWARE\BravaLor\Datasources\GSuite";
        /// <summary>
        /// A random refresh token per test, so that one test's token is never accepted in another.
        /// </summary>
        private readonly string mRefreshToken = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness;

        public GSuiteTests()
        {
            WebApisStandIn.Post("crm/gsuite/tokens", new { RefreshToken = mRefreshToken });
            mHarness = new TaskManagerHarness(WebApisStandIn.SignedInSecurityToken());
        }

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
            // OpenSubKey returns null when the key was never created, hence the ?. calls. Passing
            // false stops DeleteValue from throwing when a value is missing.
            using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(cRegistryKey, true))
            {
                lKey?.DeleteValue(mIntegrationGuid + "_refreshtoken", false);
                lKey?.DeleteValue(mIntegrationGuid + "_initialrefreshtoken", false);
            }
        }

        /// <summary>
        /// AccessToken is left empty. A given aRefreshToken replaces the accepted one, which lets a
        /// test send a token that is refused.
        /// </summary>
        private object Settings(string aRefreshToken = null) => new { AccessToken = "", RefreshToken = aRefreshToken ?? mRefreshToken, DatasourceVersion = "1" };

        /// <summary>
        /// Builds a connection in People API shape. Each number is marked primary, with a CONTACT
        /// source carrying the same id as the person.
        /// </summary>
        private static object Person(string aId, string aName, params string[] aNumbers)
        {
            return new
            {
                resourceName = "people/" + aId, etag = "%E" + aId, names = new[] { new { displayName = aName } },
                phoneNumbers = aNumbers.Select(n => new { value = n, metadata = new { primary = true, source = new { type = "CONTACT", id = aId } } }).ToArray()
            };
        }

        [Fact]
        public void PreviewGivesARowPerDistinctNumber()
        {
            // Ann has 020 1234567 twice plus 06 12345678, c2 has no numbers, and Bob has one. That
            // gives three rows: Ann's two distinct numbers and Bob's.
            WebApisStandIn.Post("gsuite/connections", new object[]
            {
                new { resourceName = "people/c1", names = new[] { new { displayName = "Ann Smith" } }, organizations = new[] { new { name = "Acme" } }, emailAddresses = new[] { new { value = "ann@acme.test" } },
                    addresses = new[] { new { formattedValue = "Main 1, Haarlem", city = "Haarlem" } }, biographies = new[] { new { value = "not asked for" } },
                    phoneNumbers = new[] { new { value = "020 1234567", metadata = new { source = new { id = "c1" } } }, new { value = "06 12345678", metadata = new { source = new { id = "c1" } } },
                        new { value = "020 1234567", metadata = new { source = new { id = "c1" } } } } },
                new { resourceName = "people/c2", names = new[] { new { displayName = "No Number" } } },
                Person("c3", "Bob Jones", "020 7654321")
            });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings());

            Assert.Equal("", lFailReason);
            // Biographies are posted but no field asks for them. The row below expects City empty
            // even though Ann's address carries a city.
            Assert.Equal(new[] { "Phone", "Name", "Organization", "Email", "Address", "City", "Country", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            Assert.Equal(3, lResult.DatasourceRows.Count);
            // Address takes formattedValue, and the pop-up URI ends in the source id c1.
            Assert.Equal(new[] { "020 1234567", "Ann Smith", "Acme", "ann@acme.test", "Main 1, Haarlem", "", "", "https://contacts.google.com/u/1/contact/c1" }, lResult.DatasourceRows[0]);
            Assert.Equal(new[] { "06 12345678", "020 7654321" }, lResult.DatasourceRows.Skip(1).Select(r => r[0]));
        }

        [Fact]
        public void ExportFollowsThePageTokensAndKeepsTheRefreshTokenInTheRegistry()
        {
            // Person i gets "020 1" plus i padded to six digits, so person 1005 has 020 1001005,
            // which becomes +31201001005.
            WebApisStandIn.Post("gsuite/connections", Enumerable.Range(1, 1005).Select(i => Person("c" + i, "Person " + i, "020 1" + i.ToString("000000"))).ToArray());
            // CreateSubKey makes sure the key exists before the export, and the handle is disposed
            // at once.
            Registry.LocalMachine.CreateSubKey(cRegistryKey).Dispose();
            // Only these two fields are asked for, so the Info of an added record holds just Phone
            // and Name, as checked below.
            TDatasourceField[] lFields = { new TDatasourceField { Identifier = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber }, new TDatasourceField { Identifier = "Name", FieldType = TDatasourceFieldTypeEnum.Name } };

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings(), TSchedulerAction.StartFull, mIntegrationGuid, lFields));

            Assert.Null(lExport.Failed);
            Assert.Equal(1005, lExport.CompletedCount);
            Assert.Equal("{\"Phone\":\"020 1001005\",\"Name\":\"Person 1005\"}", lExport.Added.Single(r => r.Number == "+31201001005").Info);
            using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(cRegistryKey))
            {
                // The stored value is base64. It is unprotected at machine scope and decoded as
                // UTF-16 to compare with the posted token.
                byte[] lStored = Convert.FromBase64String((string)lKey.GetValue(mIntegrationGuid + "_refreshtoken"));
                Assert.Equal(mRefreshToken, Encoding.Unicode.GetString(ProtectedData.Unprotect(lStored, new byte[8], DataProtectionScope.LocalMachine)));
            }
        }

        [Fact]
        public void SecondRunUsesTheRotatedRefreshTokenFromTheRegistry()
        {
            // Reposting with Rotates set changes how the token exchange behaves for this refresh
            // token.
            WebApisStandIn.Post("crm/gsuite/tokens", new { RefreshToken = mRefreshToken, Rotates = true });
            WebApisStandIn.Post("gsuite/connections", new[] { Person("c1", "Ann Smith", "020 1234567") });
            Registry.LocalMachine.CreateSubKey(cRegistryKey).Dispose();
            TDatasourceField[] lFields = { new TDatasourceField { Identifier = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber } };

            var lFirst = mHarness.Export(TaskManagerHarness.Task(cType, Settings(), TSchedulerAction.StartFull, mIntegrationGuid, lFields));
            // The second run reuses the integration guid and settings, so whatever the first run
            // stored under that guid in the registry is there for it.
            var lSecond = mHarness.Export(TaskManagerHarness.Task(cType, Settings(), TSchedulerAction.StartFull, mIntegrationGuid, lFields));

            Assert.Null(lFirst.Failed);
            Assert.Null(lSecond.Failed);
            Assert.Equal(1, lSecond.CompletedCount);
        }

        [Fact]
        public void RefusedRefreshTokenFailsWithThePluginsMessage()
        {
            var (lResult, lFailReason) = mHarness.GetData(cType, Settings("unknown"));

            Assert.Null(lResult);
            // Only the start is fixed; the rest of the message follows the status code and comes
            // from the response.
            Assert.StartsWith("GSuite token request failed: 401 - ", lFailReason);
        }
    }
}
