/*
 * Converts between a duration in seconds and the text in a Unity InputField. OnValueChanged
 * filters each keystroke down to digits and colons and limits how many colons can be typed.
 * OnEndEdit then checks the finished text as two or three colon-separated fields, pads single
 * digits and zeroes any minute or second field of 60 or more. It then either writes the normalized
 * text or restores the last accepted value. _currentValue is the shared state: the CurrentTime
 * setter fills it, OnEndEdit replaces or restores it, and GetCurrentTimeValue parses it into
 * seconds for OnChangeValueAction.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.ColorPicker
{
    public class SlideTimeInputController : MonoBehaviour
    {
        [SerializeField]
        [FormerlySerializedAs("fitter")]
        private ContentSizeFitter _fitter;

        [SerializeField]
        [FormerlySerializedAs("inputField")]
        private InputField _inputField;

        /// <summary>
        /// Upper bound on separator characters while typing; OnValueChanged deletes the character
        /// just typed once the running count goes past it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("maxSymbolsCount")]
        private int _maxSymbolsCount = 2;

        /// <summary>
        /// Receives the duration in seconds after every finished edit, including edits that were
        /// rejected and restored.
        /// </summary>
        public UnityAction<float> OnChangeValueAction;
        /// <summary>
        /// _symbol is copied into _currentSymbol only by the CurrentTime setter; until then
        /// _currentSymbol is null, so no character matches it in the checks below.
        /// </summary>
        [Header("Input Settings"), SerializeField]
        private string _symbol = ":";
        private int _currentIndex;
        private string _currentSymbol;
        /// <summary>
        /// Last accepted text: restored whenever input is rejected, and the only source
        /// GetCurrentTimeValue reads.
        /// </summary>
        private string _currentValue;

        private Regex _regexForInput;
        private Regex _regexForTrim;

        /// <summary>
        /// Write-only: setting it replaces both the shown text and the last accepted value.
        /// </summary>
        public float CurrentTime
        {
            set { SetCurrentValue(value); }
        }

        private void Awake()
        {
            // Matches every run of characters other than digits and colons, so replacing with
            // empty leaves only those.
            _regexForInput = new Regex("[^0-9:]+");
            // Matches colons at the start of the string.
            _regexForTrim = new Regex("^[:]+");
        }

        /// <summary>
        /// Runs when editing ends. It re-enables the fitter and strips colons from both ends of a
        /// working copy. It then normalizes two-field (mm:ss) or three-field (hh:mm:ss) input and,
        /// unless it returned early, reports the result once at the end.
        /// </summary>
        [UsedImplicitly]
        public void OnEndEdit()
        {
            _fitter.enabled = true;
            var value = _inputField.text;
            value = value.Trim(':');
            value = _regexForTrim.Replace(value, string.Empty);
            bool cancel = false;
            // Length is measured on the raw text, so anything shorter than three characters (for
            // example "5:") is reverted to _currentValue.
            if (_inputField.text.Length < 3)
            {
                _inputField.text = _currentValue;
                cancel = true;
            }
            else
            {
                var parts = value.Split(':');
                var newTime = string.Empty;
                int seconds, minutes;

                // Rejects a single field, more than three fields, or raw text that starts or ends
                // with the separator; the first and last characters are checked on the untrimmed
                // text.
                if (parts.Length == 1 || parts.Length > 3 || _inputField.text[0].ToString() == _currentSymbol ||
                    _inputField.text[_inputField.text.Length - 1].ToString() == _currentSymbol)
                {
                    // Execution does not return here; it still reaches the final invoke after this
                    // restore has already invoked once.
                    ReturnToLastPositiveValue();
                    cancel = true;
                }

                if (!cancel)
                {
                    switch (parts.Length)
                    {
                        case 2:
                            // Minutes field: "5" becomes "05"; any other length, such as "123" in
                            // "123:45", restores the last value.
                            switch (parts[0].Length)
                            {
                                case 1:
                                    parts[0] = "0" + parts[0];
                                    newTime = newTime + parts[0] + _currentSymbol;
                                    minutes = int.Parse(parts[0]);
                                    break;
                                case 2:
                                    var typedMinutes = int.Parse(parts[0]);
                                    // Values of 60 or more are zeroed rather than carried, so
                                    // "75:10" becomes "00:10".
                                    if (typedMinutes >= 60)
                                    {
                                        parts[0] = "00";
                                    }

                                    newTime = newTime + parts[0] + _currentSymbol;
                                    minutes = int.Parse(parts[0]);
                                    break;
                                default:
                                    ReturnToLastPositiveValue();
                                    return;
                            }

                            // Seconds field, handled the same way: "5:7" becomes "05:07" and
                            // "5:75" becomes "05:00".
                            switch (parts[1].Length)
                            {
                                case 1:
                                    parts[1] = "0" + parts[1];
                                    newTime += parts[1];
                                    seconds = int.Parse(parts[1]);
                                    break;
                                case 2:
                                    var typedSeconds = int.Parse(parts[1]);

                                    if (typedSeconds >= 60)
                                    {
                                        parts[1] = "00";
                                    }

                                    newTime += parts[1];
                                    seconds = int.Parse(parts[1]);
                                    break;
                                default:
                                    ReturnToLastPositiveValue();
                                    return;
                            }

                            // A zero duration is refused, so "0:0" restores the previous value.
                            if (minutes == 0 && seconds == 0)
                            {
                                ReturnToLastPositiveValue();
                                return;
                            }

                            // The padded text becomes both the shown text and the new last
                            // accepted value.
                            _inputField.text = newTime;
                            _currentValue = newTime;
                            break;
                        case 3:
                            int hours;
                            // Hours are padded to two digits but never capped; a three-digit hour
                            // field restores the last value.
                            switch (parts[0].Length)
                            {
                                case 1:
                                    parts[0] = "0" + parts[0];
                                    newTime = newTime + parts[0] + _currentSymbol;
                                    hours = int.Parse(parts[0]);
                                    break;
                                case 2:
                                    newTime = newTime + parts[0] + _currentSymbol;
                                    hours = int.Parse(parts[0]);
                                    break;
                                default:
                                    ReturnToLastPositiveValue();
                                    return;
                            }

                            // An empty middle field, as in "12::30", has length zero and falls to
                            // the default restore.
                            switch (parts[1].Length)
                            {
                                case 1:
                                    parts[1] = "0" + parts[1];
                                    newTime = newTime + parts[1] + _currentSymbol;
                                    minutes = int.Parse(parts[1]);
                                    break;
                                case 2:
                                    var typedMinutes = int.Parse(parts[1]);
                                    if (typedMinutes >= 60)
                                    {
                                        parts[1] = "00";
                                    }

                                    newTime = newTime + parts[1] + _currentSymbol;
                                    minutes = int.Parse(parts[1]);
                                    break;
                                default:
                                    ReturnToLastPositiveValue();
                                    return;
                            }

                            switch (parts[2].Length)
                            {
                                case 1:
                                    parts[2] = "0" + parts[2];
                                    newTime += parts[2];
                                    seconds = int.Parse(parts[2]);
                                    break;
                                case 2:
                                    var typedSeconds = int.Parse(parts[2]);

                                    if (typedSeconds >= 60)
                                    {
                                        parts[2] = "00";
                                    }

                                    newTime += parts[2];
                                    seconds = int.Parse(parts[2]);
                                    break;
                                default:
                                    ReturnToLastPositiveValue();
                                    return;
                            }

                            if (hours == 0 && minutes == 0 && seconds == 0)
                            {
                                ReturnToLastPositiveValue();
                                return;
                            }

                            _inputField.text = newTime;
                            _currentValue = newTime;
                            break;
                    }
                }
            }

            // Reports _currentValue in seconds; on the short-input path this is the restored
            // value.
            OnChangeValueAction?.Invoke(GetCurrentTimeValue());
        }

        /// <summary>
        /// Puts back the last accepted text and reports its duration, so listeners stay in step
        /// with the field.
        /// </summary>
        private void ReturnToLastPositiveValue()
        {
            _inputField.text = _currentValue;

            OnChangeValueAction?.Invoke(GetCurrentTimeValue());
        }

        /// <summary>
        /// Runs on every text change while typing.
        /// </summary>
        [UsedImplicitly]
        public void OnValueChanged()
        {
            // Skips any call made before Awake has built the regexes.
            if (_regexForInput == null)
            {
                return;
            }

            _inputField.textComponent.SetAllDirty();
            _inputField.text = _regexForInput.Replace(_inputField.text, string.Empty);
            // Caret minus one is the index of the character just typed.
            _currentIndex = _inputField.caretPosition;
            _currentIndex--;

            if (_inputField.text.Length > 0 && _inputField.caretPosition != 0)
            {
                var symbolCount = 0;

                for (var i = 0; i < _inputField.text.Length; i++)
                {
                    if (_inputField.text[i].ToString() == _currentSymbol)
                    {
                        symbolCount++;
                        // Example with a limit of 2: typing ":" at the end of "1:2:3" gives
                        // "1:2:3:". The caret is 6, so index 5, the third colon, is removed.
                        if (symbolCount > _maxSymbolsCount)
                        {
                            _inputField.text = _inputField.text.Remove(_currentIndex, 1);
                        }
                    }
                }
            }

            // The fitter is turned off while the field is empty; OnEndEdit turns it back on.
            _fitter.enabled = _inputField.text != string.Empty;
        }

        /// <summary>
        /// Values under 3600 seconds drop the first two characters of the TimeUtils text, so
        /// durations under an hour get a shorter string.
        /// </summary>
        private string GetConvertedValue(float value)
        {
            return value < 3600f
                ? TimeUtils.UnixTimeStampToDateTimeString((long)value).Remove(0, 2)
                : TimeUtils.UnixTimeStampToDateTimeString((long)value);
        }

        /// <summary>
        /// Also copies _symbol into _currentSymbol, which arms the separator checks in both edit
        /// handlers.
        /// </summary>
        private void SetCurrentValue(float value)
        {
            _currentValue = GetConvertedValue(value);
            _inputField.text = _currentValue;
            _currentSymbol = _symbol;
        }

        /// <summary>
        /// Splits _currentValue on colons and reads the fields from the right as seconds, minutes
        /// and hours. For example, "01:02:03" gives 3723 and "05:30" gives 330.
        /// </summary>
        private float GetCurrentTimeValue()
        {
            var convertedTime = 0f;

            try
            {
                var delimitedParts = new int[3];
                var tempSubstrs = _currentValue.Split(':');
                var i = 0;

                // Reversing puts seconds at index 0, so two-field text leaves hours at the default
                // 0.
                tempSubstrs.Reverse().ToList().ForEach(x =>
                {
                    delimitedParts[i++] = int.Parse(x);
                });

                var timeComponents = new TimeSpan(delimitedParts[2], delimitedParts[1], delimitedParts[0]);

                convertedTime = (float)timeComponents.TotalSeconds;
            }
            catch (FormatException)
            {
                // On a parse failure the error is logged and 0 is returned.
                Debug.LogError($"SlideTimeInputController:GetCurrentTimeValue() Bad Format: {_currentValue}");
            }
            catch (OverflowException)
            {
                Debug.LogError($"SlideTimeInputController:GetCurrentTimeValue() Overflow: {_currentValue}");
            }

            return convertedTime;
        }
    }
}
