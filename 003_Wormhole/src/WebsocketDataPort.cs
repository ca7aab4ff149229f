/*
 * Wraps a ClientWebSocket as a data port driven from Unity coroutines. InitializePort tears down
 * any previous socket and connects asynchronously. Until the handshake finishes IsOpen is false,
 * and every send or receive checks it first and reports through failedAction when the socket is
 * not open. Sends and receives start a socket task, wait on it with WaitUntil, then report through
 * callbacks. The two receive coroutines share receiveCts, so starting either one, or calling
 * ClearTask, stops the one running before.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Wormhole
{
    public class WebsocketDataPort : DataPortBase
    {
        internal ClientWebSocket webSocket;

        /// <summary>
        /// Holds the latest SendText task so that the coroutine can poll its completion.
        /// </summary>
        Task sendTask;
        /// <summary>
        /// Belongs to whichever receive coroutine started last. The coroutines compare it with
        /// their own source to tell when they have been replaced.
        /// </summary>
        CancellationTokenSource receiveCts;

        /// <summary>
        /// False before ConnectAsync finishes, after a failed connect, and once a close frame has
        /// been answered.
        /// </summary>
        public override bool IsOpen => webSocket != null && webSocket.State == WebSocketState.Open;

        /// <summary>
        /// Declared async void, so it returns to the caller at the await on ConnectAsync and cannot
        /// be awaited. Poll IsOpen before sending or receiving.
        /// </summary>
        public async void InitializePort(string url, Dictionary<string, string> headerValueDic)
        {
            if (webSocket != null)
            {
                try
                {
                    // Waits synchronously for the close handshake so the old socket is released
                    // before a new one is built. A failure here is only logged.
                    webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                    webSocket.Dispose();
                    webSocket = null;
                }
                catch (Exception e)
                {
                    Debug.Log("重置数据站。" + e.Message);
                }
            }

            // An empty url just tears down the old socket and leaves webSocket null.
            if (string.IsNullOrEmpty(url))
                return;

            webSocket = new ClientWebSocket();

            // headerValueDic must not be null. The headers are set before ConnectAsync because
            // they are sent with the opening handshake.
            foreach (var kp in headerValueDic)
            {
                webSocket.Options.SetRequestHeader(kp.Key, kp.Value);
            }

            try
            {
                await webSocket.ConnectAsync(new Uri(url), CancellationToken.None);
                Debug.Log("WebSocket connected.");
            }
            catch (Exception e)
            {
                // A failed connect is only logged. webSocket stays assigned but not Open, so later
                // calls report failure through IsOpen.
                Debug.LogError($"WebSocket connection failed: {e.Message}");
                
            }
        }

        public IEnumerator SendText(string text, Action<string> doneAction = null, Action<string> failedAction = null)
        {
            if (!IsOpen)
            {
                failedAction?.Invoke("WebSocket不存在或没有开启"); yield break;
            }


            // The text is sent as one UTF-8 text frame with endOfMessage true, so it forms a
            // single message.
            byte[] byteBuffer = Encoding.UTF8.GetBytes(text);

            ArraySegment<byte> bytesToSend = new ArraySegment<byte>(byteBuffer);

            sendTask = webSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);

            // WaitUntil polls once per frame, so the callbacks run on the main thread one or more
            // frames after the send completes.
            yield return new WaitUntil(() => sendTask.IsCompleted);

            if (sendTask.Status == TaskStatus.RanToCompletion)
            {
                doneAction?.Invoke("发送状态："+ sendTask.Status);
            }
            else if(sendTask.Exception != null)
            {
                // A cancelled send has no exception, so it invokes neither callback.
                failedAction?.Invoke("websocket指令发送失败: " + sendTask.Exception.Message);

            }
        }


        public IEnumerator SendBytes(byte[] byteBuffer, Action<string> doneAction = null, Action<string> failedAction = null)
        {
            if (!IsOpen)
            {
                failedAction?.Invoke("WebSocket不存在或没有开启"); yield break;
            }

            ArraySegment<byte> bytesToSend = new ArraySegment<byte>(byteBuffer);

            // Unlike in SendText, the task is local, so overlapping byte sends do not share the
            // field.
            var sendTask = webSocket.SendAsync(bytesToSend, WebSocketMessageType.Binary, true, CancellationToken.None);

            yield return new WaitUntil(() => sendTask.IsCompleted);

            if (sendTask.Status == TaskStatus.RanToCompletion)
            {
                Debug.Log("Data sent successfully.");
                doneAction?.Invoke("Data sent successfully." + "SendTask.Status：" + sendTask.Status);
            }
            else if(sendTask.Status == TaskStatus.Faulted)
            {
                Debug.LogError("Error sending data: " + sendTask.Exception.Message);
                failedAction?.Invoke("Error sending data: " + sendTask.Exception.Message);
            }
            else
            {
                Debug.Log($"receiveTask.Status = " + sendTask.Status.ToString());
            }
        }

        // 持续的接收
        public IEnumerator ReceiveBytes(Action<byte[]> doneAction = null, Action<string> failedAction = null, bool loop = true, int chunkSize = 2048)
        {
            if (!IsOpen)
            {
                failedAction?.Invoke("WebSocket不存在或没有开启"); yield break;
            }

            /// 中断之前的接收  
            InterruptReceive();

            CancellationTokenSource cts = receiveCts = new CancellationTokenSource();
            // pieces persists across passes, so the fragments of one message build up in it. Each
            // new coroutine starts with an empty list.
            List<byte> pieces = new List<byte>();

            bool onceAtLeast = true;
            // Like ReceiveString, this loop stops when the socket leaves the Open state.
            while ((loop || onceAtLeast) && IsOpen)
            {
                // InterruptReceive, or a newer receive, replaces this loop's receiveCts, which
                // makes it stop at its next pass.
                if (receiveCts != cts)
                    break;

                // With loop false the body runs until one whole message is in.
                onceAtLeast = false;

                // A message longer than chunkSize arrives in pieces over several passes. They are
                // gathered until EndOfMessage, and only the whole message goes to doneAction.
                var bytes = new ArraySegment<byte>(new byte[chunkSize]);

                // Whenever the loop reaches this point, receiveCts is still its own source, so
                // InterruptReceive can cancel this pending receive.
                var receiveTask = webSocket.ReceiveAsync(bytes, receiveCts.Token);

                yield return new WaitUntil(() => receiveTask.IsCompleted);

                if (receiveTask.Status == TaskStatus.RanToCompletion)
                {
                    WebSocketReceiveResult result = receiveTask.Result;
                    // A close frame is reported as a failure and answered with a blocking close.
                    // After that the socket is no longer Open, and the loop ends.
                    if (result.CloseStatus.HasValue)
                    {
                        Debug.Log($"WebSocket closed with status: {result.CloseStatus.Value}");
                        failedAction?.Invoke($"WebSocket closed with status: {result.CloseStatus.Value}");
                        webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                    }
                    else
                    {
                        var data = new byte[result.Count];
                        // Only the first result.Count bytes of the chunk hold data. For example, a
                        // 300-byte message with chunkSize 2048 copies 300 bytes.
                        for (int i = 0, _count = result.Count, _bytesCount = bytes.Count; i < _count && i < _bytesCount; i++)
                        {
                            data[i] = bytes.Array[bytes.Offset + i];
                        }

                        pieces.AddRange(data);
                        onceAtLeast = !result.EndOfMessage;
                        if (result.EndOfMessage)
                        {
                            // ToArray gives the callback its own array, so clearing the list
                            // afterwards does not affect it.
                            doneAction?.Invoke(pieces.ToArray());
                            pieces.Clear();
                        }
                    }
                }
                else if (receiveTask.Status == TaskStatus.Faulted)
                {
                    // With loop true, a faulted receive does not end the loop, and the next pass
                    // tries again while the socket stays Open.
                    Debug.LogError("Error receiving message: " + receiveTask.Exception.Message);
                    failedAction?.Invoke("Error receiving message: " + receiveTask.Exception.Message);
                }
                else
                {
                    // A cancelled receive, as after InterruptReceive, lands here and is only
                    // logged.
                    Debug.Log($"receiveTask.Status = " + receiveTask.Status.ToString());
                }

                yield return null;
            }
        }


        /// <summary>
        /// Cancels and disposes the current receive source, then clears the field. A running
        /// receive loop then finds the field differs from its own source and stops.
        /// </summary>
        void InterruptReceive()
        {
            if (receiveCts != null && !receiveCts.IsCancellationRequested)
            {
                receiveCts.Cancel();
                receiveCts.Dispose();
                receiveCts = null;
            }
        }

        // 持续的接收
        public IEnumerator ReceiveString(Action<string> doneAction = null, Action<string> failedAction = null, bool loop = true, int chunkSize = 2048)
        {
            if (!IsOpen)
            {
                failedAction?.Invoke("WebSocket不存在或没有开启"); yield break;
            }

            /// 中断之前的接收  
            InterruptReceive();

            CancellationTokenSource cts = receiveCts = new CancellationTokenSource();
            List<byte> pieces = new List<byte>();

            bool onceAtLeast = true;
            // This loop stops when the socket leaves the Open state, for example after the close
            // handshake just below, and, as ReceiveBytes, when a newer receive replaces its token.
            while ((loop || onceAtLeast) && webSocket.State == WebSocketState.Open && receiveCts == cts)
            {
                onceAtLeast = false;

                var bytes = new ArraySegment<byte>(new byte[chunkSize]);

                // InterruptReceive cancels a pending string receive through this token.
                var receiveTask = webSocket.ReceiveAsync(bytes, cts.Token);

                yield return new WaitUntil(() => receiveTask.IsCompleted);

                if (receiveTask.Status == TaskStatus.RanToCompletion)
                {
                    WebSocketReceiveResult result = receiveTask.Result;
                    if (result.CloseStatus.HasValue)
                    {
                        // The close frame is reported through failedAction, then answered with a
                        // blocking close so that the loop condition fails.
                        failedAction?.Invoke($"WebSocke关闭状态: {result.CloseStatus.Value}");
                        webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                    }
                    else
                    {
                        // The pieces are decoded once the message is whole, so a multi-byte UTF-8
                        // character split across two receives decodes intact.
                        pieces.AddRange(bytes.Slice(0, result.Count));
                        onceAtLeast = !result.EndOfMessage;
                        if (result.EndOfMessage)
                        {
                            string message = Encoding.UTF8.GetString(pieces.ToArray());
                            doneAction?.Invoke(message);
                            pieces.Clear();
                        }
                    }
                }
                else
                {
                    // This branch covers both faulted and cancelled receives. A cancelled receive
                    // has no exception, so its message ends after the prefix.
                    failedAction?.Invoke("接收消息出错: " + receiveTask.Exception?.Message);
                }
            }
        }

        public void ClearTask()
        {
            InterruptReceive();
        }


        public override void ClosePort()
        {
            // Skipped when there is no socket or it is already Closed. A socket closed by a close
            // frame inside a receive loop is not disposed here.
            if (webSocket != null && webSocket.State != WebSocketState.Closed)
            {
                try
                {
                    // 关闭WebSocket连接
                    webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                    // 释放资源
                    webSocket.Dispose();

                    Debug.Log("数据站套接字关闭.");
                }
                catch (Exception e)
                {
                    Debug.Log("数据站套接字关闭." + e.Message);
                }
            }
        }


    }
}
