/*
 * Imports contacts from a remote REST API as phone-keyed rows for the datasource framework. A
 * refresh token from the settings is exchanged by GetTokens for an access token, which
 * GetAuthHeader attaches as a bearer header to every GET. Before rows are read,
 * ValidateGetDataRequest loads the company id-to-name map that both row builders use for the
 * Organization column. AddDatasourceRows then pages through relations and, once they are
 * exhausted, through users. It keeps page numbers, done flags and found counters in fields so each
 * call resumes where the last one stopped. Every row follows the eleven-column layout declared in
 * CreateDatasourceFields.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BravaLor.Datasource2;

namespace BELMEVIODatasourceAdminPulse
{
    /// <summary>
    /// Settings persisted for the datasource. Only RefreshToken must be present:
    /// InitializeDatasource rejects a blank one and clears AccessToken after handing the settings
    /// to the base class.
    /// </summary>
    public class AdminPulseSettings
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// One page of the relations endpoint. A null or empty results list is what ends relation
    /// paging.
    /// </summary>
    public class AdminPulseGetRelationsResponse
    {
        public List<AdminPulseGetRelationsResponseItem> results { get; set; }
    }
    public class AdminPulseGetRelationsResponseItem
    {
        public string id { get; set; }
        public string companyId { get; set; }
        /// <summary>
        /// Numeric relation kind. AddDatasourceRowsRelations maps 0, 1 and 2 to text, and any other
        /// value gives an empty Type.
        /// </summary>
        public int type { get; set; }
        public string displayName { get; set; }
        public string country { get; set; }
        public string addressStreet { get; set; }
        public string addressStreet2 { get; set; }
        public string addressCity { get; set; }
        public string addressZipCode { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string mobile { get; set; }
    }

    /// <summary>
    /// One element of the JSON array the companies endpoint returns. GetCompanies deserializes a
    /// list of these, not a wrapper object.
    /// </summary>
    public class AdminPulseGetCompaniesResponse
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// One page of the users endpoint, paged the same way as relations.
    /// </summary>
    public class AdminPulseGetUsersResponse
    {
        public List<AdminPulseGetUsersResponseItem> results { get; set; }
    }
    public class AdminPulseGetUsersResponseItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string companyId { get; set; }
    }

    public class TDatasourceAdminPulse : TDatasourceBaseOAuth
    {
        private AdminPulseSettings mSettings;
        /// <summary>
        /// Holds the construction time and moves only when GetTokens succeeds. DatasourceGetInfo
        /// reports it as ExpireAt.
        /// </summary>
        private DateTime mTokenExpiresAt = DateTime.UtcNow;

        private const int cTimeOut = 30;
        private const string cAdminPulseBaseApiUrl = "https://api.adminpulse.be";
        private const string cAdminPulseAppUrl = "https://app.adminpulse.be";

        /// <summary>
        /// Company id-to-name map. GetCompanies rebuilds it on each validated data request, and
        /// both row builders read it for the Organization column.
        /// </summary>
        private Dictionary<string, string> mCompanies;

        /// <summary>
        /// Paging cursor for relations. mRelationsPage is the zero-based next page to request, and
        /// mRelationsDone stops the loop. mRelationsFound counts relations that produced rows, not
        /// the rows themselves.
        /// </summary>
        private bool mRelationsDone = false;
        private int mRelationsPage = 0;
        /// <summary>
        /// Page size requested from both endpoints. It is also the threshold that detects the last
        /// page, since a page shorter than this ends paging.
        /// </summary>
        private const int cPageSize = 100;
        private int mRelationsFound = 0;

        /// <summary>
        /// Same cursor as for relations, applied to users.
        /// </summary>
        private bool mUsersDone = false;
        private int mUsersPage = 0;
        private int mUsersFound = 0;

        /// <summary>
        /// Fills aList until it holds at least aRequestSize rows or both sources are exhausted. A
        /// whole page is added at once, so the list can overshoot: with aRequestSize 50, one page
        /// of 100 relations that each have a distinct phone and mobile adds 200 rows. Users are
        /// fetched only after mRelationsDone is set and room remains, so a call can end with the
        /// users cursor untouched.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                while (aList.Count < aRequestSize && !mRelationsDone)
                {
                    AddDatasourceRowsRelations(aList);
                    // Progress counts found records across both sources, not rows.
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRelationsFound + mUsersFound, aTotal);
                }
            }
            catch (DatasourceHttpException e)
            {
                // A 401 gets a message pointing at the access token. Other HTTP failures get the
                // generic message with the server body.
                if (e.ResponseCode == HttpStatusCode.Unauthorized)
                {
                    LogErrorAndThrow("Error querying relations: Admin Pulse returned 401-Unauthorized. The provided access token is invalid - Server response: " + e.ResponseBody);
                }
                LogErrorAndThrow("Error querying relations: Server response: " + e.ResponseBody);
            }

            try
            {
                while (aList.Count < aRequestSize && !mUsersDone)
                {
                    AddDatasourceRowsUsers(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mRelationsFound + mUsersFound, aTotal);
                }
            }
            catch (DatasourceHttpException e)
            {
                if (e.ResponseCode == HttpStatusCode.Unauthorized)
                {
                    LogErrorAndThrow("Error querying users: Admin Pulse returned 401-Unauthorized. The provided access token is invalid - Server response: " + e.ResponseBody);
                }
                LogErrorAndThrow("Error querying users: Server response: " + e.ResponseBody);
            }

            // aIndex reports found records rather than rows, so a relation with two distinct
            // numbers adds one here but two rows.
            aIndex = mRelationsFound + mUsersFound;
            // More data remains while either cursor is not done.
            return !mRelationsDone || !mUsersDone;
        }

        /// <summary>
        /// Requests the current relations page and turns each usable relation into one row per
        /// distinct phone number. It then advances the cursor or closes it.
        /// </summary>
        protected void AddDatasourceRowsRelations(List<string[]> aList)
        {
            string url = $"https://api.adminpulse.be/relations?page={mRelationsPage.ToString()}&pageSize={cPageSize.ToString()}";
            HttpGet(url, null, "application/json", GetAuthHeader(), cTimeOut, out string response, 1, 2);
            AdminPulseGetRelationsResponse data = null;
            try
            {
                data = JsonConvert.DeserializeObject<AdminPulseGetRelationsResponse>(response);
            }
            catch (JsonException ex)
            {
                LogErrorAndThrow("Received an invalid response object, " + ex);
            }
            // An empty or missing page ends paging. This also covers a total that is an exact
            // multiple of cPageSize, where the page after the last full one comes back empty.
            if (data == null || data.results == null || data.results.Count == 0)
            {
                mRelationsDone = true;
                return;
            }

            foreach (AdminPulseGetRelationsResponseItem item in data.results)
            {
                // Relations without an id, or with neither phone nor mobile, produce no rows and
                // are not counted.
                if (((item == null) || (string.IsNullOrWhiteSpace(item.id))) || (string.IsNullOrWhiteSpace(item.phone) && string.IsNullOrWhiteSpace(item.mobile)))
                    continue;

                mRelationsFound++;
                string ID = item.id;
                // A blank or unknown company id yields an empty Organization instead of a lookup
                // failure.
                string Organization = string.IsNullOrWhiteSpace(item.companyId) ? string.Empty : (mCompanies.ContainsKey(item.companyId) ? mCompanies[item.companyId] : string.Empty);
                string Type = item.type == 0 ? "Company" : (item.type == 1 ? "Sole proprietor" : (item.type == 2 ? "Person" : string.Empty));
                string DisplayName = item.displayName ?? string.Empty;
                string Country = item.country ?? string.Empty;
                // Joins the street parts with a space, then trims so a missing part leaves no
                // stray space. "Main 1" and null give "Main 1"; both null give "".
                string Address = $"{(item.addressStreet ?? string.Empty)} {(item.addressStreet2 ?? string.Empty)}".Trim();
                string City = item.addressCity ?? string.Empty;
                string PostalCode = item.addressZipCode ?? string.Empty;
                string Email = item.email ?? string.Empty;
                // Deep link into the web app for this relation, emitted as the PopUpUri column.
                string Popup = $"{cAdminPulseAppUrl}/#/relations/detail/{ID}";

                // The set drops a phone string identical to the mobile, so "0470 11 22 33" in both
                // fields yields one row. Comparison is exact, so "0470112233" and "0470 11 22 33"
                // still give two rows.
                HashSet<string> phones = new HashSet<string>();
                if (!string.IsNullOrWhiteSpace(item.mobile))
                    phones.Add(item.mobile);

                if (!string.IsNullOrWhiteSpace(item.phone))
                    phones.Add(item.phone);

                foreach (string phone in phones)
                {
                    // Column order must match CreateDatasourceFields, with phone first and
                    // PopUpUri last.
                    List<string> fields = new List<string>();
                    fields.Add(phone);
                    fields.Add(ID);
                    fields.Add(Organization);
                    fields.Add(Type);
                    fields.Add(DisplayName);
                    fields.Add(Country);
                    fields.Add(Address);
                    fields.Add(City);
                    fields.Add(PostalCode);
                    fields.Add(Email);
                    fields.Add(Popup);

                    // Every field is trimmed. None is null here because each value was defaulted
                    // to an empty string above or checked non-blank.
                    aList.Add(fields.Select(d => d.Trim()).ToArray());
                }
            }

            // With 250 relations, pages 0 and 1 return 100 each and advance the page, and page 2
            // returns 50 and sets done: three requests in all.
            if (data.results.Count < cPageSize)
                mRelationsDone = true;
            else
                mRelationsPage++;
        }

        /// <summary>
        /// Pages like the relations builder, but each user gives at most one row, keyed on phone.
        /// No second number is read.
        /// </summary>
        protected void AddDatasourceRowsUsers(List<string[]> aList)
        {
            string url = $"https://api.adminpulse.be/users?page={mUsersPage.ToString()}&pageSize={cPageSize.ToString()}";
            HttpGet(url, null, "application/json", GetAuthHeader(), cTimeOut, out string response, 1, 2);
            AdminPulseGetUsersResponse data = null;
            try
            {
                data = JsonConvert.DeserializeObject<AdminPulseGetUsersResponse>(response);
            }
            catch (JsonException ex)
            {
                LogErrorAndThrow("Received an invalid response object, " + ex);
            }
            if (data == null || data.results == null || data.results.Count == 0)
            {
                mUsersDone = true;
                return;
            }

            foreach (AdminPulseGetUsersResponseItem item in data.results)
            {
                // Users without an id or a phone are skipped and not counted.
                if (((item == null) || (string.IsNullOrWhiteSpace(item.id))) || (string.IsNullOrWhiteSpace(item.phone)))
                    continue;

                mUsersFound++;
                string ID = item.id;
                string DisplayName = item.name ?? string.Empty;
                string Organization = string.IsNullOrWhiteSpace(item.companyId) ? string.Empty : (mCompanies.ContainsKey(item.companyId) ? mCompanies[item.companyId] : string.Empty);
                // Users carry no address data, so these columns are empty strings that keep the
                // eleven-column layout.
                string Type = "User";
                string Country = string.Empty;
                string Address = string.Empty;
                string City = string.Empty;
                string PostalCode = string.Empty;
                string Email = item.email ?? string.Empty;
                string Popup = $"{cAdminPulseAppUrl}/#/employees/{ID}";

                List<string> fields = new List<string>();
                fields.Add(item.phone);
                fields.Add(ID);
                fields.Add(Organization);
                fields.Add(Type);
                fields.Add(DisplayName);
                fields.Add(Country);
                fields.Add(Address);
                fields.Add(City);
                fields.Add(PostalCode);
                fields.Add(Email);
                fields.Add(Popup);

                aList.Add(fields.Select(d => d.Trim()).ToArray());
            }

            if (data.results.Count < cPageSize)
                mUsersDone = true;
            else
                mUsersPage++;
        }

        /// <summary>
        /// Declares the eleven columns in the exact order both row builders emit them. Reordering
        /// here requires reordering both field lists.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField() { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "ID", FieldLabel = "ID", FieldType = TDatasourceFieldTypeEnum.Int, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "PostalCode", FieldLabel = "PostalCode", FieldType = TDatasourceFieldTypeEnum.Int, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
            AddDatasourceField(new TDatasourceField() { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
        }

        /// <summary>
        /// Exchanges the refresh token through CrmPost rather than calling the remote API directly,
        /// and returns the new access token. Both tokens are cleared first. A blank input, a
        /// response missing either token, or an HTTP failure therefore leaves mAccessToken empty
        /// and returns "". HTTP failures are only logged here.
        /// </summary>
        protected override string GetTokens(string aRefreshToken)
        {
            mAccessToken = "";
            mRefreshToken = "";
            if (!string.IsNullOrWhiteSpace(aRefreshToken))
            {
                try
                {
                    TCrmFrontendTokenResponse response = null;
                    try
                    {
                        response = CrmPost<TCrmFrontendTokenResponse>("api/adminpulse/tokens", new { refreshToken = aRefreshToken });
                    }
                    catch (JsonException jex)
                    {
                        LogErrorAndThrow("Invalid Admin Pulse token response: " + jex.Message);
                    }
                    if (response == null)
                        LogErrorAndThrow("Admin Pulse returned an empty token response.");

                    if (string.IsNullOrWhiteSpace(response.AccessToken) || string.IsNullOrWhiteSpace(response.RefreshToken))
                        return string.Empty;

                    mAccessToken = response.AccessToken;
                    mRefreshToken = response.RefreshToken;
                    // When the response gives no expiry, one hour (3600 seconds) is assumed.
                    mTokenExpiresAt = DateTime.UtcNow.AddSeconds(response.AccessTokenExpiresIn != null ? response.AccessTokenExpiresIn.Value : 3600);
                }
                catch (DatasourceHttpException httpEx)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Admin Pulse refreshing token failed. Error={httpEx.ResponseError}");
                }
            }
            return mAccessToken;
        }

        /// <summary>
        /// Parses and checks the settings, then passes them to the base class re-serialized from
        /// AdminPulseSettings. Only AccessToken and RefreshToken reach the base class; other
        /// properties in the input JSON are dropped.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            mSettings = JsonConvert.DeserializeObject<AdminPulseSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
                throw new ArgumentException("Invalid Admin Pulse Datasource settings");

            if (string.IsNullOrWhiteSpace(mSettings.RefreshToken))
                throw new ArgumentException("Missing setting refresh token");

            //we want to keep the refreshtoken but not the accesstoken so we clear it after the settings are loaded
            base.InitializeDatasource(JsonConvert.SerializeObject(mSettings), aFullImport);
            mSettings.AccessToken = "";
        }

        /// <summary>
        /// Each data request reloads the company map. The row builders read mCompanies, so they
        /// rely on this having run first.
        /// </summary>
        protected override bool ValidateGetDataRequest(TDatasourceDataRequest aRequest)
        {
            return GetCompanies();
        }

        /// <summary>
        /// Fetches all companies in one unpaged request and rebuilds mCompanies. An empty list is
        /// reported as an error, because at least one company is expected. Entries with a blank id
        /// or name are skipped, and for a duplicate id the first name wins.
        /// </summary>
        protected bool GetCompanies()
        {
            string url = $"https://api.adminpulse.be/companies";
            try
            {
                HttpGet(url, null, "application/json", GetAuthHeader(), cTimeOut, out string response, 1, 2);
                List<AdminPulseGetCompaniesResponse> data = null;
                try
                {
                    data = JsonConvert.DeserializeObject<List<AdminPulseGetCompaniesResponse>>(response);
                }
                catch (JsonException ex)
                {
                    LogErrorAndThrow("Received an invalid response object, " + ex);
                }
                if (data == null || data.Count == 0)
                    LogErrorAndThrow("Received a null or empty response when retrieving companies. At least one company was expected");

                mCompanies = new Dictionary<string, string>();
                foreach (AdminPulseGetCompaniesResponse item in data)
                {
                    if ((item == null) || (string.IsNullOrWhiteSpace(item.id)) || (string.IsNullOrWhiteSpace(item.name)))
                        continue;

                    if (!mCompanies.ContainsKey(item.id))
                    {
                        mCompanies.Add(item.id, item.name);
                    }
                }

                return true;
            }
            catch (DatasourceHttpException httpEx)
            {
                LogErrorAndThrow($"Admin Pulse get companies failed. Error={httpEx.ResponseError}");
                return false;
            }
        }

        /// <summary>
        /// Returns Type and ID. The names must match Identifier values in CreateDatasourceFields.
        /// </summary>
        protected override List<string> GetAlwaysEnabledFields()
        {
            return new List<string> { "Type", "ID" };
        }
        protected override string DatasourceCaption()
        {
            return "AdminPulse";
        }
        /// <summary>
        /// Answers only "ActiveSettings", with the current access token and its expiry. Any other
        /// key returns null.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            if (aInfo == "ActiveSettings")
            {
                Dictionary<string, object> settings = new Dictionary<string, object>();
                settings["AccessToken"] = mAccessToken;
                settings["ExpireAt"] = mTokenExpiresAt;
                return settings;
            }
            return null;
        }

        /// <summary>
        /// Builds a new header on every call, so it carries the latest token from GetTokens. With
        /// no token yet, the value is just "Bearer ".
        /// </summary>
        private Dictionary<string, string> GetAuthHeader()
        {
            var dict = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + mAccessToken }
            };
            return dict;
        }
    }
}
