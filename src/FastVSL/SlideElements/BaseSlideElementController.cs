/*
 * Base for the selectable on-slide view of an element, paired with its data object. The owning
 * SlideController sits two levels up in the transform hierarchy. Applying a transform briefly
 * activates that object and requests a thumbnail render. A drag that ends with the element's frame
 * wholly off the slide removes the element. ToJson nests the data and transform tables under two
 * keys.
 */
using System.Collections;
using FastVSL.EditingFrame;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FastVSL.SlideElements
{
    public abstract class BaseSlideElementController : SelectableObject
    {
        public const string ELEMENT_DATA_PROPERTY_NAME = "ElementData";
        public const string ELEMENT_TRANSFORM_PROPERTY_NAME = "ElementTransform";

        protected BaseSlideElementController()
        {
            IsBlocked = false;
        }

        /// <summary>
        /// ImageElement's Data setter invokes this with no null check, so it must be assigned
        /// before Data is set there.
        /// </summary>
        public UnityEngine.Events.UnityAction OnHaveChages;

        [NotNull]
        public abstract BaseSlideElement Data
        {
            get;
            set;
        }

        public bool IsBlocked { get; set; }

        public SlideController ParentSlideController
        {
            get
            {
                // Assumes the element object is a grandchild of the SlideController's object.
                return transform.parent.parent.GetComponent<SlideController>();
            }
        }

        public override void ApplyData(TransformData data)
        {
            // The slide object may be inactive. It is switched on for the base call and the
            // thumbnail request, and the finally restores its earlier state even if either call
            // throws.
            GameObject fakeParent = transform.parent.parent.gameObject;
            bool wasActive = fakeParent.activeSelf;
            fakeParent.SetActive(true);
            try
            {
                base.ApplyData(data);
                ParentSlideController.RequestThumbnailRender();
            }
            finally
            {
                fakeParent.SetActive(wasActive);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            RectTransform selfRectTransform = ParentSlideController.GetComponent<RectTransform>();
            Bounds frBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(selfRectTransform, FrameRect);
            // Removal needs the frame to lie wholly outside the slide rect on one axis; any
            // overlap keeps it. Example: with the slide spanning x -400..400, a frame whose min.x
            // is 410 is removed.
            if (frBounds.min.x > selfRectTransform.rect.xMax ||
                frBounds.max.x < selfRectTransform.rect.xMin ||
                frBounds.min.y > selfRectTransform.rect.yMax ||
                frBounds.max.y < selfRectTransform.rect.yMin)
            {
                SlidesManager.Instance.RemoveElement(this, BackupData);
                SlidesManager.Instance.SelectedObject = null;
            }
            else
            {
                base.OnEndDrag(eventData);
            }
        }

        [NotNull]
        public Hashtable ToJson()
        {
            var controllerData = new Hashtable
                                 {
                                     { ELEMENT_DATA_PROPERTY_NAME, Data.ToJson() },
                                     { ELEMENT_TRANSFORM_PROPERTY_NAME, TransformData.ToJson() }
                                 };

            return controllerData;
        }
    }
}
