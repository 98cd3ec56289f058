/*
 * Displays one slide as a row in the timeline slide list and passes its two user inputs up to the
 * owning panel. The panel wires OnItemClick and OnTimeValueChangedAction and then calls
 * SetTimelineSlidesListPanel, SetSlideName and DidUpdateSlide. DidUpdateSlide syncs the pin
 * toggle, time field, thumbnail and enabled state from the slide data and SlidesManager. Toggling
 * the pin reports through ShowHideSlideTime, editing the time goes through OnTimeValueChanged, and
 * clicking the cell selects its slide on the panel's slide bar by order.
 */
using FastVSL.UI.ColorPicker;
using FastVSL.UI.DesignSettings;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace FastVSL.UI.TimelineSlidesList
{
    public class TimelineSlidesListCell : UIToggle
    {
        public string SlideId { get; private set; }
        /// <summary>
        /// Order from the last DidUpdateSlide, passed to the slide bar when the cell is clicked.
        /// </summary>
        private int SlideOrder { get; set; }
        /// <summary>
        /// Null until SetTimelineSlidesListPanel runs; while null, clicks select nothing.
        /// </summary>
        [CanBeNull]
        private TimelineSlidesListPanel _timelineSlidesListPanel;

        [SerializeField, FormerlySerializedAs("blendImage")]
        private GameObject _blendImage;
        [SerializeField, FormerlySerializedAs("preview")]
        private RawImage _preview;
        [SerializeField, FormerlySerializedAs("selectToggle")]
        private Toggle _selectToggle;
        [SerializeField, FormerlySerializedAs("slideName")]
        private Text _slideName;
        [SerializeField, FormerlySerializedAs("slideTime")]
        private GameObject _slideTime;

        [SerializeField, FormerlySerializedAs("slideTimeInputController")]
        private SlideTimeInputController _slideTimeInputController;
        public UnityAction<bool, TimelineSlidesListCell> OnItemClick;
        public UnityAction<float, TimelineSlidesListCell> OnTimeValueChangedAction;

        internal void SetTimelineSlidesListPanel([NotNull] TimelineSlidesListPanel timelineSlidesListPanel)
        {
            _timelineSlidesListPanel = timelineSlidesListPanel;
        }

        protected override void Start()
        {
            base.Start();
            OnClickToggle.AddListener(OnSelectCellClick);
        }

        protected override void OnEnable()
        {
            // Subscribed only while enabled and removed in OnDisable, so a disabled cell forwards
            // no time edits.
            _slideTimeInputController.onChangeValueAction += OnTimeValueChanged;
        }

        protected override void OnDisable()
        {
            _slideTimeInputController.onChangeValueAction -= OnTimeValueChanged;
        }

        /// <summary>
        /// Refreshes the cell from the slide's data. Both callbacks are detached during the refresh
        /// so that setting isOn and CurrentTime below, if they raise change events, cannot call
        /// back into the panel and pin, unpin or retime the slide it is only displaying. They are
        /// restored at the end.
        /// </summary>
        internal void DidUpdateSlide(SlideController slideController)
        {
            //save events
            var itemClick = OnItemClick;
            var timeValueChangedAction = OnTimeValueChangedAction;
            //clear events
            OnItemClick = null;
            OnTimeValueChangedAction = null;
            //refill
            SlideOrder = slideController.Data.Order;
            SlideId = slideController.Data.Id;
            var slidesManager = SlidesManager.Instance;
            var canUnpin = slidesManager.CanUnpin(SlideId);
            var canPin = slidesManager.CanPin(SlideId);
            // The pin toggle appears only when the slide can be both pinned and unpinned.
            _selectToggle.gameObject.SetActive(canUnpin && canPin);
            // Only pinned slides past order 0 get a time field; the order-0 slide, which the panel
            // keeps pinned from time 0 when clearing markers, gets none.
            _slideTime.SetActive(slideController.Data.IsOnTimeline && SlideOrder > 0);
            // Written only when it differs, so an unchanged state is left alone.
            if (_selectToggle.isOn != slideController.Data.IsOnTimeline)
            {
                _selectToggle.isOn = slideController.Data.IsOnTimeline;
            }
            // The cell is usable when its slide is pinned or could be; the blend overlay below
            // marks exactly the opposite case.
            interactable = slideController.Data.IsOnTimeline ||  canPin;
            _blendImage.SetActive(!(slideController.Data.IsOnTimeline || canPin));
            _slideTimeInputController.CurrentTime = slideController.Data.StartTime;
            _preview.texture = slideController.Thumbnail;
            //back events
            OnItemClick = itemClick;
            OnTimeValueChangedAction = timeValueChangedAction;
        }

        public void SetSlideName([NotNull] string slideName)
        {
            _slideName.text = slideName;
        }

        /// <summary>
        /// Forwards a time edit from the input controller, with this cell as the sender.
        /// </summary>
        private void OnTimeValueChanged(float value)
        {
            if (OnTimeValueChangedAction != null)
            {
                OnTimeValueChangedAction(value, this);
            }
        }

        private void OnSelectCellClick()
        {
            if (_timelineSlidesListPanel != null)
            {
                _timelineSlidesListPanel.SlideBarController.SlideWasSelected(SlideOrder);
            }
        }

        #region Event listeners

        [UsedImplicitly]
        public void ShowHideSlideTime()
        {
            if (OnItemClick != null)
            {
                OnItemClick(_selectToggle.isOn, this);
            }
        }
        #endregion
    }
}
