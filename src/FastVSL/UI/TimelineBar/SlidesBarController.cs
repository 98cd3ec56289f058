/*
 * Lays out the timeline bar's slide cells, one per on-timeline slide, each sized as the slide's
 * share of the presentation length times the viewport width. Init creates the cells and PostInit
 * sizes them after the layout settles. After that, drags (SlideScaled, SlideMoved) pass width
 * between neighbouring cells and write the new fractions back into Presentation. External changes
 * (duration, audio length, undo/redo) go the other way, through FullReloadSlidesInformation, which
 * resizes the cells from Presentation. The playhead time arrives through the playlist handler and
 * is cached in _currentTime, which Update uses to pin the next slide when Space is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.Models.Slide;
using FastVSL.Presentations;
using FastVSL.Tool;
using FastVSL.UI.Slides;
using FastVSL.UI.TimelineSlidesList;
using FastVSL.UI.Undo;
using FastVSL.UI.Audio;
using JetBrains.Annotations;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class SlidesBarController : UIBehaviour, IAudioManagerListener
    {
        /// <summary>
        /// Cells in creation order; list index and Sibling can differ, so lookups that care about
        /// screen position go through Sibling.
        /// </summary>
        private List<SlideBarCell> _slideCellList;

        /// <summary>
        /// Playhead time in seconds, kept current by CurrentPresentationTimeWasChanged.
        /// </summary>
        private float	_currentTime;

        public void DidAdd(IAudioManager manager, AudioFileDescription audioDesc)
        {
			// The handler runs after the end of the frame via the Svelto.Tasks coroutine
			// scheduler.
			OnAudioAdded().ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
        }
        public void DidRemove(IAudioManager manager, AudioFileDescription audioDesc, AudioTrack track) { }

        [SerializeField]
        [FormerlySerializedAs("playListPanel")]
        private PlaylistPanel _playListPanel;

        [SerializeField]
        [FormerlySerializedAs("slideItemTemplate")]
        private GameObject _slideItemTemplate;

        [SerializeField]
        [FormerlySerializedAs("viewportParent")]
        private GameObject _viewportParent;

        [FormerlySerializedAs("timelineSlidesListPanel")]
        [SerializeField]
        private TimelineSlidesListPanel _timelineSlidesListPanel;

        /// <summary>
        /// Thrown by GetPositionForSlide; carries a suggested place to retry.
        /// </summary>
        public class PositionOutOfRange : Exception
        {
            public PositionOutOfRange(float position, int order) :
                base(string.Format("Position is our of range. Current position {0}", position))
            {
                // SuggestedPosition is half a second into the last on-timeline slide with a lower
                // order; if there is none, Last throws, the catch swallows it and
                // SuggestedPosition stays 0.
                try
                {
                    var prevSlide =
                        FastVSL.UI.Slides.SlidesManager.Instance.SlideList.Where(item => item.Data.IsOnTimeline).OrderBy(item => item.Data.Order).Last(item => item.Data.Order < order);


                    this.SuggestedPosition = prevSlide.Data.StartTime + 0.5f;
                }
                catch (Exception)
                {

                }

            }
            public float SuggestedPosition { get; private set; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Registered here so that audio added later can lengthen the presentation (see
            // OnAudioAdded).
            Presentation.Current.AudioManager.AddListener(this);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            this.UpdateSlides();
        }

        public void Init()
        {
            if (SlidesManager.Instance == null)
            {
                return;
            }

            if (SlidesManager.Instance.SlideList.Count == 0)
            {
                return;
            }

            // Nothing is built when there are no slides, so _slideCellList stays null and
            // UpdateSlides returns early.
            _slideCellList = new List<SlideBarCell>();

            var elementsToBeShown = 0;
            var slidesWithOrderSorted = SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order);
            foreach (var slide in slidesWithOrderSorted)
            {

                // An off-timeline slide gets a cell only when nothing has been added yet, so at
                // most one appears and only at the front of the order.
                if (!slide.Data.IsOnTimeline)
                {
                    if (elementsToBeShown != 0)
                        continue;
                }

                  InstantiateSlide(slide);
                elementsToBeShown++;
            }
            
            // Sizing waits for PostInit, because the viewport width is not reliable until layout
            // has run.
            StartCoroutine(PostInit());
        }

        protected override void OnEnable()
        {
            ChangeDurationWindow.Instance.OnDurationChanged += OnDurationChanged;

            _playListPanel.Handler.AddListener(CurrentPresentationTimeWasChanged);
        }

        protected override void OnDisable()
        {
            // OnDisable can run with no handler attached; the check skips the unsubscribe in that
            // case.
            if (ChangeDurationWindow.Instance.OnDurationChanged != null)
                ChangeDurationWindow.Instance.OnDurationChanged -= OnDurationChanged;

            _playListPanel.Handler.RemoveListener(CurrentPresentationTimeWasChanged);
        }

        private void CurrentPresentationTimeWasChanged(TimelineHandler.DragingState state, float timeValue)
        {
            // timeValue is a 0–1 fraction of the presentation, e.g. 0.25 × 120 s = 30 s.
            _currentTime = timeValue * Presentation.Current.PresentationLength;
        }

        private IEnumerator PostInit()
        {
            // Waits a frame so GetBarWidth reads the laid-out viewport width.
            yield return new WaitForEndOfFrame();

            _playListPanel.WholeTime = Presentation.Current.PresentationLength;

            for (var i = 0; i < _slideCellList.Count; i++)
            {
                var percentage = Presentation.GetSlidePercentageByOrder(_slideCellList[i].SlideController.Data.Order);
                SetRelativeSize(percentage, i);
            }


            // The fitter is on only for this forced rebuild, so the container fits its cells once
            // and later manual resizes are not overridden.
            var contentSizeFitter = GetComponent<ContentSizeFitter>();
            contentSizeFitter.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
            contentSizeFitter.enabled = false;
        }

        public void UpdateSlides()
        {
            if (_slideCellList == null)
            {
                return;
            }

            // Used after a resize or scroll: each cell's stored fraction is turned back into
            // pixels for the current width.
            var barWidth = GetBarWidth();

            _slideCellList.ForEach(cell =>
            {
                cell.SetSize(cell.SlideController.PercentageDuration * barWidth);
            });

            foreach (var item in _slideCellList)
            {

                _timelineSlidesListPanel.SlideTimeValueChanged(item.SlideController);
            }


        }

		private Coroutine _reloadCoroutine;

		public void FullReloadSlidesInformation()
		{
			// Cancelling the pending reload means several requests in one frame cause a single
			// reload.
			if (_reloadCoroutine != null)
				this.StopCoroutine(_reloadCoroutine);
			_reloadCoroutine = this.StartCoroutine(this.ReloadSlidesInformationCoroutine());
		}

		private IEnumerator ReloadSlidesInformationCoroutine()
		{
			yield return new WaitForEndOfFrame();
			
			this.ReloadSlidesInformation();
		}

        private void ReloadSlidesInformation()
        {
  
            // The skip rule matches Init, but by list index: an off-timeline cell is refreshed
            // only at index 0.
            for (var i = 0; i < _slideCellList.Count; i++)
            {
                var slide = _slideCellList[i].SlideController;

                if (!slide.Data.IsOnTimeline)
                {
                    if (i != 0)
                        continue;
                }

                var percentage = Presentation.GetSlidePercentageByOrder(slide.Data.Order);

                // Re-initialises with the cell's existing sibling and owner so it picks up changed
                // slide data.
                _slideCellList[i].Init(_slideCellList[i].Sibling, slide, _slideCellList[i].ParentController);

                SetRelativeSize(percentage, i);
            }

            foreach (var item in _slideCellList)
            {

                _timelineSlidesListPanel.SlideTimeValueChanged(item.SlideController);
            }

        }

        public float GetPositionForSlide(int order)
        {
            // Turns the playhead into seconds and accepts it as an insert point for the given
            // order only if the order fits between its neighbours.
            var relPosition = _playListPanel.Handler.RelativePosition;
            var position = relPosition * _playListPanel.WholeTime;

            var slidesByStartTime = SlidesManager.Instance.SlideList.OrderBy(item => item.Data.StartTime).ToArray();

            // A slide that starts later but has a lower order means the new slide would break
            // order.
            var firstSlide = slidesByStartTime.FirstOrDefault(item => item.Data.StartTime > position && item.Data.IsOnTimeline);

            if (firstSlide != null && order > firstSlide.Data.Order)
            {
                throw new PositionOutOfRange(position, order);
            }

            // If no on-timeline slide starts before the playhead, Last throws
            // InvalidOperationException rather than PositionOutOfRange.
            var oldSlide = slidesByStartTime.Last(item => item.Data.StartTime < position && item.Data.IsOnTimeline);

            if (order < oldSlide.Data.Order)
            {
                throw new PositionOutOfRange(position, order);
            }

            if (order <= 0)
            {
                throw new ArgumentOutOfRangeException("order");
            }

            // Keeps half a second clear at both ends of the slide the playhead is in: for a slide
            // at 10 s lasting 5 s, only 10.5–14.5 s is returned.
            if (position >= oldSlide.Data.StartTime + 0.5f &&
                position <= oldSlide.Data.StartTime + oldSlide.Data.Duration - 0.5f)
            {
                return position;
            }

            throw new PositionOutOfRange(position, order);
        }

        public SlideBarCell GetSlideWithId(string id)
        {
            // Returns null when no cell's slide has this id.
            return _slideCellList.Select(cell => new {cell, curId = cell.SlideController.Data.Id})
                .Where(a => a.curId.Equals(id))
                .Select(a => a.cell)
                .FirstOrDefault();
        }

		private IEnumerator OnAudioAdded()
		{
			yield return new WaitForEndOfFrame();

			Presentation presentation = Presentation.Current;
			float prevPresentationLength = presentation.PresentationLength;

			// The presentation is only ever lengthened to fit the audio: a 60 s presentation with
			// 75 s of sound becomes 75 s.
			presentation.PresentationLength = Mathf.Max(presentation.PresentationSoundLength,
				presentation.PresentationLength);

			// If the length did not change, the cells need no reload.
			if(Math.Abs(presentation.PresentationLength - prevPresentationLength) < float.Epsilon)
				yield break;


			_playListPanel.WholeTime = Presentation.Current.PresentationLength;
			this.FullReloadSlidesInformation();
			
			StartCoroutine(PostInit());
		}

        public void Clear()
        {
            // Destroy is deferred to the end of the frame, so the children still count until then.
            for (var i = 0; i < transform.childCount; i++)
                Destroy(transform.GetChild(i).gameObject);
            if (_slideCellList != null) _slideCellList.Clear();
        }


		public void SlideScaled(SlideBarCell cell, float delta)
		{
			// The last cell has no right neighbour to give or take width, so it cannot be resized.
			var lastCell = GetLastCell();
            if (cell.Sibling == lastCell.Sibling)
                return;
			// Offset 0 resizes the dragged cell itself against its neighbour.
			UpdateSlide(cell, delta, 0);
            SlideTimeWasChanged();
		}


		public void SlideMoved(SlideBarCell cell, float delta)
		{
			var firstCell = GetFirstCell();
			var lastCell = GetLastCell();
			// Moving needs a neighbour on both sides, so the first and last cells stay put.
			if (cell.Sibling == firstCell.Sibling || cell.Sibling == lastCell.Sibling)
				return;
			// Offset 1 trades width between the cell's left and right neighbours, so the cell
			// shifts without changing its own size.
			UpdateSlide(cell, delta, 1);
			SlideTimeWasChanged();
		}

        public void SlideWasSelected(int order)
        {
            var relPosition = GetRelativePositionByOrder(order);
            // GetRelativePositionByOrder returns -1 for an unknown order, which leaves the
            // playhead where it is.
            if (relPosition >= 0)
            {
                _playListPanel.Handler.RelativePosition = relPosition;
                _playListPanel.Handler.NotifyEndDrag();
            }
        }
  
        void SlideTimeWasChanged()
        {
			Presentation presentation = Presentation.Current;
            for (var i = 0; i < _slideCellList.Count; i++)
            {
                // Writes each cell's pixel width as a fraction of the bar back into Presentation,
                // keyed by slide order, then refreshes the list panel for every slide.
                presentation.SetSlidePercentage(GetRelativeSize(i) ,_slideCellList[i].SlideController.Data.Order);
            }

			foreach (var item in SlidesManager.Instance.SlideList)
			{
				_timelineSlidesListPanel.SlideTimeValueChanged(item);
			}
		}

		private SlideBarCell GetFirstCell()
		{
			// Both ends are chosen by Sibling (screen order) and skip off-timeline cells; First
			// and Last throw if no cell is on the timeline.
			return _slideCellList.OrderBy(item => item.Sibling).First(item => item.SlideController.Data.IsOnTimeline);
		}

		private SlideBarCell GetLastCell()
		{
			return _slideCellList.OrderBy(item => item.Sibling).Last(item => item.SlideController.Data.IsOnTimeline);
		}

		/// <summary>
		/// Shrinking (delta &lt; 0) walks left from sibling currentIndex − offset until some cell
		/// reports a nonzero change, then hands the negated amount to the cell on the right.
		/// Growing walks right asking cells to shrink, then gives the amount to sibling
		/// currentIndex − offset. The total width stays the same.
		/// </summary>
		private void UpdateSlide(SlideBarCell cell, float delta, int offset)
		{
			// A zero-length drag changes nothing.
			if (Math.Abs(delta) < float.Epsilon)
				return;

			var currentIndex = cell.Sibling;
			float updatedDelta = 0;

			if (delta < 0)
			{
				for (var i = offset; i <= currentIndex; i++)
				{
					var slideBarCellRef = _slideCellList.SingleOrDefault(s => s.Sibling == currentIndex - i);
					if (slideBarCellRef != null)
						updatedDelta = slideBarCellRef.UpdateSize(delta);
					if (Math.Abs(updatedDelta) > float.Epsilon)
						break;
				}
				if (Math.Abs(updatedDelta) > float.Epsilon)
				{
					var slideBarCellRef = _slideCellList.SingleOrDefault(s => s.Sibling == currentIndex + 1);
					if (slideBarCellRef != null)
						slideBarCellRef.UpdateSize(-updatedDelta);
				}
			}
			else
			{
				var onTimelineCells = _slideCellList.OrderBy(item => item.Sibling).Where(item => item.SlideController.Data.IsOnTimeline).ToList();
				// The bound keeps currentIndex + i below the number of on-timeline cells.
				for (var i = 1; i < onTimelineCells.Count() - currentIndex; i++)
				{
					var slideBarCellRef = _slideCellList.SingleOrDefault(s => s.Sibling == currentIndex + i);
					if (slideBarCellRef != null)
						updatedDelta = slideBarCellRef.UpdateSize(-delta);
					if (Math.Abs(updatedDelta) > float.Epsilon)
						break;
				}
				if (Math.Abs(updatedDelta) > float.Epsilon)
				{
					var slideBarCellRef = _slideCellList.SingleOrDefault(s => s.Sibling == currentIndex - offset);
					if (slideBarCellRef != null)
						slideBarCellRef.UpdateSize(-updatedDelta);
				}
			}
		}

        /// <summary>
        /// Kept so that cells created later get the same scale.
        /// </summary>
        private float _scale = 1f;
        public void SetScale(float scale)
        {
            _scale = scale;

            _slideCellList.ForEach(cell =>
            {
                cell.SetScale(scale);
            });
        }

        public float GetRelativePositionByOrder(int order)
        {
            var ret = _slideCellList.Find(item =>
            {
                return item.SlideController.Data.Order == order;
            });

            // Start time as a fraction of the presentation length: a slide at 30 s in 120 s gives
            // 0.25.
            return ret != null ? ret.SlideController.Data.StartTime / Presentation.Current.PresentationLength : -1;
        }

        private float GetRelativeSize(int slideIndex)
        {
            // Out-of-range indexes count as zero width.
            if (slideIndex < 0 || slideIndex >= _slideCellList.Count)
            {
                return 0f;
            }

            return _slideCellList[slideIndex].Size / GetBarWidth();
        }

        private float GetBarWidth()
        {
            // The viewport's width, not this object's, is the full presentation length in pixels.
            return _viewportParent.GetComponent<RectTransform>().rect.width;
        }

        private void SetRelativeSize(float percentage, int slideIndex)
        {
            if (slideIndex < 0 || slideIndex >= _slideCellList.Count)
            {
                return;
            }

            _slideCellList[slideIndex].SetSize(percentage * GetBarWidth());
            _timelineSlidesListPanel.SlideTimeValueChanged(_slideCellList[slideIndex].SlideController);
        }

        [UsedImplicitly]
        private void OnScrollValueChanged()
        {
            UpdateSlides();
        }

        void OnDurationChanged(int newDuration)
        {
	        // Only on-timeline slides are re-proportioned, in order.
	        SlideController[] sortedList = 
				SlidesManager.Instance.SlideList.Where(item => item.Data.IsOnTimeline).OrderBy(item => item.Data.Order).ToArray();

			for (var i = 0; i < sortedList.Length; ++i)
	        {
		        var item = sortedList[i];

		        // The last slide absorbs the change: with a new 100 s duration, a last slide
		        // starting at 80 s lasts 20 s.
		        if (i == sortedList.Length - 1)
		        {
			        item.Data.Duration = newDuration - item.Data.StartTime;
		        }

		        // Each fraction is recomputed against the new total; the reload below then resizes
		        // the cells from these values.
		        item.Data.PercentageDuration = item.Data.Duration / newDuration;

			}

			this.FullReloadSlidesInformation();
		}

        private void SortCellListBySibling()
        {
            for (var i = 0; i < _slideCellList.Count; i++)
            {
                // Refreshes each Sibling from the hierarchy without reordering the list, because
                // inserting or removing a child shifts the index of its siblings.
                _slideCellList[i].Sibling = _slideCellList[i].transform.GetSiblingIndex();
            }
        }

        public void InstantiateSlide(SlideController controller)
        {
            var barWidth = GetBarWidth();

            var cellObject = Instantiate(_slideItemTemplate, transform);

            cellObject.transform.localScale = Vector3.one;
            cellObject.transform.localPosition = new Vector3(0, 0, 0);

            // The cell's screen position is its index among on-timeline slides sorted by start
            // time.
            var sortedVisibleSlideList =
               SlidesManager.Instance.SlideList.OrderBy(item => item.Data.StartTime).Where(item => item.Data.IsOnTimeline).ToList();

            var siblingIndex = sortedVisibleSlideList.FindIndex(item => item.Data.Order == controller.Data.Order);

            cellObject.transform.SetSiblingIndex(siblingIndex);

            var slideBarCell = cellObject.GetComponent<SlideBarCell>();
			slideBarCell.Init(siblingIndex, controller, this);
			slideBarCell.SetClickAction(CellWasClicked);
			// Starts at full bar width; PostInit or a reload sets the real proportional size.
			slideBarCell.SetSize(barWidth);
            slideBarCell.SetScale(_scale);
            _slideCellList.Add(slideBarCell);

			_timelineSlidesListPanel.SlideTimeValueChanged(slideBarCell.SlideController);

			SortCellListBySibling();
        }

        public void RemoveSlide(SlideBarCell cell)
        {
            if (cell == null)
            {
                return;
            }

			var go = cell.gameObject;
			// Detaching before DestroyImmediate keeps the removed object out of the sibling
			// indexes read just after.
			go.transform.parent = null;
			_slideCellList.Remove(cell);
			DestroyImmediate(go);

			SortCellListBySibling();

        }

        public float GetSecondSize()
        {
            // Pixels per second, e.g. 600 px over 120 s is 5.
            return GetBarWidth() / Presentation.Current.PresentationLength;
        }

        internal void CreateUndoRedo()
        {
            var currentSlideTimeMap = SlidesManager.Instance.CurrentSlideTimeMap;
            // The previous map is copied into a new list, so later changes to LastSlideTimeMap do
            // not affect this undo step.
            var previousSlideTimeMap = new List<KeyValuePair<string, float>>(SlidesManager.Instance.LastSlideTimeMap);

            // Both actions restore slide times and then reload the cells, so the bar follows the
            // restored timing.
            UnityAction processRedo = () =>
            {
                SlidesManager.RestoreSlideTimeFromSlideTimeMap(currentSlideTimeMap);
                this.FullReloadSlidesInformation();
            };

            UnityAction processUndo = () =>
            {
                SlidesManager.RestoreSlideTimeFromSlideTimeMap(previousSlideTimeMap);
                this.FullReloadSlidesInformation();
            };

            UndoController.Singleton.Add(processUndo, processRedo);
        }

		
		private void Update()
		{
			if (!gameObject.activeInHierarchy)
				return;
			if (!Input.GetKeyUp(KeyCode.Space))
				return;

			SlideController currentSlide;
			try
			{
				// Single throws when no slide, or more than one, spans the playhead; that case is
				// logged and ignored.
				currentSlide = FastVSL.UI.Slides.SlidesManager.Instance.SlideList.Single(item =>
					item.Data.IsOnTimeline && item.Data.StartTime < _currentTime && item.Data.StartTime + item.Data.Duration > _currentTime);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex);
				return;
			}

			// The next slide is found by order alone, whether or not it is on the timeline.
			var nextOrder = currentSlide.Data.Order + 1;

			var nextSlide = FastVSL.UI.Slides.SlidesManager.Instance.SlideList.FirstOrDefault(item => item.Data.Order == nextOrder);

			if (nextSlide == null)
				return;

			_timelineSlidesListPanel.PinSlide(nextSlide.Data.Id);
		}


        private void CellWasClicked(SlideBarCell cell)
        {
            _playListPanel.SlideWasSelected(cell);
        }
	}
}
