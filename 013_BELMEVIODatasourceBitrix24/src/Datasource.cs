/*
 * Reads companies and then contacts from a Bitrix24 REST endpoint, one page per request, and turns
 * each record that has at least one phone number into one row per distinct number.
 * InitializeDatasource parses the JSON settings and normalises the domain before any request is
 * built from it. AddDatasourceRows fetches contacts only after the company pages are exhausted, so
 * the company ID-to-title map is complete before contacts look up their organisation. The start
 * offset, done flag and record count for each entity live in fields, so paging resumes across
 * calls. Each row is a string array in the column order that CreateDatasourceFields declares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BravaLor.Datasource2;

namespace BELMEVIODatasourceBitrix24
{
/// <summary>
/// Settings deserialized from the datasource JSON: Domain is the portal base URL, where the scheme
/// may be omitted and trailing slashes are dropped, and UrlToken is inserted after "/rest/1/" in
/// every request path.
/// </summary>
public class Bitrix24Setting
{
    public string Domain { get; set; }
    public string UrlToken { get; set; }
}

/// <summary>
/// Envelope of one crm.contact.list page: total is compared with the current start offset, and next
/// supplies the following offset; a missing next ends contact paging.
/// </summary>
public class Bitrix24GetResponseContact
{
    public List<Bitrix24GetResponseContactResult> result { get; set; }
    public int total { get; set; }
    public int? next { get; set; }
}

public class Bitrix24GetResponseContactResult
{
    public string ID { get; set; }
    public string NAME { get; set; }
    public string SECOND_NAME { get; set; }
    public string LAST_NAME { get; set; }
    public string ADDRESS { get; set; }
    public string ADDRESS_2 { get; set; }
    public string ADDRESS_CITY { get; set; }
    public string ADDRESS_COUNTRY { get; set; }
    /// <summary>
    /// Only VALUE is read from each entry; every phone can yield a row, but only the first email is
    /// used.
    /// </summary>
    public List<Bitrix24GetResponseResultContactResultEmail> EMAIL { get; set; }
    public List<Bitrix24GetResponseResultContactResultPhone> PHONE { get; set; }
    /// <summary>
    /// Looked up in mCompanyNames to fill a contact's Organization column.
    /// </summary>
    public string COMPANY_ID { get; set; }
}
public class Bitrix24GetResponseResultContactResultEmail
{
    public string VALUE { get; set; }
}
public class Bitrix24GetResponseResultContactResultPhone
{
    public string VALUE { get; set; }
}

/// <summary>
/// Envelope of one crm.company.list page, paged by the same total/next rule as contacts.
/// </summary>
public class Bitrix24GetResponseCompany
{
    public List<Bitrix24GetResponseCompanyResult> result { get; set; }
    public int total { get; set; }
    public int? next { get; set; }
}

public class Bitrix24GetResponseCompanyResult
{
    public string ID { get; set; }
    public string TITLE { get; set; }
    public string ADDRESS { get; set; }
    public string ADDRESS_2 { get; set; }
    public string ADDRESS_CITY { get; set; }
    public string ADDRESS_COUNTRY { get; set; }
    public List<Bitrix24GetResponseResultCompanyResultEmail> EMAIL { get; set; }
    public List<Bitrix24GetResponseResultCompanyResultPhone> PHONE { get; set; }
}
public class Bitrix24GetResponseResultCompanyResultEmail
{
    public string VALUE { get; set; }
}
public class Bitrix24GetResponseResultCompanyResultPhone
{
    public string VALUE { get; set; }
}

public class TDatasourceBitrix24 : TDatasourceBase
{
#region Local members

    private Bitrix24Setting mSetting;
    /// <summary>
    /// Normalised base URL with a scheme and no trailing slash; prefixes both the request URLs and
    /// the PopUpUri links.
    /// </summary>
    private string mDomain = "";

    /// <summary>
    /// Contact paging state: set when the last page has been read, number of contacts that produced
    /// rows, and the start offset of the next request.
    /// </summary>
    private bool mContactDone = false;
    private int mContactFound = 0;
    private int mContactStart = 0;

    /// <summary>
    /// Company paging state, kept in the same way as the contact fields above.
    /// </summary>
    private bool mCompanyDone = false;
    private int mCompanyFound = 0;
    private int mCompanyStart = 0;

    /// <summary>
    /// Company ID to title, filled while company pages are read and consulted by contacts; a
    /// repeated ID makes Add throw, the per-record catch logs it, and that company yields no rows.
    /// </summary>
    private Dictionary<string, string> mCompanyNames = new Dictionary<string, string>();

    #endregion

    #region Method overrides

    /// <summary>
    /// Each helper call appends a whole page, so aList can end up longer than aRequestSize; returns
    /// true while either entity still has pages, and sets aIndex to records found, not rows added.
    /// </summary>
    protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
    {

        try
        {
            // Companies come first: the contact loop below only runs once this loop ends with the
            // list not yet full, which can only happen after mCompanyDone.
            while (aList.Count < aRequestSize && !mCompanyDone)
            {
                AddDatasourceRowsCompanies(aList);
                FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mCompanyFound + mContactFound, aTotal);
            }
        }
        catch (WebException wex)
        {
            // 401 and 403 get their own logged message; the exceptions thrown in this block leave
            // the method directly, because the sibling catch below does not see them.
            if (wex.Status == WebExceptionStatus.ProtocolError)
            {
                var response = wex.Response as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var msg = "Error querying company: Bitrix returned 401-Unauthorized - Server response: " + wex.Message + ". " + (wex.InnerException != null ? wex.InnerException.Message : "");
                        FireLogEvent(TDatasourceLogLevelEnum.Error, msg);
                        throw new Exception(msg);
                    }
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        var msg = "Error querying company: Bitrix returned 403-Forbidden - Server response: " + wex.Message + ". " + (wex.InnerException != null ? wex.InnerException.Message : "");
                        FireLogEvent(TDatasourceLogLevelEnum.Error, msg);
                        throw new Exception(msg);
                    }
                }
            }
            // Any other web failure, such as a timeout or another HTTP status, propagates
            // unchanged and without a log entry.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures, such as unparseable JSON, are logged and rethrown with the inner
            // message appended to the text.
            var msg = "Error querying company: " + ex.Message + ". " + (ex.InnerException != null ? ex.InnerException.Message : "");
            FireLogEvent(TDatasourceLogLevelEnum.Error, msg);
            throw new Exception(msg);
        }

        try
        {
            // By now companies are done, so this fills the rest of the request with contact rows.
            while (aList.Count < aRequestSize && !mContactDone)
            {
                AddDatasourceRowsContacts(aList);
                FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactFound + mCompanyFound, aTotal);
            }
        }
        catch (Exception ex)
        {
            var msg = "Error querying contact: " + ex.Message + ". " + (ex.InnerException != null ? ex.InnerException.Message : "");
            FireLogEvent(TDatasourceLogLevelEnum.Error, msg);
            throw new Exception(msg);
        }

        // Example: one company with two phones plus one contact with one phone gives three rows
        // but aIndex 2.
        aIndex = mContactFound + mCompanyFound;
        // Stays true until both entities have set their done flag.
        return !mContactDone || !mCompanyDone;
    }

    /// <summary>
    /// Fetches the contact page at mContactStart, appends its rows to aList and then advances the
    /// offset or sets mContactDone; the request times out after 5000 ms.
    /// </summary>
    protected void AddDatasourceRowsContacts(List<string[]> aList)
    {
        // SELECT[] limits the returned fields to those read below; start= is the paging offset.
        var request = (HttpWebRequest)WebRequest.Create(mDomain + "/rest/1/" + mSetting.UrlToken + "/crm.contact.list.json?SELECT[]=ID&SELECT[]=NAME&SELECT[]=SECOND_NAME&SELECT[]=LAST_NAME&SELECT[]=ADDRESS&SELECT[]=ADDRESS_2&SELECT[]=ADDRESS_CITY&SELECT[]=ADDRESS_COUNTRY&SELECT[]=PHONE&SELECT[]=EMAIL&SELECT[]=COMPANY_ID&start=" + mContactStart.ToString());
        request.Accept = "application/json";
        request.Method = "GET";
        request.Timeout = 5000;
        using (var response = (HttpWebResponse)request.GetResponse())
        {
            using (var stream = response.GetResponseStream())
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    var jsonstr = reader.ReadToEnd();
                    var vals = Newtonsoft.Json.JsonConvert.DeserializeObject<Bitrix24GetResponseContact>(jsonstr);
                    if (vals != null)
                    {
                        if (vals.result != null)
                        {
                            foreach (var res in vals.result)
                            {
                                // Errors are caught per record, so one bad contact is logged and
                                // the rest of the page is still read.
                                try
                                {
                                    if (res != null)
                                    {
                                        if (res.PHONE != null)
                                        {
                                            // The set merges a number that appears twice on the
                                            // same contact, so it produces only one row.
                                            var phones = new HashSet<string>();
                                            foreach (var resphone in res.PHONE)
                                            {
                                                phones.Add(resphone.VALUE);
                                            }
                                            // Contacts without a phone or an ID add no rows and
                                            // are not counted.
                                            if (phones.Count > 0 && !string.IsNullOrEmpty(res.ID))
                                            {
                                                mContactFound++;

                                                // Null parts become empty, so NAME "Anna", no
                                                // SECOND_NAME and LAST_NAME "Berg" give "Anna
                                                // Berg", which Replace turns into "Anna Berg".
                                                var displayname = (res.NAME + " " + res.SECOND_NAME + " " + res.LAST_NAME).Replace("  ", " ").Trim();

                                                var organizationname = "";
                                                // Stays empty when the contact has no company or its
                                                // company was not in the pages already read.
                                                if (!string.IsNullOrEmpty(res.COMPANY_ID) && mCompanyNames.ContainsKey(res.COMPANY_ID))
                                                {
                                                    organizationname = mCompanyNames[res.COMPANY_ID] ?? "";
                                                }

                                                var email = "";
                                                if (res.EMAIL != null && res.EMAIL.Count > 0)
                                                {
                                                    email = res.EMAIL[0].VALUE ?? "";
                                                }

                                                // Null parts concatenate as empty; Trim removes the
                                                // joining space when only one part is present.
                                                var address = (res.ADDRESS + " " + res.ADDRESS_2).Trim();
                                                var city = res.ADDRESS_CITY ?? "";
                                                var country = res.ADDRESS_COUNTRY ?? "";
            
                                                // Every distinct number gets its own row carrying
                                                // the same name, organisation, email, address and
                                                // link.
                                                foreach (var phone in phones)
                                                {
                                                    var list = new List<string>();

                                                    // Columns follow CreateDatasourceFields: Phone,
                                                    // DisplayName, Organization, Email, Address, City,
                                                    // Country, PopUpUri, Type, ID.
                                                    list.Add(phone);

                                                    list.Add(displayname);
                                                    list.Add(organizationname);
                                                    list.Add(email);
                                                    list.Add(address);
                                                    list.Add(city);
                                                    list.Add(country);

                                                    list.Add(mDomain + "/crm/contact/details/" + res.ID + "/");

                                                    list.Add("Contact");
                                                    list.Add(res.ID);

                                                    // Every value is trimmed before the row is stored.
                                                    aList.Add(list.Select(d => d.Trim()).ToArray());
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Contact. " + ex.Message);
                                }
                            }
                        }
                    }

                    // Example: total 120 with next values 50 and 100 moves the offset 0 → 50 →
                    // 100; at 100, 120 − 100 = 20 is not above 50, so this page is the last.
                    if (vals.next.HasValue && vals.total - mContactStart > 50)
                    {
                        mContactStart = vals.next.GetValueOrDefault();
                    }
                    else
                    {
                        mContactDone = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Company version of the contact page reader, with the same request, timeout, per-record catch
    /// and paging rule.
    /// </summary>
    protected void AddDatasourceRowsCompanies(List<string[]> aList)
    {
        var request = (HttpWebRequest)WebRequest.Create(mDomain + "/rest/1/" + mSetting.UrlToken + "/crm.company.list.json?SELECT[]=ID&SELECT[]=TITLE&SELECT[]=ADDRESS&SELECT[]=ADDRESS_2&SELECT[]=ADDRESS_CITY&SELECT[]=ADDRESS_COUNTRY&SELECT[]=PHONE&SELECT[]=EMAIL&start=" + mCompanyStart.ToString());
        request.Accept = "application/json";
        request.Method = "GET";
        request.Timeout = 5000;
        using (var response = (HttpWebResponse)request.GetResponse())
        {
            using (var stream = response.GetResponseStream())
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    var jsonstr = reader.ReadToEnd();
                    var vals = Newtonsoft.Json.JsonConvert.DeserializeObject<Bitrix24GetResponseCompany>(jsonstr);
                    if (vals != null)
                    {
                        if (vals.result != null)
                        {
                            foreach (var res in vals.result)
                            {
                                try
                                {
                                    if (res != null)
                                    {
                                        if (!string.IsNullOrEmpty(res.ID))
                                        {
                                            var organizationname = res.TITLE ?? "";
                                            // The title is recorded before the phone check, so
                                            // contacts can resolve companies that themselves
                                            // produce no rows.
                                            mCompanyNames.Add(res.ID, organizationname);

                                            if (res.PHONE != null)
                                            {
                                                var phones = new HashSet<string>();
                                                foreach (var resphone in res.PHONE)
                                                {
                                                    phones.Add(resphone.VALUE);
                                                }

                                                // Only companies with at least one number add rows
                                                // and count towards mCompanyFound.
                                                if (phones.Count > 0)
                                                {
                                                    mCompanyFound++;

                                                    var displayname = "";

                                                    var email = "";
                                                    if (res.EMAIL != null && res.EMAIL.Count > 0)
                                                    {
                                                        email = res.EMAIL[0].VALUE ?? "";
                                                    }

                                                    var address = (res.ADDRESS + " " + res.ADDRESS_2).Trim();
                                                    var city = res.ADDRESS_CITY ?? "";
                                                    var country = res.ADDRESS_COUNTRY ?? "";
            
                                                    foreach (var phone in phones)
                                                    {
                                                        var list = new List<string>();

                                                        list.Add(phone);

                                                        // The company title goes into the DisplayName column
                                                        // and the Organization column stays empty, unlike
                                                        // contact rows.
                                                        list.Add(organizationname);
                                                        list.Add(displayname);
                                                        list.Add(email);
                                                        list.Add(address);
                                                        list.Add(city);
                                                        list.Add(country);

                                                        // Link to the company's details page in the portal,
                                                        // stored in the PopUpUri column.
                                                        list.Add(mDomain + "/crm/company/details/" + res.ID + "/");

                                                        list.Add("Company");
                                                        list.Add(res.ID);

                                                        aList.Add(list.Select(d => d.Trim()).ToArray());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    FireLogEvent(TDatasourceLogLevelEnum.Error, "Error reading Company. " + ex.Message);
                                }
                            }
                        }
                    }

                    // Same offset advance and stopping arithmetic as the contact pages.
                    if (vals.next.HasValue && vals.total - mCompanyStart > 50)
                    {
                        mCompanyStart = vals.next.GetValueOrDefault();
                    }
                    else
                    {
                        mCompanyDone = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Declares the ten fields in the same order as the values in every row array built above.
    /// </summary>
    protected override void CreateDatasourceFields()
    {
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "Phone",
            FieldLabel = "Phone",
            FieldType = TDatasourceFieldTypeEnum.PhoneNumber,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "DisplayName",
            FieldLabel = "DisplayName",
            FieldType = TDatasourceFieldTypeEnum.String,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "Organization",
            FieldLabel = "Organization",
            FieldType = TDatasourceFieldTypeEnum.Organization,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "Email",
            FieldLabel = "Email",
            FieldType = TDatasourceFieldTypeEnum.Email,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "Address",
            FieldLabel = "Address",
            FieldType = TDatasourceFieldTypeEnum.Address,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "City",
            FieldLabel = "City",
            FieldType = TDatasourceFieldTypeEnum.City,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "Country",
            FieldLabel = "Country",
            FieldType = TDatasourceFieldTypeEnum.Country,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "PopUpUri",
            FieldLabel = "PopUpUri",
            FieldType = TDatasourceFieldTypeEnum.Uri,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "Type",
            FieldLabel = "Type",
            FieldType = TDatasourceFieldTypeEnum.String,
            Disabled = false
        });
        this.AddDatasourceField(new TDatasourceField()
        {
            Identifier = "ID",
            FieldLabel = "ID",
            FieldType = TDatasourceFieldTypeEnum.String,
            Disabled = false
        });
    }

    /// <summary>
    /// Names the two columns that tell a row's entity kind and its CRM ID.
    /// </summary>
    protected override List<string> GetAlwaysEnabledFields()
    {
        return new List<string>()
        {
            "Type",
            "ID"
        };
    }

    /// <summary>
    /// Throws ArgumentException when the settings do not parse, Domain is missing or UrlToken is
    /// missing, so no request is sent with an incomplete URL.
    /// </summary>
    protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
    {
        base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

        mSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<Bitrix24Setting>(aJsonDatasourceSettings);

        if (mSetting == null)
        {
            throw new ArgumentException("Invalid Bitrix24 Datasource settings");
        }
        if (string.IsNullOrEmpty(mSetting.Domain))
        {
            throw new ArgumentException("Missing setting Domain");
        }
        // Trailing slashes are dropped so that appending "/rest/1/" or "/crm/..." does not give a
        // double slash.
        mDomain = mSetting.Domain.TrimEnd(new char[] {'/'});

        var protocol = (mDomain.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || mDomain.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) ? "" : (mDomain.StartsWith("//") ? "https:" : "https://");
        mDomain = protocol + mDomain;

        if (string.IsNullOrEmpty(mSetting.UrlToken))
        {
            throw new ArgumentException("Missing setting UrlToken");
        }
    }

    #endregion

}
}
