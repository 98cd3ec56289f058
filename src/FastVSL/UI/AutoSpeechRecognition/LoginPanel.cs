/*
 * Checks that a user name and password were typed, asks the Watson library's Utility for an
 * authentication token, and when a token comes back passes the credentials and token to the main
 * window's speech manager, then swaps this panel for the settings panel. The main window is
 * expected to call InitializeCredentials to fill the fields from PlayerPrefs and SaveCredentials
 * to write them back. Both follow the save toggle, whose own state is stored under a separate key.
 */
using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.SpeechToText;
using FastVSL.UI.Alerts;
using FastVSL.UI.Slides;
using FastVSL.Utils;
using IBM.Watson.DeveloperCloud.Connection;
using IBM.Watson.DeveloperCloud.Logging;
using IBM.Watson.DeveloperCloud.Services.SpeechToText.v1;
using IBM.Watson.DeveloperCloud.Utilities;
using JetBrains.Annotations;
using FastVSL.Internationalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace FastVSL.UI.AutoSpeechRecognition
{
	public class LoginPanel : MonoBehaviour
	{
		/// <summary>
		/// Opened in the system browser by OpenLink.
		/// </summary>
		private const string IBM_URL = "https://ibm.com/watson/developercloud/doc/getting_started/gs-credentials.shtml";
		/// <summary>
		/// Stored as 1 when the toggle was on at the last save and 0 otherwise; a missing key reads
		/// as 0, so the toggle starts off.
		/// </summary>
		private const string SAVE_CREDENTIALS_PREF_NAME = "saveCredentials";
		private const string USER_PREF_NAME = "id";
		private const string PASSWORD_PREF_NAME = "key";

		#region Fields
		[SerializeField]
		private AutoSpeechRecognitionWindow mainWindow;

		[SerializeField]
		private InputField passwordField;

		[SerializeField]
		private Button loginButton;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private Toggle saveCredentialsToggle;

		[SerializeField]
		private InputField userNameField;

		/// <summary>
		/// The same endpoint is used for the token request and for creating the speech instance, so
		/// both reach one service.
		/// </summary>
		private readonly string _url = "https://stream.watsonplatform.net/speech-to-text/api";

		#endregion

		#region Public Methods
		[UsedImplicitly]
		public void ProcessClick()
		{
			// If either field is empty, a localized alert is shown and no token request is made.
			if (string.IsNullOrEmpty(userNameField.text) || string.IsNullOrEmpty(passwordField.text))
			{
				Alert.ShowErrorMessage(Localization.Localize("All fields must be filled"));
				return;
			}

			// GetToken returns false when the request cannot be started, and then only a debug
			// line is logged; otherwise the outcome arrives later in OnGetToken.
			if (!Utility.GetToken((t, c) => OnGetToken(t, c), _url,
				userNameField.text, passwordField.text, string.Empty))
			{
				Log.Debug("ExampleGetToken.Start()", "Failed to get token.");
			}
		}
		#endregion

		#region Private Methods
		private void OnGetToken(AuthenticationToken authenticationToken, string customData)
		{
			// A null token covers both an unreachable server and rejected credentials, which is
			// why the alert names both causes.
			if (authenticationToken == null)
			{
				Alert.Build (AlertType.Simple).SetTitle ("Attention").SetText ("Application cannot connect to speech recognition server.\n Or invalid username or password.").Display();
			}
			else
			{
				Log.Debug("ExampleGetToken.OnGetToken()", "created: {0} | time to expiration: {1} minutes",
					authenticationToken.Created, authenticationToken.TimeUntilExpiration);
				// The fields are read again at callback time, so any edit made between the click
				// and the reply is what gets used.
				mainWindow.SpeechManagerInstance.CreateSpeechToTextInstance(userNameField.text, passwordField.text, authenticationToken.Token, _url);
				// The speech instance must exist before the settings panel is enabled, because
				// that panel's OnEnable asks it for the language list straight away.
				mainWindow.SettingsPanel.gameObject.SetActive(true);
				gameObject.SetActive(false);
			}
		}
		#endregion

		#region Internal Methods
		internal void InitializeCredentials()
		{
			// The toggle is restored first because it decides whether stored values load; the
			// fields are cleared so text from an earlier session doesn't remain when it is off.
			saveCredentialsToggle.isOn = PlayerPrefs.GetInt(SAVE_CREDENTIALS_PREF_NAME, 0) == 1;
			userNameField.text = string.Empty;
			passwordField.text = string.Empty;

			if(saveCredentialsToggle.isOn)
			{
				userNameField.text = PlayerPrefs.GetString(USER_PREF_NAME, string.Empty);
				passwordField.text = PlayerPrefs.GetString(PASSWORD_PREF_NAME, string.Empty);
			}
		}
		#endregion

		internal void SaveCredentials()
		{
			// With the toggle off, empty strings overwrite any stored name and password, so
			// turning it off erases them at the next save.
			var saveCredentialsIntValue = saveCredentialsToggle.isOn ? 1 : 0;
			var userName = string.Empty;
			var password = string.Empty;

			if (saveCredentialsToggle.isOn)
			{
				userName = userNameField.text;
				password = passwordField.text;
			}

			PlayerPrefs.SetInt(SAVE_CREDENTIALS_PREF_NAME, saveCredentialsIntValue);
			PlayerPrefs.SetString(USER_PREF_NAME, userName);
			PlayerPrefs.SetString(PASSWORD_PREF_NAME, password);
		}

		#region Public Methods
		[UsedImplicitlyAttribute]
		public void OpenLink()
		{
			Application.OpenURL(IBM_URL);
		}

		[UsedImplicitlyAttribute]
		public void CloseClick()
		{
			mainWindow.Close();
		}
		#endregion
	}
}
