using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

//------------------------------------------------------------------------------
namespace FastVSL
//------------------------------------------------------------------------------
{
    #region Class InputFieldMod

    /// <summary>
    /// Host of an input field on the same object that grows the field with its text, at least
    /// textRows lines high, inside an optional scroll area.
    /// </summary>
    public class InputFieldMod : MonoBehaviour
    //------------------------------------------------------------------------------
    {
        #region Fields

        [SerializeField]
        protected int textRows = 1;
        [SerializeField]
        protected ScrollRect scrollRect;

        protected Vector2 offsetMin;
        protected Vector2 offsetMax;
        protected Vector2 scrollSize;
        protected int fontSize;
        protected int textRowsOld;

        private InputField _inputField;

        #endregion

        #region Properties

        public InputField InputField
        {
            get { return _inputField ? _inputField : (_inputField = GetComponent<InputField>()); }
        }

        protected RectTransform InputTransform
        {
            get { return (RectTransform)InputField.transform; }
        }

        protected LayoutElement InputElement
        {
            get
            {
                var element = GetComponent<LayoutElement>();
                return element ? element : gameObject.AddComponent<LayoutElement>();
            }
        }

        /// <summary>
        /// The layout group that places the field, if any; it sizes the field by its preferred height.
        /// </summary>
        protected LayoutGroup ParentLayout
        {
            get { return transform.parent ? transform.parent.GetComponent<LayoutGroup>() : null; }
        }

        protected RectTransform ScrollRectTransform
        {
            get { return scrollRect ? (RectTransform)scrollRect.transform : null; }
        }

        protected float ScaleFactor
        {
            get
            {
                var canvas = GetComponentInParent<Canvas>();
                return canvas ? canvas.scaleFactor : 1f;
            }
        }

        /// <summary>
        /// Space between the field's edges and its text, above and below.
        /// </summary>
        protected float VerticalOffset
        {
            get { return offsetMin.y - offsetMax.y; }
        }

        #endregion

        #region Protected Methods
        //------------------------------------------------------------------------------
        protected virtual void Awake()
        {
            InputField.onValueChanged.AddListener(ResizeInput);
        }

        //------------------------------------------------------------------------------
        protected virtual void ResizeInput(String text)
        {
            var textComponent = InputField.textComponent;
            var lineHeight = textComponent.fontSize * textComponent.lineSpacing;
            var height = Mathf.Max(textComponent.preferredHeight, lineHeight * textRows) + VerticalOffset;
            if (ParentLayout)
                InputElement.preferredHeight = height;
            InputTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        //------------------------------------------------------------------------------
        protected virtual void Update()
        {
            if (textRows != textRowsOld)
            {
                textRowsOld = textRows;
                offsetMin = InputField.textComponent.rectTransform.offsetMin;
                offsetMax = InputField.textComponent.rectTransform.offsetMax;
                ResizeInput(InputField.text);
            }
        }

        /// <summary>
        /// Waits for the layout to take the new size, then scrolls to the end of the text.
        /// </summary>
        protected IEnumerator ScrollMax()
        {
            yield return new WaitForEndOfFrame();
            scrollRect.verticalNormalizedPosition = 0f;
        }

        #endregion
    } //End of class
    #endregion
} //End of namespace
