/*
 * Fills an audio track menu and a language menu whenever the panel is enabled, then on Process
 * loads the chosen track's file, checks its WAV size, and asks the speech manager to recognize it
 * in the chosen language. Results come back through the speech manager's success and fail events,
 * which Process subscribes to just before starting. A successful result is matched line by line
 * against each slide's text, in slide order, and the matched word times become slide start times
 * and durations on the timeline. If the language list cannot be fetched, the panel sends the user
 * back to the login panel.
 */
#region Usings

using System.Collections.Generic;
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
using IBM.Watson.DeveloperCloud.Services.SpeechToText.v1;
using IBM.Watson.DeveloperCloud.Utilities;
using JetBrains.Annotations;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

#endregion

namespace FastVSL.UI.AutoSpeechRecognition
{
	public class SettingsPanel : MonoBehaviour
	{
		#region Fields
		/// <summary>
		/// FormerlySerializedAs keeps values that were serialized under the older field names.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs ("audioTrackMenu")]
		private Dropdown _audioTrackMenu;

		[SerializeField]
		[FormerlySerializedAs ("languageMenu")]
		private Dropdown _languageMenu;
		#endregion

		[SerializeField]
		[FormerlySerializedAs ("mainWindow")]
		private AutoSpeechRecognitionWindow _mainWindow;
	
		#region Mono Methods
		/// <summary>
		/// Both menus are rebuilt on every enable, so they follow the presentation's current tracks
		/// and the account's languages.
		/// </summary>
		private void OnEnable()
		{
			_audioTrackMenu.ClearOptions();
			Presentation presentation = Presentation.Current;
			AudioTracksData audioTracks = presentation.AudioTracks;
            
            if (audioTracks.Count > 0) {
                foreach (AudioTrack track in audioTracks.Items) {
                    AudioFileDescription audioData = presentation.AudioManager.GetAudioDescription(track.AudioIdentifier);
                    // This filter must match the one in Process, or the selected index would point
                    // at a different track.
                    if(audioData == null) {
                        continue;
                    }

                    _audioTrackMenu.options.Add(new Dropdown.OptionData() {
                        text = audioData.Name,
                    });
                }

                _audioTrackMenu.value = 0;
                _audioTrackMenu.RefreshShownValue();
            }

			_languageMenu.ClearOptions();
			// The indicator stays on until the GetLanguageList callback runs, on either outcome.
			AudioActivityIndicator.Instance.ShowHide (true);
			_mainWindow.SpeechManagerInstance.GetLanguageList (
				languageNames =>{
					AudioActivityIndicator.Instance.ShowHide(false);
					// A null list is treated as an account problem: this panel is hidden and the
					// login panel is shown again.
					if(languageNames == null){
						Alert.ShowErrorMessage("Oops! Something wrong with your account. Please, check it again.");
						_mainWindow.SettingsPanel.gameObject.SetActive(false);
						_mainWindow.LoginPanel.gameObject.SetActive(true);
						return;
					}
					foreach(var languageName in languageNames){
						_languageMenu.options.Add(new Dropdown.OptionData() {
							text = languageName,
						});
					}

					_languageMenu.value = 0;
					_languageMenu.RefreshShownValue();
				}
			);
		}
		#endregion

		#region Public Methods

		[UsedImplicitly]
		public void CancelProcessClick()
		{
			// While recognition is running, cancel only stops it and keeps the window open;
			// otherwise it closes the window.
			if (_mainWindow.SpeechManagerInstance.isRecognize)
				_mainWindow.SpeechManagerInstance.StopRecognize();
			else
				_mainWindow.Close();
		}
			
		[UsedImplicitly]
		public void Process()
		{
			// The menu lists only the tracks that have an audio description, so its index counts
			// those tracks alone; with none listed there is nothing to recognize.
			var audioData = Presentation.Current.AudioTracks.Items.Select(item => Presentation.Current.AudioManager.GetAudioDescription(item.AudioIdentifier)).Where(description => description != null).ElementAtOrDefault(_audioTrackMenu.value);

			// Null when the menu is empty or its index lies past the filtered list.
			if (audioData == null)
            {
				return;
			}

			AudioActivityIndicator.Instance.ShowHide(true);
			// The clip's audio data is loaded before Process(clip) and unloaded right after it
			// returns. The indicator is hidden here as soon as the request has been started, and
			// also in the fail and success handlers.
			FileLoader.LoadFile(
                new System.Uri(Presentation.Current.AudioManager.GetPath(audioData)),
                (www) => {
				var clip = www.GetAudioClip(false, false);
				clip.LoadAudioData();
				Process(clip);
				clip.UnloadAudioData();

				AudioActivityIndicator.Instance.ShowHide(false);
			},
            (errorMessage) => {
				AudioActivityIndicator.Instance.ShowHide(false);
			});
		}

		private void Process(AudioClip clip)
		{
			// A null connector ends the attempt with a log entry before any listener is added.
			RESTConnector connector = RESTConnector.GetConnector(_mainWindow.SpeechManagerInstance.Credentials, "/v1/recognize");
			if (connector == null)
			{
				Debug.LogError("RESTConnector.GetConnector failed");
				return;
			}

			// The WAV is built to measure size; the limit 4194304 bytes is 4 × 1024 × 1024, so
			// anything larger is rejected with an alert.
			var wav = WaveFile.CreateWAV(clip, 16);
			var fileSize = wav.Length;
			if (fileSize > 4194304) {
                Alert.ShowErrorMessage("The Audio is too large to recognize");
                return;
			}

			// The listeners are attached before Recognize so that a result from it reaches these
			// handlers; if Recognize refuses to start, every listener on the speech manager is
			// removed.
			_mainWindow.SpeechManagerInstance.onSpeechTextFail.AddListener(OnProcessFail);
			_mainWindow.SpeechManagerInstance.onSpeechTextReady.AddListener(OnProcessSuccessful);

			// The language is passed as the display text of the selected option.
			if (!_mainWindow.SpeechManagerInstance.Recognize(clip, _languageMenu.options[_languageMenu.value].text))
			{
				Debug.LogError("Speech recognize failed");
				_mainWindow.SpeechManagerInstance.RemoveAllListeners();
			}
		}

		/// <summary>
		/// Shows the service's message in an alert, logs it and hides the activity indicator.
		/// </summary>
		private static void OnProcessFail(string errorMesage)
		{
            Alert.Build (AlertType.Simple)
                 .SetTitle ("Attention")
                 .SetText ("{0}\nPlease check your audio for recognition", errorMesage)
                 .Display ();

			Debug.LogError(errorMesage);
			AudioActivityIndicator.Instance.ShowHide(false);
		}

		/// <summary>
		/// Times are in seconds, taken from recognition word timestamps; -1 in StartTime means no
		/// line of the slide was matched.
		/// </summary>
		private class SlideStamp
		{
			public float StartTime = -1f;
			public float EndTime = -1f;
		}

		/// <summary>
		/// Walks the slides in order, turning each slide's text into normalized lines. It then
		/// scans the results that follow the last matched one, and a result matches when its first
		/// transcript equals one line. Both the result index and the line index only move forward,
		/// so slides are matched in sequence.
		/// </summary>
		private static void OnProcessSuccessful(SpeechRecognitionEvent resultEvent)
		{
			var stamps = new List<SlideStamp>();

			var lastReadedIndex = -1;

			var slideCollection = SlidesManager.Instance.Collection;
			foreach (SlideData slideData in slideCollection.OrderedData) {

				var slideController = slideCollection.GetSlideController(slideData.Id);

				var stamp = new SlideStamp();
				// A slide without text elements yields one empty line.
				var textElements = slideController.ElementList.Where(element => element is TextElementController).ToArray();

				// The first slide is preset to 0–1 so it counts as placed even without a match; a
				// later match can extend EndTime but StartTime stays 0 because it is no longer
				// negative.
				if (slideData.Order == 0) {
					stamp.StartTime = 0;
					stamp.EndTime = 1;
				}

				var text = string.Empty;
				int count = textElements.Length;
				for (int i = 0; i < count; i++) {
					var element = (TextElementController)textElements[i];
					// Elements are joined with newlines, so every element contributes at least one
					// line.
					text += ((TextElementData)element.Data).Text;
					if (i < count - 1) {
						text += "\n";
					}
				}
				var textLines = text.ToLower().Split(new char[]{ '\n' });
				for (int i = 0; i < textLines.Length; i++) {
					// Strips everything except letters, digits, marks and whitespace, then
					// collapses whitespace runs: "Hello,  World!" becomes "hello world". Lines are
					// not trimmed, but transcripts are, so a line that keeps leading or trailing
					// space won't match.
					textLines[i] = Regex.Replace (textLines[i], @"[^\p{L}\p{N}\p{M}\s]+", string.Empty);
					textLines[i] = Regex.Replace (textLines[i], @"[\s]+", " ");
				}

				// Stamps are added in OrderedData order, but the placement pass looks them up by
				// slideData.Order, so it relies on Order equalling that position.
				stamps.Add (stamp);

				// The line index restarts for each slide, while lastReadedIndex carries over, so
				// each result is used by at most one slide.
				var lastLineReadedIndex = -1;

				for (int i = lastReadedIndex + 1; i < resultEvent.results.Length; i++) {
					// Only the first alternative of each result is compared.
					SpeechRecognitionAlternative textAlternative = resultEvent.results [i].alternatives[0];
					if (textAlternative == null)
						continue;

					for (int d = lastLineReadedIndex + 1; d < textLines.Length; d++) {
						if (!textLines [d].Equals (textAlternative.transcript.Trim ())) {
							continue;
						}
						lastLineReadedIndex = d;
						lastReadedIndex = i;

						// The start comes from the first word of the first matched result; each
						// later match pushes the end to its last word.
						if (stamp.StartTime < 0){
							stamp.StartTime = (float)textAlternative.Timestamps [0].Start;
						}

						stamp.EndTime = (float)textAlternative.Timestamps [textAlternative.Timestamps.Length - 1].End;
						break;
					}

					// Once the slide's last line has matched, the scan moves on to the next slide.
					// A result that matches no line is skipped and does not advance
					// lastReadedIndex.
					if (lastLineReadedIndex == textLines.Length - 1){
						break;
					}
				}

				// After the last result has been used, the remaining slides get no stamp, so
				// stamps can be shorter than the slide list.
				if (lastReadedIndex == resultEvent.results.Length - 1)
					break;
			}

			// A value of 0 or more means at least one result matched some line.
			if (lastReadedIndex >= 0) {

				float startTime= 0;
				SlideData lastSlideData = null;
				foreach (SlideData slideData in slideCollection.OrderedData) {
					// Every slide is taken off the timeline first, and only slides with a stamp
					// are put back.
					slideData.IsOnTimeline = false;
					if (slideData.Order >= stamps.Count) {
						continue;
					}

					var stamp = stamps [slideData.Order];
					if (stamp.StartTime < 0){
						continue;
					}

					lastSlideData = slideData;
					slideData.IsOnTimeline = true;
					// The start is floored and kept no earlier than the previous placed slide's
					// end. The duration is ceil(end) − start, raised to 0.5 and cast to long, so a
					// gap below 1 ends as 0. Example: previous end 12 and stamp 10.4–15.2 give a
					// start of 12 and a duration of 16 − 12 = 4.
					slideData.StartTime = slideData.Order == 0 ? 0 : (long)Mathf.Max (startTime, Mathf.FloorToInt (stamp.StartTime));
					slideData.Duration = (long)Mathf.Max (Mathf.CeilToInt (stamp.EndTime) - slideData.StartTime, 0.5f);
					// Text animation speed is recalculated on the slide's view after its timing
					// changes.
					slideCollection.Perform (
						(view) => {
							view.UpdateTextAnimationSpeed ();
						}
						,
						slideData.Id
					);

					// The next slide cannot start before this one's EndTime, and the presentation
					// length grows to cover it.
					startTime = slideData.EndTime;
					if (startTime > Presentation.Current.PresentationLength)
					{
						Presentation.Current.PresentationLength = startTime;
					}
				}

				// The last placed slide is stretched to the end of the presentation.
				if (lastSlideData != null) {
					lastSlideData.Duration = Presentation.Current.PresentationLength - lastSlideData.StartTime;

					slideCollection.Perform (
						(view) => {
							view.UpdateTextAnimationSpeed ();
						}
						,
						lastSlideData.Id
					);
				}
			}
			else {
                Alert.ShowWarningMessage("Can't recognize any slides");
            }

			// The indicator is hidden on both branches.
			AudioActivityIndicator.Instance.ShowHide (false);
        }
		#endregion
	}
}
