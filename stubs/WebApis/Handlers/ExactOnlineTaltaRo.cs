// Stands in for the Exact Online REST API as the older Exact Online plug-in 070_TaltaRo calls it (its ServerUrl is a
// setting; the tests use https://<name>.taltaro.test, as 036's stand-in, ExactOnline.cs, answers the start.exactonline.*
// hosts with the same /api/v1/current/Me):
//   GET /api/v1/current/Me -> {d: {results: [{CurrentDivision}]}} (the division put in as current)
//   GET /api/v1/{division}/system/Divisions[?$skiptoken=<Code>] -> {d: {results: [{Code, Description}]}}: the host's
//       divisions by Code after that Code, at most its DivisionsPageSize (default 60), __next as below
//   GET /api/v1/{division}/crm/Contacts | Accounts ?$select=a,b,..[&$skiptoken=guid'<ID>']
//       -> {d: {results: [the records after the one with that ID, at most PageSize (default 60), with the selected
//       fields (null when a record lacks one)], __next: <URL of the next page> (only when more records follow)}}
//   Every call needs a bearer that the token service stand-in handed out for "exactonline" (401 otherwise); an unknown
//   division is answered 403.
// Control: POST /_control/exactonlinetaltaro/divisions {Host, Code, Description, Current, PageSize?, DivisionsPageSize?
//          (the host's), Accounts, Contacts}

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TExactOnlineTaltaRo : IStandIn
    {
        private class TDivision
        {
            public string Description;
            public int PageSize;
            public Dictionary<string, List<JsonObject>> Records;
        }

        private class THost
        {
            public int Current;
            public int DivisionsPageSize = 60;
            public ConcurrentDictionary<int, TDivision> Divisions = new ConcurrentDictionary<int, TDivision>();
        }

        private readonly ConcurrentDictionary<string, THost> mHosts = new ConcurrentDictionary<string, THost>(StringComparer.OrdinalIgnoreCase);

        public string Name => "exactonlinetaltaro";
        public string[] Hosts => new[] { "*.taltaro.test" };

        private static IResult Error(int aStatus, string aMessage)
        {
            return Results.Json(new { error = new { code = "", message = new { lang = "", value = aMessage } } }, statusCode: aStatus);
        }

        private static IResult Answer(IEnumerable<JsonNode> aResults, string aNext = null)
        {
            JsonObject lD = new JsonObject { ["results"] = new JsonArray(aResults.ToArray()) };
            if (aNext != null)
            {
                lD["__next"] = aNext;
            }
            return Results.Json(new JsonObject { ["d"] = lD });
        }

        private THost Host(HttpRequest aRequest)
        {
            return TCrmTokenService.IsAccessToken("exactonline", TStandIn.Bearer(aRequest)) ? mHosts.GetOrAdd(aRequest.Host.Host, _ => new THost()) : null;
        }

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/api/v1/current/Me", (HttpRequest aRequest) =>
            {
                THost lHost = Host(aRequest);
                return lHost == null ? Error(401, "Unauthorized") : Answer(new JsonNode[] { new JsonObject { ["CurrentDivision"] = lHost.Current } });
            });
            aApi.MapGet("/api/v1/{aDivision:int}/system/Divisions", (int aDivision, HttpRequest aRequest) =>
            {
                THost lHost = Host(aRequest);
                if (lHost == null || !lHost.Divisions.ContainsKey(aDivision))
                {
                    return lHost == null ? Error(401, "Unauthorized") : Error(403, "Forbidden");
                }
                int lAfter = int.TryParse(aRequest.Query["$skiptoken"], out int lCode) ? lCode : int.MinValue;
                List<KeyValuePair<int, TDivision>> lAll = lHost.Divisions.OrderBy(d => d.Key).ToList();
                List<KeyValuePair<int, TDivision>> lPage = lAll.Where(d => d.Key > lAfter).Take(lHost.DivisionsPageSize).ToList();
                string lNext = lPage.Count > 0 && lPage.Last().Key != lAll.Last().Key
                    ? string.Format("https://{0}/api/v1/{1}/system/Divisions?$skiptoken={2}", aRequest.Host.Host, aDivision, lPage.Last().Key) : null;
                return Answer(lPage.Select(d => (JsonNode)new JsonObject { ["Code"] = d.Key, ["Description"] = d.Value.Description }), lNext);
            });
            aApi.MapGet("/api/v1/{aDivision:int}/crm/{aKind}", (int aDivision, string aKind, HttpRequest aRequest) =>
            {
                THost lHost = Host(aRequest);
                if (lHost == null || !lHost.Divisions.TryGetValue(aDivision, out TDivision lDivision) || !lDivision.Records.TryGetValue(aKind, out List<JsonObject> lRecords))
                {
                    return lHost == null ? Error(401, "Unauthorized") : Error(403, "Forbidden");
                }
                string[] lSelect = ((string)aRequest.Query["$select"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                string lSkipToken = ((string)aRequest.Query["$skiptoken"] ?? "").Replace("guid'", "").TrimEnd('\'');
                int lStart = lSkipToken == "" ? 0 : lRecords.FindIndex(r => (string)r["ID"] == lSkipToken) + 1;
                List<JsonObject> lPage = lRecords.Skip(lStart).Take(lDivision.PageSize).ToList();
                string lNext = lStart + lPage.Count < lRecords.Count
                    ? string.Format("https://{0}/api/v1/{1}/crm/{2}?$select={3}&$skiptoken=guid'{4}'", aRequest.Host.Host, aDivision, aKind, string.Join(",", lSelect), (string)lPage.Last()["ID"]) : null;
                TStandIn.Print(Name, string.Format("{0} division {1}: {2} {3}..{4} of {5}", aRequest.Host.Host, aDivision, aKind, lStart, lStart + lPage.Count, lRecords.Count));
                return Answer(lPage.Select(r => (JsonNode)new JsonObject(lSelect.Select(f => KeyValuePair.Create(f, r[f]?.DeepClone())))), lNext);
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/divisions", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                THost lHost = mHosts.GetOrAdd((string)lBody["Host"] ?? "", _ => new THost());
                int lCode = (int?)lBody["Code"] ?? 0;
                TDivision lDivision = new TDivision
                {
                    Description = (string)lBody["Description"],
                    PageSize = (int?)lBody["PageSize"] ?? 60,
                    Records = new Dictionary<string, List<JsonObject>>
                    {
                        ["Accounts"] = (lBody["Accounts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()).ToList(),
                        ["Contacts"] = (lBody["Contacts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()).ToList()
                    }
                };
                lHost.Divisions[lCode] = lDivision;
                lHost.DivisionsPageSize = (int?)lBody["DivisionsPageSize"] ?? lHost.DivisionsPageSize;
                if ((bool?)lBody["Current"] == true)
                {
                    lHost.Current = lCode;
                }
                TStandIn.Print(Name, string.Format("{0}: division {1} put in with {2} accounts and {3} contacts", (string)lBody["Host"], lCode, lDivision.Records["Accounts"].Count, lDivision.Records["Contacts"].Count));
                return Results.Json(new { Code = lCode });
            });
        }
    }
}
