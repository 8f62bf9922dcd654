using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// one test at a time: with test classes in parallel, Mono 6.8 was seen to end the test process with a SIGSEGV in
// its metadata reader (mono_metadata_decode_row_col) as they loaded their plug-ins at the same moment, and the
// service's progress post (one second's timeout) to be lost on the busy machine
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELMEVIO.Tests
{
    /// <summary>
    /// Runs plug-ins the way the service does: a TTaskManager reads config.json beside the test assembly,
    /// loads the plug-in of a datasource type from Datasources/ and relays its events. Each job call waits
    /// for the job's end and returns what the events carried.
    /// </summary>
    public class TaskManagerHarness
    {
        public class TExportResult
        {
            public List<TBulkInsertRecord> Added = new List<TBulkInsertRecord>();
            public HashSet<string> Deleted = new HashSet<string>();
            public int? CompletedCount;
            public string Failed;
            public bool Cancelled;
            public List<TDatasourceProgressInfoEventArgs> Progress = new List<TDatasourceProgressInfoEventArgs>();
        }

        private readonly TTaskManager mTaskManager = new TTaskManager();
        public readonly List<string> Log = new List<string>();

        public TaskManagerHarness(string aSecurityToken = "token", string aTenantGuid = "tenant")
        {
            // Mono reads the proxy variables at a process's first web request: the stand-in sets them before any job
            _ = WebApisStandIn.Address;
            mTaskManager.OnLog += (s, e) => { lock (Log) { Log.Add(e.Level + " " + e.Message); } };
            mTaskManager.OnGetSecurityToken += (s, e) => e.SecurityToken = aSecurityToken;
            mTaskManager.OnGetTenantGuid += (s, e) => e.TenantGuid = aTenantGuid;
            mTaskManager.Initialize();
        }

        internal TTaskManager TaskManager => mTaskManager;

        /// <summary>Preview; returns the result and the fail reason ("" when none).</summary>
        public (TDatasourceGetDataResult Result, string FailReason) GetData(string aDatasourceType, object aSettings, int aReturnSize = 100)
        {
            TGetDataResultEventArgs lResult = null;
            ManualResetEvent lDone = new ManualResetEvent(false);
            EventHandler<TGetDataResultEventArgs> lHandler = (s, e) => { lResult = e; lDone.Set(); };
            mTaskManager.OnGetDataResult += lHandler;
            try
            {
                mTaskManager.AddTaskGetData("preview", new TFerbGetDataParams
                {
                    DatasourceType = aDatasourceType,
                    DatasourceSettings = aSettings is string lText ? JToken.Parse(lText) : aSettings,
                    ReturnSize = aReturnSize
                });
                if (!lDone.WaitOne(TimeSpan.FromSeconds(120))) throw new TimeoutException("no preview result");
            }
            finally
            {
                mTaskManager.OnGetDataResult -= lHandler;
            }
            return (lResult.GetDataResult, lResult.FailReason);
        }

        /// <summary>GetInfo; returns the plug-in's answer and the error message (null when none).</summary>
        public (object Result, string Error) GetInfo(string aDatasourceType, object aRequest)
        {
            TGetInfoResultEventArgs lResult = null;
            ManualResetEvent lDone = new ManualResetEvent(false);
            EventHandler<TGetInfoResultEventArgs> lHandler = (s, e) => { lResult = e; lDone.Set(); };
            mTaskManager.OnGetInfoResult += lHandler;
            try
            {
                mTaskManager.AddTaskGetInfo("info", new TFerbGetInfoParams { DatasourceType = aDatasourceType, Request = aRequest });
                if (!lDone.WaitOne(TimeSpan.FromSeconds(120))) throw new TimeoutException("no info result");
            }
            finally
            {
                mTaskManager.OnGetInfoResult -= lHandler;
            }
            return (lResult.GetInfoResult, lResult.ErrorMessage?.Message);
        }

        /// <summary>
        /// Runs a scheduler task as the service does and waits until the plug-in completed, failed or was
        /// cancelled. The bulk files are read while the AddData event runs, as the service uploads them then.
        /// </summary>
        public TExportResult Export(TSchedulerUpdateTask aTask, Action<TaskManagerHarness> aWhileRunning = null)
        {
            TExportResult lResult = new TExportResult();
            ManualResetEvent lDone = new ManualResetEvent(false);
            EventHandler<TDatasourceAddDataEventArgs> lAdd = (s, e) =>
            {
                foreach (TDatasourceBulkInsertFileInfo lFile in e.BulkInsertFiles)
                {
                    lResult.Added.AddRange(ReadBulkInsertFile(lFile.FileName));
                }
            };
            EventHandler<TDatasourceDeleteDataEventArgs> lDelete = (s, e) => lResult.Deleted.UnionWith(e.Data);
            EventHandler<TDatasourceCompletedEventArgs> lCompleted = (s, e) => { lResult.CompletedCount = e.TotalCount; lDone.Set(); };
            EventHandler<TDatasourceFailedEventArgs> lFailed = (s, e) => { lResult.Failed = e.Error; lDone.Set(); };
            EventHandler<TDatasourceCancelledEventArgs> lCancelled = (s, e) => { lResult.Cancelled = true; lDone.Set(); };
            EventHandler<TDatasourceProgressInfoEventArgs> lProgress = (s, e) => { lock (lResult.Progress) { lResult.Progress.Add(e); } };
            EventHandler<TLogEventArgs> lLog = (s, e) => { if (e.Message.StartsWith("Export() failed") || e.Message.StartsWith("ThreadAddTaskExport Instance is null")) lDone.Set(); };
            mTaskManager.OnDatasourceAddData += lAdd;
            mTaskManager.OnDatasourceDeleteData += lDelete;
            mTaskManager.OnDatasourceCompleted += lCompleted;
            mTaskManager.OnDatasourceFailed += lFailed;
            mTaskManager.OnDatasourceCancelled += lCancelled;
            mTaskManager.OnDatasourceProgressInfo += lProgress;
            mTaskManager.OnLog += lLog;
            try
            {
                mTaskManager.AddTaskExport(aTask);
                aWhileRunning?.Invoke(this);
                if (!lDone.WaitOne(TimeSpan.FromSeconds(300))) throw new TimeoutException("export did not end");
                // let the export thread leave the plug-in before the next job
                Thread.Sleep(200);
            }
            finally
            {
                mTaskManager.OnDatasourceAddData -= lAdd;
                mTaskManager.OnDatasourceDeleteData -= lDelete;
                mTaskManager.OnDatasourceCompleted -= lCompleted;
                mTaskManager.OnDatasourceFailed -= lFailed;
                mTaskManager.OnDatasourceCancelled -= lCancelled;
                mTaskManager.OnDatasourceProgressInfo -= lProgress;
                mTaskManager.OnLog -= lLog;
            }
            return lResult;
        }

        /// <summary>A scheduler task for a datasource type; fields as (identifier, field type) pairs.</summary>
        public static TSchedulerUpdateTask Task(string aDatasourceType, object aSettings, TSchedulerAction aAction, string aIntegrationGuid,
            IEnumerable<TDatasourceField> aFields, string aCountryCode = "31", string aAreaCode = "20")
        {
            return new TSchedulerUpdateTask
            {
                IntegrationGuid = aIntegrationGuid,
                UpdateReference = Guid.NewGuid().ToString(),
                ActionId = aAction,
                Name = aDatasourceType,
                DatasourceType = aDatasourceType,
                DatasourceSettings = aSettings is string lText ? lText : JsonConvert.SerializeObject(aSettings),
                DatasourceFields = JsonConvert.SerializeObject(aFields),
                NumberSettings = JsonConvert.SerializeObject(new TDatasourceNumberSettings { CountryCode = aCountryCode, AreaCode = aAreaCode }),
                ProgressUrl = ""
            };
        }

        /// <summary>The task's field list for a legacy plug-in: its rows name their phone number "PhoneNumber".</summary>
        public static TDatasourceField[] LegacyPhoneField => new[] { new TDatasourceField { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber } };

        /// <summary>Forgets the delta state of an integration, so its next run starts as the first.</summary>
        public static void ForgetIntegration(string aIntegrationGuid)
        {
            string lPath = TDeltaManager.IntegrationHashFilePath(aIntegrationGuid);
            if (File.Exists(lPath)) File.Delete(lPath);
        }

        public static List<TBulkInsertRecord> ReadBulkInsertFile(string aFileName)
        {
            using (GZipStream lStream = new GZipStream(File.OpenRead(aFileName), CompressionMode.Decompress))
            using (StreamReader lReader = new StreamReader(lStream))
            {
                return JsonConvert.DeserializeObject<List<TBulkInsertRecord>>(lReader.ReadToEnd());
            }
        }
    }
}
