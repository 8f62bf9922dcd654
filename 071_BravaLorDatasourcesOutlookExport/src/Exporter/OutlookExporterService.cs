/*
 * Sends a request to the Outlook exporter helper and gives the caller a blocking result. Each
 * public call starts a pool task that builds a fresh pipe client for sending and a pipe event
 * server for replies, then sends the request. The task polls a private field every 100 ms until a
 * server event handler fills it in or a deadline passes. The fields addressBooks, exportFile,
 * exportFailReason and timeOut are the only hand-off between the handlers and the waiting task. On
 * success the task tears the pipes down itself; on failure the public method does this before
 * rethrowing.
 */
using BravaLor.Datasources.OutlookExporter.Exporter.Communication;
using BravaLor.Datasources.OutlookExporter.NamedPipes.Client;
using BravaLor.Datasources.OutlookExporter.NamedPipes.Server;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Support;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace BravaLor.Datasources.OutlookExporter.Exporter
{
    class OutlookExporterService : LogBase, IDisposable
    {
        private bool disposed = false;
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        public event EventHandler<OutlookAddressBooksEventArgs> OnAddressBooks;
        public event EventHandler<OutlookExportProgressEventArgs> OnExportProgress;
        public event EventHandler<OutlookExportCompletedEventArgs> OnExportCompleted;

        private OutlookExporterNamedPipeClient client;
        private OutlookExporterNamedPipeServer events;
        
        /// <summary>
        /// These are set only by the event handlers and read by the polling loops. Null means no
        /// answer yet, which is why each task resets its field before sending.
        /// </summary>
        private IEnumerable<AddressBook> addressBooks;
        private string exportFile;
        private string exportFailReason;
        private DateTime timeOut;
        
        /// <summary>
        /// Blocks on Result until the helper answers or the deadline passes. A failure in the task
        /// ends it without its own teardown, so the catch stops and unhooks the pipes. The rethrown
        /// message is the aggregate's, not the inner exception's.
        /// </summary>
        public IEnumerable<AddressBook> GetAddressBooks(string Reference)
        {
            try
            {
                return this.getAddressBooksAsync(Reference).Result;
            }
            catch (AggregateException ae)
            {
                finalizeOutlookExporterCommunication();
                throw new InvalidOperationException(ae.Message);
            }
        }

        /// <summary>
        /// Same blocking pattern as GetAddressBooks; returns the path of the file the helper wrote.
        /// A failure is rethrown with the message of the exception inside the aggregate.
        /// </summary>
        public string ExportToFile(string Reference, string[] AddressBookEntryIds, int ReturnSize)
        {
            fireLog(DatasourceLogLevel.Trace, string.Format("ExportData  Reference=\"{0}\", AddressBookEntryIds=\"{1}\", ReturnSize={2}",
                Reference, AddressBookEntryIds, ReturnSize));
            try
            {
                return this.exportToFileAsync(Reference, AddressBookEntryIds, ReturnSize).Result;
            }
            catch (AggregateException ae)
            {
                finalizeOutlookExporterCommunication();
                throw new InvalidOperationException(ae.InnerException.Message);
            }
        }

        /// <summary>
        /// A new client and event server are built for every request, replacing the previous pair.
        /// Both inherit this service's LogLevel, and their log lines are re-logged here at Debug.
        /// The tasks send only after this returns, so the event server is already listening.
        /// </summary>
        private void initializeOutlookExporterCommunication()
        {
            client = new OutlookExporterNamedPipeClient();
            client.LogLevel = this.LogLevel;
            client.OnLog += client_OnLog;
            client.Start();

            events = new OutlookExporterNamedPipeServer();
            events.LogLevel = this.LogLevel;
            events.OnLog += events_OnLog;
            events.OnAddressBooksCompleted += events_OnAddressBooksCompleted;
            events.OnExportProgress += events_OnExportProgress;
            events.OnExportCompleted += events_OnExportCompleted;
            events.OnExportFailed += events_OnExportFailed;
            events.Start();
        }

        /// <summary>
        /// Stops both pipes and detaches every handler, so a late message from this exchange cannot
        /// write into the fields used by the next request. It does not dispose them; Dispose does
        /// that for the last pair.
        /// </summary>
        private void finalizeOutlookExporterCommunication()
        {
            client.Stop();
            client.OnLog -= client_OnLog;
            events.Stop();
            events.OnLog -= events_OnLog;
            events.OnAddressBooksCompleted -= events_OnAddressBooksCompleted;
            events.OnExportProgress -= events_OnExportProgress;
            events.OnExportCompleted -= events_OnExportCompleted;
            events.OnExportFailed -= events_OnExportFailed;
        }

        #region Async Tasks
        private Task<IEnumerable<AddressBook>> getAddressBooksAsync(string Reference)
        {
            return Task.Factory.StartNew<IEnumerable<AddressBook>>(() =>
            {
                // Reset before sending, so a list from an earlier call cannot end the wait at
                // once.
                addressBooks = null;
                this.initializeOutlookExporterCommunication();
                
                client.GetAddressBooks(Reference);
                this.setTimeOut();

                // Only events_OnAddressBooksCompleted ends this loop. A reply with null
                // AddressBooks, or an ExportFailed event, leaves it waiting until the deadline.
                // For example, with the deadline set at T, the first check after T+120 s throws,
                // at most about 100 ms late.
                while(addressBooks == null)
                {                    
                    if (DateTime.Now > timeOut) throw new DatasourceException("Outlook Exporter timed out. Failed to retreive Outlook AddressBooks.");
                    Thread.Sleep(100);
                }
                
                this.finalizeOutlookExporterCommunication();                                              
                return addressBooks;
            });
        }

        private Task<string> exportToFileAsync(string Reference, string[] AddressBookEntryIds, int ReturnSize)
        {
            return Task.Factory.StartNew<string>(() =>
            {
                // Cleared before sending, so a path or failure from an earlier export cannot end the wait.
                exportFile = null;
                exportFailReason = null;
                this.initializeOutlookExporterCommunication();

                client.ExportData(Reference, AddressBookEntryIds, ReturnSize);
                // The deadline starts after the request is sent. Every progress event moves it
                // forward, so an export can run far past 120 seconds as long as progress keeps
                // arriving.
                this.setTimeOut();

                // A reply whose ExportFile is null keeps this loop waiting; a failure reported by the
                // helper ends it with the helper's reason.
                while (exportFile == null)
                {
                    // Failure is tested before the timeout on each pass. A failure that arrives
                    // just as the deadline passes is therefore reported with the helper's reason.
                    if (exportFailReason != null) throw new DatasourceException("Outlook Exporter failed to create export: " + exportFailReason);
                    if (DateTime.Now > timeOut) throw new DatasourceException("Outlook Exporter timed out. Failed to create export");
                    Thread.Sleep(100);
                }

                this.finalizeOutlookExporterCommunication();
                return exportFile;
            });
        }
        #endregion Async Tasks

        /// <summary>
        /// Sets a deadline 120 seconds from now on the local clock. It is called once per request
        /// and again on each progress event.
        /// </summary>
        private void setTimeOut()
        {
            timeOut = DateTime.Now.AddSeconds(120);
        }

        private void client_OnLog(object sender, DatasourceLogEventArgs e)
        {
            fireLog(DatasourceLogLevel.Debug, string.Format("OutlookExporterNamedPipeClient Log:\"{0}\"", e.Message));
        }

        private void events_OnLog(object sender, DatasourceLogEventArgs e)
        {
            fireLog(DatasourceLogLevel.Debug, string.Format("OutlookExporterNamedPipeServer Log:\"{0}\"", e.Message));
        }

        private void events_OnAddressBooksCompleted(object sender, OutlookExporterAddressBooksCompletedEventArgs e)
        {
            this.addressBooks = e.AddressBooks;
            this.fireAddressBooks(e.Reference, e.AddressBooks);
        }

        private void events_OnExportProgress(object sender, OutlookExporterExportProgressEventArgs e)
        {            
            // Each progress message restarts the 120-second deadline.
            this.setTimeOut();
            this.fireExportProgress(e.Reference, e.Index, e.Total);
        }

        private void events_OnExportCompleted(object sender, OutlookExporterExportCompletedEventArgs e)
        {
            this.exportFile = e.ExportFile;
            this.fireExportCompleted(e.Reference, e.ExportFile);
        }

        private void events_OnExportFailed(object sender, OutlookExporterExportFailedEventArgs e)
        {
            // Null is mapped to an empty reason because the export loop treats any non-null value
            // as failure. Without this, a failure with no reason would only end at the timeout.
            this.exportFailReason = e.FailReason ?? "";
        }

        #region Event Firing
        /// <summary>
        /// These run inside the pipe server's handler, after the matching field has been set. An
        /// exception from a subscriber is swallowed there and does not undo the result.
        /// </summary>
        private void fireAddressBooks(string reference, IEnumerable<AddressBook> addressBooks)
        {
            if (OnAddressBooks != null)
            {
                OnAddressBooks(this, new OutlookAddressBooksEventArgs { Reference = reference, AddressBooks = addressBooks});
            }
        }
        private void fireExportProgress(string reference, int index, int total)
        {
            if (OnExportProgress != null)
            {
                OnExportProgress(this, new OutlookExportProgressEventArgs { Reference = reference, Index = index, Total = total });
            }
        }

        private void fireExportCompleted(string reference, string exportFile)
        {
            if (OnExportCompleted != null)
            {
                OnExportCompleted(this, new OutlookExportCompletedEventArgs { Reference = reference, ExportFile = exportFile });
            }
        }
        #endregion Event Firing

        #region IDisposable Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The client and event server are null if no request was ever made, hence the checks. Only
        /// the last pair created is stopped and disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {                
                handle.Dispose();
                if (client != null)
                {
                    client.Stop();
                    client.Dispose();
                }
                if (events != null)
                {
                    events.Stop();
                    events.Dispose();
                }
            }

            disposed = true;
        }
        #endregion IDisposable Methods
        
        #region Event Args Classes
        /// <summary>
        /// Reference is passed through unchanged from the pipe-level event.
        /// </summary>
        public class OutlookEventArgs
        {
            public string Reference { get; set; }
        }

        public class OutlookAddressBooksEventArgs : OutlookEventArgs
        {
            public IEnumerable<AddressBook> AddressBooks { get; set; }
        }
                       
        public class OutlookExportProgressEventArgs : OutlookEventArgs
        {
            public int Index { get; set; }
            public int Total { get; set; }
        }
        public class OutlookExportCompletedEventArgs : OutlookEventArgs
        {
            public string ExportFile { get; set; }
        }
        #endregion Event Args Classes
    }
}
