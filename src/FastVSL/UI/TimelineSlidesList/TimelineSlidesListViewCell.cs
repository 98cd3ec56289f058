/*
 * Timeline list cell that shows a slide's name, pin toggle, start-time input, blend overlay and
 * highlight, and forwards clicks, toggle changes and time edits to a listener. SetupContent fills
 * the widgets from Content while the listener is detached.
 */
using FastVSL.UI.Slides;
using FastVSL.UI.ColorPicker;
using FastVSL.UI.Common.LoopScrollView;

using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineSlidesList
{
    public class TimelineSlidesListViewCell : SlideDataListViewCell, IPointerClickHandler
    {
        /// <summary>
        /// Slide numbers are shown 1-based: Order 0 becomes "Slide 1".
        /// </summary>
        private const string _NAME_FORMAT = "Slide {0}";

        [SerializeField, FormerlySerializedAs("blendImage"), UsedImplicitly]
        private GameObject _blendImage;

        [SerializeField, FormerlySerializedAs("preview"), UsedImplicitly]
        private RawImage _preview;

        [SerializeField, FormerlySerializedAs("selectToggle"), UsedImplicitly]
        private Toggle _selectToggle;

        [SerializeField, FormerlySerializedAs("slideName"), UsedImplicitly]
        private Text _slideName;

        [SerializeField, FormerlySerializedAs("slideTime"), UsedImplicitly]
        private GameObject _slideTime;

        [SerializeField, FormerlySerializedAs("slideTimeInputController"), UsedImplicitly]
        private SlideTimeInputController _slideTimeInputController;

        [SerializeField, UsedImplicitly]
        private GameObject _highlightedGameObject;

        /// <summary>
        /// Until SetListener is called, every forwarding method does nothing.
        /// </summary>
        private ITimelineSlideListCellListener _listener;

        [UsedImplicitly]
        protected void Awake()
        {
            // Values from the time input are passed on as a new start time.
            _slideTimeInputController.OnChangeValueAction = OnTimeValueChanged;
        }

        private void OnTimeValueChanged(float value)
        {
            if (_listener == null)
                return;
            _listener.TryChangeTime(this, value);
        }

        public void SetListener(ITimelineSlideListCellListener listener)
        {
            _listener = listener;
        }

        public void SetHighlighted(bool highlighted)
        {
            _highlightedGameObject.SetActive(highlighted);
        }

        [UsedImplicitly]
        public void PinSlideClick(bool state)
        {
            if (_listener == null) return;
            _listener.TryPinSlide(this, state);
        }

        protected override void SetupContent()
        {
            base.SetupContent();
            if (Content == null) return;

            // The listener is detached while the widgets are set, so if assigning isOn or
            // CurrentTime raises change events, PinSlideClick and OnTimeValueChanged return early
            // instead of reporting an edit.
            var orglistener = _listener;
            _listener = null;

            _slideName.text = string.Format(_NAME_FORMAT, Content.Order + 1);
            var canPin = Content.CanPin();
            var canUnpin = Content.CanUnpin();

            // The toggle appears only when the slide can be both pinned and unpinned.
            _selectToggle.gameObject.SetActive(canPin && canUnpin);
            if (_selectToggle.gameObject.activeSelf) _selectToggle.isOn = Content.IsOnTimeline;

            // The start time is editable only for timeline slides after the first.
            _slideTime.SetActive(Content.IsOnTimeline && Content.Order > 0);
            if (_slideTime.gameObject.activeSelf) _slideTimeInputController.CurrentTime = Content.StartTime;

            // The blend overlay covers slides that are neither on the timeline nor unpinnable.
            _blendImage.SetActive(!(Content.IsOnTimeline || canUnpin));

            _listener = orglistener;
        }

        protected override void SetThumbnail(Texture texture)
        {
            // An unchanged texture is not reassigned.
            if (_preview.texture == texture) return;
            _preview.texture = texture;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_listener == null) return;
            _listener.TrySelectCell(this);
        }
    }
}
