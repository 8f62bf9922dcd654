/*
 * Imports Help Scout customers page by page through its REST API and turns each customer that has
 * at least one phone number into one row per distinct phone, with columns in the order that
 * CreateDatasourceFields declares. AddDatasourceRows keeps calling AddDatasourceRowsCustomers
 * until the batch is full or paging ends. The page number, customer count and done flag live in
 * instance fields, so progress carries over between batch calls. InitializeDatasource checks the
 * settings JSON before handing off to the base class. GetTokens swaps the refresh token for a new
 * access token; a page fetch calls it once after a 401, and sleeps and retries on 429.
 */
using BravaLor.Datasource2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace BELMEVIODatasourceHelpScout
{
    /// <summary>
    /// Deserialized from the datasource settings JSON; InitializeDatasource rejects it unless
    /// AppID, AppSecret and RefreshToken are all non-empty.
    /// </summary>
    public class HelpScoutSettings
    {
        public string AppID { get; set; }
        public string AppSecret { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Property names match the snake_case keys of the token endpoint's JSON body so Newtonsoft can
    /// bind them without attributes.
    /// </summary>
    public class HelpScoutGetResponsToken
    {
        public string refresh_token { get; set; }
        public string access_token { get; set; }
        public int? expires_in { get; set; }
    }

    /// <summary>
    /// The nesting mirrors the API's HAL shape: the customer list sits under a top-level _embedded,
    /// and each customer keeps its emails, phones and address under its own _embedded. A null
    /// anywhere in the top chain ends paging.
    /// </summary>
    public class HelpScoutGetResponseCustomers
    {
        public HelpScoutGetResponseCustomersEmbedded _embedded { get; set; }
    }

    public class HelpScoutGetResponseCustomersEmbedded
    {
        public List<HelpScoutGetResponseCustomersEmbeddedCustomer> customers { get; set; }
    }

    public class HelpScoutGetResponseCustomersEmbeddedCustomer
    {
        /// <summary>
        /// Nullable so a customer without an id can be detected and skipped instead of becoming 0.
        /// </summary>
        public long? id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string organization { get; set; }
        public HelpScoutGetResponseCustomersEmbeddedCustomerEmbedded _embedded { get; set; }
    }

    public class HelpScoutGetResponseCustomersEmbeddedCustomerEmbedded
    {
        public List<HelpScoutGetResponseCustomersEmbeddedCustomerEmbeddedEmailOrPhone> emails { get; set; }
        public List<HelpScoutGetResponseCustomersEmbeddedCustomerEmbeddedEmailOrPhone> phones { get; set; }
        public HelpScoutGetResponseCustomersEmbeddedCustomerEmbeddedAddress address { get; set; }
    }

    /// <summary>
    /// One shape serves both emails and phones; only value is read.
    /// </summary>
    public class HelpScoutGetResponseCustomersEmbeddedCustomerEmbeddedEmailOrPhone
    {
        public string value { get; set; }
    }

    /// <summary>
    /// The lines list is joined with single spaces into the Address column.
    /// </summary>
    public class HelpScoutGetResponseCustomersEmbeddedCustomerEmbeddedAddress
    {
        public string city { get; set; }
        public List<string> lines { get; set; }
        public string state { get; set; }
        public string postalCode { get; set; }
        public string country { get; set; }
    }

    /// <summary>
    /// GetTokens shows error_description when present, otherwise error.
    /// </summary>
    public class HelpScoutError
    {
        public string error_description { get; set; }
        public string error { get; set; }
    }

    public class TDatasourceHelpScout : BravaLor.Datasource2.TDatasourceBaseOAuth
    {
        /// <summary>
        /// Set once a page comes back empty or holds no customer with an id; it stops the loop in
        /// AddDatasourceRows.
        /// </summary>
        bool mCustomersDone = false;
        /// <summary>
        /// Counts customers that produced rows, not rows: a customer with two phones adds 1 here
        /// but 2 rows. Reported as progress and returned through aIndex.
        /// </summary>
        int mCustomersFound = 0;
        /// <summary>
        /// One-based page number, advanced only after a page that held at least one customer with
        /// an id.
        /// </summary>
        int mCustomersPage = 1;
        private HelpScoutSettings mSettings;

        /// <summary>
        /// Each inner call adds a whole page, so the list can overshoot aRequestSize. For example,
        /// with aRequestSize 50 and a page of 100 one-phone customers, the list gets 100 rows.
        /// Returns false once paging is done.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                while ((aList.Count < aRequestSize) && !mCustomersDone)
                {
                    AddDatasourceRowsCustomers(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mCustomersFound, aTotal);
                }
            }
            catch (WebException e)
            {
                string content = "";
                string sMessage;
                // A WebException here has already passed the retry logic in
                // AddDatasourceRowsCustomers. The new Exception thrown from this catch block is
                // not caught by the sibling catch (Exception) below, so it leaves the method with
                // this message.
                if (HttpResponseUnauthorized(e, ref content))
                {
                    sMessage = "Error querying customers: HelpScout returned 401-Unauthorized, The provided access token is invalid - Server response: " + content;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, sMessage);
                    throw new Exception(sMessage);
                }
                else if (HttpResponseForbidden(e, ref content))
                {
                    sMessage = "Error querying customers: HelpScout returned 403-Forbidden, Please check your privileges in HelpScout - Server response: " + content;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, sMessage);
                    throw new Exception(sMessage);
                }
                else
                {
                    sMessage = "Error querying customers: " + e.Message;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, sMessage);
                    throw new Exception(sMessage, e);
                }
            }
            catch (Exception e)
            {
                // Handles failures other than WebException, such as a GetTokens failure during a
                // token refresh, whose wrapped message is appended.
                string sMessage = "Error querying customers: " + e.Message + ". " + (e.InnerException != null ? e.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, sMessage);
                throw new Exception(sMessage, e);
            }
            // Reports the number of customers with phones, not the number of rows added.
            aIndex = mCustomersFound;
            // True while pages remain; the paging state in the fields carries progress between
            // calls.
            return !mCustomersDone;
        }

        /// <summary>
        /// Fetches and converts the page at mCustomersPage. aRateLimitExceededCount records which
        /// 429 retry stage the call is in; aHasRetried limits the token refresh to one per request.
        /// </summary>
        protected void AddDatasourceRowsCustomers(List<string[]> aList, int aRateLimitExceededCount = 0, bool aHasRetried = false)
        {
            bool hasItem = false;

            try
            {
                // Pages hold up to 100 customers; the page index comes from mCustomersPage.
                var request = (HttpWebRequest)WebRequest.Create("https://api.helpscout.net/v2/customers?pageSize=100&page=" + mCustomersPage.ToString());
                request.Headers.Add("Authorization", "Bearer " + mAccessToken);
                request.Accept = "application/json";
                request.Method = "GET";
                // 20-second timeout; a timeout raises a WebException that is neither 429 nor 401,
                // so it is rethrown.
                request.Timeout = 20000;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string result = reader.ReadToEnd();
                    var jsonObject = JsonConvert.DeserializeObject<HelpScoutGetResponseCustomers>(result);
                    // A missing or empty list sets done without advancing the page.
                    if ((jsonObject == null) || (jsonObject._embedded == null) || (jsonObject._embedded.customers == null) || (jsonObject._embedded.customers.Count < 1))
                    {
                        mCustomersDone = true;
                        return;
                    }
                    foreach (var item in jsonObject._embedded.customers)
                    {
                        // Customers without an id are skipped; if none on the page has an id,
                        // hasItem stays false and paging ends below.
                        if ((item != null) && (item.id.HasValue))
                        {
                            hasItem = true;

                            // The set collapses exact duplicate phone strings, so "555 1234"
                            // listed twice yields one row, while "5551234" and "555 1234" yield
                            // two.
                            HashSet<string> phoneNumbers = null;
                            if ((item._embedded != null) && (item._embedded.phones != null) && (item._embedded.phones.Count > 0))
                            {
                                phoneNumbers = new HashSet<string>();
                                foreach (var phone in item._embedded.phones)
                                {
                                    if ((phone != null) && (!string.IsNullOrEmpty(phone.value)))
                                    {
                                        phoneNumbers.Add(phone.value);
                                    }
                                }
                                // A customer whose phones are all null or empty gets no rows and
                                // no count, but has still set hasItem, so the page still advances.
                                if (phoneNumbers.Count > 0)
                                {
                                    mCustomersFound++;
                                    string id = item.id.ToString();
                                    // Null parts concatenate as empty strings, so a customer with
                                    // neither name gives " ", which Trim turns into "".
                                    string name = (item.firstName + " " + item.lastName).Trim();
                                    string organization = item.organization ?? "";
                                    string email = "";
                                    if ((item._embedded.emails != null) && (item._embedded.emails.Count > 0))
                                    {
                                        // Only the first email is used; a null first entry gives
                                        // "".
                                        email = (item._embedded.emails[0]?.value ?? "");
                                    }
                                    string city = "";
                                    string address = "";
                                    string state = "";
                                    string postalCode = "";
                                    string country = "";
                                    if (item._embedded.address != null)
                                    {
                                        city = item._embedded.address.city ?? "";
                                        address = item._embedded.address.lines != null ? string.Join(" ", item._embedded.address.lines) : "";
                                        state = item._embedded.address.state ?? "";
                                        postalCode = item._embedded.address.postalCode ?? "";
                                        country = item._embedded.address.country ?? "";
                                    }
                                    // Per-customer link built from the numeric id.
                                    string popUpUri = "https://secure.helpscout.net/contacts/" + id;

                                    foreach (var phoneNumber in phoneNumbers)
                                    {
                                        // The column order must match the field order in
                                        // CreateDatasourceFields, from Phone through PopUpUri,
                                        // because rows carry no field names.
                                        List<string> row = new List<string>();
                                        row.Add(phoneNumber);
                                        row.Add(id);
                                        row.Add(name);
                                        row.Add(organization);
                                        row.Add(email);
                                        row.Add(city);
                                        row.Add(address);
                                        row.Add(state);
                                        row.Add(postalCode);
                                        row.Add(country);
                                        row.Add(popUpUri);
                                        // Values are trimmed here, after the set has already
                                        // deduplicated the raw phone strings.
                                        aList.Add(row.Select(d => d.Trim()).ToArray());
                                    }
                                }
                            }
                        }
                    }
                    // Advancing only when an id was seen means a page made up entirely of id-less
                    // entries ends paging.
                    if (hasItem)
                    {
                        mCustomersPage++;
                    }
                    else
                    {
                        mCustomersDone = true;
                        return;
                    }
                }

            }
            catch (WebException e)
            {
                // Rate-limit stages: from stage 0 with a positive Retry-After of 5, the call
                // sleeps 5 s and retries at stage 1. Another 429 there sleeps 60 s and retries at
                // stage 2, and a third 429 falls through and is rethrown. From stage 0 with no
                // Retry-After, the call goes straight to the 60 s wait at stage 2. Retries append
                // to the same list and update the same paging fields.
                int? retryInSeconds = null;
                if (HttpResponseTooManyRequests(e, ref retryInSeconds))
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Rate limit error 429 at page=" + mCustomersPage.ToString() + " when retreiving customers. Retry-After=" + (!retryInSeconds.HasValue ? "" : retryInSeconds.ToString()));
                    // Thread.Sleep blocks the calling thread for the whole wait.
                    if ((aRateLimitExceededCount == 0) && (retryInSeconds.HasValue) && (retryInSeconds > 0))
                    {
                        Thread.Sleep(retryInSeconds.GetValueOrDefault() * 1000);
                        // This retry omits aHasRetried, so the token-refresh allowance starts over
                        // for the retried request.
                        AddDatasourceRowsCustomers(aList, 1);
                        return;
                    }
                    else if (aRateLimitExceededCount < 2)
                    {
                        Thread.Sleep(60 * 1000);
                        AddDatasourceRowsCustomers(aList, 2);
                        return;
                    }
                }

                string content = "";
                // On the first 401 the tokens are refreshed from mRefreshToken and the page is
                // retried with aHasRetried set; a second 401 is rethrown. GetTokens also updates
                // mRefreshToken and mAccessToken itself.
                if (HttpResponseUnauthorized(e, ref content))
                {
                    if (!aHasRetried)
                    {
                        mAccessToken = GetTokens(mRefreshToken);
                        AddDatasourceRowsCustomers(aList, aRateLimitExceededCount, true);
                        return;
                    }
                }

                // A bare throw keeps the original stack trace so AddDatasourceRows can classify
                // the status code.
                throw;
            }
        }

        /// <summary>
        /// The declaration order here is the column order of every row array built in
        /// AddDatasourceRowsCustomers.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Phone",
                FieldLabel = "Phone",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "ID",
                FieldLabel = "ID",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "DisplayName",
                FieldLabel = "DisplayName",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Organization",
                FieldLabel = "Organization",
                FieldType = TDatasourceFieldTypeEnum.Organization,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Email",
                FieldLabel = "Email",
                FieldType = TDatasourceFieldTypeEnum.Email,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "City",
                FieldLabel = "City",
                FieldType = TDatasourceFieldTypeEnum.City,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Address",
                FieldLabel = "Address",
                FieldType = TDatasourceFieldTypeEnum.Address,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "State",
                FieldLabel = "State",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PostalCode",
                FieldLabel = "PostalCode",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Country",
                FieldLabel = "Country",
                FieldType = TDatasourceFieldTypeEnum.Country,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false
            });
        }

        /// <summary>
        /// Settings are deserialized and checked before the base initialization runs, and a missing
        /// value stops initialization with an exception.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            mSettings = JsonConvert.DeserializeObject<HelpScoutSettings>(aJsonDatasourceSettings);

            if (mSettings == null)
            {
                throw new ArgumentException("Invalid HelpScout Datasource settings");
            }

            if (string.IsNullOrEmpty(mSettings.AppID))
            {
                throw new ArgumentException("Missing setting client ID");
            }

            if (string.IsNullOrEmpty(mSettings.AppSecret))
            {
                throw new ArgumentException("Missing setting client secret");
            }

            if (string.IsNullOrEmpty(mSettings.RefreshToken))
            {
                throw new Exception("Missin setting refresh token");
            }

            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
        }

        /// <summary>
        /// Posts a form-encoded refresh_token grant with the app credentials. On success it stores
        /// the returned refresh token, or "" if the response has none, and the access token, then
        /// returns the access token.
        /// </summary>
        protected override string GetTokens(string aRefreshToken)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("https://api.helpscout.net/v2/oauth2/token");
                request.Accept = "application/json";
                request.Method = "POST";
                request.Timeout = 20000;

                var postData = new NameValueCollection();
                postData["client_id"] = mSettings.AppID;
                postData["client_secret"] = mSettings.AppSecret;
                postData["grant_type"] = "refresh_token";
                postData["refresh_token"] = aRefreshToken;

                // The fields are URL-encoded and then sent as UTF-8 bytes.
                string str = EncodeFormData(postData);
                byte[] arrData = Encoding.UTF8.GetBytes(str);

                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength counts encoded bytes, not characters, and must be set before
                // GetRequestStream opens the body.
                request.ContentLength = arrData.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(arrData, 0, arrData.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string result = reader.ReadToEnd();
                    var jsonObject = JsonConvert.DeserializeObject<HelpScoutGetResponsToken>(result);
                    if ((jsonObject != null) && (!string.IsNullOrEmpty(jsonObject.access_token)))
                    {
                        mRefreshToken = (jsonObject.refresh_token ?? "");
                        mAccessToken = jsonObject.access_token;
                        return mAccessToken;
                    }
                    // Thrown inside the try, so the generic catch below rewraps it as "GetTokens
                    // failed: Access token is null".
                    throw new ArgumentException("Access token is null");
                }
            }
            catch (WebException e)
            {
                // The message starts as e.Message. A non-empty response body replaces it, and a
                // parsed error_description, or else error, replaces that. If reading the body
                // fails, for instance when e.Response is null after a timeout, the inner catch
                // keeps e.Message.
                string sServerResponse = e.Message;
                try
                {
                    string sJson = "";
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                    {
                        sJson = reader.ReadToEnd();
                    }
                    if (!string.IsNullOrEmpty(sJson))
                    {
                        sServerResponse = sJson;
                        try
                        {
                            var item = JsonConvert.DeserializeObject<HelpScoutError>(sJson);
                            if (!string.IsNullOrEmpty(item.error_description))
                            {
                                sServerResponse = item.error_description;
                            }
                            else if (!string.IsNullOrEmpty(item.error))
                            {
                                sServerResponse = item.error;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {

                }
                throw new Exception("GetTokens failed: " + sServerResponse, e);
            }
            catch (Exception e)
            {
                throw new Exception("GetTokens failed: " + e.Message, e);
            }
        }

        /// <summary>
        /// Builds an application/x-www-form-urlencoded body from the collection in its key order,
        /// encoding both names and values. WebUtility.UrlEncode turns spaces into '+', so client_id
        /// "a b" followed by grant_type "refresh_token" gives
        /// "client_id=a+b&amp;grant_type=refresh_token".
        /// </summary>
        protected string EncodeFormData(NameValueCollection aFormData)
        {
            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            foreach (string key in aFormData.Keys)
            {
                if (!isFirst)
                {
                    sb.Append("&");
                }
                else
                {
                    isFirst = false;
                }

                sb.Append(WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(aFormData[key]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The display name shown for this datasource.
        /// </summary>
        protected override string DatasourceCaption()
        {
            return "HelpScout";
        }
    }
}
