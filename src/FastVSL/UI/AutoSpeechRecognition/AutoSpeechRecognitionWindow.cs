using FastVSL.SpeechToText;
using FastVSL.Utils.WindowManager;
using UnityEngine;

namespace FastVSL.UI.AutoSpeechRecognition
{
	/// <summary>
	/// The speech alignment window: it opens on the login panel with the saved credentials, the login
	/// panel moves on to the settings panel, and both share one speech service client.
	/// </summary>
	public class AutoSpeechRecognitionWindow : UiWindow
	{
		[SerializeField]
		private LoginPanel _loginPanel;

		[SerializeField]
		private SettingsPanel _settingsPanel;

		private readonly SpeechManager _speechManager = new SpeechManager();

		internal SpeechManager SpeechManagerInstance
		{
			get { return _speechManager; }
		}

		internal LoginPanel LoginPanel
		{
			get { return _loginPanel; }
		}

		internal SettingsPanel SettingsPanel
		{
			get { return _settingsPanel; }
		}

		public override void ShowWindow()
		{
			base.ShowWindow();
			gameObject.SetActive(true);
			_settingsPanel.gameObject.SetActive(false);
			_loginPanel.gameObject.SetActive(true);
			_loginPanel.InitializeCredentials();
		}

		public override void HideWindow()
		{
			// The login panel keeps or forgets the credentials as its toggle says.
			_loginPanel.SaveCredentials();
			_speechManager.StopRecognize();
			gameObject.SetActive(false);
			base.HideWindow();
		}

		public void Close()
		{
			HideWindow();
		}
	}
}
