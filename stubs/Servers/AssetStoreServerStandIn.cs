// Stands in for the asset store (the LorviVik service) that FastVSL.LorviVik.LorviVikContainer talks to:
// a plain sign-in against the accounts it was given, each account's template list, and the template
// bundles (zip files) served from a folder of its own.
// Wire format (JSON:API; paths under BaseUrl; point the program at it with FASTVSL_ASSETSTORE_URL=<BaseUrl>):
//   POST api/sign_in {"provider","login","password"}
//        -> 200 {"data":{"type":"users","id","attributes":{"auth_token","name","login"}}}
//        -> 401 {"errors":[{"status":"401","code":"invalid_credentials","title":"Invalid login or password."}]}
//   GET  api/animations?auth_token=<token>
//        -> 200 {"data":[{"type":"animations","id","attributes":{"name","type","bundle_path"}}]}
//        -> 401 errors for an unknown token
//   GET  bundles/<file> -> the file <folder>/<file> (404 when absent); bundle_path names it under this machine's
//        host name (the server listens there too), as the program skips loopback bundle addresses
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace UnityStandIn.Servers
{
    public sealed class AssetStoreServerStandIn : LocalHttpServer
    {
        public const string AddressSetting = "FASTVSL_ASSETSTORE_URL";

        sealed class Account
        {
            public string Id, Password, Name, Token;
            public readonly List<object> Templates = new List<object>();
        }

        readonly ConcurrentDictionary<string, Account> _accounts = new ConcurrentDictionary<string, Account>();

        /// <summary>The folder the bundles are served from.</summary>
        public string Folder { get; }

        public AssetStoreServerStandIn(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            HostName = Dns.GetHostName();
        }

        public void AddAccount(string login, string password, string name)
        {
            _accounts[login] = new Account { Id = (_accounts.Count + 1).ToString(), Password = password, Name = name, Token = Guid.NewGuid().ToString("N") };
        }

        /// <summary>Lists a template for the account; <paramref name="bundleFile"/> names a file of the folder.</summary>
        public void AddTemplate(string login, string id, string name, string type, string bundleFile = null)
        {
            var account = _accounts[login];
            lock (account.Templates)
                account.Templates.Add(new { type = "animations", id, attributes = new Dictionary<string, object>
                {
                    ["name"] = name, ["type"] = type, ["bundle_path"] = bundleFile == null ? null : $"http://{HostName}:{Port}/bundles/{bundleFile}",
                } });
        }

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            var method = context.Request.HttpMethod;
            if (path == "api/sign_in" && method == "POST") SignIn(context);
            else if (path == "api/animations" && method == "GET")
            {
                var account = _accounts.Values.FirstOrDefault(a => a.Token == context.Request.QueryString["auth_token"]);
                if (account == null) Refuse(context, "invalid_token", "Invalid authentication token.");
                else lock (account.Templates) AnswerJson(context, new { data = account.Templates.ToList() });
            }
            else if (path.StartsWith("bundles/") && File.Exists(Path.Combine(Folder, Path.GetFileName(path))))
                AnswerBytes(context, File.ReadAllBytes(Path.Combine(Folder, Path.GetFileName(path))), "application/zip");
            else AnswerStatus(context, 404);
        }

        void SignIn(HttpListenerContext context)
        {
            var body = JsonDocument.Parse(ReadText(context.Request)).RootElement;
            string Field(string name) => body.TryGetProperty(name, out var value) ? value.GetString() : null;
            var login = Field("login");
            if (login == null || !_accounts.TryGetValue(login, out var account) || account.Password != Field("password"))
            {
                Refuse(context, "invalid_credentials", "Invalid login or password.");
                return;
            }
            AnswerJson(context, new { data = new { type = "users", id = account.Id, attributes = new { auth_token = account.Token, name = account.Name, login } } });
        }

        static void Refuse(HttpListenerContext context, string code, string title) =>
            AnswerJson(context, new { errors = new[] { new { status = "401", code, title } } }, 401);
    }
}
