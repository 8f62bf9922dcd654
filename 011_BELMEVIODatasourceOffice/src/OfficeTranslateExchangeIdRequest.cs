using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELMEVIODatasourceOffice
{
    /// <summary>
    /// Body for the Graph translateExchangeIds call; property names are serialized as written, the
    /// id list under the service's name inputIds.
    /// </summary>
    public class OfficeTranslateExchangeIdRequest
    {
        public string sourceIdType { get; set; } = "restId";
        public string targetIdType { get; set; } = "entryId";
        [JsonProperty("inputIds")]
        public List<string> InputIds { get; set; } = new List<string>();
    }
}
