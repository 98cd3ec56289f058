// Stands in for Vidello's integration API (api.vidello.com) that FastVSL.Vidello.VidelloController talks to.
// Sign-in is plain: one API key (ApiKey) is valid.
// Wire format (paths under BaseUrl; point the program at it with FASTVSL_VIDELLO_URL=<BaseUrl>):
//   POST v1/integrations/projects (form secret, apikey) -> [{"id","name"}, ...]
//   POST v1/integrations/import-video (form secret, apikey, url, project_id, name) -> {"id","name","project_id"};
//        the video is fetched from url (e.g. the file host stand-in) and stored for real in <folder>/<id>.mp4.
// Errors answer Vidello's shape {"code","message","status","metadata":{"error"}} (401 for an unknown key).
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
    public sealed class VidelloServerStandIn : LocalHttpServer
    {
        /// <summary>The environment variable VidelloController reads the server address from.</summary>
        public const string AddressSetting = "FASTVSL_VIDELLO_URL";

        /// <summary>A video imported into a project.</summary>
        public sealed class Import
        {
            public string Id, Name, ProjectId, FilePath;
            public byte[] ReadBytes() => File.ReadAllBytes(FilePath);
        }

        readonly string _folder;
        readonly ConcurrentQueue<Import> _imports = new ConcurrentQueue<Import>();
        volatile string _refusal;
        int _nextId;

        public VidelloServerStandIn(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>The one API key that signs in.</summary>
        public string ApiKey { get; set; } = "vidello-test-key";
        /// <summary>The account's projects as (id, name).</summary>
        public List<KeyValuePair<string, string>> Projects { get; } = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("p-100", "Sales videos"), new KeyValuePair<string, string>("p-200", "Tutorials"),
        };
        /// <summary>Videos imported, in order.</summary>
        public IReadOnlyList<Import> Imports => _imports.ToList();

        /// <summary>The next import is answered 422 with Vidello's error shape and this message.</summary>
        public void RefuseNextImport(string message) => _refusal = message;

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            if (context.Request.HttpMethod != "POST" || (path != "v1/integrations/projects" && path != "v1/integrations/import-video"))
            {
                Error(context, 404, "Not found");
                return;
            }
            var form = ReadForm(context.Request);
            if (string.IsNullOrEmpty(form["secret"]) || form["apikey"] != ApiKey)
            {
                Error(context, 401, "Invalid API key");
                return;
            }
            if (path == "v1/integrations/projects")
            {
                AnswerJson(context, Projects.Select(p => new { id = p.Key, name = p.Value }).ToArray());
                return;
            }
            var refusal = Interlocked.Exchange(ref _refusal, null);
            if (refusal != null)
            {
                Error(context, 422, refusal);
                return;
            }
            if (Projects.All(p => p.Key != form["project_id"]))
            {
                Error(context, 404, "Project not found");
                return;
            }
            byte[] data;
            using (var client = new HttpClient())
            using (var response = client.GetAsync(form["url"] ?? "").GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                {
                    Error(context, 422, "The video could not be fetched from the url");
                    return;
                }
                data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }
            var import = new Import
            {
                Id = "v-" + Interlocked.Increment(ref _nextId),
                Name = form["name"],
                ProjectId = form["project_id"],
            };
            import.FilePath = Path.Combine(_folder, import.Id + ".mp4");
            File.WriteAllBytes(import.FilePath, data);
            _imports.Enqueue(import);
            AnswerJson(context, new { id = import.Id, name = import.Name, project_id = import.ProjectId });
        }

        static void Error(HttpListenerContext context, int status, string message) =>
            AnswerJson(context, new { code = "error", message, status, metadata = new { error = message } }, status);
    }
}
