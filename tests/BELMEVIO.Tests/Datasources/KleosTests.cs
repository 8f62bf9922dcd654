/*
 * Tests the Kleos datasource through TaskManagerHarness against contacts posted with
 * WebApisStandIn.Post under a random client id and secret, which are used as client credentials.
 * The tests check which numbers of a contact become preview rows and what fills the other columns.
 * They also check an export of 250 contacts and the fail reason for a wrong secret.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>069 (Kleos) as the service loads it, against contacts put into the web API stand-in (client credentials).</summary>
    public class KleosTests : IDisposable
    {
        private const string cType = "Kleos";
        private readonly string mClientId = Guid.NewGuid().ToString("N");
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// The secret holds an ampersand and has to match the posted one exactly for the token to
        /// be granted.
        /// </summary>
        private object Settings => new { ClientID = mClientId, ClientSecret = "s&cret" };

        private void PutIn(params object[] aContacts)
        {
            WebApisStandIn.Post("kleos/clients", new { ClientId = mClientId, ClientSecret = "s&cret", Contacts = aContacts });
        }

        /// <summary>
        /// Builds a contact entry with value, valueEx and a type description.
        /// </summary>
        private static object Contact(string aType, string aValue, string aValueEx)
        {
            return new { value = aValue, valueEx = aValueEx, contactType = new { description = aType } };
        }

        [Fact]
        public void PreviewGivesARowPerDistinctNumber()
        {
            // Ann's numbers are phoneNumber, GSM, a Telefoon repeating phoneNumber, and a Fax.
            // Contact 9 has no phone, and the last contact has a number but no id. The expected
            // rows carry valueEx and leave out the Fax.
            PutIn(new
            {
                id = 7, firstName = "Ann", lastName = "Smith", email = "old@acme.test", phoneNumber = "020 1234567",
                mainAddress = new { street = "Main", houseNumber = "1", zipCode = "2011 AA", town = "Haarlem", country = "NL" },
                contacts = new[] { Contact("GSM", "06-12345678", "06 12345678"), Contact("Telefoon", "020-1234567", "020 1234567"), Contact("E-mail", "ann@acme.test", "ann@acme.test"), Contact("Fax", "020 9999999", "020 9999999") }
            }, new { id = 8, firstName = "Bob", contacts = new[] { Contact("Telefoon", "", "020 7654321") } }, new { id = 9, firstName = "No phone" }, new { firstName = "No id", phoneNumber = "020 5555555" });

            var (lResult, lFailReason) = mHarness.GetData(cType, Settings);

            Assert.Equal("", lFailReason);
            Assert.Equal(new[] { "ID", "Email", "Phone", "DisplayName", "Address", "City", "Country", "PostalCode", "PopUpUri" }, lResult.DatasourceFields.Select(f => f.Identifier));
            // PostalCode is typed as a plain String.
            Assert.Equal(TDatasourceFieldTypeEnum.String, lResult.DatasourceFields[7].FieldType);
            Assert.Equal(3, lResult.DatasourceRows.Count);
            // Email comes from the E-mail contact entry, not the "old" email property. Address
            // joins street and house number.
            Assert.Equal(new[] { "7", "ann@acme.test", "020 1234567", "Ann Smith", "Main 1", "Haarlem", "NL", "2011 AA", "https://eu.kleosapp.com/app/identities/7" }, lResult.DatasourceRows[0]);
            // Bob's Telefoon has an empty value, but its valueEx still gives him a row.
            Assert.Equal(new[] { "06 12345678", "020 7654321" }, lResult.DatasourceRows.Skip(1).Select(r => r[2]));
        }

        [Fact]
        public void ExportReadsEveryPage()
        {
            // 250 contacts, each with "020 1" plus a six-digit index.
            PutIn(Enumerable.Range(1, 250).Select(i => (object)new { id = i, firstName = "Contact", lastName = i.ToString(), phoneNumber = "020 1" + i.ToString("000000") }).ToArray());

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, Settings, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(250, lExport.CompletedCount);
            Assert.Contains("\"DisplayName\":\"Contact 1\"", lExport.Added.Single(r => r.Number == "+31201000001").Info);
            // Checking the first and the last contact shows that both ends of the range were read.
            Assert.Contains("\"DisplayName\":\"Contact 250\"", lExport.Added.Single(r => r.Number == "+31201000250").Info);
        }

        [Fact]
        public void WrongSecretFailsWithThePluginsMessage()
        {
            PutIn();

            var (lResult, lFailReason) = mHarness.GetData(cType, new { ClientID = mClientId, ClientSecret = "wrong" });

            Assert.Null(lResult);
            // The whole message, including the server's JSON body, is the fail reason.
            Assert.Equal("Error obtaining access token: Kleos returned 400-BadRequest, Please check your credentials - Server response: {\"error\":\"invalid_client\"}", lFailReason);
        }
    }
}
