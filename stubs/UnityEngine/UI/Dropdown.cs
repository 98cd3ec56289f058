// Stand-in for Unity's UnityEngine.UI.Dropdown (uGUI; not rebuilt): options list and value raising onValueChanged; no caption is
// shown (no scene gives the dropdown one) and the pop-up list is not built (a stand-in has no renderer).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        protected Dropdown()
        {
        }

        public List<OptionData> options
        {
            get { return m_Options; }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++)
            {
                this.options.Add(new OptionData(options[i]));
            }
        }

        /// <summary>
        /// Here value keeps its old number after the options are cleared. Unity's ClearOptions also
        /// sets it back to 0.
        /// </summary>
        public void ClearOptions()
        {
            options.Clear();
        }
    }
}
