// Stands in for file.io (a temporary file host) that FastVSL.Vidello.VidelloController sends the video to,
// so that Vidello can fetch it from the returned link.
// Wire format (paths under BaseUrl; point the program at it with FASTVSL_FILEIO_URL=<BaseUrl>):
//   POST / (multipart/form-data, part "file") -> {"success":true,"key","link":"<BaseUrl><key>","expiry":"14 days"}
//   GET  <key> -> the file's bytes, once: like file.io, a file is deleted after its first download (then 404).
// The files are stored for real in <folder>/<key>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace UnityStandIn.Servers
{
    public sealed class FileIoServerStandIn : LocalHttpServer
    {
        /// <summary>The environment variable VidelloController reads the server address from.</summary>
        public const string AddressSetting = "FASTVSL_FILEIO_URL";

        /// <summary>A file received; Downloaded once it was fetched (and deleted).</summary>
        public sealed class Upload
        {
            public string Key;
            public bool Downloaded;
        }

        readonly string _folder;
        readonly ConcurrentQueue<Upload> _uploads = new ConcurrentQueue<Upload>();

        public FileIoServerStandIn(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>Files received, in arrival order.</summary>
        public IReadOnlyList<Upload> Uploads => _uploads.ToList();

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            if (path == "" && context.Request.HttpMethod == "POST")
            {
                var file = ReadMultipart(context.Request).FirstOrDefault(p => p.Name == "file" && p.FileName != null);
                if (file == null)
                {
                    AnswerJson(context, new { success = false, status = 400, message = "Please specify a file to upload." }, 400);
                    return;
                }
                var upload = new Upload { Key = Guid.NewGuid().ToString("N").Substring(0, 12) };
                File.WriteAllBytes(Path.Combine(_folder, upload.Key), file.Data);
                _uploads.Enqueue(upload);
                AnswerJson(context, new { success = true, key = upload.Key, link = BaseUrl + upload.Key, expiry = "14 days" });
                return;
            }
            var found = _uploads.FirstOrDefault(u => u.Key == path && !u.Downloaded);
            if (found == null || context.Request.HttpMethod != "GET")
            {
                AnswerJson(context, new { success = false, status = 404, message = "Not Found" }, 404);
                return;
            }
            found.Downloaded = true;
            var filePath = Path.Combine(_folder, found.Key);
            var data = File.ReadAllBytes(filePath);
            File.Delete(filePath);
            AnswerBytes(context, data);
        }
    }
}
