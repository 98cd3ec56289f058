/*
 * Keeps an on-screen transform frame in step with a selected slide element and writes frame edits
 * back into that element. A selection arrives through the SlidesManager event or the
 * SelectedObject setter. The setter turns the controls on, caches the element's RectTransform and
 * its parent, and copies the element's rotation and UV rect into the frame. UpdateMask turns
 * normalized scale and position into a TransformData for the element and remembers the position,
 * so that Update can place the element again when the parent's size changes.
 */
using System;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.EditingFrame
{
    public class TransformFrameController : MonoBehaviour
    {
        public const float MIN_EDGE_SIZE = 32;

        private SelectableObject   selectedObject;
        private RectTransform      selectedObjectRect;
        [SerializeField]
        private TransformFrameControls controls;

        /// <summary>
        /// Cached RectTransform of the selected element's parent; sizes and positions from the
        /// frame are scaled against its rect.
        /// </summary>
        private RectTransform parentOfFrameRect;

        public static TransformFrameController Instance { get; private set; }

        /// <summary>
        /// Parent size seen by the last Update; it starts at zero, so the first Update with a
        /// selection places the element unless the parent's size is also zero.
        /// </summary>
        private Vector2 lastParentOfMaskSize = Vector2.zero;
        /// <summary>
        /// Position from the last UpdateMask as fractions of the parent's width and height; it
        /// stays zero until UpdateMask runs.
        /// </summary>
        private Vector3 lastNormalPosition = Vector3.zero;

        public RectTransform ParentOfFrameRect
        {
            get
            {
                // With no selection the cache is reset to this object's own RectTransform;
                // otherwise it is filled lazily from the selected element's parent.
                if (selectedObject == null)
                    parentOfFrameRect = GetComponent<RectTransform>();
                else
                if (parentOfFrameRect == null)
                    parentOfFrameRect = selectedObject.transform.parent.GetComponent<RectTransform>();

                return parentOfFrameRect;
            }
        }

        public bool IsSaveAspectRatio
        {
            get { return controls.isSaveAspectRatio; }
            set { controls.isSaveAspectRatio = value; }
        }

        public SelectableObject SelectedObject
        {
            set
            {
                selectedObject = value;
                if (selectedObject != null)
                {
                    controls.IsActive = true;
                    selectedObjectRect = selectedObject.GetComponent<RectTransform>();
                    parentOfFrameRect  = selectedObjectRect.parent.GetComponent<RectTransform>();
                    // Runs after the RectTransform is cached, because the sync reads
                    // selectedObjectRect.
                    SyncFrameWithSelectedObject(value.gameObject);
                }
                else
                {
                    parentOfFrameRect  = null;
                    selectedObjectRect = null;
                    controls.ResetFrame();
                    controls.IsActive = false;
                }
            }
        }

        public TransformFrameControls Controls
        {
            get { return controls; }
        }

        private void Awake()
        {
            // The first instance keeps the static slot, but every instance subscribes to the
            // event.
            if (Instance == null)
                Instance = this;
            SlidesManager.OnObjectSelectedRepeatedlyEvent += OnSlideElementSelected;
        }

        [UsedImplicitly]
        public void UpdateMask(double xScale, double yScale, Vector3 pos, Quaternion rotation)
        {
            lastNormalPosition = pos;
            // For a parent of 800x600, a scale of (0.5, 0.25), a pos of (0.1, -0.2) and a pivot of
            // (0.5, 0.5), this gives a size of 400x150, a RectPosition of (80, -120) and anchors
            // from (0.25, 0.375) to (0.75, 0.625).
            var data = new TransformData
                       {
                           Width         = (float) (ParentOfFrameRect.rect.width * xScale),
                           Height        = (float) (ParentOfFrameRect.rect.height * yScale),
                           RectPosition  = new Vector2(ParentOfFrameRect.rect.width * pos.x, ParentOfFrameRect.rect.height * pos.y),
                           MinAnchor     = new Vector2((float) (selectedObjectRect.pivot.x - xScale * 0.5), (float) (selectedObjectRect.pivot.y - yScale * 0.5)),
                           MaxAnchor     = new Vector2((float) (selectedObjectRect.pivot.x + xScale * 0.5), (float) (selectedObjectRect.pivot.y + yScale * 0.5)),
                           RotationAngleZ = rotation.eulerAngles.z,
                       };

            selectedObject.ApplyData(data);
        }

        private void Update()
        {
            if (selectedObject == null)
                return;
            // The epsilon test means the element is moved again only when the parent's rect
            // actually changes size.
            if (Math.Abs(ParentOfFrameRect.rect.size.x - lastParentOfMaskSize.x) > Mathf.Epsilon ||
                Math.Abs(ParentOfFrameRect.rect.size.y - lastParentOfMaskSize.y) > Mathf.Epsilon)
            {
                lastParentOfMaskSize              = ParentOfFrameRect.rect.size;
                selectedObjectRect.localPosition = new Vector3(ParentOfFrameRect.rect.width * lastNormalPosition.x, ParentOfFrameRect.rect.height * lastNormalPosition.y, 0);
            }
        }

        internal void SyncFrameWithSelectedObject(GameObject objectToSync)
        {
            // Only the current selection is synced; selectedObject must already be set.
            if (selectedObject.gameObject == objectToSync)
            {
                controls.transform.localRotation = selectedObjectRect.localRotation;
                controls.UvRect                       = TransformFrameControls.GetUvRect(selectedObjectRect, selectedObjectRect.parent.GetComponent<RectTransform>());
            }
        }

        private void OnSlideElementSelected(SelectableObject elementController)
        {
            SelectedObject = elementController;
        }

        /// <summary>
        /// This method and the other Begin and End methods assume an element is selected.
        /// </summary>
        public void OnBeginChangeSize()
        {
            selectedObject.BeginChangeSize();
        }

        public void OnEndChangeSize()
        {
            selectedObject.EndChangeSize();
        }

        public void OnBeginRotate()
        {
            selectedObject.BeginRotate();
        }

        public void OnEndRotate()
        {
            selectedObject.EndRotate();
        }
    }

    /// <summary>
    /// Serializable so it can be set up in the Inspector; its arguments match UpdateMask: x scale,
    /// y scale, position and rotation.
    /// </summary>
    [System.Serializable]
    public class OnUpdateMask : UnityEvent<double, double, Vector3, Quaternion>
    {}
}
