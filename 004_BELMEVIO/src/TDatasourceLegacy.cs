/*
 * Wraps a legacy datasource assembly that is loaded at runtime so that it can be driven through
 * the newer IDatasource interface. The constructor loads the configured class from a Legacy
 * subfolder and binds its events to the Legacy*Event handlers here by reflection. Export turns a
 * scheduler task into a legacy request and runs it synchronously; while it runs, the NextData
 * handler converts each row into phone-number records, filters them through a delta manager and
 * buffers them into bulk insert files in a temporary folder. When the legacy call returns, the
 * completed, cancelled and failed flags set by the handlers decide which add, delete and completed
 * events reach the host. GetData and GetInfo forward to the legacy instance and convert what it
 * returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using BravaLor.Datasource2;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.GeneralLib;
using System.Security.Cryptography;

namespace BELMEVIO
{
    /// <summary>
    /// This class provide backward compativility for old integrations
    /// by wrapping an old datasource @DLL, and at runtime handle calls to the Datasource2.IDatasource interface
    /// by BELMEVIO
    /// </summary>
    public class TDatasourceLegacy : BravaLor.Datasource2.IDatasource
    {
        #region Private definitions
        /// <summary>
        /// Copied into every export request as TenantGuid.
        /// </summary>
        private string mTenantGuid = "";
        /// <summary>
        /// Full class name from the configuration; LegacyLogEvent also compares it to choose how
        /// Debug messages are mapped.
        /// </summary>
        private string mClass = "";
        /// <summary>
        /// Only stored and returned through SecurityToken; nothing else in this class reads it.
        /// </summary>
        private string mSecurityToken = "";
        /// <summary>
        /// Set only when Export rejects a task because of its action.
        /// </summary>
        private string mFailReason = "";

        /* Update status info */
        private string mReference = "";
        /// <summary>
        /// Stamped, together with mReference, onto every event raised to the host. Export sets both
        /// of them, while GetData sets only mReference.
        /// </summary>
        private string mIntegrationGuid = "";
        /// <summary>
        /// Becomes true once Export accepts a task and is never reset in this class.
        /// </summary>
        private bool mUpdating = false;

        /* uppgift status info */
        private string mProgressUrl = "";

        /* Interface for the loaded legacy datasource */
        private BravaLor.Datasources.RUS2015.Interface.IDatasource mInstance;

        /* Datasource fields */
        private List<TDatasourceField> mDatasourceFields = new List<TDatasourceField>();

        /* Phone number delta management */
        private TDeltaManager mDeltaManager;
        /// <summary>
        /// A single SHA-256 instance, reused by HashString and by LegacyNextDataEvent to derive
        /// record ids.
        /// </summary>
        private readonly SHA256 mHashAlgorithm = SHA256.Create();
        /// <summary>
        /// Rebuilt on each Export from the task's country and area code and used to convert raw
        /// phone numbers to international format.
        /// </summary>
        private NumberWizard mNumberWizard;
        /// <summary>
        /// Records not yet written to a file. It is flushed when it reaches
        /// PhoneNumberRecordFileSize and once more when the legacy export completes.
        /// </summary>
        private HashSet<TBulkInsertRecord> mPhoneNumberRecords = new HashSet<TBulkInsertRecord>();
        /// <summary>
        /// Files written during the current export, each with its record count. They are handed to
        /// OnAddData and summed for the completed total; the files exist only until Export deletes
        /// mTempFolderPath.
        /// </summary>
        private List<TDatasourceBulkInsertFileInfo> mPhoneNumberRecordFiles = new List<TDatasourceBulkInsertFileInfo>();
        /// <summary>
        /// A folder under the system temp path that is unique to each export run; the bulk insert
        /// files of that run are written into it.
        /// </summary>
        private string mTempFolderPath;
        #endregion

        #region Private methods

        /// <summary>
        /// Returns true at the first field whose Identifier differs from its FieldLabel, and false
        /// for an empty list. LegacyNextDataEvent calls it once per batch so that it can skip the
        /// renaming pass.
        /// </summary>
        protected bool FieldLabelsDifferentFromFieldIdentifiers()
        {
            foreach (TDatasourceField field in mDatasourceFields)
            {
                if (field.Identifier != field.FieldLabel) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes of aInput as lowercase hex, so the result is
        /// always 64 characters long (32 bytes, two characters each).
        /// </summary>
        protected string HashString(string aInput)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(aInput);
            byte[] hash = mHashAlgorithm.ComputeHash(bytes);
            StringBuilder sb = new StringBuilder(hash.Length * 2);

            foreach (byte b in hash)
            {
                // The x2 format pads every byte to two digits, so 0x0A becomes "0a" and not "a",
                // which keeps the length fixed.
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts legacy rows into string arrays that line up with aDatasourceFields: one entry
        /// per field, in field order. A field that is missing, null or empty becomes "", so column
        /// positions never shift.
        /// </summary>
        protected List<string[]> LegacyDatasourceRowsToDatasourceRows(IEnumerable<dynamic> aLegacyDatasourceRows, List<TDatasourceField> aDatasourceFields)
        {
            List<string[]> result = new List<string[]>();

            foreach (var item in aLegacyDatasourceRows)
            {
                // Convert fields to a JSON object
                JObject json = JObject.FromObject(item);

                if (json != null)
                {
                    List<string> values = new List<string>();

                    foreach (TDatasourceField field in aDatasourceFields)
                    {
                        // The cast to string goes through the JSON token, so a non-string value is
                        // converted to its text; a list or object (e.g. Highrise's PhoneNumbers) to its JSON.
                        JToken token = json[field.Identifier];
                        // A missing token casts to a null string, which becomes "" below. A scalar
                        // becomes its text, e.g. 42 gives "42"; an array such as [1,2] is written
                        // compactly as "[1,2]".
                        string value = token == null || token is JValue ? (string) token : token.ToString(Formatting.None);

                        // Both branches add exactly one entry, so every array has the same length
                        // as the field list.
                        if (!string.IsNullOrEmpty(value))
                        {
                            values.Add(value);
                        }
                        else
                        {
                            values.Add("");
                        }
                    }

                    result.Add(values.ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// The number of records per bulk insert file, virtual so that a subclass can change it.
        /// The buffer is checked for equality after each add, so a value below 1 never matches and
        /// every record goes into the single file written at completion.
        /// </summary>
        protected virtual int PhoneNumberRecordFileSize()
        {
            return 50000;
        }

        #region Event handlers for legacy datasources

        /// <summary>
        /// Sets mCancelled, which Export reads after the legacy call returns, and forwards
        /// OnCancelled to the host at once.
        /// </summary>
        protected void LegacyCancelledEvent(object aSender, DatasourceCancelledEventArgs aEventArgs)
        {
            mCancelled = true;

            FireCancelledEvent();
        }

        /// <summary>
        /// Writes the leftover records (fewer than one full file) as a last file and sets
        /// mCompleted. It does not raise OnCompleted itself: Export does that after the delta
        /// processing, and only if this flag is set.
        /// </summary>
        protected void LegacyCompletedEvent(object aSender, DatasourceCompletedEventArgs aEventArgs)
        {
            // We might have a nonfull non save file to save to disk
            if (mPhoneNumberRecords.Count > 0)
            {
                string fileName = TDatasourceSupport.SaveBulkInsertFile(mPhoneNumberRecords, mTempFolderPath);

                // A file is recorded only when SaveBulkInsertFile returns a non-empty name; the
                // buffer is cleared in both cases.
                if (fileName != "")
                {
                    mPhoneNumberRecordFiles.Add(new TDatasourceBulkInsertFileInfo
                    {
                        FileName = fileName,
                        Records = mPhoneNumberRecords.Count
                    });
                }

                mPhoneNumberRecords.Clear();
            }
            
            mCompleted = true;
        }

        /// <summary>
        /// Sets mFailed, which stops Export from publishing data or completing, and passes the
        /// legacy error text to OnFailed.
        /// </summary>
        protected void LegacyFailedEvent(object aSender, DatasourceFailedEventArgs aEventArgs)
        {
            mFailed = true;

            FireFailedEvent(aEventArgs.Error);
        }

        /// <summary>
        /// Iteration statistics from the legacy datasource are accepted and discarded.
        /// </summary>
        protected void LegacyIterationStatisticsEvent(object aSender, DatasourceIterationStatisticsEventArgs aEventArgs)
        {

        }

        /// <summary>
        /// Debug becomes Info for the ADO class and Trace for every other class. All other levels
        /// are cast by their numeric value, so a legacy level with value n maps to the
        /// TDatasourceLogLevelEnum member with value n.
        /// </summary>
        protected void LegacyLogEvent(object aSender, DatasourceLogEventArgs aEventArgs)
        {
            if (aEventArgs.Level == DatasourceLogLevel.Debug)
            {
                // Convert Debug to Info for ADO datasource, otherwise to Trace
                if (mClass == "BravaLor.Datasources.ADO.RUS2015.ADODatasource") FireLogEvent(TDatasourceLogLevelEnum.Info, aEventArgs.Message);
                else FireLogEvent(TDatasourceLogLevelEnum.Trace, aEventArgs.Message);
            }
            else
            {
                FireLogEvent((TDatasourceLogLevelEnum)aEventArgs.Level, aEventArgs.Message);
            }
        }

        /// <summary>
        /// Handles each batch of legacy rows. For each row it normalizes every phone-number field,
        /// builds one record per distinct number (with the row's JSON as Info and a 64-bit id from
        /// a hash), lets the delta manager replace the batch, and adds what remains to the buffer,
        /// writing a file whenever the buffer fills.
        /// </summary>
        protected void LegacyNextDataEvent(object aSender, DatasourceNextDataEventArgs aEventArgs)
        {
            // Determine if we need to map field labels to identifiers
            bool fieldLabelsDiffersFromIdentifiers = FieldLabelsDifferentFromFieldIdentifiers();

            // Collects the records of every row in this batch, so the delta manager sees the whole
            // batch at once.
            HashSet<TBulkInsertRecord> ferbDatasourceRows = new HashSet<TBulkInsertRecord>();

            foreach (var item in aEventArgs.Data)
            {
                // Convert fields to a JSON object
                JObject json = JObject.FromObject(item);

                if (json != null)
                {
                    // A set, so a row that holds the same number in two fields yields only one
                    // record.
                    HashSet<string> internationalPhoneNumbers = new HashSet<string>();

                    // Get phone numbers
                    foreach (TDatasourceField field in mDatasourceFields)
                    {
                        if (field.FieldType == TDatasourceFieldTypeEnum.PhoneNumber)
                        {
                            // A missing field gives null and is skipped; a numeric token is cast
                            // to its text.
                            string phoneNumber = (string) json[field.Identifier];

                            if (!string.IsNullOrEmpty(phoneNumber))
                            {
                                // Any conversion error is swallowed, so one bad number only leaves
                                // that number out and the rest of the row and batch go on.
                                try
                                {
                                    string internationalPhoneNumber = mNumberWizard.InternationalFormat(phoneNumber);

                                    // Empty results and results longer than 25 characters are both
                                    // left out.
                                    if (!string.IsNullOrEmpty(internationalPhoneNumber) && internationalPhoneNumber.Length <= 25)
                                    {
                                        internationalPhoneNumbers.Add(internationalPhoneNumber);
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                    }

                    // A row without any usable number produces no records at all.
                    if (internationalPhoneNumbers.Count > 0)
                    {
                        // Serialized once per row and shared as Info by every number of that row.
                        string json2 = Newtonsoft.Json.JsonConvert.SerializeObject(json);

                        // We need to respond to FieldLabel
                        if (fieldLabelsDiffersFromIdentifiers)
                        {
                            // Replace field identifiers with field labels in JSON string
                            foreach (TDatasourceField field in mDatasourceFields)
                            {
                                if (field.Identifier != field.FieldLabel)
                                {
                                    // Matches the quoted identifier followed by a colon, the form
                                    // a property key takes in the serialized text, and replaces it
                                    // with the label.
                                    json2 = json2.Replace("\"" + field.Identifier + "\":", "\"" + field.FieldLabel + "\":");
                                }
                            }
                        }

                        foreach (string internationalNumber in internationalPhoneNumbers)
                        {
                            // The hash covers the number and the row JSON, so one row gives a
                            // different id for each of its numbers, while the same number and
                            // content give the same id again on a later run.
                            byte[] bytes = Encoding.UTF8.GetBytes(internationalNumber + json2);
                            byte[] hash = mHashAlgorithm.ComputeHash(bytes);

                            // The first eight bytes of the hash, in the machine's byte order, form
                            // the signed 64-bit id.
                            long ferbId = BitConverter.ToInt64(hash, 0);

                            ferbDatasourceRows.Add(new TBulkInsertRecord
                            {
                                RusId = ferbId,
                                Number = internationalNumber,
                                Info = json2
                            });
                        }                          
                    }
                }
            }

            // From here on the batch is whatever set the delta manager returns for it.
            ferbDatasourceRows = mDeltaManager.NextData(ferbDatasourceRows);

            if (ferbDatasourceRows.Count > 0)
            {
                if (mPhoneNumberRecords != null && mPhoneNumberRecordFiles != null)
                {
                    foreach (TBulkInsertRecord item in ferbDatasourceRows)
                    {
                        mPhoneNumberRecords.Add(item);

                        // Make sure to flush to disk when we pass hardcoded records count
                        if (mPhoneNumberRecords.Count == PhoneNumberRecordFileSize())
                        {
                            // Writes a full buffer as one file and records it with its count. For
                            // example, with a size of 50000 and 120000 new distinct records, two
                            // files are written here and 20000 records are left for
                            // LegacyCompletedEvent.
                            string fileName = TDatasourceSupport.SaveBulkInsertFile(mPhoneNumberRecords, mTempFolderPath);

                            if (fileName != "")
                            {
                                mPhoneNumberRecordFiles.Add(new TDatasourceBulkInsertFileInfo
                                {
                                    FileName = fileName,
                                    Records = mPhoneNumberRecords.Count
                                });
                            }

                            mPhoneNumberRecords.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plain progress events are ignored; progress reaches the host only through
        /// LegacyProgressInfoEvent.
        /// </summary>
        protected void LegacyProgressEvent(object aSender, DatasourceProgressEventArgs aEventArgs)
        {
            // Do nothing
        }

        /// <summary>
        /// When the legacy export task ends by itself and not by calling Cancel, this event is fired twice.
        /// Firstime it is fired with TDatasourceStatusEnum = Export, and then it is fired correctly with Cancelling
        /// </summary>
        protected void LegacyProgressInfoEvent(object aSender, DatasourceProgressInfoEventArgs aEventArgs)
        {
            // Mapping Cancelling to Export gives both firings the same state, so the second one
            // does not count as a change.
            if (aEventArgs.Status == DatasourceStatus.Cancelling) aEventArgs.Status = DatasourceStatus.Export;

            // A new state is always forwarded. The same state is forwarded only when Progress is
            // set and positive, so repeated null or zero progress is suppressed.
            if ((int)mCurrentState != (int)aEventArgs.Status)
            {
                mCurrentState = (TDatasourceStatusEnum)aEventArgs.Status;

                // InsertCount is always 0 from this handler.
                FireProgressInfoEvent(mCurrentState, 0, aEventArgs.Progress, aEventArgs.TotalRecords);
            }
            else if (aEventArgs.Progress != null && aEventArgs.Progress > 0)
            {
                FireProgressInfoEvent(mCurrentState, 0, aEventArgs.Progress, aEventArgs.TotalRecords);
            }
        }

        /// <summary>
        /// Shares mCurrentState with LegacyProgressInfoEvent. Whichever of the two sees a new state
        /// first records it, so a state first reported through progress info does not raise
        /// OnStatusChanged here as well.
        /// </summary>
        protected void LegacyStatusChangedEvent(object aSender, DatasourceStatusChangedEventArgs aEventArgs)
        {
            // Map this status to previous value
            if (aEventArgs.Status == DatasourceStatus.Cancelling) aEventArgs.Status = DatasourceStatus.Export;

            // If valid event
            if ((int)mCurrentState != (int)aEventArgs.Status)
            {
                mCurrentState = (TDatasourceStatusEnum)aEventArgs.Status;

                FireStatusChangedEvent((TDatasourceStatusEnum)aEventArgs.Status);
            }
        }
        #endregion
        #region IDatasource events

        /// <summary>
        /// Like the other Fire methods, it raises the event only when there are subscribers and
        /// stamps it with the current mReference and mIntegrationGuid.
        /// </summary>
        protected void FireAddDataEvent(List<TDatasourceBulkInsertFileInfo> aBulkInsertFiles)
        {
            if (OnAddData != null)
            {
                OnAddData(this, new TDatasourceAddDataEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    BulkInsertFiles = aBulkInsertFiles
                });
            }
        }

        /// <summary>
        /// May run twice in one export: once from LegacyCancelledEvent and again from Export after
        /// the legacy call returns.
        /// </summary>
        protected void FireCancelledEvent()
        {
            if (OnCancelled != null)
            {
                OnCancelled(this, new TDatasourceCancelledEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid
                });
            }
        }

        /// <summary>
        /// aTotalCount is the sum of the records in the written files, computed by Export.
        /// </summary>
        protected void FireCompletedEvent(int aTotalCount)
        {
            if (OnCompleted != null)
            {
                OnCompleted(this, new TDatasourceCompletedEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    TotalCount = aTotalCount
                });
            }
        }

        /// <summary>
        /// aData holds the hashes from the delta manager that are to be deleted on the host side.
        /// </summary>
        protected void FireDeleteDataEvent(HashSet<string> aData)
        {
            if (OnDeleteData != null)
            {
                OnDeleteData(this, new TDatasourceDeleteDataEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    Data = aData
                });
            }
        }

        /// <summary>
        /// The user-friendly message and the help text are always sent empty.
        /// </summary>
        protected void FireFailedEvent(string aError)
        {
            if (OnFailed != null)
            {
                OnFailed(this, new TDatasourceFailedEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    Error = aError,
                    UserFriendlyMessage = "",
                    HelpInfo = ""
                });
            }
        }

        /// <summary>
        /// Local settings are not bridged by this wrapper: a read always yields "".
        /// </summary>
        protected string FireLocalSettingReadEvent(string aIdentifier, string aLegacyRegistryKey)
        {
            return "";
        }

        /// <summary>
        /// A write is accepted and ignored.
        /// </summary>
        protected void FireLocalSettingWriteEvent(string aIdentifier, string aValue, string aLegacyRegistryKey)
        {

        }

        /// <summary>
        /// Called by LegacyLogEvent after it has mapped the level, and by Export for its own
        /// warnings and errors.
        /// </summary>
        protected void FireLogEvent(TDatasourceLogLevelEnum aLevel, string aMessage)
        {
            if (OnLog != null)
            {
                OnLog(this, new TDatasourceLogEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    Level = aLevel,
                    Message = aMessage
                });
            }
        }

        /// <summary>
        /// ProgressUrl comes from the task given to the latest Export.
        /// </summary>
        protected void FireProgressInfoEvent(TDatasourceStatusEnum aStatus, int aInsertCount, int? aProgress, int? aTotalRecords)
        {
            if (OnProgressInfo != null)
            {
                OnProgressInfo(this, new TDatasourceProgressInfoEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    Status = aStatus,
                    InsertCount = aInsertCount,
                    Progress = aProgress,
                    TotalRecords = aTotalRecords,
                    ProgressUrl = mProgressUrl
                });
            }
        }

        /// <summary>
        /// Raised only by LegacyStatusChangedEvent after a real change of mCurrentState.
        /// </summary>
        protected void FireStatusChangedEvent(TDatasourceStatusEnum aStatus)
        {
            if (OnStatusChanged != null)
            {
                OnStatusChanged(this, new TDatasourceStatusChangedEventArgs
                {
                    Reference = mReference,
                    IntegrationGuid = mIntegrationGuid,
                    Status = aStatus
                });
            }
        }

        #endregion
        #endregion

        #region Public methods

        /// <summary>
        /// Requires a configuration with Legacy set to true; a null or non-legacy configuration
        /// throws right away. Every failure inside the try, including the two throws written in it,
        /// is rethrown as one Exception whose message lists file, class and original message,
        /// without the original attached as inner exception.
        /// </summary>
        public TDatasourceLegacy(TDatasourceConfiguration DatasourceConfiguration, string aTenantGuid, string aBaseDatasourceFolder)
        {
            mTenantGuid = aTenantGuid;
            mClass = DatasourceConfiguration != null ? DatasourceConfiguration.Class : "";

            mInstance = null;

            if (DatasourceConfiguration != null && DatasourceConfiguration.Legacy == true)
            {
                try
                {
                    // The file is expected at aBaseDatasourceFolder, then Legacy, then
                    // RelativeFilePath, joined with a literal backslash.
                    string path = Path.Combine(aBaseDatasourceFolder, @"Legacy" + @"\" + DatasourceConfiguration.RelativeFilePath);

                    if (File.Exists(path))
                    {
                        // Load assembly and return instance...
                        Assembly assembly = Assembly.LoadFile(path);

                        // With throwOnError set to true, a missing class throws here, and the
                        // catch below wraps that exception.
                        Type aType = assembly.GetType(DatasourceConfiguration.Class, true);

                        if (aType != null)
                        {
                            mInstance = assembly.CreateInstance(DatasourceConfiguration.Class) as BravaLor.Datasources.RUS2015.Interface.IDatasource;

                            // Associate events
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnCancelled"), typeof(EventHandler<DatasourceCancelledEventArgs>), "LegacyCancelledEvent");
                            // Each handler name must be the name of a method of this class whose
                            // signature matches the given event handler type, because the delegate
                            // is bound by name.
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnCompleted"), typeof(EventHandler<DatasourceCompletedEventArgs>), "LegacyCompletedEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnFailed"), typeof(EventHandler<DatasourceFailedEventArgs>), "LegacyFailedEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnIterationStatistics"), typeof(EventHandler<DatasourceIterationStatisticsEventArgs>), "LegacyIterationStatisticsEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnLog"), typeof(EventHandler<DatasourceLogEventArgs>), "LegacyLogEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnNextData"), typeof(EventHandler<DatasourceNextDataEventArgs>), "LegacyNextDataEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnProgress"), typeof(EventHandler<DatasourceProgressEventArgs>), "LegacyProgressEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnProgressInfo"), typeof(EventHandler<DatasourceProgressInfoEventArgs>), "LegacyProgressInfoEvent");
                            AddDatasourceEvent(mInstance, aType.GetEvent("OnStatusChanged"), typeof(EventHandler<DatasourceStatusChangedEventArgs>), "LegacyStatusChangedEvent");

                            // It is legacy purge so do not expect it to be in use
                            // So skiping the events OnLocalSettingRead, OnLocalSettingWrite, OnInvalidAuthorization and OnPurge
                        }
                        else
                        {
                            throw new Exception("Unable to determine legacy datasource Classname");
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to locate legacy datasource file at " + path);
                    }
                }
                catch (Exception onException)
                {
                    throw new Exception(string.Format("Exception when loading legacy datasource. File={0}, Class={1}, Exception={2}",
                        DatasourceConfiguration.RelativeFilePath, DatasourceConfiguration.Class, onException.Message));
                }
            }
            else
            {
                // Also reached when DatasourceConfiguration is null.
                throw new Exception("Legacy datasource does not exist");
            } 
        }

        #region Implementation of IDatasource

        public string SecurityToken
        {
            get { return mSecurityToken; }
            // Stored only; it is not passed on to the legacy instance.
            set { mSecurityToken = value; }
        }

        public event EventHandler<TDatasourceAddDataEventArgs> OnAddData;
        public event EventHandler<TDatasourceCancelledEventArgs> OnCancelled;
        public event EventHandler<TDatasourceCompletedEventArgs> OnCompleted;
        public event EventHandler<TDatasourceDeleteDataEventArgs> OnDeleteData;
        /// <summary>
        /// The local setting, authorization and purge events are never raised by this class, since
        /// the matching legacy events are not bound.
        /// </summary>
        public event EventHandler<TDatasourceLocalSettingEventArgs> OnLocalSettingRead;
        public event EventHandler<TDatasourceLocalSettingEventArgs> OnLocalSettingWrite;
        public event EventHandler<TDatasourceInvalidAuthorizationEventArgs> OnInvalidAuthorization;
        public event EventHandler<TDatasourceFailedEventArgs> OnFailed;
        public event EventHandler<TDatasourceLogEventArgs> OnLog;
        public event EventHandler<TDatasourceProgressInfoEventArgs> OnProgressInfo;
        public event EventHandler<TDatasourcePurgeEventArgs> OnPurge;
        public event EventHandler<TDatasourceStatusChangedEventArgs> OnStatusChanged;

        /// <summary>
        /// Sets mCancelled before forwarding the call, so that when the legacy Export returns,
        /// Export skips the data upload, the deletes and the completion.
        /// </summary>
        public virtual void Cancel()
        {
            mCancelled = true;
            mInstance.Cancel();
        }

        /// <summary>
        /// Runs one legacy export synchronously, and the legacy instance calls back into the
        /// handlers above while mInstance.Export blocks. Only full, delta, rename and delete tasks
        /// are accepted; any other action fires OnFailed and returns without changing reference or
        /// state. aFullImport is not read here, because the full flag is derived from the action.
        /// </summary>
        public virtual void Export(TDatasourceSchedulerUpdateTask aSchedulerUpdateTask,
            bool aFullImport, int aPortionSize = 10000)
        {
            if (mInstance != null)
            {
                if (aSchedulerUpdateTask.ActionId != TDatasourceSchedulerAction.UpdateFull &&
                    aSchedulerUpdateTask.ActionId != TDatasourceSchedulerAction.UpdateDelta &&
                    aSchedulerUpdateTask.ActionId != TDatasourceSchedulerAction.RenameIntegration &&
                    aSchedulerUpdateTask.ActionId != TDatasourceSchedulerAction.DeleteIntegration)
                {
                    mFailReason = "invalid update task";

                    FireFailedEvent(mFailReason);
                }
                else
                {
                    // Set before anything is raised, so every event of this run carries the
                    // reference and integration of this task.
                    mReference = aSchedulerUpdateTask.UpdateReference;
                    mIntegrationGuid = aSchedulerUpdateTask.IntegrationGuid;
                    mUpdating = true;
                    mProgressUrl = aSchedulerUpdateTask.ProgressUrl;

                    // Add datasource fields
                    mDatasourceFields = JsonConvert.DeserializeObject<List<TDatasourceField>>(aSchedulerUpdateTask.DatasourceFields);

                    // Delta management
                    mDeltaManager = new TDeltaManager(TDeltaManager.IntegrationHashFilePath(mIntegrationGuid), aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.UpdateFull ||
                        aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.RenameIntegration);

                    // Number interpretation and delta
                    var datasourceNumberSettings = JsonConvert.DeserializeObject<TDatasourceNumberSettings>(aSchedulerUpdateTask.NumberSettings);

                    // The number settings must deserialize to an object; the number wizard is
                    // built from them before any rows arrive.
                    mNumberWizard = new NumberWizard(datasourceNumberSettings.CountryCode, datasourceNumberSettings.AreaCode);

                    // FullImport is true for UpdateFull and RenameIntegration, the same condition
                    // that is passed to the delta manager. The field JSON is deserialized twice:
                    // into TDatasourceField for local use and into the legacy DatasourceField for
                    // the request.
                    DatasourceExportRequest aRequest = new DatasourceExportRequest
                    {
                        TenantGuid = mTenantGuid,
                        IntegrationGuid = mIntegrationGuid,
                        FullImport = aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.UpdateFull || aSchedulerUpdateTask.ActionId == TDatasourceSchedulerAction.RenameIntegration,
                        Fields = JsonConvert.DeserializeObject<IEnumerable<DatasourceField>>(aSchedulerUpdateTask.DatasourceFields),
                        RequestSize = aPortionSize,
                        JsonDatasourceSettings = aSchedulerUpdateTask.DatasourceSettings,
                        Reference = mReference
                    };

                    // A new GUID makes the folder unique, so runs never share bulk insert files.
                    mTempFolderPath = Path.Combine(Path.GetTempPath(), string.Format("upload-{0}", Guid.NewGuid()));
                    Directory.CreateDirectory(mTempFolderPath);

                    // Resets the flags and buffers so that nothing from an earlier run on the same
                    // instance leaks into this one.
                    mCompleted = false;
                    mCancelled = false;
                    mFailed = false;
                    mPhoneNumberRecords = new HashSet<TBulkInsertRecord>();
                    mPhoneNumberRecordFiles = new List<TDatasourceBulkInsertFileInfo>();

                    try
                    {
                        mInstance.Export(aRequest);

                        // mCompleted must have been set by LegacyCompletedEvent during the call.
                        // If the legacy export returns without completing, or after a failure,
                        // nothing more is sent from here.
                        if (mCompleted == true && mFailed == false)
                        {
                            // Group records by filesize, but at most 50k records in each file  
                            // Notify about data upload
                            if (mPhoneNumberRecordFiles.Count > 0 && mCancelled == false)
                            {
                                // Notify host application of bulk insert
                                FireAddDataEvent(mPhoneNumberRecordFiles);
                            }

                            // The host cancels when it could not upload the data (as in TDatasourceBase): no deletes, the delta state is not kept
                            if (mCancelled)
                            {
                                // Returns before the deletes and before Commit, so the delta state
                                // of this run is not saved.
                                FireCancelledEvent();
                                return;
                            }

                            // If we had delta and there are missing entries in the file we are deleting those records
                            HashSet<string> deleteIntegrationHashes = mDeltaManager.DeleteIntegrationHashes;
                            // Delete notifications go out only when the delta manager reports at
                            // least one hash.
                            if (deleteIntegrationHashes.Count > 0)
                            {
                                // Notify delete info
                                FireDeleteDataEvent(mDeltaManager.DeleteIntegrationHashes);
                            }

                            // Save ferb hashes so that they can subsequently be used as "Old ferb hashes"
                            mDeltaManager.Commit();

                            // Sums the counts of the written files; for example, files of 50000
                            // and 20000 records give 70000.
                            int totalCount = 0;

                            foreach (TDatasourceBulkInsertFileInfo fileInfo in mPhoneNumberRecordFiles)
                            {
                                totalCount += fileInfo.Records;
                            }

                            FireCompletedEvent(totalCount);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Rethrow the first inner exception. Export failed means there is no point in rethrowing the exceptions generated from it
                        FireFailedEvent(exception.Message);
                        // OnFailed receives the outer message, while the caller gets the inner
                        // exception when there is one.
                        throw exception.InnerException ?? exception;
                    }
                    finally
                    {
                        try
                        {
                            // Runs on every path, including the early return after a cancel, so
                            // the file names in mPhoneNumberRecordFiles are no longer valid once
                            // Export returns.
                            if (Directory.Exists(mTempFolderPath))
                            {
                                Directory.Delete(mTempFolderPath, true);
                            }
                        }
                        catch (Exception anException)
                        {
                            // A failed cleanup is only logged, so it cannot replace the outcome of
                            // the export.
                            FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to delete mTempFolderPath: E=" + anException.Message);
                        }
                    }
                }
            }
            else
            {
                // Only a log entry is written here; OnFailed is not raised.
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Legacy Export() failed. mInstance is null");
            }
        }

        /// <summary>
        /// Preview request: no fields are sent, and both RequestSize and Size take the caller's
        /// RequestSize. The field list comes back from the legacy result and decides the columns of
        /// the converted rows.
        /// </summary>
        public TDatasourceGetDataResult GetData(TDatasourceDataPreviewRequest aRequest)
        {
            if (mInstance != null)
            {
                try
                {
                    // Only the reference is updated here; mIntegrationGuid keeps whatever value
                    // the last Export set.
                    mReference = aRequest.Reference;

                    DatasourceGetDataRequest request = new DatasourceGetDataRequest
                    {
                        JsonDatasourceSettings = aRequest.JsonDatasourceSettings,
                        Reference = aRequest.Reference,
                        Fields = null,
                        RequestSize = aRequest.RequestSize,
                        Size = aRequest.RequestSize
                    };

                    var result = mInstance.GetData(request);

                    // result.Data is converted with this same field list, so each row array
                    // follows its order.
                    List<TDatasourceField> datasourceFields = JsonConvert.DeserializeObject<List<TDatasourceField>>(result.JsonDatasourceFields);

                    // Convert to new datasource rows format
                    return new TDatasourceGetDataResult
                    {
                        DatasourceSettings = JsonConvert.DeserializeObject(result.JsonDatasourceSettings),
                        DatasourceFields = datasourceFields,
                        DatasourceRows = LegacyDatasourceRowsToDatasourceRows(result.Data, datasourceFields),
                        TotalRecords = result.TotalRecords
                    };
                }
                catch (DatasourceException anException)
                {
                    // Rethrow the first inner exception. GetData failed means there is no point in rethrowing the exceptions generated from it
                    throw anException.InnerException ?? anException;
                }
            }
            else
            {
                // Callers get null instead of an exception when there is no legacy instance.
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Legacy GetData() failed. mInstance is null");
                return null;
            }
        }

        /// <summary>
        /// Passes the request JSON through unchanged. Only DatasourceException is unwrapped; any
        /// other exception propagates as it is.
        /// </summary>
        public dynamic GetInfo(string aJsonDatasourceGetInfoRequest)
        {
            if (mInstance != null)
            {
                try
                {
                    return mInstance.GetInfo(aJsonDatasourceGetInfoRequest);
                }
                catch (DatasourceException anException)
                {
                    // Rethrow the first inner exception. GetInfo failed means there is no point in rethrowing the exceptions generated from it
                    throw anException.InnerException ?? anException;
                }
            }
            else
            {
                // As in GetData, callers get null instead of an exception when there is no legacy
                // instance.
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Legacy GetInfo() failed. mInstance is null");
                return null;
            }
        }

        public string IntegrationGuid
        {
            get { return mIntegrationGuid; }
        }

        public string Reference
        {
            get { return mReference; }
        }

        /// <summary>
        /// True after the first accepted Export and stays true afterwards.
        /// </summary>
        public bool Updating
        {
            get { return mUpdating; }
        }

        #endregion

        #region Private helpers
        /// <summary>
        /// Perform Add Event handler to instance
        /// </summary>
        private void AddDatasourceEvent(BravaLor.Datasources.RUS2015.Interface.IDatasource aDatasource, EventInfo aEvent, Type aType, string aProcedure)
        {
            // Binds the named method of this instance to the given delegate type; a name or
            // signature that does not fit makes this throw.
            var handler = Delegate.CreateDelegate(aType, this, aProcedure);
            // Calls the event's add accessor on the legacy object through reflection, which is the
            // same as subscribing with +=.
            aEvent.GetAddMethod().Invoke(aDatasource, new[] { handler });
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// These flags are reset at the start of each export run on this instance.
        /// </summary>
        private bool mCompleted = false;
        /// <summary>
        /// Set by Cancel or LegacyCancelledEvent, and read by Export after the legacy call.
        /// </summary>
        private bool mCancelled = false;
        /// <summary>
        /// Set by LegacyFailedEvent; it stops Export from publishing data or completing.
        /// </summary>
        private bool mFailed = false;
        /// <summary>
        /// Starts as Unknown and is shared by both status handlers. It is not reset per export, so
        /// a run whose first state equals the last state of the previous run does not report that
        /// state.
        /// </summary>
        private TDatasourceStatusEnum mCurrentState = TDatasourceStatusEnum.Unknown;
        #endregion
    }
}
