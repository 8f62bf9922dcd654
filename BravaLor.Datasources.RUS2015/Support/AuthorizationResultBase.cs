using System;
using Newtonsoft.Json;

namespace BravaLor.Datasources.RUS2015.Support
{
    /// <summary>
    /// An OAuth token endpoint's answer, as the plug-ins' own AuthorizationResult classes hold it; it
    /// expires expires_in seconds after it was received.
    /// </summary>
    public class AuthorizationResultBase
    {
        private readonly DateTime mReceived = DateTime.UtcNow;

        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }

        [JsonIgnore]
        public bool IsExpired
        {
            get { return DateTime.UtcNow >= mReceived.AddSeconds(expires_in); }
        }
    }
}
