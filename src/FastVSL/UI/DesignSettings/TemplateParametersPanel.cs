/*
 * Binds the text color picker, the transition effect dropdown and the font dropdown to the design
 * settings stored in the current presentation's container. Start launches a coroutine that waits
 * for the end of a frame, fills the font dropdown from the font manager's list, waits another
 * frame and then initializes the controls from the stored settings. Initialization selects the
 * entries that match the saved animation and font names, replaces the dropdown listeners with this
 * panel's handlers and calls each handler once, so the stored names match what is shown. Every
 * handler reads the settings, changes one field and puts the object back into the container.
 */
using System;
using System.Collections;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

using FastVSL.Presentations;
using FastVSL.Core.Data;

namespace FastVSL.UI.DesignSettings
{
    #pragma warning disable 188
    public class TemplateParametersPanel : MonoBehaviour
    {
        [FormerlySerializedAs("dropdownEffects"), SerializeField]
        private UnityEngine.UI.Dropdown _dropdownEffects;

        [FormerlySerializedAs("dropdownFontFamily"), SerializeField]
        private UnityEngine.UI.Dropdown _dropdownFontFamily;

        [FormerlySerializedAs("textColor"), SerializeField]
        private ColorPickerButton _textColorController;

        private void Start()
        {
            StartCoroutine(InitListsWithDelay());
        }

        /// <summary>
        /// Called only from the coroutine after the lists are filled, because the indexes it
        /// chooses refer to dropdown options; data must not be null.
        /// </summary>
        private void Initialize([NotNull] DesignSettingsData data)
        {
            _textColorController.SelectedColor = data.TextColor;
            _textColorController.OnColorChangedCallback = ColorWasChanged;

            // The effects dropdown is handled only while it is active and enabled; otherwise the
            // saved animation name is left untouched.
            if (_dropdownEffects.IsActive())
            {
                // Case-insensitive linear search for the saved animation name; with no match the
                // index stays 0, so a name missing from the options selects the first entry.
                var effectsIdx = 0;
                for (var i = 0; i < _dropdownEffects.options.Count; i++)
                {
                    if (!_dropdownEffects.options[i].text.Equals(data.AnimationName,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    effectsIdx = i;
                    break;
                }
                _dropdownEffects.value = effectsIdx;
                _dropdownEffects.RefreshShownValue();
                // Listeners are cleared before adding, so a repeated initialization does not stack
                // handlers; the direct call afterwards writes the resolved option name back,
                // replacing an unmatched saved name with the shown one.
                _dropdownEffects.onValueChanged.RemoveAllListeners();
                _dropdownEffects.onValueChanged.AddListener(TransitionEffectWasChanged);
                TransitionEffectWasChanged(effectsIdx);
            }

            // GetFontIndex searches FontManager's list, so the index fits the dropdown only when
            // its options were built from that list in the same order.
            var idx = GetFontIndex(data.FontName);
            // An unknown saved font falls back to Arial; if Arial is also absent the first font is
            // used.
            if (idx == -1)
            {
                // FindIndex returns -1 for no match, so Math.Max turns a missing Arial into index
                // 0.
                idx = Math.Max(GetFontIndex("Arial"), 0);
            }
            _dropdownFontFamily.value = idx;
            _dropdownFontFamily.RefreshShownValue();
            // Same order as for the effects dropdown: listeners replaced, then the handler run
            // once to store the resolved font name.
            _dropdownFontFamily.onValueChanged.RemoveAllListeners();
            _dropdownFontFamily.onValueChanged.AddListener(FontWasChanged);
            FontWasChanged(idx);
        }

        /// <summary>
        /// Uses no instance state; it writes the picked color into the stored settings.
        /// </summary>
        private static void ColorWasChanged(Color color)
        {
            var container = Presentation.Current.Container;
            var designSettingsData = container.Get<DesignSettingsData>();
            designSettingsData.TextColor = color;
            Presentation.Current.Container.Put(designSettingsData);
        }

        /// <summary>
        /// Stores the option text, not the index, so the saved value is the effect's name.
        /// </summary>
        private void TransitionEffectWasChanged(int effectIndex)
        {
            var container = Presentation.Current.Container;
            var designSettingsData = container.Get<DesignSettingsData>();
            designSettingsData.AnimationName = _dropdownEffects.options[effectIndex].text;
            Presentation.Current.Container.Put(designSettingsData);
        }

        /// <summary>
        /// Stores the font's option text as the name, which GetFontIndex later matches against the
        /// font manager's list.
        /// </summary>
        private void FontWasChanged(int fontIndex)
        {
            var container = Presentation.Current.Container;
            var designSettingsData =container.Get<DesignSettingsData>();
            designSettingsData.FontName = _dropdownFontFamily.options[fontIndex].text;
            Presentation.Current.Container.Put(designSettingsData);
        }

        /// <summary>
        /// Fills the lists one frame in and reads the settings one frame later, so Initialize runs
        /// only after the dropdowns have their options.
        /// </summary>
        private IEnumerator InitListsWithDelay()
        {
            yield return new WaitForEndOfFrame();
            SetFontsList();
            SetEffectsList();
            yield return new WaitForEndOfFrame();

            var container = Presentation.Current.Container;
            var data = container.Get<DesignSettingsData>();
            Initialize(data);
        }

        /// <summary>
        /// Fills the font dropdown only when it exists and has no options, so options already
        /// present are kept; option order follows FontManager's list.
        /// </summary>
        private void SetFontsList()
        {
            if (_dropdownFontFamily != null && _dropdownFontFamily.options.Count == 0)
            {
                foreach (var font in FontManager.Singleton.ListOfFonts)
                {
                    _dropdownFontFamily.options.Add(new UnityEngine.UI.Dropdown.OptionData(font.name));
                }
                _dropdownFontFamily.RefreshShownValue();          
            }
        }

        private void SetEffectsList()
        {
            if (_dropdownEffects != null && _dropdownEffects.options.Count == 0)
            {
            }
        }

        /// <summary>
        /// Returns -1 when no font name matches; the comparison ignores case under the invariant
        /// culture, e.g. "arial" finds "Arial".
        /// </summary>
        private int GetFontIndex(string value)
        {
            return FontManager.Singleton.ListOfFonts.FindIndex(x => x.name.Equals(value, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
