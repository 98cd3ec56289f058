/*
 * A MonoBehaviour that runs every YouTube call as a coroutine through Send, which adds the bearer
 * token once one is held and routes any failure into the UnityEvent it is given. Sign-in is handed
 * to the nested Authorization, whose outcomes all end in EndLogin; EndLogin stores the token and
 * fires whichever one-shot callback StartLogin kept. Awake must run before any other member, since
 * it reads the host address and creates the Authorization that OnDestroy disposes. An upload
 * chains two requests: the metadata is posted as JSON and the session address is read from the
 * Location header, then the whole file is PUT to that address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FastVSL.OAuth2;
using FastVSL.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace FastVSL.Youtube
{
	/// <summary>
	/// Talks to the YouTube Data API: reads the video categories, signs in through OAuth2 in the
	/// browser and uploads a video in two steps (a resumable session, then the file's bytes).
	/// Results come back through the events. The host's address comes from the FASTVSL_YOUTUBE_URL
	/// setting; without it every request fails as unavailable.
	/// </summary>
	public class YoutubeManager : MonoBehaviour
	{
		public const string AddressSetting = "FASTVSL_YOUTUBE_URL";

		private const string _CLIENT_ID = "fastvsl-desktop";
		private const string _CLIENT_SECRET = "fastvsl-desktop-secret";
		private const string _UNAVAILABLE = "The YouTube service is not available.";
		private static readonly string[] _SCOPE = {"https://www.googleapis.com/auth/youtube.upload"};
		private static readonly string[] _CALLBACK_URLS =
		{
			"http://127.0.0.1:52761/youtube/", "http://127.0.0.1:52762/youtube/", "http://127.0.0.1:52763/youtube/"
		};

		public UnityEvent successRetrievingGroups = new UnityEvent();
		public YoutubeApiError failRetrievingGroups = new YoutubeApiError();
		public YoutubeUploadSuccess successUploadVideo = new YoutubeUploadSuccess();
		public YoutubeApiError failUploadVideo = new YoutubeApiError();

		private string _hostUrl;
		private Authorization _authorization;
		private AccessTokenResponse _accessToken;
		private Action _onLoginSuccess;
		private Action<string> _onLoginFail;

		public bool IsAuthenificated
		{
			get { return _accessToken != null; }
		}

		public YoutubeGroupBrief[] VideoCategories { get; private set; }

		private void Awake()
		{
			string value = Environment.GetEnvironmentVariable( AddressSetting );
			_hostUrl = string.IsNullOrEmpty( value ) || value.EndsWith( "/" ) ? value : value + "/";
			// This must follow the line above, because the Authorization constructor copies
			// _hostUrl.
			_authorization = new Authorization( this );
		}

		private void OnDestroy()
		{
			_authorization.Dispose();
		}

		public void ReadCategories()
		{
			var request = UnityWebRequest.Get( _hostUrl + "youtube/v3/videoCategories?part=snippet&regionCode=US" );
			StartCoroutine( Send( request, done =>
			{
				var result = JsonUtility.FromJson<YoutubeGroupResult>( done.downloadHandler.text );
				// Categories that are not assignable are dropped, so positions in VideoCategories
				// are positions in this filtered list, not in the API's full answer.
				VideoCategories = result.items.Where( item => item.snippet.assignable )
					.Select( item => new YoutubeGroupBrief( item.id, item.snippet.title ) ).ToArray();
				successRetrievingGroups.Invoke();
			}, failRetrievingGroups ) );
		}

		public void Logout()
		{
			// Only the token held in memory is dropped; later requests go out without an
			// Authorization header, since Send adds one only while _accessToken is set.
			_accessToken = null;
		}

		/// <summary>
		/// Opens the sign-in page in the browser; one of the callbacks runs when the browser comes back.
		/// </summary>
		public void StartLogin( Action onSuccess, Action<string> onFail )
		{
			// Here the call fails at once, without storing the callbacks, when the host is unset
			// or the authorization client has no callback address.
			if( _hostUrl == null || !_authorization.IsListening )
			{
				onFail( _UNAVAILABLE );
				return;
			}
			// Only one pair of callbacks is kept, so a second StartLogin made before the first
			// ends replaces them, and the first caller is never answered.
			_onLoginSuccess = onSuccess;
			_onLoginFail = onFail;
			_authorization.Login();
		}

		public void UploadVideo( string path, string title, string description, int categoryId, string privacyStatus )
		{
			// The category id becomes a string because VideoSnippet.categoryId is a string field,
			// so JsonUtility writes it as a quoted value.
			StartCoroutine( Upload( path, new Video
			{
				snippet = new VideoSnippet {title = title, description = description, categoryId = categoryId.ToString()},
				status = new VideoStatus {privacyStatus = privacyStatus}
			} ) );
		}

		private IEnumerator Upload( string path, Video video )
		{
			var session = new UnityWebRequest( _hostUrl + "upload/youtube/v3/videos?uploadType=resumable&part=snippet,status",
				UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw( Encoding.UTF8.GetBytes( JsonUtility.ToJson( video ) ) ) );
			session.SetRequestHeader( "Content-Type", "application/json; charset=UTF-8" );
			session.SetRequestHeader( "X-Upload-Content-Type", "video/mp4" );
			string location = null;
			// Yielding Send's enumerator runs it to completion before the next line. location
			// stays null when Send failed, which has already fired failUploadVideo, or when the
			// answer has no Location header; in that case the upload stops without firing any
			// event.
			yield return Send( session, done => location = done.GetResponseHeader( "Location" ), failUploadVideo );
			if( location == null )
			{
				yield break;
			}

			// The session address is absolute, so _hostUrl is not prefixed. The whole file is read
			// into memory before sending, and Send still adds the bearer token.
			var upload = new UnityWebRequest( location, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw( File.ReadAllBytes( path ) ) );
			upload.SetRequestHeader( "Content-Type", "video/mp4" );
			yield return Send( upload, done => successUploadVideo.Invoke( JsonUtility.FromJson<Video>( done.downloadHandler.text ).id ), failUploadVideo );
		}

		/// <summary>
		/// Sends the request with the access token; a failure gives the API's error message.
		/// </summary>
		private IEnumerator Send( UnityWebRequest request, Action<UnityWebRequest> onDone, UnityEvent<string> onFail )
		{
			// The using block disposes the request on every path, including the early exit taken
			// when no host is set.
			using( request )
			{
				if( _hostUrl == null )
				{
					onFail.Invoke( _UNAVAILABLE );
					yield break;
				}
				if( _accessToken != null )
				{
					request.SetRequestHeader( "Authorization", "Bearer " + _accessToken.AccessToken );
				}
				yield return request.SendWebRequest();
				// HTTP error statuses count as failures as well as transport errors, so an API
				// refusal reaches onFail and not onDone.
				if( request.isNetworkError || request.isHttpError )
				{
					YoutubeErrorContainer container = null;
					try
					{
						// A body that is not JSON makes JsonUtility throw, and the catch below
						// leaves container null.
						container = JsonUtility.FromJson<YoutubeErrorContainer>( request.downloadHandler.text );
					}
					catch( Exception )
					{
						// Not the API's error shape.
					}
					// The API's own message is preferred; when the body lacks that shape, Unity's
					// error text for the request is used.
					onFail.Invoke( container != null && container.error != null ? container.error.message : request.error );
				}
				else
				{
					onDone( request );
				}
			}
		}

		private void EndLogin( AccessTokenResponse token, string error )
		{
			// The token is stored even when it is null, so a failed sign-in also signs out.
			_accessToken = token;
			Action onSuccess = _onLoginSuccess;
			Action<string> onFail = _onLoginFail;
			// Both callbacks are cleared before either runs, so a callback may safely start a new
			// sign-in.
			_onLoginSuccess = null;
			_onLoginFail = null;
			if( token != null )
			{
				onSuccess?.Invoke();
			}
			else
			{
				onFail?.Invoke( error );
			}
		}

		[Serializable]
		private class VideoSnippet
		{
			public string title;
			public string description;
			public string categoryId;
		}

		[Serializable]
		private class VideoStatus
		{
			public string privacyStatus;
		}

		[Serializable]
		private class Video
		{
			public string id;
			public VideoSnippet snippet;
			public VideoStatus status;
		}

		/// <summary>
		/// The OAuth2 authorization-code flow with the browser; ends through EndLogin on the main thread.
		/// </summary>
		private class Authorization : AuthorizationClient
		{
			private readonly YoutubeManager _manager;

			public Authorization( YoutubeManager manager ) : base( _CLIENT_ID, _CLIENT_SECRET, _CALLBACK_URLS )
			{
				_manager = manager;
				// The host is copied once here, so the address read in Awake is the one the OAuth
				// endpoints use.
				HostUrl = manager._hostUrl;
			}

			public bool IsListening
			{
				get { return CallbackUrl != null; }
			}

			public void Login()
			{
				CreateState();
				Authorize( _SCOPE );
			}

			protected override void OnListenerStarted()
			{
			}

			protected override string GetAuthorizationEndpoint( IEnumerable<string> scope )
			{
				return BuildUrl( "oauth2/auth", GetQueryString( GetQueryStringsParams( scope ) ) );
			}

			protected override void OnAccessCodeResived( string code )
			{
				RequestAccessToken( "oauth2/token", code );
			}

			protected override void OnGetAccessCodeFailed( string message )
			{
				// This failure is passed to the main thread through TaskUtil before EndLogin runs,
				// whereas the two overrides below call EndLogin directly.
				TaskUtil.RunInMainThread( () => _manager.EndLogin( null, message ) );
			}

			protected override UnityWebRequest CreateExchangeAccessCodeRequest( string url, string code )
			{
				var form = new WWWForm();
				form.AddField( "grant_type", "authorization_code" );
				form.AddField( "code", code );
				form.AddField( "client_id", ClientId );
				form.AddField( "client_secret", ClientSecret );
				// OAuth2 requires this redirect_uri to equal the one sent in the authorization
				// request, so it must stay the same CallbackUrl.
				form.AddField( "redirect_uri", CallbackUrl );
				return UnityWebRequest.Post( url, form );
			}

			protected override void AccesDataWasRecived( AccessTokenResponse accessTokenData )
			{
				// EndLogin uses this message only when accessTokenData is null.
				_manager.EndLogin( accessTokenData, "The sign-in gave no access token." );
			}

			protected override void OnActivationFailed( ErrorResponse error )
			{
				// The error description is preferred, with the bare error code as the fallback.
				_manager.EndLogin( null, error.ErrorDescription ?? error.Error );
			}
		}
	}
}
