// Stands in for the JSON-RPC endpoint of an Odoo instance, as 014 (IxmeRixNew) calls it:
//   POST https://<instance>.odoo.com/jsonrpc {"jsonrpc":"2.0","method":"call","params":{service, method, args}}
//   - common/login [db, login, password]                        -> uid, or false for wrong credentials
//   - object/execute_kw [db, uid, password, model, "fields_get", []]
//                                                                -> {field: {string, type}} (the fields of the records put in)
//   - object/execute_kw [db, uid, password, model, "search_read", [domain], {fields, limit, offset}]
//                                                                -> the records matching the domain (terms with =, !=, in,
//                                                                   not in; archived records, active = false, only when the
//                                                                   domain names "active"), ordered by id, with the fields
//                                                                   asked for (false where a record has no value)
//   Errors come back as HTTP 200 {"error": {"code": 200, "message": "Odoo Server Error", "data": {name, message}}}:
//   an unknown database, a wrong uid/password (AccessDenied), a model that is not there, a field the model has not.
// Control: POST /_control/odoo/{instance host}/{database} {Users: [{Login, Password}], Models: {"res.partner": [{...}], ...}}
//          -> {Users: [{Login, Uid}]}; it replaces what the database held. Records without id get the next one.

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TOdoo : IStandIn
    {
        private class TDatabase
        {
            public List<(long Uid, string Login, string Password)> Users = new List<(long, string, string)>();
            public Dictionary<string, List<JsonObject>> Models = new Dictionary<string, List<JsonObject>>();
        }

        private class TOdooError : Exception
        {
            public readonly string ErrorName;

            public TOdooError(string aName, string aMessage) : base(aMessage)
            {
                ErrorName = aName;
            }
        }

        private readonly ConcurrentDictionary<string, TDatabase> mDatabases = new ConcurrentDictionary<string, TDatabase>(StringComparer.OrdinalIgnoreCase);

        public string Name => "odoo";
        public string[] Hosts => new[] { "*.odoo.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/jsonrpc", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                JsonObject lParams = lBody["params"] as JsonObject ?? new JsonObject();
                JsonArray lArgs = lParams["args"] as JsonArray ?? new JsonArray();
                JsonObject lAnswer = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = lBody["id"]?.DeepClone() };
                string lCall = string.Format("{0}/{1} {2}", (string)lParams["service"], (string)lParams["method"], lArgs.Count > 4 ? (string)lArgs[3] + "." + (string)lArgs[4] : "");
                try
                {
                    lAnswer["result"] = Call(aRequest.Host.Host, (string)lParams["service"], (string)lParams["method"], lArgs);
                    TStandIn.Print(Name, aRequest.Host.Host + " " + lCall + ": " + (lAnswer["result"] is JsonArray lRows ? lRows.Count + " records" : lAnswer["result"]?.ToJsonString()));
                }
                catch (TOdooError lError)
                {
                    lAnswer["error"] = new JsonObject
                    {
                        ["code"] = 200,
                        ["message"] = "Odoo Server Error",
                        ["data"] = new JsonObject { ["name"] = lError.ErrorName, ["debug"] = "", ["message"] = lError.Message, ["arguments"] = new JsonArray(lError.Message) }
                    };
                    TStandIn.Print(Name, aRequest.Host.Host + " " + lCall + ": " + lError.Message);
                }
                return Results.Json(lAnswer);
            });
        }

        private JsonNode Call(string aHost, string aService, string aMethod, JsonArray aArgs)
        {
            string lDatabaseName = aArgs.Count > 0 ? aArgs[0]?.ToString() : null;
            TDatabase lDatabase = mDatabases.GetValueOrDefault(aHost + "/" + lDatabaseName);
            if (lDatabase == null)
            {
                throw new TOdooError("psycopg2.OperationalError", string.Format("database \"{0}\" does not exist", lDatabaseName));
            }
            if (aService == "common" && aMethod == "login")
            {
                var lUser = lDatabase.Users.FirstOrDefault(u => u.Login == aArgs[1]?.ToString() && u.Password == aArgs[2]?.ToString());
                return lUser.Login == null ? JsonValue.Create(false) : JsonValue.Create(lUser.Uid);
            }
            if (aService != "object" || aMethod != "execute_kw")
            {
                throw new TOdooError("builtins.NameError", string.Format("Method not available {0}/{1}", aService, aMethod));
            }
            if (!lDatabase.Users.Any(u => aArgs.Count > 2 && u.Uid.ToString() == aArgs[1]?.ToString() && u.Password == aArgs[2]?.ToString()))
            {
                throw new TOdooError("odoo.exceptions.AccessDenied", "Access Denied");
            }
            string lModel = aArgs.Count > 3 ? aArgs[3]?.ToString() : "";
            if (!lDatabase.Models.TryGetValue(lModel, out List<JsonObject> lRecords))
            {
                throw new TOdooError("builtins.KeyError", string.Format("Object {0} doesn't exist", lModel));
            }
            HashSet<string> lFields = lRecords.SelectMany(r => r.Select(p => p.Key)).Append("id").Append("display_name").ToHashSet();
            string lMethod = aArgs.Count > 4 ? aArgs[4]?.ToString() : "";
            if (lMethod == "fields_get")
            {
                return new JsonObject(lFields.Select(f => KeyValuePair.Create(f, (JsonNode)new JsonObject { ["string"] = f, ["type"] = FieldType(lRecords, f) })));
            }
            if (lMethod != "search_read")
            {
                throw new TOdooError("builtins.AttributeError", string.Format("The method '{0}' does not exist on the model '{1}'", lMethod, lModel));
            }

            JsonArray lDomain = (aArgs.Count > 5 ? aArgs[5] as JsonArray : null)?.FirstOrDefault() as JsonArray ?? new JsonArray();
            JsonObject lOptions = aArgs.Count > 6 ? aArgs[6] as JsonObject ?? new JsonObject() : new JsonObject();
            List<string> lAsked = (lOptions["fields"] as JsonArray)?.Select(f => f?.ToString()).ToList() ?? lFields.ToList();
            string lUnknown = lAsked.FirstOrDefault(f => !lFields.Contains(f));
            if (lUnknown != null)
            {
                throw new TOdooError("builtins.ValueError", string.Format("Invalid field '{0}' on model '{1}'", lUnknown, lModel));
            }
            List<JsonArray> lTerms = lDomain.OfType<JsonArray>().ToList();
            bool lArchivedToo = lTerms.Any(t => t[0]?.ToString() == "active");
            int lOffset = (int?)lOptions["offset"] ?? 0;
            int lLimit = (int?)lOptions["limit"] ?? int.MaxValue;
            return new JsonArray(lRecords
                .Where(r => (lArchivedToo || !JsonNode.DeepEquals(r["active"], JsonValue.Create(false))) && lTerms.All(t => Matches(r, t)))
                .OrderBy(r => (long)r["id"]).Skip(lOffset).Take(lLimit)
                .Select(r => (JsonNode)new JsonObject(lAsked.Append("id").Distinct().Select(f => KeyValuePair.Create(f, r[f]?.DeepClone() ?? JsonValue.Create(false)))))
                .ToArray());
        }

        private static bool Matches(JsonObject aRecord, JsonArray aTerm)
        {
            JsonNode lValue = aRecord[aTerm[0]?.ToString() ?? ""] ?? JsonValue.Create(false);
            bool lIn = aTerm[2] is JsonArray lList ? lList.Any(v => JsonNode.DeepEquals(v, lValue)) : JsonNode.DeepEquals(aTerm[2], lValue);
            switch (aTerm[1]?.ToString())
            {
                case "=":
                case "in":
                    return lIn;
                case "!=":
                case "not in":
                    return !lIn;
                default:
                    throw new TOdooError("builtins.ValueError", "Invalid leaf " + aTerm.ToJsonString());
            }
        }

        private static string FieldType(List<JsonObject> aRecords, string aField)
        {
            JsonNode lValue = aRecords.Select(r => r[aField]).FirstOrDefault(v => v != null && !JsonNode.DeepEquals(v, JsonValue.Create(false)));
            return aField == "id" ? "integer" : lValue is JsonArray ? "many2one" : lValue is JsonValue lScalar && lScalar.TryGetValue(out long _) ? "integer" : lValue is JsonValue lFlag && lFlag.TryGetValue(out bool _) ? "boolean" : "char";
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/{aHost}/{aDatabase}", async (string aHost, string aDatabase, HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TDatabase lDatabase = new TDatabase();
                foreach (JsonObject lUser in (lBody["Users"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    lDatabase.Users.Add((lDatabase.Users.Count + 2, (string)lUser["Login"], (string)lUser["Password"]));
                }
                foreach (KeyValuePair<string, JsonNode> lModel in lBody["Models"] as JsonObject ?? new JsonObject())
                {
                    List<JsonObject> lRecords = (lModel.Value as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()).ToList();
                    long lNextId = lRecords.Select(r => (long?)r["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                    foreach (JsonObject lRecord in lRecords)
                    {
                        lRecord["id"] ??= lNextId++;
                        lRecord["display_name"] ??= lRecord["name"]?.DeepClone();
                    }
                    lDatabase.Models[lModel.Key] = lRecords;
                }
                mDatabases[aHost + "/" + aDatabase] = lDatabase;
                TStandIn.Print(Name, string.Format("{0}/{1}: {2} users, models {3} put in", aHost, aDatabase, lDatabase.Users.Count, string.Join(", ", lDatabase.Models.Select(m => m.Key + " (" + m.Value.Count + ")"))));
                return Results.Json(new { Users = lDatabase.Users.Select(u => new { u.Login, u.Uid }) });
            });
        }
    }
}
