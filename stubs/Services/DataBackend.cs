// Stand-in for the SpacePlayer data backend that DataCatcher and WeChatActiveUsersListCatcher poll:
// it answers each path with the result that was put there for the params the request carries.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services
{
    internal class DataBackend
    {
        /// <summary>
        /// Keyed by path and conditions: the params a request must carry to get that result.
        /// </summary>
        private readonly ConcurrentDictionary<string, (string path, KeyValuePair<string, string>[] when, JsonNode result)> results = new ConcurrentDictionary<string, (string, KeyValuePair<string, string>[], JsonNode)>();

        /// <summary>
        /// "/data/user/count/" and "/data/user/count" are the same path "/user/count".
        /// </summary>
        private static string PathOf(HttpContext c)
        {
            return "/" + ((string)c.Request.RouteValues["path"] ?? "").Trim('/');
        }

        /// <summary>
        /// PUT /data/{path}?k=v...: any JSON body becomes the result of that path for requests whose
        /// params include all the query's pairs (any request, with no query).
        /// </summary>
        internal async Task Put(HttpContext c)
        {
            JsonNode body = StandInServices.Parse(await StandInServices.ReadText(c.Request));
            if (body == null)
            {
                await StandInServices.WriteJson(c, new JsonObject { ["code"] = 0, ["errMsg"] = "the body is not JSON" }, 400);
                return;
            }
            KeyValuePair<string, string>[] when = c.Request.Query.OrderBy(q => q.Key).Select(q => KeyValuePair.Create(q.Key, (string)q.Value)).ToArray();
            results[PathOf(c) + "?" + string.Join("&", when)] = (PathOf(c), when, body);
            await StandInServices.WriteJson(c, new JsonObject { ["code"] = 1, ["result"] = body.DeepClone() });
        }

        /// <summary>
        /// GET or POST /data/{path} with a flat JSON object of string pairs (or no body) and query
        /// pairs as params; the result put with the most conditions that the params all meet.
        /// </summary>
        internal async Task Get(HttpContext c)
        {
            string text = await StandInServices.ReadText(c.Request);
            JsonObject query = text.Trim() == "" ? new JsonObject() : StandInServices.Parse(text) as JsonObject;
            foreach (var q in c.Request.Query)
            {
                if (query != null) query[q.Key] = (string)q.Value;
            }
            var found = results.Values.Where(r => r.path == PathOf(c) && r.when.All(w => StandInServices.Str(query?[w.Key]) == w.Value)).OrderByDescending(r => r.when.Length).FirstOrDefault();
            JsonObject answer;
            if (query == null || query.Any(kv => StandInServices.Str(kv.Value) == null))
            {
                answer = new JsonObject { ["code"] = 0, ["errMsg"] = "the params are not a JSON object of string pairs: " + text };
            }
            else if (found.result == null)
            {
                answer = new JsonObject { ["code"] = 0, ["errMsg"] = "no data for " + PathOf(c) + " with " + query.ToJsonString(StandInServices.Opts) };
            }
            else
            {
                answer = new JsonObject { ["code"] = 1, ["result"] = found.result.DeepClone() };
            }
            await StandInServices.WriteJson(c, answer);
        }
    }
}
