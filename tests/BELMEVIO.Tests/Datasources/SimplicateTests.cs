/*
 * These tests run the Simplicate datasource type through TaskManagerHarness against a tenant whose
 * host is random for each instance. The constructor registers the key and secret for that host,
 * and each test then posts organizations and persons under it. A preview gives a row for each
 * organization with a phone and a row for each non-empty work number of a person linked to an
 * organization. The tests also cover an export spread over several pages and the failure when
 * ApiSecret is missing. Dispose makes the harness forget the integration guid used by the exports.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>074 (Simplicate) as the service loads it, against a tenant put into the web API stand-in.</summary>
    public class SimplicateTests : IDisposable
    {
        private const string cType = "Simplicate";
        /// <summary>
        /// The host is unique per instance, so the tenants posted by different tests stay apart.
        /// </summary>
        private readonly string mHost = "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".simplicate.nl";
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public SimplicateTests()
        {
            // Registers the pair that Settings sends; without it the tenant would not accept the
            // key.
            WebApisStandIn.Post("simplicate/" + mHost + "/keys", new { Key = "key", Secret = "secret" });
        }

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        // without a scheme the plug-in puts "https://" before the Url
        private object Settings => new { Url = mHost, ApiKey = "key", ApiSecret = "secret" };

        [Fact]
        public void PreviewGivesOrganizationsThenEveryWorkNumberOfPersons()
        {
            // Acme has a phone, a relation type, a relation manager and one linked person. "No
            // Phone BV" has no phone and so gives no row.
            WebApisStandIn.Post("simplicate/" + mHost + "/organization", new object[]
            {
                new { id = "organization:1", name = "Acme", phone = "020 1234567", simplicate_url = "https://x/o1", relation_type = new { label = "Client" },
                    relation_manager = new { name = "Mia" }, linked_persons_contacts = new[] { new { first_name = "Ann", family_name = "Smith" } }, email = "not selected" },
                new { id = "organization:2", name = "No Phone BV" }
            });
            // Bob is linked to Acme with two numbers and to Bakker with one, because Bakker's
            // empty work_mobile is skipped. "Not Linked" gives no row.
            WebApisStandIn.Post("simplicate/" + mHost + "/person", new object[]
            {
                new { id = "person:1", full_name = "Bob Jones", simplicate_url = "https://x/p1", linked_as_contact_to_organization = new[]
                {
                    new { name = "Acme", work_phone = "020 7654321", work_mobile = "06 12345678" },
                    new { name = "Bakker", work_phone = "030 1112223", work_mobile = "" }
                } },
                new { id = "person:2", full_name = "Not Linked" }
            });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings);

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "Identifier", "DisplayName", "PhoneNumber", "PhoneLabel", "Type", "PopUpUri", "RelationType", "Organization", "ContactPerson", "RelationManager" },
                lResult.DatasourceFields.Select(f => f.Identifier));
            // None of the fields is typed Int, and column 7 (Organization) has the Organization
            // type.
            Assert.DoesNotContain(lResult.DatasourceFields, f => f.FieldType == TDatasourceFieldTypeEnum.Int);
            Assert.Equal(TDatasourceFieldTypeEnum.Organization, lResult.DatasourceFields[7].FieldType);
            // Four rows: Acme's phone, then Bob's Acme work_phone, Acme work_mobile and Bakker
            // work_phone.
            Assert.Equal(4, lResult.DatasourceRows.Count);
            // PhoneLabel holds the name of the source field. Organization is empty on an
            // organization row, and ContactPerson joins the linked person's first and family name.
            Assert.Equal(new[] { "organization:1", "Acme", "020 1234567", "phone", "Organization", "https://x/o1", "Client", "", "Ann Smith", "Mia" }, lResult.DatasourceRows[0]);
            // On a person row, Organization holds the name of the organization the number belongs
            // to.
            Assert.Equal(new[] { "person:1", "Bob Jones", "020 7654321", "work_phone", "Person", "https://x/p1", "", "Acme", "", "" }, lResult.DatasourceRows[1]);
            // The person's numbers come in link order, and within a link work_phone comes before
            // work_mobile.
            Assert.Equal(new[] { "06 12345678", "030 1112223" }, lResult.DatasourceRows.Skip(2).Select(r => r[2]));
            Assert.Equal(new[] { "work_mobile", "work_phone" }, lResult.DatasourceRows.Skip(2).Select(r => r[3]));
        }

        [Fact]
        public void ExportReadsEveryPage()
        {
            // 150 organizations plus one person number give 151 records; "020 1000150" becomes
            // +31201000150.
            WebApisStandIn.Post("simplicate/" + mHost + "/organization", Enumerable.Range(1, 150).Select(i => new { id = "organization:" + i, name = "Org " + i, phone = "020 1" + i.ToString("000000") }).ToArray());
            WebApisStandIn.Post("simplicate/" + mHost + "/person", new[] { new { id = "person:1", full_name = "Bob Jones", linked_as_contact_to_organization = new[] { new { name = "Org 1", work_phone = "06 12345678" } } } });

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(151, lExport.CompletedCount);
            Assert.Contains("\"DisplayName\":\"Org 150\"", lExport.Added.Single(r => r.Number == "+31201000150").Info);
            Assert.Contains("\"Organization\":\"Org 1\"", lExport.Added.Single(r => r.Number == "+31612345678").Info);
        }

        [Fact]
        public void MissingApiSecretFailsWithThePluginsMessage()
        {
            // The message starts with the .NET ArgumentNullException text and names ApiSecret.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { Url = mHost, ApiKey = "key" });

            Assert.Null(lResult);
            Assert.StartsWith("Value cannot be null.", lFailReason);
            Assert.Contains("ApiSecret", lFailReason);
        }
    }
}
