/*
 * Builds and drives one slide on screen. It applies the slide's design template to a background
 * image or gradient, creates text, image and watermark elements under their layer transforms, and
 * keeps each element's Order equal to its sibling index. Callers must pass a SlideData through
 * InitializeData first, because the template, text effects, ordering and audio all read Data.
 * Every add, remove or reorder rewrites the orders and refreshes the layers panel. Edits set
 * HasChanges, so UpdateThumbnail re-renders the cached thumbnail only when something changed, and
 * playback forwards to text elements and plays the slide's transition audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastVSL.Audio;
using FastVSL.DesignTemplates;
using FastVSL.EditingFrame;
using FastVSL.EditSlidesPanel;
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.Templates;
using FastVSL.UI.Alerts;
using FastVSL.UI.Layers;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FastVSL.Core.Data;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.DesignTemplates.v2;
using WebSocketSharp;

namespace FastVSL.UI.Slides
{
	public class SlideController : MonoBehaviour
	{
		[SerializeField, FormerlySerializedAs("background")]
		private RawImage _background;

		[SerializeField, FormerlySerializedAs("elementsLayer")]
		private Transform _elementsLayer;

		[SerializeField, FormerlySerializedAs("gradient")]
		private UIGradient _gradient;

		[SerializeField, FormerlySerializedAs("watermarkLayer")]
		private Transform _watermarkLayer;

		/// <summary>
		/// Every element on this slide, including the watermark; ordering, serialization, effects
		/// and playback all iterate this list.
		/// </summary>
		private readonly List<BaseSlideElementController> _elementList = new List<BaseSlideElementController>();

		/// <summary>
		/// Added to the GameObject on the first PlayAudioFrom call that has an audio id, then
		/// reused.
		/// </summary>
		private AudioSource _audioSource;

		private SelectableObject _selectedObjectWhenePlayAnimation;

		/// <summary>
		/// Created by UpdateThumbnail on first use and reused for every later render.
		/// </summary>
		private Texture2D _thumbnail;

		public const string SLIDE_DATA_PROPERTY_NAME = "SlideData";
		public const string ELEMENT_LIST_PROPERTY_NAME = "ElementList";

		private void Awake()
		{
			// Starts dirty so the first UpdateThumbnail call always renders.
			HasChanges = true;
		}

		private void Initialize()
		{
			// Needs Data already set: ChangeTemplate writes the template id back into Data and
			// reads Data.Order for kinetic templates.
			ChangeTemplate(Data.TemplateId);
			ApplyTextEffects();
		}

		public void InitializeData([NotNull]SlideData data)
		{
			Data = data;
			Initialize();
		}

		public void ApplyTextEffects()
		{
			if (_elementList == null)
				return;
			if (_elementList.Count == 0)
				return;
			// In kinetic mode each text element keeps its own effect, and only those with none get
			// their data's TextFx. Otherwise every text element gets the slide-wide animation
			// named by Data.TextAnimationName, which is null when the name is empty. A missing
			// resource throws out of this method before speeds are rescaled.
			if (Presentation.Current.IsKineticModeEnabled)
			{
				_elementList.ForEach(delegate (BaseSlideElementController item)
				{
					TextElementController textElementController;
					textElementController = item as TextElementController;
					if (textElementController != null && textElementController.EffectJson.IsNullOrEmpty())
					{
						textElementController.EffectJson = (textElementController.Data as TextElementData).TextFx;
					}
				});
			}
			else
			{
				var textAnimation = LoadTextFromResourse(Data.TextAnimationName);
				foreach (var item in _elementList)
				{
					var textElement = item as TextElementController;
					if (textElement == null)
						continue;
					textElement.EffectJson = textAnimation;
				}
			}
			UpdateTextAnimationSpeed();
		}

		/// <summary>
		/// Loads Resources/SlideTextEffects/&lt;path&gt; as text. A null or empty path returns
		/// null, but a missing asset throws FileNotFoundException instead of returning null.
		/// </summary>
		private static string LoadTextFromResourse(string path)
		{
			if (path.IsNullOrEmpty()) return null;
			var fullPath = "SlideTextEffects/" + path;
			var textAsset = Resources.Load<TextAsset>(fullPath);
			if (textAsset == null)
			{
				throw new FileNotFoundException("Failed to load text effect: " + fullPath);
			}
			return textAsset.text;
		}


		/// <summary>
		/// Marks the slide dirty and asks SlidesManager to refresh it; every element's OnHaveChages
		/// callback points here.
		/// </summary>
		public void RequestThumbnailRender()
		{
			HasChanges = true;
			SlidesManager.Instance.ForceUpdateSlide(Data);
		}

		public void UpdateThumbnail()
		{
			// Skips rendering only when nothing changed and a texture already exists, so a dirty
			// slide or a first call both render.
			if (!HasChanges && _thumbnail != null)
				return;
			HasChanges = false;
			if (_thumbnail == null)
				_thumbnail = new Texture2D(256, 144, TextureFormat.RGB24, false);

			RenderManager.Instance.MakeThumbnail(this, _thumbnail);
		}

		public void RemoveElement(string id)
		{
			var element = GetElement(id);
			// Throws when the id is unknown rather than ignoring it.
			if (element == null)
				throw new NullReferenceException("Try remove element with id " + id + " from slide " + Data.Order);

			_elementList.Remove(element);
			var watermark = element as WatermarkElement;
			// Clears the Watermark reference and the manager's selection when they point at the
			// element being removed.
			if (watermark != null)
				Watermark = null;

			if (SlidesManager.Instance.SelectedObject == element)
				SlidesManager.Instance.SelectedObject = null;

			// Destroyed immediately so it leaves the hierarchy now and the sibling indices read by
			// UpdateElementsOrder already exclude it.
			DestroyImmediate(element.gameObject);

			UpdateElementsOrder();
			LayersControler.Instance.UpdateElementOrderAccordition();
			RequestThumbnailRender();

			if (SlidesManager.OnElementRemovedFromSlide != null)
				SlidesManager.OnElementRemovedFromSlide();
		}

		private BaseSlideElementController GetElement(string id)
		{
			// Linear search by UniqueIdentifier; returns null when nothing matches and the first
			// match when ids repeat.
			return _elementList.FirstOrDefault(element => element.Data.UniqueIdentifier.Equals(id));
		}

		[NotNull]
		public IEnumerable<BaseSlideElementController> ElementList
		{
			get
			{
				return _elementList;
			}
		}

		/// <summary>
		/// Set by AddWatermark and cleared by RemoveElement; UpdateWatermark expects it to be set.
		/// </summary>
		public WatermarkElement Watermark { get; private set; }

		[NotNull]
		public SlideData Data { get; private set; }

		[CanBeNull]
		public Texture2D Thumbnail
		{
			get
			{
				return _thumbnail;
			}
		}

		public bool HasChanges { get; set; }

		/// <summary>
		/// Instantiates a text element under the elements layer. A negative data.Order puts it on
		/// top; otherwise it is inserted at that sibling index. Order is then read back from the
		/// transform so the data matches the real position.
		/// </summary>
		internal TextElementController AddText(GameObject prefab, TextElementData data, TransformData transformData)
		{
			var go = Instantiate(prefab, _elementsLayer, false);
			go.name = "Text";
			var goController = go.GetComponent<TextElementController>();
			goController.ApplyData(transformData);

			if (data.Order < 0)
			{
				goController.transform.SetAsLastSibling();
			}
			else
			{
				goController.transform.SetSiblingIndex(data.Order);
			}

			data.Order = goController.transform.GetSiblingIndex();

			goController.OnHaveChages = RequestThumbnailRender;
			goController.Data = data;

			if (Presentation.Current.IsKineticModeEnabled)
			{
				goController.UpdateHeightForKinetic();
			}

			goController.OnEndEditTextCallback = SlidesManager.Instance.OnEndEditText;

			_elementList.Add(goController);
			UpdateElementsOrder();
			LayersControler.Instance.UpdateElementOrderAccordition();

			// Kinetic mode uses the element's own TextFx, otherwise the slide animation. A load
			// failure is only logged, so the element is still added and returned.
			try
			{
				goController.EffectJson = (!Presentation.Current.IsKineticModeEnabled) ? LoadTextFromResourse(this.Data.TextAnimationName) : data.TextFx;
				UpdateTextAnimationSpeed();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}

			if (SlidesManager.OnElementAddedToSlide != null)
				SlidesManager.OnElementAddedToSlide();

			return goController;
		}

		/// <summary>
		/// Only for slides on the timeline. Passes the slide duration divided by the longest text
		/// animation duration, clamped to 0..1, to every text element. Example: Duration 2 with a
		/// longest animation of 4 gives 0.5; Duration 6 gives 1.5, clamped to 1.
		/// </summary>
		public void UpdateTextAnimationSpeed()
		{
			if (!Data.IsOnTimeline)
				return;
			var list = _elementList.OfType<TextElementController>().ToArray();
			if (list.Length == 0)
				return;
			var maxDur = list.Max(item => item.TextAnimationDuration);
			var speed = Mathf.Clamp(Data.Duration / maxDur, 0.0f, 1.0f);
			foreach (var item in list)
				item.ChangeAnimationSpeed(speed);
		}

		/// <summary>
		/// Uses the same placement and Order rules as AddText.
		/// </summary>
		internal ImageElement AddImage(GameObject prefab, ImageElementData elementData, TransformData transformData)
		{
			var go = Instantiate(prefab, _elementsLayer, false);
			go.name = "Image";
			var goController = go.GetComponent<ImageElement>();
			goController.ApplyData(transformData);

			if (elementData.Order < 0)
			{
				goController.transform.SetAsLastSibling();
			}
			else
			{
				goController.transform.SetSiblingIndex(elementData.Order);
			}

			elementData.Order = goController.transform.GetSiblingIndex();

			goController.OnHaveChages = RequestThumbnailRender;
			goController.Data = elementData;

			// Removing through the element drops it from the manager's list of all elements and
			// then from this slide, which keeps both lists in step.
			goController.OnRemove = delegate 
			{
				SlidesManager.Instance.RemoveElementFromListOfAllElements(goController);
				RemoveElement(elementData.UniqueIdentifier);

				UpdateElementsOrder();
				LayersControler.Instance.UpdateElementOrderAccordition();
			};

			_elementList.Add(goController);
			UpdateElementsOrder();
			LayersControler.Instance.UpdateElementOrderAccordition();
			RequestThumbnailRender();

			if (SlidesManager.OnElementAddedToSlide != null)
				SlidesManager.OnElementAddedToSlide();

			return goController;
		}

		/// <summary>
		/// Elements are written in Order, so the array follows layer order rather than insertion
		/// order; an empty slide gives an empty array.
		/// </summary>
		[NotNull]
		public Hashtable[] ToJson()
		{
			Hashtable[] elements = new Hashtable[_elementList.Count];
			var items = _elementList.OrderBy(item => item.Data.Order).ToArray();
			for (int i = 0; i < items.Length; i++)
			{
				elements[i] = items[i].ToJson();
			}
			return elements;
		}

		/// <summary>
		/// Stores templateId in Data before the template type is checked. Unless an image template
		/// supplies its own size, the background stretches over the whole slide with normalized
		/// size 1.
		/// </summary>
		public void ChangeTemplate([CanBeNull]string templateId)
		{
			var container = Presentation.Current.Container;
			var template = container.Get<DesignTemplate>(templateId);
			Data.TemplateId = templateId;
			var transform = new ImageTransform
			{
				anchorMin = Vector2.zero,
				anchorMax = Vector2.one,
				normolizedWidth = 1f,
				normolizedHeight = 1f
			};

			switch (template.Type)
			{
				case PatternType.Image:
					// In each branch the gradient is switched off before its properties change and
					// is only switched back on for solid, gradient and kinetic templates.
					_gradient.enabled = false;
					var imageTemplate = (ImageDesignTemplate)template;
					_background.texture = container.Get<Texture2D>(imageTemplate.ImageId);
					transform = imageTemplate.Size;
					break;
				case PatternType.Solid:
					_background.texture = null;
					_gradient.enabled = false;
					_gradient.Offset = -1;
					_gradient.StartColor = ((SolidDesignTemplate)template).Color;
					_gradient.enabled = true;
					break;
				case PatternType.Gradient:
					_background.texture = null;
					_gradient.enabled = false;
					_gradient.Offset = 0;
					_gradient.StartColor = ((GradientDesignTemplate)template).StartColor;
					_gradient.EndColor = ((GradientDesignTemplate)template).FinishColor;
					_gradient.enabled = true;
					break;
				case PatternType.Preset:
					_gradient.enabled = false;
					_background.texture = container.Get<Texture2D>(((PresetDesignTemplate)template).ImageId);
					break;
				case PatternType.Kinetic:
					var kineticTemplate = (KineticDesignTemplate)template;
					// Kinetic templates cycle their slide colours by slide order: Order 5 with 3
					// template slides uses index 2.
					var templateSlideIndex = Data.Order % kineticTemplate.Slides.Count;
					var currentSlide = kineticTemplate.Slides[templateSlideIndex];
					_background.texture = null;
					_gradient.enabled = false;
					_gradient.Offset = -1;
					_gradient.StartColor = currentSlide.BackgroundColor;
					_gradient.enabled = true;
					break;
				default:
					// An unknown type only shows an alert; the default full-size transform below
					// is still applied.
					Alert.ShowErrorMessage("Unknown template was selected");
					break;
			}
			_background.rectTransform.anchorMin = transform.anchorMin;
			_background.rectTransform.anchorMax = transform.anchorMax;
			// Normalized sizes are scaled to a 1280x720 slide: a normalized width of 0.5 gives
			// 640.
			_background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, transform.normolizedWidth * 1280);
			_background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, transform.normolizedHeight * 720);
		}

		/// <summary>
		/// Does nothing while the layers accordion is closed; a preferredHeight of -1 clears the
		/// layout override before the open handler runs.
		/// </summary>
		public static void UpdateElementOrderAccordition()
		{
			if (!LayersControler.Instance.AccordionElement.isOn)
				return;
			LayersControler.Instance.LayoutElementOfLayers.preferredHeight = -1;
			LayersControler.Instance.OnAccorditionOpen();
		}

		/// <summary>
		/// Moves the element one sibling up, so it is drawn above its neighbour, then renumbers
		/// every Order.
		/// </summary>
		public void UpForward(BaseSlideElementController element)
		{
			element.transform.SetSiblingIndex(element.transform.GetSiblingIndex() + 1);
			UpdateElementsOrder();
			LayersControler.Instance.UpdateElementOrderAccordition();
		}

		public void DownBackward(BaseSlideElementController element)
		{
			// Clamped at 0 so the bottom element stays where it is.
			element.transform.SetSiblingIndex(Mathf.Max(0, element.transform.GetSiblingIndex() - 1));
			UpdateElementsOrder();
			LayersControler.Instance.UpdateElementOrderAccordition();
		}

		/// <summary>
		/// Sibling indices count within each parent, so the watermark's Order is its index in the
		/// watermark layer, not in the elements layer.
		/// </summary>
		public void UpdateElementsOrder()
		{
			foreach (var item in ElementList)
			{
				item.Data.Order = item.transform.GetSiblingIndex();
			}
		}

		public void Play()
		{
			// Only text elements animate; images and the watermark are skipped.
			foreach (var item in ElementList)
			{
				var textController = item as TextElementController;
				if (textController != null)
				{
					textController.Play();
				}
			}
		}

		public void Stop()
		{
			foreach (var item in ElementList)
			{
				var textController = item as TextElementController;
				if (textController != null)
				{
					textController.Stop();
				}
			}
		}

		public void StartTextAnimation() { Play(); }

		public void StopTextAnimation() { Stop(); }

		/// <summary>
		/// Seeks every text element's animation to the given time in seconds.
		/// </summary>
		public void SetAnimationOn(float second)
		{
			var textElements = _elementList.Where(item => item is TextElementController);
			foreach (var element in textElements)
			{
				var textElement = (TextElementController)element;
				textElement.SetAnimationOn(second);

			}
		}

		public void PlayAudioFrom(float second)
		{
			// Returns when the slide has no transition audio or when second is negative or NaN,
			// since the negated comparison also rejects NaN.
			if (string.IsNullOrEmpty(Data.TransitionAudioId) || !(second >= 0))
			{
				return;
			}

			if (_audioSource == null)
			{
				_audioSource = gameObject.AddComponent<AudioSource>();
			}

			AudioFileDescription description = Presentation.Current.AudioManager.GetAudioDescription(Data.TransitionAudioId);
			if (description == null)
			{
				Debug.LogErrorFormat("Audio with id {0} is missed, please investigate it.", Data.TransitionAudioId);
				return;
			}
			// The callback ignores a load without a clip. A start time at or past the clip length
			// stops the source instead of playing it; otherwise the source is paused, moved to
			// second and played at the presentation's sound volume.
			CommonAudioManager.LoadStream(description, (item) =>
			{
				if (item.Clip == null) return;
				_audioSource.clip = item.Clip;
				_audioSource.volume = Presentation.Current.SoundsVolume;
				if (second >= _audioSource.clip.length)
				{
					_audioSource.Stop();
					return;
				}
				_audioSource.Pause();
				_audioSource.time = second;
				_audioSource.Play();
			});
		}

		public void StopAudio()
		{
			if (_audioSource != null)
			{
				_audioSource.Stop();
			}
		}

		public void PauseAudio() {
			// Pauses only a source that is currently playing; without a source nothing happens.
			if(_audioSource != null && _audioSource.isPlaying)
			{
				_audioSource.Pause();
			}
		}

		/// <summary>
		/// Activates the slide and makes it the last sibling so it draws above the other children
		/// of its parent.
		/// </summary>
		public void SetVisible() {
			gameObject.SetActive (true);
			transform.SetAsLastSibling ();
		}

		/// <summary>
		/// Activates the slide when it is inactive itself. If an ancestor is inactive the slide
		/// still cannot show, and that case is only logged.
		/// </summary>
		public void EnsureVisible()
		{
			if (!gameObject.activeSelf)
			{
				SetVisible ();
			}

			if (!gameObject.activeInHierarchy)
			{
				Debug.LogWarning ("Can't display a slide because it's dissabled in hierarchy.");
			}
		}

		/// <summary>
		/// Placed under the watermark layer with the same Order and OnRemove rules as AddImage, and
		/// also stored as the slide's Watermark.
		/// </summary>
		internal WatermarkElement AddWatermark(WatermarkElement prefab, WatermarkElementData data, TransformData transformData)
		{
			var goController = Instantiate(prefab, _watermarkLayer, false);
			goController.name = "Watermark";
			Watermark = goController;
			goController.ApplyData(transformData);

			if (data.Order < 0)
			{
				goController.transform.SetAsLastSibling();
			}
			else
			{
				goController.transform.SetSiblingIndex(data.Order);
			}

			data.Order = goController.transform.GetSiblingIndex();
			goController.OnHaveChages = RequestThumbnailRender;
			goController.Data = data;
			goController.OnRemove = delegate {
				SlidesManager.Instance.RemoveElementFromListOfAllElements(goController);
				RemoveElement(data.UniqueIdentifier);

				UpdateElementsOrder();
				LayersControler.Instance.UpdateElementOrderAccordition();
			};

			_elementList.Add(goController);
			UpdateElementsOrder();
			LayersControler.Instance.UpdateElementOrderAccordition();

			if (SlidesManager.OnElementAddedToSlide != null)
			{
				SlidesManager.OnElementAddedToSlide();
			}
			
			RequestThumbnailRender();

			return goController;
		}


		/// <summary>
		/// Pushes the data's opacity into the editing panel's slider, then applies data and
		/// transform to the existing Watermark. AddWatermark must have run first.
		/// </summary>
		internal WatermarkElement UpdateWatermark(WatermarkElementData data, TransformData transformData)
		{
			var panel = EditSlideInstrumentController.Instance.ElementsPanel;
			panel.WatermarkElementConfiguration.WatermarkOpacitySlider.value = data.Opacity;
			Watermark.Data = data;
			Watermark.ApplyData(transformData);
			return Watermark;
		}
	}
}
