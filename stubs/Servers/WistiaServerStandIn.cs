// Stands in for Wistia (app.wistia.com OAuth2 sign-in and the upload API upload.wistia.com) that
// FastVSL.Wistia.WistiaController talks to. Sign-in is plain: the authorisation page approves at once.
// Wire format (paths under BaseUrl; point the program at it with FASTVSL_WISTIA_URL=<BaseUrl>):
//   GET  oauth/authorize?response_type=code&client_id&redirect_uri&state -> 302 redirect_uri?code&state
//   POST oauth/token (form grant_type=authorization_code, code, client_id, client_secret, redirect_uri)
//        -> {"access_token","token_type":"bearer","expires_in","refresh_token","created_at"}
//   POST upload (Bearer token or access_token field; multipart/form-data: name, file)
//        -> 200 media {"id","hashed_id","name","type":"Video","progress"}
// Errors answer Wistia's shape {"error":"..."} (401 for a missing or unknown token). The file part is
// stored for real in <folder>/<hashed_id><extension>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace UnityStandIn.Servers
{
    public sealed class WistiaServerStandIn : VideoHostStandIn
    {
        /// <summary>The environment variable WistiaController reads the server address from.</summary>
        public const string AddressSetting = "FASTVSL_WISTIA_URL";

        /// <summary>A media whose upload was received whole.</summary>
        public sealed class Upload
        {
            public string HashedId, Name, FilePath;
            public byte[] ReadBytes() => File.ReadAllBytes(FilePath);
        }

        readonly ConcurrentQueue<Upload> _uploads = new ConcurrentQueue<Upload>();
        long _nextId = 5000000;

        public WistiaServerStandIn(string folder) : base(folder)
        {
        }

        /// <summary>Media received whole, in arrival order.</summary>
        public IReadOnlyList<Upload> Uploads => _uploads.ToList();

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            var method = context.Request.HttpMethod;
            if (path == "oauth/authorize" && method == "GET") Authorize(context, c => AnswerJson(c, new { error = "invalid_request" }, 400));
            else if (path == "oauth/token" && method == "POST")
                Token(context, "The authorization code is invalid or was used.", token => new
                {
                    access_token = token,
                    token_type = "bearer",
                    expires_in = 7200,
                    refresh_token = Guid.NewGuid().ToString("N"),
                    created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                });
            else if (path == "upload" && method == "POST") ReceiveUpload(context);
            else AnswerStatus(context, 404);
        }

        void ReceiveUpload(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new MemoryStream();
            ReadSlowly(request, body, _ => { });
            var parts = ParseMultipart(request.ContentType, body.ToArray());

            if (!HasToken(request, parts.FirstOrDefault(p => p.Name == "access_token" && p.FileName == null)?.Text))
            {
                AnswerJson(context, new { error = "Unauthorized: invalid or missing access token" }, 401);
                return;
            }
            var refusal = TakeRefusal();
            if (refusal != null)
            {
                AnswerJson(context, new { error = refusal }, 400);
                return;
            }
            var file = parts.FirstOrDefault(p => p.Name == "file" && p.FileName != null);
            if (file == null)
            {
                AnswerJson(context, new { error = "No file was given." }, 400);
                return;
            }
            var id = Interlocked.Increment(ref _nextId);
            var upload = new Upload
            {
                HashedId = Guid.NewGuid().ToString("N").Substring(0, 10),
                Name = parts.FirstOrDefault(p => p.Name == "name" && p.FileName == null)?.Text ?? Path.GetFileNameWithoutExtension(file.FileName),
            };
            upload.FilePath = Path.Combine(_folder, upload.HashedId + Path.GetExtension(file.FileName));
            File.WriteAllBytes(upload.FilePath, file.Data);
            _uploads.Enqueue(upload);
            AnswerJson(context, new { id, hashed_id = upload.HashedId, name = upload.Name, type = "Video", progress = 0.0 });
        }
    }
}
