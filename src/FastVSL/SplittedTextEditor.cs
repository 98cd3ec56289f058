/*
 * Builds a list of editable slide cells from the stored SplittedTextData phrases, then turns those
 * cells into slides. In kinetic mode each cell takes as many phrases as the next template slide
 * has text elements, each limited to that element's text length. In static mode each cell takes
 * one phrase with a very large limit. Cells are created in a coroutine that yields a frame
 * whenever a batch runs past 1/12 second, and Next stays disabled until it ends. Each edit or
 * deletion rewrites SplittedTextData from all cells. Next creates the slides, clears the cells and
 * the stored phrases, and saves the presentation.
 */
using System.Collections;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.Presentations;
using FastVSL.SlideElements;
using FastVSL.UI.Slides;
using System.Collections.Generic;
using FastVSL.UI.StageBar;
using JetBrains.Annotations;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Time = UnityEngine.Time;
using WaitForEndOfFrame = UnityEngine.WaitForEndOfFrame;

namespace FastVSL
{
	public class SplittedTextEditor : MonoBehaviour
	{
		#region Nested types

		public class SentenceData
		{
			public string Sentence;
			/// <summary>
			/// Becomes the characterLimit of the cell's input field.
			/// </summary>
			public int    MaxSentenceLenght;
		}

		#endregion

		private readonly List<SplittedTextElement> _cellList = new List<SplittedTextElement>();

		private const int   _DEFAULT_MAX_SENTENCE_LENGHT = 16000;
		/// <summary>
		/// Time budget, in seconds, spent creating cells before yielding a frame.
		/// </summary>
		private const float _TIME_PER_PORTION            = 1f / 12f;

		#region Unity members

		[SerializeField] private StagebarController       _barController;
		[SerializeField] private SplittedTextElement      _elementToInstantiate;
		[SerializeField] private Button                   _nextButton;
		[SerializeField] private GameObject               _panel;
		[SerializeField] private Transform                _parentForElement;

		#endregion

		/// <summary>
		/// Set only when AddElements finishes, and Next stays disabled until then.
		/// </summary>
		private bool _isInitialized = false; 

		/// <summary>
		/// For enable and disable button "Next".
		/// </summary>
		public void FixedUpdate()
		{
			// Polled every physics step because the coroutine sets _isInitialized without
			// refreshing the button itself.
			SetNextButtonState();
		}

		#region Public

		public void Initialize()
		{
			gameObject.SetActive(true);
			_panel.SetActive(true);
			_cellList.Clear();
			_isInitialized = false;
			// AddElements is run on the Svelto coroutine scheduler, so Initialize returns before
			// all cells exist.
			AddElements().ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
		}

		#endregion

		private IEnumerable AddElements()
		{
			var slideIndex = 0;

			var container = Presentation.Current.Container;
			var initData = container.Get<SplittedTextData>();
			var splittedText = initData.ListOfPhrases;

			var prevTimestamp = Time.realtimeSinceStartup;

			var sentenceList = splittedText.ToList();
			// The index moves inside the body, by one phrase in static mode or by the slide's
			// element count in kinetic mode.
			for (var sentenceIndex = 0; sentenceIndex < sentenceList.Count;)
			{
				var sentenceDataList = new List<SentenceData>();

				if (Presentation.Current.IsKineticModeEnabled)
				{
					var kineticTemplate = Presentation.Current.Container.Get<DesignTemplate>() as KineticDesignTemplate;
					var slide = kineticTemplate.Slides[slideIndex % kineticTemplate.Slides.Count];
					var textElements = slide.Elements
											.Where(item => item.Type == SlideElementType.Text)
											.OrderByDescending(item => item.Position.y)
											.Select(item => item as TextSlideElement);

					foreach (var textSlideElement in textElements)
					{
						var sentenceData = new SentenceData {
							MaxSentenceLenght = textSlideElement.Text.Length,
							Sentence = (sentenceIndex < sentenceList.Count ? sentenceList[sentenceIndex] : string.Empty) ?? string.Empty,
						};

						sentenceDataList.Add(sentenceData);
						sentenceIndex++;
					}
				}
				else
				{
					var sentenceData = new SentenceData {
						MaxSentenceLenght = _DEFAULT_MAX_SENTENCE_LENGHT,
						Sentence = sentenceList[sentenceIndex] ?? string.Empty,
					};

					sentenceDataList.Add(sentenceData);
					sentenceIndex++;
				}

				var element = Instantiate(_elementToInstantiate, _parentForElement);
				element.SetData(sentenceDataList);
				element.OnDeleteElementCallback = RemoveSlide;
				element.TextWasEditedCallback = Save;
				element.gameObject.SetActive(true);
				_cellList.Add(element);
				slideIndex++;

				// The loop keeps going without yielding while under budget; after a yield, the
				// budget window restarts.
				if (Time.realtimeSinceStartup - prevTimestamp < _TIME_PER_PORTION)
				{
					continue;
				}

				yield return new WaitForEndOfFrame();

				prevTimestamp = Time.realtimeSinceStartup;
			}

			_isInitialized = true;
		}

		#region Panel events

		[UsedImplicitly]
		public void OnAddSlideHandler()
		{
			var element = Instantiate(_elementToInstantiate, _parentForElement);

			if (Presentation.Current.IsKineticModeEnabled)
			{
				var kineticTemplate = Presentation.Current.Container.Get<DesignTemplate>() as KineticDesignTemplate;
				// A new cell continues the template cycle from the current cell count, with every
				// field empty.
				var slide = kineticTemplate.Slides[_cellList.Count % kineticTemplate.Slides.Count];
				var textElements = slide.Elements
										.Where(item => item.Type == SlideElementType.Text)
										.OrderByDescending(item => item.Position.y);

				var textElementDataList = textElements.Select(slideElement => new SentenceData {
																				MaxSentenceLenght = (slideElement as TextSlideElement).Text.Length,
																				Sentence = string.Empty,
																			}).ToList();

				element.SetData(textElementDataList);
			}
			else
			{
				element.SetEmptyField();
			}

			element.OnDeleteElementCallback = RemoveSlide;
			element.TextWasEditedCallback = Save;
			element.gameObject.SetActive(true);
			_cellList.Add(element);

			SetNextButtonState();
		}

		[UsedImplicitly]
		public void OnCancelHandler()
		{
			// Destroys every child of the parent, not only the tracked cells.
			foreach (Transform cell in _parentForElement)
			{
				Destroy(cell.gameObject);
			}

			_panel.SetActive(false);

			PresentationManager.DeletePresentation(Presentation.Current.Id, SceneController.LoadDashboard);
		}

		[UsedImplicitly]
		public void OnNextHandler()
		{
			gameObject.SetActive(false);
			_panel.SetActive(false);
			_barController.DidClickEditSlide();

			var slides = new SlideData[_cellList.Count];
			var index = 0;
			foreach (var elementController in _cellList)
			{
				// Each cell becomes one slide with a new GUID id and its field texts. Only the
				// first slide goes on the timeline, with duration 120; the rest get 0.
				slides[index] = new SlideData(System.Guid.NewGuid().ToString(), elementController.GetTextList().ToArray())
				                    {
					                    IsOnTimeline = index == 0,
					                    Duration = index == 0 ? 120f : 0f,
				                    };
				++index;
			}

			var manager = SlidesManager.Instance;
			manager.Collection.PushBack(slides);
			manager.SelectedSlide.EnsureVisible();

			FinishPresentationCreation();
		}

		private void FinishPresentationCreation()
		{
			foreach (var cell in _cellList)
			{
				Destroy(cell.gameObject);
			}
			_cellList.Clear();

			var container = Presentation.Current.Container;
			// Removing the phrases means the split panel's Initialize no longer jumps straight to
			// this editor.
			container.Remove<SplittedTextData>();

			Presentation.Current.Save(false);
		}

		#endregion

		#region Service methods

		private void SetNextButtonState()
		{
			_nextButton.interactable = (_parentForElement.childCount > 0 && _isInitialized);
		}

		private void RemoveSlide(SplittedTextElement element)
		{
			// The cell is removed from the list before Save so its text is not stored.
			// DestroyImmediate makes childCount already exclude it when the button state is
			// refreshed.
			_cellList.Remove(element);
			Save();
			DestroyImmediate(element.gameObject);

			SetNextButtonState();
		}

		private void Save()
		{
			var container = Presentation.Current.Container;
			var splitTextData = new SplittedTextData();
			foreach (var cell in _cellList)
			{
				// Phrases are flattened in cell order, one per field, so a rebuild lays them out
				// the same way again.
				splitTextData.ListOfPhrases.AddRange(cell.GetTextList());
			}
			container.Put(splitTextData);
		}

		#endregion
	}
}
