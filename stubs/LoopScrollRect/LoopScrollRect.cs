// Stand-in for the LoopScrollRect library (qiankanglai/LoopScrollRect, in the modified form this project's LoopVerticalScrollRect and
// LoopScrollViewController use; not rebuilt): a ScrollRect-like view whose content holds cells for items [ItemTypeStart, ItemTypeEnd),
// taken from prefabSource, filled by dataSource, and added or returned at the ends as the view scrolls. Plain version: the content is
// sized along the scroll axis from its cells, no inertia or elastic spring, normalized positions map onto item indices.
using System;
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LoopScrollDataSource
    {
        public abstract void ProvideData(Transform transform, int idx);
    }

    public abstract class LoopScrollPrefabSource
    {
        public virtual GameObject GetObject(int index)
        {
            return null;
        }

        public abstract void ReturnObject(Transform trans);
    }

    public abstract class LoopScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        private const int MaxCells = 1000;

        [HideInInspector]
        [NonSerialized]
        public LoopScrollPrefabSource prefabSource;

        [HideInInspector]
        [NonSerialized]
        public LoopScrollDataSource dataSource;

        public int totalCount;
        public float threshold;

        protected int itemTypeStart;
        protected int itemTypeEnd;
        protected int directionSign;

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_Viewport;

        protected GridLayoutGroup m_GridLayout;
        private float m_ContentSpacing = -1f;
        private int m_ContentConstraintCount;
        private Bounds m_ViewBounds;
        private Bounds m_ContentBounds;
        private bool m_Dragging;

        protected LoopScrollRect()
        {
        }

        protected abstract float GetSize(RectTransform item);

        protected abstract float GetDimension(Vector2 vector);

        protected abstract Vector2 GetVector(float value);

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;

        public int ItemTypeStart
        {
            get { return itemTypeStart; }
        }

        public int ItemTypeEnd
        {
            get { return itemTypeEnd; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        protected float contentSpacing
        {
            get
            {
                if (m_ContentSpacing >= 0)
                {
                    return m_ContentSpacing;
                }
                m_ContentSpacing = 0;
                if (content != null)
                {
                    var layout = content.GetComponent<HorizontalOrVerticalLayoutGroup>();
                    if (layout != null)
                    {
                        m_ContentSpacing = layout.spacing;
                    }
                    m_GridLayout = content.GetComponent<GridLayoutGroup>();
                    if (m_GridLayout != null)
                    {
                        m_ContentSpacing = Mathf.Abs(GetDimension(m_GridLayout.spacing));
                    }
                }
                return m_ContentSpacing;
            }
        }

        protected int contentConstraintCount
        {
            get
            {
                if (m_ContentConstraintCount > 0)
                {
                    return m_ContentConstraintCount;
                }
                m_ContentConstraintCount = 1;
                if (content != null)
                {
                    var grid = content.GetComponent<GridLayoutGroup>();
                    if (grid != null && grid.constraint != GridLayoutGroup.Constraint.Flexible)
                    {
                        m_ContentConstraintCount = grid.constraintCount;
                    }
                }
                return m_ContentConstraintCount;
            }
        }

        private int axis
        {
            get { return directionSign == -1 ? 1 : 0; }
        }

        // How far the content has moved forward along the scroll direction.
        private float ScrolledDistance()
        {
            Vector2 forward = GetVector(1f);
            Vector2 position = content.anchoredPosition;
            return position.x * forward.x + position.y * forward.y;
        }

        private void SetScrolledDistance(float distance)
        {
            Vector2 position = content.anchoredPosition;
            Vector2 forward = GetVector(1f);
            if (forward.x != 0)
            {
                position.x = distance * forward.x;
            }
            if (forward.y != 0)
            {
                position.y = distance * forward.y;
            }
            content.anchoredPosition = position;
        }

        public override bool IsActive()
        {
            return base.IsActive() && m_Content != null;
        }

        public void ClearCells()
        {
            itemTypeStart = 0;
            itemTypeEnd = 0;
            totalCount = 0;
            ReturnAllCells();
            UpdateContentSize();
        }

        public void RefreshCells()
        {
            if (!isActiveAndEnabled || content == null)
            {
                return;
            }
            itemTypeEnd = itemTypeStart;
            for (int i = 0; i < content.childCount; i++)
            {
                if (totalCount < 0 || itemTypeEnd < totalCount)
                {
                    dataSource.ProvideData(content.GetChild(i), itemTypeEnd);
                    itemTypeEnd++;
                }
                else
                {
                    int before = content.childCount;
                    prefabSource.ReturnObject(content.GetChild(i));
                    if (content.childCount < before)
                    {
                        i--;
                    }
                }
            }
            UpdateContentSize();
        }

        public void RefillCells(int offset = 0)
        {
            if (prefabSource == null || content == null)
            {
                return;
            }
            itemTypeStart = offset;
            if (totalCount >= 0 && itemTypeStart >= totalCount)
            {
                itemTypeStart = Mathf.Max(0, totalCount - 1);
            }
            itemTypeStart = Mathf.Max(0, itemTypeStart / contentConstraintCount * contentConstraintCount);
            itemTypeEnd = itemTypeStart;
            ReturnAllCells();
            float sizeToFill = Mathf.Abs(GetDimension(viewRect.rect.size));
            float sizeFilled = 0;
            while (true)
            {
                int before = itemTypeEnd;
                sizeFilled += NewItemAtEnd();
                if (itemTypeEnd == before || (sizeFilled > 0 && sizeFilled >= sizeToFill))
                {
                    break;
                }
            }
            SetScrolledDistance(0f);
            UpdateBounds(false);
        }

        private void ReturnAllCells()
        {
            if (content == null || prefabSource == null)
            {
                return;
            }
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                prefabSource.ReturnObject(content.GetChild(i));
            }
        }

        private RectTransform InstantiateNextItem(int itemIdx)
        {
            GameObject go = prefabSource.GetObject(itemIdx);
            var nextItem = go.transform as RectTransform;
            nextItem.SetParent(content, false);
            nextItem.gameObject.SetActive(true);
            dataSource.ProvideData(nextItem, itemIdx);
            return nextItem;
        }

        protected float NewItemAtStart()
        {
            if ((totalCount >= 0 && itemTypeStart - contentConstraintCount < 0) || content.childCount >= MaxCells)
            {
                return 0;
            }
            float size = 0;
            for (int i = 0; i < contentConstraintCount; i++)
            {
                itemTypeStart--;
                RectTransform newItem = InstantiateNextItem(itemTypeStart);
                newItem.SetAsFirstSibling();
                size = Mathf.Max(GetSize(newItem), size);
            }
            threshold = Mathf.Max(threshold, size * 1.5f);
            UpdateContentSize();
            content.anchoredPosition += GetVector(size);
            return size;
        }

        protected float DeleteItemAtStart()
        {
            if ((totalCount >= 0 && itemTypeEnd >= totalCount - 1) || content.childCount == 0)
            {
                return 0;
            }
            float size = 0;
            for (int i = 0; i < contentConstraintCount; i++)
            {
                var oldItem = content.GetChild(0) as RectTransform;
                size = Mathf.Max(GetSize(oldItem), size);
                prefabSource.ReturnObject(oldItem);
                itemTypeStart++;
                if (content.childCount == 0)
                {
                    break;
                }
            }
            UpdateContentSize();
            content.anchoredPosition -= GetVector(size);
            return size;
        }

        protected float NewItemAtEnd()
        {
            if ((totalCount >= 0 && itemTypeEnd >= totalCount) || content.childCount >= MaxCells)
            {
                return 0;
            }
            float size = 0;
            int count = contentConstraintCount - content.childCount % contentConstraintCount;
            for (int i = 0; i < count; i++)
            {
                RectTransform newItem = InstantiateNextItem(itemTypeEnd);
                size = Mathf.Max(GetSize(newItem), size);
                itemTypeEnd++;
                if (totalCount >= 0 && itemTypeEnd >= totalCount)
                {
                    break;
                }
            }
            threshold = Mathf.Max(threshold, size * 1.5f);
            UpdateContentSize();
            return size;
        }

        protected float DeleteItemAtEnd()
        {
            if ((totalCount >= 0 && itemTypeStart < contentConstraintCount) || content.childCount == 0)
            {
                return 0;
            }
            float size = 0;
            for (int i = 0; i < contentConstraintCount; i++)
            {
                var oldItem = content.GetChild(content.childCount - 1) as RectTransform;
                size = Mathf.Max(GetSize(oldItem), size);
                prefabSource.ReturnObject(oldItem);
                itemTypeEnd--;
                if (itemTypeEnd % contentConstraintCount == 0 || content.childCount == 0)
                {
                    break;
                }
            }
            UpdateContentSize();
            return size;
        }

        // The content's length along the scroll axis follows its cells (a ContentSizeFitter, when present, does it in the rebuild).
        private void UpdateContentSize()
        {
            if (content == null)
            {
                return;
            }
            var fitter = content.GetComponent<ContentSizeFitter>();
            if (fitter == null || !fitter.isActiveAndEnabled)
            {
                float length = 0;
                int perRow = contentConstraintCount;
                for (int i = 0; i < content.childCount; i += perRow)
                {
                    var item = content.GetChild(i) as RectTransform;
                    if (item != null && item.gameObject.activeSelf)
                    {
                        length += GetSize(item);
                    }
                }
                if (content.childCount > 0)
                {
                    length -= contentSpacing;
                }
                var layout = content.GetComponent<LayoutGroup>();
                if (layout != null)
                {
                    length += axis == 1 ? layout.padding.vertical : layout.padding.horizontal;
                }
                content.SetSizeWithCurrentAnchors(axis == 1 ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal, Mathf.Max(0, length));
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }

        public void EnsureLayoutHasRebuilt()
        {
            if (content != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            }
        }

        public void UpdateBoundsDirty(bool updateItems)
        {
            UpdateBounds(updateItems);
        }

        protected void UpdateBounds(bool updateItems = false)
        {
            if (!UIGeometry.GetBounds(viewRect, m_Content, out m_ViewBounds, out m_ContentBounds))
            {
                return;
            }
            if (updateItems && prefabSource != null && dataSource != null && UpdateItems(m_ViewBounds, m_ContentBounds))
            {
                UIGeometry.GetBounds(viewRect, m_Content, out m_ViewBounds, out m_ContentBounds);
            }
        }

        /// <summary>
        /// Returns false in this stub, so cells are added or removed while scrolling only if a
        /// subclass overrides it. The library declares this method abstract, so every concrete
        /// scroll rect must supply it.
        /// </summary>
        protected virtual bool UpdateItems(Bounds viewBounds, Bounds contentBounds)
        {
            return false;
        }

        public void SrollToCell(int index, float speed)
        {
            if (totalCount >= 0 && (index < 0 || index >= totalCount))
            {
                Debug.LogWarning(string.Format("invalid index {0}", index));
                return;
            }
            if (speed <= 0)
            {
                Debug.LogWarning(string.Format("invalid speed {0}", speed));
                return;
            }
            StopAllCoroutines();
            StartCoroutine(ScrollToCellCoroutine(index, speed));
        }

        private IEnumerator ScrollToCellCoroutine(int index, float speed)
        {
            bool needMoving = true;
            while (needMoving)
            {
                yield return null;
                if (m_Dragging || content == null)
                {
                    continue;
                }
                float step = Time.deltaTime * speed;
                float move;
                if (index < itemTypeStart)
                {
                    move = -step;
                }
                else if (index >= itemTypeEnd)
                {
                    move = step;
                }
                else
                {
                    float offset = OffsetToCell(index);
                    if (Mathf.Abs(offset) <= step)
                    {
                        move = offset;
                        needMoving = false;
                    }
                    else
                    {
                        move = Mathf.Sign(offset) * step;
                    }
                }
                if (move != 0)
                {
                    content.anchoredPosition += GetVector(move);
                }
                UpdateBounds(true);
            }
        }

        // Distance to move forward so that the cell's leading edge meets the view's leading edge.
        private float OffsetToCell(int index)
        {
            var item = content.GetChild(Mathf.Clamp(index - itemTypeStart, 0, content.childCount - 1)) as RectTransform;
            Bounds view, itemBounds;
            if (item == null || !UIGeometry.GetBounds(viewRect, item, out view, out itemBounds))
            {
                return 0;
            }
            return directionSign == -1 ? view.max.y - itemBounds.max.y : itemBounds.min.x - view.min.x;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            EnsureLayoutHasRebuilt();
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }
                delta.x = 0;
            }
            if (horizontal && !vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }
                delta.y = 0;
            }
            SetContentAnchoredPosition(content.anchoredPosition + delta * scrollSensitivity);
        }

        /// <summary>
        /// Every move pulls the content back inside the view right away, as ScrollRect's Clamped
        /// movement type would. The library's version only sets the position and updates bounds. It
        /// leaves clamping or the elastic return to the drag, scroll and LateUpdate handlers,
        /// depending on the movement type.
        /// </summary>
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal)
            {
                position.x = content.anchoredPosition.x;
            }
            if (!vertical)
            {
                position.y = content.anchoredPosition.y;
            }
            if (position == content.anchoredPosition)
            {
                return;
            }
            content.anchoredPosition = position;
            UpdateBounds(true);
            Vector2 offset = UIGeometry.CalculateOffset(m_ViewBounds, m_ContentBounds, horizontal, vertical);
            if (offset != Vector2.zero)
            {
                content.anchoredPosition += offset;
                UpdateBounds(true);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive())
            {
                m_Dragging = true;
            }
        }

        /// <summary>
        /// The content moves by the event's screen-space delta added straight to its anchored
        /// position. Unity's ScrollRect, which the library follows here, instead converts the
        /// pointer into the view's local space and measures from where the drag began. So under a
        /// scaled canvas this stub moves a different distance per pixel.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Dragging && eventData.button == PointerEventData.InputButton.Left && IsActive())
            {
                SetContentAnchoredPosition(content.anchoredPosition + eventData.delta);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Dragging = false;
            }
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            base.OnDisable();
        }

        /// <summary>
        /// Only bounds and cells are refreshed here. There are no scrollbars to update and no
        /// value-changed event is raised, while the library's LateUpdate also updates its
        /// scrollbars and invokes onValueChanged when the content has moved.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (content == null)
            {
                return;
            }
            UpdateBounds(true);
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // 0 at the first item, 1 at the last, estimated from the average cell length.
        private float GetNormalizedPosition(int forAxis)
        {
            if (forAxis != axis || content == null || totalCount <= 0 || itemTypeEnd <= itemTypeStart)
            {
                return 0.5f;
            }
            float elementSize = Mathf.Abs(GetDimension(content.rect.size)) / (itemTypeEnd - itemTypeStart);
            float hidden = elementSize * totalCount - Mathf.Abs(GetDimension(viewRect.rect.size));
            float scrolled = elementSize * itemTypeStart + ScrolledDistance();
            if (hidden <= 0)
            {
                return scrolled > 0 ? 1f : 0f;
            }
            return scrolled / hidden;
        }

        private void SetNormalizedPosition(float value, int forAxis)
        {
            if (forAxis != axis || content == null || totalCount <= 0 || itemTypeEnd <= itemTypeStart)
            {
                return;
            }
            float elementSize = Mathf.Abs(GetDimension(content.rect.size)) / (itemTypeEnd - itemTypeStart);
            float hidden = Mathf.Max(0, elementSize * totalCount - Mathf.Abs(GetDimension(viewRect.rect.size)));
            float target = value * hidden;
            if (elementSize > 0)
            {
                int targetIndex = Mathf.FloorToInt(target / elementSize);
                if (targetIndex < itemTypeStart || targetIndex >= itemTypeEnd)
                {
                    RefillCells(Mathf.Clamp(targetIndex, 0, totalCount - 1));
                }
            }
            SetScrolledDistance(target - elementSize * itemTypeStart);
            UpdateBounds(true);
        }
    }
}
