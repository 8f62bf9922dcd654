/*
 * These tests run the SuiteCRMOnline datasource type through TaskManagerHarness against a site
 * with a random host. PutIn stores the client id and secret, the contacts, and a TokenRequests
 * value that controls how many calls a token serves, as the tests' own comments describe. Settings
 * sends the same client unless a test gives another secret. The tests cover preview rows, a
 * 700-contact export that signs in again when its token expires, a run that fails once the
 * sign-ins run out, and a refused client.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>105 (SuiteCRM Online) as the service loads it, against contacts of a site put into the SuiteCRM V8 API stand-in.</summary>
    public class SuiteCRMOnlineTests : IDisposable
    {
        private const string cType = "SuiteCRMOnline";
        /// <summary>
        /// A unique host per instance keeps the sites posted by different tests apart.
        /// </summary>
        private readonly string mHost = "s" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".suitecrm.test";
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// The default secret matches the one PutIn stores; "wrong" makes the sign-in fail.
        /// </summary>
        private object Settings(string aSecret = "secret") => new { URL = mHost, ClientID = "client", ClientSecret = aSecret };

        private void PutIn(int? aTokenRequests, params object[] aContacts)
        {
            WebApisStandIn.Post("suitecrm/" + mHost, new { ClientId = "client", ClientSecret = "secret", TokenRequests = aTokenRequests, Contacts = aContacts });
        }

        [Fact]
        public void PreviewGivesContactsWithANumber()
        {
            // c1 has a work and a mobile number, c2 has none and gives no row, and c3 has only
            // phone_other.
            PutIn(null, new { id = "c1", attributes = new { name = "Ann Smith", phone_work = "020 1234567", phone_mobile = "06 12345678", email = "ann@acme.test",
                    primary_address_street = "Main 1", primary_address_city = "Haarlem", primary_address_country = "NL", account_name = "Acme" } },
                new { id = "c2", attributes = new { name = "No Number", email = "none@acme.test" } },
                new { id = "c3", attributes = new { name = "Bob Jones", phone_other = "020 7654321" } });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings());

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Identifier", "DisplayName", "WorkPhone", "MobilePhone", "HomePhone", "OtherPhone", "PopUpUri", "Type", "Email", "Address", "City", "Country", "Organization" },
                lResult.DatasourceFields.Select(f => f.Identifier));
            Assert.Equal(2, lResult.DatasourceRows.Count);
            // The phone columns keep fixed places: WorkPhone, MobilePhone, HomePhone and
            // OtherPhone. The PopUpUri is built with two slashes after the host.
            Assert.Equal(new[] { "c1", "Ann Smith", "020 1234567", "06 12345678", "", "", "https://" + mHost + "//index.php?action=DetailView&module=Contacts&record=c1",
                "Contact", "ann@acme.test", "Main 1", "Haarlem", "NL", "Acme" }, lResult.DatasourceRows[0]);
            // c3's only number sits in OtherPhone, the sixth column.
            Assert.Equal(new[] { "c3", "Bob Jones", "", "", "", "020 7654321" }, lResult.DatasourceRows[1].Take(6));
        }

        [Fact]
        public void ExportReadsEveryPageAndSignsInAgainWhenTheTokenExpires()
        {
            // each token serves one call: the second and third page are answered 401 first
            PutIn(1, Enumerable.Range(1, 700).Select(i => (object)new { id = "c" + i, attributes = new { name = "Contact " + i, phone_mobile = "06 1" + i.ToString("0000000") } }).ToArray());

            // 700 contacts give 700 records; "06 10000700" becomes +31610000700.
            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings(), TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(700, lExport.CompletedCount);
            Assert.Contains("\"DisplayName\":\"Contact 700\"", lExport.Added.Single(r => r.Number == "+31610000700").Info);
        }

        [Fact]
        public void ContactsRefusedAfterEverySignInFailTheRun()
        {
            // every token is refused at once: the sign-ins run out while the contacts are read
            PutIn(0, new { id = "c1", attributes = new { name = "Ann Smith", phone_work = "020 1234567" } });

            // The sign-in itself works, but reading the contacts fails, so only the general read
            // failure is returned.
            var (lResult, lFailReason) = mHarness.GetData(cType, Settings());

            Assert.Null(lResult);
            Assert.Equal("Reading the datasource failed.", lFailReason);
        }

        [Fact]
        public void RefusedClientFailsWithThePluginsMessage()
        {
            PutIn(null, new { id = "c1", attributes = new { name = "Ann Smith", phone_work = "020 1234567" } });

            // The client secret is wrong, so no access token is issued and the plugin's own
            // message comes back.
            var (lResult, lFailReason) = mHarness.GetData(cType, Settings("wrong"));

            Assert.Null(lResult);
            Assert.Equal("Unable to get accesstoken.", lFailReason);
        }
    }
}
