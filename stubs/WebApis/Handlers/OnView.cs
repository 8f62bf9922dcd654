// Stands in for the OnView API (https://api.onview.nl) that 027_BelroVia calls, with Basic authentication
// (user name and password of an account put in; 401 otherwise):
//   GET /api/companies[?offset=&limit=]            -> {NextPage, Content: [{Guid, Bedrijfsnaam}]}: the account's companies
//   GET /api/{guid}/contact[?offset=&limit=]       -> {NextPage, Content: [contacts]}
//   GET /api/{guid}/client[?offset=&limit=]        -> {NextPage, Content: [clients]}
//   limit defaults to the page size put in (100 when none); NextPage is the URL of the following page after
//   every full page (so a full last page links to an empty one), null after a page that is not full. A company
//   the account does not reach is answered 401.
// Control: POST /_control/onview/accounts {Username, Password, PageSize?, Companies: [{Guid, Bedrijfsnaam,
//          Contacts: [...], Clients: [...]}]} (puts in or replaces the account)

using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TOnView : IStandIn
    {
        private class TAccount
        {
            public string Password;
            public int PageSize;
            public List<JsonObject> Companies;
        }

        private readonly ConcurrentDictionary<string, TAccount> mAccounts = new ConcurrentDictionary<string, TAccount>();

        public string Name => "onview";
        public string[] Hosts => new[] { "api.onview.nl" };

        /// <summary>The account of the request's Basic credentials, or null.</summary>
        private TAccount Authorized(HttpRequest aRequest)
        {
            string lHeader = aRequest.Headers.Authorization.ToString();
            if (!lHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string[] lParts = Encoding.ASCII.GetString(Convert.FromBase64String(lHeader.Substring(6).Trim())).Split(':', 2);
            return lParts.Length == 2 && mAccounts.TryGetValue(lParts[0], out TAccount lAccount) && lAccount.Password == lParts[1] ? lAccount : null;
        }

        private IResult Page(HttpRequest aRequest, TAccount aAccount, IEnumerable<JsonNode> aRecords, string aWhat)
        {
            int lOffset = int.TryParse(aRequest.Query["offset"], out int lValue) && lValue > 0 ? lValue : 0;
            int lLimit = int.TryParse(aRequest.Query["limit"], out lValue) && lValue > 0 ? lValue : aAccount.PageSize;
            List<JsonNode> lAll = aRecords.ToList();
            JsonNode[] lPage = lAll.Skip(lOffset).Take(lLimit).Select(r => r?.DeepClone()).ToArray();
            string lNext = lPage.Length == lLimit ? string.Format("https://api.onview.nl{0}?offset={1}&limit={2}", aRequest.Path, lOffset + lLimit, lLimit) : null;
            TStandIn.Print(Name, string.Format("{0} offset {1}: {2} of {3}", aWhat, lOffset, lPage.Length, lAll.Count));
            return Results.Json(new JsonObject { ["NextPage"] = lNext, ["Content"] = new JsonArray(lPage) });
        }

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapGet("/api/companies", (HttpRequest aRequest) =>
            {
                TAccount lAccount = Authorized(aRequest);
                return lAccount == null
                    ? Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401)
                    : Page(aRequest, lAccount, lAccount.Companies.Select(c => (JsonNode)new JsonObject { ["Guid"] = c["Guid"]?.DeepClone(), ["Bedrijfsnaam"] = c["Bedrijfsnaam"]?.DeepClone() }), "companies");
            });
            aApi.MapGet("/api/{aGuid}/{aKind:regex(^(contact|client)$)}", (string aGuid, string aKind, HttpRequest aRequest) =>
            {
                TAccount lAccount = Authorized(aRequest);
                JsonObject lCompany = lAccount?.Companies.FirstOrDefault(c => string.Equals((string)c["Guid"], aGuid, StringComparison.OrdinalIgnoreCase));
                if (lCompany == null)
                {
                    return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
                }
                JsonArray lRecords = lCompany[aKind == "contact" ? "Contacts" : "Clients"] as JsonArray ?? new JsonArray();
                return Page(aRequest, lAccount, lRecords, aGuid + " " + aKind);
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapPost("/accounts", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                TAccount lAccount = new TAccount
                {
                    Password = (string)lBody["Password"],
                    PageSize = (int?)lBody["PageSize"] ?? 100,
                    Companies = (lBody["Companies"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(c => (JsonObject)c.DeepClone()).ToList()
                };
                mAccounts[(string)lBody["Username"] ?? ""] = lAccount;
                TStandIn.Print(Name, string.Format("account {0} put in with {1} companies", (string)lBody["Username"], lAccount.Companies.Count));
                return Results.Json(new { Companies = lAccount.Companies.Count });
            });
        }
    }
}
