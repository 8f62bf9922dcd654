/*
 * Reads candidates, client contacts and client corporations from a remote staffing REST API and
 * turns them into flat phone-book rows for the datasource framework in the base class.
 * InitializeDatasource gets an OAuth access token, either straight from the settings or by
 * exchanging a refresh token kept encrypted in the local-machine registry. Login then trades that
 * access token for a session token and a cluster URL, which every later query uses.
 * AddDatasourceRows pages through the three entity types in a fixed order, 500 records per
 * request, and each type keeps its own offset and done flag. Each fetched record becomes one row
 * per distinct phone number, with columns in the order CreateDatasourceFields declares. On a 401
 * the fetchers refresh the token, log in again and retry once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BravaLor.Datasource2;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BELMEVIODatasourceBullhorn
{
    /// <summary>
    /// Overrides the base class hooks for initialization, field definition, row paging and info
    /// queries. All connection state lives in instance fields, so one instance serves one import
    /// run and its calls must not overlap.
    /// </summary>
    public class TDatasourceBullhorn : TDatasourceBase
    {
        private const string cAuthUrl = "https://auth.bullhornstaffing.com";
        /// <summary>
        /// Base address of the login endpoint. Login sends the access token here to learn which
        /// REST cluster to use for data queries.
        /// </summary>
        private const string cLoginUrl = "https://rest.bullhornstaffing.com";
        // Local reg base key
        private const string cRegistryBase = @"SOFTWARE\BravaLor\Datasources\Bullhorn";
        // Local registry encryption
        private static byte[] cRegistryExtraPass = Encoding.ASCII.GetBytes("REGISTRY_ENTROPY_PLACEHOLDER");

        // OAuth temp vars
        private string mClientId = "";
        /// <summary>
        /// Both stay empty unless the settings carry a non-blank ClientId. They are sent with every
        /// refresh-token exchange in GetAccessTokenFromRefreshToken.
        /// </summary>
        private string mClientSecret = "";
        /// <summary>
        /// Set either from the settings or by a refresh-token exchange. Login reads it, so it must
        /// be filled before Login runs.
        /// </summary>
        private string mAccessToken = "";
        /// <summary>
        /// Computed as now plus the lifetime the token response reports. In the code shown it is
        /// only read back through DatasourceGetInfo.
        /// </summary>
        private DateTime mTokenExpiresAt = DateTime.UtcNow;
        /// <summary>
        /// Session token returned by Login. Every data query appends it to its URI, and a relogin
        /// after a 401 replaces it.
        /// </summary>
        private string mRestToken = "";
        /// <summary>
        /// Lower-cased cluster base URL from the login response. Query URIs are formed by appending
        /// the entity path directly, so it is expected to end with a slash.
        /// </summary>
        private string mRestUrl = "";
        private string mServerUrl = ""; // Used to generate pop-up links. Derived from restUrl. Example: "https://cls7.bullhornstaffing.com/BullhornSTAFFING/"
        /// <summary>
        /// Number of candidate records fetched so far. It is also the start offset sent with the
        /// next page request, and it counts records rather than rows produced.
        /// </summary>
        private int mCandidatesIndex = 0;
        /// <summary>
        /// Becomes true once a page comes back with fewer than 500 records. After that the
        /// candidates loop in AddDatasourceRows no longer runs.
        /// </summary>
        private bool mCandidatesDone = false;
        /// <summary>
        /// Same offset-and-flag pair as for candidates, here for corporations. They are fetched
        /// last.
        /// </summary>
        private int mClientCorporationsIndex = 0;
        private bool mClientCorporationsDone = false;
        /// <summary>
        /// Offset-and-flag pair for client contacts, which are fetched after candidates and before
        /// corporations.
        /// </summary>
        private int mClientContactsIndex = 0;
        private bool mClientContactsDone = false;
        // Datsource settings
        private TBullhornDatasourceSettings mSettings;

        /// <summary>
        /// Fills aList until it holds aRequestSize rows or every source is exhausted, moving
        /// through candidates, then contacts, then corporations. A single page can add up to 500
        /// records times four phones, so aList may end up longer than aRequestSize. Afterwards
        /// aIndex is set to the total number of records fetched across all three sources, not to
        /// the row count. The method returns true while any source still has pages left. If any
        /// fetch throws, it sets Failed and returns false.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // Candidates
            try
            {
                // A source's loop only runs once the source before it is done or the request is
                // already full. On the next call, a source that is done is skipped.
                while (aList.Count < aRequestSize && !mCandidatesDone)
                {
                    AddDatasourceRowsCandidates(aList);
                    // Progress is reported as the combined record count of all three sources,
                    // measured against the caller's total.
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mCandidatesIndex + mClientCorporationsIndex + mClientContactsIndex, aTotal);
                    if (mCandidatesDone)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn candidates query finished with " + mCandidatesIndex + " items");
                    }
                }
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying Candidates: " + e.Message);
                // Exceptions that a fetcher rethrows after its single retry end up here. A failure
                // stops the whole batch, and the later sources are not queried in this call.
                Failed = true;
                return false;
            }

            // ClientContacts
            try
            {
                // Only reached with room left once candidates are done, because the candidates
                // loop exits only when the list is full or candidates are exhausted.
                while (aList.Count < aRequestSize && !mClientContactsDone)
                {
                    AddDatasourceRowsClientContacts(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mCandidatesIndex + mClientCorporationsIndex + mClientContactsIndex, aTotal);
                    if (mClientContactsDone)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn clientcontacts query finished with " + mClientContactsIndex + " items");
                    }
                }
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying ClientContacts: " + e.Message);
                Failed = true;
                return false;
            }

            // ClientCorporations
            try
            {
                // Corporations are queried last. A call that fills the list earlier leaves this
                // loop for the next call.
                while (aList.Count < aRequestSize && !mClientCorporationsDone)
                {
                    AddDatasourceRowsClientCorporations(aList);
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mCandidatesIndex + mClientCorporationsIndex + mClientContactsIndex, aTotal);
                    if (mClientCorporationsDone)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn clientcorporations query finished with " + mClientCorporationsIndex + " items");
                    }
                }
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying ClientCorporations: " + e.Message);
                Failed = true;
                return false;
            }

            // Increment aIndex with number of items processed
            aIndex = mCandidatesIndex + mClientContactsIndex + mClientCorporationsIndex;

            // If either is false then return true
            return !mCandidatesDone || !mClientContactsDone || !mClientCorporationsDone;
        }

        /// <summary>
        /// Fetches one page of up to 500 candidates starting at mCandidatesIndex and appends their
        /// rows. aUnAuthCounter limits the reauthorize-and-retry path to a single attempt. Only a
        /// 401 is retried; any other failure is rethrown to AddDatasourceRows.
        /// </summary>
        protected void AddDatasourceRowsCandidates(List<string[]> aList, int aUnAuthCounter = 0)
        {
            // candidates
            string uri = mRestUrl + "departmentCandidates?fields=id,name,address,email,phone,phone2,phone3,mobile&start=" + mCandidatesIndex.ToString() + "&count=500&BhRestToken=" + mRestToken;
            // The URI is built inside the method from the current fields. That lets the retry
            // after a relogin pick up the new mRestToken and rest URL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "GET";
            // Timeout is in milliseconds, so each page request may take up to 60 seconds.
            request.Timeout = 60000;

            try
            {
                // HttpWebRequest throws a WebException with status ProtocolError for 4xx and 5xx
                // replies, which the catch below inspects.
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();

                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    string result = sr.ReadToEnd();
                    JObject json = JObject.Parse(result);
                    // The page's records sit in the "data" array. Its length drives both paging
                    // and the done flag.
                    JArray data = (JArray)json["data"];
                    int actualCount = data.Count;

                    // A short page marks the end. For 1234 candidates the pages hold 500, 500 and
                    // 234, and the third sets the flag. For exactly 1000, a third request returns
                    // 0 records and then sets it.
                    mCandidatesDone = (actualCount < 500);

                    foreach (JObject record in data)
                    {
                        // A missing phone field casts to null. The set stores that null at most
                        // once, and it is skipped later. Equal numbers in two fields, such as
                        // phone "123" and mobile "123", yield one row.
                        var phones = new HashSet<string>(); // Using "HashSet" to make sure there are no duplicates
                        phones.Add((string)record["phone"]);
                        phones.Add((string)record["phone2"]);
                        phones.Add((string)record["phone3"]);
                        phones.Add((string)record["mobile"]);

                        int entityId = (int)record["id"];
                        string name = (string)record["name"];
                        string email = (string)record["email"];
                        // Missing parts concatenate as empty text. Two null parts give a single
                        // space, which the trim at row-building time reduces to an empty string.
                        string address = (string)record["address"]["address1"] + " " + (string)record["address"]["address2"];
                        address.Trim();
                        string city = (string)record["address"]["city"];
                        string country = (string)record["address"]["countryName"];
                        // Pop-up link built from the server URL that Login derives. If Login never
                        // set that URL, it starts with an empty string.
                        string uriLink = mServerUrl + "OpenWindow.cfm?Entity=Candidate&id=" + entityId.ToString();

                        foreach (string phoneItem in phones)
                        {
                            // Records without any phone produce no rows at all, because rows are
                            // keyed on the phone number.
                            if (!string.IsNullOrEmpty(phoneItem))
                            {
                                // Column order must match the fields declared in
                                // CreateDatasourceFields: phone, name, organization, email,
                                // address, city, country, link. Candidates leave the organization
                                // column empty.
                                List<string> fields = new List<string>()
                                {
                                    phoneItem ?? "",
                                    name ?? "",
                                    "",
                                    email ?? "",
                                    address ?? "",
                                    city ?? "",
                                    country ?? "",
                                    uriLink ?? ""
                                };
                                // Every value was null-coalesced above, so Trim never sees null
                                // here.
                                aList.Add(fields.Select(d => d.Trim()).ToArray());
                            }
                        }
                    }
                    // The offset advances by the number of records received, whatever the number
                    // of rows they produced, so the next request continues right after this page.
                    mCandidatesIndex += actualCount;
                }
            }
            catch (WebException ex)
            {
                // Timeouts and connection failures fall to the outer else and are rethrown without
                // a retry.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                // First 401 only. The retry passes 1, so a second 401 is rethrown
                                // out of this catch block and reaches AddDatasourceRows as a
                                // failure.
                                if (aUnAuthCounter == 0)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Unauthorized querying Candidates. Reauthorizing and continuing.");
                                    // An empty argument makes the exchange use the refresh token
                                    // stored in the registry. A relogin follows, because the
                                    // session token comes from the new access token.
                                    GetAccessTokenFromRefreshToken("");
                                    Login();
                                    // The retry re-requests the same page, because
                                    // mCandidatesIndex was not advanced on the failed attempt.
                                    AddDatasourceRowsCandidates(aList, 1);
                                }
                                else
                                {
                                    throw;
                                }
                                break;
                            default:
                                throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Fetches one page of up to 500 client contacts and appends rows, following the candidates
        /// method. It also retries once, after a one-minute pause, on HTTP 500. The same aRetries
        /// counter covers both cases, so one retry of either kind uses up the allowance.
        /// </summary>
        protected void AddDatasourceRowsClientContacts(List<string[]> aList, int aRetries = 0)
        {
            // ClientContacts
            string uri = mRestUrl + "departmentClientContacts?fields=id,name,address,email,phone,phone2,phone3,mobile,clientCorporation&start=" + mClientContactsIndex.ToString() + "&count=500&BhRestToken=" + mRestToken;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "GET";
            request.Timeout = 60000;

            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();

                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    string result = sr.ReadToEnd();
                    JObject json = JObject.Parse(result);
                    JArray data = (JArray)json["data"];
                    int actualCount = data.Count;

                    mClientContactsDone = (actualCount < 500);

                    foreach (JObject record in data)
                    {
                        var phones = new HashSet<string>(); // Using "HashSet" to omake sure there are no duplicates
                        phones.Add((string)record["phone"]);
                        phones.Add((string)record["phone2"]);
                        phones.Add((string)record["phone3"]);
                        phones.Add((string)record["mobile"]);
                        int entityId = (int)record["id"];
                        string name = (string)record["name"];
                        // Taken from the nested clientCorporation object requested in the field
                        // list. It fills the organization column.
                        string clientCorporationName = (string)record["clientCorporation"]["name"];
                        string email = (string)record["email"];
                        string address = (string)record["address"]["address1"] + " " + (string)record["address"]["address2"];
                        address.Trim();
                        string city = (string)record["address"]["city"];
                        string country = (string)record["address"]["countryName"];
                        string uriLink = mServerUrl + "OpenWindow.cfm?Entity=ClientContact&id=" + entityId.ToString();

                        foreach (string phoneItem in phones)
                        {
                            if (!string.IsNullOrEmpty(phoneItem))
                            {
                                // Same column layout as candidates, with the corporation name in
                                // the third column.
                                List<string> fields = new List<string>()
                                {
                                    phoneItem ?? "",
                                    name ?? "",
                                    clientCorporationName ?? "",
                                    email ?? "",
                                    address ?? "",
                                    city ?? "",
                                    country ?? "",
                                    uriLink ?? ""
                                };
                                aList.Add(fields.Select(d => d.Trim()).ToArray());
                            }
                        }
                    }
                    mClientContactsIndex += actualCount;
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        string details = "";
                        // The error response body is read once here so that every log branch below
                        // can include the server's message.
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            details = ": " + sr.ReadToEnd();
                        }

                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                if (aRetries == 0)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Debug, "Unauthorized querying ClientContacts. Reauthorizing and continuing.");
                                    GetAccessTokenFromRefreshToken("");
                                    Login();
                                    AddDatasourceRowsClientContacts(aList, 1);
                                }
                                else
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientContacts() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                    throw;
                                }
                                break;
                            // A 500 is treated as possibly temporary, so the same page is retried
                            // once after a pause.
                            case HttpStatusCode.InternalServerError:
                                if (aRetries == 0)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientContacts() raised webexception [" + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ". InternalServerError could mean a temporary server- or connectionside issue. Retrying in 1 minute");
                                    // Blocks the calling thread for the whole minute. Nothing else
                                    // in this instance runs during the wait.
                                    Thread.Sleep(60000);
                                    AddDatasourceRowsClientContacts(aList, 1);
                                }
                                else
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientContacts() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                    throw;
                                }
                                break;
                            default:
                                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientContacts() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                throw;
                        }
                    }
                    else
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientContacts() raised webexception: " + ex.Message);
                        throw;
                    }
                }
                else
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientContacts() raised webexception: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fetches one page of up to 500 client corporations. Each corporation yields at most one
        /// row, from its single phone field. Paging, done flag and retry rules match the client
        /// contacts method.
        /// </summary>
        protected void AddDatasourceRowsClientCorporations(List<string[]> aList, int aRetries = 0)
        {
            // ClientCorporations
            string uri = mRestUrl + "departmentClientCorporations?fields=id,name,address,phone&start=" + mClientCorporationsIndex.ToString() + "&count=500&BhRestToken=" + mRestToken;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "GET";
            request.Timeout = 60000;

            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();

                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    string result = sr.ReadToEnd();
                    JObject json = JObject.Parse(result);
                    JArray data = (JArray)json["data"];
                    int actualCount = data.Count;

                    mClientCorporationsDone = (actualCount < 500);

                    foreach (JObject record in data)
                    {
                        // Only one phone field is requested for corporations, so no de-duplication
                        // set is needed.
                        string phone = (string)record["phone"];
                        int entityId = (int)record["id"];
                        string name = (string)record["name"];
                        string address = (string)record["address"]["address1"] + " " + (string)record["address"]["address2"];
                        address.Trim();
                        string uriLink = mServerUrl + "OpenWindow.cfm?Entity=ClientCorporation&id=" + entityId.ToString();

                        if (!string.IsNullOrEmpty(phone))
                        {
                            // The corporation's name goes into the organization column, and the
                            // name column stays empty. City and country are not requested, so
                            // their columns are blank too.
                            List<string> fields = new List<string>()
                            {
                                phone ?? "",
                                "",
                                name ?? "",
                                "",
                                address ?? "",
                                "",
                                "",
                                uriLink ?? ""
                            };
                            aList.Add(fields.Select(d => d.Trim()).ToArray());
                        }
                    }
                    // Counts every record in the page, including those skipped for lacking a
                    // phone.
                    mClientCorporationsIndex += actualCount;
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        string details = "";
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            details = ": " + sr.ReadToEnd();
                        }

                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                if (aRetries == 0)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Debug, "Unauthorized querying ClientCorporations. Reauthorizing and continuing.");
                                    GetAccessTokenFromRefreshToken("");
                                    Login();
                                    AddDatasourceRowsClientCorporations(aList, 1);
                                }
                                else
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientCorporations() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                    throw;
                                }
                                break;
                            case HttpStatusCode.InternalServerError:
                                if (aRetries == 0)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientCorporations() raised webexception [" + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ". InternalServerError could mean a temporary server- or connectionside issue. Retrying in 1 minute");
                                    Thread.Sleep(60000);
                                    AddDatasourceRowsClientCorporations(aList, 1);
                                }
                                else
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientCorporations() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                    throw;
                                }
                                break;
                            default:
                                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientCorporations() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                throw;
                        }
                    }
                    else
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientCorporations() raised webexception: " + ex.Message);
                        throw;
                    }
                }
                else
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn ClientCorporations() raised webexception: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Declares the eight output columns. The order of these calls is the column order that
        /// every row array built by the fetchers relies on.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField {
                Identifier = "Phone",
                FieldLabel = "Phone",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField {
                Identifier = "Name",
                FieldLabel = "Name",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField {
                Identifier = "Organization",
                FieldLabel = "Organization",
                FieldType = TDatasourceFieldTypeEnum.Organization,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField
            {
                Identifier = "Email",
                FieldLabel = "Email",
                FieldType = TDatasourceFieldTypeEnum.Email,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField
            {
                Identifier = "Address",
                FieldLabel = "Address",
                FieldType = TDatasourceFieldTypeEnum.Address,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField
            {
                Identifier = "City",
                FieldLabel = "City",
                FieldType = TDatasourceFieldTypeEnum.City,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField
            {
                Identifier = "Country",
                FieldLabel = "Country",
                FieldType = TDatasourceFieldTypeEnum.Country,
                Disabled = false
            });
            // Holds the entity link built from the server URL that Login derives.
            AddDatasourceField(new TDatasourceField
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
                Disabled = false
            });
        }

        /// <summary>
        /// Exchanges a refresh token for a new access token and stores the rotated refresh token.
        /// The token that is stored in the registry wins, unless aRefreshToken is non-empty and
        /// differs from the initial token remembered from the settings. For example, with stored
        /// initial "A" and current "B", passing "A" uses "B", while passing "C" uses "C". With
        /// nothing stored and an empty argument, it throws ArgumentNullException. Only a 500 is
        /// retried, once after a minute.
        /// </summary>
        protected void GetAccessTokenFromRefreshToken(string aRefreshToken, int aRetries = 0)
        {
            // Read locally stored refresh token
            string refreshToken = RegistryReadRefreshToken();
            // The initial token is the settings value that was last used successfully. Comparing
            // against it shows whether the user has typed in a new one.
            string initialRefreshToken = RegistryReadInitialRefreshToken();

            // The registry read returns null when the value is missing or cannot be decrypted, so
            // a first run depends on the token passed in.
            if (string.IsNullOrEmpty(refreshToken))
            {
                // No locally stored refresh token. Please enter one in the settings dialog.
                if (!string.IsNullOrEmpty(aRefreshToken))
                {
                    refreshToken = aRefreshToken;
                }
                else
                {
                    throw new ArgumentNullException("RefreshToken");
                }
            }
            else if (!string.IsNullOrEmpty(aRefreshToken) && initialRefreshToken != aRefreshToken)
            {
                // Found refresh token in setings dialog which is different to our initial one.
                // The user has entered a new refresh token - possibly after the old one stopped working.
                refreshToken = aRefreshToken;
            }

            // Got a refresh token. From here either a new one will be ontained and stored or a the old one still works.
            try
            {
                // CrmPost comes from the base class. It sends the client credentials and the
                // chosen refresh token, and it signals HTTP failures through
                // DatasourceHttpException.
                TCrmFrontendTokenResponse tokenResponse = CrmPost<TCrmFrontendTokenResponse>("api/bullhorn/tokens", new {
                    client_id = mClientId,
                    client_secret = mClientSecret,
                    refresh_token = refreshToken
                });
                if (tokenResponse != null)
                {
                    mAccessToken = tokenResponse.AccessToken;
                    // Falls back to 600 seconds when the response reports no lifetime.
                    mTokenExpiresAt = DateTime.UtcNow.AddSeconds(tokenResponse.AccessTokenExpiresIn != null ? (double) tokenResponse.AccessTokenExpiresIn : 600.0);
                    // The response carries a new refresh token. Storing it right away means the
                    // next exchange, including a reauthorization after a 401, uses the current
                    // one.
                    RegistryWriteRefreshToken(tokenResponse.RefreshToken);
                    // The dialog value is remembered as initial, so the comparison above can tell
                    // when a new token has been entered. Reauthorization calls pass an empty
                    // string, which keeps the stored initial value.
                    if (!string.IsNullOrEmpty(aRefreshToken))
                    {
                        RegistryWriteInitialRefreshToken(aRefreshToken);
                    }
                }
            }
            catch (DatasourceHttpException ex)
            {
                // A zero response code means no HTTP status was available. That case is logged and
                // rethrown without a retry.
                if (ex.ResponseCode != 0)
                {
                    string details = ": " + ex.ResponseBody;
                    switch (ex.ResponseCode)
                    {
                        case System.Net.HttpStatusCode.InternalServerError:
                            if (aRetries == 0)
                            {
                                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn GetAccessTokenFromRefreshToken() raised webexception [" + ex.ResponseCode.ToString() + ":" + ex.ResponseError + "]" + details + ". InternalServerError could mean a temporary server- or connectionside issue. Retrying in 1 minute");
                                Thread.Sleep(60000);
                                // The retry passes the original argument, so the token choice is
                                // made again from a fresh registry read.
                                GetAccessTokenFromRefreshToken(aRefreshToken, 1);
                            }
                            else
                            {
                                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn GetAccessTokenFromRefreshToken() raised webexception[ " + ex.ResponseCode.ToString() + ":" + ex.ResponseError + "]" + details + ".");
                                throw;
                            }
                            break;
                        default:
                            FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn GetAccessTokenFromRefreshToken() raised webexception[ " + ex.ResponseCode.ToString() + ":" + ex.ResponseError + "]" + details + ".");
                            throw;
                    }
                }
                else
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn GetAccessTokenFromRefreshToken() raised webexception: " + ex.ResponseError);
                    throw;
                }
            }
        }

        /// <summary>
        /// Base initialization runs first, then the JSON settings are parsed. The access token
        /// comes from the settings, or else from a refresh-token exchange, and it must exist before
        /// Login, which needs it. The method throws if the settings are invalid or if no access
        /// token, rest token or rest URL results.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            // Literal JSON null deserializes to null, which the check below rejects.
            mSettings = JsonConvert.DeserializeObject<TBullhornDatasourceSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid Bullhorn settings.");
            }

            // A ClientId without a ClientSecret is rejected. With no ClientId, the empty defaults
            // are kept.
            if (!string.IsNullOrWhiteSpace(mSettings.ClientId))
            {
                if (string.IsNullOrWhiteSpace(mSettings.ClientSecret))
                {
                    throw new ArgumentException("Invalid Bullhorn settings. ClientSecret is required when ClientId is provided.");
                }
                mClientId = mSettings.ClientId;
                mClientSecret = mSettings.ClientSecret;
            }

            // A non-empty access token in the settings skips the refresh exchange entirely, so
            // nothing is written to the registry in that case.
            if (!string.IsNullOrEmpty(mSettings.AccessToken))
            {
                mAccessToken = mSettings.AccessToken;
            }
            else
            {
                // The settings' refresh token is passed through. GetAccessTokenFromRefreshToken
                // decides whether to use it or the token stored in the registry.
                GetAccessTokenFromRefreshToken(mSettings.RefreshToken);
            }

            if (string.IsNullOrEmpty(mAccessToken))
            {
                throw new Exception("Unable to retrieve access token");
            }

            // Login fills mRestToken, mRestUrl and possibly mServerUrl. The checks below catch an
            // empty login body, which leaves them unset.
            Login();

            if (string.IsNullOrEmpty(mRestToken))
            {
                throw new Exception("Unable to retrieve resttoken");
            }
            if (string.IsNullOrEmpty(mRestUrl))
            {
                throw new Exception("Unable to retrieve resturl");
            }
        }

        /// <summary>
        /// Posts the access token to the login endpoint and keeps the returned session token and
        /// cluster URL. From that URL it also derives the server base used in pop-up links. A 500
        /// is retried once after a minute; any other error is logged and rethrown.
        /// </summary>
        protected void Login(int aRetries = 0)
        {
            // Get the restUrl (rest cluster url)
            string uri = cLoginUrl + "/rest-services/login?version=2.0&access_token=" + mAccessToken;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            // The access token travels in the query string, and the request body stays empty.
            request.Method = "POST";
            request.Timeout = 60000;

            try
            {

                HttpWebResponse response = (HttpWebResponse) request.GetResponse();

                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    string result = sr.ReadToEnd();
                    // An empty body leaves all session fields as they were.
                    if (result != "")
                    {
                        JToken json = JToken.Parse(result);
                        if (json != null)
                        {
                            var response_o = json.ToObject<TBullLoginResponse>();
                            mRestToken = response_o.BhRestToken;
                            // Lower-casing lets the prefix check below match regardless of the
                            // case the server used.
                            mRestUrl = response_o.restUrl.ToLower();

                            // The restUrl (Rest Cluster) is only to query the API but when creating links to the entity witin Bullhorn we need to use the "regular" server url, which is what this part does
                            if (mRestUrl.StartsWith("https://rest"))
                            {
                                string cls = "";
                                // Strips the protocol-and-prefix part and keeps the digits that
                                // follow, stopping at the first non-digit. A host beginning
                                // "rest12." gives "12", and the link host becomes "cls12". Without
                                // a leading digit, cls stays empty.
                                string preCls = mRestUrl.Replace("https://rest", "");
                                foreach (char c in preCls)
                                {
                                    if (char.IsDigit(c))
                                    {
                                        cls += c;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                // Reached only when the rest URL has the expected prefix.
                                // Otherwise mServerUrl keeps its previous value.
                                mServerUrl = "https://cls" + cls + ".bullhornstaffing.com/BullhornSTAFFING/";
                            }
                        }
                    }
                    
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        string details = "";
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            details = ": " + sr.ReadToEnd();
                        }

                        switch (response.StatusCode)
                        {
                            // Only server errors are retried. Login has no 401 branch of its own.
                            case HttpStatusCode.InternalServerError:
                                if (aRetries == 0)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn Login() raised webexception [" + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ". InternalServerError could mean a temporary server- or connectionside issue. Retrying in 1 minute");
                                    Thread.Sleep(60000);
                                    Login(1);
                                }
                                else
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn Login() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                    throw;
                                }
                                break;
                            default:
                                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn Login() raised webexception[ " + response.StatusCode.ToString() + ":" + ex.Message + "]" + details + ".");
                                throw;
                        }
                    }
                    else
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn Login() raised webexception: " + ex.Message);
                        throw;
                    }
                }
                else
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "Bullhorn Login() raised webexception: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the remembered initial refresh token, or null when it cannot be read. The value
        /// is base64 text of machine-scope protected bytes, stored under the integration's
        /// identifier plus a suffix.
        /// </summary>
        protected string RegistryReadInitialRefreshToken()
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Reading bullhorn initialrefreshtoken");
                // CreateSubKey opens the key, or creates it if it does not exist yet, under the
                // local-machine hive.
                RegistryKey softwareKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                // GetValue returns null for a missing value, and the ToString call then throws.
                // The catch turns that into a null result.
                string encryptedStoredToken = (string) softwareKey.GetValue(IntegrationGuid + " InitialRefreshToken").ToString();
                byte[] encryptedStoredToken64 = Convert.FromBase64String(encryptedStoredToken);
                // Decrypt
                byte[] refreshTokenDecryted = System.Security.Cryptography.ProtectedData.Unprotect(encryptedStoredToken64, cRegistryExtraPass, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                // Decoding must use the same UTF-16 encoding as RegistryWriteInitialRefreshToken,
                // or the text comes back garbled.
                return Encoding.Unicode.GetString(refreshTokenDecryted);
            }
            catch (Exception ex)
            {
                // No stored refresh token.
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Unable to read bullhorn initialrefreshtoken. Error: " + ex.Message);
                // Any failure, whether a missing value, bad base64 or a failed decryption, is
                // reported as "no stored token".
                return null;
            }
        }

        /// <summary>
        /// Reads the current refresh token stored under the integration's identifier, and returns
        /// null on any failure. Decryption uses the same entropy bytes and machine scope that
        /// RegistryWriteRefreshToken used.
        /// </summary>
        protected string RegistryReadRefreshToken()
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Reading bullhorn refreshtoken");
                RegistryKey softwareKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                // The current token is stored under the bare integration identifier, so each
                // integration keeps its own token.
                string encryptedStoredToken = (string) softwareKey.GetValue(IntegrationGuid).ToString();
                byte[] encryptedStoredToken64 = Convert.FromBase64String(encryptedStoredToken);
                // Decrypt
                byte[] refreshTokenDecryted = System.Security.Cryptography.ProtectedData.Unprotect(encryptedStoredToken64, cRegistryExtraPass, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                return Encoding.Unicode.GetString(refreshTokenDecryted);
            }
            catch (Exception ex)
            { 
                // No stored refresh token.
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Unable to read bullhorn refreshtoken. Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Encrypts the token with machine-scope data protection and the fixed entropy bytes, then
        /// stores it as base64 under the identifier with its suffix. Machine scope means any
        /// account on the same machine can decrypt it.
        /// </summary>
        protected void RegistryWriteInitialRefreshToken(string aRefreshToken)
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Writing bullhorn initialrefreshtoken");
                byte[] refreshTokenToEncrypt = Encoding.Unicode.GetBytes(aRefreshToken);
                // Encrypt
                byte[] refreshTokenEncrypted = System.Security.Cryptography.ProtectedData.Protect(refreshTokenToEncrypt, cRegistryExtraPass, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                // Encode to b64
                string refreshTokenEncrypted64 = Convert.ToBase64String(refreshTokenEncrypted);
                // Save
                RegistryKey softwareKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                // Must use the same value name that RegistryReadInitialRefreshToken reads.
                softwareKey.SetValue(IntegrationGuid + " InitialRefreshToken", refreshTokenEncrypted64);
            }
            catch (Exception ex)
            {
                // Write failures are only logged. The previous stored value, if any, stays in
                // place, and the caller goes on unaware.
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Unable to write bullhorn refreshtoken. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the rotated refresh token so that the next run and later reauthorizations start
        /// from it. It uses the same encryption and encoding steps as the initial-token writer.
        /// </summary>
        protected void RegistryWriteRefreshToken(string aRefreshToken)
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Trace, "Writing bullhorn refreshtoken");
                byte[] refreshTokenToEncrypt = Encoding.Unicode.GetBytes(aRefreshToken);
                // Encrypt
                byte[] refreshTokenEncrypted = System.Security.Cryptography.ProtectedData.Protect(refreshTokenToEncrypt, cRegistryExtraPass, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                // Encode to b64
                string refreshTokenEncrypted64 = Convert.ToBase64String(refreshTokenEncrypted);
                // Save
                RegistryKey softwareKey = Registry.LocalMachine.CreateSubKey(cRegistryBase);
                // Overwrites the current token under the bare integration identifier.
                softwareKey.SetValue(IntegrationGuid, refreshTokenEncrypted64);
            }
            catch (Exception ex)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Unable to write bullhorn refreshtoken. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Answers info queries from the framework. Only "ActiveSettings" is recognized; it returns
        /// a snapshot of the token, expiry, rest URL and server URL.
        /// </summary>
        protected override object DatasourceGetInfo(string aInfo)
        {
            // The comparison is exact and case-sensitive.
            if (aInfo == "ActiveSettings")
            {
                Dictionary<string, object> aSettings = new Dictionary<string, object>();
                aSettings["AccessToken"] = mAccessToken;
                aSettings["ExpireAt"] = mTokenExpiresAt;
                aSettings["RestUrl"] = mRestUrl;
                aSettings["ServerUrl"] = mServerUrl;
                return aSettings;
            }
            // Any other key returns null.
            return null;
        }
    }
}
