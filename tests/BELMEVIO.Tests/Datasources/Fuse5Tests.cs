/*
 * Tests the Fuse5 datasource through TaskManagerHarness against accounts, contacts and leads
 * posted with WebApisStandIn.Post under a random host and the API key "key". Settings builds
 * datasource settings that include all three kinds, and only the API key can vary. The tests check
 * the preview rows, one per number, then an export with accounts left out, and then the failure
 * when the key is refused.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>073 (Fuse5 CRM) as the service loads it, against accounts, contacts and leads put into the web API stand-in.</summary>
    public class Fuse5Tests : IDisposable
    {
        private const string cType = "Fuse5";
        /// <summary>
        /// A random host name keeps each test's data apart.
        /// </summary>
        private readonly string mHost = "crm" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".fuse5.test";
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// Url is the full https URL with a trailing slash; the pop-up URIs expected below start
        /// with https and the host.
        /// </summary>
        private object Settings(string aApiKey = "key") => new { ApiKey = aApiKey, Url = "https://" + mHost + "/", IncludeAccounts = true, IncludeContacts = true, IncludeLeads = true };

        private void PutIn(object[] aAccounts, object[] aContacts, object[] aLeads)
        {
            WebApisStandIn.Post("fuse5/hosts", new { Host = mHost, ApiKey = "key", Accounts = aAccounts, Contacts = aContacts, Leads = aLeads });
        }

        [Fact]
        public void PreviewGivesAccountsContactsAndLeads()
        {
            // Acme's "020-1234567" differs from its "020 1234567" only in punctuation and is
            // expected just once. Account 6 has no numbers and gives no row.
            PutIn(new object[] { new { account_id = "5", account_name = "Acme", phone_numbers = new[] { "020 1234567", "020-1234567", "06 12345678" } }, new { account_id = "6", account_name = "No numbers" } },
                new object[] { new { contact_id = "12", firstname = "Ann", lastname = "Smith", phone_number = "020 7654321", mobile_number = "06 87654321" }, new { contact_id = "13", lastname = "Jones", mobile_number = "020 7654321" } },
                new object[] { new { lead_id = "40", firstname = "Lea", phone_number = "not a number", mobile_number = "06 11111111" } });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings());

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Identifier", "DisplayName", "PhoneNumber", "PhoneLabel", "Type", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // Rows come in account, contact, lead order. Jones' number equals one of Ann's and is
            // still kept, while the lead's "not a number" gives no row: six rows in all.
            Assert.Equal(new[] { "020 1234567", "06 12345678", "020 7654321", "06 87654321", "020 7654321", "06 11111111" }, lResult.DatasourceRows.Select(r => r[2]));
            // An account labels its number phone_numbers and pops up the quickAccountVoip page
            // with accid. Contacts and leads pop up DetailView with record.
            Assert.Equal(new[] { "5", "Acme", "020 1234567", "phone_numbers", "Account", "https://" + mHost + "/index.php?module=Accounts&action=AccountsAjax&file=quickAccountVoip&accid=5" }, lResult.DatasourceRows[0]);
            Assert.Equal(new[] { "12", "Ann Smith", "06 87654321", "mobile_number", "Contact", "https://" + mHost + "/index.php?module=Contacts&action=DetailView&record=12" }, lResult.DatasourceRows[3]);
            // For contact 13 only the first five columns are checked. The display name is just the
            // last name, since no first name was posted.
            Assert.Equal(new[] { "13", "Jones", "020 7654321", "mobile_number", "Contact" }, lResult.DatasourceRows[4].Take(5));
            Assert.Equal(new[] { "40", "Lea", "06 11111111", "mobile_number", "Lead", "https://" + mHost + "/index.php?module=Leads&action=DetailView&record=40" }, lResult.DatasourceRows[5]);
        }

        [Fact]
        public void ExportReadsEveryIncludedKind()
        {
            PutIn(new object[] { new { account_id = "1", account_name = "Acme", phone_numbers = new[] { "020 9999999" } } },
                Enumerable.Range(1, 150).Select(i => (object)new { contact_id = i.ToString(), firstname = "Contact", lastname = i.ToString(), phone_number = "020 1" + i.ToString("000000") }).ToArray(),
                Enumerable.Range(1, 20).Select(i => (object)new { lead_id = i.ToString(), firstname = "Lead " + i, mobile_number = "06 2" + i.ToString("0000000") }).ToArray());

            // Url is the bare host here, without scheme or slash. With accounts off, 150 contacts
            // plus 20 leads give 170 records.
            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, new { ApiKey = "key", Url = mHost, IncludeAccounts = false, IncludeContacts = true, IncludeLeads = true }, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(170, lExport.CompletedCount);
            // "020 1000150" becomes +31201000150.
            Assert.Contains("\"DisplayName\":\"Contact 150\"", lExport.Added.Single(r => r.Number == "+31201000150").Info);
            // Lead 20 has "06 2" plus "0000020", which becomes +31620000020.
            Assert.Contains("\"Type\":\"Lead\"", lExport.Added.Single(r => r.Number == "+31620000020").Info);
            // The one account's number must not appear, because IncludeAccounts is false.
            Assert.DoesNotContain(lExport.Added, r => r.Number == "+31209999999");
        }

        [Fact]
        public void RefusedApiKeyFailsAndLogsThePluginsMessage()
        {
            PutIn(new object[] { new { account_id = "5", phone_numbers = new[] { "020 1234567" } } }, new object[0], new object[0]);

            // The posted key is "key", so "wrong" is refused.
            var (lResult, lFailReason) = mHarness.GetData(cType, Settings("wrong"));

            // a total that cannot be read fails the run instead of counting as no records
            Assert.Null(lResult);
            Assert.Equal("Reading the datasource failed.", lFailReason);
            // The plug-in's own message, with the error code and text from the response, shows up
            // only in the log. The fail reason stays generic.
            Assert.Contains(mHarness.Log, l => l.Contains("Requesting total accounts raised exception: ex=Fuse 5 API responds with authentication unsuccessfull. Error code=AUTH_FAILED, message=\"Invalid API key\""));
        }
    }
}
