/*
 * Drives a text element on a slide. It mirrors a TextElementData into an InputField used for
 * editing and a TextFxUGUI used for display, grows the element's height to fit its text, and shows
 * any TextFx animation frozen at its final frame. Data must be assigned before the Change methods,
 * which read _data directly. A double click enters edit mode, which blocks dragging until focus is
 * lost. Styling and text changes end with Stop, which seeks to TextAnimationDuration and pauses,
 * so EffectJson must keep that duration current.
 */
#region Usings

using System;
using System.Collections;
using System.Linq;
using FastVSL.EditingFrame;
using FastVSL.Presentations;
using FastVSL.UI.Layers;
using FastVSL.Utils.Text;
using JetBrains.Annotations;
using Svelto.Tasks;
using TextFx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

#endregion

namespace FastVSL.SlideElements
{
    public sealed class TextElementController : BaseSlideElementController, IDoubleClickHandler
    {
        /// <summary>
        /// Extra height below the text, as a fraction of the font size: at size 40, UpdateSize adds
        /// 10.
        /// </summary>
        private const float _MULTIPLIER_OF_PLACE_AT_END_OF_TEXT = 0.25f;

        /// <summary>
        /// Lower bound for the width in UpdateSize; it is recomputed whenever the font name, size
        /// or style changes.
        /// </summary>
        private int _maxCharacterWidth;

        /// <summary>
        /// Receives the element's identifier and the edited text; it must be assigned before
        /// editing ends, because OnEndEditTextEvent calls it directly.
        /// </summary>
        public UnityAction<string, string> OnEndEditTextCallback;

        /// <summary>
        /// Speed factor read right after the last effect import; ChangeAnimationSpeed divides it by
        /// the requested factor.
        /// </summary>
        private float _defaultSpeedFactor;

        [SerializeField]
        [FormerlySerializedAs("inputField")]
        private InputField _inputField;

        [SerializeField]
        [FormerlySerializedAs("textField")]
        private TextFxUGUI _textField;

        /// <summary>
        /// Null until Data is assigned or first read.
        /// </summary>
        private Datas.TextElementData _data;

        #region Properties

        public bool IsEditTextMode { get; private set; }

        /// <summary>
        /// Setting the effect drops all current animations, imports the new JSON unless it is null
        /// or empty, and recalculates TextAnimationDuration before Stop seeks to that time.
        /// </summary>
        public string EffectJson
        {
            set
            {
                _data.TextFx = value;
                var manager = _textField.AnimationManager;
                // Index 0 is removed until the count reaches zero, which clears any number of
                // earlier animations.
                while (manager.NumAnimations > 0)
                    manager.RemoveAnimation(0);

                var needsAnimation = !string.IsNullOrEmpty(value);

                if (needsAnimation)
                    manager.ImportData(value, false);

                // The raw length is divided by the speed factor in effect after the import, so a 3
                // second effect at factor 2 gives 1.5. With no effect the duration is 0.
                TextAnimationDuration = needsAnimation ? GetTextAnimationDuration() / manager.m_animation_speed_factor : 0;
                _defaultSpeedFactor = manager.m_animation_speed_factor;
                Stop();
            }

            get { return _data.TextFx; }
        }

        public override BaseSlideElement Data
        {
            set
            {
                // Null also fails this check and throws.
                if (!(value is Datas.TextElementData))
                    throw new ArgumentException("The specified object has an invalid type. Please specify an object derived from 'TextElementData'.", nameof(value));
                _data = (Datas.TextElementData)value;
                // Every display property is copied from the new data, then the width bound is
                // recomputed, the animation frozen and the slide thumbnail rerendered.
                _inputField.text = _data.Text;
                _inputField.ForceLabelUpdate();
                _textField.font = FontManager.Singleton.GetFont(_data.FontName);
                _textField.fontSize = _data.FontSize;
                _textField.SetColour(_data.FontColor);
                _textField.fontStyle = _data.Style;
                _textField.alignment = _data.Alignment;
                _maxCharacterWidth = TextUtils.GetMaxCharacterWidth(_data.FontName, _data.FontSize, _data.Style);
                _inputField.characterLimit = _data.CharacterLimit;
                _inputField.lineType = _data.MultiLine;
                Stop();
                ParentSlideController.RequestThumbnailRender();
            }
            get
            {
                // Reading before any assignment creates default data and its width bound, so later
                // reads get that same object.
                if (_data != null) return _data;
                _data = new Datas.TextElementData();

                _maxCharacterWidth = TextUtils.GetMaxCharacterWidth(
                    _data.FontName, _data.FontSize, _data.Style);
                return _data;
            }
        }

        public TextFxUGUI TextField
        {
            get { return _textField; }
        }

        /// <summary>
        /// Seconds at the speed factor of the last import; ChangeAnimationSpeed doesn't update it.
        /// </summary>
        public float TextAnimationDuration { get; private set; }

        #endregion

        #region Unity callbacks

        /// <summary>
        /// SetAnimationOn does nothing while the object is inactive, so the frozen frame is applied
        /// again once it becomes active.
        /// </summary>
        private void OnEnable()
        {
            Stop();
        }

        #endregion

        #region IDoubleClickHandler implementation

        public void OnDoubleClick(PointerEventData eventData)
        {
            // Only the first double click activates the field and moves the caret; later ones in
            // edit mode just keep the transform controls off.
            if (!IsEditTextMode)
            {
                _inputField.ActivateInputField();
                _inputField.Select();
                StartCoroutine(MoveTextEndAfterFrame());
            }

            IsEditTextMode = true;
            TransformFrameController.Instance.Controls.IsActive = false;
        }

        /// <summary>
        /// Waits until the end of the frame in which the field was activated, then puts the caret
        /// after the last character without extending a selection.
        /// </summary>
        private IEnumerator MoveTextEndAfterFrame()
        {
            yield return new WaitForEndOfFrame();
            _inputField.MoveTextEnd(false);
        }

        #endregion

        #region Value change events

        /// <summary>
        /// On each text change, resizes to the current field text and refreshes the frozen frame.
        /// </summary>
        [UsedImplicitly]
        public void OnTextValueChanged(string text)
        {
            UpdateSize();
            Stop();
        }

        /// <summary>
        /// Fits the rect's height to the input text at the element's width and adjusts the
        /// position. Nothing happens in kinetic mode or for empty text, and the frame is synced
        /// only when the height changed by more than 1.
        /// </summary>
        internal void UpdateSize()
        {
            var actualString = _inputField.text;

            if (Presentation.Current.IsKineticModeEnabled || actualString.Length == 0)
                return;

            var rect = GetComponent<RectTransform>();
            var width = TransformData.Width;
            var height = TransformData.Height;

            if (!Presentation.Current.IsKineticModeEnabled)
            {
                // When the width is below either limit it is raised to the larger of them: with a
                // bound of 24 and a smaller edge minimum, a width of 10 becomes 24.
                if (width < _maxCharacterWidth || width < TransformFrameController.MIN_EDGE_SIZE)
                    width = Mathf.Max(_maxCharacterWidth, TransformFrameController.MIN_EDGE_SIZE);
            }

            var settings = _textField.GetGenerationSettings(new Vector2(width, height));

            // Preferred height of the wrapped text plus the end margin: 100 at font size 40 gives
            // 110, then MIN_EDGE_SIZE if that is larger.
            var newHeight = TextUtils.GetGenerator()
                                .GetPreferredHeight(actualString, settings)
                            + _textField.fontSize * _MULTIPLIER_OF_PLACE_AT_END_OF_TEXT;

            newHeight = Mathf.Max(newHeight, TransformFrameController.MIN_EDGE_SIZE);

            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);

            // The pivot is centred, so a change in height moves both edges. The position is
            // shifted by half the change against the rotated up axis to keep the top edge in place.
            // At 0 degrees, a growth of 20 moves y by -10.
            if (Mathf.Abs(newHeight - height) > 1f)
            {
                //adjusting local position, because pivot is in center
                var localPosition = (Vector2)rect.localPosition;
                var deltaY = (height - newHeight) / 2;

                var angle = rect.localRotation.eulerAngles.z * Mathf.Deg2Rad;
                // At 90 degrees the same growth of 20 gives deltaX 10 and deltaY 0, moving the
                // centre along the rotated up axis.
                var deltaX = -deltaY * Mathf.Sin(angle);
                deltaY = deltaY * Mathf.Cos(angle);
                localPosition.x += deltaX;
                localPosition.y += deltaY;

                rect.localPosition = localPosition;

                // In edit mode the frame controls are turned on only for the sync and switched off
                // again, so they stay inactive while editing.
                if (IsEditTextMode)
                {
                    TransformFrameController.Instance.Controls.IsActive = true;
                    SyncTransformationFrame();
                    TransformFrameController.Instance.Controls.IsActive = false;
                }
                else
                    SyncTransformationFrame();
            }
        }

        /// <summary>
        /// Sets the height to twice the height of the glyph A at the current font, size and style,
        /// writing it to TransformData as well as the rect; a 30 pixel glyph gives 60. Width and
        /// position stay unchanged.
        /// </summary>
        public void UpdateHeightForKinetic()
        {
            var rect = GetComponent<RectTransform>();
            var newHeight = TextUtils.GetGlyphSize(_textField.font, 'A', _data.FontSize, _data.Style).Height;
            newHeight = newHeight * 2;
            TransformData.Height = newHeight;
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }

        #endregion

        #region Text animation

        public void Play()
        {
            // With no animations Play does nothing; otherwise the animation restarts from time 0
            // and runs.
            if (_textField.AnimationManager.NumAnimations == 0)
                return;
            _textField.AnimationManager.ResetAnimation();
            _textField.AnimationManager.PlayAnimation(0f);
        }

        /// <summary>
        /// Freezes the text at the end of its animation, because SetAnimationOn seeks to the full
        /// duration.
        /// </summary>
        public void Stop()
        {
            SetAnimationOn(TextAnimationDuration);
        }

        #endregion

        #region When end editing

        [UsedImplicitly]
        public void OnEndEditTextEvent(string text)
        {
            // This method does not update _data.Text; ChangeText does.
            OnEndEditTextCallback(Data.UniqueIdentifier, text);
        }

        public void ChangeText(string text)
        {
            // Both the data and the input field get the text, then the layer list is refreshed and
            // the animation frozen again.
            _data.Text = text;
            _inputField.text = text;
            LayersControler.Instance.UpdateElementOrderAccordition();
            Stop();
        }

        public void ChangeFont([NotNull] string fontName)
        {
            // An unchanged font name returns early; a new font updates the width bound before
            // UpdateSize uses it.
            if (string.Equals(_data.FontName, fontName))
                return;

            _data.FontName = fontName;
            _textField.font = FontManager.Singleton.GetFont(_data.FontName);
            _maxCharacterWidth = TextUtils.GetMaxCharacterWidth(_data.FontName, _data.FontSize, _data.Style);
            UpdateSize();
            Stop();
        }

        public void ChangeFontSize(int fontSize)
        {
            // Compares with the displayed size rather than _data; the width bound is refreshed
            // before UpdateSize uses it.
            if (_textField.fontSize.Equals(fontSize))
                return;

            _data.FontSize = fontSize;
            _textField.fontSize = fontSize;
            _maxCharacterWidth = TextUtils.GetMaxCharacterWidth(_data.FontName, _data.FontSize, _data.Style);
            UpdateSize();
            Stop();
        }

        public void ChangeFontColor(Color fontColor)
        {
            if (_textField.color.Equals(fontColor))
                return;

            _data.FontColor = fontColor;

            _textField.SetColour(fontColor);

            // Stop runs now and once more after one frame through the Svelto coroutine scheduler.
            Stop();
            DoAfterFrames(Stop).ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
        }

        /// <summary>
        /// Unlike font and size, style has no early return, so setting the same style still
        /// resizes.
        /// </summary>
        public void ChangeFontStyle(FontStyle fontStyle)
        {
            _data.Style = fontStyle;
            _textField.fontStyle = fontStyle;
            _maxCharacterWidth = TextUtils.GetMaxCharacterWidth(_data.FontName, _data.FontSize, _data.Style);
            UpdateSize();
            Stop();
        }

        /// <summary>
        /// Alignment changes neither the width bound nor the size.
        /// </summary>
        public void ChangeTextAlignment(TextAnchor alignment)
        {
            _data.Alignment = alignment;
            _textField.alignment = alignment;
            Stop();
        }

        /// <summary>
        /// Old markers are stripped while MarkerType still holds the old type, then the new type is
        /// stored and applied: 1. a and 2. b switched to Point become • a and • b.
        /// </summary>
        public void ChangeListMarker(ListMarkerType listType)
        {
            RemoveMarkersFromText();
            _data.MarkerType = listType;
            AddMarkersToText();
            UpdateSize();
        }

        private void RemoveMarkersFromText()
        {
            string[] splitedText;

            switch (_data.MarkerType)
            {
                case ListMarkerType.Number:
                    splitedText = _data.Text.Split(new[] { "\n" }, StringSplitOptions.None);

                    for (var i = 0; i < splitedText.Length; i++)
                    {
                        var expression = (i + 1) + ". ";
                        if (splitedText[i].StartsWith(expression))
                            splitedText[i] = splitedText[i].Remove(0, expression.Length);
                        else
                            break;
                    }

                    _data.Text = string.Join("\n", splitedText);
                    _inputField.text = _data.Text;
                    break;

                case ListMarkerType.Point:
                    splitedText = _data.Text.Split(new[] { "\n" }, StringSplitOptions.None);

                    for (var i = 0; i < splitedText.Length; i++)
                    {
                        var expression = "• ";
                        if (splitedText[i].StartsWith(expression))
                            splitedText[i] = splitedText[i].Remove(0, expression.Length);
                        else
                            break;
                    }

                    _data.Text = string.Join("\n", splitedText);
                    _inputField.text = _data.Text;
                    break;

                case ListMarkerType.None:
                    break;

                default:
                    // An unknown MarkerType value throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Prefixes every line, empty ones included, so text ending in a newline also gets a marker
        /// on its empty last line: a plus a newline becomes 1. a and a bare 2.
        /// </summary>
        private void AddMarkersToText()
        {
            string[] splitedText;

            switch (_data.MarkerType)
            {
                case ListMarkerType.Number:	
                    splitedText = _data.Text.Split(new[] { "\n" }, StringSplitOptions.None);

                    for (var i = 0; i < splitedText.Length; i++)
                    {
                        var setMarker = (i + 1) + ". ";
                        splitedText[i] = setMarker + splitedText[i];
                    }

                    _data.Text = string.Join("\n", splitedText);
                    _inputField.text = _data.Text;
                    break;
                case ListMarkerType.Point:
                    splitedText = _data.Text.Split(new[] { "\n" }, StringSplitOptions.None);

                    for (var i = 0; i < splitedText.Length; i++)
                    {
                        var setMarker = "• ";
                        splitedText[i] = setMarker + splitedText[i];
                    }

                    _data.Text = string.Join("\n", splitedText);
                    _inputField.text = _data.Text;
                    break;
                case ListMarkerType.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region BaseSlideElementController overrides

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // In edit mode drag events are not passed to the base class.
            if (IsEditTextMode) return;
            base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (IsEditTextMode) return;
            base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (IsEditTextMode) return;
            base.OnEndDrag(eventData);
        }

        public override void OnLostFocus()
        {
            // Losing focus ends edit mode, so the next double click reactivates the field.
            base.OnLostFocus();
            IsEditTextMode = false;
        }

        public override void ApplyData(TransformData data)
        {
            base.ApplyData(data);
            // After a transform change the frozen frame is applied again.
            Stop();
        }

        #endregion

        #region Svelto.Tasks

        /// <summary>
        /// Shows the animation as it is at the given time. It returns while the object is inactive
        /// or has no animations; otherwise it plays from 0, advances by the given seconds and
        /// pauses.
        /// </summary>
        public void SetAnimationOn(float second)
        {
            if (!gameObject.activeInHierarchy)
                return;

            if (_textField.AnimationManager.NumAnimations <= 0)
                return;
            
            _textField.AnimationManager.PlayAnimation(0f);
            _textField.AnimationManager.UpdateAnimation(second);
			_textField.AnimationManager.Paused = true;
        }

        /// <summary>
        /// Waits for frameCount ends of frame and then calls the action; with 0 or less it calls
        /// the action at the first step without waiting.
        /// </summary>
        private static IEnumerator DoAfterFrames(Action doAction, int frameCount = 1)
        {
            while (frameCount > 0)
            {
                yield return new WaitForEndOfFrame();
                frameCount--;
            }
            doAction();
        }

        #endregion

        #region Get animation duration

        /// <summary>
        /// Longest delay plus duration over the letter values, where a progression of 0 means one
        /// constant value at index 0. Delays 0, 0.1 and 0.2 with a constant duration of 1 give 1,
        /// 1.1 and 1.2, so the result is 1.2.
        /// </summary>
        private static float GetLetterActionDuration([NotNull] LetterAction letterAction)
        {
            var delay = letterAction.m_delay_progression;
            var duration = letterAction.m_duration_progression;

            var valueCount = Mathf.Max(delay.Values.Length, duration.Values.Length);
            var actionDurations = new float[valueCount];

            for (var i = 0; i < valueCount; i++)
            {
                var delayValue = delay.Progression != 0 ? delay.Values[i] : delay.Values[0];
                var durationValue = duration.Progression != 0 ? duration.Values[i] : duration.Values[0];
                actionDurations[i] = delayValue + durationValue;
            }

            return actionDurations.Max();
        }

        /// <summary>
        /// Sums the actions in order, leaving out the first BREAK action and everything after it.
        /// </summary>
        private static float GetLetterAnimationDuration([NotNull] LetterAnimation letterAnimation)
        {
            var totalDuration = 0f;
            foreach (var action in letterAnimation.LetterActions)
            {
                if (action.m_action_type == ACTION_TYPE.BREAK)
                    break;

                totalDuration += GetLetterActionDuration(action);
            }

            return totalDuration;
        }

        /// <summary>
        /// Begin delay plus the longest master animation, before the speed factor is applied; 0
        /// when there are none.
        /// </summary>
        private float GetTextAnimationDuration()
        {
            var manager = _textField.AnimationManager;

            var animations = manager.m_master_animations;

            if (animations.Count == 0)
                return 0f;

            var animationDurations = new float[animations.Count];

            for (var i = 0; i < animationDurations.Length; i++)
            {
                animationDurations[i] = GetLetterAnimationDuration(animations[i]);
            }

            return manager.m_begin_delay + animationDurations.Max();
        }

        #endregion

        /// <summary>
        /// The speed is set relative to the factor read at the last import, so calls don't
        /// compound: with a default of 1, an argument of 2 gives 0.5.
        /// </summary>
        public void ChangeAnimationSpeed(float speedFactor)
        {
            _textField.AnimationManager.m_animation_speed_factor = _defaultSpeedFactor / speedFactor;
        }
    }
}
