// Stands in for the Faster Forward Elements API that 060_JaltaVex calls, on https://<database>.fasterforwardelements.nl:
//   POST /oauth/access_token  headers PHP_AUTH_USER, PHP_AUTH_PW; form body grant_type=organisation&organisation=<number or *>
//        &webservice=service&scope=telefonie -> {access_token, token_type, expires_in}; 401 {error} for a wrong user or
//        secret, 400 {error} for another grant, webservice or scope, or an organisation the database does not hold.
//   GET  /api/service/telefonie?access_token=..&pagina=<from 1>&per_pagina=<n>
//        -> {"_embedded": {"telefonie": [record + "_links": {dossierInElements, registratieAanmakenInDossier}]},
//            "_links": {"self", "laatste": {"href": "/api/service/telefonie?pagina=<last>&per_pagina=<n>"}}}:
//        the records of the token's organisation ("*": all), in the order put in; 401 for an unknown token, 503 {error}
//        while the database is in maintenance.
// Control: POST /_control/fasterforward/databases {DataBase (host name), UserName, Secret, Maintenance? (false),
//          Records: [{dossier, organisatieNummer?, eerstePersoon, eerstePersoonTelefoonAlgemeen, ...}]}

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TFasterForward : IStandIn
    {
        private class TDatabase
        {
            public string UserName;
            public string Secret;
            public bool Maintenance;
            public List<JsonObject> Records = new List<JsonObject>();
        }

        private readonly ConcurrentDictionary<string, TDatabase> mDatabases = new ConcurrentDictionary<string, TDatabase>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, (string Host, string Organisation)> mTokens = new ConcurrentDictionary<string, (string, string)>();

        public string Name => "fasterforward";
        public string[] Hosts => new[] { "*.fasterforwardelements.nl" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/oauth/access_token", async (HttpRequest aRequest) =>
            {
                IFormCollection lForm = await aRequest.ReadFormAsync();
                if (!mDatabases.TryGetValue(aRequest.Host.Host, out TDatabase lDatabase) || lDatabase.UserName != aRequest.Headers["PHP_AUTH_USER"] || lDatabase.Secret != aRequest.Headers["PHP_AUTH_PW"])
                {
                    TStandIn.Print(Name, aRequest.Host.Host + ": access token refused for " + aRequest.Headers["PHP_AUTH_USER"]);
                    return Results.Json(new { error = "invalid_client", message = "Client authentication failed." }, statusCode: 401);
                }
                string lOrganisation = lForm["organisation"];
                if (lForm["grant_type"] != "organisation" || lForm["webservice"] != "service" || lForm["scope"] != "telefonie"
                    || (lOrganisation != "*" && !lDatabase.Records.Any(r => r["organisatieNummer"]?.ToString() == lOrganisation)))
                {
                    return Results.Json(new { error = "invalid_request", message = "The request is missing a required parameter or has an invalid value." }, statusCode: 400);
                }
                string lToken = Guid.NewGuid().ToString("N");
                // OAuth 2.0 defines expires_in as the token's lifetime in seconds. This stub never
                // takes a token out of mTokens, so a token handed out here keeps being accepted
                // after the 3600 seconds it announces, as long as the process runs.
                mTokens[lToken] = (aRequest.Host.Host, lOrganisation);
                TStandIn.Print(Name, aRequest.Host.Host + ": access token handed out for organisation " + lOrganisation);
                return Results.Json(new { access_token = lToken, token_type = "Bearer", expires_in = 3600 });
            });
            aApi.MapGet("/api/service/telefonie", (HttpRequest aRequest) =>
            {
                string lToken = aRequest.Query["access_token"];
                if (lToken == null || !mTokens.TryGetValue(lToken, out var lGrant) || !string.Equals(lGrant.Host, aRequest.Host.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return Results.Json(new { error = "access_denied", message = "The resource owner or authorization server denied the request." }, statusCode: 401);
                }
                TDatabase lDatabase = mDatabases[lGrant.Host];
                if (lDatabase.Maintenance)
                {
                    return Results.Json(new { error = "maintenance", message = "The service is temporarily unavailable." }, statusCode: 503);
                }
                int lPage = int.TryParse(aRequest.Query["pagina"], out int lP) && lP > 0 ? lP : 1;
                int lPerPage = int.TryParse(aRequest.Query["per_pagina"], out int lN) && lN > 0 ? lN : 25;
                List<JsonObject> lRecords = lDatabase.Records.Where(r => lGrant.Organisation == "*" || r["organisatieNummer"]?.ToString() == lGrant.Organisation).ToList();
                int lLast = Math.Max(1, (lRecords.Count + lPerPage - 1) / lPerPage);
                JsonArray lPageRecords = new JsonArray(lRecords.Skip((lPage - 1) * lPerPage).Take(lPerPage).Select(r =>
                {
                    JsonObject lRecord = (JsonObject)r.DeepClone();
                    lRecord["_links"] = new JsonObject
                    {
                        ["dossierInElements"] = new JsonObject { ["href"] = "/dossiers/" + r["dossier"] },
                        ["registratieAanmakenInDossier"] = new JsonObject { ["href"] = "/dossiers/" + r["dossier"] + "/registraties/aanmaken" }
                    };
                    return (JsonNode)lRecord;
                }).ToArray());
                TStandIn.Print(Name, string.Format("{0}: page {1} of {2} ({3} a page): {4} records", lGrant.Host, lPage, lLast, lPerPage, lPageRecords.Count));
                return Results.Json(new JsonObject
                {
                    ["_embedded"] = new JsonObject { ["telefonie"] = lPageRecords },
                    ["_links"] = new JsonObject
                    {
                        ["self"] = new JsonObject { ["href"] = string.Format("/api/service/telefonie?pagina={0}&per_pagina={1}", lPage, lPerPage) },
                        ["laatste"] = new JsonObject { ["href"] = string.Format("/api/service/telefonie?pagina={0}&per_pagina={1}", lLast, lPerPage) }
                    }
                });
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/databases", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TDatabase lDatabase = new TDatabase { UserName = (string)lBody["UserName"], Secret = (string)lBody["Secret"], Maintenance = (bool?)lBody["Maintenance"] ?? false };
                lDatabase.Records.AddRange((lBody["Records"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()));
                mDatabases[(string)lBody["DataBase"] ?? ""] = lDatabase;
                TStandIn.Print(Name, string.Format("database {0} put in with {1} records", (string)lBody["DataBase"], lDatabase.Records.Count));
                return Results.Json(new { Records = lDatabase.Records.Count });
            });
        }
    }
}
