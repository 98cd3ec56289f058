// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest, DownloadHandler and UploadHandler (engine
// host; not rebuilt): the request runs through HttpClient on a background task (file:// read from disk);
// Send()/SendWebRequest() return an AsyncOperation that is done when the response has arrived.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public string text
        {
            get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); }
        }

        /// <summary>
        /// This Dispose is empty here. In Unity it releases the handler's native buffer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private volatile WebTransport.Result m_Result;
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isNetworkError { get { return m_Result != null && m_Result.NetworkError; } }
        public bool isHttpError { get { return m_Result != null && !m_Result.NetworkError && m_Result.Code >= 400; } }
        public long responseCode { get { return m_Result != null ? m_Result.Code : -1; } }
        public string error { get { return m_Result != null ? m_Result.Error : null; } }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            request.uploadHandler.contentType = formData.headers["Content-Type"];
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            return m_Result != null && m_Result.Headers.TryGetValue(name, out string value) ? value : null;
        }

        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again");
            }
            m_Operation = new UnityWebRequestAsyncOperation();
            if (WebTransport.IsFile(url))
            {
                Complete(WebTransport.ReadFile(url));
                return m_Operation;
            }
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            string contentType = uploadHandler != null ? uploadHandler.contentType : null;
            var headers = new Dictionary<string, string>(m_Headers);
            Task.Run(async () => Complete(await WebTransport.Send(url, method, body, contentType, headers).ConfigureAwait(false)));
            return m_Operation;
        }

        private void Complete(WebTransport.Result result)
        {
            if (downloadHandler != null)
            {
                downloadHandler.m_Data = result.Data;
            }
            m_Result = result;
            m_Operation.SetDone();
        }

        /// <summary>
        /// Dispose does nothing in this stub. In Unity it aborts a request that is still running
        /// and releases the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
