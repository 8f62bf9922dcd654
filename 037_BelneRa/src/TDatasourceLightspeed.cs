using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using BravaLor.Datasource2;

namespace BelneRa
{
	/// <summary>
	/// Settings class for Datasource Lightspeed
	/// Add all fields that are required for your Datasource here (e.g. API Token Key, etc).
	/// These settings are only accessible by creating an instance of your Datasource class.
	/// </summary>
	public class TLightspeedDatasourceSettings
	{
		/// <summary>
		/// Key obtained from shop provider
		/// </summary>
		public string ApiKey { get; set; }
		/// <summary>
		/// Secret obtained from shop provider
		/// </summary>
		public string ApiSecret { get; set; }
		/// <summary>
		/// Language of the shop
		/// </summary>
		public string Language { get; set; }
		/// <summary>
		/// Cluster of the api.
		/// eu = Europe
		/// us = United States
		/// </summary>
		public string Cluster { get; set; }
	}

	/// <summary>
	/// Datasource Lightspeed implementation. Provides phone call DisplayName-matching based on Lightspeed record information for the TDatasourceManager.
	/// </summary>
	public class TDatasourceLightspeed : TDatasourceBase
	{
        private int _page = 1;
        private bool _finished = false;

        /// <summary>
        /// Stores settings of Lightspeed datasource.
        /// </summary>
        private TLightspeedDatasourceSettings mSettings;
        private string _baseUrl;
        private string _basicAuth;

		/// <summary>
		/// Implements the TDatasourceBase.AddDatasourceRows function, which is called continuously by TDatasourceManager until the function returns false.
		/// Implementation of caching should be done here, one function call can provide multiple records (maximum specified by call argument aRequestSize).
		/// </summary>
		/// <param name="aIndex">Index of the current processed record and starting point for next incremental caching.</param>
		/// <param name="aRequestSize">Maximum number of records added by this call.</param>
		/// <param name="aTotal">Count of records, null if unknown.</param>
		/// <param name="aList">Datasource record cache. Call AddRow for each record added to the cache</param>
		/// <returns>True if more rows are available, False if all data has been processed.</returns>
		protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<String[]> aList)
		{
            return AddDatasourceRowsContacts(ref aIndex, aRequestSize, aTotal, aList);
        }

        ///<summary>
        /// Add contact records to the datasource
        ///</summary>
        ///<param name="aIndex">Index of the current processed record and starting point for next incremental caching.</param>
        ///<param name="aRequestSize">Maximum number of records added by this call.</param>
        ///<param name="aTotal">Count of records, null if unknown.</param>
        ///<param name="aList">Datasource record cache. Call AddRow for each record added to the cache</param>
        ///<returns>True if more rows are available, False if all data has been processed.</returns>
        protected bool AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, int? aTotal, List<String[]> aList)
		{
            try
            {
                // Check if all records are already finished.
                if (aIndex >= aTotal)
                {
                    return false;
                }

                // _finished persists across calls, so once an empty page has been seen every later
                // call returns false without another request.
                if (_finished)
                {
                    return false;
                }

                //Lets start by grabbing some requests.
                try
				{
                    // loop until aList size reached
                    do
                    {
                        // The page number is kept in _page rather than derived from aIndex,
                        // because aIndex only counts rows that were kept and skipped customers
                        // would make the two drift apart.
                        WebResponse response = GetWebResponse(_baseUrl + ".json?limit=250&fields=id,firstname,middlename,lastname,phone,mobile&page=" + _page, 3);
                        if (response != null)
                        {
                            Stream resStream = response.GetResponseStream();

                            using (var reader = new StreamReader(resStream))
                            {
                                // Response in JSON format, parse with newtonsoft.
                                string stringResult = reader.ReadToEnd();

                                var customersResponse = Newtonsoft.Json.Linq.JObject.Parse(stringResult);

                                var customerList = customersResponse["customers"];
                                // A page with no customers is the only end-of-data signal; a short
                                // but non-empty page still advances _page and costs one more
                                // request.
                                if (customerList.HasValues)
                                {
                                    foreach (var item in customerList)
                                    {
                                        string id = (string)item["id"];
                                        string displayName = (string)item["firstname"] + " " + (string)item["middlename"] + " " + (string)item["lastname"];
                                        string phoneNumber = (string)item["phone"];
                                        string mobileNumber = (string)item["mobile"];
                                        // Customers without an id, or with neither phone nor
                                        // mobile, are skipped and do not advance aIndex, since
                                        // they cannot be matched or logged.
                                        if (!(string.IsNullOrEmpty(id)))
                                        {
                                            if (!((string.IsNullOrEmpty(phoneNumber)) && (string.IsNullOrEmpty(mobileNumber))))
                                            {
                                                aList.Add(ContactRecords(id, displayName, phoneNumber, mobileNumber));
                                                aIndex += 1;
                                            }
                                        }
                                    }

                                    // Advanced once per non-empty page, after all its customers;
                                    // the outer loop condition checks the batch size.
                                    _page++;  // Page contains max 250 items
                                }
                                else
                                {
                                    _finished = true;   // stop when all pages have been handled
                                }
                            }
                        }
                        else
                        {
                            // Request to Lightspeed failed.
                            base.Failed = true;
                            // A null response means GetWebResponse gave up, either on a
                            // non-throttling error or after exhausting retries.
                            return false;
                        }
                    } while ((!_finished) && (aList.Count < aRequestSize));
                }
                catch (Exception e)
                {
                    // Error somewhere in the request.
                    base.FireLogEvent(TDatasourceLogLevelEnum.Debug, string.Format("Exception while getting records: {0}", e.Message));
                    base.FireLogEvent(TDatasourceLogLevelEnum.Debug, string.Format("Stacktrace: {0}", e.StackTrace));
                    base.Failed = true;
                    return false;
                }

                // True tells the manager to call again; the end is reported only through _finished
                // or aTotal on a later call.
                return true;
            }
            catch (Exception e)
            {
                base.FireLogEvent(TDatasourceLogLevelEnum.Warning, "Exception in AddDatasourceRowsContacts: e=" + e.Message);

                // Stop current caching operation
                base.Failed = true;
                return false;
            }
        }

        /// <summary>
        /// Does a web request with given url.
        /// </summary>
        /// <param name="aUrl">URL for the web request</param>
        /// <param name="aRetries">Number of retries maximal</param>
        /// <returns>Response from the API</returns>
        protected WebResponse GetWebResponse(string aUrl, int aRetries = 3)
        {
            // retries counts only 429 responses; any other failure ends the loop on the first
            // attempt.
            int retries = 0;
            bool error = true;
            WebResponse response = null;

            do
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(aUrl);
                httpWebRequest.Method = "GET";
                httpWebRequest.Headers.Add("Authorization", "Basic " + _basicAuth);
                httpWebRequest.Accept = "application/json";

                // Reset on each pass so a failed attempt always yields null rather than a response
                // from an earlier pass.
                response = null;
                // Execute request, handle implicit errors (thrown webexceptions)
                try
                {
                    response = httpWebRequest.GetResponse();
                    error = false;
                }
                catch (WebException webex)
                {
                    base.FireLogEvent(TDatasourceLogLevelEnum.Warning, string.Format("WebException: {0}", webex.Message));
                    var httpResponse = webex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        base.FireLogEvent(TDatasourceLogLevelEnum.Debug, string.Format("Http Status Code: {0}", httpResponse.StatusCode));
                    }

                    // Lightspeed Api throttling: on too many requests wait 5 minutes and retry.
                    if (httpResponse != null && httpResponse.StatusCode == (HttpStatusCode)429)
                    {
                        // Batch limit paused.
                        retries++;
                        // With aRetries = 3 this makes at most three attempts and sleeps twice, so
                        // a throttled call can block the caching thread for about ten minutes.
                        if (retries < aRetries)
                        {
                            // 5 * 60 * 1000 = 300000 ms, five minutes.
                            System.Threading.Thread.Sleep(5 * 60 * 1000);  // Batch limit paused, wait 5 minutes and retry
                            error = true;   // retry
                        }
                        else
                        {
                            // Leaving the loop with error false and response null is how the
                            // caller learns the request failed.
                            error = false;
                            base.FireLogEvent(TDatasourceLogLevelEnum.Warning, string.Format("Maximum amount of attempts reached."));
                        }
                    }
                    else
                    {
                        // unhandled error, stop with error=false
                        error = false;
                    }
                }
            } while (error);

            // Null on any failure; callers must check before reading the stream.
            return response;
        }

        /// <summary>
        /// Creates an array of strings based on the structure of datasource fields. Use this function to make Datasource row creation much easier.
        /// </summary>
        /// <returns>String array of contact information</returns>
        protected string[] ContactRecords(string aId, string aName, string aPhone, string aMobile)
        {
            // Five slots, in the same order as the fields added in CreateDatasourceFields:
            // Identifier, DisplayName, PhoneNumber, Mobile, PopUpUri.
            string[] fields = new string[5];
            fields[0] = aId; // Datasource fields - Identifier

            // Null and empty values are stored as empty strings so the cache never holds null for
            // these columns.
            if (string.IsNullOrEmpty(aName))
            {
                fields[1] = "";
            }
            else
            {
                fields[1] = aName; // Datasource fields - DisplayName
            }

            if (string.IsNullOrEmpty(aPhone))
            {
                fields[2] = "";
            }
            else
            {
                fields[2] = aPhone; // Datasource fields – PhoneNumber
            }

            if (string.IsNullOrEmpty(aMobile))
            {
                fields[3] = "";
            }
            else
            {
                fields[3] = aMobile; // Datasource fields – Mobile
            }

            // The link always points at the us host whatever the configured cluster, and embeds
            // the raw customer id.
            fields[4] = "https://us.lightspeedapp.com/?name=customer.views.customer&form_name=view&id=" + aId + "&tab=details";
            // Datasource fields - PopUpUri
            return fields;
        }

        /// <summary>
        /// Creates Datasource fields which contains all information for Datasource row creation. Caching adds Datasource rows into datasource based on these Datasource fields
        /// </summary>
        protected override void CreateDatasourceFields()
		{
			// Identifier is a mandatory field which is used for creating phone call logs. 
			// The Identifier should be a unique value which can result in the calling entity, such as contact phone number, etc.
			// Other fields also are mandatory and are required: DisplayName is used for matching with the callerid.
			base.AddDatasourceField(
				new TDatasourceField() 
				{ 
					Identifier = "Identifier",
					FieldLabel = "Identifier",
					FieldType = TDatasourceFieldTypeEnum.String
				});
			
			// Field order here fixes the column order that ContactRecords fills by index, so the
			// two must change together.
			base.AddDatasourceField(
				new TDatasourceField() 
				{ 
					Identifier = "DisplayName",
					FieldLabel = "DisplayName",
					FieldType = TDatasourceFieldTypeEnum.String
				});
				
			base.AddDatasourceField(
				new TDatasourceField() 
				{ 
					Identifier = "PhoneNumber",
					FieldLabel = "PhoneNumber",
					FieldType = TDatasourceFieldTypeEnum.PhoneNumber
				});
				
			base.AddDatasourceField(
				new TDatasourceField() 
				{ 
					Identifier = "Mobile",
					FieldLabel = "Mobile",
					FieldType = TDatasourceFieldTypeEnum.PhoneNumber
				});
				
			base.AddDatasourceField(
				new TDatasourceField() 
				{ 
					Identifier = "PopUpUri",
					FieldLabel = "PopUpUri",
					FieldType = TDatasourceFieldTypeEnum.Uri
				});
		}
		
		/// <summary>
		/// Initialize Datasource on startup.
		/// This is called by the manager with the Datasource Configuration string.
		/// Initialize configuration of the datasource and create datasource fields.
		/// </summary>
		/// <param name="aJsonDatasourceSettings">JSON settings</param>
		/// <param name="aFullImport">True if Import forced, and false if not.</param>
		protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
		{
			base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
			
			// Deserialization yields null for JSON such as "null", which is rejected here; missing
			// properties leave the settings as null strings instead.
			mSettings = JsonConvert.DeserializeObject<TLightspeedDatasourceSettings>(aJsonDatasourceSettings);
			if (mSettings == null)
			{
				throw new ArgumentException("Invalid settings.");
			}

            try
            {
                // The comparison is case-sensitive, so "EU" or "Us" falls through to the default
                // eu host.
                if (mSettings.Cluster == "eu")
                {
                    _baseUrl = "https://api.webshopapp.com/";
                }
                else if (mSettings.Cluster == "us")
                {
                    _baseUrl = "https://api.shoplightspeed.com/";
                }
                else
                {
                    base.FireLogEvent(TDatasourceLogLevelEnum.Debug, "Unknown cluster, used default: eu");
                    _baseUrl = "https://api.webshopapp.com/";
                }
                _baseUrl = _baseUrl + mSettings.Language + "/customers";

                // Basic authentication per the HTTP standard: "key:secret" encoded as UTF-8 and
                // then Base64, sent in the Authorization header of every request.
                byte[] byteData = System.Text.Encoding.UTF8.GetBytes(mSettings.ApiKey + ":" + mSettings.ApiSecret);
                String basicAuth = System.Convert.ToBase64String(byteData);

                _basicAuth = basicAuth;
            }
            catch
            {
                // Url read error
                throw new ArgumentException("Exception in creating url. Please check the settings.");
            }
        }

		/// <summary>
		/// Returns with the number of rows that will be available in the cache by asking them from our API.
		/// This information is important for the import progress and will not initate caching itself.
		/// </summary>
		/// <returns>Record count</returns>
		protected override int? GetTotal()
		{
            int? count;
            count = null;

            // Uses the default three attempts, so a throttled count request can also block for
            // several minutes.
            WebResponse response = GetWebResponse(_baseUrl + @"/count.json");
            if (response != null)
            {
                Stream resStream = response.GetResponseStream();
                using (var reader = new StreamReader(resStream))
                {
                    // Handle the response
                    string stringResult = reader.ReadToEnd();

                    var countResponse = Newtonsoft.Json.Linq.JObject.Parse(stringResult);

                    // The explicit cast throws if "count" is absent or not numeric; that exception
                    // is not caught here.
                    count = (int)countResponse["count"];
                }
            }
            // Null when the request failed, which the manager treats as an unknown total.
            return count;
        }
	}

}
