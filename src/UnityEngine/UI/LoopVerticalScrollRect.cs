/*
 * Vertical variant of LoopScrollRect that measures items along y. On each UpdateItems call it adds
 * or removes items at the bottom and the top so the content covers the viewport. Item sizes
 * include content spacing, and a grid layout must use a fixed column count.
 */
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Infinite Vertical Scroll Rect, works in conjunction with LoopScrollRect
    /// </summary>
    [AddComponentMenu("UI/Loop Vertical Scroll Rect", 51)]
    [DisallowMultipleComponent]
    public class LoopVerticalScrollRect : LoopScrollRect {
        public LoopVerticalScrollRect() { }

        /// <summary>
        /// Height of one step: spacing plus the grid cell height, or the item's preferred height
        /// without a grid. Spacing 10 and a cell height of 100 give 110.
        /// </summary>
        protected override float GetSize(RectTransform item) {
            float size = contentSpacing;
            if(m_GridLayout != null) {
                size += m_GridLayout.cellSize.y;
            } else {
                size += LayoutUtility.GetPreferredHeight(item);
            }
            return size;
        }

        protected override float GetDimension(Vector2 vector) {
            return vector.y;
        }

        protected override Vector2 GetVector(float value) {
            return new Vector2(0, value);
        }

        protected override void Awake() {
            base.Awake();
            // Set after base.Awake, so it replaces whatever the base class set.
            directionSign = -1;
            var etxGridLoutGroup = content.GetComponent<GridLayoutGroup>();
            // Only FixedColumnCount is accepted; any other constraint is logged as an error, but
            // the component keeps running.
            if(etxGridLoutGroup != null && etxGridLoutGroup.constraint != GridLayoutGroup.Constraint.FixedColumnCount) {
                Debug.LogError("[LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint");
            }
        }

        protected override bool UpdateItems(Bounds viewBounds, Bounds contentBounds) {
            bool updated = false;

            // Check if items should be added to or removed from the bottom
            // Add to the bottom
            if(viewBounds.min.y < contentBounds.min.y) {
                float size = NewItemAtEnd();
                float totalSize = size;
                // Content bounds are not recomputed inside the loop; totalSize stands for the
                // growth so far. With the view bottom at -500, the content bottom at -300 and
                // items 120 tall: after one item -500 < -420, so another is added; after two, -500
                // < -540 fails and the loop stops. A size of 0 also ends it.
                while(size > 0 && viewBounds.min.y < contentBounds.min.y - totalSize) {
                    size = NewItemAtEnd();
                    totalSize += size;
                }
                if(totalSize > 0) updated = true;
            }
            // Delete from the bottom
            else if(viewBounds.min.y > contentBounds.min.y + threshold) {
                // Removal starts only once the gap is larger than threshold, so items within
                // threshold of the edge are kept.
                float size = DeleteItemAtEnd();
                float totalSize = size;
                while(size > 0 && viewBounds.min.y > contentBounds.min.y + threshold + totalSize) {
                    size = DeleteItemAtEnd();
                    totalSize += size;
                }
                if(totalSize > 0) updated = true;
            }
            // Check if items should be added to or removed from the top
            // Add to the top
            if(viewBounds.max.y > contentBounds.max.y) {
                float size = NewItemAtStart();
                float totalSize = size;
                while(size > 0 && viewBounds.max.y > contentBounds.max.y + totalSize) {
                    size = NewItemAtStart();
                    totalSize += size;
                }
                if(totalSize > 0) updated = true;
            }
            // Delete from the top
            else if(viewBounds.max.y < contentBounds.max.y - threshold) {
                float size = DeleteItemAtStart();
                float totalSize = size;
                while(size > 0 && viewBounds.max.y < contentBounds.max.y - threshold - totalSize) {
                    size = DeleteItemAtStart();
                    totalSize += size;
                }
                if(totalSize > 0) updated = true;
            }
            // True if any item was added or removed at either end.
            return updated;
        }
    }
}
