/*
 * Panel that offers two ways to add audio: importing a file through an AudioImporter, or recording
 * through the microphone panel. The background object's active state marks the panel as open, so
 * repeated ShowWindow or HideWindow calls do nothing. Escape and the close button both hide the
 * panel.
 */
using FastVSL.Audio.Record;
using FastVSL.Models.Audio;
using FastVSL.UI.Alerts;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.Utils;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using FastVSL.Internationalization;

namespace FastVSL.Audio
{
    public class AddAudioPanel : UiWindow
    {

		[CanBeNull]
        [Header("Activity")]
		[SerializeField]
		private FullScreenProgressbarController _activityIndicator;

		[SerializeField]
		[FormerlySerializedAs("background")]
		private GameObject _background;

		[SerializeField]
		[FormerlySerializedAs("microphonePanel")]
		private MicrophonePanel _microphonePanel;

		[NotNull]
		private readonly AudioImporter _audioImporter = new AudioImporter();

		private void Awake()
		{
			// Hands this panel's activity indicator, which may be unassigned, to the importer.
			_audioImporter.ActivityIndicator = _activityIndicator;
		}

        [UsedImplicitly]
        public void ImportAudioHandler()
        { 
			// The panel closes only when ShowDialog returns true; AudioTrackHelper.DidImportAudio
			// is passed along as the handler.
			if (_audioImporter.ShowDialog(false, AudioTrackHelper.DidImportAudio))
			{
				ClosePanel();
			}
        }


        [UsedImplicitly]
        public void RecordAudioHandler()
        {
			// With no devices listed it only warns and keeps the panel open.
			var noMicrophone = Microphone.devices.Length == 0;
			if (noMicrophone)
			{
				Alert.ShowWarningMessage(Localization.Localize("Your microphone is not connected! Please check your connection."));
				return;
			}
			
			ClosePanel();
			_microphonePanel.ShowWindow();
		}

        [UsedImplicitly]
        public void ClosePanel()
        {
            HideWindow();
        }

		#region UiWindow

		public override void ShowWindow()
		{
			if (_background.activeInHierarchy)
			{
				return;
			}

			base.ShowWindow();
			_background.SetActive(true);
		}


		public override void HideWindow()
		{
			if (!_background.activeInHierarchy)
			{
				return;
			}

			// The background is deactivated before base.HideWindow runs, the reverse of the order
			// in ShowWindow.
			_background.SetActive(false);
			base.HideWindow();
		}

		public override void OnEscKeyCode()
		{
			ClosePanel();
		}

		#endregion
    }
}
