/*
 * Imports QuickBooks Online customers as contact rows for the datasource base class, using the
 * Intuit accounting query endpoint and the OAuth2 token endpoint. InitializeDatasource reads the
 * JSON settings and sets the access token. That token is either taken as given or obtained by
 * exchanging a refresh token, and GetAccessTokenFromRefreshToken prefers one stored in the
 * registry over the one in the settings. GetTotal and AddDatasourceRowsContacts then post query
 * text through PostWebResponse, which sends nothing without an access token and returns null when
 * the request raises a web error. The paging position is instance state carried from one batch
 * call to the next, so batches must be requested in order on one instance. Refresh tokens are
 * stored in HKLM values keyed by IntegrationGuid, encrypted with machine-scope DPAPI plus extra
 * entropy.
 */
using BravaLor.Datasource2;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace BELMEVIODatasourceQuickBooks
{
    /// <summary>
    /// Shape of the datasource JSON settings. CompanyID is required by InitializeDatasource, and
    /// the two tokens are alternatives, with the access token taking precedence when both are set.
    /// </summary>
    public class TQuickBooksDatasourceSettings
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string CompanyID { get; set; }
    }
    /// <summary>
    /// Maps each QuickBooks customer that has an Id and at least one phone number to a five-column
    /// row, in the order declared by CreateDatasourceFields.
    /// </summary>
    public class TDatasourceQuickBooks : TDatasourceBase
    {
        /// <summary>
        /// Set by InitializeDatasource; GetTotal and the row reader read CompanyID from it, so they
        /// depend on initialization having run first.
        /// </summary>
        private TQuickBooksDatasourceSettings mSettings;

        /// <summary>
        /// Client credentials, joined as "id:secret" and Base64 encoded into the Basic
        /// authorization header when a refresh token is exchanged.
        /// </summary>
        private string _clientID = "QUICKBOOKS_CLIENT_ID_PLACEHOLDER";
        private string _clientSecret = "QUICKBOOKS_CLIENT_SECRET_PLACEHOLDER";
        private string _tokenUrl = "https://oauth.platform.intuit.com/oauth2/v1/tokens/bearer";
        /// <summary>
        /// Bearer token for every query; PostWebResponse refuses to send while it is null or empty.
        /// </summary>
        private string _accessToken = null;
        /// <summary>
        /// Refresh token returned by the latest exchange; it is written back to the registry so the
        /// next run starts from the newest one.
        /// </summary>
        private string _refreshToken = null;
        /// <summary>
        /// One-based position of the next customer to read; it is never reset, so each batch call
        /// continues where the previous one stopped.
        /// </summary>
        private int _startPosition = 1;

        private const string _registrySubKey = @"SOFTWARE\BravaLor\Datasources\QuickBooks";
        private const string _registryKeyRefreshToken = "TK";
        /// <summary>
        /// Entropy passed to both Protect and Unprotect, so stored values decrypt only with these
        /// same bytes on the same machine.
        /// </summary>
        private static byte[] _registryExtraPass = Encoding.UTF8.GetBytes("REGISTRY_ENTROPY_PLACEHOLDER");


        /// <summary>
        /// Customers are the only kind of row this datasource produces.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            return AddDatasourceRowsContacts(ref aIndex, aRequestSize, aTotal, aList);
        }

        /// <summary>
        /// Returns true when more rows may follow, and false when the data is exhausted or a
        /// failure set Failed. aIndex advances once per row added. For example, with a request size
        /// of 100, the first page of 1000 is read until 100 qualifying rows are in the list. The
        /// inner break then stops, and the loop condition ends paging, while _startPosition points
        /// just past the last customer examined.
        /// </summary>
        protected bool AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                // When aTotal is null the lifted comparison is false, so paging still runs.
                if (aIndex >= aTotal)
                {
                    return false;
                }

                // Set when a page has no Customer array or the request fails; either case means no
                // further batch should be requested.
                bool isLast = false;
                try
                {
                    // The query is paged in blocks of 1000 from the position of the next customer
                    // to read, 1 on the first call. For example, the second request of a call
                    // that started at 1 asks for positions 1001 to 2000.
                    do
                    {
                        string url = "https://quickbooks.api.intuit.com/v3/company/" + mSettings.CompanyID + "/query";
                        string body = "Select * from Customer startposition " + _startPosition.ToString() + " maxresults 1000";
                        WebResponse response = PostWebResponse(url, body);

                        if (response != null)
                        {
                            using (var stream = new StreamReader(response.GetResponseStream()))
                            {
                                var data = JObject.Parse(stream.ReadToEnd())["QueryResponse"];

                                // A page without a Customer array is treated as the end of the
                                // data, which is how paging past the last customer terminates.
                                if (data["Customer"] == null)
                                {
                                    isLast = true;
                                    break;
                                }

                                foreach (var customer in data["Customer"])
                                {
                                    // Every customer read moves the position on, whether or not
                                    // it gives a row.
                                    _startPosition++;
                                    // A missing property casts to null here, and the check further
                                    // down rejects a missing Id.
                                    string aId = (string)customer["Id"];
                                    string aName = (string)customer["DisplayName"];

                                    string aPhone = "";
                                    if (customer["PrimaryPhone"] != null)
                                    {
                                        // If PrimaryPhone exists without FreeFormNumber this
                                        // yields null, which the IsNullOrEmpty checks below treat
                                        // like an absent phone.
                                        aPhone = (string)customer["PrimaryPhone"]["FreeFormNumber"];
                                    }

                                    string aMobile = "";
                                    if (customer["Mobile"] != null)
                                    {
                                        aMobile = (string)customer["Mobile"]["FreeFormNumber"];
                                    }

                                    // Customers without an Id or without any phone number are
                                    // skipped; they still advance _startPosition but not aIndex.
                                    if (!string.IsNullOrEmpty(aId) && (!string.IsNullOrEmpty(aPhone) || !string.IsNullOrEmpty(aMobile)))
                                    {
                                        aList.Add(ContactRecords(aId, aName, aPhone, aMobile));
                                        aIndex++;

                                        // The batch ends once the caller's batch size is reached;
                                        // the next call goes on after this customer.
                                        if (aList.Count >= aRequestSize)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A null response means the request failed or there was no access
                            // token, and either case ends paging and fails the import.
                            Failed = true;
                            isLast = true;
                        }
                    }
                    while (!isLast && aList.Count < aRequestSize);
                }
                catch (Exception e)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Exception while getting records: {0}", e.Message));
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Stacktrace: {0}", e.StackTrace));
                    Failed = true;
                    return false;
                }
                // A filled batch returns true even if its last row came from the final customer;
                // the next call then reads an empty page and returns false with no rows added.
                return !isLast;
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Exception in AddDatasourceRowsContacts: e=" + e.Message);
                Failed = true;
                return false;
            }
        }

        /// <summary>
        /// Five fields whose order matches the columns built by ContactRecords.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField() { Identifier = Constants.DB_FIELD_CONTACT_IDENTIFIER, FieldLabel = Constants.DB_FIELD_CONTACT_IDENTIFIER, FieldType = TDatasourceFieldTypeEnum.String });
            AddDatasourceField(new TDatasourceField() { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String });
            AddDatasourceField(new TDatasourceField() { Identifier = "PhoneNumber", FieldLabel = "PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField() { Identifier = "Mobile", FieldLabel = "Mobile", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField() { Identifier = Constants.DB_FIELD_POPUP_URI, FieldLabel = Constants.DB_FIELD_POPUP_URI, FieldType = TDatasourceFieldTypeEnum.Uri });
        }

        /// <summary>
        /// Null or empty name and phone values become empty strings. The last column links to the
        /// customer's detail page in QuickBooks Online by Id, so Id 42 gives a URI ending in
        /// nameId=42.
        /// </summary>
        protected string[] ContactRecords(string aId, string aName, string aPhone, string aMobile)
        {
            string[] row = new string[5];
            row[0] = aId;
            if (string.IsNullOrEmpty(aName))
                row[1] = "";
            else
                row[1] = aName;
            if (string.IsNullOrEmpty(aPhone))
                row[2] = "";
            else
                row[2] = aPhone;
            if (string.IsNullOrEmpty(aMobile))
                row[3] = "";
            else
                row[3] = aMobile;

            row[4] = "https://qbo.intuit.com/app/customerdetail?nameId=" + aId;

            return row;
        }

        /// <summary>
        /// Sends the query text as the POST body with the bearer token and returns the raw response
        /// for the caller to read, or null on a web error or missing token.
        /// </summary>
        protected WebResponse PostWebResponse(string aUrl, string aBody, int aRetries = 3)
        {
            if (!string.IsNullOrEmpty(_accessToken))
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(aUrl);

                req.Headers.Add("Authorization", "Bearer " + _accessToken);
                // The query language is sent as a plain text body, and a JSON response is
                // requested.
                req.ContentType = "application/text";
                req.Accept = "application/json";
                req.Method = "POST";

                string postData = string.Format(aBody);
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                Stream reqStream = req.GetRequestStream();
                reqStream.Write(byteArray, 0, byteArray.Length);
                reqStream.Close();

                // Both the URL and the query text are logged at Info for each request.
                this.FireLogEvent(TDatasourceLogLevelEnum.Info, aUrl);
                this.FireLogEvent(TDatasourceLogLevelEnum.Info, aBody);

                WebResponse resp = null;
                try
                {
                    // Non-success HTTP statuses surface as WebException; it is logged with the
                    // status code, and null is returned instead of rethrowing.
                    resp = req.GetResponse();
                }
                catch (WebException e)
                {
                    this.FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("WebException: {0}", e.Message));
                    HttpWebResponse webResponse = e.Response as HttpWebResponse;
                    if (webResponse != null)
                        this.FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Http Status Code: {0}", webResponse.StatusCode));
                }

                return resp;
            }

            // Reached only when no access token is set.
            this.FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("No accesstoken or refreshtoken found.", ""));
            return null;
        }

        /// <summary>
        /// The base is initialized first, then the settings are parsed. A missing CompanyID throws,
        /// but a token failure is only logged. In that case _accessToken stays null, so later
        /// requests return null and mark the import Failed.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            mSettings = JsonConvert.DeserializeObject<TQuickBooksDatasourceSettings>(aJsonDatasourceSettings);

            if (mSettings.CompanyID == null)
            {
                // Missing CompanyID field, invalid profile configuration
                throw new ArgumentException("Invalid settings.");
            }

            try
            {
                // An access token from the settings is used as is, with no exchange; the refresh
                // token is used only when it is empty, and with neither set no token is obtained.
                if (!string.IsNullOrEmpty(mSettings.AccessToken))
                {
                    _accessToken = mSettings.AccessToken;
                }
                else if (!string.IsNullOrEmpty(mSettings.RefreshToken))
                {
                    GetAccessTokenFromRefreshToken(mSettings.RefreshToken);
                }
            }
            catch (Exception e)
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("Unable to get accesstoken: " + e.Message, ""));
            }
        }

        /// <summary>
        /// Returns the customer count from a COUNT query, or 0 with Failed set when the request or
        /// parsing fails.
        /// </summary>
        protected override int? GetTotal()
        {
            int total = 0;

            try
            {
                string url = "https://quickbooks.api.intuit.com/v3/company/" + mSettings.CompanyID + "/query";
                string body = "Select COUNT(*) from Customer";
                WebResponse response = PostWebResponse(url, body);

                if (response != null)
                {
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        // If totalCount is absent the cast throws, and the catch below returns 0
                        // with Failed set.
                        total = (int)JObject.Parse(stream.ReadToEnd())["QueryResponse"]["totalCount"];
                    }
                }
                else
                {
                    // A failed request fails the import instead of reading it as empty.
                    Failed = true;
                }

                return total;
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Exception while getting total: {0}", e.Message));
                Failed = true;
                return total;
            }
        }

        /// <summary>
        /// The registry token wins over the settings token because each exchange returns a new
        /// refresh token that is saved. On a first run with an empty registry, the settings token
        /// is exchanged and its successor stored. The next run exchanges the stored token instead.
        /// An exchange failure propagates to InitializeDatasource before either write runs, leaving
        /// the stored values unchanged.
        /// </summary>
        protected void GetAccessTokenFromRefreshToken(string aRefreshToken)
        {
            string tokenFromRegistry = this.ReadRefreshToken();
            this.ReadInitialRefreshToken();
            if (string.IsNullOrEmpty(tokenFromRegistry))
            {
                if (!String.IsNullOrEmpty(aRefreshToken))
                    tokenFromRegistry = aRefreshToken;
                else
                    throw new ArgumentNullException("RefreshToken");
            }
            // On success this sets _accessToken and _refreshToken, which the next line persists.
            this.AuthorizeUsingRefreshToken(tokenFromRegistry);
            this.WriteRefreshToken(_refreshToken);
            // The token supplied in the settings is kept separately from the rotating one.
            this.WriteInitialRefreshToken(aRefreshToken);
        }

        /// <summary>
        /// Exchanges a refresh token at the Intuit OAuth2 token endpoint using a form-encoded body
        /// and Basic client authentication, and stores both returned tokens in the fields.
        /// </summary>
        protected void AuthorizeUsingRefreshToken(string aRefreshToken)
        {
            if (!String.IsNullOrEmpty(aRefreshToken))
            {
                byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(_clientID + ":" + _clientSecret);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_tokenUrl);

                req.Headers.Add("Authorization", "Basic " + System.Convert.ToBase64String(toEncodeAsBytes));
                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";

                // The refresh token is URL encoded, so characters such as '&' or '+' keep their meaning.
                string postData = "grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(aRefreshToken);
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                Stream reqStream = req.GetRequestStream();
                reqStream.Write(byteArray, 0, byteArray.Length);
                reqStream.Close();

                this.FireLogEvent(TDatasourceLogLevelEnum.Info, _tokenUrl);

                try
                {
                    using (var stream = new StreamReader(req.GetResponse().GetResponseStream()))
                    {
                        // Both tokens are read from the JSON response; an absent property leaves
                        // its field null.
                        var data = JObject.Parse(stream.ReadToEnd());
                        _accessToken = (string)data["access_token"];
                        _refreshToken = (string)data["refresh_token"];
                        this.FireLogEvent(TDatasourceLogLevelEnum.Info, "Received accesstoken and refreshtoken");
                    }
                }
                catch (WebException e)
                {
                    this.FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("WebException: {0}", e.Message));
                    HttpWebResponse webResponse = e.Response as HttpWebResponse;
                    if (webResponse != null)
                        this.FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Http Status Code: {0}", webResponse.StatusCode));
                    // Rethrown as a general exception so the caller skips persisting tokens after
                    // a failed exchange.
                    throw new Exception("Unable to authorize using refreshtoken: " + e.Message);
                }
            }
            else
            {
                // An empty token is only logged, leaving both token fields unchanged.
                this.FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("No refreshtoken found.", ""));
            }

        }

        /// <summary>
        /// Reads the value named by IntegrationGuid. The steps are Base64 decode, then DPAPI
        /// unprotect at machine scope with the entropy, then decode the bytes as UTF-16. Any
        /// failure, including a missing value whose ToString throws, returns an empty string, which
        /// makes the caller fall back to the settings token.
        /// </summary>
        protected string ReadRefreshToken()
        {
            try
            {
                byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(
                Registry.LocalMachine.CreateSubKey(_registrySubKey).GetValue(this.IntegrationGuid).ToString()),
                _registryExtraPass, DataProtectionScope.LocalMachine);

                return Encoding.Unicode.GetString(bytes);
            }
            catch
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to read refreshtoken from registry");
                return "";
            }
        }

        /// <summary>
        /// Same decoding as ReadRefreshToken, but for the value whose name is IntegrationGuid
        /// followed by " InitialRefreshToken"; it returns null on failure.
        /// </summary>
        protected string ReadInitialRefreshToken()
        {
            try
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Debug, "Reading QuickBooks refreshtoken");
                byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(
                Registry.LocalMachine.CreateSubKey(_registrySubKey).GetValue(this.IntegrationGuid + " InitialRefreshToken").ToString()),
                _registryExtraPass, DataProtectionScope.LocalMachine);

                return Encoding.Unicode.GetString(bytes);
            }
            catch
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Debug, "Unable to read QuickBooks initialrefreshtoken.");
                return null;
            }
        }

        /// <summary>
        /// Reverses ReadRefreshToken by encoding as UTF-16, protecting with DPAPI at machine scope,
        /// and storing as Base64. Errors are only logged, so a failed write leaves the previous
        /// stored token in place.
        /// </summary>
        protected void WriteRefreshToken(string aRefreshToken)
        {
            try
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Debug, "Writing QuickBooks refreshtoken");
                byte[] bytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(aRefreshToken), _registryExtraPass, DataProtectionScope.LocalMachine);
                string encrypted = Convert.ToBase64String(bytes);

                Registry.LocalMachine.CreateSubKey(_registrySubKey).SetValue(this.IntegrationGuid, encrypted);
            }
            catch (Exception e)
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unable to write refreshtoken. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Stores the settings token under the suffixed value name, with the same encoding as
        /// WriteRefreshToken.
        /// </summary>
        protected void WriteInitialRefreshToken(string aRefreshToken)
        {
            try
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Debug, "Writing QuickBooks refreshtoken");
                byte[] bytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(aRefreshToken), _registryExtraPass, DataProtectionScope.LocalMachine);
                string encrypted = Convert.ToBase64String(bytes);

                Registry.LocalMachine.CreateSubKey(_registrySubKey).SetValue(this.IntegrationGuid + " InitialRefreshToken", encrypted);
            }
            catch (Exception e)
            {
                this.FireLogEvent(TDatasourceLogLevelEnum.Error, "Unable to write QuickBooks initial refreshtoken. Error: " + e.Message);
            }
        }
    }
}
