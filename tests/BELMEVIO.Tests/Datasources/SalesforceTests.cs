/*
 * These tests load the Salesforce datasource type through TaskManagerHarness against an org posted
 * to WebApisStandIn. Each instance uses a random host and username, so no two tests share an org.
 * PutIn stores the credentials, a page size, one owner user and the Account, Contact and Lead
 * records, with the phone fields of each object. Settings builds datasource settings that match
 * those credentials unless a test overrides them. The tests cover preview rows for two
 * DatasourceVersion values, a paged export signed in by refresh token, the ActiveSettings info,
 * and the plugin's messages for a missing token and a refused login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// 100 (Salesforce) as the service loads it: SOAP partner login or a refresh token of the token service stand-in,
    /// then the REST describe and query calls against an org put into the Salesforce stand-in.
    /// </summary>
    public class SalesforceTests : IDisposable
    {
        private const string cType = "Salesforce";
        /// <summary>
        /// Twelve random hex characters make the org's host, and so its PopUpUri base, unique per
        /// test.
        /// </summary>
        private readonly string mHost = "o" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".my.salesforce.com";
        private readonly string mUsername = Guid.NewGuid().ToString("N") + "@org.test";
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// The defaults match the credentials PutIn stores. An empty token or another password
        /// gives the failing cases, and DatasourceVersion defaults to "3".
        /// </summary>
        private object Settings(string aToken = "TOKEN", string aPassword = "pw", string aVersion = "3") => new { UserName = mUsername, Password = aPassword, Token = aToken, DatasourceVersion = aVersion };

        private void PutIn(int aPageSize, object[] aAccounts, object[] aContacts, object[] aLeads)
        {
            // The org is posted under its host, and the User record lets OwnerId 005A resolve to
            // "Olga Owner".
            WebApisStandIn.Post("salesforce/" + mHost, new
            {
                Username = mUsername, Password = "pw", SecurityToken = "TOKEN", PageSize = aPageSize,
                Objects = new Dictionary<string, object>
                {
                    ["User"] = new { Records = new[] { new { Id = "005A", Name = "Olga Owner" } } },
                    ["Account"] = new { PhoneFields = new[] { "Phone", "Fax" }, Records = aAccounts },
                    ["Contact"] = new { PhoneFields = new[] { "Phone", "Fax", "MobilePhone", "HomePhone", "OtherPhone", "AssistantPhone" }, Records = aContacts },
                    ["Lead"] = new { PhoneFields = new[] { "Phone", "MobilePhone" }, Records = aLeads }
                }
            });
        }

        [Fact]
        public void PreviewGivesAccountsContactsAndLeads()
        {
            // One account with Phone and Fax, one contact whose MobilePhone and HomePhone hold the
            // same number, and one lead.
            PutIn(2000, new object[] { new { Id = "001A", Name = "Acme", OwnerId = "005A", Phone = "020 1234567", Fax = "020 9999999" } },
                new object[] { new { Id = "003A", Name = "Ann Smith", AccountId = "001A", OwnerId = "005A", Email = "ann@acme.test", Title = "CEO", Department = "Board",
                    MailingAddress = new { street = "Main 1", city = "Haarlem", country = "NL" }, Phone = "020 1234568", MobilePhone = "06 12345678", HomePhone = "06 12345678" } },
                new object[] { new { Id = "00QA", Name = "Lee Lead", Company = "Leads BV", Email = "lee@leads.test", Title = "Buyer", Phone = "020 7654321" } });

            var (lResult, lFailReason) = new TaskManagerHarness().GetData(cType, Settings());

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Phone", "Name", "Organization", "Email", "Address", "City", "Country", "PopUpUri", "Owner", "Id", "Title", "Department" }, lResult.DatasourceFields.Select(f => f.Identifier));
            string lBase = "https://" + mHost + "/";
            // Four rows: Acme's Phone, Ann's Phone, Ann's 06 number once although it is in two
            // fields, and Lee's Phone. Acme's Fax gives no row.
            Assert.Equal(4, lResult.DatasourceRows.Count);
            // For an account, Organization is empty, Owner is the user name behind OwnerId, and
            // PopUpUri is the host base plus the record Id.
            Assert.Equal(new[] { "020 1234567", "Acme", "", "", "", "", "", lBase + "001A", "Olga Owner", "001A", "", "" }, lResult.DatasourceRows[0]);
            // The contact's Organization is the name of the account behind AccountId, and Address,
            // City and Country come from MailingAddress.
            Assert.Equal(new[] { "020 1234568", "Ann Smith", "Acme", "ann@acme.test", "Main 1", "Haarlem", "NL", lBase + "003A", "Olga Owner", "003A", "CEO", "Board" }, lResult.DatasourceRows[1]);
            Assert.Equal("06 12345678", lResult.DatasourceRows[2][0]);
            // The lead's Organization is its Company, and Owner is empty because it has no
            // OwnerId.
            Assert.Equal(new[] { "020 7654321", "Lee Lead", "Leads BV", "lee@leads.test", "", "", "", lBase + "00QA", "", "00QA", "Buyer", "" }, lResult.DatasourceRows[3]);
        }

        [Fact]
        public void PreviewOfAnotherVersionGivesContactsInTheColumnsOfAccountsAndLeads()
        {
            PutIn(2000, new object[] { new { Id = "001A", Name = "Acme", Phone = "020 1234567" } },
                new object[] { new { Id = "003A", Name = "Ann Smith", AccountId = "001A", Phone = "020 1234568" } },
                new object[] { new { Id = "00QA", Name = "Lee Lead", Company = "Leads BV", Phone = "020 7654321" } });

            var (lResult, lFailReason) = new TaskManagerHarness().GetData(cType, Settings(aVersion: "1"));

            Assert.Equal("", lFailReason);
            // Version "1" gives three rows of 9 columns each, one per record with a phone.
            Assert.Equal(new[] { 9, 9, 9 }, lResult.DatasourceRows.Select(r => r.Length));
            // The contact still shows its account name in the third column, where accounts and
            // leads keep theirs.
            Assert.Equal(new[] { "020 1234568", "Ann Smith", "Acme" }, lResult.DatasourceRows[1].Take(3));
        }

        [Fact]
        public void ExportWithARefreshTokenFollowsTheNextRecordsUrls()
        {
            string lRefreshToken = Guid.NewGuid().ToString("N");
            // The refresh token is tied to the org's instance URL, so the export settings need no
            // username or password.
            WebApisStandIn.Post("crm/salesforce/tokens", new { RefreshToken = lRefreshToken, InstanceUrl = "https://" + mHost });
            // With a page size of 2, the 3 accounts, 5 contacts and 3 leads take 2, 3 and 2 pages.
            // The export therefore has to follow next-records URLs, and its 11 records each hold
            // one number.
            PutIn(2, Enumerable.Range(1, 3).Select(i => (object)new { Id = "001" + i, Name = "Account " + i, Phone = "020 1" + i.ToString("000000") }).ToArray(),
                Enumerable.Range(1, 5).Select(i => (object)new { Id = "003" + i, Name = "Contact " + i, AccountId = "0011", MobilePhone = "06 1" + i.ToString("0000000") }).ToArray(),
                Enumerable.Range(1, 3).Select(i => (object)new { Id = "00Q" + i, Name = "Lead " + i, Phone = "020 3" + i.ToString("000000") }).ToArray());
            // This harness is built from SignedInSecurityToken, unlike the login tests, which use
            // a plain harness.
            TaskManagerHarness lHarness = new TaskManagerHarness(WebApisStandIn.SignedInSecurityToken());

            var lExport = lHarness.Export(TaskManagerHarness.Task(cType, new { RefreshToken = lRefreshToken, DatasourceVersion = "2" }, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(11, lExport.CompletedCount);
            // Contact 5's "06 10000005" becomes +31610000005, and because its AccountId is 0011
            // its Organization is "Account 1".
            Assert.Contains("\"Organization\":\"Account 1\"", lExport.Added.Single(r => r.Number == "+31610000005").Info);
            Assert.Contains("\"Name\":\"Lead 3\"", lExport.Added.Single(r => r.Number == "+31203000003").Info);
        }

        [Fact]
        public void ActiveSettingsGiveTheSessionOfTheLogin()
        {
            // Empty object lists; only the login matters here.
            PutIn(2000, new object[0], new object[0], new object[0]);

            // ActiveSettings asks for settings after sign-in; the datasource settings go nested
            // inside the request.
            var (lResult, lError) = new TaskManagerHarness().GetInfo(cType, new { Info = "ActiveSettings", DatasourceSettings = Settings() });

            Assert.Null(lError);
            // The result is read as a dictionary; any other type would make this cast throw.
            var lSettings = (IDictionary<string, object>)lResult;
            Assert.Equal("https://" + mHost, lSettings["ServerBaseUrl"]);
            Assert.StartsWith("00D!", (string)lSettings["SessionId"]);
        }

        [Fact]
        public void MissingTokenOrRefusedLoginFailsWithThePluginsMessage()
        {
            PutIn(2000, new object[0], new object[0], new object[0]);
            TaskManagerHarness lHarness = new TaskManagerHarness();

            // The empty token is checked first; the second call uses the right token with a wrong
            // password.
            var (lResult, lFailReason) = lHarness.GetData(cType, Settings(""));
            Assert.Null(lResult);
            Assert.Equal("Missing parameter: token", lFailReason);

            (lResult, lFailReason) = lHarness.GetData(cType, Settings(aPassword: "wrong"));
            Assert.Null(lResult);
            Assert.Equal("Invalid username, password, security token; or user locked out.", lFailReason);
        }
    }
}
