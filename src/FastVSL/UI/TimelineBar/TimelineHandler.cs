/*
 * Moves a playhead across the timeline to match the preview player's time, and lets the user drag
 * it to seek. LateUpdate and the scroll and scale callbacks all feed SetPosition. SetPosition maps
 * a time to an x offset in the parent, using the same visible-start formula that OnDrag inverts.
 * Dragging pauses a playing player and resumes it when the drag ends.
 */
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class TimelineHandler : MonoBehaviour,
                                   IBeginDragHandler,
                                   IDragHandler,
                                   IEndDragHandler
    {
        [SerializeField] private PreviewPlayer _player;

        /// <summary>
        /// Cached on first use. The parent's rect is both the space for localPosition and the width
        /// of the visible window.
        /// </summary>
        private RectTransform ParentTransform
        {
            get
            {
                if (_parentTransform == null)
                {
                    _parentTransform = transform.parent.GetComponent<RectTransform>();
                }

                return _parentTransform;
            }
        }

        private RectTransform _parentTransform;

        private float _currentTime;
        private float _horizontalScrollValue;
        private float _scale;

        /// <summary>
        /// Records whether the player was playing when the drag began, so that OnEndDrag resumes
        /// playback only in that case.
        /// </summary>
        private bool _isPlayedBkp;
        private float _lastDragPosition;

        private void OnValidate()
        {
        }

        private void OnEnable()
        {
            _horizontalScrollValue = 0;
            _currentTime = _player.CurrentTime;
            SetPosition();
        }

        private void LateUpdate()
        {
            if (Mathf.Approximately(_currentTime, _player.CurrentTime))
            {
                return;
            }

            _currentTime = _player.CurrentTime;
            SetPosition();
        }

        private void SetPosition()
        {
            // Before the first zoom there is no scale to place the playhead by.
            if (_scale <= 0)
            {
                return;
            }

            // The visible start time is the hidden length (total length minus the seconds the
            // window shows) times the normalized scroll. Example: 100 s, width 500, scale 10
            // leaves 50 s hidden, and scroll 0.4 starts the view at 20 s.
            var startTime = (Presentation.Current.PresentationLength - ParentTransform.rect.width / _scale) *
                            _horizontalScrollValue;

            var time = _currentTime - startTime;
            // Offset from the visible start converted to pixels; the x value is set in the
            // parent's local space, measured from its pivot as in OnDrag.
            var position = time * _scale;

            var handlerPosition = transform.localPosition;
            // Continuing the example with pivot 0.5: a current time of 25 s is 5 s into the view,
            // which is 50 px, so x = 50 - 250 = -200.
            handlerPosition.x = position - ParentTransform.rect.width * ParentTransform.pivot.x;

            transform.localPosition = handlerPosition;
        }

        [UsedImplicitly]
        public void OnHorizontalScrollValueChanged(float normalizedPosition)
        {
            if (Mathf.Approximately(_horizontalScrollValue, normalizedPosition))
            {
                return;
            }

            _horizontalScrollValue = normalizedPosition;
            SetPosition();
        }

        [UsedImplicitly]
        public void SetScale(TimelineZoomer.TimelineZoomData scaleData)
        {
            SetScale(scaleData.Scale);
        }

        private void SetScale(float scale)
        {
            if (Mathf.Approximately(_scale, scale))
            {
                return;
            }

            _scale = scale;
            SetPosition();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Stored so that OnDrag can skip events in which the pointer x did not change.
            _lastDragPosition = eventData.position.x;

            _isPlayedBkp = _player.IsPlayedAndNotPaused;

            if (_isPlayedBkp)
            {
                _player.Pause();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            float newDragPosition = eventData.position.x;
            if (Mathf.Approximately(_lastDragPosition, newDragPosition))
            {
                return;
            }

            Vector2 newPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ParentTransform, eventData.position,
                eventData.pressEventCamera, out newPosition);
            // Adding width times pivot.x turns a pivot-relative x into an offset from the left
            // edge, and dividing by the scale gives seconds into the window.
            var parentPointer = (newPosition.x + ParentTransform.rect.width * ParentTransform.pivot.x) / _scale;

            var startTime = (Presentation.Current.PresentationLength - ParentTransform.rect.width / _scale) *
                            _horizontalScrollValue;

            // The clamp keeps seeking within 0 to the presentation length when the pointer goes
            // past either end.
            _player.CurrentTime = Mathf.Clamp(startTime + parentPointer, 0,
                Presentation.Current.PresentationLength);
            _lastDragPosition = newDragPosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Resumes only if the player was running at OnBeginDrag, so a paused player stays
            // paused after seeking.
            if (_isPlayedBkp)
            {
                _player.Play();
            }
        }
    }
}
