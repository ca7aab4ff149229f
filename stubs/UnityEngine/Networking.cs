// Stand-in for the Unity engine: UnityWebRequest over HttpClient (and file:// or plain local
// paths), with download handlers whose text grows while the body streams in, and the texture,
// audio and asset-bundle requests on top of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT";
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        HttpResponseMessage response;
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) => this.url = url;
        public UnityWebRequest(string url, string method) : this(url) => this.method = method;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")));
            request.SetRequestHeader("Content-Type", contentType);
            return request;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public string GetResponseHeader(string name)
        {
            if (response == null) return null;
            if (response.Headers.TryGetValues(name, out var v) || response.Content.Headers.TryGetValues(name, out v)) return string.Join(", ", v);
            return null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            // When the timeout fires, the request ends in the OperationCanceledException branch
            // with the error "Request aborted"; Unity reports a timeout as "Request timeout".
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Send);
            return operation;
        }

        async Task Send()
        {
            try
            {
                if (IsLocal(out string path))
                {
                    if (!File.Exists(path)) throw new HttpRequestException("Cannot connect to destination host");
                    byte[] bytes = File.ReadAllBytes(path);
                    downloadHandler?.Receive(bytes, bytes.Length);
                    responseCode = 200;
                    Finish(Result.Success, null);
                    return;
                }
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(h.Key);
                        message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)response.StatusCode;
                using (Stream body = await response.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buffer = new byte[8192];
                    int n;
                    while ((n = await body.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        downloadHandler?.Receive(buffer, n);
                }
                if (responseCode >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase);
                else Finish(Result.Success, null);
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, "Request aborted");
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is UnauthorizedAccessException)
            {
                // Every HttpRequestException, including a failed name lookup, gives "Cannot
                // connect to destination host"; Unity reports a host it cannot resolve as "Cannot
                // resolve destination host".
                Finish(Result.ConnectionError, e is HttpRequestException ? "Cannot connect to destination host" : e.Message);
            }
        }

        bool IsLocal(out string path)
        {
            path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(new Uri(url).LocalPath);
                return true;
            }
            return !url.Contains("://");
        }

        void Finish(Result outcome, string message)
        {
            lock (cancel)
            {
                if (operation.isDone) return;
                if (downloadHandler != null && !downloadHandler.Complete(outcome == Result.Success, out string failure))
                {
                    outcome = Result.DataProcessingError;
                    message = failure;
                }
                result = outcome;
                error = message;
                operation.Done();
            }
        }

        public void Abort()
        {
            cancel.Cancel();
            if (operation != null) Finish(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            if (operation != null && !operation.isDone) Abort();
            response?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Done() => SetDone();
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Does nothing in this stub; Unity's Dispose releases the handler's native memory.
        /// </summary>
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    /// <summary>Keeps the bytes received so far; data and text can be read while the body streams in.</summary>
    public abstract class DownloadHandler : IDisposable
    {
        readonly MemoryStream received = new MemoryStream();
        volatile bool complete;

        public bool isDone => complete;

        public byte[] data
        {
            get { lock (received) return received.ToArray(); }
        }

        public string text => System.Text.Encoding.UTF8.GetString(data);

        internal void Receive(byte[] buffer, int count)
        {
            lock (received) received.Write(buffer, 0, count);
        }

        /// <summary>Called once all data is in; false with a message when it can't be turned into content.</summary>
        internal bool Complete(bool process, out string failure)
        {
            failure = null;
            bool ok = !process || Process(data, out failure);
            complete = true;
            return ok;
        }

        protected virtual bool Process(byte[] bytes, out string failure)
        {
            failure = null;
            return true;
        }

        /// <summary>
        /// Does nothing in this stub, so data and text stay readable after Dispose; Unity's Dispose
        /// releases the native buffer.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        protected override bool Process(byte[] bytes, out string failure)
        {
            texture = new Texture2D(2, 2);
            failure = texture.LoadImage(bytes) ? null : "Failed to decode the texture";
            return failure == null;
        }

        /// <summary>
        /// This stub makes no state check, so an unfinished request gives a null texture, where
        /// Unity's GetContent throws InvalidOperationException; the audio and asset-bundle
        /// GetContent below behave the same way here.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType type;
        readonly string name;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            type = audioType;
            name = Path.GetFileNameWithoutExtension(uri);
        }

        public AudioClip audioClip { get; private set; }

        protected override bool Process(byte[] bytes, out string failure)
        {
            audioClip = AudioDecoder.Decode(bytes, type, name);
            failure = audioClip == null ? "Failed to decode the audio of type " + type : null;
            return audioClip != null;
        }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string fileName;

        public DownloadHandlerAssetBundle(string uri) => fileName = Path.GetFileName(uri);

        public AssetBundle assetBundle { get; private set; }

        protected override bool Process(byte[] bytes, out string failure)
        {
            // The downloaded bytes are ignored, and the bundle is looked up by the URL's file name
            // through AssetBundle.Find; Unity builds the bundle from the downloaded data.
            assetBundle = AssetBundle.Find(fileName);
            failure = assetBundle == null ? "The AssetBundle '" + fileName + "' can't be loaded because it is not a valid AssetBundle." : null;
            return assetBundle != null;
        }

        public static AssetBundle GetContent(UnityWebRequest www) => ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri), null);
    }
}
