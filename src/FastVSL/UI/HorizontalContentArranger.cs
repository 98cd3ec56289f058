/*
 * Moves a rect's horizontal pivot depending on whether it is narrower than its parent.
 */
using UnityEngine;

namespace FastVSL.UI
{
    public class HorizontalContentArranger : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _rect;
        [SerializeField]
        private float _minPivotX = 0f;
        [SerializeField]
        private float _magPivotX;

        /// <summary>
        /// Unity calls this when this object's RectTransform dimensions change.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if(_rect == null || _rect.parent == null)
            {
                return;
            }

            RectTransform parentRect = _rect.parent.GetComponent<RectTransform>();
            if(parentRect == null)
            {
                return;
            }

            // Narrower than the parent uses _minPivotX, e.g. 0 keeps the left edge in place; as
            // wide or wider uses _magPivotX; the y pivot is kept.
            _rect.pivot = new Vector2(_rect.rect.width < parentRect.rect.width ? _minPivotX : _magPivotX, _rect.pivot.y);
        }
    }
}
