// Stand-in for Unity's UnityEngine.EventSystems event data (AbstractEventData, BaseEventData, PointerEventData, RaycastResult): plain data.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        /// <summary>
        /// The body is empty and no used flag exists, so calling Use has no effect. Unity's Use
        /// marks the event as used.
        /// </summary>
        public virtual void Use()
        {
        }
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The eventSystem argument is ignored and not stored. Unity keeps it for the event's
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        /// <summary>
        /// No setter exists and nothing assigns a value, so this always reads null. Unity's
        /// pointerPress can be set and holds the pressed object.
        /// </summary>
        public GameObject pointerPress { get; }

        public Camera pressEventCamera
        {
            get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; }
        }
    }

    public struct RaycastResult
    {
        public BaseRaycaster module;
        public float index;
        public int depth;

        public GameObject gameObject { get; set; }

        public override string ToString()
        {
            return "Name: " + (gameObject != null ? gameObject.name : "") + "\ndepth: " + depth + "\nindex: " + index;
        }
    }
}
