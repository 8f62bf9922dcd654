/*
 * Reads phone contact rows from a remote REST connector service and turns them into fixed-width
 * string rows for the datasource base class. InitializeDatasource parses the JSON settings, builds
 * the service and screen-pop base URLs, and looks up a connector id from the metainfo endpoint;
 * this must succeed before any page is requested. CreateDatasourceFields declares the columns,
 * AddDatasourceRows pulls one page per call, and CreatePhoneRecord filters and maps each row of
 * that page. The DatasourceVersion setting decides both the number of columns declared and the
 * number of relation pop-up URLs in each row, so the field list and the row layout change
 * together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BravaLor.Datasource2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace BELMEVIODatasourceAFAS
{
  /// <summary>
  /// Settings deserialized from the JSON passed to InitializeDatasource; either ParticipantNumber
  /// or both URLs must be set, TokenXml is required, and DatasourceVersion "2" or "3" adds relation
  /// columns while any other value gives the six base columns.
  /// </summary>
  public class TAFASDatasourceSettings
  {
    public string ParticipantNumber { get; set; }
    public string ProfitServicesUrl { get; set; }
    public string InSiteUrl { get; set; }
    public string TokenXml { get; set; }
    public string DatasourceVersion { get; set; }
  }


  public class TDatasourceAFAS : TDatasourceBase
  {
    /// <summary>
    /// Communication types that are recognised but are not phone numbers; rows with these are
    /// dropped without a warning. They are compared against the lowercased TypeComm, so entries
    /// stay lowercase.
    /// </summary>
    private readonly string[] cKnownTypeComms =
    {
      //Vestiging
      "www", "e-mail", "fax", //Contactpersoon
      "emailp", "facebook", "linkedin", "twitter"
    };

    /// <summary>
    /// Communication types that are kept as phone rows when IntegrationGuid is set; they are
    /// matched case-insensitively through the lowercased TypeComm.
    /// </summary>
    private readonly string[] cKnownTypeCommsPhone =
    {
      //Vestiging --> geen "Bel/fax"
      //Contactpersoon
      "tel", "mob", //Contactgegeven
      "telp", "mobp", "telnr."
    };

    private TAFASDatasourceSettings mSettings;
    /// <summary>
    /// Lowercased TypeComm values already warned about, so each unknown type is logged once per
    /// instance rather than once per row.
    /// </summary>
    private List<string> mUnknownTypeComms = new List<string>();

    /// <summary>
    /// Filled by InitializeDatasource; the service URL is the prefix for the metainfo and connector
    /// requests, and the screen-pop URL is the prefix for all pop-up links and always ends with a
    /// slash.
    /// </summary>
    private string mProfitServicesUrl;
    private string mScreenpopUrl;
    /// <summary>
    /// Id of the first connector listed by metainfo; every page request uses it.
    /// </summary>
    private string mConnectorId;

    /// <summary>
    /// Fetches one page with skip=aIndex and take=aRequestSize and appends each mapped row to
    /// aList. Returns true only when a full page came back, after advancing aIndex; for example,
    /// index 0 with size 100 and 100 rows gives index 100 and true, while 37 rows returns false as
    /// the last page.
    /// </summary>
    protected override bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList)
    {
      try
      {
        var lWebRequest = CreateAFASWebRequest(mProfitServicesUrl + $"connectors/{mConnectorId}?skip={aIndex}&take={aRequestSize}");
        var resp = (HttpWebResponse)lWebRequest.GetResponse();
        using (var reader = new StreamReader(resp.GetResponseStream()))
        {
          var text = reader.ReadToEnd();
          var x = JToken.Parse(text);
          var lArray = x["rows"];
          if (lArray != null && lArray.Type == JTokenType.Array)
          {
            var lRows = 0;
            foreach (var lAFASRow in lArray)
            {
              // Rows are counted before mapping, so dropped or failing rows still count toward the
              // full-page test and paging does not stop early because of filtered rows.
              lRows++;
              try
              {
                var lRow = CreatePhoneRecord(lAFASRow);
                if (lRow != null)
                  aList.Add(lRow);
              }
              catch
              {
              }
            }

            if (lRows < aRequestSize)
              return false; // geen rows meer

            aIndex = aIndex + aRequestSize;
            return true;
          }

          // A response without a rows array ends paging without marking failure.
          return false;
        }
      }
      catch (Exception e)
      {
        FireLogEvent(TDatasourceLogLevelEnum.Error, "AddDatasourceRows raised exception. E=" + e.Message);
        // Any transport or parse error marks the datasource as failed and stops paging.
        Failed = true;
        return false;
      }
    }


    /// <summary>
    /// Maps one connector row to a string array, or returns null for a row that should be skipped.
    /// The layout is ContactId, Name, number, TypeComm, TypeContaxct, pop-up URL, then the optional
    /// relation URLs. Any exception while reading the row also yields null.
    /// </summary>
    protected string[] CreatePhoneRecord(JToken aDataRow)
    {
      try
      {
        int lNumFields = 6;
        if (mSettings.DatasourceVersion == "3")
          lNumFields = 8;
        else if (mSettings.DatasourceVersion == "2")
          lNumFields = 7;
        else
          lNumFields = 6;

        // All slots start as empty strings, so missing fields never leave nulls and the empty
        // pop-up URL test below works.
        var lRow = new string[lNumFields];
        for (var x = 0; x < lNumFields; x++)
          lRow[x] = "";

        // Rows lacking Number or TypeComm fall through to the final null.
        if ((aDataRow["Number"] != null) && (aDataRow["TypeComm"] != null))
        {
          var lPhoneNumber = aDataRow["Number"].ToString();
          var lTypeComm = aDataRow["TypeComm"].ToString();
          var lTypeCommLower = lTypeComm.ToLower();

          // Als IntegrationGuid nog leeg is, doen we niet aan pre-filtering en vullen we het veld
          // precies als we het terugkrijgen (nog wel het lijntje afsnijden).
          if ((IntegrationGuid != "") && (lPhoneNumber == ""))
            return null;

          // Let op, we hebben mogelijk te maken met fax, email, twitter enz. en daar willen we niets mee.
          if ((IntegrationGuid != "") && Array.IndexOf(cKnownTypeCommsPhone, lTypeCommLower) == -1)
          {
            // Only types found in neither list count as unknown; known non-phone types are dropped
            // quietly.
            if (Array.IndexOf(cKnownTypeComms, lTypeCommLower) < 0)
              if (mUnknownTypeComms.IndexOf(lTypeCommLower) < 0)
              {
                mUnknownTypeComms.Add(lTypeCommLower);
                FireLogEvent(TDatasourceLogLevelEnum.Warning,
                  "Unable to synchronize some records. Unknown TypeComm: " + lTypeComm);
              }

            // When IntegrationGuid is set, a TypeComm outside the phone list never produces a row,
            // whether or not a warning was logged.
            return null;
          }

          //om screenpops te kunnen genereren:
          //contactpersoon-prs?CdId=ContactId
          //organisatie-beknopt-prs?BcId=ContactId

          //Mogelijk relatie pop-ups
          //verkooprelatie-prs?DbId=DbId 
          //inkooprelatie-prs?CrId=CrId

          if (aDataRow["ContactId"] != null)
          {
            lRow[0] = aDataRow["ContactId"].ToString();
          }

          if (aDataRow["Name"] != null)
          {
            lRow[1] = aDataRow["Name"].ToString();
          }

          lRow[2] = lPhoneNumber;
          lRow[3] = lTypeComm;

          // ParentElementID o.b.v. TypeContact
          if (aDataRow["TypeContaxct"] != null)
          {
            lRow[4] = aDataRow["TypeContaxct"].ToString();

            // AFD, PER, PRS and AFL open the contact person page by CdId, and ORG opens the
            // organisation page by BcId; for example, ContactId 123 with ORG gives the screen-pop
            // URL plus organisatie-beknopt-prs?BcId=123. Any other code leaves slot 5 empty.
            switch (lRow[4])
            {
              case "AFD":
                lRow[5] = mScreenpopUrl + "contactpersoon-prs?CdId=" + lRow[0];
                break;
              case "ORG":
                lRow[5] = mScreenpopUrl + "organisatie-beknopt-prs?BcId=" + lRow[0];
                break;
              case "PER":
                lRow[5] = mScreenpopUrl + "contactpersoon-prs?CdId=" + lRow[0];
                break;
              case "PRS":
                lRow[5] = mScreenpopUrl + "contactpersoon-prs?CdId=" + lRow[0];
                break;
              case "AFL":
                lRow[5] = mScreenpopUrl + "contactpersoon-prs?CdId=" + lRow[0];
                break;
            }
          }

          // A row with no TypeContaxct or with an unmapped code has no pop-up URL and is logged
          // and skipped; a missing ContactId alone does not trigger this, since the URL prefix is
          // still present.
          if (lRow[5] == "")
          {
            FireLogEvent(TDatasourceLogLevelEnum.Info,
              "Empty Url for row " + string.Join(", ", lRow) + ". Skipping row.");
            return null;
          }

          if (mSettings.DatasourceVersion == "3")
          {
            // A missing DbId or CrId still yields a link, ending in the bare parameter name and
            // equals sign.
            lRow[6] = mScreenpopUrl + "verkooprelatie-prs?DbId=" + ((aDataRow["DbId"] ?? "").ToString());
            lRow[7] = mScreenpopUrl + "inkooprelatie-prs?CrId=" + ((aDataRow["CrId"] ?? "").ToString());
          }
          else if (mSettings.DatasourceVersion == "2")
          {
            lRow[6] = mScreenpopUrl + "verkooprelatie-prs?DbId=" + ((aDataRow["DbId"] ?? "").ToString());
          }

          return lRow;
        }
      }
      catch
      {
        // Wanneer we bij het controleren van aDataRow een exceptie krijgen, negeren 
        // we deze wegens een ongeldig record.
      }

      return null;
    }


    /// <summary>
    /// Declares columns in the same order as the array positions CreatePhoneRecord fills, adding
    /// the relation URI columns under the same version checks that size the row.
    /// </summary>
    protected override void CreateDatasourceFields()
    {
      this.AddDatasourceField(new TDatasourceField()
      {
        Identifier = "Identifier",
        FieldLabel = "Identifier",
        FieldType = TDatasourceFieldTypeEnum.String
      });

      this.AddDatasourceField(new TDatasourceField()
      {
        Identifier = "DisplayName",
        FieldLabel = "DisplayName",
        FieldType = TDatasourceFieldTypeEnum.Name
      });

      this.AddDatasourceField(new TDatasourceField()
      {
        Identifier = "PhoneNumber",
        FieldLabel = "PhoneNumber",
        FieldType = TDatasourceFieldTypeEnum.PhoneNumber
      });

      this.AddDatasourceField(new TDatasourceField()
        {Identifier = "PhoneLabel", FieldLabel = "PhoneLabel", FieldType = TDatasourceFieldTypeEnum.String});

      this.AddDatasourceField(new TDatasourceField()
      {
        Identifier = "Type",
        FieldLabel = "Type",
        FieldType = TDatasourceFieldTypeEnum.String
      });

      this.AddDatasourceField(new TDatasourceField()
      {
        Identifier = "PopUpUri",
        FieldLabel = "PopUpUri",
        FieldType = TDatasourceFieldTypeEnum.Uri
      });

      if (mSettings.DatasourceVersion == "3" || mSettings.DatasourceVersion == "2")
        this.AddDatasourceField(new TDatasourceField()
        {
          Identifier = "RelationPopUpUriDb",
          FieldLabel = "RelationPopUpUriDb",
          FieldType = TDatasourceFieldTypeEnum.Uri
        });

      if (mSettings.DatasourceVersion == "3")
        this.AddDatasourceField(new TDatasourceField()
        {
          Identifier = "RelationPopUpUriCr",
          FieldLabel = "RelationPopUpUriCr",
          FieldType = TDatasourceFieldTypeEnum.Uri
        });
    }


    private HttpWebRequest CreateAFASWebRequest(string aUrl)
    {
      var lRequest = (HttpWebRequest)WebRequest.Create(aUrl);
      // The configured token text is ASCII-encoded, then Base64-encoded into the Authorization
      // header; mSettings must already be set.
      var lToken = Encoding.ASCII.GetBytes($"{mSettings.TokenXml}");
      var lTokenB64 = Convert.ToBase64String(lToken);
      lRequest.Headers["Authorization"] = "AfasToken " + lTokenB64;
      lRequest.ContentType = "application/json ";
      lRequest.Method = "GET";
      return lRequest;
    }


    /// <summary>
    /// Reads the metainfo listing and keeps the id of its first getConnectors entry. If that array
    /// is absent, the id is left unchanged; an empty array or any request error surfaces as
    /// InvalidOperationException.
    /// </summary>
    protected void GetConnectorId()
    {
      // Retreiving metainfo to get connector (GUID) to "getConnectors"
      try
      {
        var lMetaRequest = CreateAFASWebRequest(mProfitServicesUrl + "metainfo");
        var resp = (HttpWebResponse)lMetaRequest.GetResponse();

        using (var reader = new StreamReader(resp.GetResponseStream()))
        {
          var text = reader.ReadToEnd();
          var x = JToken.Parse(text);
          var lConnectors = x["getConnectors"];
          if (lConnectors != null && lConnectors.Type == JTokenType.Array)
          {
            // Getting Connector ID from first connector
            mConnectorId = lConnectors[0]["id"].ToString();
          }
        }
      }
      catch (Exception e)
      {
        throw new InvalidOperationException("Failed to detect GetConnector Endpoints: " + e.Message);
      }
    }


    protected override void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
    {
      // The base initialisation runs before the settings are parsed here.
      base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
      mSettings = JsonConvert.DeserializeObject<TAFASDatasourceSettings>(aJsonDatasourceSettings);

      if (mSettings == null)
        throw new ArgumentException("Invalid AFAS settings.");

      if (string.IsNullOrEmpty(mSettings.TokenXml))
        throw new ArgumentNullException("TokenXml");

      // A participant number takes precedence and both hosts are derived from it; otherwise both
      // explicit URLs are required.
      if (!string.IsNullOrEmpty(mSettings.ParticipantNumber))
      {
        mProfitServicesUrl = $"https://{mSettings.ParticipantNumber}.rest.afas.online/profitrestservices/";
        mScreenpopUrl = $"https://{mSettings.ParticipantNumber}.afasinsite.nl/";
      }
      else
      {
        if (!string.IsNullOrEmpty(mSettings.ProfitServicesUrl) && !string.IsNullOrEmpty(mSettings.InSiteUrl))
        {
          // Used as given, so it needs its own trailing slash for the metainfo and connector paths
          // appended to it.
          mProfitServicesUrl = mSettings.ProfitServicesUrl;
          mScreenpopUrl = mSettings.InSiteUrl;
          if (!mScreenpopUrl.EndsWith("/"))
          {
            mScreenpopUrl = mScreenpopUrl + "/";
          }
        }
        else
        {
          throw new Exception("AFAS needs either a ParticipantNumber or both a ProfitServicesUrl and a InSiteUrl");
        }
      }

      // Needs mSettings and mProfitServicesUrl set above; a missing connector id stops
      // initialisation with an exception.
      GetConnectorId();

      if (string.IsNullOrEmpty(mConnectorId))
        throw new Exception("Unable to find a connector");
    }
  }
}
