// Stand-in for the DashScope chat model (OpenAI-style /chat/completions) and agent apps
// (/apps/{appId}/completion). No package answers as a model would: the answer is built from the
// question, and sent a word at a time when streamed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services
{
    internal class Chat
    {
        /// <summary>
        /// Questions asked so far, per "appId/session_id".
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> sessions = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Pieces are spaced by this fixed delay, while the real service sends them as they are
        /// generated.
        /// </summary>
        private const int pieceDelayMs = 80;

        private static Task Refuse(HttpContext c, int status, string message)
        {
            return StandInServices.WriteJson(c, new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = "invalid_request_error" } }, status);
        }

        private static async Task Sse(HttpContext c, string text)
        {
            await c.Response.WriteAsync(text);
            await c.Response.Body.FlushAsync();
        }

        /// <summary>
        /// Body {"messages":[{"role","content"}],"stream":bool,"model":m}; answers the last user message.
        /// </summary>
        internal async Task Completions(HttpContext c)
        {
            if (StandInServices.Bearer(c) == null)
            {
                await Refuse(c, 401, "Incorrect API key provided.");
                return;
            }
            JsonObject body = StandInServices.Parse(await StandInServices.ReadText(c.Request)) as JsonObject;
            string model = StandInServices.Str(body?["model"]);
            string question = (body?["messages"] as JsonArray)?.LastOrDefault(m => StandInServices.Str(m?["role"]) == "user") is JsonNode msg ? StandInServices.Str(msg["content"]) : null;
            if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(question))
            {
                await Refuse(c, 400, "model and a user message with content are required");
                return;
            }
            // Only the last user message is used and echoed; system and earlier messages, which
            // the real model reads, are ignored.
            string answer = "You asked: " + question.Trim();
            string id = "chatcmpl-" + Guid.NewGuid().ToString("N");
            long created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject Reply(string kind, JsonObject choice)
            {
                choice["index"] = 0;
                return new JsonObject { ["id"] = id, ["object"] = kind, ["created"] = created, ["model"] = model, ["choices"] = new JsonArray(choice) };
            }
            if (body["stream"] is JsonValue stream && stream.TryGetValue(out bool isStream) && isStream)
            {
                // The client skips line 0 and counts only lines with delta.content after it, so
                // the first line is the role line and every later line carries content.
                c.Response.ContentType = "text/event-stream";
                await Sse(c, "data: " + Reply("chat.completion.chunk", new JsonObject { ["delta"] = new JsonObject { ["role"] = "assistant", ["content"] = "" }, ["finish_reason"] = null }).ToJsonString(StandInServices.Opts) + "\n\n");
                foreach (string piece in StandInServices.Pieces(answer))
                {
                    await Task.Delay(pieceDelayMs);
                    await Sse(c, "data: " + Reply("chat.completion.chunk", new JsonObject { ["delta"] = new JsonObject { ["content"] = piece }, ["finish_reason"] = null }).ToJsonString(StandInServices.Opts) + "\n\n");
                }
                await Sse(c, "data: " + Reply("chat.completion.chunk", new JsonObject { ["delta"] = new JsonObject { ["content"] = "" }, ["finish_reason"] = "stop" }).ToJsonString(StandInServices.Opts) + "\n\ndata: [DONE]\n\n");
                return;
            }
            JsonObject reply = Reply("chat.completion", new JsonObject { ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = answer }, ["finish_reason"] = "stop" });
            // Usage counts whitespace-split words of that one question and the answer pieces, not
            // the real tokenizer's tokens over the whole prompt.
            int asked = question.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length, said = StandInServices.Pieces(answer).Count();
            reply["usage"] = new JsonObject { ["prompt_tokens"] = asked, ["completion_tokens"] = said, ["total_tokens"] = asked + said };
            await StandInServices.WriteJson(c, reply);
        }

        /// <summary>
        /// Body {"input":{"prompt","session_id","memory_id"},"parameters":{"incremental_output"}}.
        /// A missing or unknown session_id starts a new session; the answer recalls the session's
        /// previous question.
        /// </summary>
        internal async Task App(HttpContext c)
        {
            if (StandInServices.Bearer(c) == null)
            {
                await StandInServices.WriteJson(c, new JsonObject { ["code"] = "InvalidApiKey", ["message"] = "Invalid API-key provided." }, 401);
                return;
            }
            JsonObject body = StandInServices.Parse(await StandInServices.ReadText(c.Request)) as JsonObject;
            string prompt = StandInServices.Str(body?["input"]?["prompt"]);
            if (string.IsNullOrEmpty(prompt))
            {
                await StandInServices.WriteJson(c, new JsonObject { ["code"] = "InvalidParameter", ["message"] = "input.prompt is required" }, 400);
                return;
            }
            string appId = (string)c.Request.RouteValues["appId"];
            string sessionId = StandInServices.Str(body["input"]["session_id"]);
            if (string.IsNullOrEmpty(sessionId) || !sessions.ContainsKey(appId + "/" + sessionId))
            {
                sessionId = Guid.NewGuid().ToString("N");
            }
            List<string> asked = sessions.GetOrAdd(appId + "/" + sessionId, _ => new List<string>());
            string answer = "You asked: " + prompt.Trim();
            lock (asked)
            {
                if (asked.Count > 0)
                {
                    answer += "; before that you asked: " + asked[asked.Count - 1];
                }
                asked.Add(prompt.Trim());
            }
            string requestId = Guid.NewGuid().ToString();
            JsonObject Frame(string text, string finish)
            {
                return new JsonObject { ["output"] = new JsonObject { ["session_id"] = sessionId, ["finish_reason"] = finish, ["text"] = text }, ["request_id"] = requestId };
            }
            if (c.Request.Headers["X-DashScope-SSE"] != "enable")
            {
                await StandInServices.WriteJson(c, Frame(answer, "stop"));
                return;
            }
            // incremental_output false sends the whole text so far in each frame.
            bool incremental = body["parameters"]?["incremental_output"] is JsonValue inc && inc.TryGetValue(out bool b) && b;
            c.Response.ContentType = "text/event-stream";
            // ?whole holds every frame back and sends them with the stop frame in one write.
            bool whole = c.Request.Query.ContainsKey("whole");
            int id = 0;
            string sent = "", held = "";
            foreach (string piece in StandInServices.Pieces(answer))
            {
                sent += piece;
                held += "id:" + (++id) + "\nevent:result\n:HTTP_STATUS/200\ndata:" + Frame(incremental ? piece : sent, "null").ToJsonString(StandInServices.Opts) + "\n\n";
                if (whole) continue;
                await Sse(c, held);
                held = "";
                await Task.Delay(pieceDelayMs);
            }
            await Sse(c, held + "id:" + (++id) + "\nevent:result\n:HTTP_STATUS/200\ndata:" + Frame(incremental ? "" : sent, "stop").ToJsonString(StandInServices.Opts) + "\n\n");
        }
    }
}
