// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest and download handlers over System.Net.Http)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Receives the body; the base keeps it in memory for text/data.</summary>
    public class DownloadHandler
    {
        readonly MemoryStream mBuffer = new MemoryStream();
        internal DownloadHandler() { }
        internal byte[] data { get { return mBuffer.ToArray(); } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(mBuffer.ToArray()); } }
        /// <summary>Called on the main thread with each chunk; false stops the transfer.</summary>
        protected virtual bool ReceiveData(byte[] data, int dataLength) { mBuffer.Write(data, 0, dataLength); return true; }
        protected virtual float GetProgress() { return 0f; }
        internal bool Deliver(byte[] chunk) { return ReceiveData(chunk, chunk.Length); }
    }

    /// <summary>A handler the game derives from to take the body chunk by chunk.</summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
        /// <summary>
        /// The preallocated buffer is ignored here: every chunk reaches ReceiveData as a fresh
        /// array. Unity instead reuses the given buffer for the chunks it hands over.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer) { }
    }

    /// <summary>
    /// Real HTTP on a worker task; the body's chunks are handed to the downloadHandler and the result is published from
    /// EngineLoop.Frame on the main thread. A time-out gives the error "Request timeout"; an HTTP error status is not an
    /// error (see responseCode).
    /// </summary>
    public class UnityWebRequest
    {
        static readonly HttpClient sClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> sActive = new List<UnityWebRequest>();

        readonly ConcurrentQueue<byte[]> mChunks = new ConcurrentQueue<byte[]>();
        readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        readonly AsyncOperation mOperation = new AsyncOperation();
        volatile bool mFinished, mAborted;
        string mWorkerError;
        long mWorkerCode;
        internal HttpMethod mMethod = HttpMethod.Get;
        internal byte[] mBody;
        internal Dictionary<string, string> mHeaders;

        public string url { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isError { get; private set; }
        public long responseCode { get; private set; }
        /// <summary>
        /// isDone is internal here, while Unity's UnityWebRequest exposes it publicly; it turns
        /// true only once Pump has published the worker's result.
        /// </summary>
        internal bool isDone { get { return mOperation.isDone; } }

        /// <summary>
        /// The handler here is the base DownloadHandler that keeps the body in memory, whereas
        /// Unity's Get attaches a DownloadHandlerBuffer.
        /// </summary>
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() }; }

        /// <summary>Starts the request; yield the result to wait for it.</summary>
        public AsyncOperation Send()
        {
            lock (sActive) sActive.Add(this);
            Task.Run(() => Work());
            return mOperation;
        }

        async Task Work()
        {
            try
            {
                if (timeout > 0) mCancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                string local = LocalFile(url);
                if (local != null)
                {
                    if (!File.Exists(local)) { mWorkerError = "Couldn't open file " + local; return; }
                    mChunks.Enqueue(File.ReadAllBytes(local));
                    mWorkerCode = 200;
                    return;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(mMethod, url))
                {
                    if (mBody != null) request.Content = new ByteArrayContent(mBody);
                    if (mHeaders != null)
                    {
                        foreach (KeyValuePair<string, string> h in mHeaders)
                        {
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            {
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    using (HttpResponseMessage response = await sClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, mCancel.Token))
                    using (Stream body = await response.Content.ReadAsStreamAsync())
                    {
                        mWorkerCode = (long)response.StatusCode;
                        mStatusText = (int)response.StatusCode + " " + response.ReasonPhrase;
                        byte[] buffer = new byte[64 * 1024];
                        int n;
                        while (!mAborted && (n = await body.ReadAsync(buffer, 0, buffer.Length, mCancel.Token)) > 0)
                        {
                            byte[] chunk = new byte[n];
                            Array.Copy(buffer, chunk, n);
                            mChunks.Enqueue(chunk);
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (!mAborted)
            {
                mWorkerError = "Request timeout";
            }
            catch (Exception) when (mAborted)
            {
            }
            catch (HttpRequestException e) when (!mAborted)
            {
                mWorkerError = e.InnerException is System.Net.Sockets.SocketException && e.Message.Contains("resolve") ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e) when (!mAborted)
            {
                mWorkerError = e.Message;
            }
            finally
            {
                mFinished = true;
            }
        }

        internal string mStatusText;

        /// <summary>file:// and jar:file://...!/assets/ URLs read local files (the latter from StreamingAssets).</summary>
        static string LocalFile(string url)
        {
            int apk = url.IndexOf("!/assets/", StringComparison.Ordinal);
            if (url.StartsWith("jar:file://") && apk >= 0) return Application.streamingAssetsPath + "/" + url.Substring(apk + 9);
            return url.StartsWith("file://") ? new Uri(url).LocalPath : null;
        }

        /// <summary>Main thread, each frame: hand over the chunks, then publish the result.</summary>
        internal static void Pump()
        {
            UnityWebRequest[] active;
            lock (sActive) active = sActive.ToArray();
            foreach (UnityWebRequest r in active)
            {
                bool finished = r.mFinished;
                byte[] chunk;
                while (r.mChunks.TryDequeue(out chunk))
                {
                    if (r.mAborted || r.downloadHandler == null) continue;
                    if (!r.downloadHandler.Deliver(chunk)) { r.mAborted = true; r.mCancel.Cancel(); }
                }
                if (!finished) continue;
                r.responseCode = r.mWorkerCode;
                r.error = r.mWorkerError;
                r.isError = r.mWorkerError != null;
                r.mOperation.isDone = true;
                lock (sActive) sActive.Remove(r);
            }
        }

        internal static void Reset()
        {
            lock (sActive)
            {
                foreach (UnityWebRequest r in sActive) { r.mAborted = true; r.mCancel.Cancel(); }
                sActive.Clear();
            }
        }
    }
}
