using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace FastVSL
{
    public class SplitTextInputFieldMod : InputFieldFix
    {
        #region Unity members

        public bool IsAutoMark;

        #endregion
        /// <summary>
        /// Used to get symbol when change text.
        /// </summary>
        /// <param name="eventData"></param>
        public override void OnUpdateSelected(BaseEventData eventData)
        {
            /* Emulate unity bug #793120:
             * 'InputField.OnUpdateSelected' calls 'eventData.Use()'
             * immediately, which in turn calls 'UpdateLabel()'
             * if the current 'Event.current.type' is not 'EventType.Repaint'.
             * This results in call order like: UpdateLabel > Layout > Rebuild > UpdateLabel > Repaint
             * To fix glitching characters when pressing backspace, we skip 'UpdateLabel' call */

            if (!isFocused)
            {
                return;
            }

            var consumedEvent = false;
            var e = new Event();
            while (Event.PopEvent(e))
            {
                if (e.rawType == EventType.KeyDown)
                {
                    consumedEvent = true;
                    var modifiers = e.modifiers;

                    // On macOS the Command key stands in for Control.
                    var command = SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX ? (modifiers & EventModifiers.Command) != 0 : (modifiers & EventModifiers.Control) != 0;
                    var alt = (modifiers & EventModifiers.Alt) != 0;
                    var shift = (modifiers & EventModifiers.Shift) != 0;
                    var plain = command && !shift && !alt;

                    if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                    {
                        // Without auto-mark, only a plain Command/Control+Enter inserts the mark
                        // and stops processing the rest of the queued events.
                        if (plain && !IsAutoMark)
                        {
                            Append('¶');
                            break; //Use only next code
                        }
                    }

                    //issue #843
                    if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                    {
                        if (IsAutoMark)
                        {
                            Append('¶');
                        }
                    }

                    var result = KeyPressed(e);
                    if (result == EditState.Finish)
                    {
                        DeactivateInputField();
                        break; //Use only next code
                    }
                }

                switch (e.type)
                {
                    case EventType.ValidateCommand:
                    case EventType.ExecuteCommand:
                    {
                        switch (e.commandName)
                        {
                            case "SelectAll":
                                SelectAll();
                                consumedEvent = true;
                                break;
                        }

                        break;
                    }
                }
            }

            // The label is redrawn once after the whole queue is drained, not once per key.
            if (consumedEvent)
            {
                UpdateLabel();
            }

            eventData.Use();
        }

    }
}
