/*
 * Base class for the OAuth2 authorization-code flow. The constructor starts a local HttpListener
 * on a coroutine and records the prefix that started as CallbackUrl. A subclass builds the
 * authorization URL from GetQueryStringsParams and GetQueryString, after calling CreateState, and
 * Authorize opens it in the browser. The browser redirect reaches ListenerCallback, which answers
 * with an HTML page and passes the code or the error to the subclass. RequestAccessToken then runs
 * the subclass's exchange request and parses the JSON reply into AccessTokenResponse or
 * ErrorResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using FastVSL.Utils.JsonApi;
using FastVSL.Utils.JsonApi.Attributes;

using Svelto.Tasks;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.Networking;

using Object = UnityEngine.Object;

namespace FastVSL.OAuth2
{
    public abstract class AuthorizationClient : IDisposable
    {
        /// <summary>
        /// Random value sent as the state parameter; it stays null until CreateState runs, and
        /// while it is null the callback accepts no code.
        /// </summary>
        private string _stateValue;
        /// <summary>
        /// Recreated on each start attempt; Dispose closes it and clears the field.
        /// </summary>
        private HttpListener _httpListener;

        protected readonly string ClientId;
        protected readonly string ClientSecret;
        /// <summary>
        /// Prepended to routes by BuildUrl and to the token endpoint; nothing in this class assigns
        /// it, so subclasses must.
        /// </summary>
        protected string HostUrl;

        /// <summary>
        /// Null until StartListener succeeds, so redirect_uri in GetQueryStringsParams is null
        /// before OnListenerStarted.
        /// </summary>
        protected string CallbackUrl { get; private set; }

        /// <summary>
        /// Hooks: OnListenerStarted after the listener starts, OnAccessCodeResived or
        /// OnGetAccessCodeFailed from the browser callback, and AccesDataWasRecived or
        /// OnActivationFailed after the token exchange.
        /// </summary>
        protected abstract void OnListenerStarted();
        protected abstract string GetAuthorizationEndpoint(IEnumerable<string> scope);
        protected abstract void OnAccessCodeResived(string code);
        protected abstract void OnGetAccessCodeFailed(string message);
        protected abstract UnityWebRequest CreateExchangeAccessCodeRequest(string url, string code);
        protected abstract void AccesDataWasRecived(AccessTokenResponse accessTokenData);
        protected abstract void OnActivationFailed(ErrorResponse error);

        protected AuthorizationClient(string clientId, string clientSecret, string[] callbackUrlList)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            // Without HttpListener support no listener starts, CallbackUrl stays null and
            // OnListenerStarted is never called.
            if (HttpListener.IsSupported)
                TaskRunnerExtensions.ThreadSafeRunOnSchedule(StartListener(callbackUrlList), StandardSchedulers.coroutineScheduler);
        }

        /// <summary>
        /// The finalizer also calls Dispose, so a client that was never disposed still closes its
        /// listener when it is collected.
        /// </summary>
        ~AuthorizationClient()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            if (_httpListener != null)
            {
                _httpListener.Close();
                _httpListener = null;
            }
        }

        /// <summary>
        /// Tries each callback prefix in turn, waiting one real-time second between failures, and
        /// keeps cycling until one prefix starts.
        /// </summary>
        private IEnumerator StartListener(string[] callbackUrlList)
        {
            var urlIndex = 0;
            var isRequireStart = true;
            while (isRequireStart)
            {
                try
                {
                    _httpListener = new HttpListener();
                    _httpListener.Prefixes.Add(callbackUrlList[urlIndex]);
                    _httpListener.Start();
                    _httpListener.BeginGetContext(new AsyncCallback(ListenerCallback), _httpListener);
                    isRequireStart = false;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    // Wraps around the list: with 3 prefixes, a failure at index 2 gives (2+1)%3 =
                    // 0.
                    urlIndex = ++urlIndex%callbackUrlList.Length;
                }
                if (isRequireStart)
                    yield return new WaitForSecondsRealtime(1);
            }

            // Set after the loop, so CallbackUrl is the prefix that actually started.
            CallbackUrl = callbackUrlList[urlIndex];
            OnListenerStarted();
        }

        protected void Authorize(IEnumerable<string> scope)
        {
            var authorizationEndpoint = GetAuthorizationEndpoint(scope);
            Application.OpenURL(authorizationEndpoint);
        }

        protected string BuildUrl(string route, string queryString)
        {
            return HostUrl + route + queryString;
        }

        protected IDictionary<string, string> GetQueryStringsParams(IEnumerable<string> scope)
        {
            var @params = new Dictionary<string, string>()
            {
                {"response_type", "code"},
                {"client_id", ClientId},
                {"redirect_uri", CallbackUrl},
            };

            // A state value is sent only once CreateState has run.
            if (!string.IsNullOrEmpty(_stateValue))
                @params.Add("state", _stateValue);
            if (scope != null)
                @params.Add("scope", string.Join(" ", scope.ToArray()));

            return @params;
        }

        /// <summary>
        /// Escapes each key and value and joins the pairs with "&amp;" in dictionary order:
        /// {response_type: code, client_id: X} gives "?response_type=code&amp;client_id=X".
        /// </summary>
        protected virtual string GetQueryString(IDictionary<string, string> queryParams)
        {
            var sb = new StringBuilder(string.Empty);
            foreach (var queryParam in queryParams)
            {
                if (sb.Length > 0)
                    sb.Append("&");
                sb.AppendFormat("{0}={1}", WWW.EscapeURL(queryParam.Key), WWW.EscapeURL(queryParam.Value));
            }
            // The "?" is added even when there are no parameters, which gives just "?".
            sb.Insert(0, "?");
            return sb.ToString();
        }

        protected void CreateState()
        {
            // A Guid without hyphens: 32 hex characters.
            _stateValue = System.Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        private void ListenerCallback(IAsyncResult result)
        {
            Debug.Log("Have response");
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                // Restarting webserver listener
                listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
            }
            catch (Exception)
            {
                // The listener was closed by Dispose: the pending wait ends with an exception.
                return;
            }

            var request = context.Request;

            string message;
            // An error parameter wins even when a code is present too.
            if (request.QueryString["error"] != null)
            {
                // The error text is escaped before it goes into the HTML page.
                message = string.Format(Constants.HTML_AUTHENTICATION_ERROR, System.Security.SecurityElement.Escape(request.QueryString["error"]));
                OnGetAccessCodeFailed(request.QueryString["error"]);
            }
            else if (request.QueryString["code"] != null && _stateValue != null && request.QueryString["state"] == _stateValue)
            {
                // A code counts only when its state equals the value from CreateState.
                message = Constants.HTML_AUTHENTICATION_SUCCESSFUL;
                OnAccessCodeResived(request.QueryString["code"]);
            }
            else
            {
                // Answered too (a code without the state of the request included), so the browser does not wait for ever.
                Debug.LogWarning(Constants.AUTHENTICATION_UNDEFINED_ERROR);
                message = Constants.HTML_AUTHENTICATION_UNDEFINED_ERROR;
            }
            var response = context.Response;
            var buffer = System.Text.Encoding.UTF8.GetBytes(message);
            // The length is set before the body is written; closing the stream ends the response.
            response.ContentLength64 = buffer.Length;
            var output = response.OutputStream;
            output.Write(buffer, 0, buffer.Length);
            output.Close();
        }

        protected void RequestAccessToken(string endpoint, string code)
        {
            // Runs the exchange on the coroutine scheduler; the result arrives through
            // AccesDataWasRecived or OnActivationFailed.
            var url = HostUrl + endpoint;
            TaskRunnerExtensions.ThreadSafeRunOnSchedule(ExchangeAccessCode(url, code), StandardSchedulers.coroutineScheduler);
        }

        private IEnumerable ExchangeAccessCode(string url, string code)
        {
            // Waits one second before building and sending the request.
            yield return new WaitForSeconds(1);
            using (var request = CreateExchangeAccessCodeRequest(url, code))
            {
                yield return request.Send();
                // With no HTTP reply, an ErrorResponse is built by hand from the response code and
                // the transport error text.
                if (request.isNetworkError)
                {
                    OnActivationFailed(new ErrorResponse{ Error = request.responseCode.ToString(), ErrorDescription = request.error });
                    yield break;
                }
                if (request.isHttpError)
                {
                    // An HTTP error status means the body is read as a JSON error object.
                    var jsonError = Encoding.UTF8.GetString(request.downloadHandler.data);
                    var errorDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(jsonError);
                    var errorResponse = new ErrorResponse();
                    JsonApi.ParseAttributes(errorDictionary, errorResponse, typeof(ErrorResponse));
                    OnActivationFailed(errorResponse);
                    yield break;
                }

                // A success body is parsed into the token fields.
                var json = Encoding.UTF8.GetString(request.downloadHandler.data);
                var responseDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
                var accessTokenResponse = new AccessTokenResponse();
                JsonApi.ParseAttributes(responseDictionary, accessTokenResponse, typeof(AccessTokenResponse));
                AccesDataWasRecived(accessTokenResponse);
            }
        }

        public static string BuildAcceptsHeader(string responseType, string apiVersion)
        {
            // Joins the two parts with a semicolon: ("type/x", "v=1") gives "type/x;v=1".
            return string.Format("{0};{1}", responseType, apiVersion);
        }
    }
}
