using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasources.RUS2015
{
    /// <summary>
    /// Base of the legacy plug-ins: runs the Datasource* hooks of a plug-in for an export, a preview
    /// (GetData) or a GetInfo, and raises the events the host listens to.
    /// Export: Initialize, fields (the requested ones, else AutoCreateFields), PrepareForRead,
    /// GetTotalRecords, then ReadNextData portion by portion until the plug-in sets FinishedReading or
    /// Cancel is called, then Finalize. Every portion goes out in OnNextData, also an empty one.
    /// Preview: Initialize, AutoCreateFields, PrepareForPreview, PrepareForRead, GetTotalRecords,
    /// ReadNextData until the preview size is reached, Finalize; it raises no progress or data events.
    /// </summary>
    public abstract class DatasourceBase : LogBase, IDatasource
    {
        private const int cPhoneNumberFieldMinimumPercentage = 10;

        private volatile bool mCancelled;
        private bool mExporting;
        private DatasourceStatus mStatus = DatasourceStatus.Unknown;

        public event EventHandler<DatasourceCancelledEventArgs> OnCancelled;
        public event EventHandler<DatasourceCompletedEventArgs> OnCompleted;
        public event EventHandler<DatasourceFailedEventArgs> OnFailed;
        public event EventHandler<DatasourceIterationStatisticsEventArgs> OnIterationStatistics;
        public event EventHandler<DatasourceNextDataEventArgs> OnNextData;
        public event EventHandler<DatasourceProgressEventArgs> OnProgress;
        public event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;
        public event EventHandler<DatasourceStatusChangedEventArgs> OnStatusChanged;
        public event EventHandler<DatasourceEndpointProgressInfoEventArgs> OnEndpointProgressInfo;

        /// <summary>Set by the plug-in when its last portion has been read.</summary>
        protected bool FinishedReading { get; set; }

        /// <summary>The fields of the current run; the identifiers are the keys of the rows.</summary>
        protected IEnumerable<DatasourceField> DatasourceFields { get; private set; }

        protected abstract string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);
        protected abstract object DatasourceGetInfo(string JsonDatasourceGetInfoRequest);
        protected abstract IEnumerable<DatasourceField> DatasourceAutoCreateFields();
        protected abstract void DatasourcePrepareForPreview(int PreviewSize);
        protected abstract void DatasourcePrepareForRead();
        /// <summary>-1 when the number is not known.</summary>
        protected abstract int DatasourceGetTotalRecords();
        protected abstract IEnumerable<object> DatasourceReadNextData(int Portion);
        protected abstract void DatasourceFinalize();

        /// <summary>Called from another thread; the read stops before its next portion.</summary>
        public void Cancel()
        {
            mCancelled = true;
        }

        /// <summary>
        /// Runs the whole export before it returns. A failure is reported through OnFailed only; the
        /// normal end passes through the Cancelling status before OnCompleted or OnCancelled.
        /// </summary>
        public void Export(DatasourceExportRequest Request)
        {
            mCancelled = false;
            FinishedReading = false;
            mExporting = true;
            try
            {
                setStatus(DatasourceStatus.Initializing);
                DatasourceInitialize(Request.JsonDatasourceSettings, Request.FullImport);
                DatasourceFields = Request.Fields != null && Request.Fields.Any() ? Request.Fields : DatasourceAutoCreateFields();

                setStatus(DatasourceStatus.Export);
                DatasourcePrepareForRead();
                DatasourceGetTotalRecords();
                while (!FinishedReading && !mCancelled)
                {
                    List<object> lData = DatasourceReadNextData(Request.RequestSize).ToList();
                    OnNextData?.Invoke(this, new DatasourceNextDataEventArgs { Data = lData });
                }

                setStatus(DatasourceStatus.Cancelling);
                DatasourceFinalize();
                mExporting = false;
                if (mCancelled)
                {
                    OnCancelled?.Invoke(this, new DatasourceCancelledEventArgs());
                }
                else
                {
                    OnCompleted?.Invoke(this, new DatasourceCompletedEventArgs());
                }
            }
            catch (Exception lException)
            {
                mExporting = false;
                finalizeAfterFailure();
                fireLog(DatasourceLogLevel.Error, "Export failed: " + lException.Message);
                OnFailed?.Invoke(this, new DatasourceFailedEventArgs { Error = lException.Message });
            }
        }

        /// <summary>
        /// A preview of at most Request.Size rows. A plug-in whose PrepareForPreview is not implemented
        /// is read as for an export; any other failure is thrown as a DatasourceException holding it.
        /// </summary>
        public DatasourceGetDataResult GetData(DatasourceGetDataRequest Request)
        {
            mCancelled = false;
            FinishedReading = false;
            mExporting = false;
            try
            {
                string lSettings = DatasourceInitialize(Request.JsonDatasourceSettings, true);
                DatasourceFields = Request.Fields ?? DatasourceAutoCreateFields();
                try
                {
                    DatasourcePrepareForPreview(Request.Size);
                }
                catch (NotImplementedException)
                {
                }
                DatasourcePrepareForRead();
                int lTotalRecords = DatasourceGetTotalRecords();

                List<object> lData = new List<object>();
                while (lData.Count < Request.Size && !FinishedReading && !mCancelled)
                {
                    lData.AddRange(DatasourceReadNextData(Request.Size - lData.Count));
                }
                DatasourceFinalize();

                return new DatasourceGetDataResult
                {
                    JsonDatasourceFields = JsonConvert.SerializeObject(DatasourceFields),
                    JsonDatasourceSettings = lSettings,
                    Data = lData.Take(Request.Size).ToList(),
                    TotalRecords = lTotalRecords
                };
            }
            catch (Exception lException)
            {
                finalizeAfterFailure();
                throw new DatasourceException(lException.Message, lException);
            }
        }

        public object GetInfo(string JsonDatasourceGetInfoRequest)
        {
            try
            {
                return DatasourceGetInfo(JsonDatasourceGetInfoRequest);
            }
            catch (Exception lException)
            {
                throw new DatasourceException(lException.Message, lException);
            }
        }

        /// <summary>Progress of the export, with the current status; a preview reports none.</summary>
        protected void fireProgressInfo(string Message, int? Progress, int? TotalRecords = null)
        {
            if (mExporting)
            {
                OnProgressInfo?.Invoke(this, new DatasourceProgressInfoEventArgs { Status = mStatus, Message = Message, Progress = Progress, TotalRecords = TotalRecords });
            }
        }

        /// <summary>Progress within one endpoint, for the plug-in's own OnEndpointProgressInfo handler.</summary>
        protected void fireDatasourceEndpointProgressInfo(int Progress, int? TotalRecords = null)
        {
            OnEndpointProgressInfo?.Invoke(this, new DatasourceEndpointProgressInfoEventArgs { Progress = Progress, TotalRecords = TotalRecords });
        }

        /// <summary>The phone-number heuristic of BravaLor.Datasource2.TDatasourceSupport.IsPhoneNumber.</summary>
        protected bool IsPhoneNumber(string Value)
        {
            return BravaLor.Datasource2.TDatasourceSupport.IsPhoneNumber(Value);
        }

        /// <summary>True when at least 10% of the records hold a phone number in the named property.</summary>
        protected bool TestPropertyAsPhoneNumberField(string PropertyName, IEnumerable<object> Data)
        {
            List<object> lRecords = Data.ToList();
            if (lRecords.Count == 0) return false;

            int lPhoneNumbers = lRecords.Count(r => r != null && IsPhoneNumber((JObject.FromObject(r)[PropertyName] as JValue)?.ToString()));
            return 100d * lPhoneNumbers / lRecords.Count >= cPhoneNumberFieldMinimumPercentage;
        }

        private void setStatus(DatasourceStatus aStatus)
        {
            mStatus = aStatus;
            OnStatusChanged?.Invoke(this, new DatasourceStatusChangedEventArgs { Status = aStatus });
            OnProgressInfo?.Invoke(this, new DatasourceProgressInfoEventArgs { Status = aStatus });
        }

        private void finalizeAfterFailure()
        {
            try
            {
                DatasourceFinalize();
            }
            catch (Exception lException)
            {
                fireLog(DatasourceLogLevel.Debug, "Finalize after failure: " + lException.Message);
            }
        }
    }
}
