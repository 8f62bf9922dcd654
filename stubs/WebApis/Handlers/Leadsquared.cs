// Stands in for the Leadsquared v2 API that 005_BELMEVIODatasourceLeadsquared calls:
//   POST https://api-us11.leadsquared.com/v2/LeadManagement.svc/Leads.RecentlyModified?accessKey=..&secretKey=..
//        {"Parameter": {"FromDate", "ToDate"}, "Columns": {"Include_CSV"}, "Paging": {"PageIndex" (from 1), "PageSize"}}
//        -> {RecordCount, Leads: [{LeadPropertyList: [{Attribute, Value}]}]}: the leads of the account whose
//        ModifiedOn lies in the window, oldest first, with the attributes named in Include_CSV (all when empty);
//        401 {Status, ExceptionType, ExceptionMessage} for unknown keys.
// Control: POST /_control/leadsquared/accounts {AccessKey, SecretKey, Leads: [{Attribute: Value, ...}]}
//          (puts in the account with its leads; a lead without ModifiedOn gets the time it was put in)

using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TLeadsquared : IStandIn
    {
        private class TAccount
        {
            public string SecretKey;
            public List<Dictionary<string, string>> Leads = new List<Dictionary<string, string>>();
        }

        private const string cDateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly ConcurrentDictionary<string, TAccount> mAccounts = new ConcurrentDictionary<string, TAccount>();

        public string Name => "leadsquared";
        public string[] Hosts => new[] { "api-us11.leadsquared.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/v2/LeadManagement.svc/Leads.RecentlyModified", async (HttpRequest aRequest) =>
            {
                string lAccessKey = aRequest.Query["accessKey"];
                if (lAccessKey == null || !mAccounts.TryGetValue(lAccessKey, out TAccount lAccount) || lAccount.SecretKey != aRequest.Query["secretKey"])
                {
                    return Results.Json(new { Status = "Error", ExceptionType = "MXUnAuthorizedAccessException", ExceptionMessage = "Invalid accessKey or secretKey" }, statusCode: 401);
                }
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                DateTime lFrom = Date((string)lBody["Parameter"]?["FromDate"], DateTime.MinValue);
                DateTime lTo = Date((string)lBody["Parameter"]?["ToDate"], DateTime.MaxValue);
                string[] lColumns = ((string)lBody["Columns"]?["Include_CSV"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                int lPageIndex = (int?)lBody["Paging"]?["PageIndex"] ?? 1;
                int lPageSize = (int?)lBody["Paging"]?["PageSize"] ?? 100;
                if (lPageIndex < 1 || lPageSize < 1)
                {
                    return Results.Json(new { Status = "Error", ExceptionType = "MXInvalidInputException", ExceptionMessage = "Invalid Paging" }, statusCode: 400);
                }
                List<Dictionary<string, string>> lLeads = lAccount.Leads
                    .Where(l => Date(l["ModifiedOn"], DateTime.MinValue) >= lFrom && Date(l["ModifiedOn"], DateTime.MinValue) <= lTo)
                    .OrderBy(l => Date(l["ModifiedOn"], DateTime.MinValue)).ToList();
                var lPage = lLeads.Skip((lPageIndex - 1) * lPageSize).Take(lPageSize).Select(l => new
                {
                    LeadPropertyList = l.Where(p => lColumns.Length == 0 || lColumns.Contains(p.Key)).Select(p => new { Attribute = p.Key, Value = p.Value }).ToList()
                }).ToList();
                TStandIn.Print(Name, string.Format("{0}: page {1} of {2} leads: {3}", lAccessKey, lPageIndex, lLeads.Count, lPage.Count));
                return Results.Json(new { RecordCount = lLeads.Count.ToString(), Leads = lPage });
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/accounts", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TAccount lAccount = new TAccount { SecretKey = (string)lBody["SecretKey"] };
                foreach (JsonObject lLead in (lBody["Leads"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    Dictionary<string, string> lValues = lLead.ToDictionary(p => p.Key, p => p.Value?.ToString());
                    lValues.TryAdd("ModifiedOn", DateTime.UtcNow.ToString(cDateFormat, CultureInfo.InvariantCulture));
                    lAccount.Leads.Add(lValues);
                }
                mAccounts[(string)lBody["AccessKey"] ?? ""] = lAccount;
                TStandIn.Print(Name, string.Format("account {0} put in with {1} leads", (string)lBody["AccessKey"], lAccount.Leads.Count));
                return Results.Json(new { Leads = lAccount.Leads.Count });
            });
        }

        private static DateTime Date(string aText, DateTime aDefault)
        {
            return DateTime.TryParse(aText, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lDate) ? lDate : aDefault;
        }
    }
}
