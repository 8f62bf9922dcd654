// Stands in for the progress URL of a scheduler task (004_BELMEVIO/src/TProgressUrlClient.cs):
//   POST <ProgressUrl> {"UpdateId", "Message": "<JSON text of {IntegrationGuid, Reference, TaskStatus, ProgressInfo}>"}
//   DELETE <ProgressUrl>?UpdateId=<UpdateReference>   (the task's progress is over)
// Any path of https://progress.velvovik.com records the message.
// Control: GET /_control/progress/messages?updateId=<UpdateReference> -> [{Method, Path, UpdateId, Message}]

using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WebApis
{
    public class TProgressUrl : IStandIn
    {
        private readonly ConcurrentQueue<(string Method, string Path, string UpdateId, JsonNode Message)> mMessages = new ConcurrentQueue<(string, string, string, JsonNode)>();

        public string Name => "progress";
        public string[] Hosts => new[] { "progress.velvovik.com" };

        public void MapApi(IEndpointRouteBuilder aApi)
        {
            aApi.MapPost("/{**aPath}", async (HttpRequest aRequest) =>
            {
                JsonObject lBody = await TStandIn.ReadJson(aRequest);
                string lUpdateId = (string)lBody["UpdateId"];
                string lText = (string)lBody["Message"];
                JsonNode lMessage = lText == null ? null : JsonNode.Parse(lText);
                if (lUpdateId == null || lMessage == null)
                {
                    return Results.BadRequest(new { Error = "UpdateId and Message are required" });
                }
                mMessages.Enqueue(("POST", aRequest.Path, lUpdateId, lMessage));
                TStandIn.Print(Name, string.Format("update {0}: {1} {2}", lUpdateId, (string)lMessage["TaskStatus"], lMessage["ProgressInfo"]?.ToJsonString()));
                return Results.Ok();
            });
            aApi.MapDelete("/{**aPath}", (HttpRequest aRequest) =>
            {
                string lUpdateId = aRequest.Query["UpdateId"];
                mMessages.Enqueue(("DELETE", aRequest.Path, lUpdateId, null));
                TStandIn.Print(Name, "update " + lUpdateId + ": progress removed");
                return Results.Ok();
            });
        }

        public void MapControl(IEndpointRouteBuilder aControl)
        {
            aControl.MapGet("/messages", ([Microsoft.AspNetCore.Mvc.FromQuery(Name = "updateId")] string aUpdateId) => Results.Json(mMessages.Where(m => aUpdateId == null || m.UpdateId == aUpdateId)
                .Select(m => new { m.Method, m.Path, m.UpdateId, m.Message }).ToList()));
        }
    }
}
