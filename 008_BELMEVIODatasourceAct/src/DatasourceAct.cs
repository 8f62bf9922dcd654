using System.Collections.Generic;
using BravaLor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BravaLor.Datasource2;
using System;
using System.Text;
using System.Net;
using System.Linq;

namespace BELMEVIODatasourceAct
{
    /// <summary>
    ///   Settings for the Act datasource specific parameters
    /// </summary>
    /// <remarks>
    ///   The properties of this class must match the property names set in the portal and must both have the corresponding
    ///   css class set (*css* field in the portal).
    /// </remarks>
    public class TActDatasourceSettings
    {
        /// <summary>
        ///   Login name
        /// </summary>
        public string Username { get; set; }
        
        /// <summary>
        ///   Login password
        /// </summary>
        public string Password { get; set; }
        
        /// <summary>
        ///   Database name
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        ///   Acr server region (us, uk, au, eu or custom)
        /// </summary>
        public string Region { get; set; }
        
        /// <summary>
        ///   Custom site URI (used for screenpops) if Region is set to custom. Otherwise it's ignored.
        /// </summary>
        public string CustomSite { get; set; }
    }
    
    /// <summary>
    ///   Imports contacts and accounts from a Act installation
    /// </summary>
    /// <remarks>
    ///   Uses the Act web API
    /// </remarks>
    public class TDatasourceAct : TDatasourceBase
    {
        /// <summary>
        ///   Act session ID (generated via login)
        /// </summary>
        private string mSessionId = "";
        
        /// <summary>
        ///   Base URI for API
        /// </summary>
        private string mBaseApiUrl = "";
        
        /// <summary>
        ///   Base URI for screenpops
        /// </summary>
        private string mBaseScreenpopUrl = "";
        
        /// <summary>
        ///   Contact import index counter
        /// </summary>
        private int mContactIndex = 0;        
        
        /// <summary>
        ///   Contact import index finished flag
        /// </summary>
        private bool mContactsDone = false;
        
        /// <summary>
        ///   Company import index counter
        /// </summary>
        private int mCompanyIndex = 0;
        
        /// <summary>
        ///   Company import index finished flag
        /// </summary>
        private bool mCompaniesDone = false;

        /// <summary>
        ///   Datasource settings, containing (custom) login information and server information
        /// </summary>
        private TActDatasourceSettings mSettings;

        /// <summary>
        ///   The data request being performed, whose repeat after a 401 must carry the new session ID
        /// </summary>
        private HttpWebRequest mRequest;
        
        /// <summary>
        ///   The main import function. Imports new data from the datasource.
        /// </summary>
        /// <remarks>
        ///    Must support$skip and $top for pagination. 
        /// </remarks>
        /// <param name="aIndex">
        ///   Base index for import batch
        /// </param>
        /// <param name="aRequestSize">
        ///   Number of records requested (not strictly adhered to)
        /// </param>
        /// <param name="aTotal">
        ///   Total number of items to import
        /// </param>
        /// <param name="aList">
        ///   List containing imported rows
        /// </param>
        /// <returns>
        ///   true if additional import rounds are needed
        /// </returns>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            // First import all contacts
            // We've encapsulated the query in an try-catch so we can distinguish query errors from import errors
            try
            {
                // Perform the query until we have requested records or everything's imported
                while ((aList.Count < aRequestSize) && (! mContactsDone))
                {
                    // Perform a query
                    AddDatasourceRowsContacts(aList);
                    
                    // Post progress info
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactIndex + mCompanyIndex, aTotal);

                    // Check the done flag
                    if (mContactsDone)
                    {
                        // The done flag is set when a page holds fewer than 100 items. A source
                        // with an exact multiple of 100 items therefore needs one extra request
                        // that returns an empty array.
                        FireLogEvent(TDatasourceLogLevelEnum.Info, "Contacts query finished with " + mContactIndex + " items");
                    }
                }
            }
            catch (Exception aException)
            {
                // Log and exit
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying contacts: " + aException.Message);
                Failed = true;
                return false;
            }

            // Now import all companies.
            try
            {
                // Perform the query until we have requested records or everything's imported
                while ((aList.Count < aRequestSize) && (! mCompaniesDone))
                {
                    // Perform a query
                    AddDatasourceRowsCompanies(aList);
                    
                    // Post progress info
                    FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactIndex + mCompanyIndex, aTotal);

                    // Check the done flag
                    if (mCompaniesDone)
                    {
                        FireLogEvent(TDatasourceLogLevelEnum.Info, "Companies query finished with " + mCompanyIndex + " items");
                    }
                }
            }
            catch (Exception aException)
            {
                // Log and exit
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error querying companies: " + aException.Message);
                Failed = true;
                return false;
            }

            // Set index to the amount of items imported
            aIndex = mContactIndex + mCompanyIndex;
            
            // Return true if we are not completely done yet
            return (! mContactsDone) || (! mCompaniesDone);
        }
        
        /// <summary>
        ///   Import contacts into the internal datasource table
        /// </summary>
        /// <param name="aList">
        ///   List containing imported rows
        /// </param>
        protected void AddDatasourceRowsContacts(List<string[]> aList)
        {
            // Execute Rest API to obtain new contacts
            var lHttpWebRequest = (HttpWebRequest)WebRequest.Create(mBaseApiUrl + "/act.web.api/api/contacts?$skip=" + mContactIndex + "&$top=100");
            // The session ID comes from Login and is sent as a bearer token. If Login runs again
            // during a retry, PerformHttpRequestBeforeRepeat puts the new ID on this request.
            lHttpWebRequest.Headers["Authorization"] = "Bearer " + mSessionId;
            mRequest = lHttpWebRequest;
            lHttpWebRequest.Method = "GET";
            lHttpWebRequest.Timeout = 60000;
            
            // Perform the http request with retry and repeat
            WebExceptionStatus lResponseStatus = WebExceptionStatus.Pending;
            // The HTTP code stays null when no response arrived. The code below uses this to
            // choose between a protocol error and a transport-status error.
            HttpStatusCode? lResponseCode = null;
            string lResponseBody = null;
            // 401 is passed as a repeat code, so PerformHttpRequestBeforeRepeat runs Login again
            // before the retry. Without that, an expired session ID would fail every page after
            // it.
            if (PerformHttpRequest(lHttpWebRequest, new HttpStatusCode[] {HttpStatusCode.Unauthorized}, false, true, new int[] {100, 10000}, ref lResponseStatus, ref lResponseCode, ref lResponseBody))
            {
                // Check response body
                if (! string.IsNullOrEmpty(lResponseBody))
                {
                    // Parse the reponse JSON data
                    JArray lParsedResponse = JArray.Parse(lResponseBody);
                    
                    // Keep track of the amount of contacts returned
                    int lReturnedRows = lParsedResponse.Count;
                    
                    // Check if we are done by comparing to last request
                    mContactsDone = lReturnedRows < 100;
                    
                    // Step through JSON data
                    foreach (var lObject in lParsedResponse)
                    {
                        // Get a JSON object
                        JObject lJObject = (JObject)lObject;

                        // Safety to avoid dupes, especially for phone numbers (and a little artificial intelligence)
                        HashSet<string> lPhones = new HashSet<string>();
                        
                        // Add local numbers with country codes to list, avoid duplicates
                        lPhones.Add(MakeActPhoneNumber((string)lJObject["businessCountryCode"], (string)lJObject["businessPhone"])); 
                        // The HashSet drops duplicates, so a number stored as both business and
                        // mobile gives one row. Empty fields all map to a single null entry, which
                        // the row loop skips.
                        lPhones.Add(MakeActPhoneNumber((string)lJObject["mobileCountryCode"], (string)lJObject["mobilePhone"]));
                        lPhones.Add(MakeActPhoneNumber((string)lJObject["homeCountryCode"], (string)lJObject["homePhone"])); 
                        lPhones.Add(MakeActPhoneNumber((string)lJObject["alternateCountryCode"], (string)lJObject["alternatePhone"])); 
                        lPhones.Add(MakeActPhoneNumber((string)lJObject["pagerCountryCode"], (string)lJObject["pagerPhone"])); 

                        // Get additional fields
                        string lItemId = (string)lJObject["id"];
                        // Fields the server leaves out come back as null and are turned into ""
                        // when the row is built.
                        string lName = (string)lJObject["fullName"];
                        string lEMail = (string)lJObject["emailAddress"];
                        string lOrganization = (string)lJObject["company"];
                        string lAddress = "";
                        string lCity = "";
                        string lCountry = "";
                        try
                        {
                            // For some reason the address part can be empty/null
                            lAddress = (string)lJObject["businessAddress"]["line1"] + " " + (string)lJObject["businessAddress"]["line2"] + " " + (string)lJObject["businessAddress"]["line3"];
                            // Strings are immutable, so this Trim call's result is discarded; the
                            // line1–line3 join keeps its separators and is trimmed only when the
                            // row is built.
                            lAddress.Trim();
                            lCity = (string)lJObject["businessAddress"]["city"];
                            lCountry = (string)lJObject["businessAddress"]["country"];
                        }
                        catch
                        {
                            // Ignore (null objects wrecking havoc on code)
                        }
                        
                        // Calculate screenpop
                        string lPopupUrl = mBaseScreenpopUrl + "/IE/Search/SearchList.aspx?value=" + lItemId;

                        // Add values to list, one for each phone number (order is important and must match DatasourceFields)
                        foreach (string lPhone in lPhones)
                        {
                            // Add not null and not empty phones
                            if (! string.IsNullOrEmpty(lPhone))
                            {
                                // Column order must match CreateDatasourceFields: Phone,
                                // DisplayName, Organization, Email, Address, City, Country,
                                // PopUpUri. Nulls become "" so the Trim below cannot throw.
                                List<string> lArray = new List<string> {lPhone, lName ?? "", lOrganization ?? "", lEMail ?? "", lAddress, lCity ?? "", lCountry ?? "", lPopupUrl ?? ""};
                                aList.Add(lArray.Select(aS => aS.Trim()).ToArray());
                            }
                        }
                    }

                    // Increment counter
                    mContactIndex += lReturnedRows;
                }
                else
                {
                    // Error, there always should be a response body (empty array at least)
                    throw new System.Exception("Empty response");
                }
            }
            else
            {
                // Throw error
                if (lResponseCode != null)
                {
                    // The response body is put into the message so the server's reason for the
                    // error appears in the log.
                    throw new System.Exception("HTTP protocol error " + lResponseCode + ". " + lResponseBody);
                }
                else
                {
                    // No HTTP response was received, so only the WebExceptionStatus (for example a
                    // timeout) is reported.
                    throw new System.Exception("HTTP " + lResponseStatus + " error");
                }
            }
        }
                        
        /// <summary>
        ///   Import companies into the internal datasource table
        /// </summary>
        /// <param name="aList">
        ///   List containing imported rows
        /// </param>
        protected void AddDatasourceRowsCompanies(List<string[]> aList)
        {
            // Execute Rest API to obtain new companies
            var lHttpWebRequest = (HttpWebRequest)WebRequest.Create(mBaseApiUrl + "/act.web.api/api/companies?$skip=" + mCompanyIndex + "&$top=100");
            // The session ID comes from Login and is sent as a bearer token. If Login runs again
            // during a retry, PerformHttpRequestBeforeRepeat puts the new ID on this request.
            lHttpWebRequest.Headers["Authorization"] = "Bearer " + mSessionId;
            mRequest = lHttpWebRequest;
            lHttpWebRequest.Method = "GET";
            lHttpWebRequest.Timeout = 60000;
            
            // Perform the http request with retry and repeat
            WebExceptionStatus lResponseStatus = WebExceptionStatus.Pending;
            HttpStatusCode? lResponseCode = null;
            string lResponseBody = null;
            // This uses the same retry settings as the contacts request, so a 401 triggers the
            // same login again before the retry.
            if (PerformHttpRequest(lHttpWebRequest, new HttpStatusCode[] {HttpStatusCode.Unauthorized}, false, true, new int[] {100, 10000}, ref lResponseStatus, ref lResponseCode, ref lResponseBody))
            {
                // Check response body
                if (! string.IsNullOrEmpty(lResponseBody))
                {
                    // Parse the reponse JSON data
                    JArray lParsedResponse = JArray.Parse(lResponseBody);
                    
                    // Keep track of the amount of companies returned
                    int lReturnedRows = lParsedResponse.Count;
                    
                    // Check if we are done by comparing to last request
                    mCompaniesDone = lReturnedRows < 100;
                    
                    // Step through JSON data
                    foreach (var lObject in lParsedResponse)
                    {
                        // Get a JSON object
                        JObject lJObject = (JObject)lObject;

                        // Calculate phone number
                        string lPhone = MakeActPhoneNumber("", (string)lJObject["phone"]);

                        // If there's no phone number, we don't add this item
                        if (! string.IsNullOrEmpty(lPhone))
                        {
                            // Get primary key
                            string lItemId = (string)lJObject["id"];
                            
                            // Get additional fields
                            string lName = (string)lJObject["name"];
                            // The empty defaults stay in place when the address object is missing
                            // and the lookup below throws.
                            string lAddress = "";
                            string lCity = "";
                            string lCountry = "";
                            try
                            {
                                // For some reason the address part can be empty/null
                                lAddress = (string)lJObject["address"]["line1"] + " " + (string)lJObject["address"]["line2"] + " " + (string)lJObject["address"]["line3"];
                                // Strings are immutable, so this Trim call's result is discarded;
                                // the address is trimmed only when the row is built.
                                lAddress.Trim();
                                lCity = (string)lJObject["address"]["city"];
                                lCountry = (string)lJObject["address"]["country"];
                            }
                            catch
                            {
                                // Ignore (null objects wrecking havoc on code)
                            }
                        
                            // Calculate screenpop
                            string lPopupUrl = mBaseScreenpopUrl + "/IE/Search/SearchList.aspx?value=" + lItemId;

                            // Add values to list (order is important and must match DatasourceFields)
                            List<string> lArray = new List<string> {lPhone, lName ?? "", "", "", lAddress, lCity ?? "", lCountry ?? "", lPopupUrl ?? ""};
                            // Companies fill the Organization and Email columns with "", so every
                            // row keeps the same eight columns in the order set by
                            // CreateDatasourceFields.
                            aList.Add(lArray.Select(aS => aS.Trim()).ToArray());
                        }
                    }

                    // Increment counter
                    mCompanyIndex += lReturnedRows;
                }
                else
                {
                    // Error, there always should be a response body (empty array at least)
                    throw new System.Exception("Empty response");
                }
            }
            else
            {
                // Throw error
                if (lResponseCode != null)
                {
                    // The response body is put into the message so the server's reason for the
                    // error appears in the log.
                    throw new System.Exception("HTTP protocol error " + lResponseCode + ". " + lResponseBody);
                }
                else
                {
                    // No HTTP response was received, so only the WebExceptionStatus is reported.
                    throw new System.Exception("HTTP " + lResponseStatus + " error");
                }
            }
        }

        /// <summary>
        ///   Create the datasource fields and add them to list
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            // Add essential fields
            AddDatasourceField(new TDatasourceField {Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false});
            // The order of these fields defines the column positions of every row built in the
            // AddDatasourceRows methods. Changing it requires changing those lists too.
            AddDatasourceField(new TDatasourceField {Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.Name, Disabled = false});
            
            // Add other, optional and disabled fields
            AddDatasourceField(new TDatasourceField {Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization, Disabled = false});
            AddDatasourceField(new TDatasourceField {Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false});
            AddDatasourceField(new TDatasourceField {Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false});
            AddDatasourceField(new TDatasourceField {Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false});
            AddDatasourceField(new TDatasourceField {Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false});
            AddDatasourceField(new TDatasourceField {Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false});
        }

        /// <summary>
        ///   Initialize the Act datasource and login to service
        /// </summary>
        /// <param name="aJsonDatasourceSettings">
        ///   Datasource settings, remain constant for import process
        /// </param>
        /// <param name="aFullImport">
        ///   true for full import (as opposed to incremental update)
        /// </param>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            // Call ancestor
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            
            // Get Act settings (Json)
            mSettings = JsonConvert.DeserializeObject<TActDatasourceSettings>(aJsonDatasourceSettings);
            // DeserializeObject returns null for empty or "null" input, so this check stops the
            // property checks below from throwing a NullReferenceException.
            if (mSettings == null)
            {
                throw new ArgumentException("Invalid Act settings.");
            }
            if (string.IsNullOrEmpty(mSettings.Username))
            {
                throw new ArgumentException("Missing parameter Username");
            }
            if (string.IsNullOrEmpty(mSettings.Password))
            {
                throw new ArgumentException("Missing parameter Password");
            }
            if (string.IsNullOrEmpty(mSettings.Database))
            {
                throw new ArgumentException("Missing parameter Database");
            }
            if (string.IsNullOrEmpty(mSettings.Region))
            {
                throw new ArgumentException("Missing parameter Region");
            }
            // CustomSite is required only for "custom". The other regions ignore it.
            if (mSettings.Region == "custom" && string.IsNullOrEmpty(mSettings.CustomSite))
            {
                throw new ArgumentException("Missing parameter CustomSite");
            }
            switch (mSettings.Region)
            {
                case "us":
                    mBaseApiUrl = "https://apius.act.com";
                    mBaseScreenpopUrl = "https://appus.act.com";
                    break;
                case "uk":
                    mBaseApiUrl = "https://apiuk.act.com";
                    mBaseScreenpopUrl = "https://appuk.act.com";
                    break;
                case "au":
                    mBaseApiUrl = "https://apiau.act.com";
                    mBaseScreenpopUrl = "https://appau.act.com";
                    break;
                case "eu":
                    mBaseApiUrl = "https://apieu.act.com";
                    mBaseScreenpopUrl = "https://appeu.act.com";
                    break;
                case "custom":
                {
                    string lTempSite = mSettings.CustomSite;
                    if (lTempSite.EndsWith("/"))
                    {
                        lTempSite = lTempSite.Remove(lTempSite.Length - 1, 1);
                    }
                    if (lTempSite.EndsWith("-api"))
                    {
                        mBaseApiUrl = lTempSite;
                        mBaseScreenpopUrl = mBaseApiUrl;
                    }
                    else
                    {
                        mBaseApiUrl = lTempSite + "-api";
                        mBaseScreenpopUrl = mBaseApiUrl;
                    }

                    break;
                }
            }

            // A region value the switch does not list leaves both URLs empty, so it is rejected
            // here before any request is made.
            if (string.IsNullOrEmpty(mBaseApiUrl) || string.IsNullOrEmpty(mBaseScreenpopUrl))
            {
                throw new ArgumentException("Invalid region");
            }
            
            // Login
            Login();
            
            // Check connection
            if (string.IsNullOrEmpty(mSessionId))
            {
                throw new Exception("Unable to login");
            }
        }

        /// <summary>
        ///   Login to Act
        /// </summary>
        protected void Login()
        {
            // Login to Act
            var lHttpWebRequest = (HttpWebRequest)WebRequest.Create(mBaseApiUrl + "/act.web.api/authorize");
            // HTTP Basic credentials are base64 of "username:password". ASCII encoding replaces
            // non-ASCII characters with '?'.
            lHttpWebRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(mSettings.Username + ":" + mSettings.Password));
            // The service uses this header to choose which database the session belongs to.
            lHttpWebRequest.Headers["Act-Database-Name"] = mSettings.Database;
            lHttpWebRequest.Method = "GET";
            lHttpWebRequest.Timeout = 60000;

            // Since we have added support for stop codes from the service providers, we must do our own protocol handling if we want an URL returned at all times
            try
            {
                // We could use WebRequest here also and just let exception handling do the trick but we like the explicitness of HttpWebRequest better for these cases
                using (var lHttpResponse = (HttpWebResponse)lHttpWebRequest.GetResponse())
                {
                    using (var lReader = new System.IO.StreamReader(lHttpResponse.GetResponseStream()))
                    {
                        // The whole response body is taken as the session token, with no parsing.
                        mSessionId = lReader.ReadToEnd();
                    }
                }
            }
            catch (Exception aException)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Error when signing in. Error=" + aException.Message);
                // Clearing the ID on failure makes the caller and PerformHttpRequestBeforeRepeat
                // treat the login as failed.
                mSessionId = "";
            }
        }
        
        /// <summary>
        ///   Calculates a dialable number as per Act standard
        /// </summary>
        /// <param name="aCountryCode"></param>
        /// <param name="aPhoneNumber"></param>
        /// <returns>
        ///   A dialable phone number ready for browsing
        /// </returns>
        private string MakeActPhoneNumber(string aCountryCode, string aPhoneNumber)
        {
            // Check for empty phone numbers
            if (! string.IsNullOrEmpty(aPhoneNumber))
            {
                // Check for country code on phone without country code
                if (! string.IsNullOrEmpty(aCountryCode) && (! aPhoneNumber.StartsWith("+")))
                {
                    // The country code is prefixed only when the number does not already start
                    // with "+". For example, code "44" and number "20 7946" give "+44 20 7946",
                    // while "+31 10 123" is returned as it is.
                    return "+" + aCountryCode + " " + aPhoneNumber;
                }
                else
                {
                    return aPhoneNumber;
                }
            }
            else
            {
                // Null means there is no number. Contacts let the HashSet absorb several nulls
                // into one, and both callers drop a null with IsNullOrEmpty.
                return null;
            }
        }

        /// <summary>
        ///   Called to overrride default behavior when performing http requests in HttpPerformRequest
        /// </summary>
        /// <param name="aResponseStatus">
        ///   Status of last http request
        /// </param>
        /// <param name="aResponseCode">
        ///   http response code from last request (if not 200 or the request threw exceptions like 401 and 404)
        /// </param>
        /// <param name="aResponseBody">
        ///   http response body from last request (if any)
        /// </param>
        /// <returns>
        ///   false to skip the repeat attempt and just fail
        /// </returns>
        protected override bool PerformHttpRequestBeforeRepeat(WebExceptionStatus aResponseStatus, HttpStatusCode? aResponseCode, string aResponseBody)
        {
            // Check if the status code is unauthorized, in that case we can try to reauthenticate and try again (we've probably lost the session id)
            if (aResponseCode == HttpStatusCode.Unauthorized)
            {
                // Do the login; the repeat is a copy of the request, so it takes the new session ID
                Login();
                mRequest.Headers["Authorization"] = "Bearer " + mSessionId;

                // Return true if login passed, exiting with false will make PerformHttpRequest fail with the http response codes
                return ! string.IsNullOrEmpty(mSessionId);
            }
            else
            {
                // Any status other than 401 is left to the base class's normal repeat handling.
                return true;
            }
        }
    }
}
