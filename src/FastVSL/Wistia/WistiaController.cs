using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using FastVSL.Core.Data;
using FastVSL.Models;
using FastVSL.OAuth2;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace FastVSL.Wistia
{
    /// <summary>
    /// The Wistia upload client. It listens for FileUploadStatus entries of Provider Wistia put into
    /// MainStorage, signs in through OAuth2 in the browser when it has no valid token, uploads the
    /// file on a background thread (FileUploader) putting the status back with UploadedBytes and
    /// TotalBytes as the bytes go up, and removes the entry when the upload ends. Failures reach the
    /// storage's listeners as ObjectDidError: sign-in failures with this controller as sender and
    /// the message, upload failures with the FileUploader as sender and the exception (a
    /// WebException holding Wistia's answer when Wistia refused). The cancel broadcast (an
    /// UploadCancelingException error) stops the uploads.
    /// The host's address comes from the FASTVSL_WISTIA_URL setting; without it Wistia is unavailable.
    /// </summary>
    public class WistiaController : AuthorizationClient, IContainerListener
    {
        /// <summary>
        /// The environment variable holding the base address of the API, upload and OAuth endpoints.
        /// </summary>
        public const string AddressSetting = "FASTVSL_WISTIA_URL";

        private const string _CLIENT_ID = "fastvsl-desktop";
        private const string _CLIENT_SECRET = "fastvsl-desktop-secret";
        private const string _AUTHORIZE_ROUTE = "oauth/authorize";
        private const string _TOKEN_ROUTE = "oauth/token";
        private const string _UPLOAD_ROUTE = "upload";
        private static readonly string[] _CALLBACK_URLS =
        {
            "http://127.0.0.1:52751/wistia/", "http://127.0.0.1:52752/wistia/", "http://127.0.0.1:52753/wistia/"
        };

        /// <summary>
        /// The client that made Wistia available, so an older client's end does not withdraw it.
        /// </summary>
        private static WistiaController _availableClient;

        private readonly IContainer _storage;
        private readonly object _lock = new object();
        private readonly Dictionary<string, FileUploadStatus> _waitingForToken = new Dictionary<string, FileUploadStatus>();
        private readonly Dictionary<string, FileUploader> _uploads = new Dictionary<string, FileUploader>();
        private AccessTokenResponse _accessToken;
        private bool _isAuthorizing;
        private volatile bool _isDisposed;

        public WistiaController() : base(_CLIENT_ID, _CLIENT_SECRET, _CALLBACK_URLS)
        {
            HostUrl = ReadAddress(AddressSetting);
            if (HostUrl == null)
            {
                Debug.LogWarning("Wistia is unavailable: " + AddressSetting + " is not set.");
            }
            _storage = Configuration.MainStorage;
            _storage.SubscriberManager.Subscribe<FileUploadStatus>(this);
        }

        public override void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                if (_availableClient == this)
                {
                    _availableClient = null;
                    Configuration.IsWistiaAvailable = false;
                }
                _storage.SubscriberManager.Unsubcribe<FileUploadStatus>(this);
                Cancel(null, true);
            }
            base.Dispose();
        }

        /// <summary>
        /// The base address from the setting, ending with '/', or null when unset or not absolute.
        /// </summary>
        [CanBeNull]
        private static string ReadAddress([NotNull] string setting)
        {
            string value = Environment.GetEnvironmentVariable(setting);
            Uri uri;
            if (string.IsNullOrEmpty(value) || !Uri.TryCreate(value, UriKind.Absolute, out uri))
            {
                return null;
            }
            return value.EndsWith("/") ? value : value + "/";
        }

        #region AuthorizationClient

        protected override void OnListenerStarted()
        {
            if (_isDisposed || HostUrl == null)
            {
                return;
            }
            _availableClient = this;
            Configuration.IsWistiaAvailable = true;
        }

        protected override string GetAuthorizationEndpoint(IEnumerable<string> scope)
        {
            return BuildUrl(_AUTHORIZE_ROUTE, GetQueryString(GetQueryStringsParams(scope)));
        }

        protected override void OnAccessCodeResived(string code)
        {
            RequestAccessToken(_TOKEN_ROUTE, code);
        }

        protected override void OnGetAccessCodeFailed(string message)
        {
            FailWaiting("Wistia sign-in failed: " + message);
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

        protected override void AccesDataWasRecived(AccessTokenResponse accessTokenData)
        {
            if (accessTokenData == null || string.IsNullOrEmpty(accessTokenData.AccessToken))
            {
                FailWaiting("Wistia sign-in failed: no access token was given.");
                return;
            }
            List<KeyValuePair<string, FileUploadStatus>> waiting;
            lock (_lock)
            {
                _accessToken = accessTokenData;
                _isAuthorizing = false;
                waiting = _waitingForToken.ToList();
                _waitingForToken.Clear();
            }
            foreach (KeyValuePair<string, FileUploadStatus> item in waiting)
            {
                item.Value.AccessTokenData = accessTokenData;
                StartUpload(item.Key, item.Value);
            }
        }

        protected override void OnActivationFailed(ErrorResponse error)
        {
            FailWaiting("Wistia sign-in failed: " + (error.ErrorDescription ?? error.Error));
        }

        #endregion

        #region IContainerListener

        /// <summary>
        /// A new Wistia entry: uploads at once with a valid token, otherwise waits for the sign-in (the
        /// first waiting entry opens the browser).
        /// </summary>
        public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
        {
            var status = value as FileUploadStatus;
            var statusKey = key as string;
            if (_isDisposed || status == null || statusKey == null || status.Provider != FileUploadStatus.ProviderType.Wistia)
            {
                return;
            }
            if (HostUrl == null || CallbackUrl == null)
            {
                Fail(statusKey, this, "The Wistia service is not available.");
                return;
            }

            bool authorize = false;
            lock (_lock)
            {
                if (_uploads.ContainsKey(statusKey) || _waitingForToken.ContainsKey(statusKey))
                {
                    return;
                }
                if (!IsValid(status.AccessTokenData))
                {
                    status.AccessTokenData = null;
                    if (!IsValid(_accessToken))
                    {
                        _waitingForToken[statusKey] = status;
                        authorize = !_isAuthorizing;
                        _isAuthorizing = true;
                    }
                    else
                    {
                        status.AccessTokenData = _accessToken;
                    }
                }
            }

            if (authorize)
            {
                CreateState();
                Authorize(null);
            }
            else if (status.AccessTokenData != null)
            {
                StartUpload(statusKey, status);
            }
        }

        public void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value)
        {
        }

        /// <summary>
        /// An entry removed by someone else stops its upload.
        /// </summary>
        public void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
        {
            var statusKey = key as string;
            if (statusKey != null)
            {
                Cancel(statusKey, false);
            }
        }

        /// <summary>
        /// The cancel broadcast (UploadCancelingException; a null key means every upload).
        /// </summary>
        public void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type)
        {
            if (error is UploadCancelingException)
            {
                Cancel(key as string, true);
            }
        }

        #endregion

        /// <summary>
        /// A token that is given and not expired (a token without a lifetime does not expire).
        /// </summary>
        private static bool IsValid([CanBeNull] AccessTokenResponse token)
        {
            if (token == null || string.IsNullOrEmpty(token.AccessToken))
            {
                return false;
            }
            return token.ExpiresIn <= 0 || token.CreatedAt <= 0 ||
                   DateTimeOffset.FromUnixTimeSeconds(token.CreatedAt + (long) token.ExpiresIn) > DateTimeOffset.UtcNow.AddMinutes(1);
        }

        private void StartUpload([NotNull] string key, [NotNull] FileUploadStatus status)
        {
            var uploader = new FileUploader(HostUrl + _UPLOAD_ROUTE, status.AccessTokenData.AccessToken);
            lock (_lock)
            {
                _uploads[key] = uploader;
            }
            new Thread(() => Upload(key, status, uploader)) {IsBackground = true, Name = "Wistia upload"}.Start();
        }

        /// <summary>
        /// Runs on the upload's thread. Storage notifications reach the listeners on the main thread.
        /// </summary>
        private void Upload([NotNull] string key, [NotNull] FileUploadStatus status, [NotNull] FileUploader uploader)
        {
            try
            {
                if (string.IsNullOrEmpty(status.FullPath) || !File.Exists(status.FullPath))
                {
                    throw new FileNotFoundException("The video file was not found: " + status.FullPath, status.FullPath);
                }
                uploader.Upload(status.FullPath, status.Name, (uploaded, total) =>
                {
                    status.UploadedBytes = uploaded;
                    status.TotalBytes = total;
                    // A copy, so each notification carries the numbers of its moment.
                    _storage.Put(Copy(status), key);
                });
                status.UploadPath = uploader.HashedId;
                Debug.Log("Wistia: uploaded " + status.FullPath + " as " + uploader.HashedId);
            }
            catch (Exception exception) when (!uploader.IsCanceled)
            {
                var webException = exception as WebException;
                var response = webException != null ? webException.Response as HttpWebResponse : null;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    lock (_lock)
                    {
                        if (_accessToken == status.AccessTokenData)
                        {
                            _accessToken = null;
                        }
                    }
                }
                // A WebException without an answer (no connection) is passed on as its message:
                // the listener shows WebExceptions only through Wistia's answer.
                ReportError(key, uploader, webException != null && response == null
                    ? new IOException(webException.Message, webException)
                    : exception);
            }
            catch (Exception)
            {
                Debug.Log("Wistia: the upload of " + status.FullPath + " was canceled.");
            }
            finally
            {
                lock (_lock)
                {
                    _uploads.Remove(key);
                }
                try
                {
                    _storage.Remove<FileUploadStatus>(key);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        [NotNull]
        private static FileUploadStatus Copy([NotNull] FileUploadStatus status)
        {
            return new FileUploadStatus
            {
                FullPath = status.FullPath,
                Name = status.Name,
                Provider = status.Provider,
                TotalBytes = status.TotalBytes,
                UploadedBytes = status.UploadedBytes,
                UploadPath = status.UploadPath,
                AccessTokenData = status.AccessTokenData
            };
        }

        /// <summary>
        /// Stops the uploads of the key (every one for null) and drops the entries waiting for the
        /// sign-in; a running upload removes its entry when it stops.
        /// </summary>
        private void Cancel([CanBeNull] string key, bool removeWaitingEntries)
        {
            List<string> dropped;
            List<FileUploader> running;
            lock (_lock)
            {
                dropped = _waitingForToken.Keys.Where(it => key == null || it == key).ToList();
                dropped.ForEach(it => _waitingForToken.Remove(it));
                if (_waitingForToken.Count == 0)
                {
                    _isAuthorizing = false;
                }
                running = _uploads.Where(it => key == null || it.Key == key).Select(it => it.Value).ToList();
            }
            running.ForEach(it => it.Cancel());
            if (removeWaitingEntries)
            {
                dropped.ForEach(it => _storage.Remove<FileUploadStatus>(it));
            }
        }

        /// <summary>
        /// Ends every entry waiting for the sign-in with the error.
        /// </summary>
        private void FailWaiting([NotNull] string error)
        {
            List<string> waiting;
            lock (_lock)
            {
                waiting = _waitingForToken.Keys.ToList();
                _waitingForToken.Clear();
                _isAuthorizing = false;
            }
            waiting.ForEach(it => Fail(it, this, error));
        }

        private void Fail<TError>([NotNull] string key, [NotNull] object sender, [NotNull] TError error)
        {
            ReportError(key, sender, error);
            _storage.Remove<FileUploadStatus>(key);
        }

        private void ReportError<TError>([NotNull] string key, [NotNull] object sender, [NotNull] TError error)
        {
            var exception = error as Exception;
            Debug.LogWarning("Wistia upload failed: " + (exception != null ? exception.Message : error.ToString()));
            _storage.SubscriberManager.ObjectDidError(sender, key, error, typeof(FileUploadStatus));
        }
    }
}
