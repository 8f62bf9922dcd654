/*
 * Tests the HelpScout datasource through TaskManagerHarness against customers posted with
 * WebApisStandIn.Post under a random app id, with the secret "secret" and the refresh token "rt".
 * Settings passes these credentials, and the refresh token can be swapped to make it be refused.
 * The tests cover preview rows for each distinct number of a customer, an export larger than one
 * 10000-row portion, and the fail reason for a refused token.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// 052 (HelpScout) as the service loads it: it exchanges its refresh token at the Help Scout stand-in and reads the
    /// customers of the app put in there.
    /// </summary>
    public class HelpScoutTests : IDisposable
    {
        private const string cType = "HelpScout";
        private readonly string mAppId = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// The default "rt" matches the posted refresh token. Any other value is refused.
        /// </summary>
        private object Settings(string aRefreshToken = "rt") => new { AppID = mAppId, AppSecret = "secret", RefreshToken = aRefreshToken };

        private void PutIn(params object[] aCustomers)
        {
            WebApisStandIn.Post("helpscout/apps", new { AppId = mAppId, AppSecret = "secret", RefreshToken = "rt", Customers = aCustomers });
        }

        /// <summary>
        /// Every customer built here has the last name Smith, and its phones sit under _embedded.
        /// </summary>
        private static object Customer(long aId, string aFirstName, params string[] aPhones)
        {
            return new { id = aId, firstName = aFirstName, lastName = "Smith", _embedded = new { phones = aPhones.Select(p => new { value = p }).ToArray() } };
        }

        [Fact]
        public void PreviewGivesARowPerDistinctNumberOfACustomer()
        {
            // Ann lists 020 1234567 twice and also 06 12345678, Bob has no phones, and Cees has
            // one. That gives three rows.
            PutIn(new
            {
                id = 7L, firstName = "Ann", lastName = "Smith", organization = "Acme",
                _embedded = new
                {
                    emails = new[] { new { value = "ann@acme.test" }, new { value = "other@acme.test" } },
                    phones = new[] { new { value = "020 1234567" }, new { value = "06 12345678" }, new { value = "020 1234567" } },
                    address = new { city = "Haarlem", lines = new[] { "Main 1", "2nd floor" }, state = "NH", postalCode = "2011 AB", country = "NL" }
                }
            }, Customer(8, "Bob"), Customer(9, "Cees", "030 7654321"));

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings());

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Phone", "ID", "DisplayName", "Organization", "Email", "City", "Address", "State", "PostalCode", "Country", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // The Organization column is typed Organization, not String.
            Assert.Equal(TDatasourceFieldTypeEnum.Organization, lResult.DatasourceFields[3].FieldType);
            Assert.Equal(3, lResult.DatasourceRows.Count);
            // Only Ann's first email is used. Her two address lines are joined with a space, and
            // the pop-up URI ends in her id.
            Assert.Equal(new[] { "020 1234567", "7", "Ann Smith", "Acme", "ann@acme.test", "Haarlem", "Main 1 2nd floor", "NH", "2011 AB", "NL", "https://secure.helpscout.net/contacts/7" }, lResult.DatasourceRows[0]);
            // Ann's second number follows her first row, and Bob, without a number, gives no row.
            Assert.Equal(new[] { "06 12345678|Ann Smith", "030 7654321|Cees Smith" }, lResult.DatasourceRows.Skip(1).Select(r => r[0] + "|" + r[2]));
        }

        // more customers than a portion of the export (config.json: 10000 rows)
        [Fact]
        public void ExportReadsEveryPortion()
        {
            // 10050 customers make one full portion of 10000 plus 50.
            PutIn(Enumerable.Range(1, 10050).Select(i => Customer(i, "Customer" + i, "020 1" + i.ToString("000000"))).ToArray());

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings(), TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(10050, lExport.CompletedCount);
            // The display name joins the first and last names. "020 1010050" becomes +31201010050.
            Assert.Contains("\"DisplayName\":\"Customer10050 Smith\"", lExport.Added.Single(r => r.Number == "+31201010050").Info);
        }

        [Fact]
        public void RefusedRefreshTokenFailsWithThePluginsMessage()
        {
            PutIn(Customer(7, "Ann", "020 1234567"));

            // "spent" is not the posted refresh token, and the plug-in's message is passed on as
            // the fail reason.
            var (lResult, lFailReason) = mHarness.GetData(cType, Settings("spent"));

            Assert.Null(lResult);
            Assert.Equal("GetTokens failed: The refresh token is invalid", lFailReason);
        }
    }
}
