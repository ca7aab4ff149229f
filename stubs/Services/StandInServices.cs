// Stand-in for the outside servers the project's code talks to (DashScope chat, agent apps, speech
// synthesis and recognition, the Bailian knowledge base, the SpacePlayer data backend), on 127.0.0.1.
// Point the Inspector url fields at http://127.0.0.1:<port> plus one of these paths:
//   POST     /chat/completions                      chat, OpenAI style; "stream":true answers SSE pieces
//   POST     /apps/{appId}/completion[?whole]       agent app: SSE frames with session_id, sessions kept;
//                                                   ?whole sends the whole answer, stop frame and all, in one write
//   WS       /tts                                   run-task/continue-task/finish-task -> espeak-ng PCM
//   WS       /asr                                   run-task, PCM frames, finish-task -> pocketsphinx sentences
//   POST     /kb/{workspaceId}/datacenter/category/{categoryId}   upload lease (apiUrl = .../kb)
//   POST     /kb/upload/{leaseId}                   the leased upload: multipart, part "file"
//   PUT      /kb/{workspaceId}/datacenter/file       adds the uploaded file, answers its FileId
//   GET      /kb/{workspaceId}/datacenter/file/{fileId}   the stored bytes
//   PUT      /data/{*path}[?k=v&...]                its JSON body becomes the result of that path (for those params)
//   GET|POST /data/{*path}                          query or body params -> {"code":1,"result":...}, or code 0 and errMsg (hostUrl = .../data)
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Services
{
    /// <summary>
    /// Starts the stand-in servers; tests call Start in-process and read the address from app.Urls.
    /// </summary>
    public static class StandInServices
    {
        internal static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Port 0 takes a free port. The app is started; StopAsync it when done. Each app keeps
        /// its own data, sessions and files.
        /// </summary>
        public static WebApplication Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();
            app.UseWebSockets();
            Chat chat = new Chat();
            KnowledgeBase kb = new KnowledgeBase();
            DataBackend data = new DataBackend();
            app.MapPost("/chat/completions", chat.Completions);
            app.MapPost("/apps/{appId}/completion", chat.App);
            app.Map("/tts", Speech.Tts);
            app.Map("/asr", Speech.Asr);
            app.MapPost("/kb/{workspaceId}/datacenter/category/{categoryId?}", kb.Lease);
            app.MapPost("/kb/upload/{leaseId}", kb.Upload);
            app.MapPut("/kb/{workspaceId}/datacenter/file", kb.AddFile);
            app.MapGet("/kb/{workspaceId}/datacenter/file/{fileId}", kb.GetFile);
            app.MapPut("/data/{**path}", data.Put);
            app.MapMethods("/data/{**path}", new[] { "GET", "POST" }, data.Get);
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult(); // off the frame loop's context, whose posts only Frame runs
            return app;
        }

        /// <summary>
        /// The string of a JSON string value, else null.
        /// </summary>
        internal static string Str(JsonNode node)
        {
            return node is JsonValue v && v.TryGetValue(out string s) ? s : null;
        }

        internal static int Int(JsonNode node, int fallback)
        {
            return node is JsonValue v && v.TryGetValue(out int i) ? i : fallback;
        }

        internal static JsonNode Parse(string text)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static async Task<string> ReadText(HttpRequest request)
        {
            using StreamReader reader = new StreamReader(request.Body);
            return await reader.ReadToEndAsync();
        }

        internal static async Task WriteJson(HttpContext c, JsonNode node, int status = 200)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json; charset=utf-8";
            await c.Response.WriteAsync(node.ToJsonString(Opts));
        }

        /// <summary>
        /// The key of an "Authorization: Bearer key" header (any case), else null.
        /// </summary>
        internal static string Bearer(HttpContext c)
        {
            string auth = c.Request.Headers.Authorization;
            if (auth == null || !auth.StartsWith("bearer ", System.StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string key = auth.Substring(7).Trim();
            return key == "" ? null : key;
        }

        /// <summary>
        /// Splits a text into pieces of one word, or two CJK characters, keeping the spaces, so
        /// the pieces joined give the text back.
        /// </summary>
        internal static IEnumerable<string> Pieces(string text)
        {
            foreach (Match m in Regex.Matches(text, @"\s*(?:[\u2E80-\u9FFF\uFF00-\uFFEF]{1,2}|[^\s\u2E80-\u9FFF\uFF00-\uFFEF]+)\s*"))
            {
                yield return m.Value;
            }
        }
    }
}
