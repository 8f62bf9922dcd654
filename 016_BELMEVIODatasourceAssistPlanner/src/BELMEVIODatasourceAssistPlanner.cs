/*
 * Imports a phonebook from a remote REST service into the datasource framework as rows of five
 * string columns. InitializeDatasource reads and validates JSON settings, builds the token and
 * phonebook URLs with NormalizeDomain, and fetches a bearer token through an OAuth
 * client-credentials POST in GetToken. AddDatasourceRows then loads the whole phonebook in one
 * pass through AddDatasourceRowsContacts, which emits one row per distinct phone number of each
 * entity, in the column order declared by CreateDatasourceFields. mBearerToken is shared state: it
 * is set during initialization and replaced once when a request returns 401, while 429 responses
 * are handled by sleeping and calling again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using BravaLor.Datasource2;
using Newtonsoft.Json;

namespace BELMEVIODatasourceAssistPlanner
{
    /// <summary>
    /// Settings deserialized from the datasource JSON in InitializeDatasource, where all four
    /// values must be non-empty; the domains may omit the scheme and the API path, which
    /// NormalizeDomain adds.
    /// </summary>
    public class AssistPlannerSettings
    {
        public string TokenDomain { get; set; }
        public string ApiDomain { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
    }

    //Json getToken Response

    public class AssistPlannerGetResponseAccessToken
    {
        /// <summary>
        /// The only value read from the token response; if it is missing or empty, GetToken throws.
        /// </summary>
        public string access_token { get; set; }
    }

    //Json getPhonebook Response
    //Not all responses fully contain all elements in the json file.

    public class AssistPlannerGetResponsePhoneBook
    {
        public List<AssistPlannerGetResponsePhoneBookEntity> Entities { get; set; }
    }
    /// <summary>
    /// One phonebook entry; any property may be null, and only entries with a url and at least one
    /// phone number produce rows.
    /// </summary>
    public class AssistPlannerGetResponsePhoneBookEntity
    {
        public string phonenumber { get; set; }
        public string url { get; set; }
        public string displayName { get; set; }
        public string phonenumberManager { get; set; }
        public string relationType { get; set; }
    }

    /// <summary>
    /// Datasource that reads the phonebook in a single request; InitializeDatasource must run
    /// before AddDatasourceRows, because the URLs and the token are set there.
    /// </summary>
    public class TDatasourceAssistPlanner : TDatasourceBase
    {
        /// <summary>
        /// Full token endpoint URL, built by NormalizeDomain with the /connect/token path.
        /// </summary>
        private string mApiTokenDomain = "";
        private string mApiPhonebookDomain = "";
        /// <summary>
        /// Sent as the Authorization header on every phonebook request; replaced by GetToken during
        /// initialization and after a 401.
        /// </summary>
        private string mBearerToken = "";
        private AssistPlannerSettings mSettings;

        //Contact count
        private int mContactsFound = 0;

        /// <summary>
        /// Loads the entire phonebook in one call and ignores aRequestSize, then sets aIndex to the
        /// number of contacts found and returns false so no further pages are requested.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                AddDatasourceRowsContacts(aList);
                FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound, aTotal);
            }
            catch (WebException webEx)
            {
                //Wrap the exceptions, making it easier to understand for an administrator
                string serverResponse = "";

                // A 401 here means the token renewal inside AddDatasourceRowsContacts has already
                // been tried once and failed.
                if (HttpResponseUnauthorized(webEx, ref serverResponse))
                {
                    //401-Unauthorized, token could not be verified or is expired
                    var aMessage = "Error querying phonebook: AssistPlanner returned 401-Unauthorized, Please check client ID and client secret - Server response: " + serverResponse;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, aMessage);
                    throw new Exception(aMessage);
                }

                // The else pairs only with the 403 check; the 401 branch above has already thrown
                // before it is reached.
                if (HttpResponseForbidden(webEx, ref serverResponse))
                {
                    //403-Forbidden, client not allowed to retrieve any data
                    var aMessage = "Error querying phonebook: AssistPlanner returned 403-Forbidden, Please check your privileges in AssistPlanner. - Server response: " + serverResponse;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, aMessage);
                    throw new Exception(aMessage);
                }
                else
                {
                    var aMessage = "Error querying phonebook: " + webEx.Message;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, aMessage);
                    throw new Exception(aMessage);
                }
            }
            catch (Exception ex)
            {
                // Catches non-web failures such as JSON parse errors; exceptions thrown from the
                // WebException handler above are not caught again here, because C# does not pass
                // an exception raised in one catch clause to a sibling catch.
                var aMessage = "Error querying phonebook: " + ex.Message + ". " + (ex.InnerException != null ? ex.InnerException.Message : "");
                FireLogEvent(TDatasourceLogLevelEnum.Error, aMessage);
                throw new Exception(aMessage);
            }

            //Set index to the number of contacts found
            aIndex = mContactsFound;

            //No more requests to be made
            return false;
        }

        /// <summary>
        /// aRateLimitExceededCount (0, 1 or 2) tracks consecutive 429 responses, and aHasRetried
        /// limits token renewal to one attempt; both are only set by the recursive calls below.
        /// </summary>
        protected void AddDatasourceRowsContacts(List<string[]> aList, int aRateLimitExceededCount = 0, bool aHasRetried = false)
        {
            // A single GET returns the whole phonebook, so the 30-second timeout is longer than
            // the one used for the token request.
            var webRequest = (HttpWebRequest)HttpWebRequest.Create(mApiPhonebookDomain);
            webRequest.Headers.Add("Authorization", "Bearer " + mBearerToken);
            webRequest.Accept = "application/json";
            webRequest.Method = "GET";
            webRequest.Timeout = 30000;

            //Do the request and read the response
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var result = reader.ReadToEnd();

                            // The body is deserialized as a bare JSON array of entities, not as
                            // the wrapper type with an Entities property.
                            var entities = JsonConvert.DeserializeObject<List<AssistPlannerGetResponsePhoneBookEntity>>(result);

                            // A null or empty array adds no rows and leaves mContactsFound
                            // unchanged.
                            if (entities == null || entities.Count <= 0)
                            {
                                return;
                            }

                            foreach (var entity in entities)
                            {
                                //Phonebook entries without an url are useless, if there is a url, there will be a unique ID
                                if (entity != null && !string.IsNullOrEmpty(entity.url))
                                {
                                    // The set removes a duplicate number: if phonenumber and
                                    // phonenumberManager are both "0101", one row is emitted; if
                                    // they differ, two rows share the same URL, name, relation and
                                    // ID.
                                    var phonenumbers = new HashSet<string>();

                                    if (!string.IsNullOrEmpty(entity.phonenumber))
                                    {
                                        phonenumbers.Add(entity.phonenumber);
                                    }
                                    if (!string.IsNullOrEmpty(entity.phonenumberManager))
                                    {
                                        phonenumbers.Add(entity.phonenumberManager);
                                    }

                                    // mContactsFound counts entities, not rows, so a contact with
                                    // two numbers adds one to the count but two rows to aList.
                                    if (phonenumbers.Count > 0)
                                    {
                                        //Increment count, used for progress reporting
                                        mContactsFound++;

                                        //Common values
                                        var popupUri = entity.url;
                                        var displayname = entity.displayName ?? "";
                                        var relationType = entity.relationType ?? "";
                                        // Captures the last path segment after the final slash,
                                        // for example "123" from ".../client/123"; a url ending in
                                        // "/" gives no match, so the ID becomes "".
                                        var regex = new Regex(@"([^/]+)$");
                                        var match = regex.Match(entity.url);
                                        var id = match.Success ? match.Value : "";

                                        foreach (var phonenumber in phonenumbers)
                                        {
                                            //Create datasource fields
                                            var resultvalues = new List<string>();
                                            resultvalues.Add(phonenumber);
                                            resultvalues.Add(popupUri);
                                            resultvalues.Add(displayname);
                                            resultvalues.Add(relationType);
                                            resultvalues.Add(id);

                                            // Every value is trimmed, and the order must match the
                                            // field order in CreateDatasourceFields.
                                            aList.Add(resultvalues.Select(d => d.Trim()).ToArray());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                //Try again
                int? retryAfter = null;
                // Trace: a first 429 with Retry-After 5 sleeps 5 s and retries with count 1; a
                // second 429 sleeps 60 s and retries with count 2; a third 429 falls through to
                // the 401 check and is rethrown. A first 429 without Retry-After goes straight to
                // the 60-second wait.
                if (HttpResponseTooManyRequests(webEx, ref retryAfter))
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Rate limit error 429 at retreiving phonebook. Retry-After=" + (retryAfter.HasValue ? retryAfter.ToString() : ""));

                    //Wait and try again
                    if (aRateLimitExceededCount == 0 && retryAfter.HasValue && retryAfter > 0)
                    {
                        //The Retry-After header
                        Thread.Sleep(retryAfter.Value * 1000);
                        // The retry appends to the same aList; the failed attempt added nothing,
                        // because GetResponse threw before any body was read. aHasRetried is not
                        // passed, so it starts as false again.
                        AddDatasourceRowsContacts(aList, aRateLimitExceededCount: 1);
                        return;
                    }
                    else if (aRateLimitExceededCount < 2)
                    {
                        //If we get rate-limit for the second time in a row, wait 60 seconds.
                        Thread.Sleep(60000);
                        AddDatasourceRowsContacts(aList, aRateLimitExceededCount: 2);
                        return;
                    }
                }

                //On token expire...
                string serverResponse = "";
                // On a 401, the token is renewed once and the request is repeated with the current
                // rate-limit count; a second 401 is rethrown and reported by AddDatasourceRows.
                if (HttpResponseUnauthorized(webEx, ref serverResponse) && !aHasRetried)
                {
                    //..renew it and try again
                    mBearerToken = GetToken();
                    AddDatasourceRowsContacts(aList, aRateLimitExceededCount, aHasRetried: true);
                    return;
                }

                //On other errors, throw
                throw;
            }
        }

        /// <summary>
        /// Declares the five output columns; their order matches the values built per phone number
        /// in AddDatasourceRowsContacts.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField
            {
                Identifier = "Phone",
                FieldLabel = "Phone",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });

            AddDatasourceField(new TDatasourceField
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false
            });

            AddDatasourceField(new TDatasourceField
            {
                Identifier = "DisplayName",
                FieldLabel = "DisplayName",
                FieldType = TDatasourceFieldTypeEnum.Name,
                Disabled = false
            });

            AddDatasourceField(new TDatasourceField
            {
                Identifier = "RelationType",
                FieldLabel = "RelationType",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });

            AddDatasourceField(new TDatasourceField
            {
                Identifier = "ID",
                FieldLabel = "ID",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
        }

        /// <summary>
        /// The base initialization runs first, and the token is then fetched eagerly, so wrong
        /// credentials or domains fail here rather than during the data import.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            //Deserialize the settings from the JSON string
            mSettings = JsonConvert.DeserializeObject<AssistPlannerSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid AssistPlanner Datasource settings");
            }

            //From settings
            if (string.IsNullOrEmpty(mSettings.ClientID))
            {
                throw new ArgumentException("Missing setting: Client ID");
            }
            if (string.IsNullOrEmpty(mSettings.ClientSecret))
            {
                throw new ArgumentException("Missing setting: Client Secret");
            }
            if (string.IsNullOrEmpty(mSettings.TokenDomain))
            {
                throw new ArgumentException("Missing setting: Token Domain");
            }
            if (string.IsNullOrEmpty(mSettings.ApiDomain))
            {
                throw new ArgumentException("Missing setting: API Domain");
            }

            //Construct API domains
            mApiTokenDomain = NormalizeDomain(mSettings.TokenDomain, "/connect/token");
            mApiPhonebookDomain = NormalizeDomain(mSettings.ApiDomain, "/api/phonebook");

            //Get token
            mBearerToken = GetToken();
        }

        protected string NormalizeDomain(string aDomain, string aSuffix)
        {
            //Remove trailing slash
            aDomain = aDomain.TrimEnd('/');

            //Add https
            if (!aDomain.StartsWith("https://") && !aDomain.StartsWith("http://"))
            {
                aDomain = "https://" + aDomain;
            }

            //add path
            aDomain = aDomain + aSuffix;
            return aDomain;
        }

        /// <summary>
        /// Requests a token with the client-credentials grant; the client ID, client secret and the
        /// fixed scope are URL-encoded into a form body, and the request has a 5-second timeout.
        /// </summary>
        private string GetToken()
        {
            try
            {
                //Get token from Assistplanner
                var webRequest = (HttpWebRequest)HttpWebRequest.Create(mApiTokenDomain);
                webRequest.Accept = "application/json";
                webRequest.Method = "POST";
                webRequest.Timeout = 5000;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                string aRequestString = "grant_type=client_credentials&client_id=" + HttpUtility.UrlEncode(mSettings.ClientID) + "&client_secret=" + HttpUtility.UrlEncode(mSettings.ClientSecret) + "&scope=" + HttpUtility.UrlEncode("backofficeApi");
                byte[] aRequestBytes = Encoding.UTF8.GetBytes(aRequestString);

                // ContentLength uses the UTF-8 byte count, which can exceed the string length when
                // the values contain non-ASCII characters.
                webRequest.ContentLength = aRequestBytes.Length;

                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(aRequestBytes, 0, aRequestBytes.Length);
                }

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var result = reader.ReadToEnd();

                            var tokenResponse = JsonConvert.DeserializeObject<AssistPlannerGetResponseAccessToken>(result);

                            //Assert
                            if (tokenResponse != null && !string.IsNullOrEmpty(tokenResponse.access_token))
                            {
                                return tokenResponse.access_token;
                            }
                            else
                            {
                                // This is not a WebException, so the catch below does not handle
                                // it and it reaches the caller unchanged.
                                throw new Exception("Unable to request token. The token response does not contain an access token");
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                //Wrap the exceptions, making it easier to understand for an administrator
                string serverResponse = "";

                // The token endpoint reports bad credentials as 400; this case is logged and
                // rethrown with the server response attached.
                if (HttpResponseBadRequest(ex, ref serverResponse))
                {
                    //400-BadRequest
                    var msg = "Error querying token: Assistplanner returned 400-BadRequest. Please check client ID and client secret. - Server response: " + serverResponse;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, msg);
                    throw new Exception(msg);
                }

                // Other web errors are rethrown with their original stack trace.
                throw;
            }
        }
    }
}
