/*
 * Imports contacts, accounts and leads from a CRM bulk query API into datasource rows, with one
 * row per phone number of each record. InitializeDatasource reads and checks the JSON settings and
 * picks the API and web hosts. GetTokens exchanges a refresh token for an access token and may
 * replace the API host. Each AddDatasourceRows call walks the three entity types in a fixed order:
 * it creates a bulk query job per type, then for each page posts a batch with a limit/offset
 * query, polls the batch state, downloads the result and maps records to eleven-column rows. The
 * per-type offset, found count and done flag live in fields and carry over between calls, so
 * paging resumes where the previous call stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasource2;
using System.Text;
using Newtonsoft.Json;
using static BravaLor.Datasource2.TDatasourceBase;
using System.Threading;

namespace BELMEVIODatasourceNeoCRM
{

    /// <summary>
    /// Settings deserialized from the datasource JSON. ClientId and ClientSecret are required by
    /// ValidateSettings. A blank TenantEnvironment selects the default API, web and login hosts;
    /// otherwise its value is inserted into each host name.
    /// </summary>
    public class NeoCrmSettings
    {
        public string TenantEnvironment { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// Token endpoint reply. A non-blank error_description is treated as failure. Success needs all
    /// three of access_token, refresh_token and instance_uri. expires_in is optional and counted in
    /// seconds.
    /// </summary>
    public class GetNeoCrmAccessTokenResponse
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string instance_uri { get; set; }
        public string error_description { get; set; }
        public int? expires_in { get; set; }
    }

    /// <summary>
    /// Reply to the bulk job creation POST; only result.id is read, and a blank id is treated as an
    /// error.
    /// </summary>
    public class NeoCrmCreateJobResponse
    {
        public NeoCrmCreateJobResponseResult result { get; set; }
    }

    public class NeoCrmCreateJobResponseResult
    {
        public string id { get; set; }
    }

    /// <summary>
    /// Reply to the batch creation POST; result.batchId is the handle used to poll the batch state
    /// and fetch its result.
    /// </summary>
    public class NeoCrmCreateTaskResponse
    {
        public NeoCrmCreateTaskResponseResult result { get; set; }
    }

    public class NeoCrmCreateTaskResponseResult
    {
        public string batchId { get; set; }
    }

    /// <summary>
    /// Shared envelope for batch result pages. A null result or null/empty records list marks the
    /// entity as finished.
    /// </summary>
    public class GetNeoCrmResponse<T>
    {
        public GetNeoCrmResponseResult<T> result { get; set; }
    }

    public class GetNeoCrmResponseResult<T>
    {
        public List<T> records { get; set; }
    }

    /// <summary>
    /// One account record. Records with a null id are skipped. customItem172__c is mapped to the
    /// Email column and accountName to DisplayName.
    /// </summary>
    public class NeoCrmAccount
    {
        public string whatsAppAccountPhoneNum { get; set; }
        public string zipCode { get; set; }
        public string address { get; set; }
        public string accountName { get; set; }
        public string phone { get; set; }
        public long? id { get; set; }
        public string customItem172__c { get; set; }
    }

    /// <summary>
    /// One contact record; phone, mobile and whatsAppAccountPhoneNum are the phone candidates for
    /// its rows.
    /// </summary>
    public class NeoCrmContact
    {
        public string whatsAppAccountPhoneNum { get; set; }
        public string phone{ get; set; }
        public string contactName { get; set; }
        public string mobile { get; set; }
        public long? id { get; set; }
        public string depart { get; set; }
        public string email { get; set; }
    } 

    /// <summary>
    /// One lead record. customItem159__c is mapped to the City column and companyName to
    /// Organization.
    /// </summary>
    public class NeoCrmLead
    {
        public string whatsAppAccountPhoneNum { get; set; }
        public string zipCode { get; set; }
        public string address { get; set; }
        public string phone{ get; set; }
        public string companyName { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
        public string depart { get; set; }
        public string email { get; set; }
        public string customItem159__c { get; set; }
        public long? id { get; set; }   
    }

    /// <summary>
    /// Batch status reply; result.state is compared lowercased against the states CheckBatchState
    /// knows.
    /// </summary>
    public class GetNeoCrmBatchStatusResponse
    {
        public GetNeoCrmBatchStatusResponseResult result { get; set; }
    }

    public class GetNeoCrmBatchStatusResponseResult
    {
        public string state { get; set; }
    }

    /// <summary>
    /// Datasource that pages through the CRM's bulk query API. Entity order is contacts, accounts,
    /// then leads, and each type keeps its own paging state in the fields below.
    /// </summary>
    public class TDatasourceNeoCRM : TDatasourceBaseOAuth
    {
        private NeoCrmSettings mSettings;
        private string mBaseApiUrl = string.Empty;
        private string mInstanceUrl = string.Empty;
        /// <summary>
        /// Set by GetTokens from expires_in. If no expiry is ever returned it keeps its initial
        /// value, the time the instance was created. It is only reported through DatasourceGetInfo.
        /// </summary>
        private DateTime mTokenExpiresAt = DateTime.UtcNow;

        /// <summary>
        /// Paging state per entity type. Found counts records that produced at least one row, not
        /// rows. Offset is the next limit start and grows by cPageSizeLimit per full page. Done
        /// stops further fetching. Nothing in this class resets these fields.
        /// </summary>
        private int mContactsFound = 0;
        private int mContactsOffset = 0;
        private bool mContactsDone = false;
        private int mAccountsFound = 0;
        private int mAccountsOffset = 0;
        private bool mAccountsDone = false;
        private int mLeadsFound = 0;
        private int mLeadsOffset = 0;
        private bool mLeadsDone = false;

        /// <summary>
        /// Rows requested per batch query, and the threshold that decides whether a page was the
        /// last one: a page shorter than this ends the entity.
        /// </summary>
        private const int cPageSizeLimit = 5000;
        private const int cHttpTimeoutInSeconds = 30;

        /// <summary>
        /// Fills aList for one request. Each entity is drained until aList reaches aRequestSize or
        /// that entity is done; the next entity then runs with whatever room remains. Because a
        /// whole page is added at once, aList can overshoot aRequestSize by up to a page's rows.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            ProcessEntity(
                "contact",
                ref mContactsDone,
                ref mContactsOffset,
                ref mContactsFound,
                aList,
                aRequestSize,
                aTotal);

            ProcessEntity(
                "account",
                ref mAccountsDone,
                ref mAccountsOffset,
                ref mAccountsFound,
                aList,
                aRequestSize,
                aTotal);

            ProcessEntity(
                "lead",
                ref mLeadsDone,
                ref mLeadsOffset,
                ref mLeadsFound,
                aList,
                aRequestSize,
                aTotal);

            // The reported index is the number of records found across the three types, not the
            // row count: a contact with two distinct phones counts once but adds two rows.
            aIndex = mContactsFound + mAccountsFound + mLeadsFound;

            // Returns true while any of the three types is unfinished. For example, contacts and
            // accounts done with leads pending gives !(true) || !false = true; only all three done
            // gives false.
            return !(mContactsDone && mAccountsDone) || !mLeadsDone;
        }

        /// <summary>
        /// Runs one entity type for the current request. It creates a fresh bulk job on every call,
        /// then fetches pages into aList while there is room and the type is not done. Every
        /// exception is reported with the entity name through LogErrorAndThrow.
        /// </summary>
        protected void ProcessEntity(
            string aEntityName,
            ref bool aEntityDone,
            ref int aEntitiesOffset,
            ref int aEntitiesFound,
            List<string[]> aList,
            int aRequestSize,
            int? Total)
        {
            try
            {
                // The job is created before the loop condition is checked, so it is created even
                // when the entity is already done or aList is already full.
                CreateEntityJob(aEntityName, out string JobId);

                // The room check comes before each page is fetched. A single iteration can add
                // more rows than the remaining room.
                while (aList.Count < aRequestSize && !aEntityDone)
                {
                    AddNeoCrmDatasourceRows(aList, aEntityName, JobId, ref aEntityDone, ref aEntitiesOffset, ref aEntitiesFound);
                    // Progress is reported as the combined record count of all three types,
                    // against the caller's total.
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, (mLeadsFound + mContactsFound + mAccountsFound), Total);
                }
            }
            catch (DatasourceHttpException HttpEx)
            {
                // A 401 gets its own message that includes the server's response body, so token
                // problems can be told apart from other HTTP errors.
                if (HttpEx.ResponseCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    LogErrorAndThrow("Error querying " + aEntityName + ": NeoCRM returned 401-Unauthorized." + " The provided token is invalid" + " - Server response: " + HttpEx.ResponseBody);
                }

                LogErrorAndThrow("Error querying " + aEntityName + ": " + HttpEx.Message);
            }
            catch (Exception Ex)
            {
                // The inner exception's message is appended because the wrapped errors from the
                // HTTP and JSON helpers may carry the useful detail there.
                LogErrorAndThrow("Error querying " + aEntityName + ": " + Ex.Message + ". " +
                    ((Ex.InnerException != null) ? Ex.InnerException.Message : "")
                );
            }
        }

        /// <summary>
        /// Fetches one page of one entity type. It creates a batch for the current offset, waits
        /// until that batch completes, downloads the batch result and hands the body to the reader
        /// for that type. The reader updates the done flag, the offset and the found count through
        /// the ref parameters.
        /// </summary>
        protected void AddNeoCrmDatasourceRows(
            List<string[]> aList,
            string aEntityName,
            string aJobId,
            ref bool aEntitiesDone,
            ref int aEntitiesOffset,
            ref int aEntitiesFound)
        {
            // A new batch is posted for each page. The offset is embedded in its query, so the
            // offset must be advanced only by the readers, after a page is consumed.
            string BatchId = GetBatchId(aEntityName, aEntitiesOffset, aJobId);
            // Blocks, polling, until the batch state is completed; it throws on failed, timeout,
            // unknown states or when retries run out.
            CheckBatchState(BatchId);

            try
            {
                string ResponseBody;

                HttpGet(
                    mBaseApiUrl + "/rest/bulk/v2/batch/" + BatchId + "/result",
                    null,
                    "application/json",
                    GetNeoCrmAuthHeader(),
                    cHttpTimeoutInSeconds,
                    out ResponseBody
                    );

                // A blank result body ends this entity instead of being parsed.
                if (string.IsNullOrWhiteSpace(ResponseBody))
                {
                    aEntitiesDone = true;
                    return;
                }

                // An entity name outside these three cases leaves the list and paging state
                // untouched.
                switch (aEntityName)
                {
                    case "contact":
                        ReadContactsResponse(ResponseBody, ref aEntitiesDone, ref aEntitiesOffset, ref aEntitiesFound, aList);
                        break;
                    case "account":
                        ReadAccountsResponse(ResponseBody, ref aEntitiesDone, ref aEntitiesOffset, ref aEntitiesFound, aList);
                        break;
                    case "lead":
                        ReadLeadsResponse(ResponseBody, ref aEntitiesDone, ref aEntitiesOffset, ref aEntitiesFound, aList);
                        break;
                }
            }
            catch (DatasourceHttpException HttpEx) when (HttpEx.ResponseCode == System.Net.HttpStatusCode.NotFound)
            {
                // If the batch result is not found, we assume it has been completed
                aEntitiesDone = true;
                return;
            }
            catch
            {
                // Any other exception, including non-404 HTTP errors, goes unchanged to
                // ProcessEntity's handlers.
                throw;
            }
        }
        /// <summary>
        /// Maps a contact page to rows. Entries without an id or without any number left in the
        /// phone set are skipped. Each remaining contact counts once in ContactsFound and adds one
        /// row per number in the set. The page size then decides whether paging continues.
        /// </summary>
        protected void ReadContactsResponse(string aResponseBody, ref bool ContactsDone, ref int ContactsOffset, ref int ContactsFound, List<string[]> aList)
        {
            GetNeoCrmResponse <NeoCrmContact> ResponseObj;

            try
            {
                ResponseObj = JsonConvert.DeserializeObject<GetNeoCrmResponse<NeoCrmContact>>(aResponseBody);
            }
            catch (JsonException ex)
            {
                // The raw body is put into the message to make malformed replies visible in the
                // logs.
                throw new Exception("Deserialization failed: " + ex.Message + ". Response: " + aResponseBody);
            }

            if (ResponseObj?.result?.records == null || ResponseObj.result.records.Count == 0)
            {
                ContactsDone = true;
            }
            else
            {
                foreach (NeoCrmContact Entry in ResponseObj.result.records)
                {
                    if (!Entry.id.HasValue)
                    {
                        continue;
                    }

                    // A new set per record. Its Count decides whether the record yields rows, and
                    // its contents are the phone values written to the rows.
                    HashSetPhones NumbersToCall = new HashSetPhones();

                    NumbersToCall.Add(Entry.phone);
                    NumbersToCall.Add(Entry.mobile);
                    NumbersToCall.Add(Entry.whatsAppAccountPhoneNum);

                    if (NumbersToCall.Count > 0)
                    {
                        ContactsFound++;

                        string Id = Entry.id.Value.ToString();
                        string Email = Entry.email ?? string.Empty;
                        string DisplayName = Entry.contactName ?? string.Empty;
                        string Department = Entry.depart ?? string.Empty;
                        // The popup link is built from mInstanceUrl, the web host chosen in
                        // InitializeDatasource, and the record id is used twice, in the path and
                        // in the recordId query parameter.
                        string PopUpUri = $"{mInstanceUrl}/bff/neoweb#/entityDetail/contact/{Id}?objectApiKey=contact&recordId={Id}";
                        // Contacts carry no address, postal code, organization or city, so those
                        // columns are filled with empty strings to keep all rows at the same
                        // width.
                        string Type = "Contact";
                        string Address = string.Empty;
                        string PostalCode = string.Empty;
                        string Organization = string.Empty;
                        string City = string.Empty;

                        foreach (string PhoneNumber in NumbersToCall)
                        {
                            AddNeoCrmRecord(
                                aList, PhoneNumber, Id, Email, DisplayName, Department, PopUpUri,
                                Type, Address, PostalCode, Organization, City
                            );
                        }
                    }
                }

                // A short page means the query has no more rows. For example, 4,999 records ends
                // contacts, while exactly 5,000 moves the offset from 0 to 5000 and fetches
                // another page, which may come back empty and end paging then.
                if (ResponseObj.result.records.Count < cPageSizeLimit)
                {
                    ContactsDone = true;
                }
                else
                {
                    ContactsOffset += cPageSizeLimit;
                }
            }
        }

        /// <summary>
        /// Same flow as the contact reader, for accounts. Only phone and whatsAppAccountPhoneNum
        /// are phone candidates. Address and zipCode are filled in, Department and Organization
        /// stay empty.
        /// </summary>
        protected void ReadAccountsResponse(string aResponseBody, ref bool AccountsDone, ref int AccountsOffset, ref int AccountsFound, List<string[]> aList)
        {
            GetNeoCrmResponse <NeoCrmAccount> ResponseObj;

            try
            {
                ResponseObj = JsonConvert.DeserializeObject<GetNeoCrmResponse<NeoCrmAccount>>(aResponseBody);
            }
            catch (JsonException ex)
            {
                throw new Exception("Deserialization failed: " + ex.Message + ". Response: " + aResponseBody);
            }

            if (ResponseObj?.result?.records == null || ResponseObj.result.records.Count == 0)
            {
                AccountsDone = true;
            }
            else
            {
                foreach (NeoCrmAccount Entry in ResponseObj.result.records)
                {
                    if (!Entry.id.HasValue)
                    {
                        continue;
                    }

                    HashSetPhones NumbersToCall = new HashSetPhones();

                    NumbersToCall.Add(Entry.phone);
                    NumbersToCall.Add(Entry.whatsAppAccountPhoneNum);

                    if (NumbersToCall.Count > 0)
                    {
                        AccountsFound++;

                        string Id = Entry.id.Value.ToString();
                        // The Email column for accounts comes from customItem172__c, not from an
                        // email field.
                        string Email = Entry.customItem172__c ?? string.Empty;
                        string DisplayName = Entry.accountName ?? string.Empty;
                        string Department = string.Empty;
                        string PopUpUri = $"{mInstanceUrl}/bff/neoweb#/entityDetail/account/{Id}?objectApiKey=account&recordId={Id}";
                        string Type = "Account";
                        string Address = Entry.address ?? string.Empty;
                        string PostalCode = Entry.zipCode ?? string.Empty;
                        string Organization = string.Empty;
                        string City = string.Empty;

                        foreach (string PhoneNumber in NumbersToCall)
                        {
                            AddNeoCrmRecord(
                                aList, PhoneNumber, Id, Email, DisplayName, Department, PopUpUri,
                                Type, Address, PostalCode, Organization, City
                            );
                        }
                    }
                }

                // Same end-of-data rule as contacts: fewer than cPageSizeLimit records finishes
                // accounts, otherwise the offset moves by one page.
                if (ResponseObj.result.records.Count < cPageSizeLimit)
                {
                    AccountsDone = true;
                }
                else
                {
                    AccountsOffset += cPageSizeLimit;
                }
            }
        }

        /// <summary>
        /// Lead version of the reader. It fills every column, taking Organization from companyName
        /// and City from customItem159__c. Unlike the other two readers it also skips null entries.
        /// </summary>
        protected void ReadLeadsResponse(string aResponseBody, ref bool LeadsDone, ref int LeadsOffset, ref int LeadsFound, List<string[]> aList)
        {
            GetNeoCrmResponse<NeoCrmLead> ResponseObj;

            try
            {
                ResponseObj = JsonConvert.DeserializeObject<GetNeoCrmResponse<NeoCrmLead>>(aResponseBody);
            }
            catch (JsonException ex)
            {
                throw new Exception("Deserialization failed: " + ex.Message + ". Response: " + aResponseBody);
            }

            if (ResponseObj?.result?.records == null || ResponseObj.result.records.Count == 0)
            {
                LeadsDone = true;
            }
            else
            {
                foreach (NeoCrmLead Entry in ResponseObj.result.records)
                {
                    if ((Entry is null) || (!Entry.id.HasValue))
                    {
                        continue;
                    }

                    // Lead phone candidates are added in the order phone, WhatsApp number, mobile.
                    HashSetPhones NumbersToCall = new HashSetPhones();

                    NumbersToCall.Add(Entry.phone);
                    NumbersToCall.Add(Entry.whatsAppAccountPhoneNum);
                    NumbersToCall.Add(Entry.mobile);

                    if (NumbersToCall.Count > 0)
                    {
                        LeadsFound++;

                        string Id = Entry.id.Value.ToString();
                        string Email = Entry.email ?? string.Empty;
                        string DisplayName = Entry.name ?? string.Empty;
                        string Department = Entry.depart ?? string.Empty;
                        string PopUpUri = $"{mInstanceUrl}/bff/neoweb#/entityDetail/lead/{Id}?objectApiKey=lead&recordId={Id}";
                        string Type = "Lead";
                        string Address = Entry.address ?? string.Empty;
                        string PostalCode = Entry.zipCode ?? string.Empty;
                        string Organization = Entry.companyName ?? string.Empty;
                        string City = Entry.customItem159__c ?? string.Empty;

                        foreach (string PhoneNumber in NumbersToCall)
                        {
                            AddNeoCrmRecord(
                                aList, PhoneNumber, Id, Email, DisplayName, Department, PopUpUri,
                                Type, Address, PostalCode, Organization, City
                            );
                        }
                    }
                }

                // Same end-of-data rule as the other readers: a short page finishes leads, a full
                // page advances the offset by cPageSizeLimit.
                if (ResponseObj.result.records.Count < cPageSizeLimit)
                {
                    LeadsDone = true;
                }
                else
                {
                    LeadsOffset += cPageSizeLimit;
                }
            }
        }

        /// <summary>
        /// Declares the eleven output columns. Their order must match the order in which
        /// AddNeoCrmRecord builds each row, because rows are plain string arrays matched by
        /// position.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField() { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "ID", FieldLabel = "ID", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Department", FieldLabel = "Department", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "PostalCode", FieldLabel = "PostalCode", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            // Organization and City use their own field types rather than String.
            AddDatasourceField(new TDatasourceField() { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
        }

        /// <summary>
        /// Reads and checks the settings, picks the API and web hosts from TenantEnvironment, then
        /// passes the settings on to the base initialization. It must run before any query, because
        /// the URLs used everywhere else are set here.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            // If the JSON deserializes to null, ValidateSettings rejects it with "Invalid NeoCRM
            // Datasource settings".
            mSettings = JsonConvert.DeserializeObject<NeoCrmSettings>(aJsonDatasourceSettings);

            ValidateSettings();

            // This API host is only the starting value: a successful GetTokens replaces
            // mBaseApiUrl with the token reply's instance_uri.
            mBaseApiUrl = string.IsNullOrWhiteSpace(mSettings.TenantEnvironment) ?
                "https://api.xiaoshouyi.com" : "https://api-" + mSettings.TenantEnvironment + ".xiaoshouyi.com";

            // The web host used for popup links is fixed here and is not changed by GetTokens.
            mInstanceUrl = string.IsNullOrWhiteSpace(mSettings.TenantEnvironment) ?
                "https://crm.xiaoshouyi.com" : "https://crm-" + mSettings.TenantEnvironment + ".xiaoshouyi.com";

            // The base class receives the re-serialized settings object rather than the original
            // string.
            base.InitializeDatasource(
                JsonConvert.SerializeObject(mSettings),
                aFullImport
                );

            // The access token is blanked in the local settings copy only after the base
            // initialization has been given the serialized settings. Requests use mAccessToken
            // through GetNeoCrmAuthHeader.
            mSettings.AccessToken = "";
        }

        /// <summary>
        /// Throws ArgumentException for null settings, then for a blank client secret, then for a
        /// blank client ID; the first failure wins.
        /// </summary>
        private void ValidateSettings()
        {
            if (mSettings == null)
                throw new ArgumentException("Invalid NeoCRM Datasource settings");

            if (string.IsNullOrWhiteSpace(mSettings.ClientSecret))
                throw new ArgumentException("Missing setting: Client secret");

            if (string.IsNullOrWhiteSpace(mSettings.ClientId))
                throw new ArgumentException("Missing setting: Client ID");
        }

        /// <summary>
        /// Type and ID stay enabled whatever the column selection; both identifiers must match
        /// those declared in CreateDatasourceFields.
        /// </summary>
        protected override List<string> GetAlwaysEnabledFields()
        {
            return new List<string>
            {
                "Type",
                "ID"
            };
        }

        /// <summary>
        /// Builds a new bearer header from the current mAccessToken on each call, so a token
        /// replaced by GetTokens is picked up by the next request.
        /// </summary>
        protected Dictionary<string, string> GetNeoCrmAuthHeader()
        {
            return new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + mAccessToken }
            };
        }

        /// <summary>
        /// Appends one row in the column order of CreateDatasourceFields, after trimming each
        /// value. The readers pass empty strings instead of nulls for every text column.
        /// </summary>
        protected void AddNeoCrmRecord(
            List<string[]> aList,
            string aPhonenumber,
            string aId,
            string aEmail,
            string aDisplayName,
            string aDepartment,
            string aPopUpUri,
            string aType,
            string aAddress,
            string aPostalCode,
            string aOrganization,
            string aCity)
        {
                List<string> ListStr = new List<string>();

                ListStr.Add(aPhonenumber);
                ListStr.Add(aId);
                ListStr.Add(aEmail);
                ListStr.Add(aDisplayName);
                ListStr.Add(aDepartment);
                ListStr.Add(aPopUpUri);
                ListStr.Add(aType);
                ListStr.Add(aAddress);
                ListStr.Add(aPostalCode);
                ListStr.Add(aOrganization);
                ListStr.Add(aCity);
                // Trimming calls Trim on every element, so each value must be non-null at this
                // point.
                ListStr = ListStr.Select(d => d.Trim()).ToList();
                aList.Add(ListStr.ToArray());
        }

        /// <summary>
        /// Posts a bulk job of type query for one entity with JSON batch content and returns its
        /// id. It throws when the body is empty, cannot be parsed, or has no id.
        /// </summary>
        protected void CreateEntityJob(string aEntityName, out string JobId)
        {
            try
            {
                // Assigned first so the out parameter has a value on every path.
                JobId = string.Empty;

                // The entity name is concatenated into the JSON as is; the three names used by
                // this class contain no characters that need escaping.
                string RequestBody =
                @"{
                    ""data"": {
                        ""operation"": ""query"",
                        ""object"": """ + aEntityName + @""",
                        ""batchContentType"": ""JSON""
                        }
                    }";

                string ResponseBody;

                HttpPost(
                    mBaseApiUrl + "/rest/bulk/v2/job", 
                    RequestBody, 
                    "application/json", 
                    Encoding.UTF8, 
                    null, 
                    "application/json", 
                    GetNeoCrmAuthHeader(), 
                    cHttpTimeoutInSeconds, 
                    out ResponseBody);

                if (string.IsNullOrWhiteSpace(ResponseBody))
                {
                    throw new Exception("Creating " + aEntityName + " job failed: empty response");
                }

                NeoCrmCreateJobResponse ResponseObj;

                try
                {
                    ResponseObj = JsonConvert.DeserializeObject<NeoCrmCreateJobResponse>(ResponseBody);
                }
                catch (JsonException ex)
                {
                    throw new Exception("Deserialization failed: " + ex.Message + ". Response: " + ResponseBody);
                }

                if (string.IsNullOrWhiteSpace(ResponseObj?.result?.id))
                {
                    throw new Exception("Received a null job ID for: " + aEntityName);
                }

                JobId = ResponseObj.result.id;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Posts one batch to the job for the page starting at aEntityOffset and returns its batch
        /// id. An empty reply, unparsable JSON or a blank batchId throws.
        /// </summary>
        protected string GetBatchId(string aEntityName, int aEntityOffset, string aJobId)
        {
            string EndPoint = mBaseApiUrl + "/rest/bulk/v2/batch";
            string RequestBody = GetBatchIdRequestBody(aEntityName, aEntityOffset, aJobId);

            try
            {
                string ResponseBody;

                HttpPost(EndPoint, RequestBody, "application/json", Encoding.UTF8, null, "application/json", GetNeoCrmAuthHeader(), cHttpTimeoutInSeconds, out ResponseBody);

                if (string.IsNullOrWhiteSpace(ResponseBody))
                {
                    throw new Exception("Creating " + aEntityName + " Task failed: empty response");
                }

                NeoCrmCreateTaskResponse ResponseObj;

                try
                {
                    ResponseObj = JsonConvert.DeserializeObject<NeoCrmCreateTaskResponse>(ResponseBody);
                }
                catch (JsonException ex)
                {
                    throw new Exception("Deserialization failed: " + ex.Message + ". Response: " + ResponseBody);
                }

                if (string.IsNullOrWhiteSpace(ResponseObj?.result?.batchId))
                {
                    throw new Exception("Received a null batch ID for: " + aEntityName);
                }

                return ResponseObj.result.batchId;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the batch JSON with a fixed field list for each entity type. Doubled braces
        /// escape literal braces in string.Format. {1},{2} become the limit offset and size; for
        /// example offset 10000 gives "limit 10000,5000". An unknown entity name yields an empty
        /// string.
        /// </summary>
        protected string GetBatchIdRequestBody(string aEntityName, int aEntityOffset, string aJobId)
        {
            string RequestBody = string.Empty;

            switch (aEntityName)
            {
                case "account":
                    RequestBody = string.Format(@"{{
                        ""data"": {{
                            ""jobId"": ""{0}"",
                            ""datas"": [
                                {{
                                    ""q"": ""select accountName, id, phone, address, zipCode, whatsAppAccountPhoneNum, customItem172__c from account limit {1},{2}""
                                }}
                            ]
                        }}
                     }}",
                                                aJobId, aEntityOffset, cPageSizeLimit);
                    break;
                case "contact":
                    RequestBody = string.Format(@"{{
                        ""data"": {{
                            ""jobId"": ""{0}"",
                            ""datas"": [
                                {{
                                    ""q"": ""select depart, id, phone, mobile, email, contactName,whatsAppAccountPhoneNum from contact limit {1},{2}""
                                }}
                            ]
                        }}
                     }}",
                                                aJobId, aEntityOffset, cPageSizeLimit);
                    break;
                case "lead":
                    RequestBody = string.Format(@"{{
                        ""data"": {{
                            ""jobId"": ""{0}"",
                            ""datas"": [
                                {{
                                    ""q"": ""select id,name,companyName,depart,phone,mobile,email,address,zipCode,whatsAppAccountPhoneNum,customItem159__c from lead limit {1},{2}""
                                }}
                            ]
                        }}
                     }}",
                                                aJobId, aEntityOffset, cPageSizeLimit);
                    break;
            }
            return RequestBody;
        }

        /// <summary>
        /// Caption shown for this datasource.
        /// </summary>
        protected override string DatasourceCaption()
        {
            return "NeoCrm";
        }

        /// <summary>
        /// Exchanges a refresh token for new tokens and returns the new access token, or an empty
        /// string when none was obtained. On success it also resets the API host and the expiry
        /// time.
        /// </summary>
        protected override string GetTokens(string aRefreshToken)
        {
            // Both tokens are cleared first, so a blank refresh token or a failed exchange leaves
            // them empty and the method returns an empty string.
            mAccessToken = "";
            mRefreshToken = "";

            if (!string.IsNullOrWhiteSpace(aRefreshToken))
            {
                // Form-encoded body; each value goes through Uri.EscapeDataString so characters
                // such as & or = in the secret or token cannot split the fields.
                string RequestBody =
                    "grant_type=refresh_token&client_id=" + Uri.EscapeDataString(mSettings.ClientId) +
                    "&client_secret=" + Uri.EscapeDataString(mSettings.ClientSecret) +
                    "&refresh_token=" + Uri.EscapeDataString(aRefreshToken);

                // The login host follows the same TenantEnvironment rule as the API and web hosts.
                var EndPoint = string.IsNullOrWhiteSpace(mSettings.TenantEnvironment) ?
                    "https://login.xiaoshouyi.com/auc/oauth2/token" :
                    "https://login-" + mSettings.TenantEnvironment + ".xiaoshouyi.com/auc/oauth2/token";

                try
                {
                    string ResponseBody;

                    // No auth header is sent here; the client credentials travel in the form body.
                    HttpPost(EndPoint, RequestBody, "application/x-www-form-urlencoded", Encoding.UTF8, null,
                        "application/json", null, cHttpTimeoutInSeconds, out ResponseBody);

                    GetNeoCrmAccessTokenResponse ResponseObj = null;

                    try
                    {
                        ResponseObj = JsonConvert.DeserializeObject<GetNeoCrmAccessTokenResponse>(ResponseBody);
                    }
                    catch (JsonException JsonEx)
                    {
                        LogErrorAndThrow("Invalid NeoCRM token response: " + JsonEx.Message);
                    }

                    if (ResponseObj == null)
                    {
                        LogErrorAndThrow("NeoCRM returned an empty token response.");
                    }

                    // A reported error takes priority over any tokens in the same reply; a reply
                    // that has no error but lacks any of the three required values is treated as
                    // invalid.
                    if (!string.IsNullOrWhiteSpace(ResponseObj.error_description))
                    {
                        LogErrorAndThrow("Failed to get tokens from NeoCRM, Error: " + ResponseObj.error_description);
                    }
                    else if (
                        !string.IsNullOrWhiteSpace(ResponseObj.access_token) &&
                        !string.IsNullOrWhiteSpace(ResponseObj.refresh_token) &&
                        !string.IsNullOrWhiteSpace(ResponseObj.instance_uri))
                    {
                        mAccessToken = ResponseObj.access_token;
                        mRefreshToken = ResponseObj.refresh_token;

                        // Later job, batch and status requests go to the instance host returned
                        // with the token, not to the host chosen in InitializeDatasource.
                        mBaseApiUrl = ResponseObj.instance_uri;

                        // A scheme is prepended when the value does not start with "http", so a
                        // bare host name becomes an https address.
                        mBaseApiUrl = mBaseApiUrl.StartsWith("http")
                            ? mBaseApiUrl
                            : "https://" + mBaseApiUrl;

                        if (ResponseObj.expires_in.HasValue)
                        {
                            // The expiry is an absolute UTC time; for example expires_in 7200 sets
                            // it two hours after now.
                            mTokenExpiresAt = DateTime.UtcNow.AddSeconds(ResponseObj.expires_in.Value);
                        }
                    }
                    else
                    {
                        LogErrorAndThrow("Invalid response Received from NeoCRM, Response: " + ResponseBody);
                        return String.Empty;
                    }
                } 
                catch (DatasourceHttpException ex)
                {
                    // HTTP failures of the token call are only logged as a warning. The method
                    // then returns the cleared, empty access token instead of throwing.
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "NeoCRM refreshing token failed. Error=" + ex.ResponseError);
                }
            }

            return mAccessToken;
        }

        /// <summary>
        /// Polls the batch state up to five times with a 2000 ms sleep after each attempt. It
        /// returns on completed, keeps polling on queued or inprocess, and throws on failed,
        /// timeout, unknown or missing states and on HTTP errors.
        /// </summary>
        protected void CheckBatchState(string aBatchId) 
        { 
            const int maxRetries = 5;
            const int retryDelayMs = 2000;

            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    string ResponseBody;
                    
                    HttpGet(
                        mBaseApiUrl + "/rest/bulk/v2/batch/" + aBatchId,
                        null,
                        "application/json",
                        GetNeoCrmAuthHeader(),
                        cHttpTimeoutInSeconds,
                        out ResponseBody
                    );

                    GetNeoCrmBatchStatusResponse BatchStatusResponse = null;

                    try
                    {
                        BatchStatusResponse = JsonConvert.DeserializeObject<GetNeoCrmBatchStatusResponse>(ResponseBody);
                    }
                    catch (JsonException JsonEx)
                    {
                        throw new Exception("Invalid NeoCRM checking batch response: " + JsonEx.Message);
                    }

                    if (BatchStatusResponse == null)
                    {
                        throw new Exception("NeoCRM returned an empty checking batch response.");
                    }

                    if (string.IsNullOrWhiteSpace(BatchStatusResponse.result?.state))
                    {
                        throw new Exception("Received a null state for batch ID: " + aBatchId);
                    }

                    // The state is lowercased, so mixed-case replies such as "Completed" still
                    // match the cases below.
                    string State = BatchStatusResponse.result.state.ToLower();

                    switch (State)
                    {
                        case "completed":
                            return;
                        case "failed":
                            throw new Exception("Batch " + aBatchId + " failed to process.");
                        case "timeout":
                            throw new Exception("Batch " + aBatchId + " timed out.");
                        // Only these two states lead to another poll; they fall through to the
                        // sleep after the try block.
                        case "queued":
                        case "inprocess":
                            break;
                        default:
                            throw new Exception("Batch " + aBatchId + " returned an unknown state: " + State);
                    }
                }
                catch (DatasourceHttpException HttpEx)
                {
                    // HTTP errors while polling are wrapped in a plain Exception, so ProcessEntity
                    // handles them in its generic branch and not as a 401.
                    throw new Exception("Error checking batch " + aBatchId + " status: " + HttpEx.Message);
                }

                // Thread.Sleep blocks the calling thread. The sleep also runs after the fifth
                // attempt, before the timeout exception is thrown.
                Thread.Sleep(retryDelayMs);
            }

            // The reported wait is computed from the constants: 5 × 2000 / 1000 = 10 seconds.
            throw new Exception("Batch " + aBatchId + " did not complete within the expected time" + 
                $" ({maxRetries * retryDelayMs / 1000} seconds).");
        }

        /// <summary>
        /// Answers info queries. Only "ActiveSettings" is recognized; it returns the current access
        /// token, its expiry time and both hosts, and any other key returns null.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            FireLogEvent(TDatasourceLogLevelEnum.Info, "DatasourceGetInfo (Info=" + aInfo + ")");

            switch (aInfo)
            {
                case "ActiveSettings":
                    Dictionary<string, object> result = new Dictionary<string, object>();

                    // These values reflect the most recent GetTokens and InitializeDatasource
                    // calls, so the base URL is the instance URL once a token exchange has
                    // succeeded.
                    result["AccessToken"] = mAccessToken;
                    result["TokenExpiresAt"] = mTokenExpiresAt;
                    result["InstanceUrl"] = mInstanceUrl;
                    result["BaseApiUrl"] = mBaseApiUrl;

                    return result;
                default:
                    return null;
            }
        }
    }
}
