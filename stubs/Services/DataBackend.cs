// Stand-in for the SpacePlayer data backend that DataCatcher and WeChatActiveUsersListCatcher poll:
// it answers each path with the result that was put there.
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services
{
    internal class DataBackend
    {
        private readonly ConcurrentDictionary<string, JsonNode> results = new ConcurrentDictionary<string, JsonNode>();

        /// <summary>
        /// "/data/user/count/" and "/data/user/count" are the same path "/user/count".
        /// </summary>
        private static string PathOf(HttpContext c)
        {
            return "/" + ((string)c.Request.RouteValues["path"] ?? "").Trim('/');
        }

        /// <summary>
        /// PUT /data/{path}: any JSON body becomes the result of that path.
        /// </summary>
        internal async Task Put(HttpContext c)
        {
            JsonNode body = StandInServices.Parse(await StandInServices.ReadText(c.Request));
            if (body == null)
            {
                await StandInServices.WriteJson(c, new JsonObject { ["code"] = 0, ["errMsg"] = "the body is not JSON" }, 400);
                return;
            }
            results[PathOf(c)] = body;
            await StandInServices.WriteJson(c, new JsonObject { ["code"] = 1, ["result"] = body.DeepClone() });
        }

        /// <summary>
        /// GET or POST /data/{path} with a flat JSON object of string pairs (or no body).
        /// </summary>
        internal async Task Get(HttpContext c)
        {
            string text = await StandInServices.ReadText(c.Request);
            JsonObject query = text.Trim() == "" ? new JsonObject() : StandInServices.Parse(text) as JsonObject;
            JsonNode result;
            JsonObject answer;
            if (query == null || query.Any(kv => StandInServices.Str(kv.Value) == null))
            {
                answer = new JsonObject { ["code"] = 0, ["errMsg"] = "the params are not a JSON object of string pairs: " + text };
            }
            else if (!results.TryGetValue(PathOf(c), out result))
            {
                answer = new JsonObject { ["code"] = 0, ["errMsg"] = "no data for " + PathOf(c) };
            }
            else
            {
                answer = new JsonObject { ["code"] = 1, ["result"] = result.DeepClone() };
            }
            await StandInServices.WriteJson(c, answer);
        }
    }
}
