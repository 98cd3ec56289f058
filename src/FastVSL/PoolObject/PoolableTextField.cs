/*
 * Applies text styling and layout data to a pooled UI text element, so one instance can be reused
 * with new content each time it comes out of the pool. Awake caches the Text component, and the
 * base class caches the RectTransform. Initialize depends on both, so it can only run after Awake.
 * It applies the text style first, then pivot, scale, anchors and size, then rotation and
 * position, and it sets the text last.
 */
using FastVSL.EditingFrame;
using FastVSL.PoolObject;
using FastVSL.UI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.PoolObject
{
    [RequireComponent(typeof(Text))]
    public class PoolableTextField : UiPoolObject
    {
        private Text _textComponent;

        protected override void Awake()
        {
            base.Awake();
            _textComponent = GetComponent<Text>();
        }

        public void Initialize(TextGenerationSettings settings, [NotNull] TransformData transformData, [NotNull] string text)
        {
            _textComponent.alignByGeometry = settings.alignByGeometry;
            _textComponent.color = settings.color;
            _textComponent.font = settings.font;
            _textComponent.fontSize = settings.fontSize;
            _textComponent.fontStyle = settings.fontStyle;
            _textComponent.horizontalOverflow = settings.horizontalOverflow;
            _textComponent.lineSpacing = settings.lineSpacing;
            _textComponent.resizeTextForBestFit = settings.resizeTextForBestFit;
            _textComponent.resizeTextMaxSize = settings.resizeTextMaxSize;
            _textComponent.resizeTextMinSize = settings.resizeTextMinSize;
            _textComponent.supportRichText = settings.richText;

            _textComponent.alignment = settings.textAnchor;
            _textComponent.verticalOverflow = settings.verticalOverflow;
            UiTransform.pivot = settings.pivot;
            
            // Scale is uniform on all three axes: a scaleFactor of 2 gives a localScale of (2, 2,
            // 2).
            UiTransform.localScale = Vector3.one * settings.scaleFactor;
            // Anchors are set before sizing because SetSizeWithCurrentAnchors computes the size
            // relative to the current anchors; with the old anchors, the same width could produce
            // a different sizeDelta.
            UiTransform.anchorMin = transformData.MinAnchor;
            UiTransform.anchorMax = transformData.MaxAnchor;
            UiTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, transformData.Width);
            UiTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, transformData.Height);
            
            // Only the Z Euler angle is replaced. The X and Y rotation the reused instance already
            // had are kept.
            Quaternion rotation = UiTransform.localRotation;
            Vector3 euler = rotation.eulerAngles;
            euler.z = transformData.RotationAngleZ;
            rotation.eulerAngles = euler;
            UiTransform.localRotation = rotation;
            
            UiTransform.localPosition = transformData.RectPosition;

            _textComponent.text = text;
        }
    }
}
