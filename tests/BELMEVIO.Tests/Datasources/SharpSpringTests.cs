/*
 * These tests run the SharpSpring datasource type through TaskManagerHarness against leads posted
 * to WebApisStandIn. The leads sit under a random account id with the secret "secret", the same
 * pair Settings sends. A preview gives one row per lead that has a number: a display name, three
 * phone columns and a lead URL. An export turns every number of every lead into its own record.
 * Settings given as the string "null" make the plugin fail with its own message.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>053 (SharpSpring) as the service loads it, against the leads of an account put into the web API stand-in.</summary>
    public class SharpSpringTests : IDisposable
    {
        private const string cType = "SharpSpring";
        /// <summary>
        /// A random account id per instance keeps each test's leads apart.
        /// </summary>
        private readonly string mAccountId = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// The PopUpUri of each row is this url, then "/lead/", then the lead id.
        /// </summary>
        private object Settings => new { accountID = mAccountId, secretKey = "secret", url = "https://app.sharpspring.com" };

        private void PutIn(params object[] aLeads)
        {
            WebApisStandIn.Post("sharpspring/accounts", new { AccountId = mAccountId, SecretKey = "secret", Leads = aLeads });
        }

        [Fact]
        public void PreviewGivesARowPerLeadWithANumber()
        {
            // Lead 101 has all three numbers, 102 has none, and 103 has only a mobile number and a
            // last name.
            PutIn(new { id = "101", companyName = "Acme", firstName = "Ann", lastName = "Smith", phoneNumber = "020 1234567", officePhoneNumber = "020 7654321", mobilePhoneNumber = "06 12345678", emailAddress = "ann@acme.test" },
                new { id = "102", firstName = "Bob", lastName = "" },
                new { id = "103", lastName = "Jones", mobilePhoneNumber = "06 87654321" });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings);

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "DisplayName", "Main PhoneNumber", "Mobile PhoneNumber", "Home PhoneNumber", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // the mobile number goes under "Mobile PhoneNumber" and the office number under "Home PhoneNumber"
            Assert.Equal(new[] { "Ann Smith", "020 1234567", "06 12345678", "020 7654321", "https://app.sharpspring.com/lead/101" }, lResult.DatasourceRows[0]);
            // The display name is "Jones" alone because there is no first name. Lead 102 gives no
            // row, so 103 is the second row.
            Assert.Equal(new[] { "Jones", "", "06 87654321", "", "https://app.sharpspring.com/lead/103" }, lResult.DatasourceRows[1]);
            // Two rows from three leads, since a lead with no number is left out.
            Assert.Equal(2, lResult.DatasourceRows.Count);
        }

        [Fact]
        public void ExportGivesEveryNumberOfTheLeads()
        {
            // Ann has two numbers and Bob one, so three records are expected.
            PutIn(new { id = "101", firstName = "Ann", phoneNumber = "020 1234567", mobilePhoneNumber = "06 12345678" },
                new { id = "102", firstName = "Bob", officePhoneNumber = "020 7654321" });

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            // Each number comes out as +31 followed by the number without its leading 0, in any
            // order, so the list is sorted before it is compared.
            Assert.Equal(new[] { "+31201234567", "+31207654321", "+31612345678" }, lExport.Added.Select(r => r.Number).OrderBy(n => n));
            // Bob has no last name, so his DisplayName is just "Bob".
            Assert.Contains("\"DisplayName\":\"Bob\"", lExport.Added.Single(r => r.Number == "+31207654321").Info);
        }

        [Fact]
        public void MissingSettingsFailWithThePluginsMessage()
        {
            // The settings are the literal string "null", not an object.
            var (lResult, lFailReason) = mHarness.GetData(cType, "null");

            Assert.Null(lResult);
            Assert.Equal("Invalid Sharpspring settings.", lFailReason);
        }
    }
}
