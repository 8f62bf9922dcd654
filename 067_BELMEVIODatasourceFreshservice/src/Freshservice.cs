/*
 * Loads requesters and agents from a Freshservice REST API into a flat contact datasource with one
 * row per distinct phone number of each person. InitializeDatasource reads the JSON settings and
 * turns the configured Url into an https base address that later requests and pop-up links start
 * from. CreateDatasourceFields declares nine columns, and both page readers build string arrays in
 * that same order. AddDatasourceRows drains requesters page by page before it touches agents, and
 * it keeps page numbers, counts and done flags in fields so that a later call carries on where the
 * last one stopped.
 */
namespace BELMEVIODatasourceFreshservice
{
    using BravaLor;
    using BravaLor.Datasource2;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
 
    /// <summary>
    /// Settings deserialized from the datasource JSON; InitializeDatasource rejects a null object
    /// or an empty value in either property.
    /// </summary>
    public class FreshserviceSettings
    {
        /// <summary>
        /// May be a bare subdomain, or a host with or without scheme, trailing slash or
        /// ".freshservice.com" suffix; InitializeDatasource normalizes all of these into mDomain.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Sent as the user name of HTTP Basic authentication with an empty password.
        /// </summary>
        public string ApiKey { get; set; }
    }

    /// <summary>
    /// Body of one requesters page; the property names are lowercase to match the JSON keys.
    /// </summary>
    public class FreshserviceGetResponseRequesters
    {
        public List<FreshserviceGetResponseRequestersRequester> requesters { get; set; }
    }
 
    public class FreshserviceGetResponseRequestersRequester
    {
        public string     address                 { get; set; }
        public string     first_name              { get; set; }
        public string     last_name               { get; set; }
        public string     mobile_phone_number     { get; set; }
        public string     primary_email           { get; set; }
        public string     work_phone_number       { get; set; }
        /// <summary>
        /// Nullable so that entries without an id can be detected and skipped.
        /// </summary>
        public long?      id                      { get; set; }
        /// <summary>
        /// Only the first entry is used, as the Organization column.
        /// </summary>
        public List<string> department_names      { get; set; }
    }

    /// <summary>
    /// Body of one agents page, the same as the requesters page apart from the list name.
    /// </summary>
    public class FreshserviceGetResponseAgents
    {
        public List<FreshserviceGetResponseAgentsAgent> agents { get; set; }
    }

    public class FreshserviceGetResponseAgentsAgent
    {
        public string address               { get; set; }
        /// <summary>
        /// Agents take their Email column from this field, whereas requesters use primary_email.
        /// </summary>
        public string email                 { get; set; }
        public string first_name            { get; set; }
        public long? id                     { get; set; }
        public string last_name             { get; set; }
        public string mobile_phone_number   { get; set; }
        public string work_phone_number     { get; set; }
        public List<string> department_names { get; set; }
    }

    public class TDatasourceFreshservice : TDatasourceBase
    {
        private string mDomain = "";
        private FreshserviceSettings mSettings;

        /// <summary>
        /// Set once a requesters page contains no non-null entry; after that, calls skip requesters
        /// for good.
        /// </summary>
        private bool mRequestersDone = false;
        /// <summary>
        /// Counts people who produced at least one row, not rows, so a person with two numbers adds
        /// one here and two rows to the list.
        /// </summary>
        private int mRequestersFound = 0;
        /// <summary>
        /// Next 1-based page number to request, advanced only after a page that had entries.
        /// </summary>
        private int mRequestersPage = 1;

        private bool mAgentsDone = false;
        private int mAgentsFound = 0;
        private int mAgentsPage = 1;

        /// <summary>
        /// Fills aList with requester rows first and then agent rows. It fetches a whole page of up
        /// to 100 people, at most 200 rows, before it checks the size again, so aList can end above
        /// aRequestSize: with aRequestSize 50 and a first page of 120 rows the call returns 120.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                // Requesters
                while (aList.Count < aRequestSize && !mRequestersDone)
                {
                    // Fetches one page, appends its rows and either advances mRequestersPage or
                    // sets mRequestersDone.
                    AddDatasourceRowsRequesters(aList);

                    // The reported progress counts people, not rows, against the caller's total.
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRequestersFound + mAgentsFound, aTotal);
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows with both messages, so a failed page ends the whole call. The
                // page number was not advanced, so a later call requests the same page again.
                string ErrorMsg = "Error querying Requester: " + ex.Message + ". " + (ex.InnerException != null ? ex.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, ErrorMsg);
                throw new Exception(ErrorMsg);
            }

            try
            {
                // Agents
                while (aList.Count < aRequestSize && !mAgentsDone)
                {
                    // This loop runs only once aList still has room after the requesters loop,
                    // which means requesters are done, so agents are never fetched before the last
                    // requesters page.
                    AddDatasourceRowsAgents(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRequestersFound + mAgentsFound, aTotal);
                }
            }
            catch (Exception ex)
            {
                string ErrorMsg = "Error querying Agent: " + ex.Message + ". " + (ex.InnerException != null ? ex.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, ErrorMsg);
                throw new Exception(ErrorMsg);
            }

            // Reports the number of people with phone numbers read so far, not the number of rows
            // in aList.
            aIndex = mRequestersFound + mAgentsFound;

            // Stays true until both sources have hit an empty page; the call that hits the last
            // empty page returns false together with any rows it added.
            return !mRequestersDone || !mAgentsDone;
        }

        /// <summary>
        /// Requests one requesters page and turns each person with an id and at least one phone
        /// number into rows. It then advances the page or marks the source done. Network and JSON
        /// errors propagate to AddDatasourceRows, while errors on a single entry are only logged.
        /// </summary>
        protected void AddDatasourceRowsRequesters(List<string[]> aList)
        {
            // Requests 100 people per page, the page given by mRequestersPage.
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(mDomain + "/api/v2/requesters" + "?page=" + mRequestersPage.ToString() + "&per_page=100");
            // The Basic credential is base64 of "<ApiKey>:", with the key as user name and an
            // empty password.
            var Base64Credentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(mSettings.ApiKey + ":"));
            Request.Headers.Add("Authorization", "Basic " + Base64Credentials);
            Request.Accept = "application/json";
            Request.Method = "GET";
            // Five seconds; a timeout throws out of GetResponse and aborts the current
            // AddDatasourceRows call.
            Request.Timeout = 5000;
            Request.ContentType = "application/json";

            // Create the web response and the associated object for reading the response stream
            using (HttpWebResponse WebResponse = (HttpWebResponse)Request.GetResponse())
            using (Stream ResponseStream = WebResponse.GetResponseStream())
            using (StreamReader ResponseReader = new StreamReader(ResponseStream))
            {
                // Set by any non-null entry, even one skipped for lacking an id or phones, so a
                // page of people without numbers still moves paging forward; only an empty or
                // all-null page ends the requesters.
                bool FoundUser = false;
                string Data = ResponseReader.ReadToEnd();
                // The null-conditional checks below cover a null result or a missing requesters
                // list, which ends the source like an empty page.
                FreshserviceGetResponseRequesters QueryResultRequestersPage = JsonConvert.DeserializeObject<FreshserviceGetResponseRequesters>(Data);

                // Convert to Datasource format 
                if (QueryResultRequestersPage?.requesters?.Count > 0)
                {
                    foreach (var Requester in QueryResultRequestersPage.requesters)
                    {
                        try
                        { 
                            if (Requester != null)
                            {
                                // Marked before the id check so that paging continues past entries
                                // that produce no rows.
                                FoundUser = true;

                                if (Requester.id.HasValue)
                                {
                                    // The set collapses identical mobile and work numbers: when
                                    // both are "555-0100", one row is written, labelled "mobile".
                                    HashSet<string> PhoneNumbers = new HashSet<string>();

                                    if (!string.IsNullOrEmpty(Requester.mobile_phone_number))
                                    {
                                        PhoneNumbers.Add(Requester.mobile_phone_number);
                                    }

                                    if (!string.IsNullOrEmpty(Requester.work_phone_number))
                                    {
                                        PhoneNumbers.Add(Requester.work_phone_number);
                                    }

                                    // People without any phone number give no rows and are not
                                    // counted.
                                    if (PhoneNumbers?.Count > 0)
                                    {
                                        mRequestersFound++;

                                        string Address = Requester.address ?? "";
                                        string Company = Requester.department_names?.Count > 0 ? Requester.department_names[0] : "";
                                        // String concatenation treats null names as empty, and
                                        // Trim removes the lone space, so a person without names
                                        // gets "".
                                        string DisplayName = (Requester.first_name + " " + Requester.last_name).Trim();
                                        string Email = Requester.primary_email ?? "";

                                        // Writes one row per distinct number, at most two rows,
                                        // each with the same id.
                                        foreach (var PhoneNumber in PhoneNumbers)
                                        {
                                            // Column order must match CreateDatasourceFields:
                                            // Identifier, DisplayName, PhoneNumber, PhoneLabel,
                                            // Type, PopUpUri, Organization, Email, Address. A
                                            // number equal to the mobile field gets the label
                                            // "mobile", any other "phone", and every value is
                                            // trimmed.
                                            aList.Add(new List<string>() {
                                                Requester.id.ToString() ?? "",
                                                DisplayName,
                                                PhoneNumber,
                                                PhoneNumber == Requester.mobile_phone_number ? "mobile" : "phone",
                                                "User",
                                                mDomain + "/itil/requesters/" + Requester.id.ToString(),
                                                Company,
                                                Email,
                                                Address
                                            }.Select(d => d.Trim()).ToArray());
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors on one entry are logged and skipped, so the rest of the page
                            // is still read.
                            FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Requester. " + ex.Message);
                        }
                    }
                }

                // An empty page ends paging; otherwise the next call asks for the following page.
                if (FoundUser)
                {
                    mRequestersPage++;
                }
                else
                {
                    mRequestersDone = true;
                }
            }
        }

        /// <summary>
        /// Same flow as AddDatasourceRowsRequesters, on the agents endpoint. It differs only in the
        /// email field, the Type value "Agent" and the "/agents/" pop-up path.
        /// </summary>
        protected void AddDatasourceRowsAgents(List<string[]> aList)
        {
            // Uses its own page counter, mAgentsPage, which starts at 1 independently of the
            // requesters paging.
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(mDomain + "/api/v2/agents" + "?page=" + mAgentsPage.ToString() + "&per_page=100");
            var Base64Credentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(mSettings.ApiKey + ":"));
            Request.Headers.Add("Authorization", "Basic " + Base64Credentials);
            Request.Accept = "application/json";
            Request.Method = "GET";
            Request.Timeout = 5000;
            Request.ContentType = "application/json";


            // Create the web response and the associated object for reading the response stream
            using (HttpWebResponse WebResponse = (HttpWebResponse)Request.GetResponse())
            using (Stream ResponseStream = WebResponse.GetResponseStream())
            using (StreamReader ResponseReader = new StreamReader(ResponseStream))
            {
                bool FoundUser = false;
                string Data = ResponseReader.ReadToEnd();
                FreshserviceGetResponseAgents QueryResultAgentsPage = JsonConvert.DeserializeObject<FreshserviceGetResponseAgents>(Data);

                // Convert to Datasource format 
                if (QueryResultAgentsPage?.agents?.Count > 0)
                {
                    foreach (var Agent in QueryResultAgentsPage.agents)
                    {
                        try
                        {
                            if (Agent != null)
                            {
                                // As with requesters, any non-null agent keeps paging going even
                                // if it yields no row.
                                FoundUser = true;

                                if (Agent.id.HasValue)
                                {
                                    HashSet<string> PhoneNumbers = new HashSet<string>();

                                    if (!string.IsNullOrEmpty(Agent.mobile_phone_number))
                                    {
                                        PhoneNumbers.Add(Agent.mobile_phone_number);
                                    }

                                    if (!string.IsNullOrEmpty(Agent.work_phone_number))
                                    {
                                        PhoneNumbers.Add(Agent.work_phone_number);
                                    }

                                    if (PhoneNumbers?.Count > 0)
                                    {
                                        mAgentsFound++;

                                        string Address = Agent.address ?? "";
                                        string Company = Agent.department_names?.Count > 0 ? Agent.department_names[0] : "";
                                        string DisplayName = (Agent.first_name + " " + Agent.last_name).Trim();
                                        string Email = Agent.email ?? "";

                                        foreach (var PhoneNumber in PhoneNumbers)
                                        {
                                            // Same column order as the requesters rows, so both
                                            // kinds of person share one schema.
                                            aList.Add(new List<string>() {
                                                Agent.id.ToString() ?? "",
                                                DisplayName,
                                                PhoneNumber,
                                                PhoneNumber == Agent.mobile_phone_number ? "mobile" : "phone",
                                                "Agent",
                                                mDomain + "/agents/" + Agent.id.ToString(),
                                                Company,
                                                Email,
                                                Address
                                            }.Select(d => d.Trim()).ToArray());
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing agent entry is logged and skipped without stopping the
                            // page.
                            FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Agent. " + ex.Message);
                        }
                    }
                }

                // An empty agents page sets mAgentsDone, which makes AddDatasourceRows return
                // false once requesters are done as well.
                if (FoundUser)
                {
                    mAgentsPage++;
                }
                else
                {
                    mAgentsDone = true;
                }
            }
        }

        /// <summary>
        /// Declares the nine columns in the exact order the row arrays are built; all are enabled,
        /// and the field types tell each column's meaning.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Identifier",
                FieldLabel = "Identifier",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "DisplayName",
                FieldLabel = "DisplayName",
                FieldType = TDatasourceFieldTypeEnum.Name,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PhoneNumber",
                FieldLabel = "PhoneNumber",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PhoneLabel",
                FieldLabel = "PhoneLabel",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Type",
                FieldLabel = "Type",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false,
            });

            // Holds the per-person link built from mDomain, "/itil/requesters/<id>" for users or
            // "/agents/<id>" for agents.
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Organization",
                FieldLabel = "Organization",
                FieldType = TDatasourceFieldTypeEnum.Organization,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Email",
                FieldLabel = "Email",
                FieldType = TDatasourceFieldTypeEnum.Email,
                Disabled = false,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Address",
                FieldLabel = "Address",
                FieldType = TDatasourceFieldTypeEnum.Address,
                Disabled = false,
            });
        }

        /// <summary>
        /// Runs base initialization first, then validates the settings and builds mDomain. The page
        /// readers depend on mSettings and mDomain, so this must run before any rows are fetched.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            // Newtonsoft returns null for settings text that is the JSON null, which the check
            // below rejects.
            mSettings = JsonConvert.DeserializeObject<FreshserviceSettings>(aJsonDatasourceSettings);

            if (mSettings == null)
            {
                throw new ArgumentException("Invalid Freshservice Datasource settings");
            }

            if (string.IsNullOrEmpty(mSettings.ApiKey))
            {
                throw new ArgumentException("Missing setting ApiKey");
            }

            if (string.IsNullOrEmpty(mSettings.Url))
            {
                throw new ArgumentException("Missing setting Url");
            }

            // Cleanup domain

            mDomain = mSettings.Url.TrimEnd('/');

            if (mDomain.StartsWith("http://"))
            {
                mDomain = mDomain.Substring("http:".Length);
            }

            string Head = mDomain.StartsWith("https://") ? "" : (mDomain.StartsWith("//") ? "https:" : "https://");

            // The suffix is appended to any host that lacks it, so "example" becomes
            // "example.freshservice.com".
            string Tail = mDomain.EndsWith(".freshservice.com") ? "" : ".freshservice.com";

            mDomain = Head + mDomain + Tail;
        }
    }
}
