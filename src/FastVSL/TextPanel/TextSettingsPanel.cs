/*
 * Drives a text-formatting panel: it fills the font and size dropdowns from FontManager, shows a
 * selected text element's properties on its toggles and dropdowns, and turns user edits back into
 * undoable changes. Initialize must run, and SetTextPropertiesInTextPanel must have supplied
 * non-null data, before the public Select handlers act. Each handler builds three delegates and
 * passes them to Perform. One changes a live TextElementController and returns a closure that
 * restores the old value. One does the same on a slide's BackupData, and one clears that backup
 * field. Perform hands them to UndoController, either for every slide as a group or for the
 * selected element alone.
 */
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.UI;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.TextPanel
{
    public class TextSettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs on each field lets Unity load inspector values that were saved
        /// under the old lowercase names.
        /// </summary>
        [SerializeField, FormerlySerializedAs("boldStyle")]
        Toggle _boldStyle;

        [SerializeField, FormerlySerializedAs("colorController")]
        ColorPickerButton _colorController;

        [SerializeField, FormerlySerializedAs("fontsDropdown")]
        Dropdown _fontsDropdown;

        [SerializeField, FormerlySerializedAs("fontsSizeDropdown")]
        Dropdown _fontsSizeDropdown;

        [SerializeField, FormerlySerializedAs("italicStyle")]
        Toggle _italicStyle;

        [SerializeField, FormerlySerializedAs("leftAlignment")]
        Toggle _leftAlignment;

        [SerializeField, FormerlySerializedAs("middleAlignment")]
        Toggle _middleAlignment;

        [SerializeField, FormerlySerializedAs("markerListStyle")]
        public Toggle MarkerListStyle;

        [SerializeField, FormerlySerializedAs("numberListStyle")]
        public Toggle NumberListStyle;

        /// <summary>
        /// Receives the list marker choice from SelectNumberedTextStyle. Initialize points it at
        /// SlidesManager.Instance.ChangeListMarker, so list marker changes do not go through
        /// Perform.
        /// </summary>
        public UnityAction<ListMarkerType> OnSelectListMarker;

        [SerializeField, FormerlySerializedAs("rightAlignment")]
        Toggle _rightAlignment;

        /// <summary>
        /// Latest color reported by the color picker; it reaches the text only when the picker
        /// closes.
        /// </summary>
        private Color _selectedColor;

        /// <summary>
        /// Properties last passed to SetTextPropertiesInTextPanel; while null, the public Select
        /// handlers and Perform return without acting.
        /// </summary>
        private TextElementData _textData;

        /// <summary>
        /// Set only by Initialize; until then the same handlers return without acting.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Fills both dropdowns and binds the list marker callback. A second call leaves the
        /// dropdowns unchanged, because each fill method returns once options exist.
        /// </summary>
        internal void Initialize()
        {
            this.SetFontsList();
            this.SetFontSizeList();
            this.OnSelectListMarker = SlidesManager.Instance.ChangeListMarker;
            this._isInitialized = true;
        }

        private void SetFontsList()
        {
            // Returns early when options already exist, so repeated calls never duplicate entries,
            // or when there is no FontManager.
            if ((this._fontsDropdown.options.Count != 0) || (FontManager.Singleton == null))
            {
                return;
            }

            foreach (var variable in FontManager.Singleton.ListOfFonts)
            {
                // Options are added in ListOfFonts order, so a dropdown index equals the
                // ListOfFonts index returned by GetFontIndex, even though the shown label is
                // fontNames[0] rather than name.
                this._fontsDropdown.options.Add(new Dropdown.OptionData(variable.fontNames[0]));
            }

            int index = TextSettingsPanel.GetFontIndex("Arial");
            if (index == -1)
            {
                index = TextSettingsPanel.GetFontIndex("Arial");
            }

            this._fontsDropdown.value = index;
            this._fontsDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Case-insensitive search on each font's name that yields -1 when nothing matches.
        /// </summary>
        private static int GetFontIndex(string value)
        {
            return FontManager.Singleton.ListOfFonts.FindIndex(x => x.name.Equals(value, StringComparison.OrdinalIgnoreCase));
        }

        private void SetFontSizeList()
        {
            if ((this._fontsSizeDropdown.options.Count != 0) || (FontManager.Singleton == null))
            {
                return;
            }

            foreach (var variable in FontManager.Singleton.FontSize)
            {
                // Labels take the form size plus "px", so 24 becomes "24px"; SelectFontSize and
                // SetTextPropertiesInTextPanel parse and match exactly this format.
                this._fontsSizeDropdown.options.Add(new Dropdown.OptionData(variable + "px"));
            }

            this._fontsSizeDropdown.value = 17;
            this._fontsSizeDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Shows one element's properties on the controls and wires the color picker callbacks.
        /// Passing null only clears _textData, so the controls keep showing their previous values
        /// while the handlers ignore input.
        /// </summary>
        internal void SetTextPropertiesInTextPanel(TextElementData properties)
        {
            this._textData = properties;
            if (properties == null)
            {
                return;
            }

            // Labels are compared to FontName, ignoring case, after any " (UnityEngine.Font)"
            // suffix is removed.
            this._fontsDropdown.value = this._fontsDropdown.options.FindIndex(option => option.text.Replace(" (UnityEngine.Font)", string.Empty).Equals(properties.FontName, StringComparison.OrdinalIgnoreCase));
            this._fontsDropdown.RefreshShownValue();

            // Matching is on exact text: a FontSize of 24 selects the option labelled "24px".
            this._fontsSizeDropdown.value = this._fontsSizeDropdown.options.FindIndex(option => option.text.Equals(properties.FontSize + "px"));
            this._fontsSizeDropdown.RefreshShownValue();

            // For example, BoldAndItalic turns both toggles on, and Normal turns both off.
            this._boldStyle.isOn = properties.Style == FontStyle.Bold || properties.Style == FontStyle.BoldAndItalic;
            this._italicStyle.isOn = properties.Style == FontStyle.Italic || properties.Style == FontStyle.BoldAndItalic;

            // Only the three upper anchors are reflected; any other anchor, such as MiddleCenter,
            // leaves all three alignment toggles off.
            this._leftAlignment.isOn = properties.Alignment == TextAnchor.UpperLeft;
            this._middleAlignment.isOn = properties.Alignment == TextAnchor.UpperCenter;
            this._rightAlignment.isOn = properties.Alignment == TextAnchor.UpperRight;

            this.MarkerListStyle.isOn = properties.MarkerType == ListMarkerType.Point;
            this.NumberListStyle.isOn = properties.MarkerType == ListMarkerType.Number;

            // The picker reports through three callbacks. Opening it blocks the selected element,
            // each color change only records the color, and closing it applies that color through
            // Perform, so intermediate colors never reach the undo history.
            this._colorController.SelectedColor = properties.FontColor;
            this._colorController.OnOpenColorPicker = SelectTextColor;
            this._colorController.OnColorChangedCallback = this.UpdateTextColor;

            this._colorController.OnExitCallback = this.OnExitFromColorPicker;
        }

        /// <summary>
        /// Sends a change to the undo manager. With BulkAction set, each slide in OrderedData gets
        /// its own BulkTextAction between BeginGroup and FinishGroup. Otherwise only a selected
        /// TextElementController gets a TextElementAction, and any other selection makes the call
        /// do nothing. The function argument must return a closure that restores what it changed.
        /// </summary>
        private void Perform([NotNull]Func<TextElementController, System.Action> function, Func<SlideData, System.Action> backupFunction, Action<SlideData> resetAction)
        {
            if ((this._isInitialized == false) || (this._textData == null))
            {
                return;
            }

            var manager = UndoController.Singleton;
            if (SlidesManager.Instance.BulkAction == true)
            {
                manager.BeginGroup();
                foreach (var data in SlidesManager.Instance.Collection.OrderedData)
                {
                    manager.Execute(new BulkTextAction(data.Id, function, backupFunction, resetAction));
                }

                manager.FinishGroup();
            }
            else if (SlidesManager.Instance.SelectedObject is TextElementController)
            {
                manager.Execute(new TextElementAction((TextElementController)SlidesManager.Instance.SelectedObject, function));
            }
        }

        [UsedImplicitly]
        public void SelectFont()
        {
            if ((this._isInitialized == false) || (this._textData == null))
            {
                return;
            }

            // The font suffix is stripped from the label so the stored name has the same form that
            // SetTextPropertiesInTextPanel compares against.
            string valueText = this._fontsDropdown.options[this._fontsDropdown.value].text.Replace(" (UnityEngine.Font)", string.Empty);
            // Each closure reads the previous value before changing it, so the Action it returns
            // puts that value back; the other handlers follow the same pattern.
            this.Perform((textElement) =>
            {
                var oldName = ((TextElementData)textElement.Data).FontName;
                textElement.ChangeFont(valueText);
                return () => textElement.ChangeFont(oldName);
            }, data =>
            {
                var oldFontName = data.BackupData.FontName;
                data.BackupData.FontName = valueText;
                return () => data.BackupData.FontName = oldFontName;
            }, data => data.BackupData.FontName = null);
        }

        [UsedImplicitly]
        public void SelectFontSize()
        {
            if ((this._isInitialized == false) || (this._textData == null))
            {
                return;
            }

            // For example, the label "18px" becomes 18. A label not in that form would make
            // Convert.ToInt32 throw.
            int fontSize = Convert.ToInt32(this._fontsSizeDropdown.options[this._fontsSizeDropdown.value].text.Replace("px", string.Empty));
            this.Perform(textElement =>
            {
                var oldSize = ((TextElementData)textElement.Data).FontSize;
                textElement.ChangeFontSize(fontSize);
                return () => textElement.ChangeFontSize(oldSize);
            }, data =>
            {
                var oldValue = data.BackupData.FontSize;
                data.BackupData.FontSize = fontSize;
                return () => data.BackupData.FontSize = oldValue;
            }, data => data.BackupData.FontSize = null);
        }

        /// <summary>
        /// Bound as the picker's open callback; it blocks the selected element while the picker is
        /// open. The selected object must be a BaseSlideElementController for the cast to succeed.
        /// </summary>
        private static void SelectTextColor()
        {
            ((BaseSlideElementController)SlidesManager.Instance.SelectedObject).IsBlocked = true;
        }

        private void UpdateTextColor(Color color)
        {
            this._selectedColor = color;
        }

        /// <summary>
        /// Unblocks the selected element, then commits the last recorded color as one undoable
        /// change. The initialization and _textData check happens inside Perform, after the
        /// unblock.
        /// </summary>
        private void OnExitFromColorPicker()
        {
            ((BaseSlideElementController)SlidesManager.Instance.SelectedObject).IsBlocked = false;

            Color color = this._selectedColor;
            this.Perform(textElement =>
            {
                var oldColor = ((TextElementData)textElement.Data).FontColor;
                textElement.ChangeFontColor(color);
                return () => textElement.ChangeFontColor(oldColor);
            }, data =>
            {
                var oldValue = data.BackupData.FontColor;
                data.BackupData.FontColor = color;
                return () => data.BackupData.FontColor = oldValue;
            }, data => data.BackupData.FontColor = null);
        }

        [UsedImplicitly]
        public void SelectFontStyle()
        {
            if ((this._isInitialized == false) || (this._textData == null))
            {
                return;
            }

            FontStyle fontStyle;
            // Both toggles are checked first, so bold plus italic yields BoldAndItalic rather than
            // Bold.
            if (this._boldStyle.isOn == true && this._italicStyle.isOn == true)
            {
                fontStyle = FontStyle.BoldAndItalic;
            }
            else if (this._boldStyle.isOn == true)
            {
                fontStyle = FontStyle.Bold;
            }
            else if (this._italicStyle.isOn == true)
            {
                fontStyle = FontStyle.Italic;
            }
            else
            {
                fontStyle = FontStyle.Normal;
            }

            this.Perform(textElement =>
            {
                var oldFontStyle = ((TextElementData)textElement.Data).Style;
                textElement.ChangeFontStyle(fontStyle);
                return () => textElement.ChangeFontStyle(oldFontStyle);
            }, data =>
            {
                var oldValue = data.BackupData.FontStyle;
                data.BackupData.FontStyle = fontStyle;
                return () => data.BackupData.FontStyle = oldValue;
            }, data => data.BackupData.FontStyle = null);
        }

        [UsedImplicitly]
        public void SelectTextAlignment()
        {
            if ((this._isInitialized == false) || (this._textData == null))
            {
                return;
            }

            TextAnchor aligment;
            // Toggles are checked left, middle, then right, and the first one that is on wins. If
            // none is on, the method throws before Perform runs.
            if (this._leftAlignment.isOn == true)
            {
                aligment = TextAnchor.UpperLeft;
            }
            else if (this._middleAlignment.isOn == true)
            {
                aligment = TextAnchor.UpperCenter;
            }
            else if (this._rightAlignment.isOn == true)
            {
                aligment = TextAnchor.UpperRight;
            }
            else
            {
                throw new InvalidOperationException("None TekstAlignment option is not activated.");
            }

            this.Perform(textElement =>
            {
                var oldAligment = ((TextElementData)textElement.Data).Alignment;
                textElement.ChangeTextAlignment(aligment);
                return () => textElement.ChangeTextAlignment(oldAligment);
            }, data =>
            {
                var oldValue = data.BackupData.TextAnchor;
                data.BackupData.TextAnchor = aligment;
                return () => data.BackupData.TextAnchor = oldValue;
            }, data => data.BackupData.TextAnchor = null);
        }

        [UsedImplicitly]
        public void SelectNumberedTextStyle()
        {
            if ((this._isInitialized == false) || (this._textData == null))
            {
                return;
            }

            ListMarkerType type;
            // The marker toggle wins over the number toggle when both are on; if neither is on,
            // the result is None.
            if (this.MarkerListStyle.isOn == true)
            {
                type = ListMarkerType.Point;
            }
            else if (this.NumberListStyle.isOn == true)
            {
                type = ListMarkerType.Number;
            }
            else
            {
                type = ListMarkerType.None;
            }

            this.OnSelectListMarker.Invoke(type);
        }

        /// <summary>
        /// Undo step for one selected element. UpDo applies the change, keeps the returned restore
        /// closure in CommitedActions, and then asks the selected slide to refresh its thumbnail.
        /// </summary>
        private class TextElementAction : TwoWayAction
        {
            private readonly TextElementController _textElement;

            private readonly Func<TextElementController, System.Action> _func;

            public TextElementAction([NotNull]TextElementController textElement, [NotNull]Func<TextElementController, System.Action> function)
            : base()
            {
                this._textElement = textElement;
                this._func = function;
            }

            public override void UpDo()
            {
                this.CommitedActions.Add(this._func(this._textElement));
                SlidesManager.Instance.SelectedSlide.RequestThumbnailRender();
            }
        }

        /// <summary>
        /// Undo step for one slide, identified by its id. UpDo either schedules _action on that
        /// slide through the collection or, when Schedule returns false, writes the value into the
        /// slide's BackupData instead.
        /// </summary>
        private class BulkTextAction : TwoWayAction
        {
            private readonly string _unituqeIdentifier;

            private readonly Action<SlideController> _action;

            private readonly Func<SlideData, System.Action> _backupFunction;

            public BulkTextAction([NotNull]string unituqeIdentifier, [NotNull]Func<TextElementController, System.Action> function, Func<SlideData, System.Action> backupFunction, Action<SlideData> resetAction)
            : base()
            {
                this._unituqeIdentifier = unituqeIdentifier;
                this._backupFunction = backupFunction;

                // Built once per action. It applies function to each text element of the slide and
                // keeps each restore closure. It re-renders the thumbnail only if at least one
                // text element was found, then clears the backup field through resetAction.
                this._action = view =>
                {
                    bool isAnyChanged = false;
                    foreach (var element in view.ElementList)
                    {
                        var textElement = element as TextElementController;
                        // The as cast gives null for non-text elements, and Unity's bool
                        // conversion is false for null or destroyed objects, so both kinds are
                        // skipped.
                        if (!textElement)
                        {
                            continue;
                        }

                        this.CommitedActions.Add(function(textElement));
                        isAnyChanged = true;
                    }

                    if (isAnyChanged == true)
                    {
                        view.RequestThumbnailRender();
                    }

                    resetAction(view.Data);
                };
            }

            public override void UpDo()
            {
                var slidesManager = SlidesManager.Instance;
                // Schedule's result picks the path: true forces the slide to update from its data,
                // and false records the BackupData change together with its restore closure.
                if (slidesManager.Collection.Schedule(this._action, this._unituqeIdentifier) == true)
                {
                    slidesManager.ForceUpdateSlide(slidesManager.Collection.GetSlideData(this._unituqeIdentifier));
                }
                else
                {
                    this.CommitedActions.Add(this._backupFunction(slidesManager.Collection.GetSlideData(this._unituqeIdentifier)));
                }
            }

            public override void UnDo()
            {
                // Cancel withdraws this action's scheduled _action for the slide before base.UnDo
                // runs.
                SlidesManager.Instance.Collection.Cancel(this._action, this._unituqeIdentifier);
                base.UnDo();
            }
        }
    }
}
