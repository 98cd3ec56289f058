using System;
using System.IO;
using System.Net;
using FastVSL.Models;
using FastVSL.OAuth2;
using UnityEngine;
using UnityEngine.Networking;

namespace FastVSL.Wistia
{
    /// <summary>
    /// The Wistia upload client (UploadClient, for entries of Provider Wistia; tokens expire).
    /// Failures reach the storage's listeners as ObjectDidError: sign-in failures with this
    /// controller as sender and the message, upload failures with the FileUploader as sender and the
    /// exception (a WebException holding Wistia's answer when Wistia refused).
    /// The host's address comes from the FASTVSL_WISTIA_URL setting.
    /// </summary>
    public class WistiaController : UploadClient<FileUploader>
    {
        /// <summary>
        /// The environment variable holding the base address of the API, upload and OAuth endpoints.
        /// </summary>
        public const string AddressSetting = "FASTVSL_WISTIA_URL";

        private const string _UPLOAD_ROUTE = "upload";
        private static readonly string[] _CALLBACK_URLS =
        {
            "http://127.0.0.1:52751/wistia/", "http://127.0.0.1:52752/wistia/", "http://127.0.0.1:52753/wistia/"
        };

        public WistiaController() : base("Wistia", FileUploadStatus.ProviderType.Wistia, AddressSetting, "oauth/token", null, _CALLBACK_URLS)
        {
        }

        protected override bool IsAvailable
        {
            set { Configuration.IsWistiaAvailable = value; }
        }

        protected override object SignInError(string message, ErrorResponse error)
        {
            return message;
        }

        protected override UnityWebRequest CreateExchangeAccessCodeRequest(string url, string code)
        {
            var form = new WWWForm();
            form.AddField("grant_type", "authorization_code");
            form.AddField("code", code);
            form.AddField("redirect_uri", CallbackUrl);
            form.AddField("client_id", ClientId);
            form.AddField("client_secret", ClientSecret);
            UnityWebRequest request = UnityWebRequest.Post(url, form);
            request.SetRequestHeader("Accept", "application/json");
            return request;
        }

        /// <summary>
        /// A token that is given and not expired (a token without a lifetime does not expire).
        /// </summary>
        protected override bool IsValid(AccessTokenResponse token)
        {
            if (!base.IsValid(token))
            {
                return false;
            }
            return token.ExpiresIn <= 0 || token.CreatedAt <= 0 ||
                   DateTimeOffset.FromUnixTimeSeconds(token.CreatedAt + (long) token.ExpiresIn) > DateTimeOffset.UtcNow.AddMinutes(1);
        }

        protected override FileUploader CreateUploader(string accessToken)
        {
            return new FileUploader(HostUrl + _UPLOAD_ROUTE, accessToken);
        }

        protected override string UploadPathOf(FileUploader uploader)
        {
            return uploader.HashedId;
        }

        protected override void OnUploadFailed(string key, FileUploadStatus status, FileUploader uploader, Exception exception)
        {
            var webException = exception as WebException;
            var response = webException != null ? webException.Response as HttpWebResponse : null;
            if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                ForgetToken(status.AccessTokenData);
            }
            // A WebException without an answer (no connection) is passed on as its message:
            // the listener shows WebExceptions only through Wistia's answer.
            ReportError(key, uploader, webException != null && response == null
                ? new IOException(webException.Message, webException)
                : exception);
        }
    }
}
