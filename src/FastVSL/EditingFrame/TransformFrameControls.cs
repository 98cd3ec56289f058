/*
 * Drives an on-screen frame over a base image. Drag markers call the Move* and Rotate methods with
 * a screen-space drag vector. Each method converts that vector into the frame's local space, then
 * resizes, moves or rotates frameRect and finishes with UpdateFrame. UpdateFrame turns the cached
 * frameWidth and frameHeight into anchors centred on the pivot, stores the position as a fraction
 * of the base rect and raises onUpdateMask with the normalised scale, position and rotation.
 * Update restores the frame from that stored fraction whenever the base rect changes size.
 * GetUvRect and UvRect convert between this state and a rect given in fractions of a parent size.
 */
using UnityEngine;
using UnityEngine.UI;
using FastVSL.Presentations;
using System.Collections;
using FastVSL.TextPanel;
using UnityEngine.Events;


namespace FastVSL.EditingFrame
{
    public class TransformFrameControls : MonoBehaviour
    {
        /// <summary>
        /// The image the frame sits on; every size and position stored in fractions is taken
        /// relative to this rect.
        /// </summary>
        [SerializeField] private RectTransform baseImageRect;

        [SerializeField] private RectTransform frameRect;

        /// <summary>
        /// Only used by IsActive, which shows or hides every entry at once.
        /// </summary>
        [SerializeField] private RectTransform[] edgeButtons;

        [SerializeField] private RectTransform[] rotateButtons;

        /// <summary>
        /// Reference width against which the minimum edge size is scaled. With a 640-wide base
        /// rect, the preview minimum is half of the controller's minimum edge size.
        /// </summary>
        [SerializeField] private int originalTextureWidth = 1280;

        /// <summary>
        /// Raised at the end of every UpdateFrame with width scale, height scale, normalised
        /// position and local rotation.
        /// </summary>
        [SerializeField] private OnUpdateMask onUpdateMask = new OnUpdateMask();

        [SerializeField] UnityEvent onBeginChangeSize = new UnityEvent();
        [SerializeField] UnityEvent onEndChangeSize = new UnityEvent();
        [SerializeField] UnityEvent onBeginRotation = new UnityEvent();
        [SerializeField] UnityEvent onEndRotation = new UnityEvent();

        /// <summary>
        /// Starts at zero, so the first Update that sees a non-zero base size always runs the
        /// resize branch.
        /// </summary>
        private Vector2 lastBaseImageRectSize = Vector2.zero;

        /// <summary>
        /// Frame position divided by the base rect size, written by UpdateFrame and read by Update
        /// to place the frame again after the base rect is resized.
        /// </summary>
        private Vector3 lastNormalPosition = Vector3.zero;

        /// <summary>
        /// Cached target size of the frame. UpdateFrame applies it to frameRect, and
        /// DetermineMinSize reads it for the aspect ratio.
        /// </summary>
        private float frameWidth;
        private float frameHeight;
        /// <summary>
        /// Lower clamp for width and height in every resize method; it stays zero until the first
        /// DetermineMinSize runs.
        /// </summary>
        private Vector2 frameMinSize;

        private void Start()
        {
            StartCoroutine(GetMaskResolutionOnNextframe());
        }

        private IEnumerator GetMaskResolutionOnNextframe()
        {
            // Waiting until the end of the first frame lets layout give frameRect its real size
            // before it is read; earlier it may still be zero.
            yield return new WaitForEndOfFrame();
            frameWidth = frameRect.rect.width;
            frameHeight = frameRect.rect.height;
            // Depends on frameWidth and frameHeight just read, so it must come after them.
            DetermineMinSize();
        }

        public void MoveMaskImage(MovableMarker sender, Vector2 moveVector)
        {
            // Adds the drag to the marker's current screen position, giving where the marker
            // should now be.
            moveVector += RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector3 worldPoint;
            // Projects that screen point onto the base rect's plane with no camera (screen-space
            // overlay); the frame centre then follows the marker and z is flattened to zero.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(this.baseImageRect, moveVector, null, out worldPoint);
            frameRect.position = new Vector3(worldPoint.x, worldPoint.y, 0f);
            UpdateFrame();
        }

        public void MoveTopEdge(MovableMarker sender, Vector2 moveVector)
        {
            // Converts the dragged marker position into frameRect local space, which already
            // accounts for the frame's rotation. Subtracting the marker's own local position
            // leaves only how far the drag moved it along the frame's axes.
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            float heightChange = localMarkerPos.y;
            float widthChange = 0;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            // Upward drag grows the height; the clamp keeps it at or above the minimum with no
            // upper limit, and heightChange is re-read so later steps use the clamped amount.
            frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
            heightChange = frameHeight - oldFrameHeight;

            // With the ratio kept, width follows height, width is clamped to its own minimum, and
            // height is recomputed from the clamped width. Example: 200x100 dragged up 20 gives
            // height 120, width 240, widthChange 40, heightChange 20.
            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                frameWidth = frameHeight * (oldFrameWidth / oldFrameHeight);
                frameWidth = Mathf.Clamp(frameWidth, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                frameHeight = frameWidth * (oldFrameHeight / oldFrameWidth);
                heightChange = frameHeight - oldFrameHeight;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            // The position line rotates the local shift (widthChange, heightChange) by the frame's
            // angle.
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // Moving the centre by half the size change keeps the opposite edge fixed when the
            // pivot is central. At angle 0 the example above shifts x by 20 and y by 10, so with
            // the ratio kept the extra width grows to the right.
            localPosition = new Vector3(localPosition.x + (cos_alpha * widthChange - sin_alpha * heightChange)*0.5f, localPosition.y + (sin_alpha * widthChange + cos_alpha * heightChange)*0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MoveBottomEdge(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            // Downward drag gives a negative local y, so negating it makes a downward drag grow
            // the height.
            float heightChange = -localMarkerPos.y;
            float widthChange = 0;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
            heightChange = frameHeight - oldFrameHeight;

            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                frameWidth = frameHeight * (oldFrameWidth / oldFrameHeight);
                frameWidth = Mathf.Clamp(frameWidth, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                frameHeight = frameWidth * (oldFrameHeight / oldFrameWidth);
                heightChange = frameHeight - oldFrameHeight;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // heightChange is negated here so the centre moves down by half the growth and the top
            // edge stays fixed.
            localPosition = new Vector3(localPosition.x + (cos_alpha * widthChange - sin_alpha * -heightChange) * 0.5f, localPosition.y + (sin_alpha * widthChange + cos_alpha * -heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MoveLeftEdge(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            float heightChange = 0;
            // Dragging left gives negative local x, so negating it makes a leftward drag widen the
            // frame.
            float widthChange = -localMarkerPos.x;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
            widthChange = frameWidth - oldFrameWidth;

            // Height follows the clamped width, is clamped to its own minimum, and width is
            // recomputed from that height, so the ratio holds even when the height clamp wins.
            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                frameHeight = frameWidth * (oldFrameHeight / oldFrameWidth);
                frameHeight = Mathf.Clamp(frameHeight, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
                frameWidth = frameHeight * (oldFrameWidth / oldFrameHeight);
                widthChange = frameWidth - oldFrameWidth;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // Negating widthChange moves the centre left by half the growth, keeping the right
            // edge fixed.
            localPosition = new Vector3(localPosition.x + (cos_alpha * -widthChange - sin_alpha * heightChange) * 0.5f, localPosition.y + (sin_alpha * -widthChange + cos_alpha * heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MoveRightEdge(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            float heightChange = 0;
            // Rightward drag grows the width directly; the centre then moves right by half the
            // change, keeping the left edge fixed.
            float widthChange = localMarkerPos.x;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
            widthChange = frameWidth - oldFrameWidth;

            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                frameHeight = frameWidth * (oldFrameHeight / oldFrameWidth);
                frameHeight = Mathf.Clamp(frameHeight, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
                frameWidth = frameHeight * (oldFrameWidth / oldFrameHeight);
                widthChange = frameWidth - oldFrameWidth;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            localPosition = new Vector3(localPosition.x + (cos_alpha * widthChange - sin_alpha * heightChange) * 0.5f, localPosition.y + (sin_alpha * widthChange + cos_alpha * heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MoveTopLeftCorner(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            // Up and left both grow the frame from this corner, hence y kept and x negated.
            float heightChange = localMarkerPos.y;
            float widthChange = -localMarkerPos.x;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                // Averages the horizontal drag with the vertical drag converted to width units,
                // then derives height from the result. Example on 200x100 with widthChange 10 and
                // heightChange 10: (10 + 10*2)*0.5 = 15, so width 215 and height 107.5.
                widthChange = (widthChange + heightChange * oldFrameWidth / oldFrameHeight) * 0.5f;
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                heightChange = widthChange * oldFrameHeight / oldFrameWidth;
                // Height is clamped after it is derived, then width is derived back from the
                // clamped height, so both minimums are honoured while the ratio is kept.
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
                widthChange = heightChange * oldFrameWidth / oldFrameHeight;
                frameWidth = oldFrameWidth + widthChange;
            }
            else
            {
                // Without the ratio, each axis is clamped to its own minimum independently.
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // The centre shifts left and up by half of each change, keeping the bottom-right
            // corner fixed.
            localPosition = new Vector3(localPosition.x + (cos_alpha * -widthChange - sin_alpha * heightChange) * 0.5f, localPosition.y + (sin_alpha * -widthChange + cos_alpha * heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MoveTopRightCorner(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            float heightChange = localMarkerPos.y;
            // Up and right both grow the frame, so both local offsets are used unchanged.
            float widthChange = localMarkerPos.x;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                widthChange = (widthChange + heightChange * oldFrameWidth / oldFrameHeight) * 0.5f;
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                heightChange = widthChange * oldFrameHeight / oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
                widthChange = heightChange * oldFrameWidth / oldFrameHeight;
                frameWidth = oldFrameWidth + widthChange;
            }
            else
            {
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // In the 215x107.5 example at angle 0, the centre moves by (7.5, 3.75), keeping the
            // bottom-left corner fixed.
            localPosition = new Vector3(localPosition.x + (cos_alpha * widthChange - sin_alpha * heightChange) * 0.5f, localPosition.y + (sin_alpha * widthChange + cos_alpha * heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MoveBottomLeftCorner(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            // Down and left grow the frame from this corner, so both offsets are negated.
            float heightChange = -localMarkerPos.y;
            float widthChange = -localMarkerPos.x;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                widthChange = (widthChange + heightChange * oldFrameWidth / oldFrameHeight) * 0.5f;
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                heightChange = widthChange * oldFrameHeight / oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
                widthChange = heightChange * oldFrameWidth / oldFrameHeight;
                frameWidth = oldFrameWidth + widthChange;
            }
            else
            {
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // Both changes are negated so the centre moves down and left, keeping the top-right
            // corner fixed.
            localPosition = new Vector3(localPosition.x + (cos_alpha * -widthChange - sin_alpha * -heightChange) * 0.5f, localPosition.y + (sin_alpha * -widthChange + cos_alpha * -heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void MovBottomRightCorner(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 markerPos = moveVector + RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                this.frameRect.GetComponent<RectTransform>(), markerPos, null, out localPoint);

            Vector2 localMarkerPos = localPoint - (Vector2)sender.transform.localPosition;

            // Down and right grow the frame from this corner, so only y is negated.
            float heightChange = -localMarkerPos.y;
            float widthChange = localMarkerPos.x;
            Vector3 localPosition = this.frameRect.localPosition;
            float oldFrameWidth = frameRect.rect.width;
            float oldFrameHeight = frameRect.rect.height;

            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                widthChange = (widthChange + heightChange * oldFrameWidth / oldFrameHeight) * 0.5f;
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                heightChange = widthChange * oldFrameHeight / oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
                widthChange = heightChange * oldFrameWidth / oldFrameHeight;
                frameWidth = oldFrameWidth + widthChange;
            }
            else
            {
                frameWidth = Mathf.Clamp(oldFrameWidth + widthChange, frameMinSize.x, float.PositiveInfinity);
                widthChange = frameWidth - oldFrameWidth;
                frameHeight = Mathf.Clamp(oldFrameHeight + heightChange, frameMinSize.y, float.PositiveInfinity);
                heightChange = frameHeight - oldFrameHeight;
            }

            float angle = frameRect.localRotation.eulerAngles.z;
            float cos_alpha = Mathf.Cos(Mathf.PI / 180 * angle);
            float sin_alpha = Mathf.Sin(Mathf.PI / 180 * angle);
            // The centre moves right and down by half of each change, keeping the top-left corner
            // fixed.
            localPosition = new Vector3(localPosition.x + (cos_alpha * widthChange - sin_alpha * -heightChange) * 0.5f, localPosition.y + (sin_alpha * widthChange + cos_alpha * -heightChange) * 0.5f, 0);
            this.frameRect.localPosition = localPosition;
            UpdateFrame();
        }

        public void Rotate(MovableMarker sender, Vector2 moveVector)
        {
            Vector2 startPosOnScreen = RectTransformUtility.WorldToScreenPoint(null, sender.transform.position);
            Vector2 markerPos = moveVector + startPosOnScreen;
            // The marker's position in the frame's local space, used as the vector from the
            // frame's origin before the drag.
            Vector2 lastMarkerPos = sender.transform.localPosition;

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.frameRect.GetComponent<RectTransform>(),
                markerPos, null, out localPoint);

            // Tangent of the turn is cross product over dot product of the old and new marker
            // vectors. Example: old (100, 0), new (100, 10) gives 1000/10000, so atan(0.1) is
            // about 5.7 degrees. Atan returns only angles between -90 and 90 degrees for each
            // call.
            float angle = Mathf.Atan((lastMarkerPos.x * localPoint.y - lastMarkerPos.y * localPoint.x) / (lastMarkerPos.x * localPoint.x + lastMarkerPos.y * localPoint.y)) * Mathf.Rad2Deg;
            Quaternion rotation = frameRect.localRotation;
            // Adds the small turn to the current z rotation, so a drag accumulates rotation across
            // calls.
            rotation.eulerAngles += new Vector3(0, 0, angle);
            this.frameRect.localRotation = rotation;
            UpdateFrame();
        }

        /// <summary>
        /// Index 0 and 1 are width and height as fractions of the base rect; 2 and 3 are the local
        /// position in the same fractions. Example: base 800x600 with {0.5, 0.5, 0.1, 0} gives a
        /// 400x300 frame at x 80.
        /// </summary>
        internal void ImplementMaskScales(double[] rectScales)
        {
            frameWidth = (float)(baseImageRect.rect.width * rectScales[0]);
            frameHeight = (float)(baseImageRect.rect.height * rectScales[1]);
            frameRect.localPosition = new Vector3((float)(baseImageRect.rect.width * rectScales[2]), (float)(baseImageRect.rect.height * rectScales[3]), 1);
            UpdateFrame();
        }

        private void UpdateFrame()
        {
            // Sizes as fractions of the base rect. Example: frame 200 on a base 800 wide gives
            // 0.25, and with pivot x 0.5 the anchors span 0.375 to 0.625.
            double scaleX = frameWidth / baseImageRect.rect.width;
            double scaleY = frameHeight / baseImageRect.rect.height;
            Vector3 framePosition = new Vector3(frameRect.localPosition.x / baseImageRect.rect.width, frameRect.localPosition.y / baseImageRect.rect.height, 0);
            // Saved so Update can put the frame back at the same relative spot after the base rect
            // is resized.
            lastNormalPosition = framePosition;

            frameRect.anchorMin = new Vector2((float)(frameRect.pivot.x - scaleX * 0.5), (float)(frameRect.pivot.y - scaleY * 0.5));
            frameRect.anchorMax = new Vector2((float)(frameRect.pivot.x + scaleX * 0.5), (float)(frameRect.pivot.y + scaleY * 0.5));
            // After the anchors change, these calls set sizeDelta so the rect ends up exactly
            // frameWidth by frameHeight.
            frameRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, frameWidth);
            frameRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, frameHeight);
            onUpdateMask.Invoke(scaleX, scaleY, framePosition, frameRect.localRotation);
        }

        internal void ResetFrame()
        {
            // Returns the frame to unrotated, centred and stretched over the whole base rect, with
            // cached size and stored position matching.
            frameRect.localRotation = Quaternion.identity;
            frameRect.localPosition = Vector3.zero;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, baseImageRect.rect.width);
            frameRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, baseImageRect.rect.height);
            frameWidth = frameRect.rect.width;
            frameHeight = frameRect.rect.height;
            lastNormalPosition = Vector3.zero;
        }

        /// <summary>
        /// True only while a Shift key and the left mouse button are both held; it is recomputed
        /// every frame in Update.
        /// </summary>
        internal bool isSaveAspectRatio;
        
        /// <summary>
        /// Whenever the base rect changes size, the frame is moved back to its stored normalised
        /// position, its cached size is read again from the rescaled frame and the minimum size is
        /// rescaled to match.
        /// </summary>
        private void Update()
        {
            isSaveAspectRatio = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && Input.GetKey(KeyCode.Mouse0);
            // Exact float comparison is enough here because the branch only needs to run when
            // layout has produced a different size.
            if (baseImageRect.rect.size.x != lastBaseImageRectSize.x || baseImageRect.rect.size.y != lastBaseImageRectSize.y)
            {
                lastBaseImageRectSize = baseImageRect.rect.size;
                // Repositions from the stored fraction; the size then comes from anchors, which
                // already scale with the base rect.
                frameRect.localPosition = new Vector3(baseImageRect.rect.width * lastNormalPosition.x, baseImageRect.rect.height * lastNormalPosition.y, 0);
                frameWidth = frameRect.rect.width;
                frameHeight = frameRect.rect.height;
                // The minimum size scales with the base rect width, so it is recomputed on every
                // base resize.
                DetermineMinSize();
            }
        }


        /// <summary>
        /// The controller's minimum edge size, converted from originalTextureWidth units into
        /// current preview units.
        /// </summary>
        private float previewMinSize { get { return baseImageRect.rect.width * TransformFrameController.MIN_EDGE_SIZE / originalTextureWidth; } }
        private void DetermineMinSize()
        {
            float minSizeX = previewMinSize;
            float minSizeY = previewMinSize;

            // With the ratio kept, the longer side's minimum is scaled up so the shorter side
            // still meets previewMinSize. Example: frame 100x200 gives k 2, so min height is twice
            // min width.
            if (TransformFrameController.Instance.IsSaveAspectRatio)
            {
                float k = frameHeight / frameWidth;
                if (k >= 1)
                {
                    minSizeY = previewMinSize * k;
                }
                else
                {
                    minSizeX = previewMinSize * (frameWidth / frameHeight);
                }
            }

            frameMinSize = new Vector2(minSizeX, minSizeY);
        }

        /// <summary>
        /// Returns size and local position of target as fractions of targetCanvas. Width and height
        /// are the rect size over the canvas size, and x and y are the local position over the
        /// canvas size. Setting x and y keeps the width and height already set.
        /// </summary>
        internal static Rect GetUvRect(RectTransform target, RectTransform targetCanvas)
        {
            Rect uvRect = new Rect();
            uvRect.xMin = (target.anchorMin.x * targetCanvas.rect.width + target.offsetMin.x) / targetCanvas.rect.width;
            uvRect.yMin = (target.anchorMin.y * targetCanvas.rect.height - target.offsetMin.y) / targetCanvas.rect.height;
            uvRect.width = target.rect.width / targetCanvas.rect.width;
            uvRect.height = target.rect.height / targetCanvas.rect.height;
            uvRect.x = target.localPosition.x / targetCanvas.rect.width;
            uvRect.y = target.localPosition.y / targetCanvas.rect.height;
            return uvRect;
        }
        /// <summary>
        /// Write-only: assigning a rect in base-rect fractions places and sizes frameRect through
        /// SetUvRect.
        /// </summary>
        internal Rect UvRect { set { SetUvRect(value, frameRect); } }
        private void SetUvRect(Rect uvRect, RectTransform target)
        {
            // targetRect is a local copy; it only carries the computed size into frameWidth and
            // frameHeight below.
            Rect targetRect = target.rect;
            targetRect.width = uvRect.width * baseImageRect.rect.width;
            targetRect.height = uvRect.height * baseImageRect.rect.height;
            // Anchors are centred on 0.5 with the uv size as their span. Example: width 0.5 gives
            // anchors 0.25 to 0.75.
            target.anchorMin = new Vector2((1 - uvRect.width) * 0.5f, (1 - uvRect.height) * 0.5f);
            target.anchorMax = new Vector2(uvRect.width + target.anchorMin.x, uvRect.height + target.anchorMin.y);
            // Position is the uv x and y scaled back up by the base rect size, the inverse of
            // GetUvRect.
            target.localPosition = new Vector2(uvRect.x * baseImageRect.rect.width, uvRect.y * baseImageRect.rect.height);

            frameWidth = targetRect.width;
            frameHeight = targetRect.height;

            // Rebuilds anchors around the pivot from the new cached size and raises onUpdateMask.
            UpdateFrame();
        }
        
        /// <summary>
        /// Public so markers can call it at drag start; it only forwards to the inspector-wired
        /// event, as do the three handlers below.
        /// </summary>
        public void OnBeginChangeSize()
        {
            this.onBeginChangeSize.Invoke();
        }
        public void OnEndChangeSize()
        {
            this.onEndChangeSize.Invoke();
        }

        public void OnBeginRotate()
        {
            this.onBeginRotation.Invoke();
        }
        public void OnEndRotate()
        {
            this.onEndRotation.Invoke();
        }

        /// <summary>
        /// Write-only switch that shows or hides all edge and rotate handles together; it does not
        /// touch the frame itself.
        /// </summary>
        public bool IsActive
        {
            set
            {
                for (int i = 0; i < edgeButtons.Length; i++)
                {
                    edgeButtons[i].gameObject.SetActive(value);
                }
                for (int i = 0; i < rotateButtons.Length; i++)
                {
                    rotateButtons[i].gameObject.SetActive(value);
                }
            }
        }
    }
}
