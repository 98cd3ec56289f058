/*
 * Feeds slide cells from SlidesManager's ordered collection and keeps them in step with slide
 * events. OnEnable sizes the default-thumbnail array, sets the cell count, scrolls to the selected
 * slide and subscribes. OnDisable unsubscribes, clears the cells and resets the array.
 * OnSlideEvent applies adds, removals, inserts and refreshes between BeginUpdate and FinishUpdate.
 * Subclasses create the cells in ProvideCell, and ProvideData assigns each one its slide.
 */
using FastVSL.Presentations;
using FastVSL.Core.Data;

using System;

using FastVSL.UI.Common.LoopScrollView;

using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.Slides {
	public abstract class SlideListViewController : LoopScrollViewController, ILoopScrollViewDataSource {
		private const int _NUMBER_OF_DEFAULT_THUMBNAILS = 6;
		private const float _SCROLL_SPEED_FACTOR = 5f;
		protected const  float DEFAULT_SCROLL_SPEED     = 200f;

		[SerializeField] private LoopScrollRect _managedScrollRect;

		/// <summary>
		/// Textures here are shared across cells; cells that received this array fill its empty
		/// slots with loaded thumbnails.
		/// </summary>
		private Texture[] _defaultThumbnails = new Texture[_NUMBER_OF_DEFAULT_THUMBNAILS];

		protected override LoopScrollRect ScrollRect {
			get { return _managedScrollRect; }
		}

		protected Texture[] DefaultThumbnails {
			get { return _defaultThumbnails; }
		}

		protected override ILoopScrollViewDataSource DataSource {
			get { return this; }
		}

		protected virtual void OnEnable() {
			var presentation = Presentation.Current;
			if (presentation.IsKineticModeEnabled && presentation.Container.Contains<DesignTemplates.v2.DesignTemplate>(false)) {
				var designTemplate = (DesignTemplates.v2.KineticDesignTemplate) presentation.Container.Get<DesignTemplates.v2.DesignTemplate>();
				var numberOfSlides = designTemplate.Slides.Count;
				// Rounds 6 up to a multiple of the template's slide count so that order % length
				// and order % slide count agree: with 4 slides, ceil(6 / 4) × 4 = 8 slots.
				var numberOfThumbnails = Mathf.CeilToInt(_NUMBER_OF_DEFAULT_THUMBNAILS / (float) numberOfSlides) * numberOfSlides;
				_defaultThumbnails = new Texture[numberOfThumbnails];
			}

			var slidesManager = SlidesManager.Instance;

			var numberOfCells = slidesManager.Collection.Count;
			// Only when slides exist are the cell count set and the selected slide scrolled to.
			if (numberOfCells > 0) {
				SetCellCount(numberOfCells);
				ScrollToCell(slidesManager.SelectedSlideData.Order);
			}

			SlidesManager.OnSlideEvent += OnSlideEvent;
		}

		private void OnDisable() {
			SlidesManager.OnSlideEvent -= OnSlideEvent;
			ClearCells();
			// A fresh six-slot array discards cached textures, so the next enable starts with
			// empty defaults.
			_defaultThumbnails = new Texture[_NUMBER_OF_DEFAULT_THUMBNAILS];
		}

		private void ScrollToCell(int index) {
			var scrollSpeed = DEFAULT_SCROLL_SPEED;
			// Speed grows with distance: 100 px rows to cell 3 give 100 × 3 × 5 = 1500; index 0 or
			// no children keeps 200.
			if (index > 0 && _managedScrollRect.transform.childCount > 0) {
				scrollSpeed = _managedScrollRect.transform.GetChild(0).GetComponent<RectTransform>().rect.size.y * index * _SCROLL_SPEED_FACTOR;
			}

			_managedScrollRect.SrollToCell(index, scrollSpeed);
		}

		protected virtual void OnSlideEvent(SlideEvent slideEvent) {
			BeginUpdate();
			var manager = SlidesManager.Instance;

			if (slideEvent.IsSlideAdded) {
				SetCellCount(manager.Collection.Count);
			}

			if (slideEvent.IsSlideRemoved) {
				// DidRemove sets this flag and fills the list together, so the list is not null
				// here.
				foreach (var data in slideEvent.ListOfRemovedSlides) {
					DidCellRemoved(data.Order);
				}
			}

			if (slideEvent.IsSlideInserted) {
				foreach (var data in slideEvent.ListOfInsertedSlides) {
					DidCellInserted(data.Order);
				}
			}

			// A selection-only change first marks that slide's controller as changed so its cell
			// shows the new state.
			if (slideEvent.IsCountentOfSlideChanged) {
				RefreshCells();
			}
			else if (slideEvent.IsSlideBecameSelected) {
				manager.Collection.Perform(delegate (SlideController view) {
					view.HasChanges = true;
				}, slideEvent.CurrentIndentifier);

				RefreshCells();
			}

			FinishUpdate();
		}

		public virtual void ProvideData(ILoopScrollViewCell sender, int index) {
			var manager = SlidesManager.Instance;

			var orderedSlideList = manager.Collection.OrderedData;
			// Index is a position in OrderedData; setting Content on the cell starts its thumbnail
			// setup.
			var data = orderedSlideList[index];

			((SlideDataListViewCell) sender).Content = data;
		}

		public abstract ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index);
	}
}
