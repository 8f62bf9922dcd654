using System;
using System.Collections.Generic;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasources.RUS2015
{
    /// <summary>
    /// Reads the raw records of a service, one endpoint at a time, for a
    /// SimpleEndpointConnectorDatasourceBase.
    /// </summary>
    public abstract class EndpointConnectorBase : LogBase
    {
        public event EventHandler<DatasourceEndpointProgressInfoEventArgs> OnEndpointConnectorProgressInfo;

        public abstract IEnumerable<object> Endpoints();
        /// <summary>Starts reading the endpoint from its beginning.</summary>
        public abstract void InitializeEndpoint(object Endpoint);
        public abstract bool IsFinishedReadingEndpoint();
        public abstract IEnumerable<JToken> ReadNextDataFromEndpoint(int Portion);

        protected void fireEndpointConnectorProgressInfo(int Progress, int? TotalRecords = null)
        {
            OnEndpointConnectorProgressInfo?.Invoke(this, new DatasourceEndpointProgressInfoEventArgs { Progress = Progress, TotalRecords = TotalRecords });
        }
    }
}
