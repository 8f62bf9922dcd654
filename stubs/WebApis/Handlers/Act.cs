// Stands in for the Act! web API (cloud regions us/uk/au/eu) that 008_BELMEVIODatasourceAct calls:
//   GET https://api<region>.act.com/act.web.api/authorize   Authorization: Basic base64(user:password),
//       Act-Database-Name: <database>  -> the session token as plain text; 401 for a wrong user, password or database
//   GET .../act.web.api/api/contacts?$skip=..&$top=..    Authorization: Bearer <session>  -> JSON array
//   GET .../act.web.api/api/companies?$skip=..&$top=..   as contacts
// A session belongs to its database and, when the database was put in with SessionRequests, expires after
// that many data calls (the next call is answered 401, as for an unknown session).
// Control: POST /_control/act/databases {Database, Username, Password, SessionRequests?, Contacts: [...], Companies: [...]}
//          GET  /_control/act/databases/{database}/logins -> {Logins}

using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TAct : IStandIn
    {
        private class TDatabase
        {
            public string Username;
            public string Password;
            public int SessionRequests;
            public int Logins;
            public Dictionary<string, JsonArray> Records;
        }

        private class TSession
        {
            public string Database;
            public int Requests;
        }

        private readonly ConcurrentDictionary<string, TDatabase> mDatabases = new ConcurrentDictionary<string, TDatabase>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, TSession> mSessions = new ConcurrentDictionary<string, TSession>();

        public string Name => "act";
        public string[] Hosts => new[] { "apius.act.com", "apiuk.act.com", "apiau.act.com", "apieu.act.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/act.web.api/authorize", (HttpRequest aRequest) =>
            {
                string lDatabaseName = aRequest.Headers["Act-Database-Name"];
                string lHeader = aRequest.Headers.Authorization.ToString();
                string lCredentials = "";
                try
                {
                    lCredentials = lHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) ? Encoding.ASCII.GetString(Convert.FromBase64String(lHeader.Substring(6).Trim())) : "";
                }
                catch (FormatException)
                {
                }
                if (lDatabaseName == null || !mDatabases.TryGetValue(lDatabaseName, out TDatabase lDatabase) || lCredentials != lDatabase.Username + ":" + lDatabase.Password)
                {
                    TStandIn.Print(Name, "login to " + lDatabaseName + " refused");
                    return Results.Text("Invalid username, password or database", statusCode: 401);
                }
                string lSession = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                mSessions[lSession] = new TSession { Database = lDatabaseName };
                Interlocked.Increment(ref lDatabase.Logins);
                TStandIn.Print(Name, "login to " + lDatabaseName);
                return Results.Text(lSession);
            });
            aApi.MapGet("/act.web.api/api/{aKind:regex(^(contacts|companies)$)}", (string aKind, HttpRequest aRequest) =>
            {
                string lToken = TStandIn.Bearer(aRequest);
                if (lToken == null || !mSessions.TryGetValue(lToken, out TSession lSession) || !mDatabases.TryGetValue(lSession.Database, out TDatabase lDatabase) ||
                    (lDatabase.SessionRequests > 0 && Interlocked.Increment(ref lSession.Requests) > lDatabase.SessionRequests))
                {
                    TStandIn.Print(Name, aKind + ": session unknown or expired");
                    return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
                }
                int lSkip = int.TryParse(aRequest.Query["$skip"], out int lValue) && lValue > 0 ? lValue : 0;
                int lTop = int.TryParse(aRequest.Query["$top"], out lValue) && lValue > 0 ? lValue : int.MaxValue;
                JsonArray lAll = lDatabase.Records[aKind];
                JsonArray lPage = new JsonArray(lAll.Skip(lSkip).Take(lTop).Select(r => r.DeepClone()).ToArray());
                TStandIn.Print(Name, string.Format("{0} {1} $skip={2}: {3} of {4}", lSession.Database, aKind, lSkip, lPage.Count, lAll.Count));
                return Results.Json(lPage);
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/databases", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TDatabase lDatabase = new TDatabase
                {
                    Username = (string)lBody["Username"],
                    Password = (string)lBody["Password"],
                    SessionRequests = (int?)lBody["SessionRequests"] ?? 0,
                    Records = new Dictionary<string, JsonArray>
                    {
                        ["contacts"] = (JsonArray)lBody["Contacts"]?.DeepClone() ?? new JsonArray(),
                        ["companies"] = (JsonArray)lBody["Companies"]?.DeepClone() ?? new JsonArray()
                    }
                };
                mDatabases[(string)lBody["Database"] ?? ""] = lDatabase;
                TStandIn.Print(Name, string.Format("database {0} put in: {1} contacts, {2} companies", (string)lBody["Database"], lDatabase.Records["contacts"].Count, lDatabase.Records["companies"].Count));
                return Results.Json(new { Database = (string)lBody["Database"] });
            });
            aControl.MapGet("/databases/{aDatabase}/logins", (string aDatabase) =>
                mDatabases.TryGetValue(aDatabase, out TDatabase lDatabase) ? Results.Json(new { lDatabase.Logins }) : Results.NotFound());
        }
    }
}
