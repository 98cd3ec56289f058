using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FastVSL.Core.Data;
using FastVSL.Models;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.OAuth2
{
    /// <summary>
    /// What the video host clients share. It listens for FileUploadStatus entries of its Provider put
    /// into MainStorage, signs in through OAuth2 in the browser when it has no valid token, uploads the
    /// file on a background thread (TUploader) putting the status back with UploadedBytes and
    /// TotalBytes as the bytes go up, and removes the entry when the upload ends. Failures reach the
    /// storage's listeners as ObjectDidError. The cancel broadcast (an UploadCancelingException error)
    /// stops the uploads. The host's address comes from the AddressSetting environment variable;
    /// without it the host is unavailable. One closed type per client, as each has its own uploader.
    /// </summary>
    public abstract class UploadClient<TUploader> : AuthorizationClient, IContainerListener where TUploader : IFileUploader
    {
        private const string _CLIENT_ID = "fastvsl-desktop";
        private const string _CLIENT_SECRET = "fastvsl-desktop-secret";

        /// <summary>
        /// The client that made the host available, so an older client's end does not withdraw it.
        /// </summary>
        private static UploadClient<TUploader> _availableClient;

        private readonly IContainer _storage;
        private readonly object _lock = new object();
        private readonly Dictionary<string, FileUploadStatus> _waitingForToken = new Dictionary<string, FileUploadStatus>();
        private readonly Dictionary<string, TUploader> _uploads = new Dictionary<string, TUploader>();
        private readonly string _hostName;
        private readonly FileUploadStatus.ProviderType _provider;
        private readonly string _tokenRoute;
        private readonly string[] _scope;
        private AccessTokenResponse _accessToken;
        private bool _isAuthorizing;
        private volatile bool _isDisposed;

        protected UploadClient([NotNull] string hostName, FileUploadStatus.ProviderType provider, [NotNull] string addressSetting,
            [NotNull] string tokenRoute, [CanBeNull] string[] scope, [NotNull] string[] callbackUrls)
            : base(_CLIENT_ID, _CLIENT_SECRET, callbackUrls)
        {
            _hostName = hostName;
            _provider = provider;
            _tokenRoute = tokenRoute;
            _scope = scope;
            HostUrl = ReadAddress(addressSetting);
            if (HostUrl == null)
            {
                Debug.LogWarning(hostName + " is unavailable: " + addressSetting + " is not set.");
            }
            _storage = Configuration.MainStorage;
            _storage.SubscriberManager.Subscribe<FileUploadStatus>(this);
        }

        /// <summary>
        /// Sets the Configuration flag telling that the host can be used.
        /// </summary>
        protected abstract bool IsAvailable { set; }

        /// <summary>
        /// The error object a sign-in failure reaches the listeners with (error: the OAuth2 answer, if any).
        /// </summary>
        [NotNull]
        protected abstract object SignInError([NotNull] string message, [CanBeNull] ErrorResponse error);

        [NotNull]
        protected abstract TUploader CreateUploader([NotNull] string accessToken);

        /// <summary>
        /// Where the host put the uploaded file (FileUploadStatus.UploadPath).
        /// </summary>
        [CanBeNull]
        protected abstract string UploadPathOf([NotNull] TUploader uploader);

        /// <summary>
        /// Reports a failed (not canceled) upload; runs on the upload's thread.
        /// </summary>
        protected abstract void OnUploadFailed([NotNull] string key, [NotNull] FileUploadStatus status, [NotNull] TUploader uploader, [NotNull] Exception exception);

        public override void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                if (_availableClient == this)
                {
                    _availableClient = null;
                    IsAvailable = false;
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

        /// <summary>
        /// A token that is given (the clients whose tokens expire check more).
        /// </summary>
        protected virtual bool IsValid([CanBeNull] AccessTokenResponse token)
        {
            return token != null && !string.IsNullOrEmpty(token.AccessToken);
        }

        #region AuthorizationClient

        protected override void OnListenerStarted()
        {
            if (_isDisposed || HostUrl == null)
            {
                return;
            }
            _availableClient = this;
            IsAvailable = true;
        }

        protected override string GetAuthorizationEndpoint(IEnumerable<string> scope)
        {
            return BuildUrl("oauth/authorize", GetQueryString(GetQueryStringsParams(scope)));
        }

        protected override void OnAccessCodeResived(string code)
        {
            RequestAccessToken(_tokenRoute, code);
        }

        protected override void OnGetAccessCodeFailed(string message)
        {
            FailWaiting(SignInError(_hostName + " sign-in failed: " + message, null));
        }

        protected override void AccesDataWasRecived(AccessTokenResponse accessTokenData)
        {
            if (accessTokenData == null || string.IsNullOrEmpty(accessTokenData.AccessToken))
            {
                FailWaiting(SignInError(_hostName + " sign-in failed: no access token was given.", null));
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
            FailWaiting(SignInError(_hostName + " sign-in failed: " + (error.ErrorDescription ?? error.Error), error));
        }

        #endregion

        #region IContainerListener

        /// <summary>
        /// A new entry of the Provider: uploads at once with a valid token, otherwise waits for the
        /// sign-in (the first waiting entry opens the browser).
        /// </summary>
        public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
        {
            var status = value as FileUploadStatus;
            var statusKey = key as string;
            if (_isDisposed || status == null || statusKey == null || status.Provider != _provider)
            {
                return;
            }
            if (HostUrl == null || CallbackUrl == null)
            {
                Fail(statusKey, this, SignInError("The " + _hostName + " service is not available.", null));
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
                Authorize(_scope);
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

        private void StartUpload([NotNull] string key, [NotNull] FileUploadStatus status)
        {
            TUploader uploader = CreateUploader(status.AccessTokenData.AccessToken);
            lock (_lock)
            {
                _uploads[key] = uploader;
            }
            new Thread(() => Upload(key, status, uploader)) {IsBackground = true, Name = _hostName + " upload"}.Start();
        }

        /// <summary>
        /// Runs on the upload's thread. Storage notifications reach the listeners on the main thread.
        /// </summary>
        private void Upload([NotNull] string key, [NotNull] FileUploadStatus status, [NotNull] TUploader uploader)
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
                status.UploadPath = UploadPathOf(uploader);
                Debug.Log(_hostName + ": uploaded " + status.FullPath + " as " + status.UploadPath);
            }
            catch (Exception exception) when (!uploader.IsCanceled)
            {
                OnUploadFailed(key, status, uploader, exception);
            }
            catch (Exception)
            {
                Debug.Log(_hostName + ": the upload of " + status.FullPath + " was canceled.");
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
        /// Forgets the token the host refused, unless a newer one has come meanwhile.
        /// </summary>
        protected void ForgetToken([CanBeNull] AccessTokenResponse token)
        {
            lock (_lock)
            {
                if (_accessToken == token)
                {
                    _accessToken = null;
                }
            }
        }

        /// <summary>
        /// Stops the uploads of the key (every one for null) and drops the entries waiting for the
        /// sign-in; a running upload removes its entry when it stops.
        /// </summary>
        private void Cancel([CanBeNull] string key, bool removeWaitingEntries)
        {
            List<string> dropped;
            List<TUploader> running;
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
        private void FailWaiting([NotNull] object error)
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

        protected void ReportError<TError>([NotNull] string key, [NotNull] object sender, [NotNull] TError error)
        {
            var exception = error as Exception;
            Debug.LogWarning(_hostName + " upload failed: " + (exception != null ? exception.Message : error.ToString()));
            _storage.SubscriberManager.ObjectDidError(sender, key, error, typeof(FileUploadStatus));
        }
    }

    /// <summary>
    /// Uploads one file to a video host, synchronously on the caller's (background) thread.
    /// </summary>
    public interface IFileUploader
    {
        bool IsCanceled { get; }

        /// <summary>
        /// Stops the upload; the running request is aborted and Upload throws.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Uploads the file. onProgress gets (uploaded, total) bytes: 0 first, then as the bytes go up.
        /// </summary>
        void Upload([NotNull] string path, [CanBeNull] string name, [NotNull] Action<ulong, ulong> onProgress);
    }
}
