/*
 * Extends the audio list controller so that its rows follow the timeline zoom and horizontal
 * scroll. Row 0 activates and scales the slide strip held by the static cell, and the other rows
 * get scale and scroll through IScalable and IScrollable. Audio bar cells share one dictionary of
 * graph generators and the coroutine scheduler, and the dictionary is cleared on disable. SetScale
 * also sizes the scrollbar thumb to the visible fraction of the presentation.
 */
using System.Collections.Generic;
using FastVSL.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Common.LoopScrollView;
using JetBrains.Annotations;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    public class TimelineViewController : AudioListViewController
    {
        [SerializeField] private Scrollbar _horizontalScrollbar;

        private float _scale;
        private IRunner _scheduler;

        /// <summary>
        /// The same instance is handed to every AudioBarViewCell in ProvideCell, so all cells share
        /// its entries.
        /// </summary>
        private readonly IDictionary<string, AudioGraphGenerator> _trackTextureList =
            new Dictionary<string, AudioGraphGenerator>();

        protected override void Awake()
        {
            base.Awake();
            _scheduler = StandardSchedulers.coroutineScheduler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _trackTextureList.Clear();
        }

        public override ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index)
        {
            var cell = base.ProvideCell(loopScroll, index);

            var audioBarCell = cell as AudioBarViewCell;
            if (audioBarCell == null)
            {
                return cell;
            }

            audioBarCell.Init(_trackTextureList, _scheduler);
            return cell;
        }

        public override void ProvideData(ILoopScrollViewCell sender, int index)
        {
            base.ProvideData(sender, index);

            // For row 0, the scale goes to the slide strip on StaticViewCell rather than to the
            // sender, and no scroll position is passed.
            if (index == 0)
            {
                var slideTimeline = StaticViewCell.GetComponent<SlideTimelineViewController>();
                slideTimeline.gameObject.SetActive(true);
                slideTimeline.SetScale(_scale);
            }
            else
            {
                var scaledCell = sender as IScalable;
                if (scaledCell != null)
                {
                    scaledCell.SetScale(_scale);
                }

                var scrolledCell = sender as IScrollable;
                if (scrolledCell != null)
                {
                    scrolledCell.SetNormalizedScroll(_horizontalScrollbar.value);
                }
            }
        }

        [UsedImplicitly]
        public void SetScale(TimelineZoomer.TimelineZoomData scaleData)
        {
            SetScale(scaleData.Scale);
        }

        private void SetScale(float scale)
        {
            if (Mathf.Approximately(_scale, scale))
            {
                return;
            }

            _scale = scale;
            var viewportWidth = ScrollRect.viewport.rect.width;
            var presentationWidth = Presentation.Current.PresentationLength * scale;

            // The thumb size is the visible fraction: a 500 px viewport over 100 s at scale 10
            // (1000 px) gives 0.5.
            _horizontalScrollbar.size = viewportWidth / presentationWidth;
            // Re-providing data lets each row pick up the new _scale through ProvideData.
            RefreshCells();
        }

        [UsedImplicitly]
        public void OnHorizontalScrollValueChanged(float normalizedPosition)
        {
            // Forwards the position to every content child that has an IScrollable component and
            // skips the rest.
            var content = ScrollRect.content;

            var count = content.childCount;
            for (var i = 0; i < count; i++)
            {
                var child = content.GetChild(i).GetComponent<IScrollable>();

                if (child != null)
                {
                    child.SetNormalizedScroll(normalizedPosition);
                }
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            var viewportWidth = ScrollRect.viewport.rect.width;
            var presentationWidth = Presentation.Current.PresentationLength * _scale;

            // Keeps the thumb matched to the viewport width after a resize, using the last stored
            // scale.
            _horizontalScrollbar.size = viewportWidth / presentationWidth;
        }
    }
}
