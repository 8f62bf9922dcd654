// Stands in for the Smokeball REST API that 026_BELMEVIODatasourceSmokeball calls, per regional host
// (api.smokeball.com, api.smokeball.com.au, api.smokeball.co.uk):
//   GET /contacts?offset=&limit=  -> {offset, limit, size, value: [contacts of that page]}: limit 500 by default and
//        at most 500 (400 above); an empty value past the last contact.
//   Needs "Authorization: Bearer <token>" with a token that the token service (Handlers/CrmTokens.cs, product
//   "smokeball") handed out (401 otherwise) and "x-api-key" with the key put in for the host (403 otherwise).
// Control: POST /_control/smokeball/{host} {ApiKey, Contacts: [...]} (replaces the host's key and contacts)

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TSmokeball : IStandIn
    {
        private class TRegion
        {
            public string ApiKey;
            public JsonArray Contacts = new JsonArray();
        }

        private readonly ConcurrentDictionary<string, TRegion> mRegions = new ConcurrentDictionary<string, TRegion>(StringComparer.OrdinalIgnoreCase);

        public string Name => "smokeball";
        public string[] Hosts => new[] { "api.smokeball.com", "api.smokeball.com.au", "api.smokeball.co.uk" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/contacts", (HttpRequest aRequest) =>
            {
                string lHost = aRequest.Host.Host;
                if (!TCrmTokenService.IsAccessToken(Name, TStandIn.Bearer(aRequest)))
                {
                    return Results.Json(new { message = "Unauthorized" }, statusCode: 401);
                }
                TRegion lRegion = mRegions.GetValueOrDefault(lHost);
                if (lRegion == null || string.IsNullOrEmpty(lRegion.ApiKey) || lRegion.ApiKey != aRequest.Headers["x-api-key"])
                {
                    TStandIn.Print(Name, lHost + ": API key refused");
                    return Results.Json(new { message = "Forbidden" }, statusCode: 403);
                }
                int lOffset = int.TryParse(aRequest.Query["offset"], out int lValue) && lValue > 0 ? lValue : 0;
                int lLimit = int.TryParse(aRequest.Query["limit"], out lValue) && lValue > 0 ? lValue : 500;
                if (lLimit > 500)
                {
                    return Results.Json(new { message = "limit must be at most 500" }, statusCode: 400);
                }
                lock (lRegion)
                {
                    JsonNode[] lPage = lRegion.Contacts.Skip(lOffset).Take(lLimit).Select(c => c?.DeepClone()).ToArray();
                    TStandIn.Print(Name, string.Format("{0}: contacts offset {1}: {2} of {3}", lHost, lOffset, lPage.Length, lRegion.Contacts.Count));
                    return Results.Json(new JsonObject { ["offset"] = lOffset, ["limit"] = lLimit, ["size"] = lRegion.Contacts.Count, ["value"] = new JsonArray(lPage) });
                }
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/{aHost}", async (string aHost, HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TRegion lRegion = new TRegion { ApiKey = (string)lBody["ApiKey"], Contacts = (JsonArray)lBody["Contacts"]?.DeepClone() ?? new JsonArray() };
                mRegions[aHost] = lRegion;
                TStandIn.Print(Name, string.Format("{0}: {1} contacts put in", aHost, lRegion.Contacts.Count));
                return Results.Json(new { Host = aHost, Contacts = lRegion.Contacts.Count });
            });
        }
    }
}
