using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using JetBrains.Annotations;
using MiniJSON;

namespace FastVSL.Wistia
{
    /// <summary>
    /// Uploads one file to Wistia's upload API: a multipart/form-data POST (fields "name" and
    /// "file", bearer token) whose body is streamed in blocks, reporting the bytes sent after each
    /// block. Runs synchronously on the caller's (background) thread. HttpWebRequest, so that a
    /// refusal reaches the listener as a WebException holding Wistia's answer.
    /// </summary>
    public class FileUploader : OAuth2.IFileUploader
    {
        private const int _BLOCK_SIZE = 256 * 1024;

        private readonly string _uploadUrl;
        private readonly string _accessToken;
        private volatile HttpWebRequest _request;
        private volatile bool _isCanceled;

        /// <param name="uploadUrl">The address of the upload endpoint.</param>
        /// <param name="accessToken">The OAuth2 bearer token.</param>
        public FileUploader([NotNull] string uploadUrl, [NotNull] string accessToken)
        {
            _uploadUrl = uploadUrl;
            _accessToken = accessToken;
        }

        /// <summary>
        /// The uploaded media's hashed id, once Wistia has answered.
        /// </summary>
        [CanBeNull]
        public string HashedId { get; private set; }

        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        /// <summary>
        /// Stops the upload; the running request is aborted and Upload throws.
        /// </summary>
        public void Cancel()
        {
            _isCanceled = true;
            HttpWebRequest request = _request;
            if (request == null)
            {
                return;
            }
            try
            {
                request.Abort();
            }
            catch (Exception)
            {
                // The request had not started or has already ended.
            }
        }

        /// <summary>
        /// Uploads the file. onProgress gets (uploaded, total) bytes of the file: 0 first, then after
        /// each block. An error answer throws a WebException whose Response holds Wistia's body,
        /// unread (for the listener); a cancel throws UploadCancelingException.
        /// </summary>
        public void Upload([NotNull] string path, [CanBeNull] string name, [NotNull] Action<ulong, ulong> onProgress)
        {
            string boundary = "----FastVSL" + Guid.NewGuid().ToString("N");
            byte[] head = Encoding.UTF8.GetBytes(
                "--" + boundary + "\r\nContent-Disposition: form-data; name=\"name\"\r\n\r\n" +
                (name ?? Path.GetFileNameWithoutExtension(path)) + "\r\n" +
                "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(path) + "\"\r\n" +
                "Content-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            long total = new FileInfo(path).Length;

            var request = (HttpWebRequest) WebRequest.Create(_uploadUrl);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Accept = "application/json";
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _accessToken;
            request.ContentLength = head.Length + total + tail.Length;
            // Stream the body as it is written instead of buffering the whole video.
            request.AllowWriteStreamBuffering = false;
            request.Timeout = Timeout.Infinite;
            _request = request;

            // The asynchronous calls are awaited here: only they end when the request is aborted.
            try
            {
                ThrowIfCanceled();
                onProgress(0, (ulong) total);
                using (Stream body = request.GetRequestStreamAsync().GetAwaiter().GetResult())
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    body.Write(head, 0, head.Length);
                    var buffer = new byte[_BLOCK_SIZE];
                    long sent = 0;
                    int read;
                    while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ThrowIfCanceled();
                        body.Write(buffer, 0, read);
                        sent += read;
                        onProgress((ulong) sent, (ulong) total);
                    }
                    body.Write(tail, 0, tail.Length);
                }

                using (var response = (HttpWebResponse) request.GetResponseAsync().GetAwaiter().GetResult())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var media = Json.Deserialize(reader.ReadToEnd()) as IDictionary<string, object>;
                    HashedId = media != null && media.ContainsKey("hashed_id") ? media["hashed_id"] as string : null;
                }
                ThrowIfCanceled();
            }
            catch (Exception exception) when (_isCanceled && !(exception is UploadCancelingException))
            {
                throw new UploadCancelingException();
            }
        }

        private void ThrowIfCanceled()
        {
            if (_isCanceled)
            {
                throw new UploadCancelingException();
            }
        }
    }
}
