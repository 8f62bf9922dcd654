// Stands in for the Infusionsoft (Keap) REST API v1 that 006_PelteRen calls, bearer = an access token that the
// token service (Handlers/CrmTokens.cs, product "infusionsoft") handed out, 401 otherwise:
//   GET https://api.infusionsoft.com/crm/rest/v1/contacts[?limit=..&offset=..]   -> {contacts: [...], count, next, previous}
//   GET https://api.infusionsoft.com/crm/rest/v1/companies[?limit=..&offset=..]  -> {companies: [...], count, next, previous}
// limit defaults to the page size put in (1000 when none); "next" always names the following page, as the
// API does, so a reader stops at the first empty page.
// Control: POST /_control/infusionsoft/records {Contacts: [...], Companies: [...], PageSize?} (replaces the records)

using System.Text.Json.Nodes;

namespace WebApis
{
    public class TInfusionsoft : IStandIn
    {
        private const string cBaseUrl = "https://api.infusionsoft.com/crm/rest/v1/";
        private readonly object mLock = new object();
        private Dictionary<string, JsonArray> mRecords = new Dictionary<string, JsonArray>();
        private int mPageSize = 1000;

        public string Name => "infusionsoft";
        public string[] Hosts => new[] { "api.infusionsoft.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/crm/rest/v1/{aKind:regex(^(contacts|companies)$)}", (string aKind, HttpRequest aRequest) =>
            {
                if (!TCrmTokenService.IsAccessToken(Name, TStandIn.Bearer(aRequest)))
                {
                    return Results.Json(new { message = "Invalid Access Token" }, statusCode: 401);
                }
                lock (mLock)
                {
                    int lLimit = int.TryParse(aRequest.Query["limit"], out int lValue) && lValue > 0 ? lValue : mPageSize;
                    int lOffset = int.TryParse(aRequest.Query["offset"], out lValue) && lValue > 0 ? lValue : 0;
                    JsonArray lAll = mRecords.GetValueOrDefault(aKind) ?? new JsonArray();
                    JsonArray lPage = new JsonArray(lAll.Skip(lOffset).Take(lLimit).Select(r => r.DeepClone()).ToArray());
                    TStandIn.Print(Name, string.Format("{0} offset {1}: {2} of {3}", aKind, lOffset, lPage.Count, lAll.Count));
                    return Results.Json(new JsonObject
                    {
                        [aKind] = lPage,
                        ["count"] = lAll.Count,
                        ["next"] = string.Format("{0}{1}/?limit={2}&offset={3}", cBaseUrl, aKind, lLimit, lOffset + lLimit),
                        ["previous"] = string.Format("{0}{1}/?limit={2}&offset={3}", cBaseUrl, aKind, lLimit, Math.Max(lOffset - lLimit, 0))
                    });
                }
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/records", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                lock (mLock)
                {
                    mRecords = new Dictionary<string, JsonArray>
                    {
                        ["contacts"] = (JsonArray)lBody["Contacts"]?.DeepClone() ?? new JsonArray(),
                        ["companies"] = (JsonArray)lBody["Companies"]?.DeepClone() ?? new JsonArray()
                    };
                    mPageSize = (int?)lBody["PageSize"] ?? 1000;
                    TStandIn.Print(Name, string.Format("{0} contacts and {1} companies put in", mRecords["contacts"].Count, mRecords["companies"].Count));
                    return Results.Json(new { Contacts = mRecords["contacts"].Count, Companies = mRecords["companies"].Count });
                }
            });
        }
    }
}
