using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FastVSL.Core.Data;
using FastVSL.Core.Data.Formatters;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.LorviVik.Formatters;
using FastVSL.LorviVik.Models;
using FastVSL.Utils;
using FastVSL.Utils.JsonApi;
using FastVSL.Utils.JsonApi.Exceptions;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.LorviVik {
  /// Combines two data containers with both local and internet data. Provides seamless data
  /// exchange.
  public class LorviVikContainer : IContainer {
    /// <summary>
    /// Reads check _defaultData first and then _localCache; writes, removals and ClearAll touch
    /// only _localCache.
    /// </summary>
    [NotNull] private readonly IContainer _defaultData;
    [NotNull] private readonly IContainer _localCache;
    [NotNull] private readonly Uri _serviceUri;
    [NotNull] private readonly IFormatterManager _formatterManager = new FormatterManager();

    /// Instanciates an intenet-backed data container.
    /// <param name="serviceUri">The 'base' URL for this data container.</param>
    /// <param name="localCache">The data container for storing web content that was downloaded.</param>
    /// <param name="defaultData">
    ///   The data container for default data and content that could not be stored in local cache.
    /// </param>
    public LorviVikContainer([NotNull] Uri serviceUri, [NotNull] IContainer localCache, [NotNull] IContainer defaultData) {
      _serviceUri = serviceUri;
      _localCache = localCache;
      _defaultData = defaultData;
      DefaultHeaders = new Dictionary<string, string>();

      // Request bodies are serialized by the formatter registered for their runtime type, so each
      // type sent as a requestValue needs a registration here.
      _formatterManager.Register<UserCredential>(new UserCredentialFormatter());
      _formatterManager.Register<AuthData>(new AuthDataFormatter());

      // Listeners are attached to the local cache's subscriber manager, which is the same store
      // that Put writes to, including models parsed from server responses.
      SubscriberManager.Subscribe<TemplateBrief>(new TemplateBriefListener(this));
      SubscriberManager.Subscribe<AuthData>(new AuthListener(this));
      SubscriberManager.Subscribe<UserCredential>(new UserCredentialListener(this));
    }

    #region Properties

    /// A set of headers to include in every web request.
    [NotNull] public Dictionary<string, string> DefaultHeaders {get; private set;}

    /// <inheritdoc cref="IContainer.Delegate" />
    public IContainerDelegate Delegate {
      get { return _localCache.Delegate; }
      set { _localCache.Delegate = value; }
    }
    
    /// <inheritdoc cref="IContainer.SubscriberManager" />
    public ISubscriberManager SubscriberManager {
      get { return _localCache.SubscriberManager; }
    }
    
    #endregion
    #region IContainer

    /// <inheritdoc cref="IContainer.Contains{TKey}" />
    public bool Contains<TKey>(TKey key, bool localCacheOnly, Type type) {
      // A key counts as present if either container holds it, and localCacheOnly is passed
      // unchanged to both.
      return _defaultData.Contains(key, localCacheOnly, type) || _localCache.Contains(key, localCacheOnly, type);
    }

    /// <inheritdoc cref="IContainer.ClearCache" />
    public void ClearCache() {
      _defaultData.ClearCache();
      _localCache.ClearCache();
    }

    /// <inheritdoc cref="IContainer.ClearAll" />
    public void ClearAll() {
      // Default data is left untouched; only the local cache is cleared.
      _localCache.ClearAll();
    }

    /// <inheritdoc cref="IContainer.Put{TKey, TValue}" />
    public void Put<TKey, TValue>(TValue value, TKey key, Type type) {
      _localCache.Put(value, key, type);
    }

    /// <inheritdoc cref="IContainer.Get{TKey, TValue}" />
    public TValue Get<TKey, TValue>(TKey key, Type type) {
      // Default data shadows the cache, so a key held by both is always read from _defaultData.
      if (_defaultData.Contains(key, false, type)) {
        return _defaultData.Get<TKey, TValue>(key, type);
      }
      return _localCache.Get<TKey, TValue>(key, type);
    }

    /// <inheritdoc cref="IContainer.Remove{TKey, TValue}" />
    public void Remove<TKey, TValue>(TKey key = default(TKey)) {
      _localCache.Remove<TKey, TValue>(key);
    }

    /// <inheritdoc cref="IContainer.Query{TKey, TQuery}" />
    public IEnumerable<TKey> Query<TKey, TQuery>(Type type, TQuery query  = default(TQuery)) {
      // Both lists are materialised before the side effects below run. An empty AuthData result
      // asks the delegate for a UserCredential, and every TemplateBrief query starts a new server
      // request; the returned keys reflect only what was already stored.
      var result = _defaultData.Query<TKey, TQuery>(type, query).Concat(_localCache.Query<TKey, TQuery>(type, query)).ToList();
      if (type == typeof(AuthData)) {
        if (result.Count == 0 && Delegate != null) {
          Delegate.RequestModel<UserCredential>(this);
        }
      } else if (type == typeof(TemplateBrief)) {
        RequestTemplateBrief();
      }
      return result;
    }

    #endregion

    /// Sends a web request to the service and processes its response asynchronously.
    private void SendRequest<TResponseValue>(string relativeUri, string method = "GET", object requestValue = null) {
      try {
        // Request creation
        var uri = new Uri(_serviceUri, relativeUri);
        // Any exception while building the request, including one from a DefaultHeaders entry,
        // goes to ProcessWebError instead of reaching the caller.
        var webRequest = (HttpWebRequest)WebRequest.Create(uri);
        webRequest.ContentType = "application/json";
        webRequest.Method = method;
        foreach (var pair in DefaultHeaders) {
          webRequest.Headers.Add(pair.Key, pair.Value);
        }

        // With a body, the request stream is obtained and written first, and the response is
        // requested only afterwards, in GetRequestStreamCallback.
        if (requestValue != null) {
          webRequest.BeginGetRequestStream(asynchronousResult => GetRequestStreamCallback<TResponseValue>(asynchronousResult, requestValue), webRequest);
        } else {
          webRequest.BeginGetResponse(GetResponseCallback<TResponseValue>, webRequest);
        }
      } catch (Exception error) {
        ProcessWebError(error, typeof(TResponseValue));
      }
    }

    /// Executes authentication request.
    /// <param name="credential">The credential used for authentication.</param>
    private void SendAuthRequest(UserCredential credential) {
      SendRequest<AuthData>("api/sign_in", "POST", credential);
    }

    /// <summary>
    /// Called after the asynchronous operation of getting request stream ends. Sends the request
    /// itself if necessary.
    /// </summary>
    private void GetRequestStreamCallback<TResponseValue>(IAsyncResult asynchronousResult, object requestValue = null) {
      var webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
      if (requestValue != null) {
        try {
          // The using block closes the stream before BeginGetResponse, because the body is
          // complete only once the stream is closed.
          using (var stream = webRequest.EndGetRequestStream(asynchronousResult)) {
            _formatterManager.Get(requestValue.GetType()).Serialize(stream, requestValue);
          }
        } catch (Exception error) {
          ProcessWebError(error, typeof(TResponseValue));
          return;
        }
      }
      webRequest.BeginGetResponse(GetResponseCallback<TResponseValue>, webRequest);
    }

    /// Called after the asynchronous operation of getting response ends. Parses the response and
    /// puts resulting models to the package.
    /// <param name="asynchronousResult">Is used to store any response exceptions for later processing.</param>
    private void GetResponseCallback<TValue>(IAsyncResult asynchronousResult) {
      // This runs as an async callback, so the outer catch hands every failure to subscribers,
      // tagged with TValue.
      try {
        JsonApiDocument document;
        try {
          var webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
          using (var response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult)) {
            document = ParseDocument(response);
          }
        } catch (WebException error) {
          // Server may return 4xx status codes along with errors API objects 
          if (error.Status != WebExceptionStatus.ProtocolError) {
            throw;
          }
          // A ProtocolError carries the server's response. JSON API errors in its body are thrown
          // as a linked exception chain; otherwise the original WebException is rethrown.
          document = ParseDocument((HttpWebResponse)error.Response);
          if (document.Errors != null) {
            throw GetNextException(document.Errors.ToList());
          }
          throw;
        }
        if (document.Data == null) {
          // some errors may presist here: redirects and etc
          return;
        }
        // Each resource is stored under its id and runtime type through Put, so it lands in the
        // local cache where the listeners observe it.
        foreach (var resource in document.Data) {
          Put(resource.Resource, resource.Id, resource.Resource.GetType());
        }
      }
      catch (Exception error)
      {
        ProcessWebError(error, typeof(TValue));
      }
    }

    /// Parses a full HTTP response that consists of headers and an JSON API document payload
    /// <param name="response">The full web response.</param>
    private static JsonApiDocument ParseDocument(WebResponse response) {
      using (var stream = response.GetResponseStream()) {
        using (var reader = new StreamReader(stream)) {
          return JsonApi.ParseDocument(reader.ReadToEnd());
        } 
      }
    }

    /// Builds recursively a chain of linked web respons errors.
    /// <param name="apiErrors">The chain of web respons errors.</param>
    private static JsonApiErrorException GetNextException(IList<JsonApiError> apiErrors) {
      // This consumes the list by removing its head on each call. Example: errors [a, b] become
      // Exception(a, inner: Exception(b, inner: null)). Recursion depth equals the error count.
      if (apiErrors.Count == 0) {
        return null;
      }
      var apiError = apiErrors.First();
      apiErrors.RemoveAt(0);
      return new JsonApiErrorException(apiError, GetNextException(apiErrors));
    }

    /// <summary>
    /// Handles errors that occured when sending web requests to the server. Passes them to
    /// subscribers for further processing.
    /// </summary>
    /// <param name="error">The occurred error.</param>
    private void ProcessWebError([NotNull] Exception error, Type type) {
      // Errors have no key, hence the null key; type tells subscribers which model the request was
      // for.
      SubscriberManager.ObjectDidError<string, Exception>(this, null, error, type);
    }
    
    /// Requests template briefs from the server for the authenticated user.
    private void RequestTemplateBrief() {
      // The first stored AuthData key is used. If there is none, no request is sent, and
      // AuthListener repeats this call once auth data arrives.
      var primaryKey = this.Query<string, AuthData>().FirstOrDefault();
      if (primaryKey == null) {
        return;
      }
      var authData = Get<string, AuthData>(primaryKey, typeof(AuthData));
      SendRequest<TemplateBrief>(string.Format("api/animations?auth_token={0}", authData.Token));
    }
    
    #region Listeners

    /// <summary>
    /// The parent class for all inner listeners.
    /// </summary>
    private class InnerContainerListener : BasicContainerListener {
      /// Creates IContainerListener that stores reference to the container.
      /// <param name="parent">The container to receive events about.</param>
      protected InnerContainerListener([NotNull]LorviVikContainer parent) {
        Parent = parent;
      }

      [NotNull]
      protected LorviVikContainer Parent { get; private set; }
    }
    
    /// Sends an authentication request whenever user credentials are added or modified.
    private class UserCredentialListener : InnerContainerListener {

      public UserCredentialListener([NotNull]LorviVikContainer parent) : base(parent) {}

      public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value) {
        var credential = value as UserCredential;
        Parent.SendAuthRequest(credential);
      }

      /// <summary>
      /// Modification is treated like addition, so any change to the credentials triggers a new
      /// sign-in.
      /// </summary>
      public override void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value) {
        ObjectWasAdded(sender, key, value);
      }
    }

    /// Downloads remote templates after the client had authenticated to server.
    private class AuthListener : InnerContainerListener {

      public AuthListener([NotNull]LorviVikContainer parent) : base(parent) {}

      public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value) {
        // Request template briefs for the authenticated user.
        Parent.RequestTemplateBrief();
      }

      public override void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value) {
        // Any change to auth data, such as a new token, refetches the brief list.
        ObjectWasAdded(sender, key, value);
      }
    }

    /// Encapsulates downloading and importing data bundle used to download bundles from server. 
    private class TemplateBriefListener : InnerContainerListener {

      /// The queue is used to maintain sequential loading of bundles.
      [NotNull] private readonly Queue<Uri> _queue = new Queue<Uri>();

      [NotNull] private readonly WebClient _webClient = new InnerWebRequest();
      
      public TemplateBriefListener([NotNull]LorviVikContainer parent) : base(parent) {
        _webClient.DownloadFileCompleted += DidDownloadComplete;
      }

      /// <summary>
      /// The WebClient lives as long as this listener and is disposed only on finalization.
      /// </summary>
      ~TemplateBriefListener() {
        _webClient.Dispose();
      }

      public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value) {
        var templateBrief = value as TemplateBrief;
        DownloadBundleFor(templateBrief, key);
      }

      public override void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value) {
        ObjectWasAdded(sender, key, value);
      }

      private void DownloadBundleFor<TKey>(TemplateBrief templateBrief, TKey withKey) {
        // A brief is skipped if it has no bundle path or if a DesignTemplate already exists under
        // its key, so briefs repeated by later queries are not downloaded again.
        if (string.IsNullOrEmpty(templateBrief.BundlePath) || Parent.Contains<TKey, DesignTemplate>(withKey, false)) {
          return;
        }
        Uri url;
        // Only absolute http or https addresses that are not files or loopback are downloaded;
        // anything else is dropped silently.
        if(!Uri.TryCreate(templateBrief.BundlePath, UriKind.Absolute, out url) || url.IsFile || !url.IsAbsoluteUri || url.IsLoopback) {
          return;
        }
        if (string.Equals(url.Scheme, "http") || string.Equals(url.Scheme, "https")) {
          DownloadBundle(url);
        }
      }
      
      /// Starts/restores downloading of bundles. 
      private void DownloadBundle([NotNull] Uri uri) {
        // A URI that is already waiting is ignored. A URI that is currently downloading has
        // already been dequeued, so it can be queued again.
        lock (_queue) {
          if(_queue.Contains(uri)) {
            return;
          }
          _queue.Enqueue(uri);
        }
        ProcessNextItem();
      }
      
      /// Continues or starts downloading from queue.
      private void ProcessNextItem() {
        Uri url;
        // The busy check and the start are under one lock, so two threads cannot both start.
        lock (_queue) {
          // The WebClient runs one operation at a time, so bundles download one after another.
          // DidDownloadComplete calls back here to start the next one.
          if (_queue.Count == 0 || _webClient.IsBusy) {
            return;
          }
          url = _queue.Dequeue();
          // Each download gets a fresh temp file, and the token carries its path and address to
          // the completion handler.
          var token = new Token {
            FilePath = Path.GetTempFileName(),
            Address = url
          };
          _webClient.DownloadFileAsync(token.Address, token.FilePath, token);
        }
      }
      
      /// Encapsulates callbask function to be passed to asynchronous request function.
      private void DidDownloadComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs eventArgs) {
        var token = eventArgs.UserState as Token;
        if (eventArgs.Error != null) {
          // The temp file is removed on every failure, whether or not the download is retried.
          File.Delete(token.FilePath);

          var retry = false;
          var webException = eventArgs.Error as WebException;
          if (webException != null) {
            // Only transient network failures are retried; HTTP errors and anything else are
            // logged and dropped.
            switch (webException.Status) {
              case WebExceptionStatus.NameResolutionFailure:
              case WebExceptionStatus.ConnectFailure:
              case WebExceptionStatus.ReceiveFailure:
              case WebExceptionStatus.Timeout:
                retry = true;
                break;
            }
          }
          else if (eventArgs.Error is System.Net.Sockets.SocketException) {
            var socketError = ((System.Net.Sockets.SocketException) eventArgs.Error).SocketErrorCode;
            if (socketError == System.Net.Sockets.SocketError.NetworkDown ||
                socketError == System.Net.Sockets.SocketError.NetworkUnreachable ||
                socketError == System.Net.Sockets.SocketError.NetworkReset ||
                socketError == System.Net.Sockets.SocketError.HostDown ||
                socketError == System.Net.Sockets.SocketError.HostUnreachable ||
                socketError == System.Net.Sockets.SocketError.HostNotFound ||
                socketError == System.Net.Sockets.SocketError.TryAgain ||
                socketError == System.Net.Sockets.SocketError.TimedOut) {
              retry = true;
            }
          }

          if (retry) {
            // Try re-downloading the file after a while.
            try {
              // This blocks the completion thread for 1000 ms before requeuing. The return skips
              // the ProcessNextItem call below because DownloadBundle already makes that call.
              System.Threading.Thread.Sleep(1000);
              DownloadBundle(token.Address);
              return;
            } catch (Exception error) {
              Debug.LogException(error);
            }
          }
          // Reached for errors that are not retried, and when requeuing throws.
          Debug.LogException(eventArgs.Error);
        } else if (!eventArgs.Cancelled) {
          // Download complete
          TaskUtil.RunSafeInBackground(() => ImportBundle(token.FilePath));
        } else {
          File.Delete(token.FilePath);
        }
        
        // The next download can start while a finished bundle is still importing in the
        // background; ImportBundle deletes its own temp file.
        ProcessNextItem();
      }
      
      /// Unpacks a downloaded bundle and number of its data entries to the parent container.
      /// <param name="fromPath">The path to the bundle.</param>
      private void ImportBundle(string fromPath) {
        using (var bundleContainer = new global::FastVSL.Core.Data.Containers.ZipContainer(new Uri(fromPath), null)) {
          Import<Texture2D>(bundleContainer);
          Import<DesignTemplate>(bundleContainer);
        }
        // The bundle file is deleted only after the zip container has been disposed.
        File.Delete(fromPath);
      }
      
      /// Unpacks a certain type of data from package. Keys are kept unchanged.
      /// <param name="fromContainer">The package to unpack data from.</param>
      private void Import<TValue>(IContainer fromContainer) {
        try {
          // Existing keys in the parent are never overwritten. One failing entry stops the rest of
          // this type but not the other type.
          foreach (var primaryKey in fromContainer.Query<string, TValue>()) {
            if (Parent.Contains<string, TValue>(primaryKey, false)) {
              continue;
            }
            Parent.Put(
                fromContainer.Get<string, TValue>(primaryKey), 
                primaryKey);
          }
        } catch (Exception error) {
          Debug.LogException(error);
        }
      }
      
      private class InnerWebRequest : WebClient {
        protected override WebRequest GetWebRequest(Uri uri) {
          var webRequest = base.GetWebRequest(uri);
          // base.GetWebRequest may return null, so the 5000 ms timeout is set only when a request
          // exists.
          if (webRequest != null) {
            webRequest.Timeout = 5000;
          }
          return webRequest;
        }
      }
      
      private class Token {
        public string FilePath {get; set;}
        public Uri Address {get; set;}
      }
    }
    
    #endregion
  }
}
