/*
 * Reads contacts from the Smokeball REST API and turns them into flat string rows, one per
 * distinct phone number, for the datasource framework. InitializeDatasource parses the settings,
 * picks the regional API host, normalizes the web host used for pop-up links and makes sure an API
 * key is present; GetTokens exchanges the refresh token through the CRM backend for an access
 * token and API key. AddDatasourceRows calls AddDatasourceRowsContacts repeatedly; each call
 * fetches one 500-contact page and advances the shared offset, or sets the done flag. A 401
 * triggers one token refresh, and a 429 waits and retries. The column order of every row must
 * match the field order in CreateDatasourceFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using BravaLor.Datasource2;
using Newtonsoft.Json;

namespace BELMEVIODatasourceSmokeball
{
  /// <summary>
  /// Deserialized from the datasource's JSON settings in InitializeDatasource. Region and HostUrl
  /// are required there, and RefreshToken is copied into mRefreshToken by GetTokens.
  /// </summary>
  public class SmokeballSettings
  {
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public string Region { get; set; }
    public string HostUrl { get; set; }
  }

  /// <summary>
  /// Extends the framework token response with ApiKey, so one token call returns both the bearer
  /// token and the value for the x-api-key header.
  /// </summary>
  public class SmokeballGetAccessTokenResponse : TCrmFrontendTokenResponse
  {
    public string ApiKey { get; set; }
  }

  /// <summary>
  /// Shape of the "api/smokeball/apikey" reply, used only when no API key came back with the
  /// tokens.
  /// </summary>
  public class SmokeballGetApiKeyResponse
  {
    public string ApiKey { get; set; }
  }

#region Contacts class definitions

  //Response root class          
  public class SmokeballGetContactsResposne
  {
    /// <summary>
    /// One page of contacts. A null or empty list is what tells AddDatasourceRowsContacts that
    /// paging is over.
    /// </summary>
    public List<SmokeballGetContactsResposneValue> value { get; set; }
  }

  /// <summary>
  /// A contact may carry a person, a company or both. Each part is turned into rows on its own,
  /// under the same id.
  /// </summary>
  public class SmokeballGetContactsResposneValue
  {
    public string id { get; set; }
    public SmokeballGetContactsResposneValuePerson person { get; set; }
    public SmokeballGetContactsResposneValueCompany company { get; set; }
  }

  public class SmokeballGetContactsResposneValuePerson
  {
    public string title { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public SmokeballGetContactsResposneValuePersonResidentialAddress residentialAddress { get; set; }
    public SmokeballGetContactsResposneValuePersonPhone phone { get; set; }
    public SmokeballGetContactsResposneValuePersonCell cell { get; set; }
    public string email { get; set; }
  }

  public class SmokeballGetContactsResposneValuePersonResidentialAddress
  {
    public string unitNumber { get; set; }
    public string addressLine1 { get; set; }
    public string addressLine2 { get; set; }
    public string city { get; set; }
    public string state { get; set; }
    public string zipCode { get; set; }
    public string country { get; set; }
  }

  public class SmokeballGetContactsResposneValuePersonPhone
  {
    public string number { get; set; }
  }

  public class SmokeballGetContactsResposneValuePersonCell
  {
    public string number { get; set; }
  }

  public class SmokeballGetContactsResposneValueCompany
  {
    public string name { get; set; }
    public SmokeballGetContactsResposneValueCompanyPhone phone { get; set; }
    public string email { get; set; }
    public SmokeballGetContactsResposneValueCompanyBusinessAddress businessAddress { get; set; }
  }

  public class SmokeballGetContactsResposneValueCompanyPhone
  {
    public string number { get; set; }
  }

  /// <summary>
  /// Unlike the person address, this one has street name and number fields. The row's Address
  /// column is built from streetName followed by streetNumber.
  /// </summary>
  public class SmokeballGetContactsResposneValueCompanyBusinessAddress
  {
    public string unitNumber { get; set; }
    public string streetNumber { get; set; }
    public string streetName { get; set; }
    public string city { get; set; }
    public string state { get; set; }
    public string zipCode { get; set; }
    public string country { get; set; }
  }
#endregion


  public class TDatasourceSmokeball : TDatasourceBaseOAuth
  {
    /// <summary>
    /// Paging and auth state shared across calls. The offset, found count and done flag carry
    /// progress between successive AddDatasourceRows calls on the same instance.
    /// </summary>
    private SmokeballSettings mSettings;
    /// <summary>
    /// Sent as the x-api-key header on every contacts request. It is filled by GetTokens or by the
    /// fallback fetch in InitializeDatasource.
    /// </summary>
    private string mApiKey = "";
    /// <summary>
    /// US host by default. MakeApiBaseUrls rewrites it for AU and UK.
    /// </summary>
    private string mApiBaseUrl = "https://api.smokeball.com";
    private DateTime mTokenExpiresAt = DateTime.UtcNow;
    private string mHostUrl = "";
    /// <summary>
    /// Counts contacts that produced rows, not rows. A person with two distinct numbers adds 1 here
    /// but two rows.
    /// </summary>
    private int mContactsFound = 0;
    private int mContactsOffset = 0;
    private bool mContactsDone = false;

    protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
    {
      try
      {
        // A single page can add up to several hundred rows, so aList may end up larger than
        // aRequestSize. The loop only stops before fetching another page.
        while (aList.Count < aRequestSize && !mContactsDone)
        {
          AddDatasourceRowsContacts(aList);
          FireProgressInfoEvent(TDatasourceStatusEnum.RetrievingData, mContactsFound, aTotal);
        }
      }
      catch (WebException ex)
      {
        // The two base helpers are checked first, so 401 and 403 get specific messages before the
        // generic one. A 401 reaches this point only after AddDatasourceRowsContacts has already
        // refreshed the token once.
        string src = "";
        if (HttpResponseUnauthorized(ex, ref src))
          LogErrorAndThrow("Error querying contacts: Smokeball returned 401-Unauthorized. Server response: " + src);
        if (HttpResponseForbidden(ex, ref src))
          LogErrorAndThrow("Error querying contacts: Smokeball returned 403-Forbidden. The provided API key is not valid - Server response: " + src);
        LogErrorAndThrow("Error querying contacts: " + ex.Message);
      }
      catch (Exception ex)
      {
        LogErrorAndThrow("Error querying contacts: " + ex.Message + ". " + (ex.InnerException != null ? ex.InnerException.Message : ""));
      }
      // The index reported back is the running contact count. The return value is true while
      // further pages may remain.
      aIndex = mContactsFound;
      return !mContactsDone;
    }

    protected void AddDatasourceRowsContacts(List<string[]> aList, int aRateLimitExceededCount = 0, bool aHasRetried = false)
    {
      //documentation: https://docs.smokeball.com/docs/rest-api/54047a6f36587-list-all-contacts
      var foundContacts = false;
      // Offset-based paging with a fixed page size of 500. mContactsOffset moves by the same 500
      // after each page that yields at least one contact with an id. The request times out after 5
      // seconds.
      var webRequest = (HttpWebRequest)WebRequest.Create(mApiBaseUrl + "/contacts?offset=" + mContactsOffset.ToString() + "&limit=500");
      webRequest.Headers.Add("Authorization", "Bearer " + mAccessToken);
      webRequest.Headers.Add("x-api-key", mApiKey);
      webRequest.Accept = "application/json";
      webRequest.Method = "GET";
      webRequest.Timeout = 5000;
      try
      {
        using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
        using (var webStream = webResponse.GetResponseStream())
        using (var reader = new StreamReader(webStream))
        {
          var s = reader.ReadToEnd();
          var resp = JsonConvert.DeserializeObject<SmokeballGetContactsResposne>(s);
          if (resp == null || resp.value == null || resp.value.Count <= 0)
          {
            mContactsDone = true;
            return;
          }

          foreach (var row in resp.value)
          {
            // Entries without an id are skipped and do not count toward foundContacts. A page made
            // entirely of such entries therefore ends paging.
            if (row == null || string.IsNullOrEmpty(row.id))
              continue;
            foundContacts = true;

            var contactId = row.id;

            if (row.person != null)
            {
              HashSet<string> phones = null;
              if (row.person.phone != null || row.person.cell != null)
              {
                if (!string.IsNullOrEmpty(row.person.phone?.number) || !string.IsNullOrEmpty(row.person.cell?.number))
                {
                  // The HashSet drops a cell number equal to the phone number. For example, phone
                  // "111" and cell "111" give one row, while "111" and "222" give two rows with
                  // identical other columns.
                  phones = new HashSet<string>();
                  if (!string.IsNullOrEmpty(row.person.phone?.number))
                    phones.Add(row.person.phone.number);
                  if (!string.IsNullOrEmpty(row.person.cell?.number))
                    phones.Add(row.person.cell.number);

                  if (phones.Count > 0)
                  {
                    mContactsFound++;
                    var contactType = "Contact";
                    // Empty parts leave inner spaces, and Trim only cuts the ends. Title null,
                    // first "Ann", last "Lee" gives "Ann Lee", but title "Mr", first null, last
                    // "Lee" gives "Mr  Lee".
                    var contactDisplayName = string.Format("{0} {1} {2}", row.person.title ?? "", row.person.firstName ?? "", row.person.lastName ?? "").Trim();
                    var contactAddr = "";
                    var contactCity = "";
                    var contactState = "";
                    var contactPostalCode = "";
                    var contactCountry = "";
                    if (row.person.residentialAddress != null)
                    {
                      contactAddr = ((row.person.residentialAddress.addressLine1 ?? "") + " " + (row.person.residentialAddress.addressLine2 ?? "")).Trim();
                      contactCity = row.person.residentialAddress.city ?? "";
                      contactState = row.person.residentialAddress.state ?? "";
                      contactPostalCode = row.person.residentialAddress.zipCode ?? "";
                      contactCountry = row.person.residentialAddress.country ?? "";
                    }
                    var contactEmail = row.person.email ?? "";
                    foreach (var contactPhone in phones)
                    {
                      var rowArray = new List<string>();
                      rowArray.Add(contactPhone);    // "Phone" value
                      rowArray.Add(contactType);
                      rowArray.Add(contactId);
                      rowArray.Add(contactDisplayName);
                      rowArray.Add(contactAddr);
                      rowArray.Add(contactCity);
                      rowArray.Add(contactState);
                      rowArray.Add(contactPostalCode);
                      rowArray.Add(contactCountry);
                      rowArray.Add(contactEmail);
                      rowArray.Add(mHostUrl + "/#/billing/view-contact/" + contactId + "/details");
                      // Each value is trimmed again before storing. The 11 entries follow the
                      // field order in CreateDatasourceFields: Phone, Type, ID, DisplayName,
                      // Address, City, State, PostalCode, Country, Email, PopUpUri.
                      aList.Add(rowArray.Select(d => d.Trim()).ToArray());
                    }
                  }
                }
              }
            }

            if (row.company != null)
            {
              // Companies yield at most one row, from phone.number. There is no cell field for
              // companies.
              if (row.company.phone != null && !string.IsNullOrEmpty(row.company.phone.number))
              {
                mContactsFound++;
                var contactPhone = row.company.phone.number;
                var contactType = "Company";
                var contactDisplayName = row.company.name ?? "";
                var contactAddr = "";
                var contactCity = "";
                var contactState = "";
                var contactPostalCode = "";
                var contactCountry = "";
                if (row.company.businessAddress != null)
                {
                  contactAddr = ((row.company.businessAddress.streetName ?? "") + " " + (row.company.businessAddress.streetNumber ?? "")).Trim();
                  contactCity = row.company.businessAddress.city ?? "";
                  contactState = row.company.businessAddress.state ?? "";
                  contactPostalCode = row.company.businessAddress.zipCode ?? "";
                  contactCountry = row.company.businessAddress.country ?? "";
                }
                var contactEmail = row.company.email ?? "";

                var rowArray = new List <string>();
                rowArray.Add(contactPhone);    // "Phone" field
                rowArray.Add(contactType);
                rowArray.Add(contactId);
                rowArray.Add(contactDisplayName);
                rowArray.Add(contactAddr);
                rowArray.Add(contactCity);
                rowArray.Add(contactState);
                rowArray.Add(contactPostalCode);
                rowArray.Add(contactCountry);
                rowArray.Add(contactEmail);
                rowArray.Add(mHostUrl + "#/billing/view-contact/" + contactId + "/details");
                aList.Add(rowArray.Select(d => d.Trim()).ToArray());
              }
            }
          }
          // Paging ends once a page holds no entry with an id, even if the page was not empty.
          if (foundContacts)
          {
            mContactsOffset += 500;
          }
          else
          {
            mContactsDone = true;
          }
        }
      }
      catch (WebException ex)
      {
        HttpWebResponse httpResponse;
        // Only HTTP error responses are handled here. Timeouts and connection failures are
        // rethrown to AddDatasourceRows.
        if (ex.Status == WebExceptionStatus.ProtocolError && (httpResponse = ex.Response as HttpWebResponse) != null)
        {
          if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && !aHasRetried)
          {
            // After refreshing, the same page is requested again with aHasRetried set, so a second
            // 401 is rethrown instead of looping.
            mAccessToken = GetTokens(mRefreshToken);
            AddDatasourceRowsContacts(aList, aRateLimitExceededCount, true); // retry
          }
          else if (httpResponse.StatusCode == (HttpStatusCode)429)  // 429 error
          {
            var retryAfter = httpResponse.Headers["Retry-After"];
            // The page number is offset divided by 500; for example, offset 1500 logs page 3.
            FireLogEvent(TDatasourceLogLevelEnum.Warning, "Rate limit error 429 at page " + (mContactsOffset/500).ToString() + ". Retry-After=" + retryAfter);
            if (aRateLimitExceededCount == 0 && !string.IsNullOrEmpty(retryAfter))
            {
              // Retry-After is read as whole seconds; for example, "3" sleeps 3000 ms. This wait
              // is used only on the first 429.
              System.Threading.Thread.Sleep(int.Parse(retryAfter) * 1000); // sleep for a while directed by the Retry-After header
              AddDatasourceRowsContacts(aList, aRateLimitExceededCount: 1); // then retry
            }
            else if (aRateLimitExceededCount < 2)
            {
              System.Threading.Thread.Sleep(60 * 1000); // sleep for one minute
              AddDatasourceRowsContacts(aList, aRateLimitExceededCount: 2); // then retry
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
        else
          throw;
      }
    }

    protected override void CreateDatasourceFields()
    {
      // Rows are positional, so reordering or adding fields here requires the same change to the
      // rowArray building in AddDatasourceRowsContacts.
      AddDatasourceField(new TDatasourceField { Identifier = "Phone", FieldLabel = "Phone", FieldType = TDatasourceFieldTypeEnum.PhoneNumber, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "Type", FieldLabel = "Type", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "ID", FieldLabel = "ID", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "DisplayName", FieldLabel = "DisplayName", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "Address", FieldLabel = "Address", FieldType = TDatasourceFieldTypeEnum.Address, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "City", FieldLabel = "City", FieldType = TDatasourceFieldTypeEnum.City, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "State", FieldLabel = "State", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "PostalCode", FieldLabel = "PostalCode", FieldType = TDatasourceFieldTypeEnum.String, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "Country", FieldLabel = "Country", FieldType = TDatasourceFieldTypeEnum.Country, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "Email", FieldLabel = "Email", FieldType = TDatasourceFieldTypeEnum.Email, Disabled = false });
      AddDatasourceField(new TDatasourceField { Identifier = "PopUpUri", FieldLabel = "PopUpUri", FieldType = TDatasourceFieldTypeEnum.Uri, Disabled = false });
    }

    protected override List<string> GetAlwaysEnabledFields()
    {
      // The fields that should always be enabled in clustering actions (ignoring the configuration in the PF)
      // Return null if all fields in the selected datasource fields view should be always be enabled.
      return new List<string> { "ID" };
    }

    protected override string GetTokens(string aRefreshToken)
    {
      SmokeballGetAccessTokenResponse response = null;
      try
      {
        // The token exchange goes through the CRM backend, not Smokeball directly. It sends the
        // configured region and the given refresh token.
        response = CrmPost<SmokeballGetAccessTokenResponse>("api/smokeball/tokens", new { Region = mSettings.Region, RefreshToken = aRefreshToken });
      }
      catch (DatasourceHttpException ex)
      {
        // The thrown message uses the response body when present, otherwise the response error
        // text.
        throw new Exception("Smokeball access token request failed: " + ex.ResponseCode + " - " + (!string.IsNullOrEmpty(ex.ResponseBody) ? ex.ResponseBody : ex.ResponseError));
      }

      if (response != null)
      {
        mAccessToken = response.AccessToken;
        mRefreshToken = mSettings.RefreshToken;
        mApiKey = response.ApiKey;
        // A missing expiry counts as 0 seconds, which puts the expiry at the current time.
        mTokenExpiresAt = DateTime.UtcNow.AddSeconds(response.AccessTokenExpiresIn ?? 0);
      }

      // If the response was null, the previous access token is returned unchanged.
      return mAccessToken;
    }

    protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
    {
      // Settings must parse to an object with Region and HostUrl. Either check failing throws
      // ArgumentException before any network call.
      mSettings = JsonConvert.DeserializeObject<SmokeballSettings>(aJsonDatasourceSettings);
      if (mSettings == null)
        throw new ArgumentException("Invalid Smokeball Datasource settings");
      if (string.IsNullOrEmpty(mSettings.Region))
        throw new ArgumentException("Missing setting: Region");
      // Must run after Region is validated, since it sets the region's host in the base URL.
      MakeApiBaseUrls();

      if (string.IsNullOrEmpty(mSettings.HostUrl))
        throw new ArgumentException("Missing setting: HostUrl");

      // prepare a good mHostUrl; like https://app.smokeball.com.au
      mHostUrl = mSettings.HostUrl.TrimEnd('/');
      string schemeAdd = mHostUrl.StartsWith("https://") || mHostUrl.StartsWith("http://") ? "" : mHostUrl.StartsWith("//") ? "https:" : "https://";
      mHostUrl = schemeAdd + mHostUrl;

      base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);

      // mApiKey may already be set by GetTokens. Only if it is still empty is the key fetched
      // separately, and an empty result is reported as an error.
      if (string.IsNullOrEmpty(mApiKey))
      {
        try
        {
          mApiKey = CrmGet<SmokeballGetApiKeyResponse>("api/smokeball/apikey")?.ApiKey;
        }
        catch (DatasourceHttpException ex)
        {
          LogErrorAndThrow("Failed to retrieve the Smokeball api key. Error=" + ex.ResponseError);
        }
        if (string.IsNullOrEmpty(mApiKey))
          LogErrorAndThrow("Failed to retrieve the Smokeball api key");
      }
    }

    protected override string DatasourceCaption()
    {
      return "Smokeball";
    }

    /// <summary>
    /// Gives the API host of the region: "AU" gives the base host plus ".au", "UK" the base host
    /// under ".co.uk". "US" and any unknown region keep the base host unchanged. Calling this twice
    /// would change the host twice.
    /// </summary>
    protected void MakeApiBaseUrls()
    {
      switch (mSettings.Region)
      {
        case "US": break;
        case "AU":
          mApiBaseUrl = mApiBaseUrl + ".au";
          break;
        case "UK":
          mApiBaseUrl = mApiBaseUrl.Replace(".com", ".co.uk");
          break;
        default: break;
      }
    }

    protected override object DatasourceGetInfo(string aInfo)
    {
      FireLogEvent(TDatasourceLogLevelEnum.Debug, "DatasourceGetInfo (Info=" + aInfo + ")");
      // Only "ActiveSettings" is recognized. It exposes the current access token, API host and
      // token expiry, and any other key returns null.
      if (aInfo == "ActiveSettings")
      {
        var res = new Dictionary<string, object>();
        res["AccessToken"] = mAccessToken;
        res["ApiBaseUrl"] = mApiBaseUrl;
        res["TokenExpiresAt"] = mTokenExpiresAt;
        return res;
      }
      else
        return null;
    }

  }
}
