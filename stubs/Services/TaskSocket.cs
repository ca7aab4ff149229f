// Stand-in part: the WebSocket side of a DashScope speech task (the /tts and /asr stand-ins), whole
// messages in, JSON events and binary audio out.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services
{
    internal class TaskSocket
    {
        private readonly WebSocket ws;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The task_id of the running task, put in every event's header.
        /// </summary>
        internal string taskId = "";

        private TaskSocket(WebSocket ws)
        {
            this.ws = ws;
        }

        /// <summary>
        /// Accepts a WebSocket that carries "Authorization: bearer key"; refuses others with 400 or 401.
        /// </summary>
        internal static async Task<TaskSocket> Accept(HttpContext c)
        {
            if (!c.WebSockets.IsWebSocketRequest)
            {
                c.Response.StatusCode = 400;
                return null;
            }
            if (StandInServices.Bearer(c) == null)
            {
                c.Response.StatusCode = 401;
                return null;
            }
            return new TaskSocket(await c.WebSockets.AcceptWebSocketAsync());
        }

        /// <summary>
        /// The next whole message; Close when the client closes or goes away.
        /// </summary>
        internal async Task<(WebSocketMessageType type, byte[] data)> Receive()
        {
            MemoryStream message = new MemoryStream();
            byte[] buffer = new byte[8192];
            try
            {
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, r.Count);
                }
                while (!r.EndOfMessage);
                return (r.MessageType, message.ToArray());
            }
            catch (WebSocketException)
            {
                return (WebSocketMessageType.Close, null);
            }
        }

        /// <summary>
        /// The message as a JSON object with its header.action, else null.
        /// </summary>
        internal static JsonObject Instruction(WebSocketMessageType type, byte[] data, out string action)
        {
            JsonObject msg = type == WebSocketMessageType.Text ? StandInServices.Parse(Encoding.UTF8.GetString(data)) as JsonObject : null;
            action = StandInServices.Str(msg?["header"]?["action"]);
            return action == null ? null : msg;
        }

        /// <summary>
        /// Sends {"header":{"task_id","event","attributes"},"payload":{...}} as one text message.
        /// </summary>
        internal Task Event(string name, JsonObject payload = null)
        {
            JsonObject header = new JsonObject { ["task_id"] = taskId, ["event"] = name, ["attributes"] = new JsonObject() };
            return Send(new JsonObject { ["header"] = header, ["payload"] = payload ?? new JsonObject() }.ToJsonString(StandInServices.Opts), WebSocketMessageType.Text);
        }

        internal Task Failed(string code, string message)
        {
            JsonObject header = new JsonObject { ["task_id"] = taskId, ["event"] = "task-failed", ["error_code"] = code, ["error_message"] = message, ["attributes"] = new JsonObject() };
            return Send(new JsonObject { ["header"] = header, ["payload"] = new JsonObject() }.ToJsonString(StandInServices.Opts), WebSocketMessageType.Text);
        }

        internal Task Audio(byte[] pcm)
        {
            return Send(pcm, WebSocketMessageType.Binary);
        }

        private async Task Send(object data, WebSocketMessageType type)
        {
            byte[] bytes = data as byte[] ?? Encoding.UTF8.GetBytes((string)data);
            await sendLock.WaitAsync();
            try
            {
                if (ws.State == WebSocketState.Open)
                {
                    await ws.SendAsync(new ArraySegment<byte>(bytes), type, true, CancellationToken.None);
                }
            }
            catch (WebSocketException)
            {
                // The client went away; its receive loop ends on the next read.
            }
            finally
            {
                sendLock.Release();
            }
        }

        internal async Task Close()
        {
            if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
            {
                try
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch (WebSocketException)
                {
                }
            }
        }
    }
}
