/*
 * Checks the run order that the legacy DatasourceBase imposes on its hooks and events.
 * TPortionsDatasource hands out scripted portions and sets FinishedReading on the last one, so a
 * test controls exactly when Export stops. Run subscribes to every event, records their order and
 * collects each batch. It then exports with a request size of 2. The endpoint tests check that
 * SimpleEndpointConnectorDatasourceBase reads every endpoint of a connector in portions, with data
 * from one endpoint running on into the next batch.
 */
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>The rules of the legacy DatasourceBase that the legacy plug-ins rest on.</summary>
    public class LegacyDatasourceBaseTests
    {
        /// <summary>Hands out the given portions one per read and sets FinishedReading after the last.</summary>
        private class TPortionsDatasource : DatasourceBase
        {
            public readonly List<string> Calls = new List<string>();
            public List<List<object>> Portions = new List<List<object>>();
            /// <summary>
            /// Position of the next portion to hand out; PrepareForRead resets it, so the preview
            /// run starts from the first portion.
            /// </summary>
            private int mRead;

            protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport) { Calls.Add("Initialize " + FullImport); return JsonDatasourceSettings; }
            protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest) { return null; }
            protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields() { Calls.Add("AutoCreateFields"); return new[] { new DatasourceField { Identifier = "n" } }; }
            protected override void DatasourcePrepareForPreview(int PreviewSize) { Calls.Add("PrepareForPreview " + PreviewSize); }
            protected override void DatasourcePrepareForRead() { Calls.Add("PrepareForRead"); mRead = 0; }
            protected override int DatasourceGetTotalRecords() { Calls.Add("GetTotalRecords"); return -1; }
            protected override void DatasourceFinalize() { Calls.Add("Finalize"); }

            protected override IEnumerable<object> DatasourceReadNextData(int Portion)
            {
                Calls.Add("ReadNextData " + Portion);
                // FinishedReading is set when the last portion is handed out, not after it, so
                // with three portions Export reads exactly three times.
                FinishedReading = mRead == Portions.Count - 1;
                return Portions[mRead++];
            }
        }

        /// <summary>Endpoints named by their records' prefix; each read gives at most Portion records.</summary>
        private class TListConnector : EndpointConnectorBase
        {
            /// <summary>
            /// Endpoint "a" holds three records and "b" holds one, enough to make a batch of 2 span
            /// both endpoints.
            /// </summary>
            private readonly Dictionary<string, string[]> mRecords = new Dictionary<string, string[]> { { "a", new[] { "a1", "a2", "a3" } }, { "b", new[] { "b1" } } };
            private string[] mLeft;

            public override IEnumerable<object> Endpoints() { return mRecords.Keys; }
            public override void InitializeEndpoint(object Endpoint) { mLeft = mRecords[(string)Endpoint]; }
            public override bool IsFinishedReadingEndpoint() { return mLeft.Length == 0; }

            public override IEnumerable<JToken> ReadNextDataFromEndpoint(int Portion)
            {
                // Takes up to Portion records and drops them from what is left; once nothing is
                // left, IsFinishedReadingEndpoint reports the endpoint done.
                JToken[] lRead = mLeft.Take(Portion).Select(v => (JToken)v).ToArray();
                mLeft = mLeft.Skip(Portion).ToArray();
                return lRead;
            }
        }

        private class TEndpointsDatasource : SimpleEndpointConnectorDatasourceBase
        {
            protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport) { InitializeConnector(new TListConnector()); return JsonDatasourceSettings; }
            protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest) { return Endpoints(); }
            protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields() { return new[] { new DatasourceField { Identifier = "n" } }; }
            /// <summary>
            /// Each record is prefixed with its endpoint name, so "a1" from endpoint "a" becomes
            /// "a:a1" and the batches show where each row came from.
            /// </summary>
            protected override IEnumerable<object> ProcessEndpointData(IEnumerable<JToken> Data, object Endpoint) { return Data.Select(d => (object)(Endpoint + ":" + d)); }
        }

        /// <summary>
        /// Rows are anonymous objects with a property n, which the preview test reads back through
        /// JObject.
        /// </summary>
        private static List<object> Rows(params int[] aValues) => aValues.Select(v => (object)new { n = v }).ToList();

        private static List<string> Run(DatasourceBase aDatasource, List<IEnumerable<object>> aBatches)
        {
            List<string> lEvents = new List<string>();
            aDatasource.OnStatusChanged += (s, e) => lEvents.Add("Status " + e.Status);
            aDatasource.OnNextData += (s, e) => { aBatches.Add(e.Data); lEvents.Add("NextData"); };
            aDatasource.OnCompleted += (s, e) => lEvents.Add("Completed");
            aDatasource.OnCancelled += (s, e) => lEvents.Add("Cancelled");
            aDatasource.OnFailed += (s, e) => lEvents.Add("Failed " + e.Error);
            // Not a full import, with a request size of 2, so each ReadNextData call is asked for
            // 2 records.
            aDatasource.Export(new DatasourceExportRequest { JsonDatasourceSettings = "{}", FullImport = false, Fields = new[] { new DatasourceField { Identifier = "n" } }, RequestSize = 2 });
            return lEvents;
        }

        [Fact]
        public void ExportReadsUntilFinishedReadingAndPassesEmptyPortionsOn()
        {
            TPortionsDatasource lDatasource = new TPortionsDatasource { Portions = { Rows(1, 2), Rows(), Rows(3) } };
            List<IEnumerable<object>> lBatches = new List<IEnumerable<object>>();

            List<string> lEvents = Run(lDatasource, lBatches);

            // Preview-only hooks (AutoCreateFields, PrepareForPreview) do not run on export, and
            // Finalize comes last.
            Assert.Equal(new[] { "Initialize False", "PrepareForRead", "GetTotalRecords", "ReadNextData 2", "ReadNextData 2", "ReadNextData 2", "Finalize" }, lDatasource.Calls);
            // The empty middle portion still raises NextData. Status Cancelling is reported even
            // when the run ends normally, just before Completed.
            Assert.Equal(new[] { "Status Initializing", "Status Export", "NextData", "NextData", "NextData", "Status Cancelling", "Completed" }, lEvents);
            Assert.Equal(new[] { 2, 0, 1 }, lBatches.Select(b => b.Count()));
        }

        [Fact]
        public void PreviewPreparesForPreviewThenReadAndRaisesNoData()
        {
            TPortionsDatasource lDatasource = new TPortionsDatasource { Portions = { Rows(1), Rows(2, 3), Rows(4) } };
            bool lDataRaised = false;
            lDatasource.OnNextData += (s, e) => lDataRaised = true;

            // A preview of size 3 asks for what is still missing: 3, then 2 after the first
            // portion gave one row. The two reads total 3 rows, so the third portion is never
            // read.
            DatasourceGetDataResult lResult = lDatasource.GetData(new DatasourceGetDataRequest { JsonDatasourceSettings = "{\"a\":1}", RequestSize = 3, Size = 3 });

            Assert.Equal(new[] { "Initialize True", "AutoCreateFields", "PrepareForPreview 3", "PrepareForRead", "GetTotalRecords", "ReadNextData 3", "ReadNextData 2", "Finalize" }, lDatasource.Calls);
            Assert.Equal(new[] { 1, 2, 3 }, lResult.Data.Select(r => (int)JObject.FromObject(r)["n"]));
            // The preview returns the settings as given and the created fields serialized as JSON.
            Assert.Equal("{\"a\":1}", lResult.JsonDatasourceSettings);
            Assert.Equal("n", JArray.Parse(lResult.JsonDatasourceFields)[0]["Identifier"].ToString());
            Assert.False(lDataRaised);
        }

        [Fact]
        public void CancelStopsTheReadBeforeTheNextPortion()
        {
            TPortionsDatasource lDatasource = new TPortionsDatasource { Portions = { Rows(1, 2), Rows(3, 4), Rows(5) } };
            // Cancelling from the first batch's handler stops the read before the second portion
            // is requested.
            lDatasource.OnNextData += (s, e) => lDatasource.Cancel();
            List<IEnumerable<object>> lBatches = new List<IEnumerable<object>>();

            List<string> lEvents = Run(lDatasource, lBatches);

            Assert.Single(lBatches);
            // Finalize still runs after a cancel.
            Assert.Equal("Finalize", lDatasource.Calls.Last());
            Assert.Equal(new[] { "Status Cancelling", "Cancelled" }, lEvents.Skip(lEvents.Count - 2));
            Assert.DoesNotContain("Completed", lEvents);
        }

        [Fact]
        public void EndpointConnectorDatasourceReadsEveryEndpointInPortions()
        {
            List<IEnumerable<object>> lBatches = new List<IEnumerable<object>>();

            List<string> lEvents = Run(new TEndpointsDatasource(), lBatches);

            Assert.Equal("Completed", lEvents.Last());
            // Batches of 2 run across endpoints: "a3" is the last of endpoint a and is joined by
            // "b1" from endpoint b.
            Assert.Equal(new[] { "a:a1,a:a2", "a:a3,b:b1" }, lBatches.Select(b => string.Join(",", b)));
        }
    }
}
