/*
 * Lists every slide in order as a TimelineSlidesListCell and lets the user pin slides onto the
 * timeline, unpin them, edit their start times and clear all markers. A static Instance is set in
 * Awake, and the list is rebuilt from SlidesManager each time the panel is enabled. Pinning splits
 * the span of the closest earlier pinned slide at the chosen time, and unpinning merges the span
 * back. Both run through UndoController with an inverse action. After each change, UpdateCells
 * refreshes the slide bar, the remove-all button and every cell.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Presentations;
using FastVSL.UI.Slides;
using FastVSL.UI.TimelineBar;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace FastVSL.UI.TimelineSlidesList
{
    public class TimelineSlidesListPanel : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("parent")]
        private Transform _parent;
        [SerializeField, FormerlySerializedAs("timelineSlidesContent")]
        private Transform _timelineSlidesContent;
        [SerializeField, FormerlySerializedAs("popup")]
        private GameObject _popup;
        [SerializeField, FormerlySerializedAs("scroll")]
        private ScrollRect _scroll;
        [SerializeField, FormerlySerializedAs("slideBarController")]
        private SlidesBarController _slideBarController;
        [SerializeField, FormerlySerializedAs("slideCell")]
        private GameObject _slideCell;
        [SerializeField, FormerlySerializedAs("removeAllMarkersButton")]
        private Button _removeAllMarkersButton;

        [SerializeField, FormerlySerializedAs("maxDuration")]
        private int _maxDuration = 18000; // maximal length 5 hours 
        /// <summary>
        /// A second SlidesBarController reference, separate from _slideBarController; only
        /// SlideTimeValueChangedManually uses it.
        /// </summary>
        [SerializeField, FormerlySerializedAs("slidesBarController")]
        private SlidesBarController _slidesBarController;
        private readonly List<TimelineSlidesListCell> _cellList = new List<TimelineSlidesListCell>();
        /// <summary>
        /// Share of the normalized scrollbar range that one cell plus spacing covers, set by
        /// ScrollMoveStep; zero until it runs.
        /// </summary>
        private float _moveStep;
        /// <summary>
        /// Set to the last panel that ran Awake and exposed as Instance.
        /// </summary>
        private static TimelineSlidesListPanel _instance;

        public static TimelineSlidesListPanel Instance
        {
            get { return _instance; }
        }

        private void Awake()
        {
            _instance = this;
        }

        private void OnEnable()
        {
            AddSlidesToList();
        }

        /// <summary>
        /// Refreshes the cell showing this slide; an id with no listed cell is ignored.
        /// </summary>
        public void SlideTimeValueChanged(SlideController slide)
        {
            var item = _cellList.FirstOrDefault(cell => cell.SlideId == slide.Data.Id);
            if (item != null)
            {
                item.DidUpdateSlide(slide);
            }
        }

        private void SlideTimeValueChangedManually()
        {
            _slidesBarController.FullReloadSlidesInformation();
        }

        /// <summary>
        /// Rebuilds the list from scratch. Cells follow Data.Order and are named by 1-based
        /// position, so the third cell in order is "Slide 3" whatever its order value. The first
        /// cell is selected. Scroll measurements wait for the end of frame, since the new cells
        /// have no layout sizes yet.
        /// </summary>
        private void AddSlidesToList()
        {
            ClearList();
            var orderedList = SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order).ToArray();
            for (var index = 0; index < orderedList.Length; index++)
            {
                var slideController = orderedList[index];
                var slideObject = Instantiate(_slideCell, _parent);
                var listCell = slideObject.GetComponent<TimelineSlidesListCell>();
                listCell.OnItemClick = OnItemClick;
                listCell.OnTimeValueChangedAction = OnTimeValueChanged;
                listCell.SetTimelineSlidesListPanel(this);
                listCell.SetSlideName("Slide " + (index + 1));
                // Called after the callbacks are wired; DidUpdateSlide detaches them while it sets
                // the toggle, so this setup does not pin or unpin anything.
                listCell.DidUpdateSlide(slideController);
                _cellList.Add(listCell);
                if (index == 0)
                {
                    listCell.Select();
                }
            }
            StartCoroutine(ScrollMoveStep());
            StartCoroutine(InitRectScroll());
            UpdateStateOfButtonForRemoveMarkers();
        }

        private void ClearList()
        {
            foreach (TimelineSlidesListCell item in _cellList)
            {
                // DestroyImmediate removes the old cells now, before the new ones are added,
                // rather than at the end of the frame.
                DestroyImmediate(item.gameObject);
            }
            _cellList.Clear();
        }

        /// <summary>
        /// If the cells overflow the viewport, sets the content pivot to its top-left corner and
        /// moves it to x = 0, then zeroes the scrollbar a frame later so the list starts at its
        /// left end. Total width is estimated as the first cell's width times the child count, with
        /// no spacing: 6 cells of 120 against a 600 viewport give 720, which overflows.
        /// </summary>
        private IEnumerator InitRectScroll()
        {
            yield return new WaitForEndOfFrame();
            if (_scroll.content.childCount >= 1)
            {
                var contentChildRectTransform = _scroll.content.GetChild(0).GetComponent<RectTransform>();
                var widthContentChild = contentChildRectTransform.rect.width;
                var controllerContentWidth = _scroll.viewport.rect.width;
                var summaryContentWidth = widthContentChild * _scroll.content.childCount;
                if (summaryContentWidth > controllerContentWidth)
                {
                    _scroll.content.pivot = new Vector2(0, 1);
                    _scroll.content.position = new Vector3(0, _scroll.content.position.y,
                        _scroll.content.position.z);
                    StartCoroutine(ResetScrollbarWithDelay());
                }
            }
        }

        private IEnumerator ResetScrollbarWithDelay()
        {
            yield return new WaitForEndOfFrame();
            _scroll.horizontalScrollbar.value = 0;
        }

        #region Event listeners
        
        [UsedImplicitly]
        public void MoveLeftContent()
        {
            _scroll.horizontalScrollbar.value -= _moveStep;
        }

        [UsedImplicitly]
        public void MoveRightContent()
        {
            _scroll.horizontalScrollbar.value += _moveStep;
        }

        /// <summary>
        /// Converts one cell's width plus spacing into a share of the scrollable distance, which is
        /// the content width beyond the viewport. Example: cells 100 wide with spacing 10, content
        /// 1000 and viewport 450 give 110 / 550 = 0.2, so five arrow presses cover the full range.
        /// </summary>
        private IEnumerator ScrollMoveStep()
        {
            yield return new WaitForEndOfFrame();
            if (_scroll.content.childCount >= 1)
            {
                var contentChildRectTransform = _scroll.content.GetChild(0).GetComponent<RectTransform>();
                var widthContentChild = contentChildRectTransform.rect.width;
                var spacing = _scroll.content.GetComponent<HorizontalLayoutGroup>().spacing;
                var widthContent = _scroll.content.rect.width;
                var controllerContentWidth = _scroll.viewport.rect.width;
                _moveStep = (widthContentChild + spacing) / (widthContent - controllerContentWidth);
            }
        }

        [UsedImplicitly]
        public void OnRectTransformDimensionsChange()
        {
            Canvas.ForceUpdateCanvases();
            _scroll.horizontalNormalizedPosition = Mathf.Clamp(_scroll.horizontalNormalizedPosition, 0, 1);
        }

        /// <summary>
        /// Spawns the popup prefab inside the scroll view at the given object's position; used when
        /// pinning or retiming fails.
        /// </summary>
        private void ShowPopup(Transform fromObject)
        {
            var popup = Instantiate(_popup, _scroll.transform);
            popup.transform.position = fromObject.position;
        }

        /// <summary>
        /// Pins when the toggle is on and unpins when it is off, each as an undoable action. For a
        /// pin, the undo is an unpin. The error callback logs the exception, shows a popup at the
        /// cell and refreshes all cells, so the toggle returns to the slide's real state.
        /// </summary>
        private void OnItemClick(bool isOn, TimelineSlidesListCell cell)
        {
            var slideId = cell.SlideId;
            if (isOn)
            {

                // Captured before the action runs so the error callback can place the popup at
                // this cell.
                var location = cell.transform;
                UndoController.Singleton.ExecuteAction( () =>
                {
                    PinSlide(slideId);
                }
                
                ,()=>
                {
                    try
                    {
                        UnpinSlide(SlidesManager.Instance.GetSlideById(slideId));
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                
                ,(ex)=>
                {
                    Debug.LogException(ex);
                        
                    if (location != null)
                    {
                        ShowPopup(location);
                    }
                    
                    // recover button's state
                    UpdateActivityStateOfCells();
                });
            }
            else
            {
                try
                {
                    // The controller and its start time are read before unpinning, so the undo can
                    // re-pin the same controller at the same time. Exceptions that reach this
                    // catch are logged without a popup.
                    var controller = SlidesManager.Instance.GetSlideById(slideId);
                    var position = controller.StartSlideTime;
                    
                    UndoController.Singleton.ExecuteAction(() =>
                    {
                        UnpinSlide(SlidesManager.Instance.GetSlideById(slideId));
                            
                    },()=>
                    {
                         PinSlide(controller, position);
                    }, null);
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
                
            }

        }
        

        /// <summary>
        /// Pins a slide at the bar's position for its order; when the bar throws
        /// PositionOutOfRange, its SuggestedPosition is used instead. The overload below can still
        /// throw if that time falls outside the allowed window.
        /// </summary>
        public void PinSlide(string slideId)
        {

            var controller = SlidesManager.Instance.GetSlideById(slideId);
            float position;
            try
            {
                position = SlideBarController.GetPositionForSlide(controller.Data.Order);
            }
            catch (SlidesBarController.PositionOutOfRange ex)
            {
                position = ex.SuggestedPosition;
            }
            PinSlide(controller, position);
        }

        /// <summary>
        /// Pins by splitting the closest pinned slide with a lower order; the new slide takes the
        /// part from timestamp to that slide's end. Example: the earlier slide starts at 10 with
        /// duration 20, and the presentation length is 60. Timestamp 18 lies in the 10.5 to 29.5
        /// window, so the new slide gets start 18, duration 12 and percentage 0.2, and the earlier
        /// slide keeps duration 8 and loses 0.2. Already pinned slides are left unchanged. With no
        /// earlier pinned slide, Last throws.
        /// </summary>
        public void PinSlide(SlideController slide, float timestamp)
        {
            if (slide.Data.IsOnTimeline)
            {
                return;
            }

            // предыдущий
            var lastSlideInTimeline = SlidesManager.Instance.SlideList
                .Where(item => item.Data.IsOnTimeline)
                .OrderBy(item => item.Data.Order)
                .Where(item => item.Data.Order < slide.Data.Order)
                .Last();

            // Half a second must stay on each side of the split point, or the pin fails.
            if (timestamp >= lastSlideInTimeline.Data.StartTime + 0.5f &&
                timestamp <= lastSlideInTimeline.Data.StartTime + lastSlideInTimeline.Data.Duration - 0.5f)
            {
                slide.Data.StartTime = timestamp;
                slide.Data.Duration = lastSlideInTimeline.Data.StartTime +
                                           lastSlideInTimeline.Data.Duration - timestamp;
                slide.Data.PercentageDuration = slide.Data.Duration / Presentation.Current.PresentationLength;
                slide.Data.IsOnTimeline = true;
                lastSlideInTimeline.Data.Duration -= slide.Data.Duration;
                lastSlideInTimeline.Data.PercentageDuration -= slide.Data.PercentageDuration;
            }
            else
            {
                throw new SlidesBarController.PositionOutOfRange(timestamp, slide.Data.Order);
            }
            // The slide is added to the bar and the views refreshed only after its data is
            // updated.
            SlideBarController.InstantiateSlide(slide);
            UpdateCells();
        }

        /// <summary>
        /// Gives the slide's span back to the closest earlier pinned slide, the reverse of
        /// PinSlide; in that example, the earlier slide returns to duration 20. The bar cell is
        /// removed first if found. The data is reset only after its Duration and PercentageDuration
        /// are added to the merge. Slides that are not pinned are ignored.
        /// </summary>
        public void UnpinSlide(SlideController slide)
        {
            if (slide.Data.IsOnTimeline == false)
            {
                return;
            }
            var cell = SlideBarController.GetSlideWithId(slide.Data.Id);
            if (cell != null)
            {    
                SlideBarController.RemoveSlide(cell);
            }
            var lastSlideInTimeLine = SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order)
                            .Last(item => item.Data.Order < slide.Data.Order && item.Data.IsOnTimeline);
            lastSlideInTimeLine.Data.Duration += slide.Data.Duration;
            lastSlideInTimeLine.Data.PercentageDuration += slide.Data.PercentageDuration;
            slide.Data.Reset();
            UpdateCells();
        }

        /// <summary>
        /// Refresh order: the remove-all button, then the bar's slides and information, then every
        /// list cell from current data.
        /// </summary>
        private void UpdateCells()
        {
            UpdateStateOfButtonForRemoveMarkers();
            SlideBarController.UpdateSlides();
            SlideBarController.FullReloadSlidesInformation();
            UpdateActivityStateOfCells();
        }

        /// <summary>
        /// Clears every marker after pausing playback. Bar cells are removed for all listed slides
        /// except the first. Slides with order above 0 are reset, and the rest are set to span the
        /// whole presentation: start 0, full length, percentage 1.
        /// </summary>
        [UsedImplicitly]
        public void OnRemoveAllMarkersClicked()
        {
            // pause player
            FindObjectOfType<PreviewControls>().PausePlayer();
            // remove from timeline
            for (var i = _cellList.Count - 1; i >= 1; i--)
            {
                // Walks backwards down to index 1, leaving the first listed cell's slide on the
                // bar.
                var cell = _cellList[i];
                var slideController = SlidesManager.Instance.SlideList
                    .First(arg => arg.Data.Id.Equals(cell.SlideId));
                if (slideController == null)
                {
                    continue;
                }
                var slideOnTimeline = SlideBarController.GetSlideWithId(slideController.Data.Id);
                if (slideOnTimeline != null)
                {
                    SlideBarController.RemoveSlide(slideOnTimeline);
                }
            }
            foreach (var slideController in SlidesManager.Instance.SlideList)
            {
                if (slideController.Data.Order > 0)
                {
                    slideController.Data.Reset();
                }
                else
                {
                    slideController.Data.IsOnTimeline = true;
                    slideController.Data.StartTime = 0;
                    slideController.Data.Duration = Presentation.Current.PresentationLength;
                    slideController.Data.PercentageDuration = 1f;
                }
            }
            SlideBarController.FullReloadSlidesInformation();
            UpdateStateOfButtonForRemoveMarkers();
            UpdateActivityStateOfCells();

            // Disabling the ContentSizeFitter around a forced rebuild, then enabling it again,
            // makes the content resize at once to the refreshed cells.
            var contentSizeFitter = _timelineSlidesContent.GetComponent<ContentSizeFitter>();
            contentSizeFitter.enabled = false;
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_timelineSlidesContent);
            contentSizeFitter.enabled = true;
        }

        /// <summary>
        /// Enabled only when at least two slides are pinned.
        /// </summary>
        private void UpdateStateOfButtonForRemoveMarkers()
        {
            _removeAllMarkersButton.interactable = SlidesManager.Instance.SlideList.Count(item => item.Data.IsOnTimeline) > 1;
        }

        /// <summary>
        /// Re-reads each cell's slide from SlidesManager by id; also used to put a toggle back
        /// after a failed pin.
        /// </summary>
        private void UpdateActivityStateOfCells()
        {
            var slidesManager = SlidesManager.Instance;
            foreach (var item in _cellList)
            {
                var slideController = slidesManager.GetSlideById(item.SlideId);
                item.DidUpdateSlide(slideController);
            }
        }

        /// <summary>
        /// Applies a typed start time through SlidesManager. A rejected value is logged and a popup
        /// is shown at the cell. The bar is reloaded in both cases, so it shows whatever timing
        /// SlidesManager now holds.
        /// </summary>
        private void OnTimeValueChanged(float value, TimelineSlidesListCell sender)
        {
            try
            {
                SlidesManager.Instance.SetTimeForSlide(sender.SlideId, value);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
                ShowPopup(sender.transform);
            }

            SlideTimeValueChangedManually();
        }
        
        #endregion


        public int MaxDuration
        {
            get
            {
                return _maxDuration;
            }
        }

        public SlidesBarController SlideBarController
        {
            get { return _slideBarController; }
        }
    }
}
