using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace FastVSL.EditingFrame
{
    /// <summary>
    /// A drag handle of the transform frame. While dragged it reports the pointer's offset from
    /// the handle in screen pixels, less the offset where the handle was grabbed.
    /// </summary>
    public class MovableMarker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class MoveEvent : UnityEvent<MovableMarker, Vector2> { }

        public MoveEvent onMove = new MoveEvent();
        public UnityEvent onBeginMove = new UnityEvent();
        public UnityEvent onEndMove = new UnityEvent();

        private Vector2 _grabOffset;

        private Vector2 ScreenPoint
        {
            get { return RectTransformUtility.WorldToScreenPoint(null, transform.position); }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _grabOffset = eventData.position - ScreenPoint;
            onBeginMove.Invoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            onMove.Invoke(this, eventData.position - _grabOffset - ScreenPoint);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onEndMove.Invoke();
        }
    }
}
