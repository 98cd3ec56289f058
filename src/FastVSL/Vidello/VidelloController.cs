/*
 * Runs the export of a local video to Vidello. TryUploadVideo checks the file, then either
 * requests the project list with the key saved under VDLL_KEY or shows the login group. A
 * successful list response saves the key and fills the upload settings. The upload button posts
 * the file bytes to a file host, passes the returned link with the selected project and name to
 * Vidello's import request, then closes the window. All requests go through CheckVidelloResponce,
 * and any error response is handled by ParseErrorCode.
 */
using System;
using System.Collections;
using System.IO;
using FastVSL.UI.Alerts;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.Vidello.VidelloError;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Vidello
{
	/// <summary>
	/// Class for video upload on vidello.
	/// </summary>
	public class VidelloController : MonoBehaviour
	{
		/// <summary>
		/// The environment variables that override the base addresses of Vidello's API and of the file host.
		/// </summary>
		public const string AddressSetting = "FASTVSL_VIDELLO_URL";
		public const string FileHostAddressSetting = "FASTVSL_FILEIO_URL";

		[SerializeField]
		private FullScreenProgressbarController progressBar;

		/// <summary>
		/// Key used for Vidello requests. It is loaded from PlayerPrefs and replaced by the login
		/// field's key once a project list request succeeds.
		/// </summary>
		private string apiKey = string.Empty;

		/// <summary>
		/// Null until a project list response has been parsed.
		/// </summary>
		private VidelloProjectList videlloProjectList;

		[SerializeField]
		private VidelloWindow videlloWindow;

		/// <summary>
		/// Set by TryUploadVideo and read when the file is uploaded.
		/// </summary>
		private string videoPath = string.Empty;

		/// <summary>
		/// Return instance of video uploader.
		/// </summary>
		public static VidelloController sharedInstance { get; private set; }

		/// <summary>
		/// The most recently awakened instance becomes sharedInstance.
		/// </summary>
		public void Awake()
		{
			sharedInstance = this;
		}

		/// <summary>
		/// Try to upload video.
		/// If user api is not saved it's open login to Vidello window.
		/// </summary>
		/// <param name="videoPath">path to uploading video</param>
		public void TryUploadVideo(string videoPath)
		{
			if (string.IsNullOrEmpty(videoPath) || !File.Exists(videoPath))
			{
				Alert.ShowErrorMessage("Video does not exist.");
				return;
			}

			this.videoPath = videoPath;
			// An empty saved key means the user is not logged in, so the login group is shown
			// instead.
			apiKey = PlayerPrefs.GetString("VDLL_KEY", string.Empty);
			if (!string.IsNullOrEmpty(apiKey))
			{
				SendProjectListRequest(apiKey);
			}
			else
			{
				videlloWindow.ShowVidelloPanel();
				videlloWindow.ShowLoginGroup(apiKey);
			}

			videlloWindow.ShowModalBackground();
		}

		/// <summary>
		/// When the environment variable is set, its value, without trailing slashes, replaces the
		/// scheme and host and the address's path and query are kept. For example, a value "X/"
		/// gives "X/v1/integrations/projects". When the variable is not set, the address is
		/// returned unchanged.
		/// </summary>
		private static string Address(string address, string setting) => Environment.GetEnvironmentVariable(setting) is string value
			? value.TrimEnd('/') + new Uri(address).PathAndQuery : address;

		private IEnumerator CheckVidelloResponce(string url, WWWForm form, UnityEngine.Events.UnityAction<string> callback)
		{
			WWW www = new WWW(url, form);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				callback(www.text);
			}
			else
			{
				ParseErrorCode(www.text);
			}
		}

		private void ParseErrorCode(string json)
		{
			progressBar.Show(false, null);
			videlloWindow.ShowVidelloPanel();

			// JsonUtility maps the body onto VidelloError. A status of 401 shows the login group
			// again, and metadata.error is shown as the alert.
			VidelloError.VidelloError videlloError = JsonUtility.FromJson<VidelloError.VidelloError>(json);
			if (videlloError != null)
			{
				int statusCode = videlloError.status;
				switch (statusCode)
				{
				case 401:
					videlloWindow.ShowLoginGroup(apiKey);
					break;
				}

				Alert.ShowErrorMessage(videlloError.metadata.error);
			}
			else
			{
				Alert.ShowErrorMessage("Upload failed");
			}

			progressBar.Show(false, null);
			videlloWindow.ShowVidelloPanel();
		}

		private void SendProjectListRequest(string userApiKey)
		{
			WWWForm form = new WWWForm();
			form.AddField("secret", "YOUR_VIDELLO_SECRET");
			form.AddField("apikey", userApiKey);

			// The panel stays hidden while the request is pending; the response or error handler
			// shows it again.
			videlloWindow.HideVidelloPanel();

			StartCoroutine(CheckVidelloResponce(Address("https://api.vidello.com/v1/integrations/projects", AddressSetting), form,
			                                    ReadProjectListResponce));
		}

		private void ReadProjectListResponce(string json)
		{
			// Prefers the trimmed key from the login field, so a login with a new key replaces the
			// previous one. The key is saved to PlayerPrefs only here, after the list request has
			// succeeded.
			string userApiKey = videlloWindow.GetTrimUserApiKey();
			if (!string.IsNullOrEmpty(userApiKey))
			{
				apiKey = userApiKey;
			}
			PlayerPrefs.SetString("VDLL_KEY", apiKey);
			videlloWindow.ShowVidelloPanel();

			// The response is a JSON array, and JsonUtility cannot parse a top-level array, so it
			// is wrapped as the videlloProjectItems field first.
			videlloProjectList = JsonUtility.FromJson<VidelloProjectList>("{\"videlloProjectItems\":" + json + "}");
			if (videlloProjectList.videlloProjectItems.Length > 0)
			{
				videlloWindow.ShowUploadSettingsGroup(videlloProjectList);
			}
			else
			{
				Alert.ShowErrorMessage("Project list is empty");
			}
		}

		private void SendUploadFileRequest()
		{
			// The whole video is read into memory and posted as the form field "file".
			byte[] videoContent = File.ReadAllBytes(videoPath);

			WWWForm form = new WWWForm();
			form.AddBinaryData("file", videoContent);
			StartCoroutine(CheckVidelloResponce(Address("https://file.io", FileHostAddressSetting), form, ReadUploadFileResponce));
		}

		private void ReadUploadFileResponce(string json)
		{
			UploadVideoResult uploadVideoResult = JsonUtility.FromJson<UploadVideoResult>(json);
			// The link from the file host becomes the url that Vidello imports from.
			SendUploadToVidelloRequest(uploadVideoResult.link);
		}

		private void SendUploadToVidelloRequest(string videoUrlLink)
		{
			string videloVideoName = videlloWindow.GetTrimUploadVideoName();
			// The dropdown index maps directly to the array index because ShowUploadSettingsGroup
			// adds options in array order.
			string projectId = videlloProjectList.videlloProjectItems[videlloWindow.GetSelectedProjectIndex()].id;

			WWWForm form = new WWWForm();
			form.AddField("secret", "YOUR_VIDELLO_SECRET");
			form.AddField("apikey", apiKey);
			form.AddField("url", videoUrlLink);
			form.AddField("project_id", projectId);
			form.AddField("name", videloVideoName);
			videlloWindow.HideVidelloPanel();

			StartCoroutine(CheckVidelloResponce(Address("https://api.vidello.com/v1/integrations/import-video", AddressSetting), form,
			                                    ReadUploadToVidelloResponce));
		}

		private void ReadUploadToVidelloResponce(string json)
		{
			// On success the response body is not read; the progress bar is hidden and the window
			// is closed.
			progressBar.Show(false, null);
			CloseVidello();
		}

		[UsedImplicitlyAttribute]
		public void OnLoginButtonClick()
		{
			string userApiKey = videlloWindow.GetTrimUserApiKey();
			if (string.IsNullOrEmpty(userApiKey))
			{
				Alert.ShowErrorMessage("Api Key can't be empty");
				return;
			}

			SendProjectListRequest(userApiKey);
		}

		[UsedImplicitlyAttribute]
		public void OnReloadProjectListButtonClick()
		{
			SendProjectListRequest(apiKey);
		}

		[UsedImplicitlyAttribute]
		public void OnClickHereLabelClick()
		{
			Application.OpenURL("https://affiliate.example/a/00000000");
		}

		[UsedImplicitlyAttribute]
		public void OnUploadVideoButtonClick()
		{
			string videoName = videlloWindow.GetTrimUploadVideoName();
			if (string.IsNullOrEmpty(videoName))
			{
				Alert.ShowErrorMessage("Please insert video name");
				return;
			}

			// Requires a project list to have been loaded, because the project id is taken from it
			// later.
			if (videlloProjectList.videlloProjectItems.Length == 0)
			{
				Alert.ShowErrorMessage("Project did not selected");
				return;
			}

			videlloWindow.HideVidelloPanel();
			progressBar.Show(true, null);
			progressBar.SetTitle("Uploading Video");
			progressBar.SetProgress(new TextProgress(string.Empty));
			SendUploadFileRequest();
		}

		[UsedImplicitly]
		public void OnCloseButtonClick()
		{
			CloseVidello();
		}

		private void CloseVidello()
		{
			videlloWindow.HideVidelloPanel();
			videlloWindow.HideModalBackground();
		}
	}
}
