// Stands in for YouTube (Google OAuth2 sign-in and the YouTube Data API v3) that
// FastVSL.Youtube.YoutubeManager talks to. Sign-in is plain: the authorisation page approves at once.
// Wire format (paths under BaseUrl; point the program at it with FASTVSL_YOUTUBE_URL=<BaseUrl>):
//   GET  oauth2/auth?response_type=code&client_id&redirect_uri&state&scope -> 302 redirect_uri?code&state
//   POST oauth2/token (form grant_type=authorization_code, code, ...) -> {"access_token","token_type","expires_in"}
//   GET  youtube/v3/videoCategories?part=snippet -> {"kind","items":[{"id","snippet":{"title","assignable"}}]}
//   POST upload/youtube/v3/videos?uploadType=resumable&part=snippet,status (Bearer; JSON video resource)
//        -> 200 with Location: <BaseUrl>upload/youtube/v3/videos?uploadType=resumable&upload_id=<id>
//   PUT  that Location with the file's bytes -> 200 video resource {"id","snippet","status"}
// Errors answer Google's shape {"error":{"code","message","errors":[...]}} (401 "Invalid Credentials"
// for a missing or unknown token). The bytes are stored for real in <folder>/<id>.mp4.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace UnityStandIn.Servers
{
    public sealed class YoutubeServerStandIn : VideoHostStandIn
    {
        /// <summary>The environment variable YoutubeManager reads the server address from.</summary>
        public const string AddressSetting = "FASTVSL_YOUTUBE_URL";

        /// <summary>A video whose upload session was opened, with what it was given.</summary>
        public sealed class Upload
        {
            public string Id, Title, Description, CategoryId, Privacy, FilePath;
            public byte[] ReadBytes() => File.ReadAllBytes(FilePath);
        }

        readonly ConcurrentDictionary<string, Upload> _uploads = new ConcurrentDictionary<string, Upload>();
        int _nextId;

        public YoutubeServerStandIn(string folder) : base(folder)
        {
        }

        /// <summary>Videos whose upload session was opened, in order.</summary>
        public IReadOnlyList<Upload> Uploads => _uploads.Values.OrderBy(u => u.Id).ToList();

        /// <summary>Forgets every issued token, so the next call answers 401 "Invalid Credentials".</summary>
        public void RevokeTokens() => _tokens.Clear();

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            var method = context.Request.HttpMethod;
            if (path == "oauth2/auth" && method == "GET") Authorize(context, c => Error(c, 400, "Invalid authorization request"));
            else if (path == "oauth2/token" && method == "POST")
                Token(context, "Bad Request", token => new { access_token = token, token_type = "Bearer", expires_in = 3599 });
            else if (path == "youtube/v3/videoCategories" && method == "GET")
                AnswerJson(context, new
                {
                    kind = "youtube#videoCategoryListResponse",
                    items = new[] { Category("1", "Film & Animation", true), Category("18", "Short Movies", false),
                        Category("22", "People & Blogs", true), Category("27", "Education", true) },
                });
            else if (path == "upload/youtube/v3/videos" && method == "POST") OpenSession(context);
            else if (path == "upload/youtube/v3/videos" && method == "PUT") ReceiveVideo(context);
            else AnswerStatus(context, 404);
        }

        static object Category(string id, string title, bool assignable) =>
            new { kind = "youtube#videoCategory", id, snippet = new { title, assignable, channelId = "UCBR8-60-B28hp2BmDPdntcQ" } };

        bool Authorized(HttpListenerContext context)
        {
            var ok = HasToken(context.Request);
            if (!ok) Error(context, 401, "Invalid Credentials");
            return ok;
        }

        void OpenSession(HttpListenerContext context)
        {
            if (!Authorized(context)) return;
            var refusal = TakeRefusal();
            if (refusal != null)
            {
                Error(context, 403, refusal);
                return;
            }
            using (var json = JsonDocument.Parse(ReadText(context.Request)))
            {
                var root = json.RootElement;
                string Text(string part, string name) =>
                    root.TryGetProperty(part, out var p) && p.TryGetProperty(name, out var v) ? v.GetString() : null;
                var id = "yt" + Interlocked.Increment(ref _nextId).ToString("D9");
                _uploads[id] = new Upload
                {
                    Id = id,
                    Title = Text("snippet", "title"),
                    Description = Text("snippet", "description"),
                    CategoryId = Text("snippet", "categoryId"),
                    Privacy = Text("status", "privacyStatus"),
                    FilePath = Path.Combine(_folder, id + ".mp4"),
                };
                context.Response.AddHeader("Location", BaseUrl + "upload/youtube/v3/videos?uploadType=resumable&upload_id=" + id);
                AnswerStatus(context, 200);
            }
        }

        void ReceiveVideo(HttpListenerContext context)
        {
            if (!Authorized(context)) return;
            if (!_uploads.TryGetValue(context.Request.QueryString["upload_id"] ?? "", out var video))
            {
                Error(context, 404, "Upload session not found");
                return;
            }
            var body = new MemoryStream();
            ReadSlowly(context.Request, body, _ => { });
            File.WriteAllBytes(video.FilePath, body.ToArray());
            AnswerJson(context, new
            {
                kind = "youtube#video",
                id = video.Id,
                snippet = new { title = video.Title, description = video.Description, categoryId = video.CategoryId },
                status = new { uploadStatus = "uploaded", privacyStatus = video.Privacy },
            });
        }

        static void Error(HttpListenerContext context, int status, string message) =>
            AnswerJson(context, new { error = new { code = status, message, errors = new[] { new { domain = "global", reason = "error", message } } } }, status);
    }
}
