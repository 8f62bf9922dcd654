/*
 * These tests run the Smokeball datasource type through a harness built from
 * SignedInSecurityToken. Its constructor first registers a refresh token, an access-token lifetime
 * of 1800 seconds and an API key with the token service. Contacts are posted for the host
 * api.smokeball.com.au together with that API key. Settings defaults to region AU and to the app
 * host used in PopUpUri. The tests cover preview rows for persons and companies, a 520-contact
 * export, the ActiveSettings info for UK, and the failure when the region is missing.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// 026 (Smokeball) as the service loads it: access token and API key come from the token service stand-in,
    /// the contacts from the Smokeball stand-in of the region's host.
    /// </summary>
    public class SmokeballTests : IDisposable
    {
        private const string cType = "Smokeball";
        private readonly string mRefreshToken = Guid.NewGuid().ToString("N");
        private readonly string mApiKey = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness;

        public SmokeballTests()
        {
            // Registered before the harness is built, so the refresh token in Settings can be
            // exchanged for an access token and API key.
            WebApisStandIn.Post("crm/smokeball/tokens", new { RefreshToken = mRefreshToken, AccessTokenExpiresIn = 1800, ApiKey = mApiKey });
            mHarness = new TaskManagerHarness(WebApisStandIn.SignedInSecurityToken());
        }

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// HostUrl ends with a slash, and the expected PopUpUri still has only one slash after the
        /// host.
        /// </summary>
        private object Settings(string aRegion = "AU") => new { RefreshToken = mRefreshToken, Region = aRegion, HostUrl = "app.smokeball.com.au/" };

        private void PutIn(params object[] aContacts)
        {
            WebApisStandIn.Post("smokeball/api.smokeball.com.au", new { ApiKey = mApiKey, Contacts = aContacts });
        }

        [Fact]
        public void PreviewGivesARowPerPersonNumberAndCompany()
        {
            // Ann has a phone and a cell number, Lee Legal is a company with one phone, and c3 has
            // no number.
            PutIn(new { id = "c1", person = new { title = "Ms", firstName = "Ann", lastName = "Lee", email = "ann@lee.test", phone = new { number = "02 9876 5432" }, cell = new { number = "0412 345 678" },
                    residentialAddress = new { addressLine1 = "1 George St", addressLine2 = "", city = "Sydney", state = "NSW", zipCode = "2000", country = "Australia" } } },
                new { id = "c2", company = new { name = "Lee Legal", email = "info@lee.test", phone = new { number = "02 9000 0000" },
                    businessAddress = new { streetNumber = "5", streetName = "Pitt St", city = "Sydney", state = "NSW", zipCode = "2000", country = "Australia" } } },
                new { id = "c3", person = new { firstName = "No", lastName = "Phone" } });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings());

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Phone", "Type", "ID", "DisplayName", "Address", "City", "State", "PostalCode", "Country", "Email", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // Three rows: Ann's phone, Ann's cell and the company phone; c3 gives none.
            Assert.Equal(3, lResult.DatasourceRows.Count);
            // DisplayName joins title, first and last name. Address is addressLine1 alone because
            // addressLine2 is empty.
            Assert.Equal(new[] { "02 9876 5432", "Contact", "c1", "Ms Ann Lee", "1 George St", "Sydney", "NSW", "2000", "Australia", "ann@lee.test", "https://app.smokeball.com.au/#/billing/view-contact/c1/details" }, lResult.DatasourceRows[0]);
            Assert.Equal("0412 345 678", lResult.DatasourceRows[1][0]);
            // A company row has Type "Company", and its Address is the street name followed by the
            // street number.
            Assert.Equal(new[] { "02 9000 0000", "Company", "c2", "Lee Legal", "Pitt St 5" }, lResult.DatasourceRows[2].Take(5));
        }

        [Fact]
        public void ExportReadsEveryPage()
        {
            // 520 contacts, each with one cell number such as "0412 000520".
            PutIn(Enumerable.Range(1, 520).Select(i => (object)new { id = "c" + i, person = new { firstName = "Client", lastName = i.ToString(), cell = new { number = "0412 " + i.ToString("000000") } } }).ToArray());

            // Unlike the other exports, this task also passes "61" and "2", and the number checked
            // below starts with +61.
            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings(), TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0], "61", "2"));

            Assert.Null(lExport.Failed);
            // One record per contact, so all 520 must be read, whatever the page size.
            Assert.Equal(520, lExport.CompletedCount);
            Assert.Contains("\"ID\":\"c520\"", lExport.Added.Single(r => r.Number == "+61412000520").Info);
        }

        [Fact]
        public void ActiveSettingsTellTheRegionsApiAndToken()
        {
            var (lResult, lError) = mHarness.GetInfo(cType, new { Info = "ActiveSettings", DatasourceSettings = Settings("UK") });

            Assert.Null(lError);
            var lSettings = Newtonsoft.Json.Linq.JObject.FromObject(lResult);
            // Region UK selects the co.uk API host.
            Assert.Equal("https://api.smokeball.co.uk", (string)lSettings["ApiBaseUrl"]);
            Assert.StartsWith("smokeball-", (string)lSettings["AccessToken"]);
            // The token was registered with a lifetime of 1800 seconds, so its expiry must fall
            // within the last 100 seconds before now plus 1800.
            Assert.InRange((DateTime)lSettings["TokenExpiresAt"], DateTime.UtcNow.AddSeconds(1700), DateTime.UtcNow.AddSeconds(1800));
        }

        [Fact]
        public void MissingRegionFailsWithThePluginsMessage()
        {
            // No Region at all, and HostUrl without a trailing slash.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { RefreshToken = mRefreshToken, HostUrl = "app.smokeball.com.au" });

            Assert.Null(lResult);
            Assert.Equal("Missing setting: Region", lFailReason);
        }
    }
}
