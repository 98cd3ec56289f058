using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
	/// <summary>
	/// Элемент для визуализации аудио на временной шкале.
	/// </summary>
	[RequireComponent (typeof(AudioSource))]
	public class AudioBarCell : UIBehaviour
	{
		/// <summary>
		///     Максимальная разница во времени, при которой происходит снэп секунд.
		/// </summary>
		private const float _MAX_SNAPPING_TIME_DIFFERENCE = 0.5f;
		/// <summary>
		///     Минимально допустимый размер текстуры.
		/// </summary>
		private const int _MIN_TEXTURE_SIZE = 2;

		/// <summary>
		///     Максимально допустимый размер текстуры.
		/// </summary>
		private const int _MAX_TEXTURE_SIZE = 4096;

		/// <summary>
		///     Максимально допустимый размер чанка семплов.
		///     GetData выдает ошибку, если размер чанка больше чем 65535.
		/// </summary>
		private const int _MAX_CHUNK_SIZE = 65535;

		/// <summary>
		///     Название аудио.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs ("audioName")]
		[FormerlySerializedAs ("_audioName")]
		private Text _audioNameLabel;

		private float _backupPositionX;

		/// <summary>
		///     Курсор для визуализации захвата ручки.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs ("cursor")]
		private Texture2D _cursor;

		private Vector2 _cursorOffset;

		private float _horisontalOffsetOfPressDownMouse;

		/// <summary>
		///     Визуализатор для аудио.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs ("image")]
		private RawImage _image;

		private bool _isMouseDown;

		private RectTransform _parentRect;

		private RectTransform _rectTransform;

		private float _relativePosition;

		private float _sizeWithoutScale;

		private RectTransform _viewportRectTransform;

		/// <summary>
		///     Полное время всех аудио.
		/// </summary>
		private float _wholeTime;

		/// <summary>
		///     Описание аудио.
		/// </summary>
		private AudioFileDescription _audioDescription;

		private AudioClip _audioClip;

		private ResizeTextureStates _resizeState;

		private Coroutine _initCoroutine;

		/// <summary>
		///     Абсолютная позиция ручки
		/// </summary>
		[PublicAPI]
		public float HandlerPosition { private get; set; }

		/// <summary>
		///     Ссылка на ячейку таймлайна.
		/// </summary>
		internal AudioCell Cell { get; private set; }

		/// <summary>
		///     Аудио источник для визуализации звука.
		/// </summary>
		public AudioSource AudioSource { get; private set; }

		/// <summary>
		///     Установить новое время.
		/// </summary>
		[PublicAPI]
		public void SetWholeTime (float value)
		{
			_wholeTime = value;
			UpdateTexture ();
		}

		protected override void Awake ()
		{
			HandlerPosition = 0;
			AudioSource = GetComponent<AudioSource> ();
			_cursorOffset = new Vector2 ((_cursor.width) * 0.5f, (_cursor.height) * 0.5f);
			_parentRect = transform.parent.GetComponent<RectTransform> ();
			_rectTransform = GetComponent<RectTransform> ();
		}

		protected override void Start ()
		{
			_image.texture = new Texture2D (_MIN_TEXTURE_SIZE, _MIN_TEXTURE_SIZE);
			UpdateTexture ();
		}

		/// <summary>
		///     Обновить текстуру.
		/// </summary>
		private void UpdateTexture ()
		{
			// A previous Init still pending is stopped, so only the new one sizes the bar.
			if (_initCoroutine != null)
				StopCoroutine (_initCoroutine);
			_initCoroutine = StartCoroutine (Init ());
		}

		/// <summary>
		///     Обновить текстуру.
		/// </summary>
		private IEnumerator Init ()
		{
			// Waits for the end of frame so layout has settled and the rect widths read below are
			// current.
			yield return new WaitForEndOfFrame ();

			// Bar width is the track's share of the whole timeline measured in viewport units,
			// e.g. a 30 s track on a 120 s timeline in a 800 px viewport gives 200 px before zoom.
			_sizeWithoutScale = _viewportRectTransform.rect.width * (Cell.CurrentAudioTrack.Duration / _wholeTime);
			var parentRectTransformRect = _parentRect.rect;
			// The parent content is wider than the viewport when zoomed in, so this ratio is the
			// current zoom factor; at 1600 px content over 800 px viewport the 200 px bar becomes
			// 400 px.
			var scale = parentRectTransformRect.width / _viewportRectTransform.rect.width;
			_rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, _sizeWithoutScale * scale);
			// Position is kept as a fraction of the whole time so it survives zoom and width
			// changes; a _wholeTime of zero makes this and the size above non-finite.
			_relativePosition = Cell.CurrentAudioTrack.BeginFrom / _wholeTime;
			_rectTransform.localPosition = new Vector3 (_relativePosition * _parentRect.rect.width, 0, 0);

			yield return ResizeTexture ();
		}

		/// <summary>
		///     Обновить текстуру.
		/// </summary>
		[UsedImplicitly]
		internal IEnumerator ResizeTexture ()
		{
			// Reads sizeDelta only after layout has been applied for this frame.
			yield return new WaitForEndOfFrame ();

			var rectSize = _rectTransform.sizeDelta;

			// Textures below 2 px are skipped, as is a texture already matching the rect size.
			if (rectSize.x < _MIN_TEXTURE_SIZE || rectSize.y < _MIN_TEXTURE_SIZE ||
			    (Mathf.Abs (_image.texture.width - rectSize.x) <= float.Epsilon &&
			     Mathf.Abs (_image.texture.height - _rectTransform.sizeDelta.y) <= float.Epsilon))
				yield break;

			var currentTexture = _image.texture as Texture2D;

			if (currentTexture == null)
				yield break;

			// Both sides are truncated to int and capped at 4096, so a rect wider than that is
			// drawn on a 4096 px texture stretched by the RawImage.
			var width = Mathf.Min ((int)_rectTransform.sizeDelta.x, _MAX_TEXTURE_SIZE);
			var height = Mathf.Min ((int)_rectTransform.sizeDelta.y, _MAX_TEXTURE_SIZE);

			if (currentTexture.width == width && currentTexture.height == height)
				yield break;

			currentTexture.Resize (width, height);
			currentTexture.Apply ();

			// The clip is loaded once per pending redraw; while loading, further resizes only
			// change the texture size and the graph in progress picks it up.
			if (_audioClip == null && _resizeState != ResizeTextureStates.ClipLoading) {
				_resizeState = ResizeTextureStates.ClipLoading;
				CommonAudioManager.LoadNonStraem (_audioDescription, item => {
					_audioClip = item.Clip;
					StartCoroutine (GenerateGraph ());
				});
			}
		}

		/// <summary>
		///     Генерирует график аудио на основании Streaming=false клипа.
		/// </summary>
		/// <returns> Требуемое время перерисовки графика. </returns>
		private IEnumerator GenerateGraph ()
		{
			// GenerateGraph checks for Abort at each chunk and each column; any exit releases the
			// buffers, drops the clip and returns to Idle so the next resize can load again.
			_resizeState = ResizeTextureStates.DrawTexture;
			var currentTexture = _image.texture as Texture2D;
			var channelCount = _audioClip.channels;
			var samplesCount = _audioClip.samples;
			var textureStatus = InitGraphStatus (samplesCount, channelCount, currentTexture.width, currentTexture.height);

			// По каждой колонке...
			while (textureStatus.SamplesRemaind > 0) {
				if (_resizeState == ResizeTextureStates.Abort) {
					textureStatus.Dispose ();
					_audioClip = null;
					_resizeState = ResizeTextureStates.Idle;
					yield break;
				}

				yield return new WaitForEndOfFrame ();
				// The read offset is derived from what is left rather than kept separately, so it
				// stays correct after the status is rebuilt for a new size.
				var readedSamples = _audioClip.samples - textureStatus.SamplesRemaind;

				// Если остаток семплов больше буфера - читаем буфер.
				_audioClip.GetData (textureStatus.Chunk, readedSamples);
				// The last chunk may be only partly filled; only the samples still remaining are
				// processed.
				var readedSamplesCount = Mathf.Min (textureStatus.Chunk.Length, textureStatus.SamplesRemaind);
				textureStatus.SamplesRemaind -= readedSamplesCount;
				var needDrawTexture = false;

				// Проходимся по всем доступным семплам в текущем буфере с учетом символьной ширины.
				for (var i = 0; i < readedSamplesCount / channelCount; i++) {
					if (_resizeState == ResizeTextureStates.Abort) {
						textureStatus.Dispose ();
						_audioClip = null;
						_resizeState = ResizeTextureStates.Idle;
						yield break;
					}

					// Нормализуем позицию семпла к многоканальному wav-файлу.
					var normalizeIndex = i * channelCount;

					// Выбираем максимальное значение семпла левого канала в колонке.
					textureStatus.MaxSampleValueOfFirstChannelForColumn = Mathf.Max (
						Mathf.Abs (textureStatus.Chunk [normalizeIndex]),
						textureStatus.MaxSampleValueOfFirstChannelForColumn);

					// Выбираем максимальное значение семпла правого канала в колонке.
					textureStatus.MaxSampleValueOfSecondChannelForColumn = Mathf.Max (
						Mathf.Abs (channelCount <= 1
							? textureStatus.Chunk [normalizeIndex]
							: textureStatus.Chunk [normalizeIndex + 1]),
						textureStatus.MaxSampleValueOfSecondChannelForColumn);

					// Инкрементируем количество опрошенных семплов в текущей колонке.
					textureStatus.SamplesReadedForColumn++;

					// Проверяем вхождение в текущую колонну.
					if (textureStatus.SamplesPerColumn != textureStatus.SamplesReadedForColumn &&
					    (normalizeIndex != readedSamplesCount || textureStatus.SamplesRemaind != 0))
						continue;

					// Закрашиваем текущую колонну.
					var yLevelOfFirstChannel = Mathf.RoundToInt (
						textureStatus.MaxSampleValueOfFirstChannelForColumn * textureStatus.MaxRow);
					// With a single channel both halves mirror the same samples.
					var yLevelOfSecondChannel = Mathf.RoundToInt (
						textureStatus.MaxSampleValueOfSecondChannelForColumn * textureStatus.MaxRow);

					// The first channel is drawn upward from the middle row and the second
					// downward, giving a mirrored shape about the centre; e.g. height 64 gives
					// MaxRow 32.
					for (var y = 0; y < textureStatus.MaxRow; ++y) {
						if (y <= yLevelOfFirstChannel)
							textureStatus.Blank[(textureStatus.MaxRow - y - 1) * textureStatus.Width +
							                    textureStatus.ColumnCounter] = Color.green;
						if (y <= yLevelOfSecondChannel)
							textureStatus.Blank[(textureStatus.MaxRow + y - 1) * textureStatus.Width +
							                    textureStatus.ColumnCounter] = Color.green;
					}

					textureStatus.MaxSampleValueOfFirstChannelForColumn = 0;
					textureStatus.MaxSampleValueOfSecondChannelForColumn = 0;
					textureStatus.SamplesReadedForColumn = 0;
					textureStatus.ColumnCounter++;

					// Размер текстуры мог измениться. Тогда нужно поменять размер шаблонной текстуры.
					if (currentTexture.width != textureStatus.Width || currentTexture.height != textureStatus.Height) {
						textureStatus.Dispose ();
						textureStatus = InitGraphStatus (samplesCount, channelCount, currentTexture.width,
							currentTexture.height);
						break;
					} else
						needDrawTexture = true;
				}

				// The texture is uploaded once per chunk rather than per column to limit Apply
				// calls.
				if (needDrawTexture) {
					currentTexture.SetPixels (textureStatus.Blank);
					currentTexture.Apply ();
				}
			}

			textureStatus.Dispose ();
			_audioClip = null;
			_resizeState = ResizeTextureStates.Idle;
		}

		/// <summary>
		///     Инициализировать состояние перерисовки текстуры.
		/// </summary>
		private GraphStatus InitGraphStatus (int samplesCount, int channelCount, int width, int height)
		{
			var result = new GraphStatus {
				Width = width,
				Height = height,
				SamplesRemaind = samplesCount,
				SamplesPerColumn = Mathf.FloorToInt (samplesCount / (float)channelCount / width),
				SamplesReadedForColumn = 0,
				MaxSampleValueOfFirstChannelForColumn = 0,
				MaxSampleValueOfSecondChannelForColumn = 0,
				ColumnCounter = 0,
				MaxRow = Mathf.CeilToInt (height * 0.5f),
				Blank = new Color[width * height],
				Chunk = new float[Math.Min (_MAX_CHUNK_SIZE / channelCount * channelCount, samplesCount * channelCount)]
			};

			// Columns never reached stay black, so only the drawn waveform shows.
			for (var i = 0; i < width * height; i++)
				result.Blank [i] = Color.black;
			return result;
		}

		[PublicAPI]
		public void InitItem ([NotNull] AudioFileDescription description, AudioCell cell, float wholeTime, float startTime,
			RectTransform viewportRectTransform)
		{
			_audioDescription = description;
			Cell = cell;

			// The stream callback may arrive after the item was reassigned; the identifier check
			// keeps a stale clip from being attached.
			CommonAudioManager.LoadStream (description, item => {
				if (item.Clip != null && _audioDescription.UniqueIdentifier.Equals (item.AudioDescription.UniqueIdentifier))
					AudioSource.clip = item.Clip;
			});

			_wholeTime = wholeTime;
			// Only the fraction is stored here; size and position are applied later by Init once
			// the bar has a layout.
			_relativePosition = startTime / wholeTime;
			_audioNameLabel.text = description.Name;
			_viewportRectTransform = viewportRectTransform;
		}

		/// <summary>
		///     Обновить размер элемента относительно ширины движущей области.
		/// </summary>
		public void SetScale (float scale)
		{
			_rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, _sizeWithoutScale * scale);
			_rectTransform.localPosition =
				new Vector3 (_relativePosition * _viewportRectTransform.rect.width * scale, 0, 0);
		}

		/// <summary>
		///     Получить относительную позицию элемента.
		/// </summary>
		private float GetRelativePosition ()
		{
			return (_rectTransform.localPosition.x / _parentRect.rect.width);
		}

		/// <summary>
		///     Получить текущую позицию элемента во времени аудио.
		/// </summary>
		/// <param name="from"> Абсолютное время на таймлайне. </param>
		/// <returns> Возвращает текущую позицию элемента во времени аудио. </returns>
		[PublicAPI]
		public float GetAudioTrackTime (float from)
		{
			var result = from - Cell.CurrentAudioTrack.BeginFrom;
			return result >= 0 && result < Cell.CurrentAudioTrack.Duration ? result : -1;
		}

		/// <summary>
		///     Срабатывает при перемещении мыши с зажатой кнопкой.
		/// </summary>
		[UsedImplicitly]
		public void OnMove ()
		{
			if (!_isMouseDown)
				return;

			Vector2 localPoint;

			RectTransformUtility.ScreenPointToLocalPointInRectangle (
				_parentRect, Input.mousePosition, null, out localPoint);

			var x = localPoint.x - _horisontalOffsetOfPressDownMouse;
			// The bar is clamped so it stays wholly inside the content area.
			x = Mathf.Clamp (x, 0, _parentRect.rect.width - _rectTransform.rect.width);

			// Snap points are the edges of every other track plus the presentation start and end;
			// the start or end of this track snaps to the nearest one within 0.5 s, preferring the
			// closer of the two.
			if (Configuration.Snapping.IsAudioSnappingEnabled) {
				var otherTracks = Presentation.Current.AudioTracks.Items.Where (item => item != Cell.CurrentAudioTrack);
				var beginEnumerable = otherTracks.Select (item => item.BeginFrom);
				var endEnumerable = otherTracks.Select (item => item.BeginFrom + item.Duration);
				var contactsOfTime = beginEnumerable.Concat (endEnumerable).Concat (
					new List<float> { 0, Presentation.Current.PresentationLength });
				// Converts pixel offset to seconds, e.g. 400 px of an 800 px content on a 120 s
				// timeline is 60 s.
				var startTrackTime = _wholeTime * x / _parentRect.rect.width;

				// Находим ближайшую точку к началу трека по времени
				var nearestContactOtOfStart = contactsOfTime.Aggregate (
					(curMin, item) => Mathf.Abs (item - startTrackTime) < Mathf.Abs (curMin - startTrackTime)
						? item
						: curMin);

				var endTrackTime = startTrackTime + Cell.CurrentAudioTrack.Duration;

				// Находим ближайшую точку к концу трека по времени
				var nearestContactToEnd = contactsOfTime.Aggregate (
					(curMin, item) => Mathf.Abs (item - endTrackTime) < Mathf.Abs (curMin - endTrackTime)
						? item
						: curMin);

				var distanceFromStart = Mathf.Abs (nearestContactOtOfStart - startTrackTime);
				var distanceFromEnd = Mathf.Abs (nearestContactToEnd - endTrackTime);

				// Проверяем дистанцию, чтобы понять, к началу или концу трека нужно примагнититься
				if (distanceFromStart < _MAX_SNAPPING_TIME_DIFFERENCE && distanceFromStart < distanceFromEnd) {
					// Если старт аудио ближе - снэпимся к началу
					x = _parentRect.rect.width * nearestContactOtOfStart / _wholeTime;
				} else if (distanceFromEnd < _MAX_SNAPPING_TIME_DIFFERENCE) {
					// Если ближе конец аудио - снэпимся к концу
					x = _parentRect.rect.width * (nearestContactToEnd - Cell.CurrentAudioTrack.Duration) /
					    _wholeTime;
				}
			}

			SetPosition (x);
		}

		/// <summary>
		///     Срабатывает при нажатии мыши.
		/// </summary>
		[UsedImplicitly]
		public void OnMouseDown ()
		{
			_isMouseDown = true;
			gameObject.SetActive (true);
			Cursor.SetCursor (_cursor, _cursorOffset, CursorMode.Auto);

			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle (
				_parentRect, Input.mousePosition, null, out localPoint);

			// The grab point inside the bar is kept so the bar does not jump to the cursor on the
			// first move.
			_horisontalOffsetOfPressDownMouse = localPoint.x - transform.localPosition.x;
			_backupPositionX = transform.localPosition.x;
		}

		/// <summary>
		///     Срабатывает при отжатии мыши.
		/// </summary>
		[UsedImplicitly]
		public void OnMouseUp ()
		{
			if (!_isMouseDown)
				return;
			_isMouseDown = false;
			Cursor.SetCursor (null, Vector2.zero, CursorMode.Auto);
			var pos = transform.localPosition.x;
			var backupPositionX = _backupPositionX;

			// A press without movement adds no undo step.
			if (Math.Abs (_backupPositionX - transform.localPosition.x) <= Mathf.Epsilon)
				return;
			// Both positions are captured now, so a later press does not change where undo
			// returns this move to.
			UnityAction redoAction = () => SetPosition (pos);
			UnityAction undoAction = () => SetPosition (backupPositionX);
			UndoController.Singleton.Add (undoAction, redoAction);
		}

		/// <summary>
		///     Устанавливает позицию элемента по оси X.
		/// </summary>
		/// <param name="posX"> Позиция элемента по оси X. </param>
		private void SetPosition (float posX)
		{
			_rectTransform.localPosition = new Vector3 (posX, 0, 0);
			_relativePosition = GetRelativePosition ();
			// The model start time follows the on-screen position, so undo and redo also update
			// the track data.
			Cell.CurrentAudioTrack.BeginFrom = _relativePosition * _wholeTime;

			// During playback the source is re-seeked so the audio under the handler stays in sync
			// after the move.
			if (AudioSource.isPlaying) {
				var audioTrackFrom = GetAudioTrackTime (HandlerPosition);
				if (audioTrackFrom >= 0)
					AudioSource.time = audioTrackFrom;
			}
		}

		/// <summary>
		///     Вспомогательный класс, который хранит состояние для перерисовки графика.
		/// </summary>
		private class GraphStatus : IDisposable
		{
			public int SamplesRemaind;
			public int SamplesPerColumn;
			public int SamplesReadedForColumn;
			public float MaxSampleValueOfFirstChannelForColumn;
			public float MaxSampleValueOfSecondChannelForColumn;
			public int ColumnCounter;
			public int MaxRow;
			public Color[] Blank;
			public float[] Chunk;
			public int Width;
			public int Height;

			public void Dispose ()
			{
				Blank = null;
				Chunk = null;
			}
		}

		private enum ResizeTextureStates
		{
			Idle,
			ClipLoading,
			DrawTexture,
			Abort
		}
	}
}
