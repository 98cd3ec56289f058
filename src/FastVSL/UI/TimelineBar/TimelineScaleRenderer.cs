/*
 * Draws a time ruler with major ticks and time labels, nine minor ticks between each pair, and an
 * end mark at the presentation length, limited to the visible window. Changes to scale, scroll,
 * enable state and presentation length only set a flag, so LateUpdate rebuilds at most once per
 * frame. Labels come from a pool, and all of them are returned before each rebuild. A click is
 * mapped back to a time and raised through _clickEvent.
 */
using System;
using System.Collections.Generic;
using FastVSL.Pool;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;

namespace FastVSL.UI.TimelineBar
{
    public class TimelineScaleRenderer : UIBehaviour,
                                         ICreatorOfPoolObject,
                                         IPointerClickHandler
    {
        /// <summary>
        /// Raised by OnPointerClick with the clicked time in seconds, clamped to the presentation
        /// length.
        /// </summary>
        [SerializeField] [UsedImplicitly] private RuleClick _clickEvent = new RuleClick();

        [SerializeField] private UILineRenderer _lineRenderer;
        [SerializeField] private Transform _labelsRoot;
        [SerializeField] private GameObject _timeLabelPrefab;
        [SerializeField] private Transform _poolRoot;
        [SerializeField] private Canvas _rootCanvas;

        private PoolController _pool;
        /// <summary>
        /// Seconds per major tick. It is kept between calls and doubled or halved by EvaluateScale,
        /// and a label's time is its index times this value.
        /// </summary>
        private float _coefficient = 1;
        private TimelineZoomer.TimelineZoomData _scaleData;
        /// <summary>
        /// Set only at the end of Awake, so UpdateTimeline does nothing before the pool and rect
        /// exist.
        /// </summary>
        private bool _initialized;
        private bool _refreshRequired;
        private float _scrollPosition;

        private RectTransform _rectTransform;

        private const int _STEP_SIZE = 200;
        private const float _STEP_MODIFIER = 2f;
        private const int _SEGMENT_HEIGHT = 15;
        private const int _MAIN_SEGMENT_HEIGHT = 23;
        private const int _FONT_SIZE = 16;
        private const int _SEGMENTS_NUMBER = 10;
        private const float _TIME_LABEL_WIDTH = 80f;

        protected override void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _pool = new PoolController(this, _poolRoot);
            Presentation.Current.OnPresentationLenghtWasChanged += OnPresentationLenghtWasChanged;
            _initialized = true;
        }

        protected override void OnEnable()
        {
            _refreshRequired = true;
        }

        public GameObject CreateListViewCell()
        {
            return Instantiate(_timeLabelPrefab);
        }

        /// <summary>
        /// Returns the pixels between major ticks, kept within 100 to 300 by adjusting
        /// _coefficient. Example: scale 10 with coefficient 1 gives 10, the coefficient doubles to
        /// 16, and the value becomes 160.
        /// </summary>
        private float EvaluateScale(float scale)
        {
            var value = scale * _coefficient;
            const float step = 100f;

            if (value < _STEP_SIZE - step)
            {
                _coefficient *= _STEP_MODIFIER;
                // Recursion ends because each step doubles or halves the value; a scale of zero
                // would never reach the range, so UpdateTimeline waits for the first zoom.
                value = EvaluateScale(scale);
            }
            else if (value > _STEP_SIZE + step)
            {
                _coefficient /= _STEP_MODIFIER;
                value = EvaluateScale(scale);
            }

            return value;
        }

        [UsedImplicitly]
        public void SetScale(TimelineZoomer.TimelineZoomData scaleData)
        {
            // Only Scale is compared, so new data with a different BaseWidth but the same scale is
            // not stored.
            if (Mathf.Approximately(_scaleData.Scale, scaleData.Scale))
            {
                return;
            }

            _scaleData = scaleData;
            _refreshRequired = true;
        }

        private void UpdateTimeline()
        {
            if (!_initialized || _scaleData.Scale <= 0)
            {
                return;
            }

            var timeStep = EvaluateScale(_scaleData.Scale);
            var segmentStep = timeStep / _SEGMENTS_NUMBER;

            ReturnLabelsToPool();

            // The full timeline width in pixels. The tick count rounds up, so a partial last
            // interval still gets its tick: 95 s at scale 10 is 950 px, which with 160 px steps
            // gives 6 ticks.
            var presentationWidth = Presentation.Current.PresentationLength * _scaleData.Scale;
            var length = Mathf.CeilToInt(presentationWidth / timeStep);

            var pointsList = new List<Vector2>();

            // Scroll offset in pixels: the hidden width times the normalized position, taking the
            // zoomer's BaseWidth as the visible width.
            var scrollValue = (presentationWidth - _scaleData.BaseWidth) * _scrollPosition;
            var rectWidth = ((RectTransform) transform).rect.width;

            for (var i = 0; i < length; i++)
            {
                var timelineWidthStep = i * timeStep;

                var xPosition = timelineWidthStep - scrollValue;

                // A label counts as visible while any part of its 80 px width overlaps the left
                // edge, so a label half scrolled off still shows.
                if (xPosition + _TIME_LABEL_WIDTH >= 0 && xPosition <= rectWidth)
                {
                    AddLabel(i, xPosition);
                }

                if (xPosition >= 0 && xPosition <= rectWidth)
                {
                    // Each tick is a down-up-down triple, so one continuous line draws spikes
                    // along the baseline.
                    pointsList.Add(new Vector2(xPosition, 0));
                    pointsList.Add(new Vector2(xPosition, _MAIN_SEGMENT_HEIGHT));
                    pointsList.Add(new Vector2(xPosition, 0));
                }

                for (var j = 1; j < _SEGMENTS_NUMBER; j++)
                {
                    var segmentPosition = xPosition + j * segmentStep;
                    if (segmentPosition < 0 || segmentPosition > rectWidth)
                    {
                        continue;
                    }

                    pointsList.Add(new Vector2(segmentPosition, 0));
                    pointsList.Add(new Vector2(segmentPosition, _SEGMENT_HEIGHT));
                    pointsList.Add(new Vector2(segmentPosition, 0));
                }
            }

            // The end mark is added only when the presentation end lies inside the window; it has
            // no return point, so it ends the line.
            if (presentationWidth >= scrollValue && presentationWidth - scrollValue <= rectWidth)
            {
                pointsList.Add(new Vector2(presentationWidth - scrollValue, 0));
                pointsList.Add(new Vector2(presentationWidth - scrollValue, _MAIN_SEGMENT_HEIGHT));
            }

            _lineRenderer.Points = pointsList.ToArray();
            // Dividing by the canvas scale factor keeps the line about one screen pixel thick at
            // any canvas scaling.
            _lineRenderer.LineThickness = 1 / _rootCanvas.scaleFactor;
        }

        private void ReturnLabelsToPool()
        {
            // Iterates backwards so that, if a returned child leaves _labelsRoot, the indices
            // still to visit do not shift.
            for (var i = _labelsRoot.childCount - 1; i >= 0; i--)
            {
                _pool.ReturnObject(_labelsRoot.GetChild(i));
            }
        }

        private void AddLabel(int index, float xPosition)
        {
            var go = _pool.GetObject(index);
            go.transform.SetParent(_labelsRoot, false);

            var label = go.GetComponent<TimelineTimeLabel>();

            label.transform.localPosition = new Vector3(xPosition, 0, 0);
            label.SetFontSize(_FONT_SIZE);

            // Example: index 3 with a coefficient of 16 labels the tick 48 seconds.
            label.SetTime(index * _coefficient);
        }

        private void OnPresentationLenghtWasChanged(float time)
        {
            _refreshRequired = true;
        }

        private void LateUpdate()
        {
            if (_refreshRequired)
            {
                _refreshRequired = false;
                UpdateTimeline();
            }
        }

        [UsedImplicitly]
        public void OnHorizontalScrollValueChanged(float normalizedPosition)
        {
            if (Mathf.Approximately(_scrollPosition, normalizedPosition))
            {
                return;
            }

            _scrollPosition = normalizedPosition;
            _refreshRequired = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _rectTransform, eventData.position, eventData.pressEventCamera, out localPoint);

            // Uses the same inverse mapping as TimelineHandler.OnDrag, but with this renderer's
            // stored scale and scroll position.
            var parentPointer = (localPoint.x + _rectTransform.rect.width * _rectTransform.pivot.x) /
                                _scaleData.Scale;

            var startTime = (Presentation.Current.PresentationLength - _rectTransform.rect.width /
                             _scaleData.Scale) *
                            _scrollPosition;

            _clickEvent.Invoke(Mathf.Clamp(startTime + parentPointer, 0, Presentation.Current.PresentationLength));
        }

        [Serializable]
        private class RuleClick : UnityEvent<float>
        {
        }
    }
}
