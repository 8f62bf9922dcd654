// Stands in for the contacts part of the Microsoft Graph API (https://graph.microsoft.com/v1.0) that
// 011_BELMEVIODatasourceOffice calls for the signed-in user ("me"):
//   GET  /v1.0/me/contacts[?$top=&$skip=]   -> {value: [contacts of the page], @odata.nextLink (when more)}; 10 a page
//   POST /v1.0/me/translateExchangeIds {sourceIdType: "restId", targetIdType: "entryId", inputIds: [...]}
//        (the id list's name spelt as here: 400 for another case)
//        -> {value: [{sourceId, targetId} or {sourceId, errorDetails} for an id that is no contact]};
//        the entry id is "00000000" followed by the hex digits of the rest id's UTF-8 bytes
//   Bearer: an access token that the token service (CrmTokens.cs) handed out for "office" (401 otherwise).
// Control (/_control/office):
//   POST /contacts [contacts...]   the user's contacts as Graph gives them (id, displayName, mobilePhone,
//                                  homePhones, businessPhones, ...); replaces the contacts put in before

using System.Text;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TOffice : IStandIn
    {
        private const string cBaseUrl = "https://graph.microsoft.com/v1.0";
        private const int cPageSize = 10;
        private List<JsonNode> mContacts = new List<JsonNode>();

        public string Name => "office";
        public string[] Hosts => new[] { "graph.microsoft.com" };

        private static bool Authorized(HttpRequest aRequest)
        {
            return TCrmTokenService.IsAccessToken("office", TStandIn.Bearer(aRequest));
        }

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/v1.0/me/contacts", (HttpRequest aRequest) =>
            {
                if (!Authorized(aRequest))
                {
                    return Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty or invalid." } }, statusCode: 401);
                }
                List<JsonNode> lContacts = mContacts;
                int lTop = int.TryParse(aRequest.Query["$top"], out int lValue) && lValue > 0 ? lValue : cPageSize;
                int lSkip = int.TryParse(aRequest.Query["$skip"], out lValue) && lValue > 0 ? lValue : 0;
                JsonObject lAnswer = new JsonObject { ["value"] = new JsonArray(lContacts.Skip(lSkip).Take(lTop).Select(c => c.DeepClone()).ToArray()) };
                if (lSkip + lTop < lContacts.Count)
                {
                    lAnswer["@odata.nextLink"] = string.Format("{0}/me/contacts?$top={1}&$skip={2}", cBaseUrl, lTop, lSkip + lTop);
                }
                TStandIn.Print(Name, string.Format("contacts {0}-{1} of {2} answered", lSkip, Math.Min(lSkip + lTop, lContacts.Count), lContacts.Count));
                return Results.Json(lAnswer);
            });
            aApi.MapPost("/v1.0/me/translateExchangeIds", async (HttpRequest aRequest) =>
            {
                if (!Authorized(aRequest))
                {
                    return Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty or invalid." } }, statusCode: 401);
                }
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                if ((string)lBody["sourceIdType"] != "restId" || (string)lBody["targetIdType"] != "entryId" || lBody.FirstOrDefault(p => p.Key == "inputIds").Value is not JsonArray lInputIds)
                {
                    return Results.Json(new { error = new { code = "BadRequest", message = "restId to entryId with inputIds only" } }, statusCode: 400);
                }
                HashSet<string> lKnown = mContacts.Select(c => (string)c?["id"]).ToHashSet();
                JsonArray lValue = new JsonArray();
                foreach (string lId in lInputIds.Select(i => (string)i))
                {
                    lValue.Add(lKnown.Contains(lId)
                        ? new JsonObject { ["sourceId"] = lId, ["targetId"] = "00000000" + Convert.ToHexString(Encoding.UTF8.GetBytes(lId)) }
                        : new JsonObject { ["sourceId"] = lId, ["errorDetails"] = new JsonObject { ["code"] = "ErrorItemNotFound" } });
                }
                TStandIn.Print(Name, lValue.Count + " ids translated");
                return Results.Json(new JsonObject { ["value"] = lValue });
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/contacts", async (HttpRequest aRequest) =>
            {
                JsonArray lContacts = JsonNode.Parse(await new StreamReader(aRequest.Body).ReadToEndAsync()) as JsonArray ?? new JsonArray();
                mContacts = lContacts.Select(c => c?.DeepClone()).ToList();
                TStandIn.Print(Name, mContacts.Count + " contacts put in");
                return Results.Json(new { Count = mContacts.Count });
            });
        }
    }
}
