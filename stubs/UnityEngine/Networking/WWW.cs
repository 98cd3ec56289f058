// Stand-in for Unity's UnityEngine.WWW and WWWForm (engine host; not rebuilt): http/https through
// HttpClient on a background task, file:// read from disk; yieldable in coroutines; audio through
// AudioDecoder (WAV, Ogg Vorbis), images through Texture2D.LoadImage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class WebTransport
    {
        internal static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = TimeSpan.FromMinutes(30) };

        internal sealed class Result
        {
            public byte[] Data = new byte[0];
            public long Code;
            public string Error;
            public bool NetworkError;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        internal static bool IsFile(string url)
        {
            return url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase);
        }

        internal static Result ReadFile(string url)
        {
            var result = new Result();
            try
            {
                result.Data = File.ReadAllBytes(new Uri(url).LocalPath);
                result.Code = 0;
            }
            catch (Exception e)
            {
                result.NetworkError = true;
                result.Error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host" : e.Message;
            }
            return result;
        }

        internal static async Task<Result> Send(string url, string method, byte[] body, string contentType, IDictionary<string, string> headers)
        {
            var result = new Result();
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                    }
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                contentType = h.Value;
                            }
                            else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            {
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    if (request.Content != null && contentType != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
                    {
                        result.Code = (long)response.StatusCode;
                        result.Data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var h in response.Headers)
                        {
                            result.Headers[h.Key] = string.Join(", ", h.Value);
                        }
                        foreach (var h in response.Content.Headers)
                        {
                            result.Headers[h.Key] = string.Join(", ", h.Value);
                        }
                        if (result.Code >= 400)
                        {
                            result.Error = result.Code + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result.NetworkError = true;
                result.Error = e is HttpRequestException || e is TaskCanceledException ? "Cannot connect to destination host" : e.Message;
            }
            return result;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private volatile WebTransport.Result m_Result;

        public WWW(string url)
        {
            this.url = url;
            Start("GET", null, null);
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Start("POST", form.data, form.headers["Content-Type"]);
        }

        private void Start(string method, byte[] body, string contentType)
        {
            if (WebTransport.IsFile(url))
            {
                m_Result = WebTransport.ReadFile(url);
                return;
            }
            Task.Run(async () => m_Result = await WebTransport.Send(url, method, body, contentType, null).ConfigureAwait(false));
        }

        public string url { get; private set; }
        public override bool keepWaiting { get { return m_Result == null; } }

        private WebTransport.Result Done
        {
            get
            {
                WebTransport.Result r = m_Result;
                if (r == null)
                {
                    throw new InvalidOperationException("WWW is not ready downloading yet");
                }
                return r;
            }
        }

        public string error { get { return m_Result != null ? m_Result.Error : null; } }
        public byte[] bytes { get { return m_Result != null ? m_Result.Data : new byte[0]; } }

        public string text
        {
            get
            {
                if (m_Result == null)
                {
                    return "";
                }
                byte[] data = m_Result.Data;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        // A new texture on each call, like Unity; undecodable data gives Unity's 8x8 placeholder.
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(Done.Data);
                return tex;
            }
        }

        /// <summary>
        /// This stub ignores threeD and stream and decodes the whole download into one clip. In
        /// Unity, stream set to true lets the clip play before the download has finished.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            byte[] data = Done.Data;
            return AudioDecoder.Decode(data, AudioDecoder.Detect(data, url), ClipName());
        }

        private string ClipName()
        {
            try
            {
                return Path.GetFileName(new Uri(url).LocalPath);
            }
            catch (UriFormatException)
            {
                return url;
            }
        }

        public void Dispose()
        {
        }

        // Form-style escaping like Unity: spaces become '+', other reserved bytes %XX (UTF-8).
        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                {
                    sb.Append(c);
                }
                else if (c == ' ')
                {
                    sb.Append('+');
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        // Decodes %XX (UTF-8). The callers pass Uri.AbsolutePath of file URIs, whose '+' is a literal
        // character of the file name, so '+' is kept as is.
        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null || s.IndexOf('%') < 0)
            {
                return s;
            }
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(e.GetBytes(s[i].ToString()));
                }
            }
            return e.GetString(bytes.ToArray());
        }
    }

    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        private readonly List<Tuple<string, byte[], string, string>> m_Files = new List<Tuple<string, byte[], string, string>>();
        private readonly string m_Boundary = "----StandInFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            AddBinaryData(fieldName, contents, null, null);
        }

        // Like Unity, a missing file name becomes the field name with ".dat".
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        // url-encoded without binary data, multipart/form-data with it (as Unity chooses).
        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", m_Files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + m_Boundary + "\"" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                {
                    var sb = new StringBuilder();
                    foreach (KeyValuePair<string, string> f in m_Fields)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append('&');
                        }
                        sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                    }
                    return Encoding.UTF8.GetBytes(sb.ToString());
                }
                using (var ms = new MemoryStream())
                {
                    foreach (KeyValuePair<string, string> f in m_Fields)
                    {
                        Write(ms, "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + f.Value + "\r\n");
                    }
                    foreach (Tuple<string, byte[], string, string> file in m_Files)
                    {
                        Write(ms, "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Item1 + "\"; filename=\"" + file.Item3 + "\"\r\nContent-Type: " + file.Item4 + "\r\n\r\n");
                        ms.Write(file.Item2, 0, file.Item2.Length);
                        Write(ms, "\r\n");
                    }
                    Write(ms, "--" + m_Boundary + "--\r\n");
                    return ms.ToArray();
                }
            }
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
