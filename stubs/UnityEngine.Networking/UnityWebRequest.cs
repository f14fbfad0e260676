// Stand-in for the engine's HTTP client (UnityWebRequest): the request is sent for real through
// System.Net.Http.HttpClient and completes in the frame loop, as the engine's does.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Dispose does nothing on these handlers, unlike the engine, which releases the native buffer
    /// a handler owns.
    /// </summary>
    public abstract class UploadHandler : IDisposable { internal byte[] bytes; public string contentType { get; set; } public byte[] data => bytes; public void Dispose() { } }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { bytes = data; } }
    public abstract class DownloadHandler : IDisposable { internal byte[] bytes = new byte[0]; public byte[] data => bytes; public string text => Encoding.UTF8.GetString(bytes); public void Dispose() { } }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> handlers;
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed { add { if (isDone) value(this); else handlers += value; } remove => handlers -= value; }
        internal void Finish() { isDone = true; var h = handlers; handlers = null; h?.Invoke(this); }
    }
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        /// <summary>
        /// Every request here shares one HttpClient and times out after sixty seconds, whereas the
        /// engine's UnityWebRequest has no timeout unless its timeout property is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest PostWwwForm(string uri, string form)
            => new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form ?? "")) { contentType = "application/x-www-form-urlencoded" }, downloadHandler = new DownloadHandlerBuffer() };
        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Send().ContinueWith(_ => EngineLoop.Post(operation.Finish));
            return operation;
        }
        async System.Threading.Tasks.Task Send()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.bytes ?? new byte[0]);
                    if (uploadHandler.contentType != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }
                foreach (var h in headers)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = await client.SendAsync(message);
                responseCode = (long)response.StatusCode;
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) downloadHandler.bytes = body;
                if ((int)response.StatusCode >= 400) { error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; result = Result.ProtocolError; }
                else result = Result.Success;
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
            {
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; result = Result.ConnectionError;
            }
        }
        public void Dispose()
        {
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }
    }
}
