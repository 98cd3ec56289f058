// Stands in for Vimeo (api.vimeo.com: OAuth2 sign-in, video creation, tus upload) that
// FastVSL.Vimeo.VimeoContainer talks to. Sign-in is plain: the authorisation page approves at once.
// Wire format (paths under BaseUrl; point the program at it with FASTVSL_VIMEO_URL=<BaseUrl>):
//   GET  oauth/authorize?response_type=code&client_id&redirect_uri&state&scope -> 302 redirect_uri?code&state
//   POST oauth/access_token (form grant_type=authorization_code, code, redirect_uri; Basic client auth)
//        -> {"access_token","token_type":"bearer","scope"}
//   POST me/videos (Bearer; JSON {"upload":{"approach":"tus","size":N},"name":...})
//        -> 201 {"uri":"/videos/<id>","name","upload":{"approach":"tus","upload_link":"<BaseUrl>upload/<id>","size"}}
//   PATCH upload/<id> (Tus-Resumable 1.0.0, Upload-Offset, application/offset+octet-stream) -> 204 Upload-Offset
//   HEAD upload/<id> -> 200 Upload-Offset, Upload-Length
// Errors answer Vimeo's shape {"error","link","developer_message","error_code"}. The bytes are stored
// for real in <folder>/<id>.mp4.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace UnityStandIn.Servers
{
    /// <summary>
    /// Handle routes each request by path and method: the authorize and token routes go to the
    /// inherited sign-in helpers, me/videos to CreateVideo, and PATCH or HEAD on upload/&lt;id&gt;
    /// to ReceiveChunk. CreateVideo records an Upload with an empty file and answers its upload
    /// link. ReceiveChunk appends a PATCH body only when its Upload-Offset equals the bytes already
    /// stored, and answers the current offset either way.
    /// </summary>
    public sealed class VimeoServerStandIn : VideoHostStandIn
    {
        /// <summary>The environment variable VimeoContainer reads the server address from.</summary>
        public const string AddressSetting = "FASTVSL_VIMEO_URL";

        /// <summary>A video created through me/videos and the bytes received for it so far.</summary>
        public sealed class Upload
        {
            public string Id, Name, FilePath;
            public long Size;
            public long ReceivedBytes => File.Exists(FilePath) ? new FileInfo(FilePath).Length : 0;
            public bool IsComplete => ReceivedBytes == Size;
            public byte[] ReadBytes() => File.ReadAllBytes(FilePath);
        }

        readonly ConcurrentDictionary<string, Upload> _uploads = new ConcurrentDictionary<string, Upload>();
        int _nextId = 100000;

        public VimeoServerStandIn(string folder) : base(folder)
        {
        }

        /// <summary>Videos created so far, in creation order, with their stored bytes.</summary>
        public IReadOnlyList<Upload> Uploads => _uploads.Values.OrderBy(u => u.Id).ToList();

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = PathOf(request);
            var method = request.HttpMethod;
            if (path == "oauth/authorize" && method == "GET") Authorize(context, c => Error(c, 400, "The authorization request is invalid.", 2204));
            else if (path == "oauth/access_token" && method == "POST")
                Token(context, "The authorization code is invalid or was used.", token => new { access_token = token, token_type = "bearer", scope = "public private upload" });
            else if (path == "me/videos" && method == "POST") CreateVideo(context);
            else if (path.StartsWith("upload/", StringComparison.Ordinal) && (method == "PATCH" || method == "HEAD"))
                ReceiveChunk(context, path.Substring("upload/".Length));
            else AnswerStatus(context, 404);
        }

        bool Authorized(HttpListenerContext context)
        {
            var ok = HasToken(context.Request);
            if (!ok) Error(context, 401, "You must provide a valid authenticated access token.", 8003);
            return ok;
        }

        void CreateVideo(HttpListenerContext context)
        {
            if (!Authorized(context)) return;
            var refusal = TakeRefusal();
            if (refusal != null)
            {
                Error(context, 403, refusal, 4102);
                return;
            }
            using (var json = JsonDocument.Parse(ReadText(context.Request)))
            {
                var root = json.RootElement;
                var upload = root.GetProperty("upload");
                if (upload.GetProperty("approach").GetString() != "tus")
                {
                    Error(context, 400, "Only the tus approach is supported.", 2204);
                    return;
                }
                // Ids count up from 100001, so they keep six digits until 999999 and the string
                // ordering in Uploads matches creation order.
                var id = Interlocked.Increment(ref _nextId).ToString();
                var video = new Upload
                {
                    Id = id,
                    Name = root.TryGetProperty("name", out var name) ? name.GetString() : null,
                    Size = upload.GetProperty("size").GetInt64(),
                    FilePath = Path.Combine(_folder, id + ".mp4"),
                };
                File.WriteAllBytes(video.FilePath, Array.Empty<byte>());
                _uploads[id] = video;
                AnswerJson(context, new
                {
                    uri = "/videos/" + id,
                    name = video.Name,
                    upload = new { approach = "tus", upload_link = BaseUrl + "upload/" + id, size = video.Size },
                }, 201);
            }
        }

        void ReceiveChunk(HttpListenerContext context, string id)
        {
            var request = context.Request;
            var response = context.Response;
            if (!_uploads.TryGetValue(id, out var video))
            {
                AnswerStatus(context, 404);
                return;
            }
            response.AddHeader("Tus-Resumable", "1.0.0");
            if (request.HttpMethod == "PATCH")
            {
                if (!long.TryParse(request.Headers["Upload-Offset"], out var offset) || offset != video.ReceivedBytes)
                {
                    response.AddHeader("Upload-Offset", video.ReceivedBytes.ToString());
                    AnswerStatus(context, 409);
                    return;
                }
                using (var file = new FileStream(video.FilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    ReadSlowly(request, file, _ => file.Flush());
                }
            }
            response.AddHeader("Upload-Offset", video.ReceivedBytes.ToString());
            response.AddHeader("Upload-Length", video.Size.ToString());
            AnswerStatus(context, request.HttpMethod == "PATCH" ? 204 : 200);
        }

        static void Error(HttpListenerContext context, int status, string message, int code) =>
            AnswerJson(context, new { error = message, link = (string)null, developer_message = message, error_code = code }, status);
    }
}
