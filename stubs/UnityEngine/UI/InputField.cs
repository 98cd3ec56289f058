// Stand-in for Unity's UnityEngine.UI.InputField (uGUI; not rebuilt): text with onValueChanged/onEndEdit, caret and
// selection, focus through selection (activated on the next LateUpdate), and plain typing from queued key events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        protected enum EditState
        {
            Continue,
            Finish
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected Text m_TextComponent;

        [SerializeField]
        protected Graphic m_Placeholder;

        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private LineType m_LineType = LineType.SingleLine;

        [SerializeField]
        private int m_CharacterLimit;

        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;

        private bool m_AllowInput;
        private bool m_ShouldActivateNextUpdate;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;

        protected InputField()
        {
        }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        public bool multiLine
        {
            get { return m_LineType != LineType.SingleLine; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value)
                {
                    return;
                }
                if (value == null)
                {
                    value = string.Empty;
                }
                value = value.Replace("\0", string.Empty);
                if (m_LineType == LineType.SingleLine)
                {
                    value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
                }
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
                if (m_CaretPosition > m_Text.Length)
                {
                    m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
                }
                else if (m_CaretSelectPosition > m_Text.Length)
                {
                    m_CaretSelectPosition = m_Text.Length;
                }
                SendOnValueChangedAndUpdateLabel();
            }
        }

        protected int caretPositionInternal
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        protected int caretSelectPositionInternal
        {
            get { return m_CaretSelectPosition; }
            set { m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        private bool hasTextSelection
        {
            get { return m_CaretPosition != m_CaretSelectPosition; }
        }

        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        public int selectionAnchorPosition
        {
            get { return m_CaretPosition; }
            set { caretPositionInternal = value; }
        }

        public int selectionFocusPosition
        {
            get { return m_CaretSelectPosition; }
            set { caretSelectPositionInternal = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null)
            {
                m_Text = string.Empty;
            }
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_ShouldActivateNextUpdate = false;
            DeactivateInputField();
            base.OnDisable();
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                if (!isFocused)
                {
                    ActivateInputFieldInternal();
                }
                m_ShouldActivateNextUpdate = false;
            }
        }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable())
            {
                return;
            }
            m_ShouldActivateNextUpdate = true;
        }

        private void ActivateInputFieldInternal()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
            OnFocus();
            UpdateLabel();
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (m_TextComponent != null && IsInteractable())
            {
                if (m_WasCanceled)
                {
                    text = m_OriginalText;
                }
                m_CaretPosition = m_CaretSelectPosition = 0;
                SendOnSubmit();
            }
        }

        protected void OnFocus()
        {
            SelectAll();
        }

        protected void SelectAll()
        {
            caretPositionInternal = text.Length;
            caretSelectPositionInternal = 0;
        }

        public void MoveTextEnd(bool shift)
        {
            int position = text.Length;
            if (shift)
            {
                caretSelectPositionInternal = position;
            }
            else
            {
                caretPositionInternal = position;
                caretSelectPositionInternal = caretPositionInternal;
            }
            UpdateLabel();
        }

        public void MoveTextStart(bool shift)
        {
            if (shift)
            {
                caretSelectPositionInternal = 0;
            }
            else
            {
                caretPositionInternal = 0;
                caretSelectPositionInternal = caretPositionInternal;
            }
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        /// <summary>
        /// In Unity a left press also puts the caret at the clicked character. Here the field is
        /// only selected, and the caret stays where it was.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            base.OnPointerDown(eventData);
            UpdateLabel();
            eventData.Use();
        }

        /// <summary>
        /// The three drag handlers are empty in this stub. In Unity, dragging the pointer across
        /// the text extends the selection.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused)
            {
                return;
            }
            bool consumedEvent = false;
            var e = new Event();
            while (Event.PopEvent(e))
            {
                if (e.rawType == EventType.KeyDown)
                {
                    consumedEvent = true;
                    if (KeyPressed(e) == EditState.Finish)
                    {
                        DeactivateInputField();
                        break;
                    }
                }
                if ((e.type == EventType.ValidateCommand || e.type == EventType.ExecuteCommand) && e.commandName == "SelectAll")
                {
                    SelectAll();
                    consumedEvent = true;
                }
            }
            if (consumedEvent)
            {
                UpdateLabel();
            }
            eventData.Use();
        }

        /// <summary>
        /// Only Ctrl or Cmd with A is handled as a shortcut here. Unity also copies, cuts and
        /// pastes with C, X and V, moves by whole words with Ctrl and the arrow keys, and moves
        /// between lines with Up and Down.
        /// </summary>
        protected EditState KeyPressed(Event evt)
        {
            EventModifiers modifiers = evt.modifiers;
            bool ctrl = (modifiers & (EventModifiers.Control | EventModifiers.Command)) != 0;
            bool shift = (modifiers & EventModifiers.Shift) != 0;
            switch (evt.keyCode)
            {
                case KeyCode.Backspace:
                    Backspace();
                    return EditState.Continue;
                case KeyCode.Delete:
                    ForwardSpace();
                    return EditState.Continue;
                case KeyCode.Home:
                    MoveTextStart(shift);
                    return EditState.Continue;
                case KeyCode.End:
                    MoveTextEnd(shift);
                    return EditState.Continue;
                case KeyCode.LeftArrow:
                    MoveCaret(-1, shift);
                    return EditState.Continue;
                case KeyCode.RightArrow:
                    MoveCaret(1, shift);
                    return EditState.Continue;
                case KeyCode.A:
                    if (ctrl)
                    {
                        SelectAll();
                        return EditState.Continue;
                    }
                    break;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    if (lineType != LineType.MultiLineNewline)
                    {
                        return EditState.Finish;
                    }
                    break;
                case KeyCode.Escape:
                    m_WasCanceled = true;
                    return EditState.Finish;
            }
            char c = evt.character;
            if (!multiLine && (c == '\t' || c == '\r' || c == '\n'))
            {
                return EditState.Continue;
            }
            if (c == '\r' || c == (char)3)
            {
                c = '\n';
            }
            if (ctrl && c != '\n')
            {
                return EditState.Continue;
            }
            if (IsValidChar(c))
            {
                Append(c);
            }
            return EditState.Continue;
        }

        /// <summary>
        /// Unity accepts a character other than tab or newline only when the label's font has it.
        /// Here any character from space upward passes, except 127.
        /// </summary>
        private bool IsValidChar(char c)
        {
            if (c == 127)
            {
                return false;
            }
            return c == '\t' || c == '\n' || c >= ' ';
        }

        private void MoveCaret(int step, bool shift)
        {
            if (hasTextSelection && !shift)
            {
                int edge = step < 0 ? Math.Min(m_CaretPosition, m_CaretSelectPosition) : Math.Max(m_CaretPosition, m_CaretSelectPosition);
                caretPositionInternal = caretSelectPositionInternal = edge;
                return;
            }
            caretSelectPositionInternal = m_CaretSelectPosition + step;
            if (!shift)
            {
                caretPositionInternal = m_CaretSelectPosition;
            }
        }

        private void Delete()
        {
            if (m_CaretPosition == m_CaretSelectPosition)
            {
                return;
            }
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            m_Text = m_Text.Substring(0, start) + m_Text.Substring(end);
            m_CaretPosition = m_CaretSelectPosition = start;
        }

        private void ForwardSpace()
        {
            if (hasTextSelection)
            {
                Delete();
                SendOnValueChanged();
            }
            else if (m_CaretPosition < m_Text.Length)
            {
                m_Text = m_Text.Remove(m_CaretPosition, 1);
                SendOnValueChanged();
            }
        }

        private void Backspace()
        {
            if (hasTextSelection)
            {
                Delete();
                SendOnValueChanged();
            }
            else if (m_CaretPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_CaretSelectPosition = m_CaretPosition - 1;
                SendOnValueChanged();
            }
        }

        private void Insert(char c)
        {
            Delete();
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
            {
                return;
            }
            m_Text = m_Text.Insert(m_CaretPosition, c.ToString());
            m_CaretPosition = m_CaretSelectPosition = m_CaretPosition + 1;
            SendOnValueChanged();
        }

        protected virtual void Append(string input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (c >= ' ' || c == '\t' || c == '\r' || c == '\n')
                {
                    Append(c);
                }
            }
        }

        protected virtual void Append(char input)
        {
            if (input != 0)
            {
                Insert(input);
            }
        }

        private void SendOnValueChanged()
        {
            if (onValueChanged != null)
            {
                onValueChanged.Invoke(text);
            }
        }

        protected void SendOnSubmit()
        {
            m_OnEndEdit.Invoke(m_Text);
        }

        protected void SendOnValueChangedAndUpdateLabel()
        {
            SendOnValueChanged();
            UpdateLabel();
        }

        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        /// <summary>
        /// Only the label's text is set here, and the placeholder is never shown or hidden. Unity's
        /// UpdateLabel enables the placeholder only when the text is empty.
        /// </summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
