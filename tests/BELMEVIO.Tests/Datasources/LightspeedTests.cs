/*
 * Tests the Lightspeed datasource through TaskManagerHarness against a shop posted with
 * WebApisStandIn.Post under a random API key, with the secret "secret", a cluster and the
 * languages nl and en. The tests check the preview rows and the total, an export larger than one
 * portion, and the failures for missing settings and for a refused secret.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>037 (Lightspeed eCom) as the service loads it, against a shop put into the web API stand-in.</summary>
    public class LightspeedTests : IDisposable
    {
        private const string cType = "Lightspeed";
        private readonly string mApiKey = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        private void PutIn(string aCluster, params object[] aCustomers)
        {
            // The cluster passed here is the one the preview's pop-up host is built from.
            WebApisStandIn.Post("lightspeed/shops", new { ApiKey = mApiKey, ApiSecret = "secret", Cluster = aCluster, Languages = new[] { "nl", "en" }, Customers = aCustomers });
        }

        [Fact]
        public void PreviewGivesCustomersWithANumber()
        {
            // Cees has neither phone nor mobile. He counts toward TotalRecords but gives no row,
            // so the total is 3 and there are 2 rows.
            PutIn("us", new { id = 11, firstname = "Ann", middlename = "van", lastname = "Dijk", email = "ann@shop.test", phone = "020 1234567", mobile = "06 12345678" },
                new { id = 12, firstname = "Bob", lastname = "Smith", phone = "", mobile = "06 87654321" },
                new { id = 13, firstname = "Cees", lastname = "Jansen", phone = "", mobile = "" });

            var (lResult, lFailReason) = mHarness.GetData(cType, new { ApiKey = mApiKey, ApiSecret = "secret", Language = "en", Cluster = "us" });

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Identifier", "DisplayName", "PhoneNumber", "Mobile", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // DisplayName is typed as a plain String.
            Assert.Equal(TDatasourceFieldTypeEnum.String, lResult.DatasourceFields[1].FieldType);
            Assert.Equal(3, lResult.TotalRecords);
            Assert.Equal(2, lResult.DatasourceRows.Count);
            // The pop-up host starts with the cluster "us" given in the settings.
            Assert.Equal(new[] { "11", "Ann van Dijk", "020 1234567", "06 12345678", "https://us.lightspeedapp.com/?name=customer.views.customer&form_name=view&id=11&tab=details" }, lResult.DatasourceRows[0]);
            // no middle name leaves two spaces, as the plug-in joins the three names
            Assert.Equal(new[] { "12", "Bob  Smith", "", "06 87654321" }, lResult.DatasourceRows[1].Take(4));
        }

        [Fact]
        public void ExportReadsEveryCustomerOfEveryPage()
        {
            // more customers with a number than one portion (10000) holds, the first without one: the portion
            // then fills in the middle of a page, and the rest of that page comes in the next portion
            PutIn("eu", Enumerable.Range(1, 10100).Select(i => (object)new { id = i, firstname = "C" + i, lastname = "L", phone = i == 1 ? "" : "020 1" + i.ToString("000000") }).ToArray());

            // These settings leave out Cluster, though the shop was posted under "eu".
            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, new { ApiKey = mApiKey, ApiSecret = "secret", Language = "nl" }, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            // Customer 1 has an empty phone, so 10100 customers give 10099 records.
            Assert.Equal(10099, lExport.CompletedCount);
            // "C10100", an empty middle name and "L" joined with spaces give "C10100  L". The
            // number "020 1010100" becomes +31201010100.
            Assert.Contains("\"DisplayName\":\"C10100  L\"", lExport.Added.Single(r => r.Number == "+31201010100").Info);
        }

        [Fact]
        public void MissingSettingsAndARefusedSecretFail()
        {
            PutIn("eu", new { id = 1, firstname = "Ann", phone = "020 1234567" });

            // The settings are the JSON literal "null", which is refused before any request is
            // made.
            var (lResult, lFailReason) = mHarness.GetData(cType, "null");
            Assert.Null(lResult);
            Assert.Equal("Invalid settings.", lFailReason);

            (lResult, lFailReason) = mHarness.GetData(cType, new { ApiKey = mApiKey, ApiSecret = "wrong", Language = "nl", Cluster = "eu" });
            Assert.Null(lResult);
            Assert.Equal("Reading the datasource failed.", lFailReason);
            // The log, not the fail reason, shows the Unauthorized status.
            Assert.Contains(mHarness.Log, l => l.EndsWith("Http Status Code: Unauthorized"));
        }
    }
}
