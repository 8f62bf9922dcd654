/*
 * Tests the NeoCRM datasource through TaskManagerHarness. The constructor posts a tenant with a
 * random client id, the secret "secret", the refresh token "refresh", environment p7 and a token
 * lifetime of 3600 seconds. Tests post contacts, accounts and leads under the client id for each
 * kind. They check the preview rows, an export of more than 5000 contacts, the active settings
 * from the token answer, and the two failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>012 (NeoCRM) as the service loads it, against a tenant put into the web API stand-in.</summary>
    public class NeoCRMTests : IDisposable
    {
        private const string cType = "NeoCRM";
        private const string cEnvironment = "p7";
        private readonly string mClientId = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public NeoCRMTests()
        {
            WebApisStandIn.Post("neocrm/tenants", new { ClientId = mClientId, ClientSecret = "secret", RefreshToken = "refresh", TenantEnvironment = cEnvironment, ExpiresIn = 3600 });
        }

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// These settings match the tenant posted in the constructor. The failure test builds its
        /// own variants.
        /// </summary>
        private object Settings => new { TenantEnvironment = cEnvironment, ClientId = mClientId, ClientSecret = "secret", RefreshToken = "refresh" };

        [Fact]
        public void PreviewGivesContactsAccountsAndLeads()
        {
            // Li Wei has a phone and a mobile, and the WhatsApp number repeats the mobile. No
            // Number gives no row.
            WebApisStandIn.Post("neocrm/" + mClientId + "/contact", new object[]
            {
                new { id = 11L, contactName = "Li Wei", depart = "Sales", email = "li@acme.test", phone = "020 1234567", mobile = "06 12345678", whatsAppAccountPhoneNum = "06 12345678" },
                new { id = 12L, contactName = "No Number" }
            });
            WebApisStandIn.Post("neocrm/" + mClientId + "/account", new[] { new { id = 21L, accountName = "Acme", phone = "+86 10 1234 5678", address = "Main 1", zipCode = "100000", customItem172__c = "info@acme.test" } });
            WebApisStandIn.Post("neocrm/" + mClientId + "/lead", new[] { new { id = 31L, name = "Wang Fang", companyName = "Bakker BV", depart = "IT", phone = "030 1112223", email = "wang@bakker.test", address = "Dorp 2", zipCode = "2000 AB", customItem159__c = "Haarlem" } });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings);

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Phone", "ID", "Email", "DisplayName", "Department", "PopUpUri", "Type", "Address", "PostalCode", "Organization", "City" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // The last two fields are typed Organization and City.
            Assert.Equal(new[] { TDatasourceFieldTypeEnum.Organization, TDatasourceFieldTypeEnum.City }, lResult.DatasourceFields.Skip(9).Select(f => f.FieldType).ToArray());
            // The pop-up host is built from the environment, p7.
            string lCrm = "https://crm-" + cEnvironment + ".xiaoshouyi.com/bff/neoweb#/entityDetail/";
            // The contact row leaves Address, PostalCode, Organization and City empty.
            Assert.Equal(new[] { "020 1234567", "11", "li@acme.test", "Li Wei", "Sales", lCrm + "contact/11?objectApiKey=contact&recordId=11", "Contact", "", "", "", "" }, lResult.DatasourceRows[0]);
            // The second row is Li Wei's mobile. The repeated WhatsApp number adds no third
            // contact row, so the total is four rows.
            Assert.Equal(new[] { "06 12345678", "11" }, lResult.DatasourceRows[1].Take(2));
            // Account Acme puts its name in DisplayName and takes its email from customItem172__c.
            Assert.Equal(new[] { "+86 10 1234 5678", "21", "info@acme.test", "Acme", "", lCrm + "account/21?objectApiKey=account&recordId=21", "Account", "Main 1", "100000", "", "" }, lResult.DatasourceRows[2]);
            // The lead takes Organization from companyName and City from customItem159__c.
            Assert.Equal(new[] { "030 1112223", "31", "wang@bakker.test", "Wang Fang", "IT", lCrm + "lead/31?objectApiKey=lead&recordId=31", "Lead", "Dorp 2", "2000 AB", "Bakker BV", "Haarlem" }, lResult.DatasourceRows[3]);
            Assert.Equal(4, lResult.DatasourceRows.Count);
        }

        [Fact]
        public void ExportReadsEveryBatchPage()
        {
            // pages of 5000 records: the second batch of contacts starts at 5000
            WebApisStandIn.Post("neocrm/" + mClientId + "/contact", Enumerable.Range(1, 5001).Select(i => new { id = (long)i, contactName = "Contact " + i, phone = "020 1" + i.ToString("000000") }).ToArray());
            WebApisStandIn.Post("neocrm/" + mClientId + "/lead", new[] { new { id = 31L, name = "Wang Fang", mobile = "06 12345678" } });

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(5002, lExport.CompletedCount);
            Assert.Contains("\"DisplayName\":\"Contact 5001\"", lExport.Added.Single(r => r.Number == "+31201005001").Info);
            // The lead's mobile "06 12345678" becomes +31612345678.
            Assert.Contains("\"Type\":\"Lead\"", lExport.Added.Single(r => r.Number == "+31612345678").Info);
        }

        [Fact]
        public void ActiveSettingsAreThoseOfTheTokenAnswer()
        {
            // GetInfo asks for ActiveSettings and gets the values the datasource derived from the
            // token answer.
            var (lResult, lError) = mHarness.GetInfo(cType, new { Info = "ActiveSettings", DatasourceSettings = Settings });

            Assert.Null(lError);
            var lSettings = Assert.IsType<Dictionary<string, object>>(lResult);
            Assert.Equal("https://api-" + cEnvironment + ".xiaoshouyi.com", lSettings["BaseApiUrl"]);
            Assert.Equal("https://crm-" + cEnvironment + ".xiaoshouyi.com", lSettings["InstanceUrl"]);
            Assert.False(string.IsNullOrEmpty((string)lSettings["AccessToken"]));
            // DateTime.UtcNow is read after the call. An expiry of 3600 seconds counted from the
            // token answer therefore stays within the upper bound, and the lower bound leaves 100
            // seconds of slack.
            Assert.InRange((DateTime)lSettings["TokenExpiresAt"], DateTime.UtcNow.AddSeconds(3500), DateTime.UtcNow.AddSeconds(3600));
        }

        [Fact]
        public void MissingSecretOrRefusedRefreshTokenFailsWithThePluginsMessage()
        {
            // TenantEnvironment and ClientSecret are missing, and the fail reason names the
            // secret.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { ClientId = mClientId, RefreshToken = "refresh" });
            Assert.Null(lResult);
            Assert.Equal("Missing setting: Client secret", lFailReason);

            (lResult, lFailReason) = mHarness.GetData(cType, new { TenantEnvironment = cEnvironment, ClientId = mClientId, ClientSecret = "secret", RefreshToken = "old" });
            Assert.Null(lResult);
            Assert.Equal("NeoCrm: no access token. Sign in to NeoCrm again.", lFailReason);
        }
    }
}
