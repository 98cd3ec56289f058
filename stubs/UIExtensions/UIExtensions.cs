// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions; not rebuilt): AccordionElement (a Toggle that collapses through its
// LayoutElement and, as this project's local change has it, raises AccorditionOpenEvent when it opens), ReorderableList (its settings
// and drop event; the drag machinery is not included) and UILineRenderer (points and thickness; nothing is drawn).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(LayoutElement))]
    public class AccordionElement : Toggle
    {
        [SerializeField]
        private float m_MinHeight = 18f;

        public UnityEvent AccorditionOpenEvent = new UnityEvent();

        private LayoutElement m_LayoutElement;

        protected AccordionElement()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            toggleTransition = ToggleTransition.None;
            m_LayoutElement = GetComponent<LayoutElement>();
            onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(bool state)
        {
            if (m_LayoutElement != null)
            {
                m_LayoutElement.preferredHeight = state ? -1f : m_MinHeight;
            }
            if (state && AccorditionOpenEvent != null)
            {
                AccorditionOpenEvent.Invoke();
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ReorderableList : MonoBehaviour
    {
        [Serializable]
        public struct ReorderableListEventStruct
        {
            public GameObject DroppedObject;
            public int FromIndex;
            public bool IsAClone;
            public GameObject SourceObject;
            public int ToIndex;
        }

        [Serializable]
        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct>
        {
        }

        public bool IsDraggable = true;
        public bool IsDropable = true;

        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();
    }

    /// <summary>
    /// With no mesh override here, Graphic's default quad filling the RectTransform is what
    /// renders, where UI Extensions builds line segments from Points and LineThickness.
    /// </summary>
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField]
        private Vector2[] m_points;

        [SerializeField]
        private float lineThickness = 2f;

        public Vector2[] Points
        {
            get { return m_points; }
            set
            {
                if (m_points == value)
                {
                    return;
                }
                m_points = value;
                SetAllDirty();
            }
        }

        public float LineThickness
        {
            get { return lineThickness; }
            set
            {
                lineThickness = value;
                SetAllDirty();
            }
        }
    }
}
