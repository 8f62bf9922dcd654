/*
 * Tests the FasterForward datasource through TaskManagerHarness against records posted with
 * WebApisStandIn.Post. Each test posts a database under a host built from a random name and then
 * runs a preview with GetData or a full export, checking the rows, the counts or the fail reason.
 * xUnit makes a new instance for each test, so every test has its own database name and
 * integration guid. Dispose makes the harness forget that integration once the test ends.
 */
using System;
using System.Linq;
using BravaLor.Datasource2;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>060 (Faster Forward Elements) as the service loads it, against records of a database put into the web API stand-in.</summary>
    public class FasterForwardTests : IDisposable
    {
        private const string cType = "FasterForward";
        /// <summary>
        /// "ff" plus 12 random hex characters keeps the databases of concurrent tests apart. Host
        /// appends the domain to this name.
        /// </summary>
        private readonly string mDataBase = "ff" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly string mIntegrationGuid = Guid.NewGuid().ToString();
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();

        public void Dispose()
        {
            TaskManagerHarness.ForgetIntegration(mIntegrationGuid);
        }

        /// <summary>
        /// The settings pass only mDataBase, so the expected pop-up URIs rely on the datasource
        /// building this same host from it.
        /// </summary>
        private string Host => mDataBase + ".fasterforwardelements.nl";

        private void PutIn(params object[] aRecords) => PutIn(false, aRecords);

        /// <summary>
        /// aMaintenance is posted along with the records. The one test that sets it expects the run
        /// to fail on reading the total.
        /// </summary>
        private void PutIn(bool aMaintenance, params object[] aRecords)
        {
            WebApisStandIn.Post("fasterforward/databases", new { DataBase = Host, UserName = "telefonie", Secret = "geheim", Maintenance = aMaintenance, Records = aRecords });
        }

        [Fact]
        public void PreviewOfVersion2GivesTheCreateUriOfTheOrganisationsRecords()
        {
            // Only D1 and D3 are in organisation 12 and have a number. D2 has no number and D4 is
            // in organisation 13, so two rows are expected.
            PutIn(new { dossier = "D1", organisatieNummer = "12", eerstePersoon = "Anna de Vries", eerstePersoonTelefoonAlgemeen = "020 1234567", eerstePersoonTelefoonMobiel = "06 12345678",
                    tweedePersoon = "Piet de Vries", tweedePersoonTelefoonMobiel = "06 87654321", organisatie = "De Vries BV", organisatieTelefoonAlgemeen = "020 7654321" },
                new { dossier = "D2", organisatieNummer = "12", eerstePersoon = "Geen Nummer" },
                new { dossier = "D3", organisatieNummer = "12", organisatie = "Jansen", organisatieTelefoonMobiel = "06 11122233" },
                new { dossier = "D4", organisatieNummer = "13", organisatie = "Ander Kantoor", organisatieTelefoonAlgemeen = "030 1112223" });

            // DataBase carries a trailing slash here, yet the expected URIs below have no doubled
            // slash.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { UserName = "telefonie", Secret = "geheim", DataBase = mDataBase + "/", OrganisationNumber = "12", DatasourceVersion = "2" });

            Assert.Equal("", lFailReason);
            // There are eleven fields: nine person and organisation columns in a fixed order, then
            // the dossier URI and its create URI.
            Assert.Equal(11, lResult.DatasourceFields.Count);
            Assert.Equal(2, lResult.DatasourceRows.Count);
            string lBase = "https://" + Host;
            // Phones absent from a record come back as empty strings: the second person's general
            // number and the organisation's mobile number.
            Assert.Equal(new[] { "Anna de Vries", "020 1234567", "06 12345678", "Piet de Vries", "", "06 87654321", "De Vries BV", "020 7654321", "", lBase + "/dossiers/D1", lBase + "/dossiers/D1/registraties/aanmaken" },
                lResult.DatasourceRows[0]);
            Assert.Equal(new[] { "", "", "", "", "", "", "Jansen", "", "06 11122233", lBase + "/dossiers/D3", lBase + "/dossiers/D3/registraties/aanmaken" }, lResult.DatasourceRows[1]);
        }

        // 20 pages of 1000 read in portions of 10000: a full portion once ended without moving past its last page,
        // which was read again, and the duplicates made the last page look past the total
        [Fact]
        public void ExportReadsEveryPageOfEveryPortion()
        {
            // 19100 records make 19 pages of 1000 and one of 100. Numbers are "020 1" plus the
            // index padded to six digits.
            PutIn(Enumerable.Range(1, 19100).Select(i => (object)new { dossier = "D" + i, organisatie = "Klant " + i, organisatieTelefoonAlgemeen = "020 1" + i.ToString("000000") }).ToArray());

            // A StartFull export with an empty field list, tied to mIntegrationGuid so that
            // Dispose can forget it.
            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, new { UserName = "telefonie", Secret = "geheim", DataBase = mDataBase }, TSchedulerAction.StartFull, mIntegrationGuid, new TDatasourceField[0]));

            Assert.Null(lExport.Failed);
            Assert.Equal(19100, lExport.CompletedCount);
            // "020 1019100" loses its leading zero and gains +31, which gives +31201019100.
            Assert.Contains("\"Organisation\":\"Klant 19100\"", lExport.Added.Single(r => r.Number == "+31201019100").Info);
        }

        [Fact]
        public void TotalThatCannotBeReadFailsTheRun()
        {
            PutIn(true, new { dossier = "D1", organisatie = "Klant", organisatieTelefoonAlgemeen = "020 1234567" });

            // With maintenance set, no result comes back, only the generic fail reason.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { UserName = "telefonie", Secret = "geheim", DataBase = mDataBase });

            Assert.Null(lResult);
            Assert.Equal("Reading the datasource failed.", lFailReason);
        }

        [Fact]
        public void RefusedSecretFailsTheLogin()
        {
            PutIn(new { dossier = "D1", organisatie = "Klant", organisatieTelefoonAlgemeen = "020 1234567" });

            // Only the secret differs from the posted one. The fail reason carries the HTTP 401
            // status text.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { UserName = "telefonie", Secret = "fout", DataBase = mDataBase });

            Assert.Null(lResult);
            Assert.Contains("(401) Unauthorized", lFailReason);
        }
    }
}
