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
using System.Net.Http;
using System.Threading;

namespace UnityStandIn.Servers
{
    public sealed class WistiaServerStandIn : LocalHttpServer
    {
        /// <summary>The environment variable WistiaController reads the server address from.</summary>
        public const string AddressSetting = "FASTVSL_WISTIA_URL";

        /// <summary>A media whose upload was received whole.</summary>
        public sealed class Upload
        {
            public long Id;
            public string HashedId, Name, FileName, FilePath;
            public byte[] ReadBytes() => File.ReadAllBytes(FilePath);
        }

        readonly string _folder;
        readonly ConcurrentQueue<Upload> _uploads = new ConcurrentQueue<Upload>();
        readonly ConcurrentDictionary<string, bool> _codes = new ConcurrentDictionary<string, bool>();
        readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        volatile string _refusal;
        long _nextId = 5000000, _received;
        int _aborted;

        public WistiaServerStandIn(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>Media received whole, in arrival order.</summary>
        public IReadOnlyList<Upload> Uploads => _uploads.ToList();
        /// <summary>Upload requests whose body broke off (the client stopped sending).</summary>
        public int AbortedUploads => _aborted;
        /// <summary>Upload body bytes read so far, over all requests (grows while an upload runs).</summary>
        public long ReceivedBytes => Interlocked.Read(ref _received);
        /// <summary>Pause after each 16 KiB of upload body read, so a test can cancel midway.</summary>
        public TimeSpan ChunkDelay { get; set; }
        /// <summary>Tokens are checked against the issued ones.</summary>
        public bool RequireIssuedToken { get; set; } = true;

        /// <summary>The next upload is answered 400 with Wistia's error shape and this message.</summary>
        public void RefuseNextUpload(string message) => _refusal = message;

        /// <summary>Plays the browser: opens the authorisation URL (as Application.OpenURL logged it) and
        /// follows the redirect to the program's callback. Returns the callback page's text.</summary>
        public string SignIn(string authorizeUrl)
        {
            using (var client = new HttpClient())
                return client.GetStringAsync(authorizeUrl).GetAwaiter().GetResult();
        }

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            var method = context.Request.HttpMethod;
            if (path == "oauth/authorize" && method == "GET") Authorize(context);
            else if (path == "oauth/token" && method == "POST") Token(context);
            else if (path == "upload" && method == "POST") ReceiveUpload(context);
            else AnswerStatus(context, 404);
        }

        void Authorize(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var redirect = query["redirect_uri"];
            if (string.IsNullOrEmpty(redirect) || query["response_type"] != "code")
            {
                AnswerJson(context, new { error = "invalid_request" }, 400);
                return;
            }
            var code = Guid.NewGuid().ToString("N");
            _codes[code] = true;
            var location = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code;
            if (query["state"] != null) location += "&state=" + Uri.EscapeDataString(query["state"]);
            context.Response.Redirect(location);
        }

        void Token(HttpListenerContext context)
        {
            var form = ReadForm(context.Request);
            if (form["grant_type"] != "authorization_code" || form["code"] == null || !_codes.TryRemove(form["code"], out _))
            {
                AnswerJson(context, new { error = "invalid_grant", error_description = "The authorization code is invalid or was used." }, 400);
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = true;
            AnswerJson(context, new
            {
                access_token = token,
                token_type = "bearer",
                expires_in = 7200,
                refresh_token = Guid.NewGuid().ToString("N"),
                created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            });
        }

        void ReceiveUpload(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new MemoryStream();
            try { ReadSlowly(request, body); }
            catch (Exception) { Interlocked.Increment(ref _aborted); throw; }
            var parts = ParseMultipart(request.ContentType, body.ToArray());

            var header = request.Headers["Authorization"] ?? "";
            var token = header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase)
                ? header.Substring(7).Trim()
                : parts.FirstOrDefault(p => p.Name == "access_token" && p.FileName == null)?.Text;
            if (string.IsNullOrEmpty(token) || (RequireIssuedToken && !_tokens.ContainsKey(token)))
            {
                AnswerJson(context, new { error = "Unauthorized: invalid or missing access token" }, 401);
                return;
            }
            var refusal = Interlocked.Exchange(ref _refusal, null);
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
                Id = id,
                HashedId = Guid.NewGuid().ToString("N").Substring(0, 10),
                Name = parts.FirstOrDefault(p => p.Name == "name" && p.FileName == null)?.Text ?? Path.GetFileNameWithoutExtension(file.FileName),
                FileName = file.FileName,
            };
            upload.FilePath = Path.Combine(_folder, upload.HashedId + Path.GetExtension(file.FileName));
            File.WriteAllBytes(upload.FilePath, file.Data);
            _uploads.Enqueue(upload);
            AnswerJson(context, new { id, hashed_id = upload.HashedId, name = upload.Name, type = "Video", progress = 0.0 });
        }

        /// <summary>Copies the body, pausing after each block; counts a body that broke off.</summary>
        void ReadSlowly(HttpListenerRequest request, Stream destination)
        {
            var source = request.InputStream;
            long total = 0;
            var buffer = new byte[16 * 1024];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                total += read;
                Interlocked.Add(ref _received, read);
                if (ChunkDelay > TimeSpan.Zero) Thread.Sleep(ChunkDelay);
            }
            if (request.ContentLength64 > 0 && total < request.ContentLength64) throw new IOException("The body broke off.");
        }
    }
}
