// Stand-in for Unity's UnityEngine.EventSystems event data (AbstractEventData, BaseEventData, PointerEventData, RaycastResult): plain data.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        public virtual void Use()
        {
        }
    }

    public class BaseEventData : AbstractEventData
    {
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

        private GameObject m_PointerPress;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            position = Vector2.zero;
            delta = Vector2.zero;
            pressPosition = Vector2.zero;
            clickCount = 0;
            scrollDelta = Vector2.zero;
            button = InputButton.Left;
        }

        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }

        public GameObject pointerPress
        {
            get { return m_PointerPress; }
            set { m_PointerPress = value; }
        }

        public Camera pressEventCamera
        {
            get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; }
        }
    }

    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public BaseRaycaster module;
        public float index;
        public int depth;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public override string ToString()
        {
            return "Name: " + (gameObject != null ? gameObject.name : "") + "\ndepth: " + depth + "\nindex: " + index;
        }
    }
}
