/*
 * Reads telephony contact records from a paged web service and turns them into fixed-width string
 * rows for the datasource base class. InitializeDatasource parses the JSON settings and builds the
 * base URL. GetTotal calls Login to get an access token, resets the page counter i to 1, and reads
 * both the page count and the record count from the "laatste" link. AddDatasourceRows then fetches
 * pages in order. Because the token, totalpages and i are fields, each call continues where the
 * last one stopped, so GetTotal must run before rows are read. ContactRecords maps each record to
 * a row whose columns follow the field order declared in CreateDatasourceFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using BravaLor.Datasource2;

namespace JaltaVex
{
    /// <summary>
    /// Settings deserialized from the datasource JSON in InitializeDatasource; any property missing
    /// from the JSON stays null except DatasourceVersion, which defaults to an empty string.
    /// </summary>
    public class TFasterForwardElementsDatasourceSettings
    {
        public string UserName { get; set; }
        public string Secret { get; set; }
        /// <summary>
        /// Host name or full URL of the service; InitializeDatasource normalises it into _url and
        /// also trims one trailing slash from this property itself.
        /// </summary>
        public string DataBase { get; set; }
        /// <summary>
        /// Sent in the login body; InitializeDatasource replaces a null or empty value with "*".
        /// </summary>
        public string OrganisationNumber { get; set; }
        /// <summary>
        /// Only the value "2" selects 11-column rows that include the create link; any other value
        /// gives 10 columns.
        /// </summary>
        public string DatasourceVersion { get; set; } = "";
    }

    public class TDatasourceFasterForwardElements : TDatasourceBase
    {
        private TFasterForwardElementsDatasourceSettings mSettings = null;
        /// <summary>
        /// Filled by Login and appended as a query parameter to every page request, so requests
        /// made before Login carry an empty token.
        /// </summary>
        private string accesstoken = "";
        /// <summary>
        /// Last page number, read from the service in GetTotal, or 1 when that lookup fails.
        /// </summary>
        private int totalpages = 0;
        /// <summary>
        /// Page size sent as per_pagina, kept as a string because it is only ever concatenated into
        /// URLs.
        /// </summary>
        private string pagenumber = "1000";
        /// <summary>
        /// Current page number: GetTotal sets it to 1, and the paging loop moves it on by one after
        /// each page it finishes.
        /// </summary>
        private int i;
        private string _url = null;
        /// <summary>
        /// All rows come from the telephony endpoint, so this simply delegates to the contacts
        /// reader.
        /// </summary>
        protected override Boolean AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<String[]> aList)
        {

            var Cont = AddDatasourceRowsContacts(ref aIndex, aRequestSize, aTotal, aList);
            return Cont;
        }


        protected Boolean AddDatasourceRowsContacts(ref int aIndex, int aRequestSize, int? aTotal, List<String[]> aList)
        {

            try
            {
                // If aTotal is null, the lifted comparison is false and this check never stops the
                // read; only the page check below does.
                if (aIndex >= aTotal)
                {
                    return false;
                }
                // Once every page up to totalpages has been read, later calls add nothing and
                // report no more data.
                if (i > totalpages)
                {
                    return false;
                }
                try
                {
                    do
                    {
                        // For example, with i = 3 the query ends in pagina=3&per_pagina=1000.
                        string URI = _url + "/api/service/telefonie?access_token=" + accesstoken + "&pagina=" + i.ToString() + "&per_pagina=" + pagenumber;
                        using (WebClient client = new WebClient())
                        {
                            string json = client.DownloadString(URI);

                            JObject o2 = JObject.Parse(json);

                            // If the response has no "_embedded" object, indexing into null
                            // throws, and the inner catch marks the import as failed.
                            foreach (JObject o in o2["_embedded"]["telefonie"])
                            {
                                var Pers1 = (string)o["eerstePersoon"];
                                var tel1 = (string)o["eerstePersoonTelefoonAlgemeen"];
                                var mob1 = (string)o["eerstePersoonTelefoonMobiel"];
                                var Pers2 = (string)o["tweedePersoon"];
                                var tel2 = (string)o["tweedePersoonTelefoonAlgemeen"];
                                var mob2 = (string)o["tweedePersoonTelefoonMobiel"];
                                var Organisation = (string)o["organisatie"];
                                var tel3 = (string)o["organisatieTelefoonAlgemeen"];
                                var mob3 = (string)o["organisatieTelefoonMobiel"];
                                // The service returns relative links, so the base URL is prefixed
                                // to build absolute popup and create addresses.
                                var Popup = _url + (string)o["_links"]["dossierInElements"]["href"];
                                var Create = _url + (string)o["_links"]["registratieAanmakenInDossier"]["href"];

                                String[] row = ContactRecords(Pers1, tel1, mob1
                                                            , Pers2, tel2, mob2
                                                            , Organisation, tel3, mob3
                                                            , Popup, Create);

                                // Records without any phone number come back as null and are
                                // skipped without advancing aIndex.
                                if (row != null)
                                {
                                    aList.Add(row);
                                    aIndex++;
                                }
                            }
                        }
                        // The whole page is added and i moves on before the batch is found full,
                        // so the next call starts at the next page.
                        // i is a field, so the page position carries over between calls.
                        i = i + 1;
                        // The size check runs only per page, so a batch can overshoot: with
                        // aRequestSize 500 and 1000 rows on a page, all 1000 rows are added and
                        // the loop stops after that page.
                        if (aList.Count >= aRequestSize)
                        {
                            break;
                        }
                    } while (i <= totalpages);


                }
                catch (Exception aException)
                {
                    // Request, parse and JSON shape errors all end here; the message and stack
                    // trace are logged and the read stops as failed.
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception while getting records: {aException.Message}");
                    FireLogEvent(TDatasourceLogLevelEnum.Error, $"Stacktrace: {aException.StackTrace}");

                    Failed = true;
                    return false;
                }

                // True tells the caller more rows may follow; the next call returns false if i has
                // passed totalpages.
                return true;
            }
            catch (Exception e)
            {
                // Errors that reach the outer handler are logged only at Debug level, but they
                // still mark the datasource as failed.
                FireLogEvent(TDatasourceLogLevelEnum.Debug, "Exception in AddDatasourceRowsContacts: e=" + e.Message);
                Failed = true;
                return false;
            }
        }

        /// <summary>
        /// Builds one row from a telephony record, with columns in the same order as the fields
        /// declared in CreateDatasourceFields. Returns null when all six phone and mobile values
        /// are null or empty, so names and links alone never produce a row.
        /// </summary>
        protected string[] ContactRecords(string aContact1Name, string aPhoneNr1, string aMobiel1, string aContact2Name, string aPhoneNr2, string aMobiel2, string aOrgName, string aPhoneNr3, string aMobiel3, string aPopupUrl, string aCreateUrl)
        {
            if (string.IsNullOrEmpty(aPhoneNr1) && string.IsNullOrEmpty(aMobiel1)
                                    && string.IsNullOrEmpty(aPhoneNr2) && string.IsNullOrEmpty(aMobiel2)
                                    && string.IsNullOrEmpty(aPhoneNr3) && string.IsNullOrEmpty(aMobiel3))
            {
                return null;
            }
           

            // Example: DatasourceVersion "2" gives 11 slots and fills index 10 with the create
            // URL; "" gives 10 slots, and aCreateUrl is ignored.
            int rlength = mSettings.DatasourceVersion == "2" ? 11 : 10;
            String[] row = new String[rlength];

            // Null inputs become empty strings, so every slot in the returned row is non-null.
            row[0] = (aContact1Name == null) ? "" : aContact1Name;
            row[1] = (aPhoneNr1 == null) ? "" : aPhoneNr1;
            row[2] = (aMobiel1 == null) ? "" : aMobiel1;
           
            row[3] = (aContact2Name == null) ? "" : aContact2Name;
            row[4] = (aPhoneNr2 == null) ? "" : aPhoneNr2;
            row[5] = (aMobiel2 == null) ? "" : aMobiel2;

            row[6] = (aOrgName == null) ? "" : aOrgName;
            row[7] = (aPhoneNr3 == null) ? "" : aPhoneNr3;
            row[8] = (aMobiel3 == null) ? "" : aMobiel3;

            row[9] = (aPopupUrl == null) ? "" : aPopupUrl;
            if (rlength > 10)
            {
                row[10] = (aCreateUrl == null) ? "" : aCreateUrl;
            }
            return row;
        }


        /// <summary>
        /// Declares the columns in row-index order: three groups of name, phone and mobile, then
        /// the popup and create URIs at indexes 9 and 10.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Person1",
                FieldLabel = "Person1",
                FieldType = TDatasourceFieldTypeEnum.String,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PhoneNumber1",
                FieldLabel = "PhoneNumber1",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Mobiel1",
                FieldLabel = "Mobiel1",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Person2",
                FieldLabel = "Person2",
                FieldType = TDatasourceFieldTypeEnum.String,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PhoneNumber2",
                FieldLabel = "PhoneNumber2",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Mobiel2",
                FieldLabel = "Mobiel2",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Organisation",
                FieldLabel = "Organisation",
                FieldType = TDatasourceFieldTypeEnum.String,
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PhoneNumber3",
                FieldLabel = "PhoneNumber3",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "Mobiel3",
                FieldLabel = "Mobiel3",
                FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            });
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
            });

            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "CreateUri",
                FieldLabel = "CreateUri",
                FieldType = TDatasourceFieldTypeEnum.Uri,
            });
        }
        protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

            mSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<TFasterForwardElementsDatasourceSettings>(aJsonDatasourceSettings);
            if (mSettings == null) { throw new ArgumentException("Invalid settings."); }

            // Only one trailing slash is removed, so "acme/" becomes "acme" while "acme//" keeps
            // one slash.
            if (mSettings.DataBase.EndsWith("/"))// Deleting last /
            {
                mSettings.DataBase = mSettings.DataBase.Remove(mSettings.DataBase.Length - 1);
            }

            if (mSettings.DataBase.StartsWith("http"))
            {
                _url = mSettings.DataBase;
            }
            else
            {
                _url = ("https://" + mSettings.DataBase);
            }

            //Add domain if theres none
            if (!mSettings.DataBase.Contains("."))
            {
                _url += ".fasterforwardelements.nl";
            }

            if(string.IsNullOrEmpty(mSettings.OrganisationNumber))
            {
                mSettings.OrganisationNumber = "*";
            }
        }
        /// <summary>
        /// Also prepares paging state for the row reader: it logs in first, and any login exception
        /// propagates out of this method because Login is called outside the try blocks.
        /// </summary>
        protected override int? GetTotal()
        {
            Login();

            // Resets paging so a new count always restarts reading at page 1.
            i = 1;

            int total = 0;
            string URItotal = _url + "/api/service/telefonie?access_token=" + accesstoken + "&pagina=" + 1 + "&per_pagina=" + pagenumber;

            try
            {
                using (WebClient client = new WebClient())
                {
                    string json = client.DownloadString(URItotal);

                    JObject o = JObject.Parse(json);

                    var url = (string)o["_links"]["laatste"]["href"];

                    // Example: for a link ending "?pagina=7&per_pagina=1000", the start index is 8
                    // characters past "?pagina=", the length runs up to "&per_pagina", and the
                    // substring is "7".
                    var urlpart1 = url.LastIndexOf("?pagina=") + 8;
                    var urlpart2 = url.IndexOf("&per_pagina") - urlpart1;

                    var pagecount = url.Substring(urlpart1, urlpart2);

                    totalpages = Int32.Parse(pagecount);



                }
            }
            catch
            {
                // A missing link or unparsable number falls back to a single page, so reading
                // still tries page 1.
                totalpages = 1;
            }

            try
            {
                // Requesting one record per page makes the last page number equal to the record
                // count; for example, a last page of 2345 means 2345 records.
                string URItotal100 = _url + "/api/service/telefonie?access_token=" + accesstoken + "&pagina=" + 1 + "&per_pagina=" + 1;
                using (WebClient client = new WebClient())
                {
                    string json = client.DownloadString(URItotal100);

                    JObject o = JObject.Parse(json);

                    var url = (string)o["_links"]["laatste"]["href"];

                    var urlpart1 = url.LastIndexOf("?pagina=") + 8;
                    var urlpart2 = url.IndexOf("&per_pagina") - urlpart1;

                    var pagecount = url.Substring(urlpart1, urlpart2);

                    total = Int32.Parse(pagecount);


                }
                // Returns the count of all records, including ones ContactRecords will later skip
                // for having no numbers.
                return total;
            }
            catch (Exception e)
            { 
                FireLogEvent(TDatasourceLogLevelEnum.Error, $"Exception while getting total: {e.Message}");
                // A total that cannot be read fails the import instead of reading it as empty.
                Failed = true;
                return total;
            }

        }

        /// <summary>
        /// Posts a form-encoded organisation grant to the token endpoint and stores the returned
        /// access_token for later page requests.
        /// </summary>
        protected void Login()
        {

            try
            {
                // Collect stream for Authentication

                string x = "grant_type=organisation&organisation=" + mSettings.OrganisationNumber + "&webservice=service&scope=telefonie";
                WebRequest MyReq2 = WebRequest.Create(_url + "/oauth/access_token");
                MyReq2.Method = "POST";
                ASCIIEncoding myEncoder2 = new ASCIIEncoding();
                byte[] myData2 = myEncoder2.GetBytes(x);
                MyReq2.ContentType = "application/x-www-form-urlencoded";
                // The user name and secret are sent as custom request headers, not in the form
                // body.
                MyReq2.Headers.Add("PHP_AUTH_USER", mSettings.UserName);
                MyReq2.Headers.Add("PHP_AUTH_PW", mSettings.Secret);
                // The body must be written to the request stream before GetResponse, which sends
                // the request and waits for the reply.
                Stream MyReqStream2 = MyReq2.GetRequestStream();
                MyReqStream2.Write(myData2, 0, myData2.Length);
                HttpWebResponse MyResp = (HttpWebResponse)MyReq2.GetResponse();


                Stream Code = MyResp.GetResponseStream();
                StreamReader MyStreamRead0 = new StreamReader(Code);

                string ResCode = MyStreamRead0.ReadToEnd();

                JObject o2 = JObject.Parse(ResCode);
                // If the reply has no access_token, this stores null, and later URLs get an empty
                // token.
                accesstoken = (string)o2["access_token"];



            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Debug, "Exception during login: " + e.Message);
                // The error is rethrown as ArgumentException, so a failed login stops GetTotal
                // instead of yielding a zero total.
                throw new ArgumentException(e.Message);
            }
        }
    }
}
