/*
 * Reads leads from a remote JSON API over HTTP POST and turns each lead into a five-column row of
 * display name, three phone numbers and a popup link. InitializeDatasource builds the API address
 * and the link base from the settings JSON. GetTotal picks a new request id and asks the API for
 * lead ids only, returning how many leads came back. AddDatasourceRows then asks for the full lead
 * fields, passes each lead through ContactRecords, and adds the rows it keeps to the caller's
 * list. The row columns line up by position with the fields declared in CreateDatasourceFields.
 */
using System;
using System.Net;
using System.IO;
using BravaLor.Datasource2;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PelsaRio
{
    /// <summary>
    /// Filled by InitializeDatasource from the settings JSON: accountID and secretKey go into the
    /// API query string, and url is the base of each row's popup link.
    /// </summary>
    public class TSharpspringDatasourceSettings
    {
        public string accountID {get;set;}
        public string secretKey {get;set;}
        public string url {get;set;}
    }

    public class TDatasourceSharpspring : TDatasourceBase
    {
        private const string API_URL = "https://api.sharpspring.com/pubapi/v1.2/?";

        /// <summary>
        /// Both stay empty until InitializeDatasource runs, so the request methods need it to have
        /// been called first.
        /// </summary>
        private string ApiUrl  = "";
        private string DatabaseUrl = "";
        private int    countTotal = 0;
        /// <summary>
        /// Sent as the request id in each getLeads call; it holds 123 until GetTotal replaces it
        /// with a random value.
        /// </summary>
        private int    sessionId = 123;

        private TSharpspringDatasourceSettings mSettings;

        /// <summary>
        /// Contacts are the only record kind here, so this passes everything through and returns
        /// its result unchanged.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {

            bool datasourceHaveMoreRows = AddDatasourceRowsContacts(ref aIndex, aRequestSize, aTotal, aList);
            return datasourceHaveMoreRows;
        }

        protected bool AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            try
            {
                // If aTotal is null, the lifted comparison is false, so only the aRequestSize test
                // can stop early.
                if ((aIndex >= aTotal) || (aIndex >= aRequestSize))
                    return false;

                try
                {
                    // Create a request using a URL that can receive a post.
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ApiUrl);

                    // Set the Method property of the request to POST.
                    request.ContentType = "application/json";
                    request.Method = "POST";

                    // Create POST data.
                    string postData = "{\"method\":\"getLeads\",\"id\":"+sessionId.ToString()+",\"params\":{\"where\":null,\"fields\":[\"id\",\"companyName\",\"firstName\",\"lastName\",\"phoneNumber\",\"officePhoneNumber\",\"phoneNumberExtension\",\"mobilePhoneNumber\"]}}";

                    // Get the request stream.
                    using (Stream dataStream = request.GetRequestStream())
                    {
                        using (StreamWriter writer = new StreamWriter(dataStream))
                        {
                            writer.Write(postData);
                        }
                    }

                    // Get the response.
                    WebResponse response = request.GetResponse();

                    Stream stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream);
                    string strjson = reader.ReadToEnd();

                    JObject o = JObject.Parse(strjson);
                    // A response without "result" or "lead" throws here and ends in the inner
                    // catch.
                    foreach(JToken token in o["result"]["lead"])
                    {
                        var p = (JObject)token;
                        string leadId = (String)p["id"];
                        string companyName = (String)p["companyName"];
                        string firstName = (String)p["firstName"];
                        string lastName = (String)p["lastName"];

                        string phoneNumber = (String)p["phoneNumber"];
                        string officePhoneNumber = (String)p["officePhoneNumber"];
                        string mobilePhoneNumber = (String)p["mobilePhoneNumber"];

                        string[] row = ContactRecords(leadId, companyName, firstName, lastName, phoneNumber, officePhoneNumber, mobilePhoneNumber);

                        countTotal++;
                        // aIndex counts leads read, as aTotal does, so the next call stops at the
                        // aIndex check instead of reading the leads again.
                        aIndex++;
                        if (row != null)
                        {
                            aList.Add(row);
                            // The list size is checked only after a kept row is added, so leads
                            // that ContactRecords skips still advance aIndex but never fill the
                            // list.
                            if (aList.Count >= aRequestSize)
                                break;
                        }
                    }
                }
                catch (Exception e2)
                {
                    // A network, HTTP or JSON failure logs both the message and the stack trace,
                    // marks the datasource as Failed and returns false so no more rows are asked
                    // for.
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception while getting records: {e2.Message}");
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Stacktrace: {e2.StackTrace}");
                    Failed = true;
                    return false;
                }
                // True is returned after any request that succeeds, even if the loop added fewer
                // rows than aRequestSize.
                return true;
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "Exception in AddDatasourceRowsContacts: e=" + e.Message);
                Failed = true;
                return false;
            }
        }

        /// <summary>
        /// Builds one row, or returns null when the lead has no id or none of its three phone
        /// numbers; any exception is logged and also yields null.
        /// </summary>
        protected string[] ContactRecords(string aId, string aCompanyname, string aFirstname, string aLastname, string aPhone, string aOfficephone, string aMobilephone)
        {
            // database url + id as popupurl
            try
            {
                string id   = (String)aId;
                string phone = (String)aPhone;
                string mobilePhone = (String)aMobilephone;
                string officePhone = (String)aOfficephone;

                if (id == null || (phone == null && mobilePhone == null && officePhone == null))
                {
                    // missing required field - skip this record
                    return null;
                }

                // Row layout by index is 0 display name, 1 main phone, 2 mobile phone, 3 office
                // phone, 4 popup link, matching the field order in CreateDatasourceFields.
                string[] recordValues = new string[5];

                // Set display name to lastname and firstname
                if((aLastname ?? "") != "" )
                {
                    string displayName = aLastname.ToString();
                    // With first "Ann" and last "Lee" the name is "Ann Lee"; with only a last name
                    // it is "Lee"; with only "Ann" it is "Ann"; with neither it is "".
                    if ((aFirstname ?? "") != "")
                        displayName = aFirstname.ToString() + " " + displayName;

                    recordValues[0] = displayName;
                }
                else 
                {
                    if ((aFirstname ?? "") != "")
                    {
                        recordValues[0] = aFirstname.ToString();
                    }
                    else
                    {
                        recordValues[0] = "";
                    }
                }
                
                // Missing phone numbers become "", so every column of a kept row is a string and
                // not null.
                if(phone == null )
                {
                    recordValues[1] = "";
                }
                else 
                {
                    recordValues[1] = (String)phone;
                }

                if (mobilePhone == null)
                {
                    recordValues[2] = "";
                }
                else
                {
                    recordValues[2] = (String)mobilePhone;
                }

                if (officePhone == null)
                {
                    recordValues[3] = "";
                }
                else
                {
                    recordValues[3] = (String)officePhone;
                }
                // DatabaseUrl always ends in "/", so a base of "crm" and id "42" give
                // "crm/lead/42".
                recordValues[4] = DatabaseUrl + "lead/" + id;
                return recordValues;
            }
            catch(Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Fields are added in row-column order, so the fourth field, "Home PhoneNumber", receives
        /// the office phone number from index 3.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String });
            AddDatasourceField(new TDatasourceField { Identifier = "Main PhoneNumber", FieldLabel = "Main PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "Mobile PhoneNumber", FieldLabel = "Mobile PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "Home PhoneNumber", FieldLabel = "Home PhoneNumber", FieldType = TDatasourceFieldTypeEnum.PhoneNumber });
            AddDatasourceField(new TDatasourceField { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri});
        }


        /// <summary>
        /// The base class runs first, then the settings are parsed; JSON that deserializes to null
        /// raises ArgumentException.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            mSettings = JsonConvert.DeserializeObject<TSharpspringDatasourceSettings>(aJsonDatasourceSettings);
            if (mSettings == null)
                throw new ArgumentException("Invalid Sharpspring settings.");

            // The credentials travel as query parameters on every request, not in the POST body.
            ApiUrl = API_URL + "accountID=" + mSettings.accountID + "&secretKey=" + mSettings.secretKey;

            // url must be set and non-empty, since its last character is taken with Substring;
            // "crm" becomes "crm/" and "crm/" stays as it is.
            string lastCharacter = mSettings.url.Substring(mSettings.url.Length - 1);
            if (lastCharacter == "/")
            {
                DatabaseUrl = mSettings.url;
            }
            else
            {
                DatabaseUrl = mSettings.url + "/";
            }
        }
        /// <summary>
        /// Has no try block, so network or JSON errors propagate to the caller instead of setting
        /// Failed.
        /// </summary>
        protected override int? GetTotal()
        {
            int? totalCount = 0;
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so the id falls between 10000 and 99998; the
            // later row requests reuse it.
            sessionId = rnd.Next(10000,99999);

            // Create a request using a URL that can receive a post.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ApiUrl);

            // Set the Method property of the request to POST.
            request.ContentType = "application/json";
            request.Method = "POST";

            // Create POST data.
            string postData = "{\"method\":\"getLeads\",\"id\":"+sessionId.ToString()+",\"params\":{\"where\":null,\"fields\":\"id\"}}";

            // Get the request stream.
            using (Stream dataStream = request.GetRequestStream())
            {
                using (StreamWriter writer = new StreamWriter(dataStream))
                {
                    writer.Write(postData);
                }
            }
            // Get the response.
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string strjson = reader.ReadToEnd();
            
            JObject o = JObject.Parse(strjson);
            // The total is the length of the returned lead array, counted before ContactRecords
            // drops leads without an id or phone, so it can be larger than the number of rows
            // added.
            JArray a = (JArray)o["result"]["lead"];
            totalCount = ((JContainer)a).Count;
            return totalCount;
        }
    }
}
