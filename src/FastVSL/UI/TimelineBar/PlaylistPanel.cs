/*
 * Keeps the timeline's audio bars and pushes timeline-wide state into them: AddAudioItem
 * instantiates a bar prefab, initialises its AudioBarCell and records it in audioBarList, and
 * WholeTime, Scale and EndZoom then fan out to every recorded bar. The handler and
 * timelineRenderer get the same whole time and scale. Slide events are forwarded to
 * slidesBarController. Start lets the layout size the viewport first, then pins it one frame
 * later. The content pivot is kept equal to the scrollbar value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
	public class PlaylistPanel : MonoBehaviour
	{
		[SerializeField]
		private GameObject audioBarPrefab;

		[SerializeField]
		private TimelineHandler handler;

		[SerializeField]
		private Transform parentForAudioItems;

		[SerializeField]
		private LayoutElement playlistElement;

		[SerializeField]
		private RectTransform playlistRect;

		[SerializeField]
		private Scrollbar scrollBar;

		[SerializeField]
		private SlidesBarController slidesBarController;

		[SerializeField]
		private TimelineScaleRenderer timelineRenderer;

		[SerializeField]
		private LayoutElement viewportElement;

		[SerializeField]
		private RectTransform viewportRect;

		private readonly List<AudioBarCell> audioBarList = new List<AudioBarCell> ();
		private float scale = 1f;
		/// <summary>
		/// Default whole time, used until WholeTime is set. AddAudioItem hands it to each new bar.
		/// </summary>
		private float wholeTime = 120f;

		[PublicAPI]
		public List<AudioBarCell> AudioBarList {
			get { return audioBarList; }
		}

		[PublicAPI]
		public float WholeTime {
			get { return wholeTime; }
			set {
				// Each bar's SetWholeTime restarts its sizing coroutine, so every bar is re-laid
				// out against the new total.
				wholeTime = value;
				timelineRenderer.WholeTime = wholeTime;
				foreach (var item in audioBarList)
					item.SetWholeTime (wholeTime);
			}
		}

		[PublicAPI]
		public float Scale {
			set {
				scale = value;
				UpdateScale ();
			}
		}

		public bool IsHolderDragging { get; set; }

		[PublicAPI]
		public TimelineHandler Handler {
			get { return handler; }
		}

		private void Start ()
		{
			// The layout sizes the viewport first. After the end of the frame,
			// ConfigurePanel(false) copies the measured playlistRect height and width into fixed
			// values.
			ConfigurePanel (true);

			timelineRenderer.WholeTime = wholeTime;

			StartCoroutine (ConfigurePanelWithDelay (false));
		}

		private void OnEnable ()
		{
			AddSlideItems ();
		}

		[PublicAPI]
		public void AddAudioItem (AudioFileDescription audioDesc, AudioCell module, float startTime)
		{
			// The container takes part in layout only while a bar is added.
			// ContentIgnoreLayoutDisable switches this off again after the frame ends.
			parentForAudioItems.gameObject.GetComponent<LayoutElement> ().ignoreLayout = false;
			var go = Instantiate (audioBarPrefab, parentForAudioItems);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector3 (0, 0, 0);

			// The prefab needs a child named "AudioBarCell"; Find returns null otherwise, and the
			// next call fails.
			var barController = go.transform.Find ("AudioBarCell").gameObject.GetComponent<AudioBarCell> ();
			barController.InitItem (audioDesc, module, wholeTime, startTime, viewportRect);
			audioBarList.Add (barController);
			module.AudioBarItem = barController;
			module.SetAudioBarParent (parentForAudioItems);
			// Places the bar at startTime / wholeTime × viewport width × scale. For example, 30 /
			// 120 × 800 × 2 gives x = 400. The width is set later, by the bar's own Init after the
			// frame ends.
			barController.SetScale (scale);

			StartCoroutine (ContentIgnoreLayoutDisable ());
		}

		[PublicAPI]
		public void RemoveAudioItem ([NotNull] AudioBarCell cell)
		{
			// Only the list entry is dropped. Later WholeTime, Scale and EndZoom calls skip this
			// bar.
			audioBarList.Remove (cell);
		}

		private IEnumerator ContentIgnoreLayoutDisable ()
		{
			yield return new WaitForEndOfFrame ();
			parentForAudioItems.gameObject.GetComponent<LayoutElement> ().ignoreLayout = true;
		}

		private void AddSlideItems ()
		{
			slidesBarController.Clear ();

			if (SlidesManager.Instance != null)
				slidesBarController.Init ();
		}

		[PublicAPI]
		public void ConfigurePanel (bool needRescale)
		{
			// false - выставляем панель
			// true - пересчитываем

			if (!needRescale) {
				playlistElement.preferredHeight = playlistRect.rect.height;
				viewportElement.ignoreLayout = true;
				playlistElement.ignoreLayout = false;
				viewportRect.anchorMin = Vector2.zero;
				viewportRect.anchorMax = Vector2.one;
				viewportRect.localPosition = Vector2.zero;
				viewportRect.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, playlistRect.rect.width);
				viewportRect.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, playlistRect.rect.height);
			} else {
				viewportElement.ignoreLayout = false;
				playlistElement.preferredHeight = -1;
			}
		}

		[PublicAPI]
		public IEnumerator ConfigurePanelWithDelay (bool needRescale)
		{
			yield return new WaitForEndOfFrame ();

			ConfigurePanel (needRescale);
		}

		[PublicAPI]
		public void SlideScaled (SlideBarCell cell, float delta)
		{
			slidesBarController.SlideScaled (cell, delta);
		}

		[PublicAPI]
		public void SlideMoved (SlideBarCell cell, float delta)
		{
			slidesBarController.SlideMoved (cell, delta);
		}

		[PublicAPI]
		public void SlideWasSelected (SlideBarCell slideBarCell)
		{
			var slidePosition = slidesBarController.GetRelativePositionByOrder (slideBarCell.SlideController.Data.Order);

			// A negative position means no slide with that order was found, and the handler stays
			// where it is.
			if (slidePosition >= 0)
				handler.RelativePosition = slidePosition;
		}

		[PublicAPI]
		public void SetHandlerPosition (float position)
		{
			handler.RelativePosition = position;
			handler.NotifyEndDrag ();
		}

		private void UpdateScale ()
		{
			foreach (var item in audioBarList)
				item.SetScale (scale);
			handler.SetScale (scale);
			NormalizePivotOfSlidesContent ();
		}

		[UsedImplicitly]
		public void OnScrollValueChanged ()
		{
			NormalizePivotOfSlidesContent ();
		}

		/// <summary>
		///     Установить значение pivot равное значению скроллбара.
		/// </summary>
		private void NormalizePivotOfSlidesContent ()
		{
			// At scale 1 the scrollbar is forced to 0. The pivot's x then equals the scrollbar
			// value (0 to 1), so 0.5 puts the pivot at the content's horizontal centre.
			if (scale.Equals (1f))
				scrollBar.value = 0;
			((RectTransform)parentForAudioItems.transform).pivot = new Vector2 (scrollBar.value, 1);
		}

		[PublicAPI]
		public AudioBarCell GetAudioBarCell ([NotNull] AudioTrack track)
		{
			// Matches by reference to the track and returns null when no bar holds it.
			return audioBarList.FirstOrDefault (element => element.Cell.CurrentAudioTrack == track);
		}

		/// <summary>
		///     Отработать включение и выключение снэпинга аудио.
		/// </summary>
		[UsedImplicitly]
		public void OnAudioSnappingValueChanged (bool value)
		{
			Configuration.Snapping.IsAudioSnappingEnabled = value;
		}

		public void EndZoom ()
		{
			// Each bar waits until the frame ends, then resizes its texture to its rect, capped at
			// 4096. It loads a clip to redraw the graph when none is loaded.
			audioBarList.ForEach (item => StartCoroutine (item.ResizeTexture ()));
		}
	}
}
