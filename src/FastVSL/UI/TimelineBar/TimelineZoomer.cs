/*
 * Turns a slider and two zoom buttons into a pixels-per-second scale and broadcasts it together
 * with the visible timeline width. The slider value is a zoom factor relative to fitting the whole
 * presentation into the visible rect, so a value of 1 fills it exactly. Slider moves,
 * presentation-length changes and resizes all recompute the scale through SetScale. SetScale
 * raises the event only when the scale actually changes.
 */
using System;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class TimelineZoomer : UIBehaviour
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private Button _zoomInButton;
        [SerializeField] private Button _zoomOutButton;

        [SerializeField] private RectTransform _visibleTimelineRect;

        /// <summary>
        /// Listeners receive the whole TimelineZoomData, including the BaseWidth used to compute
        /// the scale.
        /// </summary>
        [SerializeField] private ScaleValueWasChangedEvent _onScaleValueWasChanged;

        private TimelineZoomData _data;
        [SerializeField] private float _zoomStep = 0.1f;

        private void SetScale(float value)
        {
            if (Mathf.Approximately(_data.Scale, value))
            {
                return;
            }

            _data.Scale = value;

            if (_onScaleValueWasChanged == null)
            {
                return;
            }

            _onScaleValueWasChanged.Invoke(_data);
        }

        protected override void OnEnable()
        {
            _slider.onValueChanged.AddListener(OnSliderValueChanged);
            _zoomInButton.onClick.AddListener(OnZoomInButtonClicked);
            _zoomOutButton.onClick.AddListener(OnZoomOutButtonClicked);
            Presentation.Current.OnPresentationLenghtWasChanged += OnPresentationLenghtWasChanged;

            // Running the resize handler here reads BaseWidth and sends an initial scale before
            // any slider move.
            OnRectTransformDimensionsChange();
        }

        protected override void OnDisable()
        {
            _slider.onValueChanged.RemoveAllListeners();
            _zoomInButton.onClick.RemoveAllListeners();
            _zoomOutButton.onClick.RemoveAllListeners();
            if (Presentation.Current.OnPresentationLenghtWasChanged == null)
            {
                return;
            }

            Presentation.Current.OnPresentationLenghtWasChanged -= OnPresentationLenghtWasChanged;
        }

        private void OnSliderValueChanged(float value)
        {
            // Example: a base width of 800 over 100 s at slider value 2 gives 16 pixels per
            // second.
            SetScale(_data.BaseWidth / Presentation.Current.PresentationLength * value);
        }

        private void OnZoomInButtonClicked()
        {
            var val = _slider.value;
            val += _zoomStep;
            // Setting slider.value raises onValueChanged, so the buttons reach SetScale through
            // OnSliderValueChanged, kept within the slider's bounds.
            _slider.value = Mathf.Min(_slider.maxValue, val);
        }

        private void OnZoomOutButtonClicked()
        {
            var val = _slider.value;
            val -= _zoomStep;
            _slider.value = Mathf.Max(_slider.minValue, val);
        }

        private void OnPresentationLenghtWasChanged(float value)
        {
            // Uses the new length passed with the event.
            SetScale(_data.BaseWidth / value * _slider.value);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            // This callback can fire while the object is inactive, and in that case nothing is
            // recomputed.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            _data.BaseWidth = _visibleTimelineRect.rect.width;
            SetScale(_data.BaseWidth / Presentation.Current.PresentationLength * _slider.value);
        }

        /// <summary>
        /// Scale is pixels per second, and BaseWidth is the visible rect width that serves as the
        /// fit-to-width reference.
        /// </summary>
        public struct TimelineZoomData
        {
            public float Scale;
            public float BaseWidth;
        }

        [Serializable]
        private class ScaleValueWasChangedEvent : UnityEvent<TimelineZoomData>
        {
        }
    }
}
