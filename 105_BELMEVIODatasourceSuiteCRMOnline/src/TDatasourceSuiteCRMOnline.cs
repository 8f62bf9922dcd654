/*
 * Reads contact records from a remote JSON API and turns them into rows for the datasource
 * framework. InitializeDatasource reads the settings JSON, normalizes the base URL and calls
 * Login, which stores a bearer token in _accessToken. Each later call to AddDatasourceRows fetches
 * pages of contacts through GetWebResponse, skips unusable records and builds 13-column rows with
 * ContactRecords, in the order CreateDatasourceFields declares. _pageNumber and _finished persist
 * between calls, so paging resumes where the previous call stopped. GetWebResponse logs in again
 * and retries when the server answers 401.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BravaLor;
using BravaLor.Datasource2;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;

namespace BELMEVIODatasourceSuiteCRMOnline
{
    /// <summary>
    /// Built from the settings JSON in InitializeDatasource; the property names must match the JSON
    /// keys.
    /// </summary>
    public class TSuiteCRMOnlineDatasourceSettings
    {
        #region Properties

        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string URL { get; set; }

        #endregion
    }

    class TDatasourceSuiteCRMOnline : TDatasourceBase
    {
        #region Fields

        TSuiteCRMOnlineDatasourceSettings _settings;
        /// <summary>
        /// Set by Login and sent as a bearer header by GetWebResponse; it is replaced whenever a
        /// request gets 401.
        /// </summary>
        private string _accessToken = "";
        /// <summary>
        /// Starts at 1 and only ever grows, one step per page read.
        /// </summary>
        private int _pageNumber = 1;
        bool _finished;

        #endregion

        #region Methods

        /// <summary>
        /// Contacts are the only records this datasource reads.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            return AddDatasourceRowsContacts(ref aIndex, aRequestSize, aTotal, aList);
        }

        protected bool AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                // When aTotal is null the lifted comparison is false, so no total limit applies.
                // aIndex grows only for rows actually added, so skipped records do not count
                // toward aTotal.
                if (aIndex >= aTotal)
                    return false;
                // Once a call has seen an empty page or a failed request, every later call returns
                // false at once; a failed request also fails the import.
                if (_finished)
                    return false;

                try
                {
                    // The loop ends when a page is empty, a request fails, or aList holds at least
                    // aRequestSize rows. aList.Count includes rows already in the list before this
                    // call. With aRequestSize 1000 and 480 usable contacts on a page, a second
                    // page is fetched.
                    do
                    {
                        // Each request asks for one page of up to 500 contacts; the token is
                        // attached inside GetWebResponse.
                        using (var response = GetWebResponse($"{_settings.URL}Api/V8/module/Contacts?page[number]={_pageNumber}&page[size]=500"))
                        {
                            // GetWebResponse returns null when the request failed and was not
                            // retried successfully.
                            if (response == null)
                            {
                                Failed = true;
                                _finished = true;
                                break;
                            }
                            using (var reader = new StreamReader(response.GetResponseStream()))
                            {
                                var jsondata = JObject.Parse(reader.ReadToEnd())["data"];
                                // An empty data array means the previous page was the last one.
                                if (!jsondata.HasValues)
                                {
                                    _finished = true;
                                    break;
                                }
                                foreach (var l in jsondata)
                                {
                                    var type = (string)l["type"];
                                    var id = (string)l["id"];
                                    var displayName = (string)l["attributes"]["name"];
                                    var workPhone = (string)l["attributes"]["phone_work"];
                                    var mobilePhone = (string)l["attributes"]["phone_mobile"];
                                    var homePhone = (string)l["attributes"]["phone_home"];
                                    var otherPhone = (string)l["attributes"]["phone_other"];
                                    var email = (string)l["attributes"]["email"];
                                    var address = (string)l["attributes"]["primary_address_street"];
                                    var city = (string)l["attributes"]["primary_address_city"];
                                    var country = (string)l["attributes"]["primary_address_country"];
                                    var organization = (string)l["attributes"]["account_name"];
                                    // Records with no id are dropped, because the id becomes the
                                    // row identifier and part of the pop-up link.
                                    if ((string.IsNullOrEmpty(id)))
                                        continue;
                                    // A contact is kept only if at least one of the four phone
                                    // fields has a value.
                                    if (string.IsNullOrEmpty(workPhone) && string.IsNullOrEmpty(mobilePhone) && string.IsNullOrEmpty(homePhone) && string.IsNullOrEmpty(otherPhone))
                                        continue;
                                    // The type is passed last but is stored in column 7, so the
                                    // argument order and the column order differ.
                                    aList.Add(ContactRecords(id, displayName, workPhone, mobilePhone, homePhone, otherPhone, email, address, city, country, organization, type));
                                    aIndex++;
                                }
                                // The page counter is kept across calls, so each call resumes on
                                // the page after the last one read. A page is always read whole,
                                // so aList may end up larger than aRequestSize.
                                _pageNumber++;
                            }
                        }
                    } while (!_finished && aList.Count < aRequestSize);
                }
                catch (Exception e)
                {
                    // Any parse or network error ends the import: Failed is set and false tells
                    // the caller there are no more rows.
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception while getting records: {e.Message}");
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Stacktrace: {e.StackTrace}");
                    Failed = true;
                    return false;
                }

                // True is returned even when this call reached the empty page; the next call then
                // stops through _finished.
                return true;
            }
            catch (Exception e)
            {
                // Logged only as a warning, but the import is still marked failed.
                FireLogEvent(TDatasourceLogLevelEnum.Warning, "Exception in AddDatasourceRowsContacts: e=" + e.Message);
                Failed = true;
                return false;
            }
        }

        /// <summary>
        /// The order of these fields matches the column indexes in ContactRecords: for example,
        /// PopUpUri is column 6 and Type is column 7.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField { Identifier = "Identifier", FieldLabel = "Identifier", FieldType = TDatasourceFieldTypeEnum.String });
            AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.Name });
            AddDatasourceField(new TDatasourceField { Identifier = "WorkPhone", FieldLabel = "WorkPhone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "MobilePhone", FieldLabel = "MobilePhone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "HomePhone", FieldLabel = "HomePhone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "OtherPhone", FieldLabel = "OtherPhone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri });
            AddDatasourceField(new TDatasourceField { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String });
            AddDatasourceField(new TDatasourceField { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email });
            AddDatasourceField(new TDatasourceField { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address });
            AddDatasourceField(new TDatasourceField { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City });
            AddDatasourceField(new TDatasourceField { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country });
            AddDatasourceField(new TDatasourceField { Identifier = "Organization", FieldLabel = "Organization", FieldType = TDatasourceFieldTypeEnum.Organization });
        }

        protected string[] ContactRecords(string aId, string aName, string aWorkPhone, string aMobilePhone, string aHomePhone, string aOtherPhone, string aEmail,
            string aAddress, string aCity, string aCountry, string aOrganization, string aType)
        {
            // One slot for each of the 13 fields from CreateDatasourceFields.
            string[] result = new string[13];

            // The id is stored as given; callers pass only non-empty ids.
            result[0] = aId;
            result[1] = String.IsNullOrEmpty(aName) ? "" : aName;
            result[2] = String.IsNullOrEmpty(aWorkPhone) ? "" : aWorkPhone;
            result[3] = String.IsNullOrEmpty(aMobilePhone) ? "" : aMobilePhone;
            result[4] = String.IsNullOrEmpty(aHomePhone) ? "" : aHomePhone;
            result[5] = String.IsNullOrEmpty(aOtherPhone) ? "" : aOtherPhone;
            // This builds a link to the contact's detail page from the normalized base URL and the
            // record id.
            result[6] = _settings.URL + "/index.php?action=DetailView&module=Contacts&record=" + aId;
            result[7] = String.IsNullOrEmpty(aType) ? "" : aType;
            result[8] = String.IsNullOrEmpty(aEmail) ? "" : aEmail;
            result[9] = String.IsNullOrEmpty(aAddress) ? "" : aAddress;
            result[10] = String.IsNullOrEmpty(aCity) ? "" : aCity;
            result[11] = String.IsNullOrEmpty(aCountry) ? "" : aCountry;
            result[12] = String.IsNullOrEmpty(aOrganization) ? "" : aOrganization;

            return result;
        }

        /// <summary>
        /// The base class is initialized first, then the settings are read, the URL is normalized
        /// and a token is obtained. Invalid settings or a failed login throw ArgumentException.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            _settings = JsonConvert.DeserializeObject<TSuiteCRMOnlineDatasourceSettings>(aJsonDatasourceSettings);
            if (_settings == null)
                throw new ArgumentException("Invalid settings.");

            // A StartsWith check on "http" also accepts URLs that begin with "https".
            if (!_settings.URL.StartsWith("http"))
                _settings.URL = "https://" + _settings.URL;
            if (!_settings.URL.EndsWith("/"))
                _settings.URL = _settings.URL + "/";

            // This must finish before any rows are requested, because GetWebResponse sends
            // _accessToken.
            Login();
        }

        /// <summary>
        /// Uses the OAuth client-credentials grant: the client id and secret are posted as JSON,
        /// and the token is read from the reply.
        /// </summary>
        private void Login()
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"{_settings.URL}Api/access_token");
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";

            var data = new JavaScriptSerializer().Serialize(new
            {
                grant_type = "client_credentials",
                client_id = _settings.ClientID,
                client_secret = _settings.ClientSecret
            });

            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(data);
            }

            try
            {
                using (var response = httpWebRequest.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // Only the access_token field is kept; any other fields in the reply are
                    // ignored.
                    var jsondata = JObject.Parse(reader.ReadToEnd())["access_token"];
                    _accessToken = jsondata.ToString();
                }
            }
            catch (WebException e)
            {
                // A WebException is logged and rethrown as ArgumentException, so initialization
                // fails.
                FireLogEvent(TDatasourceLogLevelEnum.Warning, $"WebException: {e.Message}");
                var msg = e.Response as HttpWebResponse;
                FireLogEvent(TDatasourceLogLevelEnum.Error, $"Http Status Code: {msg.StatusCode}");
                throw new ArgumentException("Unable to get accesstoken.");
            }

        }

        /// <summary>
        /// Returns the response, which the caller disposes, or null when the request fails.
        /// aRetries limits how many times the method logs in again.
        /// </summary>
        protected WebResponse GetWebResponse(string aUrl, int aRetries = 3)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(aUrl);
            // The token is read when the request object is created, so a retry after Login needs a
            // fresh request; the nested call builds one.
            httpWebRequest.Headers.Add("Authorization", "Bearer " + _accessToken);
            httpWebRequest.Accept = "application/json";
            var loop = true;
            WebResponse response = null;
            do
            {
                try
                {
                    response = httpWebRequest.GetResponse();
                    loop = false;
                }
                catch (WebException e)
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, $"WebException: {e.Message}");
                    var msg = e.Response as HttpWebResponse;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Http Status Code: {msg.StatusCode}");
                    // With the default of 3, repeated 401 answers lead to nested calls with 2, 1
                    // and then 0 retries left, so at most four requests are sent before the method
                    // gives up.
                    if (msg.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        if (aRetries != 0)
                        {
                            loop = false;
                            Login();
                            // The request is sent again, with the new token, by the nested call.
                            response = GetWebResponse(aUrl, (aRetries - 1));
                        }
                        else
                        {
                            loop = false;
                            FireLogEvent(TDatasourceLogLevelEnum.Warning, $"Maximum amount of authorization attempts reached.");
                        }
                    }
                    else
                    {
                        // Any other HTTP error ends the loop without a retry, and null is
                        // returned.
                        loop = false;
                    }
                }
            } while (loop);
            // On a 401 retry this is the response from the nested call, which can also be null.
            return response;
        }
        #endregion
    }
}
