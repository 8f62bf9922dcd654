// Stands in for the Integration API ("Scheduler") that 004_BELMEVIO/src/TIntegrationApiClient.cs calls at
// https://integration.velvovik.com/api/<Call> (POST, JSON, bearer = the security token of the tenant):
//   Scheduler         hands out the tasks put in for the tenant (each once)
//   BulkFileUpload    keeps an uploaded bulk file (multipart field "BulkFile": gzip-compressed UTF-8 JSON
//                     array of {RusId, Number, Info})
//   BulkInsertAsync   inserts the records of an uploaded file into the update (UpdateReference), pending
//   Delete            marks record ids of the integration for deletion in the update, pending
//   CommitAsync       makes the update live: deletes, then inserts
//   Rollback          drops the update's pending records;  PurgeIntegration drops the integration's records
//   BulkInsertAwait / CommitAwait  the result of the job of an AwaitReference
// Answers carry "Exception" ("" when it worked) and .NET TimeSpan strings; 401 for an unknown token.
// Control (/_control/integration):
//   POST /tasks {"TenantGuid", "Tasks": [TSchedulerUpdateTask...]}   queue tasks for the tenant
//   GET  /tenants/{tenantGuid}            the scheduler calls of the tenant and the tasks still queued
//   GET  /integrations/{integrationGuid}  live records, pending updates and the history (commit, rollback, purge)
//   POST /hold/{call}, /release/{call}    calls of that name wait until released (a slow server)

using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TIntegrationApi : IStandIn
    {
        public const string cBaseUrl = "https://integration.velvovik.com/api";

        public class TRecord
        {
            public long RusId { get; set; }
            public string Number { get; set; }
            public string Info { get; set; }
        }

        private class TUpdate
        {
            public string IntegrationGuid;
            public Dictionary<long, TRecord> Inserted = new Dictionary<long, TRecord>();
            public HashSet<long> Deleted = new HashSet<long>();
        }

        private class TIntegration
        {
            public string TenantGuid;
            public Dictionary<long, TRecord> Live = new Dictionary<long, TRecord>();
            public List<object> History = new List<object>();
        }

        private class TCallException : Exception
        {
            public TCallException(string aMessage) : base(aMessage)
            {
            }
        }

        private readonly object mLock = new object();
        private readonly Dictionary<string, List<JsonNode>> mQueuedTasks = new Dictionary<string, List<JsonNode>>();
        private readonly Dictionary<string, List<JsonNode>> mSchedulerCalls = new Dictionary<string, List<JsonNode>>();
        private readonly Dictionary<string, (string TenantGuid, string FileName, byte[] Data)> mUploads = new Dictionary<string, (string, string, byte[])>();
        private readonly Dictionary<string, (string TenantGuid, object Result)> mAwaits = new Dictionary<string, (string, object)>();
        private readonly Dictionary<string, TUpdate> mUpdates = new Dictionary<string, TUpdate>();
        private readonly Dictionary<string, TIntegration> mIntegrations = new Dictionary<string, TIntegration>();
        private readonly Dictionary<string, TaskCompletionSource> mHolds = new Dictionary<string, TaskCompletionSource>(StringComparer.OrdinalIgnoreCase);

        public string Name => "integration";
        public string[] Hosts => new[] { "integration.velvovik.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            MapCall(aApi, "Scheduler", Scheduler);
            MapCall(aApi, "BulkFileUpload", BulkFileUpload);
            MapCall(aApi, "BulkInsertAsync", BulkInsertAsync);
            MapCall(aApi, "BulkInsertAwait", Await);
            MapCall(aApi, "Delete", Delete);
            MapCall(aApi, "CommitAsync", CommitAsync);
            MapCall(aApi, "CommitAwait", Await);
            MapCall(aApi, "PurgeIntegration", PurgeIntegration);
            MapCall(aApi, "Rollback", Rollback);
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/tasks", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                string lTenantGuid = (string)lBody["TenantGuid"];
                List<JsonNode> lTasks = lBody["Tasks"].AsArray().Select(t => t.DeepClone()).ToList();
                lock (mLock)
                {
                    List(mQueuedTasks, lTenantGuid).AddRange(lTasks);
                }
                TStandIn.Print(Name, string.Format("{0} task(s) queued for tenant {1}: {2}", lTasks.Count, lTenantGuid, string.Join(", ", lTasks.Select(t => t["ActionId"] + " " + t["IntegrationGuid"]))));
                return Results.Json(new { Queued = lTasks.Count });
            });
            aControl.MapGet("/tenants/{aTenantGuid}", (string aTenantGuid) =>
            {
                lock (mLock)
                {
                    return Results.Json(new { SchedulerCalls = List(mSchedulerCalls, aTenantGuid).ToList(), QueuedTasks = List(mQueuedTasks, aTenantGuid).Count });
                }
            });
            aControl.MapGet("/integrations/{aIntegrationGuid}", (string aIntegrationGuid) =>
            {
                lock (mLock)
                {
                    TIntegration lIntegration = mIntegrations.GetValueOrDefault(aIntegrationGuid) ?? new TIntegration();
                    return Results.Json(new
                    {
                        lIntegration.TenantGuid,
                        Live = lIntegration.Live.Values.OrderBy(r => r.Number).ToList(),
                        Pending = mUpdates.Where(u => u.Value.IntegrationGuid == aIntegrationGuid)
                            .Select(u => new { UpdateReference = u.Key, Inserted = u.Value.Inserted.Count, Deleted = u.Value.Deleted.Count }).ToList(),
                        lIntegration.History
                    });
                }
            });
            aControl.MapPost("/hold/{aCall}", (string aCall) =>
            {
                lock (mLock)
                {
                    mHolds.TryAdd(aCall, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously));
                }
                return Results.Json(new { Held = aCall });
            });
            aControl.MapPost("/release/{aCall}", (string aCall) =>
            {
                lock (mLock)
                {
                    if (mHolds.Remove(aCall, out TaskCompletionSource lHold))
                    {
                        lHold.SetResult();
                    }
                }
                return Results.Json(new { Released = aCall });
            });
        }

        /// <summary>
        /// A call: waits while held, checks the bearer token and the tenant of the body, and answers what the
        /// handler computes, or {"Exception": message} when the handler refuses the request.
        /// </summary>
        private void MapCall(IEndpointRouteBuilder aApi, string aCall, Func<string, JsonObject, IFormCollection, object> aHandler)
        {
            aApi.MapPost("/api/" + aCall, async (HttpRequest aRequest) =>
            {
                Task lHold;
                lock (mLock)
                {
                    lHold = mHolds.TryGetValue(aCall, out TaskCompletionSource lSource) ? lSource.Task : Task.CompletedTask;
                }
                await lHold;
                string lTenantGuid = TSignInService.TenantOfToken(aRequest);
                if (lTenantGuid == null)
                {
                    return Results.Json(new { Exception = "Unauthorized: unknown or expired security token" }, statusCode: 401);
                }
                IFormCollection lForm = aRequest.HasFormContentType ? await aRequest.ReadFormAsync() : null;
                JsonObject lBody = lForm == null ? await TStandIn.ReadJson(aRequest) : new JsonObject();
                string lBodyTenantGuid = (string)lBody["TenantGuid"];
                if (lBodyTenantGuid != null && lBodyTenantGuid != lTenantGuid)
                {
                    return Results.Json(new { Exception = "TenantGuid " + lBodyTenantGuid + " is not the tenant of the security token" }, statusCode: 403);
                }
                try
                {
                    lock (mLock)
                    {
                        return Results.Json(aHandler(lTenantGuid, lBody, lForm));
                    }
                }
                catch (TCallException lException)
                {
                    TStandIn.Print(Name, aCall + " refused: " + lException.Message);
                    return Results.Json(new { Exception = lException.Message });
                }
            });
        }

        private object Scheduler(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            List(mSchedulerCalls, aTenantGuid).Add(aBody.DeepClone());
            List<JsonNode> lTasks = List(mQueuedTasks, aTenantGuid);
            List<JsonNode> lHandedOut = lTasks.ToList();
            lTasks.Clear();
            TStandIn.Print(Name, string.Format("scheduler call from {0} (tenant {1}, {2} task(s) running): {3} task(s) handed out",
                (string)aBody["ComputerName"], aTenantGuid, aBody["CurrentTasks"]?.AsArray().Count ?? 0, lHandedOut.Count));
            return new { Exception = "", Tasks = lHandedOut };
        }

        private object BulkFileUpload(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            IFormFile lFile = aForm?.Files["BulkFile"] ?? throw new TCallException("The form has no BulkFile");
            MemoryStream lData = new MemoryStream();
            lFile.CopyTo(lData);
            string lReference = Guid.NewGuid().ToString();
            mUploads[lReference] = (aTenantGuid, lFile.FileName, lData.ToArray());
            TStandIn.Print(Name, string.Format("bulk file {0} uploaded ({1} bytes), reference {2}", lFile.FileName, lData.Length, lReference));
            return new
            {
                Exception = "",
                FileInfo = new[] { new { UploadFileName = lFile.FileName, Reference = lReference, UploadFileSize = (int)lData.Length, LocalFileSize = (int)lData.Length, Elapsed_Save = Elapsed(lWatch) } },
                Elapsed_Total = Elapsed(lWatch)
            };
        }

        private object BulkInsertAsync(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            string lReference = (string)aBody["BulkFileUploadReference"] ?? "";
            if (!mUploads.Remove(lReference, out var lUpload) || lUpload.TenantGuid != aTenantGuid)
            {
                throw new TCallException("Unknown BulkFileUploadReference " + lReference);
            }
            List<TRecord> lRecords;
            try
            {
                using (GZipStream lStream = new GZipStream(new MemoryStream(lUpload.Data), CompressionMode.Decompress))
                {
                    lRecords = JsonSerializer.Deserialize<List<TRecord>>(lStream, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
            }
            catch (Exception lException) when (lException is InvalidDataException || lException is JsonException)
            {
                throw new TCallException("The bulk file is not a gzip-compressed JSON array of records: " + lException.Message);
            }
            TUpdate lUpdate = Update(aTenantGuid, aBody);
            int lBefore = lUpdate.Inserted.Count;
            foreach (TRecord lRecord in lRecords)
            {
                lUpdate.Inserted[lRecord.RusId] = lRecord;
            }
            TStandIn.Print(Name, string.Format("integration {0} update {1}: {2} record(s) inserted from {3}, {4} pending",
                lUpdate.IntegrationGuid, (string)aBody["UpdateReference"], lRecords.Count, lUpload.FileName, lUpdate.Inserted.Count));
            return Awaitable(aTenantGuid, new
            {
                Exception = "",
                Elapsed_SqlConnectionOpen = TimeSpan.Zero,
                Elapsed_Total = Elapsed(lWatch),
                TableName = "Update_" + (string)aBody["UpdateReference"],
                Count_RecordsInPost = lRecords.Count,
                Count_RecordsToBeActivatedBefore = lBefore,
                Count_RecordsToBeActivatedAfter = lUpdate.Inserted.Count,
                Elapsed_LoadDataTable = Elapsed(lWatch),
                Elapsed_WriteToServer = TimeSpan.Zero,
                Elapsed_CheckIn = TimeSpan.Zero
            });
        }

        private object Delete(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            TUpdate lUpdate = Update(aTenantGuid, aBody);
            int lBefore = lUpdate.Deleted.Count;
            JsonArray lIds = aBody["RusIds"]?.AsArray() ?? new JsonArray();
            foreach (JsonNode lId in lIds)
            {
                lUpdate.Deleted.Add(long.TryParse(lId?.ToString(), out long lRusId) ? lRusId : throw new TCallException("Invalid RusId " + lId));
            }
            TStandIn.Print(Name, string.Format("integration {0} update {1}: {2} id(s) to delete, {3} pending", lUpdate.IntegrationGuid, (string)aBody["UpdateReference"], lIds.Count, lUpdate.Deleted.Count));
            return new
            {
                Exception = "",
                Count_IdsInPost = lIds.Count,
                Count_RecordsToBeDeletedBefore = lBefore,
                Count_RecordsToBeDeletedAfter = lUpdate.Deleted.Count,
                Elapsed_LoadDataTable = Elapsed(lWatch),
                Elapsed_WriteToServer = TimeSpan.Zero,
                Elapsed_CheckIn = TimeSpan.Zero
            };
        }

        private object CommitAsync(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            string lUpdateReference = (string)aBody["UpdateReference"] ?? "";
            TUpdate lUpdate = Update(aTenantGuid, aBody);
            TIntegration lIntegration = Integration(aTenantGuid, lUpdate.IntegrationGuid);
            int lBefore = lIntegration.Live.Count;
            foreach (long lRusId in lUpdate.Deleted)
            {
                lIntegration.Live.Remove(lRusId);
            }
            foreach (TRecord lRecord in lUpdate.Inserted.Values)
            {
                lIntegration.Live[lRecord.RusId] = lRecord;
            }
            mUpdates.Remove(lUpdateReference);
            lIntegration.History.Add(new { Action = "Commit", UpdateReference = lUpdateReference, Inserted = lUpdate.Inserted.Count, Deleted = lUpdate.Deleted.Count, LiveBefore = lBefore, LiveAfter = lIntegration.Live.Count });
            TStandIn.Print(Name, string.Format("integration {0} update {1} committed: {2} inserted, {3} deleted, live records {4} -> {5}",
                lUpdate.IntegrationGuid, lUpdateReference, lUpdate.Inserted.Count, lUpdate.Deleted.Count, lBefore, lIntegration.Live.Count));
            return Awaitable(aTenantGuid, new
            {
                Exception = "",
                Count_RecordsLiveAfter = lIntegration.Live.Count,
                Count_RecordsLiveBefore = lBefore,
                Count_RecordsToBeActivated = lUpdate.Inserted.Count,
                Count_RecordsToBeDeleted = lUpdate.Deleted.Count,
                Elapsed_SqlConnectionOpen = TimeSpan.Zero,
                Elapsed_ExecuteProcedure = Elapsed(lWatch),
                Elapsed_Total = Elapsed(lWatch)
            });
        }

        private object Await(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            string lReference = (string)aBody["AwaitReference"] ?? "";
            if (!mAwaits.TryGetValue(lReference, out var lAwait) || lAwait.TenantGuid != aTenantGuid)
            {
                throw new TCallException("Unknown AwaitReference " + lReference);
            }
            return lAwait.Result;
        }

        private object PurgeIntegration(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            string lIntegrationGuid = (string)aBody["IntegrationGuid"] ?? "";
            TIntegration lIntegration = Integration(aTenantGuid, lIntegrationGuid);
            int lBefore = lIntegration.Live.Count;
            lIntegration.Live.Clear();
            foreach (string lUpdateReference in mUpdates.Where(u => u.Value.IntegrationGuid == lIntegrationGuid).Select(u => u.Key).ToList())
            {
                mUpdates.Remove(lUpdateReference);
            }
            lIntegration.History.Add(new { Action = "Purge", UpdateReference = (string)aBody["UpdateReference"], LiveBefore = lBefore, LiveAfter = 0 });
            TStandIn.Print(Name, string.Format("integration {0} purged: {1} live record(s) dropped", lIntegrationGuid, lBefore));
            return new { Exception = "", Elapsed_SqlConnectionOpen = TimeSpan.Zero, Elapsed_ExecuteProcedure = Elapsed(lWatch), Elapsed_Total = Elapsed(lWatch) };
        }

        private object Rollback(string aTenantGuid, JsonObject aBody, IFormCollection aForm)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            string lUpdateReference = (string)aBody["UpdateReference"] ?? "";
            string lIntegrationGuid = (string)aBody["IntegrationGuid"] ?? "";
            mUpdates.Remove(lUpdateReference, out TUpdate lUpdate);
            Integration(aTenantGuid, lIntegrationGuid).History.Add(new
            {
                Action = "Rollback",
                UpdateReference = lUpdateReference,
                Inserted = lUpdate?.Inserted.Count ?? 0,
                Deleted = lUpdate?.Deleted.Count ?? 0,
                FailReason = (string)aBody["FailReason"] ?? ""
            });
            TStandIn.Print(Name, string.Format("integration {0} update {1} rolled back: {2} pending record(s) dropped, reason \"{3}\"",
                lIntegrationGuid, lUpdateReference, lUpdate?.Inserted.Count ?? 0, (string)aBody["FailReason"]));
            return new { Exception = "", Elapsed_SqlConnectionOpen = TimeSpan.Zero, Elapsed_Total = Elapsed(lWatch) };
        }

        /// <summary>The pending update of the body's UpdateReference (created on first use) of the body's integration.</summary>
        private TUpdate Update(string aTenantGuid, JsonObject aBody)
        {
            string lUpdateReference = (string)aBody["UpdateReference"];
            string lIntegrationGuid = (string)aBody["IntegrationGuid"];
            if (string.IsNullOrEmpty(lUpdateReference) || string.IsNullOrEmpty(lIntegrationGuid))
            {
                throw new TCallException("IntegrationGuid and UpdateReference are required");
            }
            Integration(aTenantGuid, lIntegrationGuid);
            if (!mUpdates.TryGetValue(lUpdateReference, out TUpdate lUpdate))
            {
                mUpdates[lUpdateReference] = lUpdate = new TUpdate { IntegrationGuid = lIntegrationGuid };
            }
            else if (lUpdate.IntegrationGuid != lIntegrationGuid)
            {
                throw new TCallException("Update " + lUpdateReference + " belongs to integration " + lUpdate.IntegrationGuid);
            }
            return lUpdate;
        }

        private TIntegration Integration(string aTenantGuid, string aIntegrationGuid)
        {
            if (!mIntegrations.TryGetValue(aIntegrationGuid, out TIntegration lIntegration))
            {
                mIntegrations[aIntegrationGuid] = lIntegration = new TIntegration { TenantGuid = aTenantGuid };
            }
            else if (lIntegration.TenantGuid != aTenantGuid)
            {
                throw new TCallException("Integration " + aIntegrationGuid + " belongs to another tenant");
            }
            return lIntegration;
        }

        private object Awaitable(string aTenantGuid, object aResult)
        {
            string lAwaitReference = Guid.NewGuid().ToString();
            mAwaits[lAwaitReference] = (aTenantGuid, aResult);
            return new { Exception = "", AwaitReference = lAwaitReference };
        }

        /// <summary>The time a job took; never zero, since a zero Elapsed_Total means "not done yet" to the client.</summary>
        private static TimeSpan Elapsed(Stopwatch aWatch)
        {
            return TimeSpan.FromTicks(Math.Max(aWatch.Elapsed.Ticks, 1));
        }

        private static List<JsonNode> List(Dictionary<string, List<JsonNode>> aLists, string aKey)
        {
            if (!aLists.TryGetValue(aKey ?? "", out List<JsonNode> lList))
            {
                aLists[aKey ?? ""] = lList = new List<JsonNode>();
            }
            return lList;
        }
    }
}
