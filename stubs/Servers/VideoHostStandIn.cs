// What the OAuth2 video host stand-ins (Vimeo, Wistia, YouTube) share: a folder where the received
// videos are stored for real, a refusal for the next upload, the upload body read in blocks, and the
// plain sign-in (the authorisation page approves at once; a code is exchanged once for a new token).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace UnityStandIn.Servers
{
    public abstract class VideoHostStandIn : LocalHttpServer
    {
        protected readonly string _folder;
        protected readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        readonly ConcurrentDictionary<string, bool> _codes = new ConcurrentDictionary<string, bool>();
        volatile string _refusal;

        protected VideoHostStandIn(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>Pause after each 16 KiB of upload body read, so a test can cancel midway.</summary>
        public TimeSpan ChunkDelay { get; set; }

        /// <summary>The next upload is refused with the host's error shape and this message.</summary>
        public void RefuseNextUpload(string message) => _refusal = message;

        /// <summary>The refusal set for the next upload, once.</summary>
        protected string TakeRefusal() => Interlocked.Exchange(ref _refusal, null);

        /// <summary>Plays the browser: opens the authorisation URL (as Application.OpenURL logged it) and
        /// follows the redirect to the program's callback. Returns the callback page's text.</summary>
        public string SignIn(string authorizeUrl)
        {
            using (var client = new HttpClient())
                return client.GetStringAsync(authorizeUrl).GetAwaiter().GetResult();
        }

        /// <summary>GET of the authorisation page: redirects to redirect_uri with a new code and the state;
        /// an invalid request is answered by invalid.</summary>
        protected void Authorize(HttpListenerContext context, Action<HttpListenerContext> invalid)
        {
            var query = context.Request.QueryString;
            var redirect = query["redirect_uri"];
            if (string.IsNullOrEmpty(redirect) || query["response_type"] != "code")
            {
                invalid(context);
                return;
            }
            var code = Guid.NewGuid().ToString("N");
            _codes[code] = true;
            var location = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code;
            if (query["state"] != null) location += "&state=" + Uri.EscapeDataString(query["state"]);
            context.Response.Redirect(location);
        }

        /// <summary>POST of the token route: a code of Authorize, once, gets a new token answered as answer(token).</summary>
        protected void Token(HttpListenerContext context, string invalidDescription, Func<string, object> answer)
        {
            var form = ReadForm(context.Request);
            if (form["grant_type"] != "authorization_code" || form["code"] == null || !_codes.TryRemove(form["code"], out _))
            {
                AnswerJson(context, new { error = "invalid_grant", error_description = invalidDescription }, 400);
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = true;
            AnswerJson(context, answer(token));
        }

        /// <summary>Whether the request carries an issued token: the one of its "Authorization: Bearer" header,
        /// else <paramref name="fallback"/>.</summary>
        protected bool HasToken(HttpListenerRequest request, string fallback = null)
        {
            var header = request.Headers["Authorization"] ?? "";
            var token = header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : fallback;
            return !string.IsNullOrEmpty(token) && _tokens.ContainsKey(token);
        }

        /// <summary>Copies the body, pausing after each block (onRead gets its size); throws for a body that broke off.</summary>
        protected void ReadSlowly(HttpListenerRequest request, Stream destination, Action<int> onRead)
        {
            var source = request.InputStream;
            long total = 0;
            var buffer = new byte[16 * 1024];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                total += read;
                onRead(read);
                if (ChunkDelay > TimeSpan.Zero) Thread.Sleep(ChunkDelay);
            }
            if (request.ContentLength64 > 0 && total < request.ContentLength64) throw new IOException("The body broke off.");
        }
    }
}
