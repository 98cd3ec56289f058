/*
 * Controls the window for publishing a rendered video to YouTube through a YoutubeManager. Start
 * subscribes to the manager's events and begins reading video categories. TryUploadVideo stores a
 * pending request and shows the window once categories are known. RequestPublish fills the request
 * from the window and uploads, logging in first when needed. After a successful upload, an alert
 * offers to open the video.
 */
using System.IO;
using FastVSL.Internationalization;
using FastVSL.UI.Alerts;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using Ionic.Zlib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace FastVSL.Youtube
{
	public class YoutubeController : UiWindow
	{
		public static YoutubeController sharedInstance { get; private set; }

		[SerializeField]
		private YoutubeManager Manager;

		[SerializeField]
		private YoutubeWindow Window;

		/// <summary>
		/// Categories from the last successful read; null until then or after a failed read.
		/// </summary>
		private YoutubeGroupBrief[] _GroupList;

		/// <summary>
		/// Keeps a second category read from starting while one is running.
		/// </summary>
		private bool _ReadCategoriesInProgress = false;

		/// <summary>
		/// The pending upload; null means there is nothing to publish after a login.
		/// </summary>
		private YoutubeRequestData _Request;

		/// <summary>
		/// Id of the last uploaded video, kept until the success alert is answered.
		/// </summary>
		private string _ResultID;

		void Start()
		{
			sharedInstance = this;

			Manager.successRetrievingGroups.AddListener( OnSuccessGroupsRead );
			Manager.failRetrievingGroups.AddListener( OnFailGroupsRead );

			Manager.successUploadVideo.AddListener( OnSuccessUpload );
			Manager.failUploadVideo.AddListener( OnFailUpload );

			_ReadCategoriesInProgress = true;
			Manager.ReadCategories();
		}

		[UsedImplicitly]
		public void SwitchAccount()
		{
			Manager.Logout();
			Manager.StartLogin( () => { }, OnFailLogin );
		}

		public void TryUploadVideo( string path )
		{
			if( !File.Exists( path ) )
			{
				Alert.ShowErrorMessage( Localization.Localize("Video does not exist.") + " " + path );
				return;
			}
			
			// Defaults are empty text, category -1 and private. If categories are still loading,
			// OnSuccessGroupsRead shows the window when they arrive.
			_Request = new YoutubeRequestData( path, string.Empty, string.Empty, -1, YoutubePrivacyEnum.PRIVATE );
			
			if( _GroupList != null )
			{
				ShowWindow();
			}
			else if( !_ReadCategoriesInProgress )
			{
				_ReadCategoriesInProgress = true;
				Manager.ReadCategories();
			}
		}

		[UsedImplicitly]
		public void RequestPublish()
		{
			_Request.title = Window.title;
			_Request.description = Window.description;

			int selIndex = Window.selectedCategory;
			// An out-of-range selection falls back to category 0; otherwise the chosen category's
			// id string is parsed as an int. Example: index 2 with five categories parses the
			// third category's id.
			_Request.categoryId = selIndex < 0 || selIndex >= _GroupList.Length ? 0 : int.Parse( _GroupList[selIndex].id );

			_Request.privacyStatus = Window.privacyStatus;

			if( Manager.IsAuthenificated )
			{
				TryPublishVideo();
			}
			else
			{
				Manager.StartLogin( OnSuccessLogin, OnFailLogin );
			}
		}

		[UsedImplicitly]
		public void CancelPublish()
		{
			HideWindow();
		}

		void TryPublishVideo()
		{
			// The privacy enum is mapped to lowercase status strings; any other value leaves the
			// string empty.
			string privacyStatus = string.Empty;

			switch( _Request.privacyStatus )
			{
				case YoutubePrivacyEnum.PRIVATE: privacyStatus = "private"; break;
				case YoutubePrivacyEnum.PUBLIC: privacyStatus = "public"; break;
				case YoutubePrivacyEnum.UNLISTED: privacyStatus = "unlisted"; break;
			}

			Manager.UploadVideo( _Request.path, _Request.title, _Request.description, _Request.categoryId, privacyStatus );
		}

		void OnSuccessGroupsRead()
		{
			_GroupList = Manager.VideoCategories;
			_ReadCategoriesInProgress = false;

			if( _Request != null )
				ShowWindow();
		}

		void OnFailGroupsRead( string msg )
		{
			// Clearing the list makes the next TryUploadVideo start a new read.
			_GroupList = null;
			_ReadCategoriesInProgress = false;
			
			Alert.ShowErrorMessage(Localization.Localize(msg));
		}

		void OnSuccessUpload( string id )
		{
			_ResultID = id;

			Alert.Build( AlertType.YesNo )
				.SetTitle( "Success" )
				.SetText( "Upload success. Do you want to open video?" )
				.SetFirstButtonText( "Open" )
				.SetFirstButtonCallback( OnOpenVideo )
				.SetSecondButtonText( "Cancel" )
				.SetSecondButtonCallback( OnCancelVideo )
				.Display();
		}

		void OnOpenVideo()
		{
			Application.OpenURL( "https://youtu.be/" + _ResultID );
			_ResultID = null;
		}

		void OnCancelVideo()
		{
			_ResultID = null;
		}

		void OnFailUpload( string msg )
		{
			// Only an exact ordinal match for this message starts a new login, which republishes
			// the stored request on success; any other message is shown as an error.
			if( string.Compare( "Invalid Credentials", msg, StringComparison.Ordinal ) == 0 )
			{
				Debug.LogError( "Need auth" );
				Manager.StartLogin( OnSuccessLogin, OnFailLogin );
			}
			else
				Alert.ShowErrorMessage(Localization.Localize(msg));
		}

		void OnSuccessLogin()
		{
			if( _Request != null )
				TryPublishVideo();
		}

		void OnFailLogin( string msg )
		{
			// A failed login drops the pending request, so OnSuccessLogin later has nothing to
			// publish, and closes the window that would publish it.
			_Request = null;
			HideWindow();
			
			Alert.ShowErrorMessage(Localization.Localize(msg));
		}

		/// <summary>
		/// The window's flag and this object's Image are turned on together, and the category list
		/// is refreshed each time it opens.
		/// </summary>
		public override void ShowWindow()
		{
			base.ShowWindow();
			Window.wndOpen = true;
			GetComponent<Image>().enabled = true;

			Window.SetCategoriesList( _GroupList );
		}

		public override void HideWindow()
		{
			Window.wndOpen = false;
			GetComponent<Image>().enabled = false;

			base.HideWindow();
		}

		public override void OnReturnKeyCode()
		{
			// Pressing Return publishes, just as the publish button does.
			RequestPublish();
		}
	}
}
