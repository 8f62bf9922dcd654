/*
 * Reads contact records from a QuickBase table through its XML HTTP API and passes them to the
 * TDatasourceBase framework as rows of strings. InitializeDatasource must run first: it parses and
 * checks the JSON settings, adds a scheme to the domain if needed and obtains the ticket that
 * later queries carry. CreateDatasourceFields builds the field list from the table's field
 * metadata and adds a PopUpUri field last. AddDatasourceRows then pages through records, keeps
 * those with a phone value and fills that last column with a link to the record. Every request
 * goes through QuickBaseGet, which turns the HTTP response into an XmlDocument or throws with the
 * reason.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using BravaLor.Datasource2;

namespace BELMEVIODatasourceQuickBase
{
    #region Settings
    /// <summary>
    /// Filled by Newtonsoft from the datasource JSON in InitializeDatasource, so property names
    /// must match the JSON keys; all five must be non-empty or initialization throws.
    /// </summary>
    public class TQuickBaseDatasourceSettings
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Apptoken { get; set; }
        public string Domain { get; set; }
        public string DatabaseId { get; set; }
    }
    #endregion


    /// <summary>
    /// Keeps per-connection state across the framework calls: the settings and ticket from
    /// initialization, and the record offset reached by paging.
    /// </summary>
    public class TDatasourceQuickBase : TDatasourceBase
    {
        #region Private variables
        private TQuickBaseDatasourceSettings mSettings;
        /// <summary>
        /// Set by GetTicket and sent as the ticket parameter on every table query; null until
        /// InitializeDatasource has run.
        /// </summary>
        private string mTicket = null;
        /// <summary>
        /// Count of raw records read so far, including those skipped for lacking a phone value; it
        /// is the skp- offset of the next query, so counting only added rows would re-read records.
        /// </summary>
        private int mContactsFound = 0;
        private bool mContactsDone = false;
        #endregion


        /// <summary>
        /// Appends rows to aList until it holds aRequestSize rows or a short page shows the table
        /// is exhausted. Each row has one string per datasource field in DatasourceFields order,
        /// with the record link in the last slot. Returns true when the loop stops because the list
        /// is full, and false after a short page or any error, which also sets Failed. A whole page
        /// is added at once, so aList can end up longer than aRequestSize.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            while ((aList.Count < aRequestSize) && (mContactsDone==false))
            {
                try
                {
                    int numRows = 5000;
                    // With no IntegrationGuid the page size follows aRequestSize instead of 5000,
                    // so the full-page check below compares against the requested page size.
                    if (string.IsNullOrEmpty(IntegrationGuid))
                    {
                        // full import
                        numRows = aRequestSize;
                    }
                    // Example: with mContactsFound 10000 and numRows 5000 the options read
                    // skp-10000.num-5000, asking for records 10001 to 15000.
                    string getRequest = mSettings.Domain + "/db/" + mSettings.DatabaseId + "?a=API_DoQuery&includeRids=1&ticket=" + mTicket + "&apptoken=" + mSettings.Apptoken + "&fmt=structured&options=skp-" + mContactsFound.ToString() + ".num-" + numRows.ToString();
                    XmlDocument xml1 = QuickBaseGet(getRequest);
                    int numRowsFound = 0;
                    // A response without a records node makes SelectSingleNode return null and
                    // throws here, which the catch below turns into a failed run.
                    foreach (XmlNode xmlRow in xml1.SelectSingleNode("qdbapi/table/records").ChildNodes)
                    {
                        numRowsFound++;
                        // The rid attribute exists because of includeRids=1; a record without it
                        // throws on the null attribute.
                        string rid = xmlRow.Attributes["rid"].Value;
                        Dictionary<string, string> currentCells = new Dictionary<string, string>();


                        foreach (XmlNode xmlCell in xmlRow.ChildNodes)
                        {
                            if (xmlCell.Name == "f")
                            {
                                string id = xmlCell.Attributes["id"].Value;
                                string innerText = xmlCell.InnerText;
                                // Keys are field ids, matching the Identifier values set in
                                // CreateDatasourceFields; a repeated id within one record makes
                                // Add throw and fails the run. Child nodes other than f are
                                // ignored.
                                currentCells.Add(xmlCell.Attributes["id"].Value, xmlCell.InnerText?? "");
                            }
                        }
                        // A record is kept only if a PhoneNumber field holds a non-empty value;
                        // the search stops at the first one found.
                        bool containsPhone = false;
                        foreach (TDatasourceField dsField in DatasourceFields)
                        {
                            if (dsField.FieldType == TDatasourceFieldTypeEnum.PhoneNumber)
                            {
                                string phoneNumber;
                                if (currentCells.TryGetValue(dsField.Identifier, out phoneNumber))
                                {
                                    if (string.IsNullOrEmpty(phoneNumber) == false)
                                    {
                                        containsPhone = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if ((string.IsNullOrEmpty(rid)==false) && (containsPhone))
                        {

                            List<string> rowContents = new List<string>();
                            // Stops one short of the last field because CreateDatasourceFields
                            // adds PopUpUri last and it is filled from the rid below; a field
                            // absent from the record gives an empty string so columns stay
                            // aligned.
                            for (int index = 0 ; index < DatasourceFields.Count - 1 ; index++)
                            {
                                string s;
                                if (currentCells.TryGetValue(DatasourceFields[index].Identifier, out s))
                                {
                                    rowContents.Add(s?? "");
                                }
                                else
                                {
                                    rowContents.Add("");
                                }
                            }
                            // The link is built from the domain, database id and rid, so it stays
                            // valid for the record regardless of paging.
                            rowContents.Add(mSettings.Domain + "/db/" + mSettings.DatabaseId + "?a=dr&rid=" + rid);
                            // Every value, the link included, is trimmed of surrounding
                            // whitespace.
                            aList.Add(rowContents.Select(d => d.Trim()).ToArray());
                        }
                    }
                    // A full page (the requested size, at most 5000) means more records may
                    // follow, so the offset advances and the loop asks for the next page while the
                    // list is still short of aRequestSize. A shorter page ends the run;
                    // mContactsDone is never set, so the loop ends through return or when the list
                    // is full.
                    if (numRowsFound >= Math.Min(numRows, 5000))
                    {
                        // Full import. They only returned the max 5000 per request. Fire the progress info manually (More are requested next run)
                        mContactsFound += numRowsFound;
                        // Progress reports raw records read, including skipped ones, not rows
                        // added to aList.
                        FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound, aTotal);
                        continue;
                    }
                    else
                    {
                        // Partial list (live indexing). Finished anyway.
                        mContactsFound += numRowsFound;
                        FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound, aTotal);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, whether network, XML or a missing attribute, ends the run here:
                    // it is logged, Failed is set and false returned, while rows already in aList
                    // stay.
                    FireLogEvent(TDatasourceLogLevelEnum.Error, "QuickBase AddDatasourceRows() error: " + ex.Message);
                    Failed = true;
                    return false;
                }
            }
            return (mContactsDone == false);
        }


        /// <summary>
        /// Asks for a single record (num-1) in structured format, whose response includes the
        /// table's fields node. Each field with an id and a label becomes a datasource field: type
        /// phone maps to PhoneNumber, email to Email, any other type to String. Throws if no phone
        /// field was added, since AddDatasourceRows keeps only records with a phone value.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            string fieldsGetRequest = mSettings.Domain + "/db/" + mSettings.DatabaseId + "?a=API_DoQuery&includeRids=1&ticket=" + mTicket + "&apptoken=" + mSettings.Apptoken + "&fmt=structured&options=skp-0.num-1";
            try
            {
                XmlDocument xml1 = QuickBaseGet(fieldsGetRequest);
                XmlNode fieldsNode = xml1.SelectSingleNode("qdbapi/table/fields");
                if (fieldsNode != null)
                {
                    bool isContactFieldFound = false;
                    foreach (XmlNode xmlField in fieldsNode.ChildNodes)
                    {
                        string identifier = xmlField.Attributes["id"].Value;
                        // A field node without a label child throws here and fails the whole field
                        // list.
                        string label = xmlField.SelectSingleNode("label").InnerText;
                        TDatasourceFieldTypeEnum fieldType = TDatasourceFieldTypeEnum.String;
                        switch (xmlField.Attributes["field_type"].Value)
                        {
                            case "phone":
                                fieldType = TDatasourceFieldTypeEnum.PhoneNumber;
                                break;
                            case "email":
                                fieldType = TDatasourceFieldTypeEnum.Email;
                                break;
                        }
                        if ((!string.IsNullOrEmpty(identifier)) && (!string.IsNullOrEmpty(label)))
                        {
                            AddDatasourceField(new TDatasourceField()
                            {
                                Identifier = identifier,
                                FieldLabel = label,
                                FieldType = fieldType,
                                Disabled = false
                            });
                            if (fieldType == TDatasourceFieldTypeEnum.PhoneNumber)
                            {
                                isContactFieldFound = true;
                            }
                        }
                    }
                    // Add popupuri field
                    AddDatasourceField(new TDatasourceField()
                    {
                        Identifier = "PopUpUri",
                        FieldLabel = "PopUpUri",
                        FieldType = TDatasourceFieldTypeEnum.Uri,
                        Disabled = false
                    });
                    // The check runs after PopUpUri is added; the exception is logged by the catch
                    // below and passed on to the caller.
                    if (isContactFieldFound == false)
                    {
                        throw new Exception("No phone number field found");
                    }
                }
                else
                {
                    // When the fields node is missing, QuickBase's errtext replaces both messages
                    // if present; otherwise the logged text carries the full XML. The outer catch
                    // then logs the friendly message a second time with its prefix.
                    string msgFriendly = "Missing table/fields node";
                    string msgTechnical = "Missing table/fields node. XML=" + xml1.OuterXml;
                    XmlNode eroNode = xml1.SelectSingleNode("qdbapi/errtext");
                    if (eroNode != null)
                    {
                        msgFriendly = eroNode.InnerText;
                        msgTechnical = eroNode.InnerText;
                    }
                    FireLogEvent(TDatasourceLogLevelEnum.Error, msgTechnical);
                    throw new Exception(msgFriendly);
                }
            }
            catch (Exception ex)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "QuickBase CreateDatasourceFields() error: " + ex.Message);
                // Rethrown so the caller sees that no field list could be built.
                throw;
            }
        }


        /// <summary>
        /// Logs in with the username and password and stores the returned ticket in mTicket;
        /// hours=2 requests a two-hour ticket. Credentials are escaped as URL data, so characters
        /// such as &amp; or + in a password do not break the query string. Throws when no ticket
        /// comes back, using QuickBase's errtext and errcode only when both are present.
        /// </summary>
        protected void GetTicket()
        {
            string getRequest = mSettings.Domain + "/db/main?a=API_Authenticate&username=" + Uri.EscapeDataString(mSettings.Username) + "&password=" + Uri.EscapeDataString(mSettings.Password) + "&hours=2";
            try
            {
                XmlDocument xml1 = QuickBaseGet(getRequest);
                XmlNode ticketNode = xml1.SelectSingleNode("qdbapi/ticket");
                if (ticketNode != null)
                {
                    mTicket = ticketNode.InnerText;
                    // The ticket node can come back empty on a failed login, so its presence alone
                    // does not mean success.
                    if (string.IsNullOrEmpty(mTicket))
                    {
                        XmlNode erroNode = xml1.SelectSingleNode("qdbapi/errtext");
                        XmlNode errcNode = xml1.SelectSingleNode("qdbapi/errcode");
                        if ((erroNode != null) && (errcNode != null))
                        {
                            string message = "Failed to authenticate. QuickBase error: " + erroNode.InnerText + " (" + errcNode.InnerText + ")";
                            throw new Exception(message);
                        }
                        throw new Exception("Invalid username, password or domain");
                    }
                }
                else
                {
                    throw new Exception("Invalid username, password or domain");
                }
            }
            catch (Exception ex)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "QuickBase GetTicket() error: " + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Returns null instead of throwing when the request fails or num_records is missing or not
        /// an integer, so paging can go on without a total.
        /// </summary>
        protected override int? GetTotal()
        {
            string getRequest = mSettings.Domain + "/db/" + mSettings.DatabaseId + "?a=API_GetNumRecords&ticket=" + mTicket + "&apptoken=" + mSettings.Apptoken;
            try
            {
                XmlDocument xml1 = QuickBaseGet(getRequest);
                return int.Parse(xml1.SelectSingleNode("qdbapi/num_records").InnerText);
            }
            catch (Exception ex)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, "QuickBase GetTotal() error: " + ex.Message);
                return null;
            }
        }
        protected string GetXmlNodeValue(XmlNode aNode, string aIdentifier, string aDefault)
        {
            // When QB returns an empty field value (for example a null cuid) it returns an empty node. Eg: <cuid></cuid>
            // .SelectSingleNode("cuid").InnerText returns the default string instead of null. We want the value to be empty
            // and not replaced by the default value.
            try
            {
                // An absent node makes InnerText throw a NullReferenceException, which yields
                // aDefault; a present but empty node gives an empty string, not aDefault.
                return aNode.SelectSingleNode(aIdentifier).InnerText ?? "";
            }
            catch
            {
                return aDefault;
            }
        }


        /// <summary>
        /// Must run before any other request, since it sets mSettings and the ticket. Each required
        /// setting that is null or empty throws an ArgumentException named after it, checked in the
        /// order shown.
        /// </summary>
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            mSettings = JsonConvert.DeserializeObject<TQuickBaseDatasourceSettings>(aJsonDatasourceSettings);
            if (string.IsNullOrEmpty(mSettings.Username))
            {
                throw new ArgumentException("Username");
            }
            if (string.IsNullOrEmpty(mSettings.Password))
            {
                throw new ArgumentException("Password");
            }
            if (string.IsNullOrEmpty(mSettings.Apptoken))
            {
                throw new ArgumentException("Apptoken");
            }
            if (string.IsNullOrEmpty(mSettings.Domain))
            {
                throw new ArgumentException("Domain");
            }
            if (string.IsNullOrEmpty(mSettings.DatabaseId))
            {
                throw new ArgumentException("DatabaseId");
            }
            if ((!mSettings.Domain.StartsWith("https://")) && (!mSettings.Domain.StartsWith("http://")))
            {
                mSettings.Domain = "https://" + mSettings.Domain;
            }
            // Authenticating here means the ticket is ready before CreateDatasourceFields,
            // GetTotal or AddDatasourceRows build their URLs.
            GetTicket();
        }


        /// <summary>
        /// Sends a GET to aUrl with a 60-second timeout and parses the whole body as XML. Errors
        /// reported inside the XML, such as errtext, are left to callers; only transport, HTTP
        /// status and parse problems throw here.
        /// </summary>
        protected XmlDocument QuickBaseGet(string aUrl)
        {
            HttpWebRequest http1 = (HttpWebRequest)HttpWebRequest.Create(aUrl);
            http1.ContentType = "application/xml";
            http1.Method = "GET";
            http1.Timeout = (60000); // 60 seconds
            try
            {
                using (HttpWebResponse http2 = (HttpWebResponse)http1.GetResponse())
                {
                    using (var streamReader = new StreamReader(http2.GetResponseStream()))
                    {
                        string xmlResponse = streamReader.ReadToEnd();
                        // An empty body throws; that exception and any XmlException from LoadXml
                        // are rewrapped by the last catch with a "Raised exception: " prefix.
                        if (xmlResponse != "")
                        {
                            var xml1 = new XmlDocument();
                            xml1.LoadXml(xmlResponse);
                            if (xml1 != null)
                            {
                                return xml1;
                            }
                            throw new Exception("Response did not contain valid xml. Response=" + xmlResponse);
                        }
                        throw new Exception("Empty response");
                    }
                }
            }
            catch (WebException ex)
            {
                // For HTTP error statuses the server's error body is read and put into the message
                // with the status code, so QuickBase's explanation reaches the log.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        string responseText = "";
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            responseText = ": " + streamReader.ReadToEnd();
                        }
                        throw new Exception("Raised webexception [" + response.StatusCode.ToString() + ":" + ex.Message + "] " + responseText);
                    }
                    else
                    {
                        throw new Exception("Raised webexception [" + response.StatusCode.ToString() + ":" + ex.Message + "]");
                    }
                }
                // Other web failures, such as timeouts, keep only the message. Exceptions thrown
                // from this catch go straight to the caller and are not rewrapped by the catch
                // below.
                throw new Exception("Raised webexception: " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Raised exception: " + ex.Message);
            }
        }

    }
}
