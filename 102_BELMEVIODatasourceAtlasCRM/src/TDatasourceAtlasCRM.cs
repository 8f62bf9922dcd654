/*
 * Reads CRM contacts and companies from a web API and serves them as a datasource. Initialization
 * fetches one sample page of each type, which sets the column list and the totals; the first row
 * request then fetches the rest, starting after the sample. Records move from JSON into lists of
 * key/value pairs, then into a DataTable whose columns follow the header list, and finally into
 * string arrays with a popup URI in front. The datasource fields use the same order, PopUpUri
 * first and then one field per header, and columns are typed as phone numbers by testing the
 * sampled values. A failed HTTP request returns a null response, which the fetch loop retries
 * before giving up on a batch or throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Net;
using System.IO;

namespace BELMEVIODatasourceAtlasCRM
{
    /// <summary>
    /// Deserialized from the datasource JSON; Url may lack a scheme or end in a slash, and
    /// InitializeDatasource normalizes both.
    /// </summary>
    public class TAtlasCRMDatasourceSettings
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class TDatasourceAtlasCRM : TDatasourceBase
    {
        private TAtlasCRMDatasourceSettings _settings;
        /// <summary>
        /// Column names in first-seen order: id, type, then each field name from the sample pages,
        /// contacts before companies. The table columns and the datasource fields both follow this
        /// order.
        /// </summary>
        private List<string> _headerList = new List<string>();
        /// <summary>
        /// Base address with a scheme and no trailing slash, put in front of every API and popup
        /// URL.
        /// </summary>
        private string _url;
        /// <summary>
        /// Records fetched but not yet copied into the table; SortAndPutContactInfoInTable empties
        /// it after each transfer.
        /// </summary>
        private List<List<KeyValuePair<string, string>>> _allContactsInfoList = new List<List<KeyValuePair<string, string>>>();
        private DataTable _contactInfoDataTable = new DataTable();
        /// <summary>
        /// Totals reported by the API on the sample page of each type, compared against
        /// _contactCount and _companyCount (every item received) to decide whether more must be
        /// fetched.
        /// </summary>
        private int _totalContactCount = 0;
        private int _totalCompanyCount = 0;
        private int _contactCount = 0;
        private int _companyCount = 0;
        /// <summary>
        /// Serves as the sample page size, as the start offset for the remaining fetch, and as the
        /// check-line count passed to the phone test.
        /// </summary>
        private int _sampleSize = 50;
        /// <summary>
        /// Set when a batch is given up after three failed requests; giving up again while it is
        /// still set throws, and any item read successfully clears it.
        /// </summary>
        private bool _skippedBatch = false;
        /// <summary>
        /// Limits the remaining fetch to one run, on the first row request that gets past the index
        /// check.
        /// </summary>
        private bool _remainingFetched = false;

        /// <summary>
        /// Returns false once aIndex is past the last row, so with an empty sample table the rest
        /// is never fetched. Example: the sample gives 50 of 180 contacts; the first call fetches
        /// from start 50 in pages of 100, appends those rows, then copies rows from aIndex until
        /// aList holds aRequestSize entries.
        /// </summary>
        protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
        {
            if (aIndex >= _contactInfoDataTable.Rows.Count)
            {
                return false;
            }

            // Exceptions thrown while fetching here are outside the try below, so they leave this
            // method instead of setting Failed.
            if (!_remainingFetched && _contactCount < _totalContactCount)
            {
                GetContactData(100, "contact", _sampleSize);
                SortAndPutContactInfoInTable(false);
            }

            if (!_remainingFetched && _companyCount < _totalCompanyCount)
            {
                GetContactData(100, "company", _sampleSize);
                SortAndPutContactInfoInTable(false);
            }
            _remainingFetched = true;

            try
            {
                for (int i = aIndex; i < _contactInfoDataTable.Rows.Count; i++)
                {
                    // aIndex advances for every row visited, skipped ones included, so the next
                    // call resumes after the last row examined.
                    aIndex += 1;
                    DataRow data = _contactInfoDataTable.Rows[i];

                    // Rows without an id are skipped; a record whose processing fails comes back
                    // as null and is skipped as well.
                    if (string.IsNullOrEmpty(data["id"].ToString()))
                    {
                        continue;
                    }

                    string[] contact = ProcessContactRecords(data);

                    if (contact != null)
                    {
                        aList.Add(contact);
                        if (aList.Count >= aRequestSize)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any exception while copying rows marks the whole datasource as failed.
                Failed = true;
                return false;
            }

            return true;
        }

        protected string[] ProcessContactRecords(DataRow contact)
        {
            try
            {
                int columns = _contactInfoDataTable.Columns.Count + 1; // +1 because we're adding the uri for the popup first.
                string[] contactInfo = new string[columns];

                var type = contact["type"] == null ? null : contact["type"].ToString();
                var id = contact["id"] == null ? null : contact["id"].ToString();
                // Built from the row's type and id, e.g. type contact and id 42 give _url +
                // "/secure/atlascrm/workspace/CRM/contact/42/information".
                contactInfo[0] = _url + "/secure/atlascrm/workspace/CRM/" + type + "/" + id + "/information";

                // Slot n holds table column n-1, which lines up with the field identifiers
                // assigned in CreateDatasourceFields.
                for (int i = 1; i < columns; i++)
                {
                    contactInfo[i] = contact[i - 1].ToString();
                }

                return contactInfo;
            }
            catch (Exception e)
            {
                // The error is logged and null returned, which AddDatasourceRows treats as a row
                // to skip.
                FireLogEvent(TDatasourceLogLevelEnum.Error, e.Message);
            }

            return null;
        }

        /// <summary>
        /// UTF-8 bytes turned into Base64, used for the Basic Authorization header.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Tests every row currently in the table; aCheckLinesCount appears only in the error log.
        /// Empty cells are ignored, and the column counts as phone numbers when at least 10% of the
        /// non-empty cells pass IsPhoneNumber. Example: 3 matches in 25 non-empty cells gives
        /// round(300/25) = 12%, so true.
        /// </summary>
        protected bool ColumnContainsPhoneNumbers(String aColumn, int aCheckLinesCount)
        {
            try
            {
                int validphonenumers = 0, validtestlines = 0;
                foreach (DataRow row in _contactInfoDataTable.Rows)
                {
                    if (!string.IsNullOrEmpty(row[aColumn].ToString()))
                    {
                        validtestlines++;
                        if (IsPhoneNumber(row[aColumn].ToString()))
                        {
                            validphonenumers++;
                        }
                    }
                }

                int percentage = (int)Math.Round((double)(100 * validphonenumers) / validtestlines);
                FireLogEvent(TDatasourceLogLevelEnum.Debug, String.Format("Column {0}: phonenumbers={1}, lines={2} is {3}%, minimum {4}% .", aColumn, validphonenumers, validtestlines, percentage, 10));
                return (percentage >= 10);
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("Exception in ColumnContainsPhoneNumbers() Column=\"{0}\", CheckLines={1}, message=\"{2}\"", aColumn, aCheckLinesCount, e.Message));
            }
            // After an exception is logged, the column is treated as plain text.
            return false;
        }

        /// <summary>
        /// PopUpUri is added first under its own name; the header fields get their positions as
        /// identifiers, "0", "1", and so on.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            int i = 0;
            AddDatasourceField(new TDatasourceField()
            {
                Identifier = "PopUpUri",
                FieldLabel = "PopUpUri",
                FieldType = TDatasourceFieldTypeEnum.Uri
            });

            foreach (string header in _headerList)
            {
                var field = new TDatasourceField();

                field.Identifier = i.ToString();

                if (header == "id" || header == "type")
                {
                    field.FieldLabel = header;
                    field.FieldType = TDatasourceFieldTypeEnum.String;
                }
                else
                {
                    // Headers other than id and type get numbered labels, e.g. position 4 becomes
                    // "Column004"; the phone test still looks the column up by its real header
                    // name.
                    field.FieldLabel = "Column" + i.ToString("D3");
                    if (ColumnContainsPhoneNumbers(header, _sampleSize))
                    {
                        field.FieldType = TDatasourceFieldTypeEnum.PhoneNumber;
                    }
                    else
                    {
                        field.FieldType = TDatasourceFieldTypeEnum.String;
                    }
                }

                this.AddDatasourceField(field);
                i++;
            }
        }

        /// <summary>
        /// With aStart 0 only one page is read: isReady is set after the first response, the type's
        /// total is stored, and new field names are added to _headerList. With any other start,
        /// pages are followed through the returned next value until it is empty, and headers are
        /// not extended.
        /// </summary>
        protected void GetContactData(int aLimit, string aType, int aStart)
        {
            var isReady = false;
            int failedAttempts = 1;
            string next = "";

            do
            {
                string url;
                if (string.IsNullOrEmpty(next))
                {
                    var args = "?limit=" + aLimit.ToString() + "&type=" + aType + "&start=" + aStart.ToString();
                    url = _url + "/plugins/servlet/atlascrm/api/1.0/workspaces/CRM/entities" + args;
                }
                else
                {
                    // The next value from the response is appended directly to _url.
                    url = _url + next;
                }
                using (var response = GetWebResponse(url))
                {
                    if (response != null)
                    {
                        using (Stream contactInfoResponse = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(contactInfoResponse))
                            {
                                JObject contactInfoJSaon = JObject.Parse(reader.ReadToEnd());
                                next = (string)contactInfoJSaon["next"];
                                if (string.IsNullOrEmpty(next))
                                {
                                    isReady = true;
                                }
                                if (aStart == 0)
                                {
                                    isReady = true;
                                    if (aType == "contact")
                                    {
                                        _totalContactCount = (int)contactInfoJSaon["total"];
                                    }
                                    else if (aType == "company")
                                    {
                                        _totalCompanyCount = (int)contactInfoJSaon["total"];
                                    }
                                }

                                foreach (JToken obj in contactInfoJSaon["items"])
                                {
                                    try
                                    {
                                        var contactInfoExtracted = new List<KeyValuePair<string, string>>();

                                        if (aType == "contact")
                                        {
                                            _contactCount++;
                                        }
                                        else if (aType == "company")
                                        {
                                            _companyCount++;
                                        }

                                        contactInfoExtracted.Add(new KeyValuePair<string, string>("id", (string)obj["id"]));
                                        contactInfoExtracted.Add(new KeyValuePair<string, string>("type", (string)obj["type"]));

                                        // id and type are seeded once, on the first item ever
                                        // read, so they stay the first two headers.
                                        if (_headerList.Count == 0)
                                        {
                                            _headerList.Add("id");
                                            _headerList.Add("type");
                                        }

                                        foreach (JToken fields in obj["fields"])
                                        {
                                            JProperty fieldsObject = fields.ToObject<JProperty>();
                                            contactInfoExtracted.Add(new KeyValuePair<string, string>(fieldsObject.Name.ToString(), fieldsObject.Value.ToString()));

                                            // Only sample pages add headers; fields first seen
                                            // later have no column and are dropped when rows are
                                            // built.
                                            if (aStart == 0)
                                            {
                                                var headerContainsKey = false;
                                                for (int i = 0; i < _headerList.Count; i++)
                                                {
                                                    if (_headerList[i] == fieldsObject.Name)
                                                    {
                                                        headerContainsKey = true;
                                                        break;
                                                    }
                                                }
                                                if (!headerContainsKey)
                                                {
                                                    _headerList.Add(fieldsObject.Name);
                                                }
                                            }
                                        }

                                        _allContactsInfoList.Add(contactInfoExtracted);
                                        if (_skippedBatch)
                                        {
                                            _skippedBatch = false;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        FireLogEvent(TDatasourceLogLevelEnum.Error, "Something went wrong while processing API data: " + e.Message);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null response is retried until three attempts in all; then the batch
                        // is given up with _skippedBatch set, unless a batch was already given up
                        // with no item read since, in which case it throws.
                        if (failedAttempts < 3 && !_skippedBatch)
                        {
                            failedAttempts++;
                            // Continue jumps to the loop condition, which is still false, so the
                            // same URL is requested again.
                            continue;
                        }
                        else
                        {
                            if (!_skippedBatch)
                            {
                                _skippedBatch = true;
                                // Leaving the loop keeps any pages already read in
                                // _allContactsInfoList.
                                break;
                            }
                            else
                            {
                                throw new Exception("Too many errors occurred while getting data.");
                            }
                        }
                    }
                }
            } while (isReady == false);
        }

        /// <summary>
        /// Sum of the totals from the sample pages; a type whose sample request failed contributes
        /// zero.
        /// </summary>
        protected override int? GetTotal()
        {
            return _totalCompanyCount + _totalContactCount;
        }

        /// <summary>
        /// After logging, returns null for other HTTP errors and for exceptions that are not
        /// WebException. 401, 403 and a WebException with no response throw instead, because an
        /// exception thrown inside a catch block is not caught by the later catch clause.
        /// </summary>
        protected WebResponse GetWebResponse(string aUrl)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(aUrl);
            // Basic auth: the Base64 of "username:password".
            request.Headers.Add("Authorization", "Basic " + Base64Encode(_settings.Username + ":" + _settings.Password));
            request.Accept = "application/json";
            WebResponse response = null;

            try
            {
                response = request.GetResponse();
            }
            catch (WebException e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Info, String.Format("WebException: {0}", e.Message));

                if (e.Response != null)
                {
                    HttpWebResponse httpResponse = e.Response as HttpWebResponse;
                    FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("Http Status Code: {0}", httpResponse.StatusCode));
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exception("Unauthorized. Please check your credentials.");
                    }
                    else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw new Exception("Forbidden. Please check if CAPTCHA is activated by logging out of Jira and then logging back in again.");
                    }
                }
                else
                {
                    throw new Exception("No response from url. Please check your settings.");
                }
            }
            catch (Exception e)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("Exception while getting record: {0}", e.Message));
                FireLogEvent(TDatasourceLogLevelEnum.Error, String.Format("Stacktrace: {0}", e.StackTrace));
            }

            return response;
        }

        /// <summary>
        /// Order matters: settings and _url must be set before the sample fetches, and both must
        /// finish before the table columns are built from _headerList.
        /// </summary>
        protected override void InitializeDatasource(String aJsonDatasourceSettings, Boolean aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            _settings = JsonConvert.DeserializeObject<TAtlasCRMDatasourceSettings>(aJsonDatasourceSettings);

            if (_settings == null)
            {
                throw new Exception("Invalid settings.");
            }

            if (_settings.Url.EndsWith("/"))
            {
                _settings.Url = _settings.Url.Remove(_settings.Url.Length - 1);
            }

            if (_settings.Url.StartsWith("http"))
            {
                _url = _settings.Url;
            }
            else
            {
                _url = "https://" + _settings.Url;
            }

            GetContactData(_sampleSize, "contact", 0);
            GetContactData(_sampleSize, "company", 0);
            SortAndPutContactInfoInTable(true);
        }

        /// <summary>
        /// With sampleData true, columns are first created from _headerList, which may happen only
        /// once; later calls reuse them. Each record fills cells by matching its keys to column
        /// names, keys with no column are dropped, and missing keys leave the cell empty.
        /// </summary>
        protected void SortAndPutContactInfoInTable(Boolean sampleData)
        {
            if (sampleData)
            {
                foreach (string header in _headerList)
                {
                    _contactInfoDataTable.Columns.Add(header);
                }
            }

            // Records are removed from a copy because removing from _allContactsInfoList while
            // enumerating it would throw; every record is removed, so the pending list ends empty
            // and no record is added twice.
            List <List<KeyValuePair<string, string>>> tempInfoList = new List<List<KeyValuePair<string, string>>>(_allContactsInfoList);
            foreach (List<KeyValuePair<string, string>> contactInfo in _allContactsInfoList)
            {
                string[] currentInfo = new string[_contactInfoDataTable.Columns.Count];

                foreach (KeyValuePair<string, string> obj in contactInfo)
                {
                    for (int i = 0; i < _contactInfoDataTable.Columns.Count; i++)
                    {
                        if (_contactInfoDataTable.Columns[i].ColumnName == obj.Key)
                        {
                            currentInfo[i] = obj.Value;
                            break;
                        }
                    }
                }
                _contactInfoDataTable.Rows.Add(currentInfo);
                tempInfoList.Remove(contactInfo);
            }

            _allContactsInfoList = tempInfoList;
        }
    }
}
