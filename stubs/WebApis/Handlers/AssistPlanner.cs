// Stands in for the token service and the back-office phone book API of AssistPlanner, as 016
// (BELMEVIODatasourceAssistPlanner) calls them:
//   POST https://<token host>.assistplanner.nl/connect/token  form grant_type=client_credentials, client_id,
//        client_secret, scope -> {access_token, expires_in (3600), token_type, scope}; 400 {error} for another grant
//        type, an unknown client or wrong secret (invalid_client) or a scope other than the client's (invalid_scope).
//   GET  https://<api host>.assistplanner.nl/api/phonebook, bearer = a token handed out above and not expired
//        -> a bare JSON array of the client's phone book entries {phonenumber, url, displayName, phonenumberManager,
//        relationType}; 401 otherwise.
// Control: POST /_control/assistplanner/clients {ClientId, ClientSecret, Scope? ("backofficeApi"), Phonebook: [{...}]}
//          (replaces that client)

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TAssistPlanner : IStandIn
    {
        private readonly ConcurrentDictionary<string, JsonObject> mClients = new ConcurrentDictionary<string, JsonObject>();
        private readonly ConcurrentDictionary<string, (string ClientId, DateTime ExpiresUtc)> mTokens = new ConcurrentDictionary<string, (string, DateTime)>();

        public string Name => "assistplanner";
        public string[] Hosts => new[] { "*.assistplanner.nl" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/connect/token", async (HttpRequest aRequest) =>
            {
                IFormCollection lForm = aRequest.HasFormContentType ? await aRequest.ReadFormAsync() : FormCollection.Empty;
                if (lForm["grant_type"] != "client_credentials")
                {
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                }
                JsonObject lClient = mClients.GetValueOrDefault(lForm["client_id"].ToString());
                if (lClient == null || (string)lClient["ClientSecret"] != lForm["client_secret"])
                {
                    TStandIn.Print(Name, "token refused for client " + lForm["client_id"]);
                    return Results.Json(new { error = "invalid_client" }, statusCode: 400);
                }
                string lScope = (string)lClient["Scope"] ?? "backofficeApi";
                if (!string.IsNullOrEmpty(lForm["scope"]) && lForm["scope"] != lScope)
                {
                    return Results.Json(new { error = "invalid_scope" }, statusCode: 400);
                }
                string lToken = Guid.NewGuid().ToString("N");
                mTokens[lToken] = ((string)lClient["ClientId"], DateTime.UtcNow.AddSeconds(3600));
                TStandIn.Print(Name, "token handed out to client " + lForm["client_id"]);
                return Results.Json(new { access_token = lToken, expires_in = 3600, token_type = "Bearer", scope = lScope });
            });
            aApi.MapGet("/api/phonebook", (HttpRequest aRequest) =>
            {
                string lToken = TStandIn.Bearer(aRequest);
                JsonObject lClient = lToken != null && mTokens.TryGetValue(lToken, out var lEntry) && lEntry.ExpiresUtc > DateTime.UtcNow ? mClients.GetValueOrDefault(lEntry.ClientId) : null;
                if (lClient == null)
                {
                    return Results.Json(new { error = "invalid_token" }, statusCode: 401);
                }
                JsonArray lPhonebook = (JsonArray)(lClient["Phonebook"] as JsonArray ?? new JsonArray()).DeepClone();
                TStandIn.Print(Name, string.Format("phone book of client {0}: {1} entries", (string)lClient["ClientId"], lPhonebook.Count));
                return Results.Json(lPhonebook);
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/clients", async (HttpRequest aRequest) =>
            {
                JsonObject lClient = await TStandIn.ReadJson(aRequest);
                mClients[(string)lClient["ClientId"] ?? ""] = lClient;
                TStandIn.Print(Name, string.Format("client {0} put in with {1} phone book entries", (string)lClient["ClientId"], (lClient["Phonebook"] as JsonArray)?.Count ?? 0));
                return Results.Json(new { ClientId = (string)lClient["ClientId"] });
            });
        }
    }
}
