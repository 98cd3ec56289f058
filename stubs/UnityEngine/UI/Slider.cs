// Stand-in for Unity's UnityEngine.UI.Slider and Scrollbar (uGUI; not rebuilt): a slider's clamped value raising onValueChanged on
// change; a scrollbar's value and size (nothing moves a scrollbar here).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        protected float m_Value;

        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        protected Slider()
        {
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { SetLimit(ref m_MinValue, value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { SetLimit(ref m_MaxValue, value); }
        }

        // A changed limit clamps the value again.
        private void SetLimit(ref float limit, float value)
        {
            if (limit != value)
            {
                limit = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        protected virtual void Set(float input)
        {
            // Unity's Slider also rounds to whole numbers when wholeNumbers is on; this stub has
            // no such setting.
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            m_OnValueChanged.Invoke(newValue);
        }

        /// <summary>
        /// Dragging changes nothing here; Unity's Slider moves its value to the pointer.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
        }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler
    {
        [SerializeField]
        private float m_Value;

        [SerializeField]
        private float m_Size = 0.2f;

        protected Scrollbar()
        {
        }

        public float value
        {
            get { return m_Value; }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }
    }
}
