/*
 * Shows the installed slides as a horizontal loop-scroll strip, with each cell as wide as its
 * slide's duration times the current scale. OnEnable sizes the list from the installed slide array
 * and subscribes to slide events. DidSlideChanged resets the count, and refreshes cells only when
 * an installed, uninstalled or updated slide has an order between those of the first and last
 * content children. ProvideCell reuses a pooled cell or instantiates the template, and ProvideData
 * binds a slide by index. SetScale stores the scale before refreshing so that the widths in
 * ProvideData follow it.
 */
using System.Linq;
using FastVSL.UI.Common.LoopScrollView;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class SlideTimelineViewController : LoopScrollViewController, ILoopScrollViewDataSource, SlideBarViewCell.ISlideBarCellListener, IScalable, IScrollable
    {
        [SerializeField] private LoopScrollRect _managedScrollRect;
        [SerializeField] private GameObject _slideItemTemplate;

        /// <summary>
        /// Pixels per unit of slide duration. It stays zero until SetScale is called, so cells
        /// provided before then get width zero.
        /// </summary>
        private float _scale;

        protected override LoopScrollRect ScrollRect
        {
            get { return _managedScrollRect; }
        }

        protected override ILoopScrollViewDataSource DataSource
        {
            get { return this; }
        }

        private void OnEnable()
        {
            SetCellCount(SlidesManager.Instance.Collection.InstalledData.Length);

            SlidesManager.OnSlideEvent += DidSlideChanged;
        }

        private void OnDisable()
        {
            SlidesManager.OnSlideEvent -= DidSlideChanged;

            ClearCells();
        }

        private void DidSlideChanged([NotNull] SlideEvent slideEvent)
        {
            // LeftSlideData and RightSlideData read content children, so with no cells there is
            // nothing to compare against and GetChild would fail; only the cell count is updated.
            if (ScrollRect.content.childCount == 0)
            {
                SetCellCount(SlidesManager.Instance.Collection.InstalledData.Length);
                return;
            }

            // Paired with FinishUpdate at the end of the method; every path past the early return
            // reaches it.
            BeginUpdate();
            var isAnyUpdated = false;
            // Both bounds are read before SetCellCount, so the range tests use the cells that were
            // present when the event arrived.
            var leftSlideData = LeftSlideData;
            var rightSlideData = RightSlideData;

            if (slideEvent.IsInstalledListChanged)
            {
                SetCellCount(SlidesManager.Instance.Collection.InstalledData.Length);
               
                // Example: with content orders 3 to 7, uninstalling order 5 refreshes the cells,
                // while uninstalling only order 9 changes the count but not the cells.
                if (slideEvent.ListOfUninstalledSlides != null &&
                    slideEvent.ListOfUninstalledSlides.Any(
                        slideData => slideData.Order >= leftSlideData.Order &&
                                     slideData.Order <= rightSlideData.Order))
                {
                    isAnyUpdated = true;
                    RefreshCells();
                }

                // The installed list is checked only if no uninstalled slide already refreshed the
                // cells.
                if (!isAnyUpdated)
                {
                    if (slideEvent.ListOfInstalledSlides != null &&
                        slideEvent.ListOfInstalledSlides.Any(
                            slideData => slideData.Order >= leftSlideData.Order &&
                                         slideData.Order <= rightSlideData.Order))
                    {
                        RefreshCells();
                    }
                }
            }

            // Updated slides are checked only when no uninstalled slide caused a refresh. The
            // installed-slide branch does not set the flag, so it does not block this check.
            if (!isAnyUpdated &&
                slideEvent.IsSlideUpdated &&
                slideEvent.ListOfUpdatedSlides != null &&
                slideEvent.ListOfUpdatedSlides.Any(
                    slideData => slideData.Order >= leftSlideData.Order && slideData.Order <= rightSlideData.Order))
            {
                RefreshCells();
            }

            FinishUpdate();
        }

        /// <summary>
        /// Data bound to the first child under the content. This needs at least one child, which
        /// DidSlideChanged checks before reading it.
        /// </summary>
        private SlideData LeftSlideData
        {
            get { return ScrollRect.content.GetChild(0).GetComponent<SlideBarViewCell>().Data; }
        }

        private SlideData RightSlideData
        {
            get
            {
                var count = ScrollRect.content.childCount;
                return ScrollRect.content.GetChild(count - 1).GetComponent<SlideBarViewCell>().Data;
            }
        }

        /// <summary>
        /// Empty, so clicks on slide cells take no action in this controller.
        /// </summary>
        public void DoClick(SlideBarViewCell sender)
        {
        }

        /// <summary>
        /// TimelineViewController calls this for row 0. The refresh makes ProvideData recompute
        /// every cell width with the new scale.
        /// </summary>
        public void SetScale(float scale)
        {
            _scale = scale;
            BeginUpdate();
            RefreshCells();
            UpdateScroll();
            FinishUpdate();
        }

        public void SetNormalizedScroll(float normalizedPosition)
        {
            _managedScrollRect.horizontalNormalizedPosition = normalizedPosition;
        }

        /// <summary>
        /// Listener is set only on newly instantiated cells; dequeued cells are returned as they
        /// are.
        /// </summary>
        public ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index)
        {
            // First try to got cell from reusable pool
            var cell = loopScroll.DequeueReusableCell(null);

            if (cell != null)
            {
                return cell;
            }

            // If there are not any reusable cell instantiate new one
            var cellObject = Instantiate(_slideItemTemplate);
            var barViewCell = cellObject.GetComponent<SlideBarViewCell>();
            barViewCell.Listener = this;

            return barViewCell;
        }

        /// <summary>
        /// The index points into InstalledData, and the cell count comes from its Length. Example:
        /// a slide of duration 4 at scale 50 gets a cell width of 200.
        /// </summary>
        public void ProvideData(ILoopScrollViewCell sender, int index)
        {
            var slideDataArray = SlidesManager.Instance.Collection.InstalledData;
            var slideData = slideDataArray[index];
            var barViewCell = (SlideBarViewCell) sender;
            barViewCell.Data = slideData;
            barViewCell.Sibling = index;
            barViewCell.SlideNumber = slideData.Order;
            var cellWidth = slideData.Duration * _scale;
            barViewCell.SetSize(cellWidth);
        }
    }
}
