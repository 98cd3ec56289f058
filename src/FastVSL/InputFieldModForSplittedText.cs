/*
 * Sizes an input field vertically to fit its text. Update watches the text component's offsets and
 * font size, the row count and the scroll area's size. When any of them changes, it copies the
 * font size and offsets onto the placeholder and calls ResizeInput. ResizeInput measures the
 * preferred height of the text with a shared TextGenerator and sets the field to that height or to
 * a minimum, whichever is larger. It also scrolls the scroll area when one is set.
 */
using System;
using FastVSL.Utils.Text;
using UnityEngine;
using UnityEngine.UI;

//------------------------------------------------------------------------------
namespace FastVSL
//------------------------------------------------------------------------------
{
    #region Class extending InputFieldMod

    /// <summary>
    /// Input field that resizes itself to the height of its text.
    /// </summary>
    public class InputFieldModForSplittedText : InputFieldMod
    //------------------------------------------------------------------------------
    {
        #region Constants

        /// <summary>
        /// Added to the measured text height before it is compared and used for sizing.
        /// </summary>
        private const float _ADDITIONAL_SPACE = 1;

        #endregion Constants

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="InputFieldModForSplittedText"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        public InputFieldModForSplittedText()
        {
        }
        #endregion

        #region Protected Methods
        //------------------------------------------------------------------------------
        protected override void ResizeInput(String text)
        {
            #region Locals

            Text inputText = InputField.textComponent;
            // Settings come from the text component at its current size; generateOutOfBounds lets
            // the generator count lines beyond the rect, and scaleFactor 1 measures unscaled.
            TextGenerationSettings settings = inputText.GetGenerationSettings(InputField.textComponent.rectTransform.rect.size);
            settings.generateOutOfBounds = true;
            settings.scaleFactor = 1;

            var height = InputField.textComponent.rectTransform.rect.height;

            TextGenerator generator = TextUtils.GetGenerator();
            // This measures InputField.text, the field's current text.
            var textHeight = generator.GetPreferredHeight(InputField.text, settings) + _ADDITIONAL_SPACE;

            //Calculate desired height
            float inputHeight = (textHeight/ScaleFactor + VerticalOffset);
            // The minimum is the scroll area's height when one exists with a positive height,
            // otherwise the height of an empty line times textRows, scaled like inputHeight. For
            // example, with ScaleFactor 2, VerticalOffset 10, an empty line of 15 and textRows 2,
            // minHeight is 15*2/2+10 = 25. Text measuring 59+1 = 60 gives inputHeight 60/2+10 =
            // 40, which is larger and is used.
            float minHeight = (ScrollRectTransform && (ScrollRectTransform.rect.height > 0)
                                   ? ScrollRectTransform.rect.height
                                   : (generator.GetPreferredHeight(String.Empty, settings)*textRows)/ScaleFactor +
                                   VerticalOffset);
            #endregion

            // Nothing is resized while the text rect already matches the measured height within
            // Mathf.Epsilon.
            if (Math.Abs(height - textHeight) > Mathf.Epsilon)
            {
                if (inputHeight > minHeight)
                {
                    if (ParentLayout)
                    {
                        // Under a parent layout, both the element's preferredHeight and the rect
                        // size get the new height.
                        InputElement.preferredHeight = inputHeight;
                        InputTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, inputHeight);
                    }
                    else
                    {
                        // Without a parent layout, the new height is the unscaled textHeight, not
                        // inputHeight.
                        InputTransform.sizeDelta = new Vector2(InputTransform.rect.width, textHeight);
                    }
                }
                else
                {
                    if (ParentLayout)
                    {
                        InputElement.preferredHeight = minHeight;
                        InputTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, minHeight);
                    }
                    else
                    {
                        InputTransform.sizeDelta = new Vector2(InputTransform.rect.width, minHeight);
                    }
                }
            }

            if (ScrollRectTransform)
            {
                // A new ScrollMax coroutine starts on every call while a scroll rect transform is
                // set.
                StartCoroutine(ScrollMax());
            }
        }

        //------------------------------------------------------------------------------
        protected override void Update()
        {
            // textRows is kept at 1 or more, so minHeight never uses zero rows.
            if (textRows <= 0)
            {
                textRows = 1;
            }

            // Zero cached values count as unset, so the first Update always syncs and resizes.
            // After that, this runs only when the text component's offsets or font size, or
            // textRows, change.
            if ((offsetMin == Vector2.zero) ||
                (offsetMin != InputField.textComponent.rectTransform.offsetMin) ||
                (offsetMax == Vector2.zero) ||
                (offsetMax != InputField.textComponent.rectTransform.offsetMax) ||
                (fontSize == 0) ||
                (fontSize != InputField.textComponent.fontSize) ||
                (textRowsOld == 0) ||
                (textRows != textRowsOld)
                )
            {
                // The placeholder takes the text component's font size and offsets so that the two
                // line up.
                InputField.placeholder.GetComponent<Text>().fontSize = fontSize = InputField.textComponent.fontSize;

                offsetMin = InputField.textComponent.rectTransform.offsetMin;
                InputField.placeholder.rectTransform.offsetMin = offsetMin;

                offsetMax = InputField.textComponent.rectTransform.offsetMax;
                InputField.placeholder.rectTransform.offsetMax = offsetMax;

                textRowsOld = textRows;
                ResizeInput(InputField.text);
            }

            if (scrollRect)
            {
                // A change in the scroll area's size also triggers a resize, since minHeight can
                // depend on it.
                if ((scrollSize == Vector2.zero) ||
                    (scrollSize != ScrollRectTransform.rect.size))
                {
                    scrollSize = ScrollRectTransform.rect.size;
                    ResizeInput(InputField.text);
                }
            }
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
