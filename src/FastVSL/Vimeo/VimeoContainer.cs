using System;
using System.Net;
using System.Text;
using FastVSL.Models;
using FastVSL.OAuth2;
using UnityEngine;
using UnityEngine.Networking;
using VimeoErrorResponse = FastVSL.Vimeo.Models.ErrorResponse;

namespace FastVSL.Vimeo
{
    /// <summary>
    /// The Vimeo upload client (UploadClient, for entries of Provider Vimeo). Failures reach the
    /// storage's listeners as ObjectDidError: sign-in and Vimeo error answers with this client as
    /// sender and a Models.ErrorResponse, other failures with the FileUploader as sender and the
    /// exception. The host's address comes from the FASTVSL_VIMEO_URL setting.
    /// </summary>
    public class VimeoContainer : UploadClient<FileUploader>
    {
        /// <summary>
        /// The environment variable holding the base address of the API, upload and OAuth endpoints.
        /// </summary>
        public const string AddressSetting = "FASTVSL_VIMEO_URL";

        private static readonly string[] _SCOPE = {"public", "private", "upload"};
        private static readonly string[] _CALLBACK_URLS =
        {
            "http://127.0.0.1:52741/vimeo/", "http://127.0.0.1:52742/vimeo/", "http://127.0.0.1:52743/vimeo/"
        };

        public VimeoContainer() : base("Vimeo", FileUploadStatus.ProviderType.Vimeo, AddressSetting, "oauth/access_token", _SCOPE, _CALLBACK_URLS)
        {
        }

        protected override bool IsAvailable
        {
            set { Configuration.IsVimeoAvailable = value; }
        }

        protected override object SignInError(string message, ErrorResponse error)
        {
            return new VimeoErrorResponse
            {
                Error = message,
                DeveloperMessage = error != null ? error.Error : null,
                Link = error != null ? error.ErrorUri : null
            };
        }

        protected override UnityWebRequest CreateExchangeAccessCodeRequest(string url, string code)
        {
            var form = new WWWForm();
            form.AddField("grant_type", "authorization_code");
            form.AddField("code", code);
            form.AddField("redirect_uri", CallbackUrl);
            UnityWebRequest request = UnityWebRequest.Post(url, form);
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientId + ":" + ClientSecret));
            request.SetRequestHeader("Authorization", "basic " + credentials);
            request.SetRequestHeader("Accept", FileUploader.AcceptHeader);
            return request;
        }

        protected override FileUploader CreateUploader(string accessToken)
        {
            return new FileUploader(HostUrl, accessToken);
        }

        protected override string UploadPathOf(FileUploader uploader)
        {
            return uploader.VideoUri;
        }

        /// <summary>
        /// A Vimeo error answer comes from this client with its body (a refused token is forgotten);
        /// other failures from the uploader with the exception.
        /// </summary>
        protected override void OnUploadFailed(string key, FileUploadStatus status, FileUploader uploader, Exception exception)
        {
            var apiException = exception as FileUploader.ApiException;
            if (apiException == null)
            {
                ReportError(key, uploader, exception);
                return;
            }
            if (apiException.StatusCode == HttpStatusCode.Unauthorized)
            {
                ForgetToken(status.AccessTokenData);
            }
            ReportError(key, this, apiException.Response);
        }
    }
}
