// Stand-in for the Unity engine's web API (UnityEngine.Networking: UnityWebRequest, upload/download handlers;
// UnityEngine: WWW, WWWForm) over one static System.Net.Http.HttpClient.
// The HTTP exchange runs on a worker thread and reads the whole body into memory; the download handler is then fed
// (ReceiveContentLength, ReceiveData in chunks, CompleteContent) on the main thread, the first time isDone is polled after the
// exchange finished. Errors read like Unity's: "Cannot connect to destination host", "Cannot resolve destination host",
// "Request aborted" (network errors), "HTTP/1.1 404 Not Found" (HTTP errors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        const int ChunkSize = 64 * 1024;

        readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource _cts;
        volatile bool _exchangeDone;
        bool _started, _done, _disposed;
        string _status, _networkError;
        byte[] _body;
        long _contentLength = -1, _downloaded, _responseCode;

        /// <summary>
        /// These setters accept url, method and both handlers even after SendWebRequest has been
        /// called, whereas Unity throws an InvalidOperationException once the request has been
        /// sent.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            r.uploadHandler.contentType = formData.headers["Content-Type"];
            return r;
        }

        /// <summary>
        /// Neither the name nor the sending state is checked here, whereas Unity throws an
        /// ArgumentException for a null or empty name and an InvalidOperationException once the
        /// request has been sent. A header set after SendWebRequest is only stored, because the
        /// worker copied the headers when the request went out.
        /// </summary>
        public void SetRequestHeader(string name, string value) { _requestHeaders[name] = value; }
        public string GetResponseHeader(string name) { return isDone && _responseHeaders.TryGetValue(name, out var v) ? v : null; }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_started) throw new InvalidOperationException("UnityWebRequest has already been sent; its parameters cannot be modified");
            _started = true;
            _cts = new CancellationTokenSource();
            var upload = uploadHandler != null ? uploadHandler.data : null;
            var headers = _requestHeaders.ToList();
            var contentType = uploadHandler != null ? uploadHandler.contentType : null;
            var token = _cts.Token;
            Engine.AsyncWorkStarted();
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var msg = new HttpRequestMessage(new HttpMethod(method), url);
                    if (upload != null)
                    {
                        msg.Content = new ByteArrayContent(upload);
                        msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType ?? "application/octet-stream");
                    }
                    foreach (var h in headers)
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (var resp = await Http.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) _responseHeaders[h.Key] = string.Join(", ", h.Value);
                        _contentLength = resp.Content.Headers.ContentLength ?? -1;
                        _responseCode = (long)resp.StatusCode;
                        _status = "HTTP/" + resp.Version.ToString(2) + " " + _responseCode + " " + resp.ReasonPhrase;
                        var body = new MemoryStream();
                        using (var s = await resp.Content.ReadAsStreamAsync(token))
                        {
                            var buffer = new byte[ChunkSize];
                            for (int n; (n = await s.ReadAsync(buffer, 0, buffer.Length, token)) > 0;)
                            {
                                body.Write(buffer, 0, n);
                                Interlocked.Add(ref _downloaded, n);
                            }
                        }
                        _body = body.ToArray();
                    }
                }
                catch (OperationCanceledException) { _networkError = "Request aborted"; }
                catch (HttpRequestException e)
                {
                    _networkError = e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                        : e.HttpRequestError == HttpRequestError.ConnectionError ? "Cannot connect to destination host" : e.Message;
                }
                catch (Exception e) { _networkError = e.Message; }
                _exchangeDone = true;
                Engine.AsyncWorkEnded();
            });
            return new UnityWebRequestAsyncOperation(this);
        }

        // Runs on the thread that polls: hands the finished exchange to the download handler once.
        bool Poll()
        {
            if (_done || !_exchangeDone) return _done;
            _done = true;
            var handler = downloadHandler;
            try
            {
                if (_networkError == null && handler != null)
                {
                    if (_contentLength >= 0) handler.InvokeReceiveContentLength((int)_contentLength);
                    var chunk = new byte[ChunkSize];
                    for (int at = 0; at < _body.Length; at += ChunkSize)
                    {
                        int n = Math.Min(ChunkSize, _body.Length - at);
                        Buffer.BlockCopy(_body, at, chunk, 0, n);
                        if (!handler.InvokeReceiveData(chunk, n)) { _networkError = "Request aborted"; break; }
                    }
                    if (_networkError == null) handler.InvokeCompleteContent();
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            _body = null;
            return true;
        }

        public bool isDone { get { return Poll(); } }
        public bool isNetworkError { get { return isDone && _networkError != null; } }
        [Obsolete("Use isNetworkError.")]
        public bool isError { get { return isNetworkError; } }
        public long responseCode { get { return isDone ? _responseCode : 0; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (_networkError != null) return _networkError;
                return _responseCode >= 400 ? _status : null;
            }
        }

        public float downloadProgress
        {
            get
            {
                if (!_started) return -1f;
                if (isDone) return 1f;
                return _contentLength > 0 ? Math.Min(0.99f, (float)Interlocked.Read(ref _downloaded) / _contentLength) : 0f;
            }
        }

        public void Abort()
        {
            if (!_started || _done) return;
            _cts.Cancel();
            _networkError = "Request aborted";
            _done = true;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_started && !_done) _cts.Cancel();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }

        internal float operationProgress { get { return downloadProgress < 0 ? 0 : downloadProgress; } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone { get { return webRequest.isDone; } }
        public override float progress { get { return webRequest.operationProgress; } }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public byte[] data { get { return GetData(); } }

        protected virtual byte[] GetData() { return null; }
        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }
        public virtual void Dispose() { }

        internal bool InvokeReceiveData(byte[] data, int length) { return ReceiveData(data, length); }
        internal void InvokeReceiveContentLength(int length) { ReceiveContentLength(length); }
        internal void InvokeCompleteContent() { isDone = true; CompleteContent(); }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream _buffer = new MemoryStream();
        protected override bool ReceiveData(byte[] data, int dataLength) { _buffer.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() { return _buffer.ToArray(); }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}

namespace UnityEngine
{
    // Unity's form encoding (WWWTranscoder): bytes < 32 or > 126 and the characters below become %xx (lower-case hex).
    internal static class WWWTranscoder
    {
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        static byte[] Encode(byte[] input, string space)
        {
            var sb = new StringBuilder();
            foreach (var b in input)
                if (b == ' ') sb.Append(space);
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        public static byte[] DataEncode(byte[] input) { return Encode(input, "%20"); }
        public static byte[] URLEncode(byte[] input) { return Encode(input, "+"); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> _fields = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { _fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? ""))); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                foreach (var f in _fields)
                {
                    if (ms.Length > 0) ms.WriteByte((byte)'&');
                    var key = WWWTranscoder.DataEncode(Encoding.UTF8.GetBytes(f.Key));
                    var value = WWWTranscoder.DataEncode(f.Value);
                    ms.Write(key, 0, key.Length);
                    ms.WriteByte((byte)'=');
                    ms.Write(value, 0, value.Length);
                }
                return ms.ToArray();
            }
        }
    }

    // The old download API, here a thin layer over UnityWebRequest; a coroutine yields on it until isDone.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest _request;
        AssetBundle _assetBundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST,
                new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
            if (headers != null)
                foreach (var h in headers)
                {
                    _request.SetRequestHeader(h.Key, h.Value);
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase) && postData != null) _request.uploadHandler.contentType = h.Value;
                }
            if (postData != null && _request.uploadHandler.contentType == null) _request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            _request.SendWebRequest();
        }

        public string url { get { return _request.url; } }
        public bool isDone { get { return _request.isDone; } }
        public override bool keepWaiting { get { return !isDone; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (_request.isNetworkError) return _request.error;
                return _request.responseCode >= 400 ? _request.error.Substring(_request.error.IndexOf(' ') + 1) : null;
            }
        }

        public byte[] bytes { get { return isDone ? _request.downloadHandler.data : new byte[0]; } }

        public AssetBundle assetBundle
        {
            get { return _assetBundle ?? (_assetBundle = isDone && error == null ? AssetBundle.LoadFromMemory(bytes, Path.GetFileName(new Uri(url).AbsolutePath)) : null); }
        }

        public void Dispose() { _request.Dispose(); }

        public static string EscapeURL(string s) { return s == null ? null : Encoding.ASCII.GetString(WWWTranscoder.URLEncode(Encoding.UTF8.GetBytes(s))); }
    }
}
