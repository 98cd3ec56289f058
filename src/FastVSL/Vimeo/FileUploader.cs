using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using FastVSL.Utils.JsonApi;
using FastVSL.Vimeo.Models;
using JetBrains.Annotations;
using MiniJSON;

namespace FastVSL.Vimeo
{
    /// <summary>
    /// Uploads one file to Vimeo the resumable (tus) way: creates the video (POST me/videos), then
    /// sends the bytes in chunks (PATCH upload_link with Upload-Offset), reporting the confirmed
    /// offset after each chunk. Runs synchronously on the caller's (background) thread.
    /// </summary>
    public class FileUploader : OAuth2.IFileUploader
    {
        /// <summary>
        /// Raised for an answer of the Vimeo API that is not a success; carries its error body.
        /// </summary>
        public class ApiException : Exception
        {
            public ApiException(HttpStatusCode statusCode, [NotNull] ErrorResponse response) : base(response.Error)
            {
                StatusCode = statusCode;
                Response = response;
            }

            public HttpStatusCode StatusCode { get; private set; }

            [NotNull]
            public ErrorResponse Response { get; private set; }
        }

        /// <summary>
        /// The Accept header of every Vimeo API request (its media type and API version).
        /// </summary>
        internal static readonly string AcceptHeader = OAuth2.AuthorizationClient.BuildAcceptsHeader("application/vnd.vimeo.*+json", "version=3.4");

        /// <summary>
        /// The bytes sent per PATCH request.
        /// </summary>
        private const int _CHUNK_SIZE = 256 * 1024;

        private static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string _apiUrl;
        private readonly string _accessToken;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <param name="apiUrl">The API base address, ending with '/'.</param>
        /// <param name="accessToken">The OAuth2 bearer token.</param>
        public FileUploader([NotNull] string apiUrl, [NotNull] string accessToken)
        {
            _apiUrl = apiUrl;
            _accessToken = accessToken;
        }

        /// <summary>
        /// The created video's URI, e.g. "/videos/123", once the video was created.
        /// </summary>
        [CanBeNull]
        public string VideoUri { get; private set; }

        public bool IsCanceled
        {
            get { return _cancellation.IsCancellationRequested; }
        }

        /// <summary>
        /// Stops the upload; the running request is aborted and Upload throws.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        /// <summary>
        /// Uploads the file. onProgress gets (uploaded, total) bytes: 0 first, then after each chunk.
        /// Throws ApiException for an error answer, OperationCanceledException once canceled, and
        /// IO/HTTP exceptions otherwise.
        /// </summary>
        public void Upload([NotNull] string path, [CanBeNull] string name, [NotNull] Action<ulong, ulong> onProgress)
        {
            long total = new FileInfo(path).Length;
            var video = new Dictionary<string, object>
            {
                {"upload", new Dictionary<string, object> {{"approach", "tus"}, {"size", total}}},
                {"name", name ?? Path.GetFileNameWithoutExtension(path)},
            };
            var create = new HttpRequestMessage(HttpMethod.Post, _apiUrl + "me/videos")
            {
                Content = new StringContent(Json.Serialize(video), Encoding.UTF8, "application/json")
            };
            IDictionary<string, object> created;
            using (HttpResponseMessage response = Send(create))
            {
                created = Json.Deserialize(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) as IDictionary<string, object>;
            }
            var upload = created != null && created.ContainsKey("upload") ? created["upload"] as IDictionary<string, object> : null;
            var uploadLink = upload != null && upload.ContainsKey("upload_link") ? upload["upload_link"] as string : null;
            if (uploadLink == null)
            {
                throw new InvalidDataException("Vimeo did not answer an upload link.");
            }
            VideoUri = created.ContainsKey("uri") ? created["uri"] as string : null;

            onProgress(0, (ulong) total);
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var buffer = new byte[_CHUNK_SIZE];
                long offset = 0;
                while (offset < total)
                {
                    _cancellation.Token.ThrowIfCancellationRequested();
                    file.Position = offset;
                    int count = file.Read(buffer, 0, (int) Math.Min(buffer.Length, total - offset));
                    var patch = new HttpRequestMessage(new HttpMethod("PATCH"), uploadLink)
                    {
                        Content = new ByteArrayContent(buffer, 0, count)
                    };
                    patch.Headers.Add("Tus-Resumable", "1.0.0");
                    patch.Headers.Add("Upload-Offset", offset.ToString());
                    patch.Content.Headers.ContentType = new MediaTypeHeaderValue("application/offset+octet-stream");
                    using (HttpResponseMessage response = Send(patch))
                    {
                        // The server confirms how far it got; the next chunk starts there.
                        IEnumerable<string> values;
                        long confirmed;
                        offset = response.Headers.TryGetValues("Upload-Offset", out values) && long.TryParse(values.First(), out confirmed)
                            ? confirmed
                            : offset + count;
                    }
                    onProgress((ulong) offset, (ulong) total);
                }
            }
        }

        [NotNull]
        private HttpResponseMessage Send([NotNull] HttpRequestMessage request)
        {
            request.Headers.TryAddWithoutValidation("Authorization", "bearer " + _accessToken);
            request.Headers.TryAddWithoutValidation("Accept", AcceptHeader);
            HttpResponseMessage response = _client.SendAsync(request, _cancellation.Token).GetAwaiter().GetResult();
            if (response.IsSuccessStatusCode)
            {
                return response;
            }

            using (response)
            {
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var error = new ErrorResponse();
                var fields = Json.Deserialize(body) as IDictionary<string, object>;
                if (fields != null)
                {
                    JsonApi.ParseAttributes(fields, error, typeof(ErrorResponse));
                }
                if (string.IsNullOrEmpty(error.Error))
                {
                    error.Error = string.Format("Vimeo answered {0} {1}", (int) response.StatusCode, response.ReasonPhrase);
                }
                throw new ApiException(response.StatusCode, error);
            }
        }
    }
}
