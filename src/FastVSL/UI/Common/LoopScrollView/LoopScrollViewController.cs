/*
 * Abstract base that connects a LoopScrollRect to a cell source supplied by a subclass and
 * recycles cell views. Awake installs two nested adapters. One forwards data binding to
 * DataSource; the other asks DataSource for cells and, when the scroll rect hands cells back,
 * parks them under a hidden object and queues them by reuse identifier for DequeueReusableCell.
 * Refreshes and scroll nudges go through ScrollRectUpdater. Between BeginUpdate and FinishUpdate,
 * RefreshCells and UpdateScroll only set flags that a single Commit applies; outside that pair
 * each call commits at once.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FastVSL.Utils;

namespace FastVSL.UI.Common.LoopScrollView
{
    public abstract class LoopScrollViewController : MonoBehaviour
    {
        /// <summary>
        /// One queue per reuse identifier; a null identifier is stored and looked up as the empty
        /// string.
        /// </summary>
        private readonly IDictionary<string, Queue<ILoopScrollViewCell>> _reusedCellPool;
        [CanBeNull]
        private ScrollRectUpdater _scrollRectUpdater;

        protected abstract LoopScrollRect ScrollRect { get; }
        protected abstract ILoopScrollViewDataSource DataSource { get; }

        protected LoopScrollViewController()
        {
            _reusedCellPool = new Dictionary<string, Queue<ILoopScrollViewCell>>();
        }

        protected virtual void Awake()
        {
            // Outside play mode no adapters are installed.
            if (!Application.isPlaying)
            {
                return;
            }

            ScrollRect.dataSource = new LoopScrollViewCellDataSource(this);
            ScrollRect.prefabSource = new LoopScrollViewCellPrefabSource(this);
        }

        private void EnqueueReusableCell([NotNull] ILoopScrollViewCell viewCell)
        {
            var identifier = viewCell.ReuseIdentifier ?? string.Empty;
            Queue<ILoopScrollViewCell> queue;

            if (!_reusedCellPool.ContainsKey(identifier))
            {
                queue = new Queue<ILoopScrollViewCell>();
                _reusedCellPool.Add(identifier, queue);
            }
            else
            {
                queue = _reusedCellPool[identifier];
            }

            queue.Enqueue(viewCell);
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                // The resize handler queues UpdateScroll on the main thread and only while the
                // object is active in the hierarchy.
                TaskUtil.RunSafeInMainThread(UpdateScroll);
            }
        }

        /// <summary>
        /// Returns null when nothing is pooled under the identifier, so callers must then create a
        /// new cell.
        /// </summary>
        public ILoopScrollViewCell DequeueReusableCell(string withIdentifier = null)
        {
            var identifier = withIdentifier ?? string.Empty;

            if (!_reusedCellPool.ContainsKey(identifier))
            {
                return null;
            }

            var queue = _reusedCellPool[identifier];

            return queue.Count != 0 ? queue.Dequeue() : null;
        }

        /// <summary>
        /// Opens a batch; a second call before FinishUpdate replaces the pending updater and its
        /// flags.
        /// </summary>
        protected void BeginUpdate()
        {
            _scrollRectUpdater = new ScrollRectUpdater(ScrollRect);
        }

        /// <summary>
        /// Must follow BeginUpdate; it applies the batched flags in one Commit and closes the
        /// batch.
        /// </summary>
        protected void FinishUpdate()
        {
            _scrollRectUpdater.Commit();
            _scrollRectUpdater = null;
        }

        protected void UpdateScroll()
        {
            if (_scrollRectUpdater != null)
            {
                _scrollRectUpdater.IsNeedToUpdateScroll = true;

                return;
            }

            var updater = new ScrollRectUpdater(ScrollRect) { IsNeedToUpdateScroll = true };

            updater.Commit();
        }

        /// <summary>
        /// Does nothing for a negative current count or an unchanged count. Going from or to zero
        /// refills from index 0; for example, 0 to 5 refills, while 5 to 8 only nudges the scroll.
        /// </summary>
        protected void SetCellCount(int totalCount)
        {
            var scrollRect = ScrollRect;

            if (scrollRect.totalCount < 0)
            {
                return;
            }

            if (scrollRect.totalCount == totalCount)
            {
                return;
            }

            var previousCount = scrollRect.totalCount;

            scrollRect.totalCount = totalCount;

            if (previousCount == 0 || totalCount == 0)
            {
                ScrollRect.RefillCells(0);
            }

            UpdateScroll();
        }

        /// <summary>
        /// The count is decremented only while positive. Cells are refreshed only when the index
        /// lies between ItemTypeStart and ItemTypeEnd.
        /// </summary>
        protected void DidCellRemoved(int index)
        {
            var scrollRect = ScrollRect;

            if (scrollRect.totalCount > 0)
            {
                scrollRect.totalCount--;
            }

            if (index >= scrollRect.ItemTypeStart && index <= scrollRect.ItemTypeEnd)
            {
                RefreshCells();
            }

            UpdateScroll();
        }

        /// <summary>
        /// Increments from zero as well, since only negative counts are skipped.
        /// </summary>
        protected void DidCellInserted(int index)
        {
            var scrollRect = ScrollRect;

            if (scrollRect.totalCount >= 0)
            {
                scrollRect.totalCount++;
            }

            if (index >= scrollRect.ItemTypeStart && index <= scrollRect.ItemTypeEnd)
            {
                RefreshCells();
            }
            UpdateScroll();
        }

        protected void RefreshCells()
        {
            if (_scrollRectUpdater != null)
            {
                _scrollRectUpdater.IsNeedToRefreshCells = true;
            }
            else
            {
                var updater = new ScrollRectUpdater(ScrollRect) { IsNeedToRefreshCells = true };

                updater.Commit();
            }
        }

        /// <summary>
        /// Scroll positions are reset to 0 on both axes after the cells are cleared.
        /// </summary>
        protected void ClearCells()
        {
            ScrollRect.ClearCells();
            ScrollRect.horizontalNormalizedPosition = 0f;
            ScrollRect.verticalNormalizedPosition = 0f;
        }

        private class ScrollRectUpdater
        {
            /// <summary>
            /// Size of the synthetic scroll step fed to OnScroll on each enabled axis.
            /// </summary>
            private const float _SCROLL_STEP_THRESHOLD = 0.1f;

            private readonly LoopScrollRect _scrollRect;
            public bool IsNeedToRefreshCells;
            public bool IsNeedToUpdateScroll;

            public ScrollRectUpdater([NotNull] LoopScrollRect scrollRect)
            {
                _scrollRect = scrollRect;
            }

            /// <summary>
            /// Refresh runs first. If it extended ItemTypeEnd while ItemTypeStart is past 0, the
            /// view is scrolled to the cell before ItemTypeStart, offset by the first child's
            /// height or width. That scroll replaces the nudge.
            /// </summary>
            public void Commit()
            {
                if (IsNeedToRefreshCells)
                {
                    var previousItemTypeEnd = _scrollRect.ItemTypeEnd;

                    RefreshCells();

                    if (_scrollRect.transform.childCount > 0
                        && previousItemTypeEnd < _scrollRect.ItemTypeEnd
                        && _scrollRect.ItemTypeStart > 0)
                    {
                        var rectTransformOfFirstChild = _scrollRect.transform.GetChild(0).GetComponent<RectTransform>();
                        var rect = rectTransformOfFirstChild.rect;

                        _scrollRect.SrollToCell(_scrollRect.ItemTypeStart - 1,
                            _scrollRect.vertical ? rect.height : rect.width);
                        IsNeedToUpdateScroll = false;
                    }
                }

                if (IsNeedToUpdateScroll)
                {
                    UpdateScroll();
                }
            }

            /// <summary>
            /// Sends a synthetic scroll event so the rect re-evaluates its content. A vertical-only
            /// rect gets a delta of (0, 0.1); an inactive rect gets nothing, after the delta is
            /// built.
            /// </summary>
            private void UpdateScroll()
            {
                Vector2 scrollDelta = default(Vector2);

                if (_scrollRect.vertical)
                {
                    scrollDelta.y = _SCROLL_STEP_THRESHOLD;
                }

                if (_scrollRect.horizontal)
                {
                    scrollDelta.x = _SCROLL_STEP_THRESHOLD;
                }

                if (!_scrollRect.IsActive())
                {
                    return;
                }

                _scrollRect.EnsureLayoutHasRebuilt();
                _scrollRect.UpdateBoundsDirty(true);

                var eventData = new PointerEventData(EventSystem.current)
                {
                    scrollDelta = scrollDelta
                };

                _scrollRect.OnScroll(eventData);
            }

            private void RefreshCells()
            {
                _scrollRect.RefreshCells();
            }
        }

        private class LoopScrollViewCellDataSource : LoopScrollDataSource
        {
            private readonly LoopScrollViewController _parent;

            public LoopScrollViewCellDataSource([NotNull] LoopScrollViewController parent)
            {
                _parent = parent;
            }

            public override void ProvideData(Transform transform, int index)
            {
                // The view must carry an ILoopScrollViewCell component, which receives the data
                // for this index.
                var cell = transform.gameObject.GetComponent<ILoopScrollViewCell>();

                _parent.DataSource.ProvideData(cell, index);
            }
        }

        private class LoopScrollViewCellPrefabSource : LoopScrollPrefabSource
        {
            private readonly LoopScrollViewController _parent;
            private readonly Transform _poolView;

            public LoopScrollViewCellPrefabSource([NotNull] LoopScrollViewController parent)
            {
                _parent = parent;

                // Returned cells are parented under this inactive object, which hides them while
                // they wait for reuse.
                var reusedViewsContainertView = new GameObject("PoolOfReusedCells");

                _poolView = reusedViewsContainertView.transform;
                _poolView.SetParent(_parent.transform);
                reusedViewsContainertView.SetActive(false);
            }

            ~LoopScrollViewCellPrefabSource()
            {
                var poolView = _poolView;

                // Finalizers run off the main thread, so the pool object is destroyed on it.
                TaskUtil.RunSafeInMainThread(() =>
                {
                    if (poolView != null)
                    {
                        Destroy(poolView.gameObject);
                    }
                });
            }

            public override GameObject GetObject(int index)
            {
                // DataSource may reuse a cell from DequeueReusableCell; the controller is assigned
                // to every cell handed out.
                var viewCell = _parent.DataSource.ProvideCell(_parent, index);

                viewCell.Controller = _parent;

                return viewCell.View.gameObject;
            }

            public override void ReturnObject(Transform view)
            {
                var viewCell = view.gameObject.GetComponent<ILoopScrollViewCell>();

                if (viewCell == null)
                {
                    throw new InvalidOperationException("Cell must inherit ILoopScrollViewCell.");
                }

                _parent.EnqueueReusableCell(viewCell);
                // Parenting with worldPositionStays false keeps the cell's local layout values.
                view.SetParent(_poolView, false);
            }
        }
    }
}
