/*
 * Loads contacts from a REST API as rows of 13 trimmed strings, one row per non-empty phone
 * number. InitializeDatasource validates the JSON settings, normalizes the base URL to https with
 * a trailing slash, and then fetches the list of branch ids. Each later AddDatasourceRows call
 * first pages through persons 100 at a time and then requests branch details one id per request.
 * It keeps its place between calls in mPersonIndex, mPersonsDone and mBranchIndex. Every request
 * authenticates with Basic credentials built from the user name and the application token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using BravaLor.Datasource2;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELMEVIODatasourceTOPDesk
{
    /// <summary>
    /// Settings deserialized from the datasource's JSON configuration in InitializeDatasource;
    /// property names must match the JSON keys.
    /// </summary>
    public class TTOPDeskDatasourceSettings
    {
        /// <summary>
        /// Raw URL as entered; mBaseUrl is derived from it, but the pop-up links are built from
        /// this raw value.
        /// </summary>
        public string Url { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Only consulted to choose the error message when ApplicationToken is missing.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Sent as the password half of the Basic "user:token" header on every request.
        /// </summary>
        public string ApplicationToken { get; set; }
    }

    public class TDatasourceTOPDesk : TDatasourceBase
    {
        /// <summary>
        /// Null until InitializeDatasource runs, so every request method depends on that call
        /// happening first.
        /// </summary>
        private TTOPDeskDatasourceSettings mSettings;


       private string mBaseUrl = "";
       /// <summary>
       /// Zero-based offset of the next person page, advanced by the number of persons returned and
       /// not by the number of rows produced.
       /// </summary>
       private int mPersonIndex = 0;
       /// <summary>
       /// Set once a page returns fewer persons than the page size; branches are then processed in
       /// later iterations.
       /// </summary>
       private bool mPersonsDone = false;
       /// <summary>
       /// Branch ids collected once by InitializeBranches; their count bounds the branch loop and
       /// the return value of AddDatasourceRows.
       /// </summary>
       private List<string> mBranches = new List<string>();
       /// <summary>
       /// Index of the next branch to fetch; advanced even when a branch yields no row.
       /// </summary>
       private int mBranchIndex = 0;

        /// <summary>
        /// Fills aList with up to roughly aRequestSize rows per call, resuming from the saved
        /// person and branch positions. The list can overshoot, because a full page of persons is
        /// added at once and each person may add two rows.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // Fetch data from REST API


            int tick = Environment.TickCount;

            try
            {
                // Each iteration requests one page of 100 persons, so the size check happens only
                // between pages.
                while (aList.Count < aRequestSize && !mPersonsDone)
                {
                    AddDatasourceRowsPersons(aList); 
                    int curr_tick = Environment.TickCount;
                    // Throttles progress events to about one per second; the reported value counts
                    // persons read plus branches processed, not rows.
                    if (curr_tick >= tick + 1000) //  Fire at most every second
                    {
                        tick = curr_tick;
                        FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mPersonIndex + mBranchIndex, aTotal);
                    }
                }

                // Logs the total number of persons read, not the number of rows produced.
                if (mPersonsDone)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Info, "TOPDesk persons query finished with " + mPersonIndex + " items");
                }
            }
            catch (WebException WebExc)
            {
                string ResponseContent = "";
                // Only the unauthorized case is rewrapped with the server's response text; other
                // WebExceptions propagate unchanged, because an exception thrown inside this catch
                // is not handled by the sibling catch below.
                if (HttpResponseUnauthorized(WebExc, ref ResponseContent))
                {
                    var message = "Error querying persons: TOPDesk returned 401-Unauthorized, Please check your privileges - Server response: " + ResponseContent;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, message);
                    throw new Exception(message);
                }
                else
                    throw;
            }
            catch (Exception e)
            {
                // Any non-web failure, including JSON parsing errors, is logged and rethrown as a
                // plain Exception carrying only the message.
                var message = "Error querying persons: " + e.Message;
                FireLogEvent(TDatasourceLogLevelEnum.Error, message);
                throw new Exception(message);
            }

            try
            {
                // The mBranchIndex == 0 clause always fetches the first branch, even when the list
                // is already full. This also happens on the first call while persons are still
                // pending. After that, branches are fetched only while there is room in the list.
                while (mBranchIndex < mBranches.Count && (aList.Count < aRequestSize || mBranchIndex == 0))
                {
                    AddDatasourceRowsBranch(aList);
                    int curr_tick = Environment.TickCount;
                    if (curr_tick >= tick + 1000) //  Fire at most every second
                    {
                        tick = curr_tick;
                        FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mPersonIndex + mBranchIndex, aTotal);
                    }

                    // Logs once, right after the last branch has been processed.
                    if (mBranchIndex >= mBranches.Count)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Info, "TOPDesk branchdetails queries finished with " + mBranchIndex + " items");
                    }
                }
            }
            catch (WebException WebExc)
            {
                string ResponseContent = "";
                if (HttpResponseUnauthorized(WebExc, ref ResponseContent))
                {
                    var message = "Error querying branches: TOPDesk returned 401-Unauthorized, Please check your privileges - Server response: " + ResponseContent;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, message);
                    throw new Exception(message);
                }
                else
                    throw;
            }
            catch (Exception e)
            {
                var message = "Error querying branches" + e.Message;
                FireLogEvent(TDatasourceLogLevelEnum.Error, message);
                throw new Exception(message);
            }
            

            // Reports overall progress as persons read plus branches processed. For example, 250
            // persons (pages of 100, 100 and 50) and 3 branches end at 253.
            aIndex = mPersonIndex + mBranchIndex;
            // True while persons remain or branches remain. With no branches at all, the result
            // depends only on mPersonsDone.
            return !mPersonsDone || mBranchIndex < mBranches.Count;
        }

        /// <summary>
        /// Fetches one branch by id and adds at most one "Organization" row; mBranchIndex advances
        /// only if the request and parse succeed, so a failure leaves the same id for the next
        /// attempt.
        /// </summary>
        protected void AddDatasourceRowsBranch(List<string[]> aList)
        {

            string requestUrl = mBaseUrl + "tas/api/branches/id/" + mBranches[mBranchIndex];
            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "GET";
            request.Timeout = 60000; // 60 seconds


            // Basic authentication: the ASCII bytes of "user:token" are Base64-encoded into the
            // header.
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.UserName + ":" + mSettings.ApplicationToken));

            var response = (HttpWebResponse)request.GetResponse();

            using (var sr = new StreamReader(response.GetResponseStream()))
            {
                var responseText = sr.ReadToEnd();
                JObject json = JObject.Parse(responseText);

               
                string phone = (string)json["phone"];

                // Branches without a phone number produce no row, since every row is keyed to a
                // phone number.
                if (!string.IsNullOrEmpty(phone))
                {

                    string id = (string)json["id"];
                    string name =  (string)json["name"];
                    string email = (string)json["email"];
                    string address = "";
                    string city = "";
                    string country = "";

                    JToken addressToken = json["address"];
                    if (addressToken != null && addressToken.Type != JTokenType.Null)
                    {
                        // A null street or number concatenates as empty text. For example, street
                        // "Main" with no number gives "Main ", which the later Trim turns into
                        // "Main".
                        address = (string)addressToken["street"] + " " + (string)addressToken["number"];
                        city = (string)addressToken["city"];

                        JToken countryToken = addressToken["country"];
                        // The country is a nested object, and its name is used only when both the
                        // address and the country object are present and not JSON null.
                        if (countryToken != null && countryToken.Type != JTokenType.Null)
                        {
                            country = (string)countryToken["name"];

                        }
                    }


                    // Built from the raw Url setting, not mBaseUrl, with dashes removed from the
                    // id; for example, id "a1-b2" gives unid=a1b2.
                    string popUriUri = mSettings.Url + "/tas/secure/contained/branch?unid=" + id.Replace("-", "");

                    var notesToken = json["notes"];
                    // ToString on a JSON string value yields its text; on an object or array it
                    // yields JSON text; a missing token gives null, which becomes "" below.
                    string notes = notesToken?.ToString();

                    // Column order matches the fields registered in CreateDatasourceFields; the
                    // values are positional, so both lists must change together.
                    var line = new List<string>() { 
                        id, //Identifier
                        "", //DisplayName
                        phone, //Phonenumber 1
                        "", //PhoneLabel
                        "Organization", //Type
                        popUriUri ?? "", //PopUpUri
                        name ?? "",  //Organization
                        email ?? "", //Email
                        address ?? "", //Address
                        city ?? "", //City
                        country ?? "", //Country
                        "", // Manager
                        notes ?? ""

                    };

                    // Every value is trimmed, which is why nullable values are coalesced to ""
                    // first; id and phone are not coalesced.
                    aList.Add(line.Select(d => d.Trim()).ToArray());
                }
                
                mBranchIndex++;
            }
        }

        /// <summary>
        ///  Um Probleme mit dem System zu umgehen, bei denen manchmal Verbindungsversuche 
        ///  abgelehnt werden, oder aufgrund von zu häufigen Anfragen (ggf. bei vielen 
        ///  Benutzern/Unternehmen), die Datenübertragung zu einem anfragenden Client 
        ///  anhalten wird, ist nach dem initialen Verbindungsversuch noch 3 Wiederholungs-
        ///  versuche vorgesehen. Bei der ersten Wiederholung wartet der Provider 
        ///  eine Sekunde, bei der zweiten 10 Sekunden und bei der dritten 60 Sekunden.
        ///  Erfolgt bei allen drei Wiederholungsversuchen kein Erfolg, so gilt der 
        ///  Verbindungsaufbau zum Server als fehlgeschlagen.
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="aRetries"></param>
        protected void AddDatasourceRowsPersons(List<string[]> aList, int aRetries = 0)
        {
            // Only the GetResponse call can raise a WebException, and rows are added only after
            // the response is read, so a retry never duplicates rows from the failed attempt.
            try
            {
                // Fetch data from REST API
                int pages = 100;

                    // The start parameter is the 0-based offset mPersonIndex. After 200 persons have
                    // been read, the next request uses start=200&page_size=100.
                    string requestUrl = mBaseUrl + "tas/api/persons?start=" + mPersonIndex + "&page_size=" + pages;
                    var request = (HttpWebRequest)WebRequest.Create(requestUrl);
                    
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Method = "GET";

                    // default of the .net HTTP client is 100s
                    request.Timeout = 60000; // 60 seconds because of long queries

                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.UserName + ":" + mSettings.ApplicationToken));

                    var response = (HttpWebResponse)request.GetResponse();

                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        var responseText = sr.ReadToEnd();
                        JArray jsonArr = JArray.Parse(responseText);

                        int count = jsonArr.Count;
                        // A short page ends paging. With exactly 200 persons, the third request
                        // returns 0 items and sets the flag without adding rows.
                        mPersonsDone = count < pages;

                        foreach (JObject json in jsonArr)
                        {
                            // The set collapses identical phone and mobile numbers into one row; a
                            // null number may enter the set and is filtered out below.
                            var phones = new HashSet<string>();
                            phones.Add((string)json["phoneNumber"]);
                            phones.Add((string)json["mobileNumber"]);
                            string id = (string)json["id"];
                            string dynamicName = (string)json["dynamicName"];

                            string organization = "";
                            JToken branch = json["branch"];
                            if (branch != null && branch.Type != JTokenType.Null)
                            {
                               organization = (string)branch["name"];
                            }

                            string email = (string)json["email"];
                            string city = (string)json["city"];
                            string popUpUri = mSettings.Url + "/tas/secure/contained/person?unid=" + id.Replace("-", "");
                            var manager = string.Empty;
                            // The manager name is taken only when "manager" is a JSON object; a
                            // missing or null manager leaves the column empty.
                            if (json.TryGetValue("manager", out JToken managerJson) && managerJson is JObject managerJObject)
                            {
                                manager = managerJObject.Value<string>("name");
                            }

                            // A person yields zero, one or two rows, each with the same id and the
                            // same other columns, differing only in the phone number.
                            foreach (string phone in phones)
                            {
                                if (!string.IsNullOrEmpty(phone))
                                {
                                    var line = new List<string>() { 
                                        id, //Identifier
                                        dynamicName ?? "", //DisplayName
                                        phone, //Phonenumber
                                        "", //PhoneLabel
                                        "Person", //Type
                                        popUpUri ?? "", //PopUpUri
                                        organization ?? "",  //Organization
                                        email ?? "", //Email
                                        "", //Address
                                        city ?? "", //City
                                        "", //Country
                                        manager ?? "", // Manager 
                                        "" // Notes
                                    };
                                    

                                    aList.Add(line.Select(d => d.Trim()).ToArray());
                                   
                                }
                            }
                        }
                        mPersonIndex += count;
                    }
            }
            catch (WebException wex)
            {
                // Built before the status checks so that the retry log line includes the offset of
                // the failed page.
                var message = $"TOPDesk Persons Request index={mPersonIndex} throws WebException with status={wex.Status}, message=\"{wex.Message}\"";
                using (HttpWebResponse httpw = wex.Response as HttpWebResponse)
                {
                    if (httpw != null)
                    {
                        // Error 400-499 only
                        var responseStatusCode = (int)httpw.StatusCode;
                        // Client errors are rethrown at once without retrying, so
                        // AddDatasourceRows can report 401 specifically. Other status codes, such
                        // as 5xx, continue to the retry path.
                        if (responseStatusCode >= 400 && responseStatusCode < (int)HttpStatusCode.InternalServerError) // 500
                            throw;

                        message += $", response status code={responseStatusCode}";

                        using (var sr = new StreamReader(httpw.GetResponseStream()))
                        {
                            var responseText = sr.ReadToEnd();
                            message += $", content=\"{responseText}\"";
                        }

                        FireLogEvent(TDatasourceLogLevelEnum.Info, message);

                        // Retries recurse with the same mPersonIndex, waiting 1, 10 and then 60
                        // seconds, for at most four attempts in total. When the last retry fails,
                        // its exception propagates out through every outer level.
                        if (aRetries < 3)
                        {
                            if (aRetries == 0)
                                System.Threading.Thread.Sleep(1000); // 1s
                            else if (aRetries == 1)
                                System.Threading.Thread.Sleep(10000); // 10s
                            else if (aRetries == 2)
                                System.Threading.Thread.Sleep(60000); // 60s

                            AddDatasourceRowsPersons(aList, aRetries + 1);
                        }
                        else
                            throw;
                    }
                    else
                    {
                        // A WebException without an HTTP response, such as a timeout or a refused
                        // connection, is rethrown without any retry.
                        throw;
                    }
                }
            }

            
        }

        /// <summary>
        /// Registers the 13 columns in the same order used by the row arrays built in the two
        /// AddDatasourceRows helpers.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            // Must always exist:
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Identifier",
                FieldLabel = "Identifier",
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
                Identifier = "PhoneNumber",
                FieldLabel = "Telephony.Tel_PhoneNumber1",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PhoneLabel",
                FieldLabel = "PhoneLabel",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Type",
                FieldLabel = "Type",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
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
                Identifier = "Address",
                FieldLabel = "Address",
                FieldType = TDatasourceFieldTypeEnum.Address,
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
                Identifier = "Country",
                FieldLabel = "Country",
                FieldType = TDatasourceFieldTypeEnum.Country,
                Disabled = false
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Manager",
                FieldLabel = "Manager",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Notes",
                FieldLabel = "Notes",
                FieldType = TDatasourceFieldTypeEnum.String,
                Disabled = false
            });

        }

        /// <summary>
        /// Type and Identifier are filled on every row produced here: Type is a constant and
        /// Identifier is the API id.
        /// </summary>
        protected override List<string> GetAlwaysEnabledFields()
        {
            return new List<string>() 
            { 
                "Type", "Identifier"
            };
        }

        /// <summary>
        /// Requests the full branch list in a single call without paging parameters and appends
        /// every returned id to mBranches. It needs mBaseUrl and mSettings to be set first.
        /// </summary>
        protected void InitializeBranches()
        {
            string requestUrl = mBaseUrl + "tas/api/branches";
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.Accept = "application/json";
                request.ContentType = "application/json";
                request.Method = "GET";
                request.Timeout = 60000; // 60 seconds
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.UserName + ":" + mSettings.ApplicationToken));
                var response = (HttpWebResponse)request.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var responseText = sr.ReadToEnd();
                    JArray jsonArr = JArray.Parse(responseText);
                    foreach (JObject json in jsonArr)
                    {
                        mBranches.Add((string)json["id"]);
                    }
                }
            }
            catch (WebException WebExc)
            {
                string ResponseContent = "";
                // A 401 is logged and rethrown with the server's response text; other web errors,
                // and non-web errors such as parse failures, propagate unchanged.
                if (HttpResponseUnauthorized(WebExc, ref ResponseContent))
                {
                    var message = "Error querying branches: TOPDesk returned 401-Unauthorized, Please check your privileges - Server response: " + ResponseContent;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, message);
                    throw new Exception(message);
                }
                else
                    throw;
            }
        }


        /// <summary>
        /// Order matters here: the base class is initialized first, then the settings are
        /// validated, mBaseUrl is normalized, and finally the branch ids are loaded, which requires
        /// the URL.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            mSettings = JsonConvert.DeserializeObject
                            <TTOPDeskDatasourceSettings>(aJsonDatasourceSettings);
            
            // Deserialization yields null for JSON such as "null"; malformed JSON throws from
            // DeserializeObject itself.
            if (mSettings == null)
            {
                throw new System.ArgumentException("Invalid TOPDesk settings.");
            }

            if (String.IsNullOrEmpty(mSettings.Url))
            {
                throw new System.ArgumentNullException("Missing setting: URL");
            }

            if (String.IsNullOrEmpty(mSettings.UserName))
            {
                throw new System.ArgumentNullException("Missing setting: Username");
            }

            // A missing token is always an error. When a password is present, the message instead
            // tells the user to reconfigure with a token, because the password is never sent.
            if (String.IsNullOrEmpty(mSettings.ApplicationToken))
            {
                if (String.IsNullOrEmpty(mSettings.Password))
                {
                    throw new System.ArgumentNullException("Missing setting: ApplicationToken");
                }
                throw new System.Exception("TopDesk now requires an ApplicationToken. Please reconfigure your integration.");
            }

            // Build base url, remove possible leading slashes (user can make mistakes),
            // make sure it starts with https and ends with a slash
            mBaseUrl = mSettings.Url.Trim();

            if (!mBaseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                if (mBaseUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    mBaseUrl = mBaseUrl.Substring("http://".Length);
                mBaseUrl = "https://" + mBaseUrl.TrimStart('/');
            }

            if (!mBaseUrl.EndsWith("/"))
            {
                mBaseUrl += "/";
            }

            // Branch ids must be known before the first AddDatasourceRows call, since the branch
            // loop and the return value use mBranches.Count.
            InitializeBranches();
        }
    }
}
