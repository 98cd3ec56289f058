/*
 * Moves a transform among its siblings according to a comparison, with an ordinal name comparison
 * provided.
 */
using UnityEngine;
using System;

namespace FastVSL.Utils.UI
{
    public static class TransformExtend
    {
        public static void SortByName(this Transform transform)
        {
            Sort(transform, (firstObject, secondObject) => string.Compare(firstObject.name, secondObject.name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Moves the transform in front of the first sibling, scanning from index 0, that compares
        /// greater than or equal to it. When the scan reaches the transform itself, a zero result
        /// stops it there. For example, with siblings A, C, B, sorting B stops at C and gives A, B,
        /// C. If no sibling matches, the index is childCount, which moves the transform to the end.
        /// </summary>
        public static void Sort(this Transform transform, Comparison<Transform> comparison)
        {
            int siblingIndex = transform.parent.childCount;
            for (int i = 0; i < transform.parent.childCount; i++)
            {
                Transform child = transform.parent.GetChild(i);
                if (child == null)
                {
                    continue;
                }
                if (comparison(child, transform) >= 0)
                {
                    siblingIndex = i;
                    break;
                }
            }
            transform.SetSiblingIndex(siblingIndex);
        }
    }
}
