/*
 * Receives JSON event messages from the Outlook exporter helper over a named pipe and turns them
 * into typed .NET events. The constructor hooks the base server's message event. The handler reads
 * each message twice: first as a generic response to learn its event type, then as the matching
 * concrete message to get its fields. The matching private fire method then raises one of four
 * public events, with the message's Id as Reference. A message whose event has no subscriber at
 * that moment is dropped.
 */
using BravaLor.Datasources.OutlookExporter.Exporter.Communication;
using BravaLor.Datasources.OutlookExporter.NamedPipes.Interface;
using BravaLor.Datasources.OutlookExporter.NamedPipes.Server;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BravaLor.Datasources.OutlookExporter.Exporter
{
    class OutlookExporterNamedPipeServer : NamedPipeServer
    {
        public event EventHandler<OutlookExporterAddressBooksCompletedEventArgs> OnAddressBooksCompleted;
        public event EventHandler<OutlookExporterExportProgressEventArgs> OnExportProgress;
        public event EventHandler<OutlookExporterExportCompletedEventArgs> OnExportCompleted;
        public event EventHandler<OutlookExporterExportFailedEventArgs> OnExportFailed;
                    
        /// <summary>
        /// The client and the helper must use this same pipe name. The constructor only wires the
        /// handler, so listening begins when the caller starts the base server.
        /// </summary>
        public OutlookExporterNamedPipeServer() : base("OutlookExporterEvents20161208")
        {
            OnMessageReceived += OutlookExporterNamedPipeServer_OnMessageReceived;
        }

        /// <summary>
        /// Nothing is thrown back to the base server. An empty message is ignored, and any
        /// exception from parsing, from a subscriber or from the default branch is caught below.
        /// That ends handling of that one message only.
        /// </summary>
        private void OutlookExporterNamedPipeServer_OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                fireLog(DatasourceLogLevel.Trace, string.Format("Message received. message={0}", e.Message));
                if (string.IsNullOrEmpty(e.Message))
                {
                    return;
                }
                // The first pass only needs Event. The second pass on the same text reads the
                // type-specific fields, so a message must deserialize as both types.
                var response = JsonConvert.DeserializeObject<OutlookExporterResponse>(e.Message);
                switch (response.Event)
                {
                    case OutlookExporterEventType.AddressBooksCompleted:
                        var candidates = JsonConvert.DeserializeObject<OutlookExporterAddressBooksCompletedResponse>(e.Message);
                        fireAddressBooksCompleted(candidates.Id, candidates.AddressBooks);
                        break;
                    case OutlookExporterEventType.ExportProgress:
                        var progressEvent = JsonConvert.DeserializeObject<OutlookExporterExportProgressEvent>(e.Message);
                        fireExportProgress(progressEvent.Id, progressEvent.Index, progressEvent.Total);
                        break;
                    case OutlookExporterEventType.ExportCompleted:
                        var completedEvent = JsonConvert.DeserializeObject<OutlookExporterExportCompletedEvent>(e.Message);
                        fireExportCompleted(completedEvent.Id, completedEvent.ExportFile);
                        break;
                    case OutlookExporterEventType.ExportFailed:
                        var failedEvent = JsonConvert.DeserializeObject<OutlookExporterExportFailedEvent>(e.Message);
                        fireExportFailed(failedEvent.Id, failedEvent.FailReason);
                        break;
                    default:
                        // The throw here is caught by the surrounding catch, so a message with an
                        // unrecognised Event is dropped after the Trace log.
                        throw new InvalidOperationException(string.Format("Received unknown communication from Outlook Exporter"));
                }
            }
            catch (Exception)
            {
            }
        }

        #region Event Firing
        /// <summary>
        /// Each fire method checks for subscribers first and discards the event if there are none.
        /// The message Id is copied into Reference unchanged.
        /// </summary>
        private void fireAddressBooksCompleted(string id, IEnumerable<AddressBook> addressBooks)
        {
            if (OnAddressBooksCompleted != null)
            {
                OnAddressBooksCompleted(this, new OutlookExporterAddressBooksCompletedEventArgs { Reference = id, AddressBooks = addressBooks });
            }
        }

        private void fireExportProgress(string id, int index, int total)
        {
            if (OnExportProgress != null)
            {
                OnExportProgress(this, new OutlookExporterExportProgressEventArgs { Reference = id, Index = index, Total = total });
            }
        }

        private void fireExportCompleted(string id, string exportFile)
        {
            if (OnExportCompleted != null)
            {
                OnExportCompleted(this, new OutlookExporterExportCompletedEventArgs {Reference = id, ExportFile = exportFile });
            }
        }

        private void fireExportFailed(string id, string failReason)
        {
            if (OnExportFailed != null)
            {
                OnExportFailed(this, new OutlookExporterExportFailedEventArgs { Reference = id, FailReason = failReason });
            }
        }

        #endregion Event Firing
    }

    /// <summary>
    /// Base for the pipe-level event arguments. Reference is the Id sent back by the helper, which
    /// lets a listener match an event to its request.
    /// </summary>
    public class OutlookExporterEventArgs
    {
        public string Reference { get; set; }
    }

    public class OutlookExporterAddressBooksCompletedEventArgs : OutlookExporterEventArgs
    {
        public IEnumerable<AddressBook> AddressBooks { get; set; }
    }

    public class OutlookExporterExportCompletedEventArgs : OutlookExporterEventArgs
    {
        public string ExportFile { get; set; }
    }

    public class OutlookExporterExportFailedEventArgs : OutlookExporterEventArgs
    {
        public string FailReason { get; set; }
    }

    public class OutlookExporterExportProgressEventArgs : OutlookExporterEventArgs
    {
        /// <summary>
        /// Index and Total are copied as received from the progress message, and nothing checks
        /// their range.
        /// </summary>
        public int Index { get; set; }
        public int Total { get; set; }
    }
    
}
