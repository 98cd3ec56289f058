/*
 * Resizes a GridLayoutGroup's fixed column or row count so the cells fit the viewport whenever
 * this object's rect changes size. Start copies the layout's cell size, spacing and padding into
 * fields, and each dimension change schedules UpdateGridContentSize 0.1 seconds later. That method
 * works out how many cells fit along the constrained axis. When flexibleSpacing is set, it also
 * spreads the leftover space evenly as spacing. Start should run before the first update, or the
 * default sizes below are used instead of the layout's.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.Dashboard
{
    public class GridContentManager : MonoBehaviour
    {
        #region field inspector

        [SerializeField]
        bool flexibleSpacing;

        [SerializeField]
        GridLayoutGroup gridLayout;

        [FormerlySerializedAs("contentTransform")] [SerializeField]
        RectTransform viewportTransform;
        
        [SerializeField]
        float
            minSpacing = 5;

        #endregion
        
        /// <summary>
        /// These defaults only apply until Start overwrites them with the layout's real values.
        /// </summary>
        float gridElementHeight = 225;
        
        float gridElementWidth = 275;
        
        float offsetHeight = 35;
        
        float offsetWidth = 35;

        float horizontalPadding;

        float verticalPadding;

        public void Start()
        {
            // The values are cached once, so later edits to the layout's cell size or padding are
            // not seen here.
            gridElementWidth = gridLayout.cellSize.x;
            gridElementHeight = gridLayout.cellSize.y;
            offsetWidth = gridLayout.spacing.x;
            offsetHeight = gridLayout.spacing.y;
            horizontalPadding = gridLayout.padding.left + gridLayout.padding.right;
            verticalPadding = gridLayout.padding.top + gridLayout.padding.bottom;
        }

        public void OnRectTransformDimensionsChange()
        {
            // Invoke looks the method up by its name string, so renaming UpdateGridContentSize
            // breaks this without a compile error. Each size change queues its own call.
            Invoke("UpdateGridContentSize", .1f);
        }

        private void UpdateGridContentSize()
        {
            if (gridLayout.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                var count = 1;

                if (flexibleSpacing)
                {
                    // At least one column is kept, and each further column needs a cell plus
                    // minSpacing. Example: width 1000, cell 275, padding 20, minSpacing 5 gives
                    // (1000-275-20)/280 = 2.51, which truncates to 2, so count = 3.
                    count += (int) ((viewportTransform.rect.width - gridElementWidth - horizontalPadding) / (gridElementWidth + minSpacing));

                    gridLayout.constraintCount = count;

                    // Continuing the example: 1000 - 275*3 - 20 = 155 px is left over, and spread
                    // across 2 gaps that is 77.5 px of spacing.
                    float deltaWidth = viewportTransform.rect.width - gridElementWidth * count - horizontalPadding;

                    // With one column there is no gap to spread, so the minimum spacing is kept.
                    var singleSpacing = count > 1 ? deltaWidth / (count - 1) : minSpacing;
                    gridLayout.spacing = new Vector2(singleSpacing, gridLayout.spacing.y);
                }
                else
                {
                    // This uses the spacing cached in Start, not minSpacing, so the layout's own
                    // gap stays fixed.
                    count += (int)((viewportTransform.rect.width - gridElementWidth - horizontalPadding) / (gridElementWidth + offsetWidth));

                    gridLayout.constraintCount = count;
                }

            }
            else if (gridLayout.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                var count = 1;
                if (flexibleSpacing)
                {
                    // This is the same fit calculation as for columns, but uses height and
                    // vertical padding for a fixed row count.
                    count += (int)((viewportTransform.rect.height - gridElementHeight - verticalPadding)/ (gridElementHeight + minSpacing));

                    gridLayout.constraintCount = count;

                    float deltaHeight = viewportTransform.rect.height - gridElementHeight * count - verticalPadding;

                    var singleSpacing = count > 1 ? deltaHeight / (count - 1) : minSpacing;

                    gridLayout.spacing = new Vector2(gridLayout.spacing.x, singleSpacing);
                }
                else
                {
                    // Rows are fitted with the layout's original vertical spacing from Start.
                    count += (int)((viewportTransform.rect.height - gridElementHeight - verticalPadding) / (gridElementHeight + offsetHeight));
                    gridLayout.constraintCount = count;
                }

            }
        }
    }
}
