// Stand-in for UnityEngine.Networking (engine API): UnityWebRequest doing real HTTP, always to the host named by UNITY_STANDIN_WEB_BASE.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public bool isDone { get; internal set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        protected virtual byte[] GetData() { return m_Data; }
        protected virtual string GetText() { var d = GetData(); return d == null ? "" : Encoding.UTF8.GetString(d); }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; contentType = "application/octet-stream"; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>
    /// The request goes to UNITY_STANDIN_WEB_BASE (default http://127.0.0.1:8080) with the url's path and query, never to the host the
    /// url names. The HTTP call runs in the background; the operation is done when it ends. A refused or timed-out connection gives
    /// result ConnectionError, a status of 400 or more ProtocolError (the body is still downloaded), as in the engine.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_ResponseHeaders;
        private UnityWebRequestAsyncOperation m_Operation;
        private CancellationTokenSource m_Abort = new CancellationTokenSource();

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 waits without limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError || result == Result.DataProcessingError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public ulong downloadedBytes { get; private set; }

        public void SetRequestHeader(string name, string value) { m_RequestHeaders[name] = value; }
        public string GetResponseHeader(string name) { string v; return m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out v) ? v : null; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        /// <summary>As the engine: the data is URL-encoded and sent as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(DataEncode(postData)));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        private static string DataEncode(string s)
        {
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == 32) sb.Append("%20");
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("X2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>The url with its scheme, host and port replaced by the configured base.</summary>
        private string Target()
        {
            string b = Environment.GetEnvironmentVariable("UNITY_STANDIN_WEB_BASE");
            if (string.IsNullOrEmpty(b)) b = "http://127.0.0.1:8080";
            Uri u;
            string rest = Uri.TryCreate(url, UriKind.Absolute, out u) ? u.PathAndQuery : "/" + (url ?? "").TrimStart('/');
            return b.TrimEnd('/') + rest;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Operation.Pending();
            result = Result.InProgress;
            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), Target());
            string contentType = null;
            foreach (var h in m_RequestHeaders)
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            if (uploadHandler != null && uploadHandler.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? uploadHandler.contentType ?? "application/octet-stream");
            }
            var cts = CancellationTokenSource.CreateLinkedTokenSource(m_Abort.Token);
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Run(message, cts));
            return m_Operation;
        }

        /// <summary>
        /// Runs on a thread-pool task, so result, responseCode, headers and the downloaded data
        /// change at any moment rather than between frames as in Unity; isDone is written last,
        /// after the others.
        /// </summary>
        private async Task Run(HttpRequestMessage message, CancellationTokenSource cts)
        {
            try
            {
                using (var response = await s_Client.SendAsync(message, cts.Token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(cts.Token);
                    m_ResponseHeaders = response.Headers.Concat(response.Content.Headers)
                        .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                    responseCode = (long)response.StatusCode;
                    downloadedBytes = (ulong)body.Length;
                    if (downloadHandler != null) { downloadHandler.m_Data = body; downloadHandler.isDone = true; }
                    if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; }
                    else result = Result.Success;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = m_Abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                result = Result.ConnectionError;
                error = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                result = Result.DataProcessingError;
                error = e.Message;
            }
            finally
            {
                cts.Dispose();
                message.Dispose();
                isDone = true;
                Thread.MemoryBarrier();
                m_Operation.Complete();
            }
        }

        public void Abort() { m_Abort.Cancel(); }

        public void Dispose()
        {
            if (m_Operation != null && !isDone) m_Abort.Cancel();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }
    }
}
