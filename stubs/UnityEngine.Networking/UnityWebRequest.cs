// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): reads file:// URIs, does a plain HTTP GET for anything else.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>
        /// Requests here time out after 30 seconds; Unity's UnityWebRequest has no timeout by
        /// default.
        /// </summary>
        private static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private volatile bool m_IsDone;

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandler());
        }

        /// <summary>
        /// Starts the request. A file:// URI is read at once; other URIs are fetched on a worker
        /// thread. Yielding the returned operation in a coroutine waits until isDone.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile();
            }
            else
            {
                Task.Run(Fetch);
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        private void ReadFile()
        {
            string path = url.Substring("file://".Length);
            if (!File.Exists(path))
            {
                path = Uri.UnescapeDataString(path);
            }
            try
            {
                Finish(File.ReadAllBytes(path), Result.Success);
            }
            catch
            {
                Finish(null, Result.ConnectionError);
            }
        }

        private async Task Fetch()
        {
            try
            {
                using (HttpResponseMessage response = await s_Http.GetAsync(url))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    Finish(body, response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError);
                }
            }
            catch
            {
                Finish(null, Result.ConnectionError);
            }
        }

        private void Finish(byte[] data, Result outcome)
        {
            if (downloadHandler != null)
            {
                downloadHandler.data = data;
            }
            result = outcome;
            m_IsDone = true;
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose releases the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The pending request a coroutine yields; the coroutine resumes once the request is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }

        public override bool isDone
        {
            get { return webRequest.isDone; }
        }
    }
}
