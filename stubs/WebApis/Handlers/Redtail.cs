// Stands in for the Redtail CRM public API v1 that 063_VelnoRa calls:
//   GET https://dev.otw.redtailtechnology.com/api/public/v1/contacts?page=n (pages from 1)
//       header Authorization: Userkeyauth Base64("<api key>:<user key>");
//       header include: "addresses,phones,emails,..." (only the lists named there are in the answer)
//       -> {"contacts": [{id, full_name, company_name, addresses?, phones?, emails?}], "meta": {total_records, total_pages}}:
//       the user's contacts in the order put in, PageSize (default 100) a page; 401 {message} for an unknown key pair.
// Control: POST /_control/redtail/users {ApiKey, UserKey, PageSize?, Contacts: [{id, full_name, phones: [{number}], ...}]}
// The plug-in gets the api key from the token service: /_control/crm/redtail/apikey {ApiKey}.

using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TRedtail : IStandIn
    {
        private class TUser
        {
            public int PageSize;
            public List<JsonObject> Contacts = new List<JsonObject>();
        }

        private static readonly string[] cLists = { "addresses", "phones", "emails" };
        private readonly ConcurrentDictionary<string, TUser> mUsers = new ConcurrentDictionary<string, TUser>();

        public string Name => "redtail";
        public string[] Hosts => new[] { "dev.otw.redtailtechnology.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/api/public/v1/contacts", (HttpRequest aRequest) =>
            {
                string lHeader = aRequest.Headers.Authorization.ToString();
                lHeader = lHeader.StartsWith("Userkeyauth ", StringComparison.OrdinalIgnoreCase) ? lHeader.Substring(12).Trim() : "";
                string lKeys;
                try
                {
                    lKeys = Encoding.Latin1.GetString(Convert.FromBase64String(lHeader));
                }
                catch (FormatException)
                {
                    lKeys = "";
                }
                if (!mUsers.TryGetValue(lKeys, out TUser lUser))
                {
                    TStandIn.Print(Name, "contacts refused for " + lKeys);
                    return Results.Json(new { message = "Invalid API key or user key" }, statusCode: 401);
                }
                string[] lInclude = aRequest.Headers["include"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                int lPage = int.TryParse(aRequest.Query["page"], out int lP) && lP > 0 ? lP : 1;
                int lPages = (lUser.Contacts.Count + lUser.PageSize - 1) / lUser.PageSize;
                JsonArray lContacts = new JsonArray(lUser.Contacts.Skip((lPage - 1) * lUser.PageSize).Take(lUser.PageSize).Select(c =>
                {
                    JsonObject lContact = (JsonObject)c.DeepClone();
                    foreach (string lList in cLists.Where(l => !lInclude.Contains(l)))
                    {
                        lContact.Remove(lList);
                    }
                    return (JsonNode)lContact;
                }).ToArray());
                TStandIn.Print(Name, string.Format("contacts page {0} of {1} (include {2}): {3}", lPage, lPages, string.Join(",", lInclude), lContacts.Count));
                return Results.Json(new JsonObject
                {
                    ["contacts"] = lContacts,
                    ["meta"] = new JsonObject { ["total_records"] = lUser.Contacts.Count, ["total_pages"] = lPages }
                });
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/users", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TUser lUser = new TUser { PageSize = (int?)lBody["PageSize"] ?? 100 };
                lUser.Contacts.AddRange((lBody["Contacts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(c => (JsonObject)c.DeepClone()));
                mUsers[(string)lBody["ApiKey"] + ":" + (string)lBody["UserKey"]] = lUser;
                TStandIn.Print(Name, string.Format("user {0} put in with {1} contacts", (string)lBody["UserKey"], lUser.Contacts.Count));
                return Results.Json(new { Contacts = lUser.Contacts.Count });
            });
        }
    }
}
