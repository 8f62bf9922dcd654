using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BravaLor.Datasource2;
using Ferb;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// The service's jobs from its start: Ferb's commands over the pipes, the scheduler's tasks exporting 099's
    /// CSV file into the Integration API stand-in, progress and rollback.
    /// </summary>
    [Collection("Service")]
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The datasource type name used for every scheduled task and wizard call here.
        /// </summary>
        private const string cType = "VelvoNix";
        private readonly ServiceFixture mService;
        private readonly string mFile = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N") + ".csv");
        /// <summary>
        /// Integration guids created by this test, released in Dispose.
        /// </summary>
        private readonly List<string> mIntegrations = new List<string>();

        /// <summary>
        /// Field identifiers "0" and "1" select the CSV columns for name and phone; the third
        /// column is not exported.
        /// </summary>
        private static readonly TDatasourceField[] cFields =
        {
            new TDatasourceField { Identifier = "0", FieldLabel = "Name", FieldType = TDatasourceFieldTypeEnum.String },
            new TDatasourceField { Identifier = "1", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber }
        };

        public ServiceTests(ServiceFixture aService)
        {
            mService = aService;
            // Each test starts from three contacts under the header line that WriteContacts adds.
            WriteContacts("Ann Smith,020 1234567,Acme", "Bob Jones,+31 6 12345678,Beta", "Cid Kurz,0301234567,Gamma");
        }

        public void Dispose()
        {
            File.Delete(mFile);
            mIntegrations.ForEach(TaskManagerHarness.ForgetIntegration);
        }

        [Fact]
        public void SignInThroughFerbReachesTheIntegrationApi()
        {
            // Call and message counts taken first, so the waits below see only what this sign-in
            // causes.
            int lCalls = SchedulerCalls().Count;
            int lFrom = mService.Ferb.Count;
            mService.Ferb.SignIn(ServiceFixture.cUsername, ServiceFixture.cPassword);

            TFerbMessage lSignedIn = mService.Ferb.WaitFor(m => m.Name == "SignedInEvent", lFrom);
            Assert.Equal(ServiceFixture.cUsername, (string)lSignedIn?.Json["Result"]["Username"]);
            Assert.NotNull(mService.Ferb.WaitFor(m => m.Name == "LocalDatasourceSettings", lFrom));

            // the scheduler stand-in records a call only when the new security token was accepted
            mService.Ferb.CheckScheduler();
            for (int i = 0; i < 100 && SchedulerCalls().Count == lCalls; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(Environment.MachineName, (string)SchedulerCalls().LastOrDefault()?["ComputerName"]);
        }

        [Fact]
        public void SignInWithAWrongPasswordIsRefused()
        {
            int lFrom = mService.Ferb.Count;
            mService.Ferb.SignIn(ServiceFixture.cUsername, "wrong");

            // the settings event ends every sign-in command
            Assert.NotNull(mService.Ferb.WaitFor(m => m.Name == "LocalDatasourceSettings", lFrom));
            Assert.Null(mService.Ferb.WaitFor(m => m.Name == "SignedInEvent", lFrom, 0));
            Assert.False((bool)WebApisStandIn.Get("signin/attempts").Last(a => (string)a["Username"] == ServiceFixture.cUsername)["Accepted"]);
        }

        [Fact]
        public void ScheduledFullThenDeltaExportDeliversTheFileToTheIntegrationApi()
        {
            string lIntegrationGuid = NewIntegration();
            int lFrom = mService.Ferb.Count;
            // A full export of the three contacts, which must end as Completed.
            TSchedulerUpdateTask lFull = Task(lIntegrationGuid, TSchedulerAction.StartFull, new { FileName = mFile });
            mService.Schedule(lFull);
            Assert.Equal("Completed", EndOfTask(lIntegrationGuid, lFrom));

            JObject lIntegration = ServiceFixture.Integration(lIntegrationGuid);
            Assert.Equal(new[] { "Ann Smith", "Bob Jones", "Cid Kurz" }, Names(lIntegration));
            // Every live number starts with +31, because local numbers are formatted with the
            // task's country code.
            Assert.All(lIntegration["Live"], r => Assert.StartsWith("+31", (string)r["Number"]));
            AssertProgressPosted(lFull);

            // The second file drops Bob Jones and adds Dan Berg, so the delta should insert one
            // record and delete one.
            WriteContacts("Ann Smith,020 1234567,Acme", "Cid Kurz,0301234567,Gamma", "Dan Berg,010 7654321,Delta");
            lFrom = mService.Ferb.Count;
            TSchedulerUpdateTask lDelta = Task(lIntegrationGuid, TSchedulerAction.StartDelta, new { FileName = mFile });
            mService.Schedule(lDelta);
            Assert.Equal("Completed", EndOfTask(lIntegrationGuid, lFrom));
            AssertProgressPosted(lDelta);

            lIntegration = ServiceFixture.Integration(lIntegrationGuid);
            Assert.Equal(new[] { "Ann Smith", "Cid Kurz", "Dan Berg" }, Names(lIntegration));
            // The full run shows as Purge followed by Commit, and the delta adds one more Commit
            // with 1 inserted and 1 deleted.
            Assert.Equal(new[] { "Purge", "Commit", "Commit" }, lIntegration["History"].Select(h => (string)h["Action"]));
            Assert.Equal(1, (int)lIntegration["History"].Last["Inserted"]);
            Assert.Equal(1, (int)lIntegration["History"].Last["Deleted"]);
            Assert.Empty(lIntegration["Pending"]);
        }

        [Fact]
        public void TaskWithLocalSettingsExportsTheSettingsSetThroughFerb()
        {
            string lIntegrationGuid = NewIntegration();
            int lFrom = mService.Ferb.Count;
            // The file settings are stored locally under the integration guid, and the task's
            // settings only point to them; the finally clears them so later tests do not pick them
            // up.
            mService.Ferb.SetDatasourceSettingsLocal(lIntegrationGuid, new JObject { ["FileName"] = mFile }.ToString());
            try
            {
                TSchedulerUpdateTask lTask = Task(lIntegrationGuid, TSchedulerAction.StartFull, "{\"Source\":\"Local\"}");
                mService.Schedule(lTask);
                Assert.Equal("Completed", EndOfTask(lIntegrationGuid, lFrom));
                AssertProgressPosted(lTask);
            }
            finally
            {
                mService.Ferb.SetDatasourceSettingsLocal(lIntegrationGuid, "");
            }
            Assert.Equal(new[] { "Ann Smith", "Bob Jones", "Cid Kurz" }, Names(ServiceFixture.Integration(lIntegrationGuid)));
        }

        [Fact]
        public void WizardGetDataAnswersWithThePreviewOverThePipe()
        {
            // A preview of 2 rows; field labels come from the CSV header and the rows are returned
            // raw, with numbers not yet formatted.
            string lId = mService.Ferb.WizardGetData(cType, new { FileName = mFile }, 2);

            JObject lAnswer = mService.Ferb.WaitFor(m => m.Name == "WizardGetDataResponse" && (string)m.Json["Id"] == lId)?.Json;
            Assert.Equal("", (string)lAnswer?["Error"]);
            Assert.Equal(new[] { "Name", "Phone", "Company" }, lAnswer["Result"]["DatasourceFields"].Select(f => (string)f["FieldLabel"]));
            Assert.Equal(2, lAnswer["Result"]["DatasourceRows"].Count());
            Assert.Equal(new[] { "Ann Smith", "020 1234567", "Acme" }, lAnswer["Result"]["DatasourceRows"][0].Select(v => (string)v));
        }

        [Fact]
        public void WizardGetInfoIsAnsweredOverThePipe()
        {
            string lId = mService.Ferb.WizardGetInfo(cType, new { Info = "Fields", DatasourceSettings = new { FileName = mFile } });
            // An unknown datasource type is still answered, with an error instead of a result.
            string lUnknownId = mService.Ferb.WizardGetInfo("NoSuchDatasource", "Fields");

            Assert.Equal("", (string)mService.Ferb.WaitFor(m => m.Name == "WizardGetInfoResponse" && (string)m.Json["Id"] == lId)?.Json["Error"]);
            Assert.Contains("could not be found", (string)mService.Ferb.WaitFor(m => m.Name == "WizardGetInfoResponse" && (string)m.Json["Id"] == lUnknownId)?.Json["Error"]);
        }

        [Fact]
        public void CancelTasksDuringAnExportEndsInRollback()
        {
            string lIntegrationGuid = NewIntegration();
            int lFrom = mService.Ferb.Count;
            // Holding the bulk upload keeps the export in AddingNewRecords long enough to cancel
            // it. The release in the finally lets the export reach its end even if an assertion
            // fails.
            WebApisStandIn.Post("integration/hold/BulkFileUpload");
            try
            {
                TSchedulerUpdateTask lTask = Task(lIntegrationGuid, TSchedulerAction.StartFull, new { FileName = mFile });
                mService.Schedule(lTask);
                Assert.NotNull(mService.WaitForProgress(lIntegrationGuid, "Active", lFrom, "AddingNewRecords"));
                AssertProgressPosted(lTask);
                // without parameters: every running task
                mService.Ferb.CancelTasks();
                Assert.NotNull(mService.WaitForProgress(lIntegrationGuid, "Cancelling", lFrom));
            }
            finally
            {
                WebApisStandIn.Post("integration/release/BulkFileUpload");
            }
            Assert.Equal("Cancelled", EndOfTask(lIntegrationGuid, lFrom));

            JObject lIntegration = ServiceFixture.Integration(lIntegrationGuid);
            // The three rows already inserted are rolled back, leaving nothing live or pending.
            Assert.Equal(new[] { "Purge", "Rollback" }, lIntegration["History"].Select(h => (string)h["Action"]));
            Assert.Equal(3, (int)lIntegration["History"].Last["Inserted"]);
            Assert.Empty(lIntegration["Live"]);
            Assert.Empty(lIntegration["Pending"]);
        }

        [Fact]
        public void ExportWithoutConfigurationEndsItsThreadInsteadOfTheProcess()
        {
            // config.json was never read: the lookup fails on the export thread
            TTaskManager lTaskManager = new TTaskManager();
            ManualResetEvent lEnded = new ManualResetEvent(false);
            lTaskManager.OnLog += (s, e) => { if (e.Message == "ThreadAddTaskExport Instance is null") lEnded.Set(); };
            lTaskManager.AddTaskExport(Task(NewIntegration(), TSchedulerAction.StartFull, new { FileName = mFile }));
            Assert.True(lEnded.WaitOne(TimeSpan.FromSeconds(30)));
        }

        private void WriteContacts(params string[] aLines)
        {
            File.WriteAllLines(mFile, new[] { "Name,Phone,Company" }.Concat(aLines));
        }

        private string NewIntegration()
        {
            string lIntegrationGuid = Guid.NewGuid().ToString();
            mIntegrations.Add(lIntegrationGuid);
            return lIntegrationGuid;
        }

        private static TSchedulerUpdateTask Task(string aIntegrationGuid, TSchedulerAction aAction, object aSettings)
        {
            TSchedulerUpdateTask lTask = TaskManagerHarness.Task(cType, aSettings, aAction, aIntegrationGuid, cFields);
            lTask.ProgressUrl = "https://progress.velvovik.com/api/progress?integration=" + aIntegrationGuid;
            return lTask;
        }

        /// <summary>The progress URL got the export's start (every export posts one; the stand-in records each).</summary>
        private static void AssertProgressPosted(TSchedulerUpdateTask aTask)
        {
            // Looks up the first progress message recorded for the task's update reference; its
            // status must be Active.
            JToken lProgress = WebApisStandIn.Get("progress/messages?updateId=" + aTask.UpdateReference).FirstOrDefault();
            Assert.Equal(aTask.IntegrationGuid, (string)lProgress?["Message"]["IntegrationGuid"]);
            Assert.Equal("Active", (string)lProgress["Message"]["TaskStatus"]);
        }

        /// <summary>The task status (Completed, Failed, Cancelled) that ended the integration's task, as Ferb was told.</summary>
        private string EndOfTask(string aIntegrationGuid, int aFrom)
        {
            // Waits from aFrom for a progress event of this integration with an ending status.
            TFerbMessage lEnd = mService.Ferb.WaitFor(m => m.Name == "ReplicationProgressEvent" && (string)m.Json["Result"]["IntegrationGuid"] == aIntegrationGuid &&
                new[] { "Completed", "Failed", "Cancelled" }.Contains((string)m.Json["Result"]["TaskStatus"]), aFrom);
            // The fail reason is appended, so a failed run shows its reason in the assert; when
            // there is none, the status stays as it is, for example "Completed", and "no end"
            // means nothing arrived.
            return lEnd == null ? "no end" : (string)lEnd.Json["Result"]["TaskStatus"] + (string)lEnd.Json["Result"]["ProgressInfo"]["FailReason"];
        }

        private List<JToken> SchedulerCalls()
        {
            return WebApisStandIn.Get("integration/tenants/" + mService.TenantGuid)["SchedulerCalls"].ToList();
        }

        private static string[] Names(JObject aIntegration)
        {
            // Each live record's Info is parsed as JSON for its Name, and the names are sorted so
            // the comparison does not depend on record order.
            return aIntegration["Live"].Select(r => (string)JObject.Parse((string)r["Info"])["Name"]).OrderBy(n => n).ToArray();
        }
    }
}
