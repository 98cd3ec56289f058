// Stand-in for the uCPf colour picker (uCPf.ColorPicker, HSV; not rebuilt): the picked colour kept as HSV, OnChange raised when the
// colour is picked (set through color); the picker's own UI is not built.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace uCPf
{
    [Serializable]
    public struct HSV
    {
        public float h;
        public float s;
        public float v;
        public float a;

        public HSV(float h, float s, float v, float a = 1f)
        {
            this.h = h;
            this.s = s;
            this.v = v;
            this.a = a;
        }

        public static implicit operator HSV(Color color)
        {
            float max = Math.Max(color.r, Math.Max(color.g, color.b));
            float min = Math.Min(color.r, Math.Min(color.g, color.b));
            float delta = max - min;
            float h = 0f;
            if (delta > 0f)
            {
                if (max == color.r)
                {
                    h = (color.g - color.b) / delta;
                }
                else if (max == color.g)
                {
                    h = 2f + (color.b - color.r) / delta;
                }
                else
                {
                    h = 4f + (color.r - color.g) / delta;
                }
                h /= 6f;
                if (h < 0f)
                {
                    h += 1f;
                }
            }
            return new HSV(h, max > 0f ? delta / max : 0f, max, color.a);
        }

        public static implicit operator Color(HSV hsv)
        {
            float h = (hsv.h - (float)Math.Floor(hsv.h)) * 6f;
            int sector = (int)h % 6;
            float f = h - (int)h;
            float p = hsv.v * (1f - hsv.s);
            float q = hsv.v * (1f - hsv.s * f);
            float t = hsv.v * (1f - hsv.s * (1f - f));
            switch (sector)
            {
                case 0: return new Color(hsv.v, t, p, hsv.a);
                case 1: return new Color(q, hsv.v, p, hsv.a);
                case 2: return new Color(p, hsv.v, t, hsv.a);
                case 3: return new Color(p, q, hsv.v, hsv.a);
                case 4: return new Color(t, p, hsv.v, hsv.a);
                default: return new Color(hsv.v, p, q, hsv.a);
            }
        }
    }

    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    public class ColorPicker : MonoBehaviour
    {
        [SerializeField]
        private HSV m_Hsv = new HSV(0f, 0f, 1f, 1f);

        public ColorChangedEvent OnChange = new ColorChangedEvent();

        public HSV hsv
        {
            get { return m_Hsv; }
            set { m_Hsv = value; }
        }

        public Color color
        {
            get { return m_Hsv; }
            set
            {
                m_Hsv = value;
                UpdateUI();
                OnChange.Invoke(value);
            }
        }

        /// <summary>
        /// Empty in this stub, which builds no picker UI to refresh.
        /// </summary>
        public void UpdateUI()
        {
        }
    }
}
