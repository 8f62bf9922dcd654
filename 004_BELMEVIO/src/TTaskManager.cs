/*
 * Runs datasource work (exports, data previews and info requests), each on its own thread, using
 * plug-in datasources chosen by type from a config.json list that Initialize loads. Each task
 * looks up its configuration and gets a datasource instance from GetDllInstance. That instance is
 * either a built-in legacy wrapper or a class loaded from an assembly under the Datasources
 * folder. The task registers the instance in a shared list while it runs and removes it
 * afterwards. That list, together with a list of legacy integrations being purged, is guarded by
 * one lock and read by CancelAll, CancelTask and FillTasks. Datasource events are forwarded
 * through handlers to this class's own events, and preview and info results arrive as events keyed
 * by the request id.
 */
using BravaLor.Datasource2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace BELMEVIO
{
    /// <summary>
    /// Subscribers should attach to the public events before tasks are added, since log messages
    /// raised with no subscriber are dropped and token or tenant requests with no subscriber get
    /// empty answers.
    /// </summary>
    class TTaskManager
    {
        /// <summary>
        /// Serialises datasource creation in GetDllInstance so only one thread loads an assembly or
        /// builds a legacy wrapper at a time; it is separate from the list lock, so a slow load
        /// does not block cancel or status calls.
        /// </summary>
        private readonly object mDllLoadLock = new object();

        /// <summary>
        /// Guards both mCurrentDatasources and mCurrentPurgingDatasources; every read or change of
        /// either list in this class takes it.
        /// </summary>
        private readonly object mCurrentDatasourcesLock = new object();
        /// <summary>
        /// Instances currently running a task. Each worker adds its instance after creation and
        /// removes it in a finally block, so CancelAll, CancelTask and FillTasks see only work in
        /// progress.
        /// </summary>
        private List<IDatasource> mCurrentDatasources = new List<IDatasource>();
        /// <summary>
        /// Integrations whose legacy purge is running, recorded by ThreadAddTaskExport around the
        /// purge event so FillTasks can report them.
        /// </summary>
        private List<TCurrentUpdateTask> mCurrentPurgingDatasources = new List<TCurrentUpdateTask>();

        /// <summary>
        /// Records a purge entry; the new object is built before taking the lock, so the locked
        /// section holds only the Add call.
        /// </summary>
        protected void CurrentPurgingDatasourcesAdd(string aIntegrationGuid, string aReference)
        {
            TCurrentUpdateTask lItem = new TCurrentUpdateTask()
            {
                IntegrationGuid = aIntegrationGuid,
                UpdateReference = aReference
            };
            lock (mCurrentDatasourcesLock)
            {
                mCurrentPurgingDatasources.Add(lItem);
            }
        }
        /// <summary>
        /// Removes the entry whose guid and reference both match, using ordinal string equality;
        /// when none matches, nothing changes.
        /// </summary>
        protected void CurrentPurgingDatasourcesDelete(string aIntegrationGuid, string aReference)
        {
            lock (mCurrentDatasourcesLock)
            {
                foreach (TCurrentUpdateTask lCurrentUpdateTask in mCurrentPurgingDatasources)
                {
                    if (lCurrentUpdateTask.IntegrationGuid == aIntegrationGuid && lCurrentUpdateTask.UpdateReference == aReference)
                    {
                        // Leaving the loop right after Remove is required, because continuing a
                        // foreach over a list that has just changed throws
                        // InvalidOperationException. It also means only the first match goes, so a
                        // pair added twice needs two calls.
                        mCurrentPurgingDatasources.Remove(lCurrentUpdateTask);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Portion size passed to Export when the datasource configuration leaves PortionSize null;
        /// for example a null PortionSize becomes 10000, while a configured 5000 stays 5000.
        /// </summary>
        private const int cExportRequestSizeDefault = 10000;
        /// <summary>
        /// Stays null until Initialize loads it successfully; GetDatasourceConfiguration enumerates
        /// it, so a lookup before then throws, and each task method catches that as a failure.
        /// </summary>
        private List<TDatasourceConfiguration> mDatasourceConfigurations;

        public TTaskManager()
        {
        }

        /// <summary>
        /// Reads config.json and replaces the configuration list. Failures are logged rather than
        /// thrown, so a caller cannot tell from the call itself that loading failed.
        /// </summary>
        public void Initialize()
        {
            try
            {
                FireLogEvent(TLogLevelEnum.Trace, "TTaskManager Initialize()");
                string lJson;
                // First tries the application base directory; any exception there, such as a
                // missing file or denied access, falls through to the second location.
                try
                {
                    string lConfigurationFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");
                    FireLogEvent(TLogLevelEnum.Trace, "TTaskManager config.json CurrentDomainBaseDirectory=" + lConfigurationFilePath);
                    lJson = File.ReadAllText(lConfigurationFilePath, Encoding.UTF8);
                    FireLogEvent(TLogLevelEnum.Trace, "TTaskManager config.json CurrentDomainBaseDirectory read ok");
                }
                catch
                {
                    // Fallback path built from the executing assembly's CodeBase; if this read
                    // also throws, the outer catch logs the error and the list keeps its previous
                    // value.
                    string lConfigurationFilePath = Path.Combine(Assembly.GetExecutingAssembly().CodeBase, "config.json");
                    FireLogEvent(TLogLevelEnum.Trace, "TTaskManager config.json AssemblyCodeBase=" + lConfigurationFilePath);
                    lJson = File.ReadAllText(lConfigurationFilePath, Encoding.UTF8);
                    FireLogEvent(TLogLevelEnum.Trace, "TTaskManager config.json AssemblyCodeBase read ok");
                }
                // The JSON must be an array of configuration objects, which Json.NET maps onto
                // TDatasourceConfiguration by property name.
                mDatasourceConfigurations = JsonConvert.DeserializeObject<List<TDatasourceConfiguration>>(lJson);
            }
            catch (Exception e)
            {
                FireLogEvent(TLogLevelEnum.Error, "TTaskManager Initialize() failed: " + e.Message);
            }
        }

        /// <summary>
        /// Starts one thread per export and returns at once; the outcome is reported only through
        /// forwarded datasource events and log entries, not a return value.
        /// </summary>
        public void AddTaskExport(TSchedulerUpdateTask aSchedulerUpdateTask)
        {
            // Round-trips through JSON to turn the scheduler task into the datasource task type by
            // matching property names. This also gives the thread its own object, so
            // ThreadAddTaskExport can change ActionId on it without touching the caller's
            // instance.
            TDatasourceSchedulerUpdateTask SchedulerUpdateTask = JsonConvert.DeserializeObject<TDatasourceSchedulerUpdateTask>(JsonConvert.SerializeObject(aSchedulerUpdateTask));
            Thread Thread = new Thread(() =>
            {
                // Foreground thread, so the process does not exit while an export is still
                // running, unlike the background threads used for previews and info requests.
                Thread.CurrentThread.IsBackground = false;
                ThreadAddTaskExport(SchedulerUpdateTask);
            });
            Thread.Start();
        }

        /// <summary>
        /// Runs a data preview on a background thread; the result, or a failure reason, comes back
        /// through OnGetDataResult carrying aFerbRequestId so the caller can match it to its
        /// request.
        /// </summary>
        public void AddTaskGetData(string aFerbRequestId, TFerbGetDataParams aFerbGetDataParams)
        {
            Thread Thread = new Thread(() =>
            {
                // Background, so a pending preview does not keep the process alive at shutdown.
                Thread.CurrentThread.IsBackground = true;
                ThreadAddTaskGetData(aFerbRequestId, aFerbGetDataParams);
            });
            Thread.Start();
        }

        /// <summary>
        /// Same pattern as AddTaskGetData, answered through OnGetInfoResult instead.
        /// </summary>
        public void AddTaskGetInfo(string aFerbRequestId, TFerbGetInfoParams aFerbGetInfoParams)
        {
            Thread Thread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                ThreadAddTaskGetInfo(aFerbRequestId, aFerbGetInfoParams);
            });
            Thread.Start();
        }

        /// <summary>
        /// Calls Cancel on every registered instance under the list lock; unlike CancelTask it
        /// raises no cancelling event. Instances whose worker has already unregistered them are not
        /// reached.
        /// </summary>
        public void CancelAll()
        {
            lock (mCurrentDatasourcesLock)
            {
                foreach (IDatasource lDatasource in mCurrentDatasources)
                {
                    lDatasource.Cancel();
                }
            }
        }

        /// <summary>
        /// Cancels every running instance with the given integration guid (every running instance when
        /// aFerbCancelTasksParams is null), not just one. It raises a cancelling event for each, and the
        /// subscribers run while the lock is held.
        /// </summary>
        public void CancelTask(TFerbCancelTasksParams aFerbCancelTasksParams)
        {
            lock (mCurrentDatasourcesLock)
            {
                foreach (IDatasource lDatasource in mCurrentDatasources)
                {
                    if (aFerbCancelTasksParams == null || lDatasource.IntegrationGuid == aFerbCancelTasksParams.IntegrationGuid)
                    {
                        lDatasource.Cancel();
                        FireDatasourceCancellingEvent(lDatasource.Reference, lDatasource.IntegrationGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it: one entry per registered instance
        /// whose Updating flag is set, then a copy of each purge entry. The copies keep the caller
        /// from altering the internal records, and the lock gives one consistent snapshot of both
        /// lists.
        /// </summary>
        public void FillTasks(List<TCurrentUpdateTask> aCurrentUpdateTasks)
        {
            lock (mCurrentDatasourcesLock)
            {
                foreach (IDatasource lDatasource in mCurrentDatasources)
                {
                    if (lDatasource.Updating)
                    {
                        TCurrentUpdateTask lCurrentUpdateTask = new TCurrentUpdateTask()
                        {
                            IntegrationGuid = lDatasource.IntegrationGuid,
                            UpdateReference = lDatasource.Reference
                        };

                        aCurrentUpdateTasks.Add(lCurrentUpdateTask);
                    }
                }

                foreach (TCurrentUpdateTask lCurrentUpdateTask in mCurrentPurgingDatasources)
                {
                    TCurrentUpdateTask lItem = new TCurrentUpdateTask()
                    {
                        IntegrationGuid = lCurrentUpdateTask.IntegrationGuid,
                        UpdateReference = lCurrentUpdateTask.UpdateReference
                    };
                    aCurrentUpdateTasks.Add(lItem);
                }
            }
        }

        /// <summary>
        /// Linear search returning the first configuration whose Reference equals aDatasourceType
        /// by case-sensitive ordinal comparison, or null when none matches; lookups for "Sql" and
        /// "sql" therefore differ.
        /// </summary>
        protected TDatasourceConfiguration GetDatasourceConfiguration(string aDatasourceType)
        {
            foreach (TDatasourceConfiguration lDatasourceConfiguration in mDatasourceConfigurations)
            {
                if (lDatasourceConfiguration.Reference == aDatasourceType)
                {
                    return lDatasourceConfiguration;
                }
            }
            return null;
        }

        /// <summary>
        /// One-to-one mapping between the two level enums; any value without its own case is logged
        /// as Debug.
        /// </summary>
        protected TLogLevelEnum DatasourceLogLevelToLogLevel(TDatasourceLogLevelEnum aDatasourceLogLevel)
        {
            switch (aDatasourceLogLevel)
            {
                case TDatasourceLogLevelEnum.Off:
                    return TLogLevelEnum.Off;
                case TDatasourceLogLevelEnum.Error:
                    return TLogLevelEnum.Error;
                case TDatasourceLogLevelEnum.Warning:
                    return TLogLevelEnum.Warning;
                case TDatasourceLogLevelEnum.Info:
                    return TLogLevelEnum.Info;
                case TDatasourceLogLevelEnum.Debug:
                    return TLogLevelEnum.Debug;
                case TDatasourceLogLevelEnum.Trace:
                    return TLogLevelEnum.Trace;
                default:
                    return TLogLevelEnum.Debug;
            }
        }

        /// <summary>
        /// Returns null when the configuration is null, when the assembly file does not exist, when
        /// the class is not found, or when it cannot be wired. The caller treats null as an
        /// installation error.
        /// </summary>
        protected IDatasource GetDllInstance(TDatasourceConfiguration aDatasourceConfiguration)
        {
            IDatasource lDatasource = null;

            // Null configuration goes straight to the error log in the else branch without taking
            // the load lock.
            if (aDatasourceConfiguration != null)
            {
                // Held for the whole creation and wiring, so concurrent tasks build instances one
                // at a time.
                lock (mDllLoadLock)
                {
                    // Legacy configurations get a TDatasourceLegacy wrapper given the tenant guid
                    // and the Datasources folder, with handlers attached directly; the tenant guid
                    // is requested once per instance through OnGetTenantGuid.
                    if (aDatasourceConfiguration.Legacy)
                    {
                        try
                        {
                            FireLogEvent(TLogLevelEnum.Debug, "Attempting to load legacy datasource");
                            lDatasource = new TDatasourceLegacy(aDatasourceConfiguration, FireGetTenantGuidEvent(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datasources"));
                            lDatasource.OnAddData += DatasourceAddDataEvent;
                            lDatasource.OnCancelled += DatasourceCancelledEvent;
                            lDatasource.OnCompleted += DatasourceCompletedEvent;
                            lDatasource.OnDeleteData += DatasourceDeleteDataEvent;
                            lDatasource.OnFailed += DatasourceFailedEvent;
                            lDatasource.OnLog += DatasourceLogEvent;
                            lDatasource.OnProgressInfo += DatasourceProgressInfoEvent;
                            // Legacy instances get no purge handler here; ThreadAddTaskExport
                            // raises the purge event itself for legacy exports.
                            lDatasource.OnPurge += null;
                            lDatasource.OnStatusChanged += DatasourceStatusChangedEvent;
                        }
                        catch (Exception e)
                        {
                            lDatasource = null;
                            FireLogEvent(TLogLevelEnum.Debug, "Failed to load legacy datasource: e=" + e.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The assembly path is the Datasources folder under the base directory
                            // joined with the configured relative path; a missing file leaves the
                            // result null with no log entry.
                            string lDatasourceAssemblyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datasources\\" + aDatasourceConfiguration.RelativeFilePath);
                            if (File.Exists(lDatasourceAssemblyFile))
                            {
                                // Assembly.LoadFile loads from that exact path, and the type is
                                // then looked up by the full class name from the configuration.
                                Assembly lAssemblyFrom = Assembly.LoadFile(lDatasourceAssemblyFile);
                                // GetType returns null when the configured name is not in the
                                // assembly, which also ends in a null result without a log entry.
                                Type lDatasourceType = lAssemblyFrom.GetType(aDatasourceConfiguration.Class);
                                if (lDatasourceType != null)
                                {
                                    // The as cast gives null when the class does not implement
                                    // IDatasource; the AddEventHandler calls below then throw, and
                                    // the catch turns that into a logged null result.
                                    lDatasource = lAssemblyFrom.CreateInstance(aDatasourceConfiguration.Class) as IDatasource;

                                    // Each event is found by name on the loaded type and bound to
                                    // the handler method of the matching name in this class. A
                                    // missing event makes GetEvent return null and AddEventHandler
                                    // throw, so all nine events must exist for the load to
                                    // succeed; renaming a handler method breaks loading at run
                                    // time, not at compile time.
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnAddData"), typeof(EventHandler<TDatasourceAddDataEventArgs>), "DatasourceAddDataEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnCancelled"), typeof(EventHandler<TDatasourceCancelledEventArgs>), "DatasourceCancelledEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnCompleted"), typeof(EventHandler<TDatasourceCompletedEventArgs>), "DatasourceCompletedEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnDeleteData"), typeof(EventHandler<TDatasourceDeleteDataEventArgs>), "DatasourceDeleteDataEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnFailed"), typeof(EventHandler<TDatasourceFailedEventArgs>), "DatasourceFailedEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnLog"), typeof(EventHandler<TDatasourceLogEventArgs>), "DatasourceLogEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnProgressInfo"), typeof(EventHandler<TDatasourceProgressInfoEventArgs>), "DatasourceProgressInfoEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnPurge"), typeof(EventHandler<TDatasourcePurgeEventArgs>), "DatasourcePurgeEvent");
                                    AddEventHandler(lDatasource, lDatasourceType.GetEvent("OnStatusChanged"), typeof(EventHandler<TDatasourceStatusChangedEventArgs>), "DatasourceStatusChangedEvent");

                                    // The token is fetched from OnGetSecurityToken only after all
                                    // handlers are wired; legacy instances are not given a token
                                    // here.
                                    lDatasource.SecurityToken = FireGetSecurityTokenEvent();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            lDatasource = null;
                            FireLogEvent(TLogLevelEnum.Error, string.Format("Failed to load datasource. File={0}, Class={1}, Exception={2}", aDatasourceConfiguration.RelativeFilePath, aDatasourceConfiguration.Class, e.Message));
                        }
                    }
                }
            }
            else
            {
                // Reached only for a null configuration; the preview workers check first, while
                // ThreadAddTaskExport reaches it when its lookup found nothing or threw.
                FireLogEvent(TLogLevelEnum.Error, "Failed to load datasource. Datasource does not exist.");
            }

            return lDatasource;
        }


        /// <summary>
        /// Reads and parses a configuration file as Initialize does, but returns the list instead
        /// of storing it and lets exceptions reach the caller.
        /// </summary>
        protected List<TDatasourceConfiguration> ReadConfig(string aConfigurationFilePath)
        {
            string lJson = File.ReadAllText(aConfigurationFilePath, Encoding.UTF8);
            return JsonConvert.DeserializeObject<List<TDatasourceConfiguration>>(lJson);
        }

        /// <summary>
        /// Worker for AddTaskGetData. Success, a throwing datasource, a missing configuration and
        /// an unloadable instance each end in an OnGetDataResult event for aFerbRequestId, with a
        /// null result on failure.
        /// </summary>
        protected void ThreadAddTaskGetData(string aFerbRequestId, TFerbGetDataParams aFerbGetDataParams)
        {
            FireLogEvent(TLogLevelEnum.Warning, "ThreadAddTaskGetData " + aFerbRequestId + ": " + JsonConvert.SerializeObject(aFerbGetDataParams));
            string lFailReason = "";
            try
            {
                TDatasourceConfiguration lDatasourceConfiguration = GetDatasourceConfiguration(aFerbGetDataParams.DatasourceType);
                if (lDatasourceConfiguration != null)
                {
                    IDatasource lDatasource = GetDllInstance(lDatasourceConfiguration);
                    if (lDatasource != null)
                    {
                        // Registered before GetData so CancelAll and CancelTask can stop the
                        // preview while it runs.
                        lock (mCurrentDatasourcesLock)
                        {
                            mCurrentDatasources.Add(lDatasource);
                        }
                        TDatasourceGetDataResult lGetDataResult = null;
                        try
                        {
                            // The caller's settings object is passed on as JSON, PortionSize is
                            // fixed at 100000, and RequestSize is the caller's ReturnSize.
                            lGetDataResult = lDatasource.GetData(new TDatasourceDataPreviewRequest()
                            {
                                Reference = aFerbRequestId,
                                JsonDatasourceSettings = JsonConvert.SerializeObject(aFerbGetDataParams.DatasourceSettings),
                                PortionSize = 100000,
                                RequestSize = aFerbGetDataParams.ReturnSize
                            });
                        }
                        catch (Exception e)
                        {
                            lFailReason = e.Message;
                            FireLogEvent(TLogLevelEnum.Error, "GetData() failed: " + lFailReason);
                        }
                        finally
                        {
                            // In finally, so a throwing GetData still produces a result event
                            // carrying a null result and the exception message; the instance is
                            // unregistered only after the event subscribers return.
                            FireDatasourceGetDataResultEvent(aFerbRequestId, lGetDataResult, lFailReason);
                            lock (mCurrentDatasourcesLock)
                            {
                                mCurrentDatasources.Remove(lDatasource);
                            }
                        }
                    }
                    else
                    {
                        // The configuration exists but GetDllInstance returned null, which is
                        // reported as an installation error naming the datasource type.
                        lFailReason = "Installation error. Datasource file " + aFerbGetDataParams.DatasourceType + " could not be loaded";
                        FireLogEvent(TLogLevelEnum.Error, "GetData() failed: " + lFailReason);
                        FireDatasourceGetDataResultEvent(aFerbRequestId, null, lFailReason);
                    }
                }
                else
                {
                    lFailReason = "Installation error. Datasource " + aFerbGetDataParams.DatasourceType + " could not be found";
                    FireLogEvent(TLogLevelEnum.Error, "GetData() failed: " + lFailReason);
                    FireDatasourceGetDataResultEvent(aFerbRequestId, null, lFailReason);
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner block, such as the configuration lookup
                // throwing when Initialize has not loaded a list.
                lFailReason = "Datasource GetData failed: " + e.Message;
                FireLogEvent(TLogLevelEnum.Error, lFailReason);
                FireDatasourceGetDataResultEvent(aFerbRequestId, null, lFailReason);
            }
        }

        /// <summary>
        /// Worker for AddTaskGetInfo with the same lookup and registration steps as
        /// ThreadAddTaskGetData, except that the request object is forwarded as JSON and failures
        /// are reported as a TErrorMessage with Code 0 instead of a reason string.
        /// </summary>
        protected void ThreadAddTaskGetInfo(string aFerbRequestId, TFerbGetInfoParams aFerbGetInfoParams)
        {
            FireLogEvent(TLogLevelEnum.Warning, "ThreadAddTaskGetInfo " + aFerbRequestId + ": " + JsonConvert.SerializeObject(aFerbGetInfoParams));
            string lFailReason = "";
            try
            {
                TDatasourceConfiguration lDatasourceConfiguration = GetDatasourceConfiguration(aFerbGetInfoParams.DatasourceType);
                if (lDatasourceConfiguration != null)
                {
                    IDatasource lDatasource = GetDllInstance(lDatasourceConfiguration);
                    if (lDatasource != null)
                    {
                        lock (mCurrentDatasourcesLock)
                        {
                            mCurrentDatasources.Add(lDatasource);
                        }
                        object lGetInfoResult = null;
                        try
                        {
                            lGetInfoResult = lDatasource.GetInfo(JsonConvert.SerializeObject(aFerbGetInfoParams.Request));
                            // Success is reported inside the try, with a null error message.
                            FireDatasourceGetInfoResultEvent(aFerbRequestId, lGetInfoResult, null);
                        }
                        catch (Exception e)
                        {
                            FireLogEvent(TLogLevelEnum.Error, "GetInfo() failed: " + e.Message);
                            FireDatasourceGetInfoResultEvent(aFerbRequestId, null, new TErrorMessage()
                            {
                                Code = 0,
                                Message = e.Message
                            });
                        }
                        finally
                        {
                            // Unregisters on every path through the inner try, including after a
                            // failure event has been raised.
                            lock (mCurrentDatasourcesLock)
                            {
                                mCurrentDatasources.Remove(lDatasource);
                            }
                        }
                    }
                    else
                    {
                        lFailReason = "Installation error. Datasource file " + aFerbGetInfoParams.DatasourceType + " could not be loaded";
                        FireLogEvent(TLogLevelEnum.Error, "GetData() failed: " + lFailReason);
                        FireDatasourceGetInfoResultEvent(aFerbRequestId, null, new TErrorMessage()
                        {
                            Code = 0,
                            Message = lFailReason
                        });
                    }
                }
                else
                {
                    lFailReason = "Installation error. Datasource " + aFerbGetInfoParams.DatasourceType + " could not be found";
                    FireLogEvent(TLogLevelEnum.Error, "GetInfo() failed: " + lFailReason);
                    FireDatasourceGetInfoResultEvent(aFerbRequestId, null, new TErrorMessage()
                    {
                        Code = 0,
                        Message = lFailReason
                    });
                }
            }
            catch (Exception e)
            {
                lFailReason = "Datasource GetInfo failed: " + e.Message;
                FireLogEvent(TLogLevelEnum.Error, lFailReason);
                FireDatasourceGetInfoResultEvent(aFerbRequestId, null, new TErrorMessage()
                {
                    Code = 0,
                    Message = lFailReason
                });
            }
        }

        /// <summary>
        /// Worker for AddTaskExport. Unlike the preview workers it raises no result event of its
        /// own on failure; errors are only logged, and after the first progress event the outcome
        /// is reported through the datasource's forwarded events.
        /// </summary>
        protected void ThreadAddTaskExport(TDatasourceSchedulerUpdateTask aSchedulerUpdateTask)
        {
            FireLogEvent(TLogLevelEnum.Debug, "ThreadAddTaskExport " + aSchedulerUpdateTask.UpdateReference);
            // Computed from the action as requested, before the hash-file check below may change
            // it: FullUpdate and FullUpdateWithPurge give true, Incremental and
            // IncrementalWithPurge give false, and an Incremental task turned into FullUpdate
            // further down still exports with false.
            bool lPurge = aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.FullUpdateWithPurge || aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.FullUpdate;
            TDatasourceConfiguration lDatasourceConfiguration = null;
            try
            {
                // Wrapped in try because the lookup throws when no configuration list has been
                // loaded; the error is logged and the configuration stays null.
                lDatasourceConfiguration = GetDatasourceConfiguration(aSchedulerUpdateTask.DatasourceType);
            }
            catch (Exception e)
            {
                FireLogEvent(TLogLevelEnum.Error, "ThreadAddTaskExport config.json lookup failed: " + e.Message);
            }
            // GetDllInstance returns null for a null configuration, so an unknown DatasourceType
            // or a failed lookup ends in the "Instance is null" log below.
            IDatasource lDatasource = GetDllInstance(lDatasourceConfiguration);
            if (lDatasource != null)
            {
                // Registered before any progress or purge work so the export can be cancelled and
                // listed by FillTasks while it runs.
                lock (mCurrentDatasourcesLock)
                {
                    mCurrentDatasources.Add(lDatasource);
                }
                try
                {
                    string lDeltaIntegrationHashFilePath = TDeltaManager.IntegrationHashFilePath(aSchedulerUpdateTask.IntegrationGuid);
                    // With no hash file for this integration, an incremental request is upgraded
                    // to the matching full action on the task object later passed to Export; other
                    // actions are left as they are.
                    if (!File.Exists(lDeltaIntegrationHashFilePath))
                    {
                        if (aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.Incremental)
                        {
                            aSchedulerUpdateTask.ActionId = TDatasourceSchedulerAction.FullUpdate;
                        }
                        else if (aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.IncrementalWithPurge)
                        {
                            aSchedulerUpdateTask.ActionId = TDatasourceSchedulerAction.FullUpdateWithPurge;
                        }
                    }

                    // Announces InitializeIntegration with zero inserts and no progress or total,
                    // using the task's ProgressUrl, before any purge or export work starts.
                    FireDatasourceProgressInfoEvent(aSchedulerUpdateTask.UpdateReference, aSchedulerUpdateTask.IntegrationGuid,
                        TDatasourceStatusEnum.InitializeIntegration, 0, null, null, aSchedulerUpdateTask.ProgressUrl);

                    // The configuration is non-null here because GetDllInstance returns null for a
                    // null configuration. Legacy exports purge here before Export, while other
                    // datasources raise purge through their own OnPurge event, which
                    // DatasourcePurgeEvent forwards.
                    if (lDatasourceConfiguration.Legacy)
                    {
                        if (lPurge)
                        {
                            // The entry exists only while the purge event's subscribers run
                            // synchronously, so FillTasks called from another thread during that
                            // time reports this integration.
                            CurrentPurgingDatasourcesAdd(aSchedulerUpdateTask.IntegrationGuid, aSchedulerUpdateTask.UpdateReference);
                            FireDatasourcePurgeEvent(aSchedulerUpdateTask.UpdateReference, aSchedulerUpdateTask.IntegrationGuid);
                            CurrentPurgingDatasourcesDelete(aSchedulerUpdateTask.IntegrationGuid, aSchedulerUpdateTask.UpdateReference);
                        }
                    }
                    // Export runs synchronously on this thread, and the instance stays registered,
                    // and so cancellable, until it returns or throws.
                    lDatasource.Export(aSchedulerUpdateTask, lPurge, lDatasourceConfiguration.PortionSize.GetValueOrDefault(cExportRequestSizeDefault));
                }
                catch (Exception e)
                {
                    // An exception ends the export with a log entry only; no failed event is
                    // raised here.
                    FireLogEvent(TLogLevelEnum.Error, "Export() failed: " + e.Message);
                }
                finally
                {
                    lock (mCurrentDatasourcesLock)
                    {
                        mCurrentDatasources.Remove(lDatasource);
                    }
                }
            }
            else
            {
                FireLogEvent(TLogLevelEnum.Error, "ThreadAddTaskExport Instance is null");
            }
        }

        /// <summary>
        /// Outbound events. Each is raised synchronously on whichever thread calls its Fire method,
        /// usually a task thread, so subscribers may be called concurrently from several running
        /// tasks.
        /// </summary>
        public event EventHandler<TGetDataResultEventArgs> OnGetDataResult;
        public event EventHandler<TGetInfoResultEventArgs> OnGetInfoResult;
        public event EventHandler<TDatasourceAddDataEventArgs> OnDatasourceAddData;
        public event EventHandler<TDatasourceCancelledEventArgs> OnDatasourceCancelled;
        public event EventHandler<TDatasourceCancellingEventArgs> OnDatasourceCancelling;
        public event EventHandler<TDatasourceCompletedEventArgs> OnDatasourceCompleted;
        public event EventHandler<TDatasourceDeleteDataEventArgs> OnDatasourceDeleteData;
        public event EventHandler<TDatasourceFailedEventArgs> OnDatasourceFailed;
        public event EventHandler<TDatasourceProgressInfoEventArgs> OnDatasourceProgressInfo;
        public event EventHandler<TDatasourceEventArgs> OnDatasourcePurge;
        public event EventHandler<TDatasourceStatusChangedEventArgs> OnDatasourceStatusChanged;
        public event EventHandler<TLogEventArgs> OnLog;
        /// <summary>
        /// Request-style events: the subscriber writes the token or tenant guid into the event
        /// args, and the Fire method returns that value.
        /// </summary>
        public event EventHandler<TGetSecurityTokenEventArgs> OnGetSecurityToken;
        public event EventHandler<TGetTenantGuidEventArgs> OnGetTenantGuid;

        /// <summary>
        /// Bound to each datasource, by direct += for legacy instances and by name through
        /// AddEventHandler otherwise. Each handler copies the fields it needs into fresh args
        /// raised from this manager, so subscribers see the manager as sender, not the datasource.
        /// </summary>
        protected void DatasourceAddDataEvent(object aSender, TDatasourceAddDataEventArgs aEventArgs) { FireDatasourceAddDataEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid, aEventArgs.BulkInsertFiles); }
        protected void DatasourceCancelledEvent(object aSender, TDatasourceCancelledEventArgs aEventArgs) { FireDatasourceCancelledEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid); }
        protected void DatasourceCompletedEvent(object aSender, TDatasourceCompletedEventArgs aEventArgs) { FireDatasourceCompletedEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid, aEventArgs.TotalCount); }
        protected void DatasourceDeleteDataEvent(object aSender, TDatasourceDeleteDataEventArgs aEventArgs) { FireDatasourceDeleteDataEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid, aEventArgs.Data); }
        protected void DatasourceFailedEvent(object aSender, TDatasourceFailedEventArgs aEventArgs) { FireDatasourceFailedEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid, aEventArgs.Error, aEventArgs.UserFriendlyMessage, aEventArgs.HelpInfo); }
        /// <summary>
        /// Resolves a local setting from HKEY_LOCAL_MACHINE, using a non-empty LegacyRegistryKey as
        /// the full subkey path and otherwise a per-integration subkey under the LocalSettings
        /// path. CreateSubKey opens the key writable and creates it when missing, so even reads
        /// need rights to create keys there.
        /// </summary>
        protected void DatasourceLocalSettingReadEvent(object aSender, TDatasourceLocalSettingEventArgs aEventArgs)
        {
            RegistryKey lRegistryKey;
            if (!string.IsNullOrEmpty(aEventArgs.LegacyRegistryKey))
            {
                lRegistryKey = Registry.LocalMachine.CreateSubKey(aEventArgs.LegacyRegistryKey);
            }
            else
            {
                lRegistryKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BravaLor\Datasources\LocalSettings\" + aEventArgs.IntegrationGuid);
            }
            // A missing value gives null from GetValue, and the null-conditional keeps Value null
            // instead of throwing; any other value is returned in its ToString form, so a DWORD of
            // 5 becomes "5".
            aEventArgs.Value = lRegistryKey.GetValue(aEventArgs.Identifier)?.ToString();
        }
        /// <summary>
        /// Chooses the key the same way as the read handler; SetValue stores Value under
        /// Identifier, with the registry type taken from the runtime type of Value.
        /// </summary>
        protected void DatasourceLocalSettingWriteEvent(object aSender, TDatasourceLocalSettingEventArgs aEventArgs)
        {
            RegistryKey key;
            if (!string.IsNullOrEmpty(aEventArgs.LegacyRegistryKey))
            {
                key = Registry.LocalMachine.CreateSubKey(aEventArgs.LegacyRegistryKey);
            }
            else
            {
                key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BravaLor\Datasources\LocalSettings\" + aEventArgs.IntegrationGuid);
            }

            key.SetValue(aEventArgs.Identifier, aEventArgs.Value);
        }
        /// <summary>
        /// Maps the level and prefixes the message; with Reference R1 and guid G1, the text becomes
        /// "[Datasource log - Reference=R1, IntegrationGuid=G1] text".
        /// </summary>
        protected void DatasourceLogEvent(object aSender, TDatasourceLogEventArgs aEventArgs) { FireLogEvent(DatasourceLogLevelToLogLevel(aEventArgs.Level), "[Datasource log - Reference=" + aEventArgs.Reference + ", IntegrationGuid=" + aEventArgs.IntegrationGuid + "] " + aEventArgs.Message); }
        protected void DatasourceProgressInfoEvent(object aSender, TDatasourceProgressInfoEventArgs aEventArgs) { FireDatasourceProgressInfoEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid, aEventArgs.Status, aEventArgs.InsertCount, aEventArgs.Progress, aEventArgs.TotalRecords, aEventArgs.ProgressUrl); }
        protected void DatasourcePurgeEvent(object aSender, TDatasourcePurgeEventArgs aEventArgs) { FireDatasourcePurgeEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid); }
        protected void DatasourceStatusChangedEvent(object aSender, TDatasourceStatusChangedEventArgs aEventArgs) { FireDatasourceStatusChangedEvent(aEventArgs.Reference, aEventArgs.IntegrationGuid, aEventArgs.Status); }

        /// <summary>
        /// Builds fresh args on each raise; the bulk insert file list is handed on as the same list
        /// reference, not copied.
        /// </summary>
        protected void FireDatasourceAddDataEvent(string aReference, string aIntegrationGuid, List<TDatasourceBulkInsertFileInfo> aBulkInsertFiles)
        {
            TDatasourceAddDataEventArgs lArgs = new TDatasourceAddDataEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid,
                BulkInsertFiles = aBulkInsertFiles
            };
            OnDatasourceAddData?.Invoke(this, lArgs);
        }
        protected void FireDatasourceCancelledEvent(string aReference, string aIntegrationGuid)
        {
            OnDatasourceCancelled?.Invoke(this, new TDatasourceCancelledEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid
            });
        }
        /// <summary>
        /// Raised only by CancelTask, while the list lock is held.
        /// </summary>
        protected void FireDatasourceCancellingEvent(string aReference, string aIntegrationGuid)
        {
            OnDatasourceCancelling?.Invoke(this, new TDatasourceCancellingEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid
            });
        }
        protected void FireDatasourceCompletedEvent(string aReference, string aIntegrationGuid, int aTotalCount)
        {
            OnDatasourceCompleted?.Invoke(this, new TDatasourceCompletedEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid,
                TotalCount = aTotalCount
            });
        }
        /// <summary>
        /// The set of data to delete is handed on as the same reference, so subscribers see any
        /// later changes the datasource makes to it.
        /// </summary>
        protected void FireDatasourceDeleteDataEvent(string aReference, string aIntegrationGuid, HashSet<string> aData)
        {
            OnDatasourceDeleteData?.Invoke(this, new TDatasourceDeleteDataEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid,
                Data = aData
            });
        }
        protected void FireDatasourceFailedEvent(string aReference, string aIntegrationGuid, string aError, string aUserFriendlyMessage, string aHelpInfo)
        {
            OnDatasourceFailed?.Invoke(this, new TDatasourceFailedEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid,
                Error = aError,
                UserFriendlyMessage = aUserFriendlyMessage,
                HelpInfo = aHelpInfo
            });
        }
        /// <summary>
        /// Carries either a result with a null or unset reason, or a null result with the failure
        /// text; subscribers tell the cases apart by the result being null.
        /// </summary>
        protected void FireDatasourceGetDataResultEvent(string aFerbRequestId, TDatasourceGetDataResult aGetDataResult, string aFailReason)
        {
            OnGetDataResult?.Invoke(this, new TGetDataResultEventArgs
            {
                FerbRequestId = aFerbRequestId,
                FailReason = aFailReason,
                GetDataResult = aGetDataResult
            });
        }
        protected void FireDatasourceGetInfoResultEvent(string aFerbRequestId, object aGetInfoResult, TErrorMessage aErrorMessage)
        {
            OnGetInfoResult?.Invoke(this, new TGetInfoResultEventArgs
            {
                FerbRequestId = aFerbRequestId,
                GetInfoResult = aGetInfoResult,
                ErrorMessage = aErrorMessage
            });
        }
        protected void FireDatasourceProgressInfoEvent(string aReference, string aIntegrationGuid, TDatasourceStatusEnum aStatus, int aInsertCount, int? aProgress, int? aTotalRecords, string aProgressUrl)
        {
            OnDatasourceProgressInfo?.Invoke(this, new TDatasourceProgressInfoEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid,
                Status = aStatus,
                InsertCount = aInsertCount,
                Progress = aProgress,
                TotalRecords = aTotalRecords,
                ProgressUrl = aProgressUrl
            });
        }
        protected void FireDatasourcePurgeEvent(string aReference, string aIntegrationGuid)
        {
            OnDatasourcePurge?.Invoke(this, new TDatasourceEventArgs()
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid
            });
        }
        protected void FireDatasourceStatusChangedEvent(string aReference, string aIntegrationGuid, TDatasourceStatusEnum aStatus)
        {
            OnDatasourceStatusChanged?.Invoke(this, new TDatasourceStatusChangedEventArgs
            {
                Reference = aReference,
                IntegrationGuid = aIntegrationGuid,
                Status = aStatus
            });
        }
        /// <summary>
        /// Returns an empty string when nobody subscribes. With several subscribers sharing one
        /// args object, the value set by the last one to run is returned.
        /// </summary>
        protected string FireGetSecurityTokenEvent()
        {
            if (OnGetSecurityToken != null)
            {
                TGetSecurityTokenEventArgs lEventArgs = new TGetSecurityTokenEventArgs
                {
                    SecurityToken = ""
                };
                OnGetSecurityToken.Invoke(this, lEventArgs);
                return lEventArgs.SecurityToken;
            }
            return "";
        }
        /// <summary>
        /// Same pattern as FireGetSecurityTokenEvent for the tenant guid, used when building legacy
        /// instances.
        /// </summary>
        protected string FireGetTenantGuidEvent()
        {
            if (OnGetTenantGuid != null)
            {
                TGetTenantGuidEventArgs lEventArgs = new TGetTenantGuidEventArgs
                {
                    TenantGuid = ""
                };
                OnGetTenantGuid.Invoke(this, lEventArgs);
                return lEventArgs.TenantGuid;
            }
            return "";
        }
        /// <summary>
        /// Single logging path for this class and for forwarded datasource logs; with no OnLog
        /// subscriber, messages are dropped.
        /// </summary>
        protected void FireLogEvent(TLogLevelEnum aLevel, string aMessage)
        {
            OnLog?.Invoke(this, new TLogEventArgs
            {
                Level = aLevel,
                Message = aMessage
            });
        }

        /// <summary>
        /// Reflection counterpart of event +=: builds a delegate of the event's handler type bound
        /// to the method named aProcedure on this instance, then calls the event's add accessor on
        /// the datasource. A null aEvent or a name matching no compatible method throws, and
        /// GetDllInstance catches that.
        /// </summary>
        private void AddEventHandler(IDatasource aDatasource, EventInfo aEvent, Type aType, string aProcedure)
        {
            Delegate lDelegate = Delegate.CreateDelegate(aType, this, aProcedure);
            MethodInfo lMethodInfo = aEvent.GetAddMethod();
            Object[] lAddListenerArgs = { lDelegate };
            lMethodInfo.Invoke(aDatasource, lAddListenerArgs);
        }
    }
}
