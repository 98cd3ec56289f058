/*
 * Exports the current presentation as a video in three stages run by one coroutine: an audio track
 * written by TimelineAudioGenerator to a temp mp3, one numbered PNG per frame rendered through
 * _renderCamera into a temp frames folder, and an MP4 built from both by ExporterToMP4. Before any
 * frame is rendered, the first and last image of each slide are captured, so that SetAnimationOn
 * can hand a pair of them to SnapshotController for a slide transition. StartExport must begin
 * each run, as it fills _slideDatas and the callbacks that later steps read. A cancel from the
 * progress bar sets a flag that is checked between stages and after each frame, and it is
 * forwarded to the exporter during encoding.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FastVSL.Animations;
using FastVSL.Audio;
using FastVSL.Presentations;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.UI.PublishSettings;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using Process = System.Diagnostics.Process;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace FastVSL.ExportVideo
{					
	public class VideoCreator : MonoBehaviour
	{
		[SerializeField] private FullScreenProgressbarController _progressbar;
		[SerializeField, FormerlySerializedAs("renderCamera")] private Camera _renderCamera;

		private string _pathToFrames;
		/// <summary>
		/// Pattern handed to the exporter; it must name the same files that _FRAME_FILE_FORMAT
		/// writes, e.g. index 12 gives frame000012.png under both.
		/// </summary>
		private const string _IMAGES_FORMAT = "frame%06d.png";
		private const string _FRAME_FILE_FORMAT = "{0}/frame{1:000000}.png";

		/// <summary>
		/// Size of every captured frame and prepared slide image; ReadPixels copies this rectangle
		/// from the camera's target texture, so that texture must be at least 1280x720.
		/// </summary>
		private const int _SLIDE_WIDTH = 1280;
		private const int _SLIDE_HEIGHT = 720;

		private Process _ffmpegProcess;
		private RenderTexture _textureToExportRender;
		private string _finalAudioPath;
		private bool _isRequireStopExport = false;
		private bool _isHasError = false;
		/// <summary>
		/// Used both for the frame count and for each frame's time: frame n shows the presentation
		/// at n / 25 seconds.
		/// </summary>
		private float _fps = 25.0f;
		/// <summary>
		/// One entry per element of _slideDatas, at the same index; the textures are created by
		/// this class and destroyed once frame generation ends.
		/// </summary>
		private FirstAndLastSlideFrame[] _preparedFrames;
		private readonly UnityEvent _additionalCancelEvent = new UnityEvent();
		private UnityAction<string> _onFailAction;
		private UnityAction<string> _onSuccessAction;
		private IPublishSettingsModel _publishSettings;
		private SlideData[] _slideDatas;
		/// <summary>
		/// Slide shown on the last rendered frame, compared by reference in SetAnimationOn to
		/// detect a slide change.
		/// </summary>
		private SlideData _previousSlideData;
		private const string _PROGRESS_TITLE = "Creating a presentation";
		private const string _GENERATE_FRAME_SEQUENCE_FAILED = "Generating of frame sequence was failed";

		/// <summary>
		/// The names are fixed inside the temp folder, so each export reuses the same frames folder
		/// and audio file and deletes them afterwards.
		/// </summary>
		private void Awake()
		{
			var tmp = Path.GetTempPath();
			_pathToFrames = Path.Combine(tmp, "frames");
			_finalAudioPath = Path.Combine(tmp, "final_audio.mp3");
		}

		internal void StartExport([NotNull] IPublishSettingsModel publishSettings,
			[NotNull] UnityAction<string> onSuccessAction,
			[NotNull] UnityAction<string> onFailAction)
		{
			_isHasError = false;
			_onSuccessAction = onSuccessAction;
			_onFailAction = onFailAction;
			_publishSettings = publishSettings;
			// Frames left by an earlier run are removed, so the folder holds only this run's
			// files.
			if (Directory.Exists(_pathToFrames))
			{
				Directory.Delete(_pathToFrames, true);
			}

			// The slide list is fixed here for the whole run; PrepareFramesForTransitionAnimations
			// and SetAnimationOn index into this array.
			_slideDatas = SlidesManager.Instance.Collection.InstalledData.ToArray();

			StartCoroutine(ProcessExport());
		}

		private IEnumerator ProcessExport()
		{
			_isRequireStopExport = false;
			// The cancel handler hides the bar at once; the running stage sees the flag only at
			// its next check.
			_progressbar.Show(true,
				() =>
				{
					_isRequireStopExport = true;
					_additionalCancelEvent.Invoke();
					_progressbar.Show(false);
				});
			_progressbar.SetTitle(_PROGRESS_TITLE);
			_progressbar.SetStatus("1/3. Creating a audio track…");
			_progressbar.SetProgress(new TextProgress(string.Empty));
			// Waiting one frame lets the bar draw before the audio work starts and gives a cancel
			// a chance to arrive.
			yield return new WaitForEndOfFrame();

			if (_isRequireStopExport)
			{
				yield break;
			}

			var presentation = Presentation.Current;
			var audioGenerator = FindObjectOfType<TimelineAudioGenerator>();
			// With no TimelineAudioGenerator in the scene, no audio file is written here.
			if (audioGenerator != null)
			{
				yield return audioGenerator.GenerateCoroutine(_finalAudioPath, presentation.PresentationLength);
			}

			_progressbar.SetStatus("2/3. Creating a sequence of frames…");
			yield return new WaitForEndOfFrame();
			if (_isRequireStopExport)
			{
				ClearFinalAudio();
				yield break;
			}

			// Slide images must exist before frame rendering, because SetAnimationOn reads them
			// for transitions.
			yield return PrepareFramesForTransitionAnimations();

			Directory.CreateDirectory(_pathToFrames);

			yield return GenerateFrameSequence();

			// Cleared so the next export starts with no previous slide, which SetAnimationOn
			// compares against; the captured textures are released, as nothing reads them now.
			_previousSlideData = null;
			_slideDatas = null;
			foreach (var preparedFrame in _preparedFrames)
			{
				Destroy(preparedFrame.firstFrame);
				Destroy(preparedFrame.lastFrame);
			}
			_preparedFrames = null;

			if (_isHasError)
			{
				_onFailAction?.Invoke(_GENERATE_FRAME_SEQUENCE_FAILED);
				_progressbar.Show(false);
				yield break;
			}

			_progressbar.SetStatus("3/3. Creating a video…");
			_progressbar.SetProgress(new TextProgress(string.Empty));
			yield return new WaitForEndOfFrame();

			// Also reached after a cancel during frame rendering, because GenerateFrameSequence
			// only ends its own loop and leaves the error flag false.
			if (_isRequireStopExport)
			{
				ClearFinalAudio();
				ClearFarmes();
				_preparedFrames = null;
				yield break;
			}

			var videoSettings = new VideoSettingsModel
			{
				PathToFarmes = _pathToFrames,
				FrameFileFormat = _IMAGES_FORMAT,
				PathToAudioTrack = _finalAudioPath,
				DestinationFolder = _publishSettings.DestPath,
				OutputFileName = _publishSettings.FileName,
				PresentationLenght = Presentation.Current.PresentationLength,
				TargetFps = _fps,
				Title = _publishSettings.IsMetaEnabled ? _publishSettings.MetaTitle : null,
				Description = _publishSettings.IsMetaEnabled ? _publishSettings.MetaDescription : null,
				Comment = _publishSettings.IsMetaEnabled ? _publishSettings.MetaKeywords : null
			};
			videoSettings.SetVideoQuality(_publishSettings.VideoQuality);

			IVideoExporter videoExporter = new ExporterToMP4();
			// The listeners are replaced so that a cancel now reaches only the exporter's stop
			// request.
			_additionalCancelEvent.RemoveAllListeners();
			_additionalCancelEvent.AddListener(videoExporter.RequestStopExport);
			yield return videoExporter.ExportVideo(videoSettings, _onSuccessAction, _onFailAction);

			// Temp files are removed once the exporter coroutine ends, whichever callback it
			// reported through.
			ClearFinalAudio();
			ClearFarmes();

			_progressbar.Show(false);
		}

		/// <summary>
		/// Renders the presentation frame by frame and writes each frame as a PNG; a failed write
		/// sets _isHasError and a cancel ends the loop early.
		/// </summary>
		private IEnumerator GenerateFrameSequence()
		{
			var frameTexture = new Texture2D(_SLIDE_WIDTH, _SLIDE_HEIGHT, TextureFormat.ARGB32, false);
			// The frame rate is restored and the texture released on every exit: completion,
			// cancel and write failure.
			int targetFrameRateBackUp = Application.targetFrameRate;

			Application.targetFrameRate = 0;

			// Example: a length of 10.02 s at 25 fps gives CeilToInt(250.5) = 251, and since the
			// loop is inclusive, frames 0 to 251 are written, 252 files. Frame 251 sits at 10.04
			// s, past the end, so SetAnimationOn leaves the scene as frame 250 left it.
			int targetFrameQuantity = Mathf.CeilToInt(Presentation.Current.PresentationLength * _fps);

			if (_textureToExportRender == null)
			{
				_textureToExportRender = RenderTexture.GetTemporary(_SLIDE_WIDTH, _SLIDE_HEIGHT, 0, RenderTextureFormat.ARGB32);
			}

			for (int frameIndex = 0; frameIndex <= targetFrameQuantity; frameIndex++)
			{
				SetAnimationOn(frameIndex / _fps);

				//
				// Для отрисовки содержимого вьюпорта в текстуру
				//
				_renderCamera.Render();

				_progressbar.SetProgress(new CreateFramesProgress(frameIndex, targetFrameQuantity));

				// The pixels are read one frame after Render is called, from whatever the camera's
				// target texture then holds; the yield also lets the progress bar update.
				yield return null;

				try
				{
					var framePath = string.Format(_FRAME_FILE_FORMAT, _pathToFrames, frameIndex);

					var currentRenderTexture = RenderTexture.active;
					RenderTexture.active = _renderCamera.targetTexture;
					frameTexture.ReadPixels(new Rect(0, 0, _SLIDE_WIDTH, _SLIDE_HEIGHT), 0, 0);
					frameTexture.Apply();
					RenderTexture.active = currentRenderTexture;
					var imageData = frameTexture.EncodeToPNG();
					File.WriteAllBytes(framePath, imageData);
				}
				catch (Exception exception)
				{
					// The exception is only logged; the caller learns of it through _isHasError.
					Console.WriteLine(exception);
					_isHasError = true;
					Application.targetFrameRate = targetFrameRateBackUp;
					Destroy(frameTexture);
					yield break;
				}

				if (_isRequireStopExport)
				{
					PreviewController.Stop();
					Application.targetFrameRate = targetFrameRateBackUp;
					Destroy(frameTexture);
					yield break;
				}
			}

			Application.targetFrameRate = targetFrameRateBackUp;
			Destroy(frameTexture);
		}

		private void ClearFarmes()
		{
			Directory.Delete(_pathToFrames, true);
		}

		/// <summary>
		/// Deletes the mp3 only when the presentation has at least one audio track.
		/// </summary>
		private void ClearFinalAudio()
		{
			if (Presentation.Current.AudioTracks.Count > 0)
			{
				File.Delete(_finalAudioPath);
			}
		}

		/// <summary>
		/// For every slide in order, captures its image at animation time 0 and at its Duration: it
		/// selects the slide, sets the time, waits for the end of the frame and reads the camera's
		/// target texture. The previously selected slide and RenderTexture.active are restored
		/// afterwards, and cancel is not checked here.
		/// </summary>
		private IEnumerator PrepareFramesForTransitionAnimations()
		{
			var slidesManager = SlidesManager.Instance;
			_preparedFrames = new FirstAndLastSlideFrame[_slideDatas.Length];
			string currentSlideId = slidesManager.SelectedSlideIdentifier;

			for (int slideIndex = 0; slideIndex < _slideDatas.Length; slideIndex++)
			{
				var data = _slideDatas[slideIndex];
				slidesManager.SetSelectedSlideIdentifier(data.Id);
				var slide = slidesManager.Collection.GetSlideController(data.Id);
				var activeRt = RenderTexture.active;

				var firstAndLastFrames = new FirstAndLastSlideFrame();
				_preparedFrames[slideIndex] = firstAndLastFrames;

				//
				// first frame texture
				//
				slide.SetAnimationOn(0.0f);
				yield return new WaitForEndOfFrame();
				firstAndLastFrames.firstFrame = new Texture2D(_SLIDE_WIDTH, _SLIDE_HEIGHT, TextureFormat.ARGB32, false);
				RenderTexture.active = _renderCamera.targetTexture;
				firstAndLastFrames.firstFrame.ReadPixels(new Rect(0, 0, _SLIDE_WIDTH, _SLIDE_HEIGHT), 0, 0);
				firstAndLastFrames.firstFrame.Apply();

				//
				// last frame texture
				//
				slide.SetAnimationOn(slide.Data.Duration);
				yield return new WaitForEndOfFrame();
				firstAndLastFrames.lastFrame = new Texture2D(_SLIDE_WIDTH, _SLIDE_HEIGHT, TextureFormat.ARGB32, false);
				RenderTexture.active = _renderCamera.targetTexture;
				firstAndLastFrames.lastFrame.ReadPixels(new Rect(0, 0, _SLIDE_WIDTH, _SLIDE_HEIGHT), 0, 0);
				firstAndLastFrames.lastFrame.Apply();

				RenderTexture.active = activeRt;
			}
			
			slidesManager.SetSelectedSlideIdentifier(currentSlideId);
		}

		/// <summary>
		/// Puts the scene into its state at the given presentation time: selects the slide covering
		/// that time, drives any transition on SnapshotController and sets the slide's own
		/// animation time.
		/// </summary>
		private void SetAnimationOn(float second)
		{
			var slidesManager = SlidesManager.Instance;

			// Times outside [0, length) change nothing, which covers the extra last frame.
			if (second < 0.0f || second >= Presentation.Current.PresentationLength)
			{
				return;
			}

			//
			// Активируется слайд
			//
			var currentSlideData = _slideDatas.First(element => second >= element.StartTime && second < element.EndTime);
			float currentCursorPos = second - currentSlideData.StartTime;

			//
			// Включение/выключение анимации перехода между слайдами
			//
			string animationName = currentSlideData.TransitionAnimationName;
			// Only slides after the first, with an animation name other than "None" that the
			// animation settings list holds, get a transition.
			bool isUseCrossFade = currentSlideData.Order > 0 && !string.IsNullOrEmpty(animationName) && !animationName.Equals("None") &&
				SnapshotController.Instance.AnimationSettingsList.Any(item => item.Name.Equals(animationName));
			var snapController = SnapshotController.Instance;

			// The transition images are chosen only on the frame where the slide changes; later
			// frames only move the animation time.
			if (_previousSlideData != currentSlideData)
			{
				snapController.SetVisible(false);
				if (isUseCrossFade)
				{
					var optionItem = snapController.AnimationSettingsList.FirstOrDefault(item => item.Name.Equals(animationName));
					// The snapshot is shown only when moving to a slide of higher Order.
					snapController.SetVisible(_previousSlideData.Order < currentSlideData.Order);
					int self = Array.IndexOf(_slideDatas, currentSlideData);
					// With ApplyCurrentSlide the pair is this slide's first image followed by the
					// previous slide's last image; without it, the order is reversed.
					var firstImage = optionItem.ApplyCurrentSlide
						? _preparedFrames[self].firstFrame
						: _preparedFrames[self - 1].lastFrame;
					var secondImage = optionItem.ApplyCurrentSlide
						? _preparedFrames[self - 1].lastFrame
						: _preparedFrames[self].firstFrame;
					snapController.PlayAnimation(optionItem.Clip, firstImage, secondImage);
				}

				_previousSlideData = currentSlideData;
			}

			if (isUseCrossFade)
			{
				var optionItem = snapController.AnimationSettingsList.FirstOrDefault(item => item.Name.Equals(animationName));
				snapController.GoToTime(currentCursorPos, false);
				if (optionItem != null)
				{
					// The slide's own animation waits for the transition to finish: with a 1.0 s
					// clip, a cursor of 1.5 s sets the slide to 0.5 s and a cursor of 0.4 s clamps
					// to 0.
					currentCursorPos = Mathf.Clamp(currentCursorPos - optionItem.Clip.length, 0.0f, float.MaxValue);
				}
			}
			else
			{
				snapController.SetVisible(false);
			}

			slidesManager.SetSelectedSlideIdentifier(currentSlideData.Id);
			slidesManager.Collection.GetSlideController(currentSlideData.Id)
				.SetAnimationOn(currentCursorPos);
		}
	}
}
