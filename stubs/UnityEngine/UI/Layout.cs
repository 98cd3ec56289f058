// Stand-in for Unity's uGUI auto layout (LayoutElement, LayoutGroup and its kinds, ContentSizeFitter, AspectRatioFitter, RectOffset,
// LayoutRebuilder, LayoutUtility; not rebuilt): components hold their settings; a forced rebuild places the children of layout groups
// plainly from the upper left.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left { get; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; }

        public int horizontal
        {
            get { return left + right; }
        }

        public int vertical
        {
            get { return top + bottom; }
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                Transform t = transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    var child = t.GetChild(i) as RectTransform;
                    if (child != null && child.gameObject.activeInHierarchy)
                    {
                        list.Add(child);
                    }
                }
                return list;
            }
        }

        public virtual float minWidth
        {
            get { return padding.horizontal; }
        }

        public virtual float minHeight
        {
            get { return padding.vertical; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }

        public abstract float preferredWidth { get; }

        public abstract float preferredHeight { get; }

        internal abstract void ArrangeChildren();

        protected static void PlaceChild(RectTransform child, float x, float y, float width, float height)
        {
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            child.sizeDelta = new Vector2(width, height);
            Vector2 pivot = child.pivot;
            child.anchoredPosition = new Vector2(x + width * pivot.x, -y - height * (1f - pivot.y));
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
        }

        protected abstract bool isVertical { get; }

        private float TotalPreferred(int axis)
        {
            List<RectTransform> children = rectChildren;
            bool along = (axis == 1) == isVertical;
            float total = 0f;
            for (int i = 0; i < children.Count; i++)
            {
                float size = LayoutUtility.GetPreferredSize(children[i], axis);
                total = along ? total + size : Mathf.Max(total, size);
            }
            if (along && children.Count > 1)
            {
                total += spacing * (children.Count - 1);
            }
            return total + (axis == 0 ? padding.horizontal : padding.vertical);
        }

        public override float preferredWidth
        {
            get { return TotalPreferred(0); }
        }

        public override float preferredHeight
        {
            get { return TotalPreferred(1); }
        }

        internal override void ArrangeChildren()
        {
            Rect rect = rectTransform.rect;
            float innerWidth = rect.width - padding.horizontal;
            float innerHeight = rect.height - padding.vertical;
            float position = isVertical ? padding.top : padding.left;
            // Children take their preferred size and fill the group across its direction (Unity's defaults:
            // child size controlled and force-expanded).
            foreach (RectTransform child in rectChildren)
            {
                float width = LayoutUtility.GetPreferredSize(child, 0);
                float height = LayoutUtility.GetPreferredSize(child, 1);
                if (isVertical)
                {
                    PlaceChild(child, padding.left, position, innerWidth, height);
                    position += height + spacing;
                }
                else
                {
                    PlaceChild(child, position, padding.top, width, innerHeight);
                    position += width + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical
        {
            get { return false; }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical
        {
            get { return true; }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [SerializeField]
        protected int m_ConstraintCount = 2;
        public Vector2 cellSize { get; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }

        private int ColumnCount(int childCount, float width)
        {
            if (constraint == Constraint.FixedColumnCount)
            {
                return m_ConstraintCount;
            }
            if (constraint == Constraint.FixedRowCount)
            {
                return Mathf.Max(1, Mathf.CeilToInt(childCount / (float)m_ConstraintCount));
            }
            float step = cellSize.x + spacing.x;
            return step <= 0f ? Mathf.Max(1, childCount) : Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / step));
        }

        public override float preferredWidth
        {
            get
            {
                int count = rectChildren.Count;
                int columns = constraint == Constraint.Flexible ? Mathf.CeilToInt(Mathf.Sqrt(count)) : ColumnCount(count, 0f);
                return padding.horizontal + (cellSize.x + spacing.x) * columns - spacing.x;
            }
        }

        public override float preferredHeight
        {
            get
            {
                int count = rectChildren.Count;
                int columns = ColumnCount(count, rectTransform.rect.width);
                int rows = Mathf.CeilToInt(count / (float)Mathf.Max(1, columns));
                return padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            }
        }

        internal override void ArrangeChildren()
        {
            List<RectTransform> children = rectChildren;
            int columns = ColumnCount(children.Count, rectTransform.rect.width);
            for (int i = 0; i < children.Count; i++)
            {
                int column = i % columns;
                int row = i / columns;
                PlaceChild(children[i], padding.left + column * (cellSize.x + spacing.x), padding.top + row * (cellSize.y + spacing.y), cellSize.x, cellSize.y);
            }
        }
    }

    // Fit modes and aspect modes are never set, so both keep Unity's defaults (Unconstrained, None) and
    // leave the rect as it is.
    public class ContentSizeFitter : UIBehaviour
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        [SerializeField]
        private float m_AspectRatio = 1f;

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (LayoutGroup group in layoutRoot.GetComponents<LayoutGroup>())
            {
                if (group.isActiveAndEnabled)
                {
                    group.ArrangeChildren();
                }
            }
            for (int i = 0; i < layoutRoot.childCount; i++)
            {
                var child = layoutRoot.GetChild(i) as RectTransform;
                if (child != null)
                {
                    ForceRebuildLayoutImmediate(child);
                }
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null)
            {
                return;
            }
            RectTransform root = rect;
            for (var parent = rect.parent as RectTransform; parent != null && parent.GetComponent<LayoutGroup>() != null; parent = parent.parent as RectTransform)
            {
                root = parent;
            }
            ForceRebuildLayoutImmediate(root);
        }
    }

    public static class LayoutUtility
    {
        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (ILayoutElement layoutComp in rect.GetComponents<ILayoutElement>())
            {
                if (layoutComp is Behaviour && !((Behaviour)layoutComp).isActiveAndEnabled)
                {
                    continue;
                }
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }
                float prop = property(layoutComp);
                if (prop < 0f)
                {
                    continue;
                }
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                }
                else if (prop > min)
                {
                    min = prop;
                }
            }
            return min;
        }

        private static bool HasLayoutElement(RectTransform rect)
        {
            foreach (ILayoutElement layoutComp in rect.GetComponents<ILayoutElement>())
            {
                if (!(layoutComp is Behaviour) || ((Behaviour)layoutComp).isActiveAndEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        }

        // A rect with no layout element at all measures as its own size (the stand-in's fallback).
        public static float GetPreferredWidth(RectTransform rect)
        {
            if (rect != null && !HasLayoutElement(rect))
            {
                return rect.rect.width;
            }
            return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            if (rect != null && !HasLayoutElement(rect))
            {
                return rect.rect.height;
            }
            return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        }
    }
}
