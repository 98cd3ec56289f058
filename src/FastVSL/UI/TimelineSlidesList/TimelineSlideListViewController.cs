/*
 * Controller for a looping horizontal list of timeline slide cells. It builds or reuses cells from
 * a prefab and keeps one highlighted by Id. Cell callbacks (select, pin toggle, start-time edit)
 * and the Space key become Install and Uninstall calls on the slide collection, each run through
 * UndoController.ExecuteAction so it can be undone. A new install takes its duration from the
 * preceding installed slide's end time and the preview player's current time. A failed change
 * logs, resets the cell, refreshes and shows a popup at the cell.
 */
using System;
using System.Linq;
using FastVSL.UI.Slides;
using FastVSL.UI.TimelineBar;
using FastVSL.UI.Common.LoopScrollView;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.UI.TimelineSlidesList
{
    public sealed class TimelineSlideListViewController : SlideListViewController, ITimelineSlideListCellListener
    {
        [SerializeField]
        [UsedImplicitly]
        private GameObject _cellPrefabSource;

        /// <summary>
        /// Id of the highlighted cell; it is set on click and may differ from the manager's
        /// selected slide.
        /// </summary>
        private string _highlightedIdentifier;

        [SerializeField]
        [UsedImplicitly]
        private PreviewPlayer _player;

        [SerializeField]
        [UsedImplicitly]
        private GameObject _popup;

        private string _selectedSlideId;

        [UsedImplicitly]
        protected override void OnEnable()
        {
            // Each enable starts the list scrolled to the left edge.
            ScrollRect.horizontalNormalizedPosition = 0f;
            base.OnEnable();
        }

        [UsedImplicitly]
        private void Update()
        {
            // Space installs the slide whose Order follows the selected one; nothing happens when
            // the selected slide is the last.
            if (!Input.GetKeyDown(KeyCode.Space))
                return;

            var manager = SlidesManager.Instance;
            var slideData = manager.SelectedSlideData;

            var orderOfNextSlide = slideData.Order + 1;
            if (orderOfNextSlide >= manager.Collection.Count)
                return;

            var slideDataNext = manager.Collection.OrderedData[orderOfNextSlide];

            var slides = SlidesManager.Instance.Collection;

            var duration = CalculateDuration(slideDataNext);
            // The duration must lie between 0.5 and the selected slide's duration minus 0.5, with
            // Mathf.Approximately letting both bounds pass; e.g. a selected duration of 4 allows
            // 0.5 to 3.5, so 2 installs and 0.3 is ignored.
            var durationMax = slideData.Duration - 0.5f;
            if (duration < 0.5f && !Mathf.Approximately(duration, 0.5f) ||
                duration > durationMax && !Mathf.Approximately(duration, durationMax))
                return;

            UndoController.Singleton.ExecuteAction(
                () => slides.Install(slideDataNext.Id, duration),
                () => slides.Uninstall(slideDataNext.Id)
            );
        }

        [UsedImplicitly]
        protected override void OnSlideEvent(SlideEvent slideEvent)
        {
            base.OnSlideEvent(slideEvent);
            // Cells are redrawn only when the event reports a change to the installed list.
            if (slideEvent.IsInstalledListChanged) ScrollRect.RefreshCells();
        }

        private void ShowPopup(Transform fromObject)
        {
            var popup = Instantiate(_popup, ScrollRect.transform);
            popup.transform.position = fromObject.position;
        }

        [UsedImplicitly]
        public void MoveLeftContent()
        {
            // The target is one before ItemTypeStart only when content.position.x is not negative
            // and ItemTypeStart is above 0; otherwise it is ItemTypeStart itself.
            var targetIndex = ScrollRect.ItemTypeStart;
            if (ScrollRect.content.position.x >= 0 && targetIndex != 0) targetIndex--;
            ScrollRect.SrollToCell(targetIndex, 200);
        }

        [UsedImplicitly]
        public void MoveRightContent()
        {
            // The target is ItemTypeStart plus 1, or plus 2 when content.position.x is negative,
            // and nothing scrolls when that reaches totalCount.
            var targetIndex = ScrollRect.ItemTypeStart + 1;
            if (ScrollRect.content.position.x < 0) targetIndex++;
            if (targetIndex < ScrollRect.totalCount) ScrollRect.SrollToCell(targetIndex, 200);
        }

        [UsedImplicitly]
        protected override void OnRectTransformDimensionsChange()
        {
            ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0, 1);
        }

        public override ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index)
        {
            // A dequeued cell keeps the thumbnails and listener it got when first built.
            var cell = loopScroll.DequeueReusableCell() as TimelineSlidesListViewCell;
            if (cell != null) return cell;

            var cellObject = Instantiate(_cellPrefabSource);
            cell = cellObject.GetComponent<TimelineSlidesListViewCell>();
            if (cell == null)
                throw new InvalidOperationException("The prefab of TimelineSlidesListViewCell is broken.");
            cell.Init(DefaultThumbnails);
            cell.SetListener(this);

            return cell;
        }

        public override void ProvideData(ILoopScrollViewCell sender, int index)
        {
            var typedSender = (TimelineSlidesListViewCell) sender;
            var slideEvent = SlidesManager.Instance.LastSlideEvent;
            // After a slide event that changed slide contents or the installed list, Content is
            // cleared before base.ProvideData fills the cell for index.
            if (slideEvent.IsCountentOfSlideChanged || slideEvent.IsInstalledListChanged) typedSender.Content = null;

            base.ProvideData(typedSender, index);

            var data = typedSender.Content;
            // The highlight is matched by Id, so it follows the slide rather than the cell
            // position.
            typedSender.SetHighlighted(string.Equals(_highlightedIdentifier, data.Id));
        }

        public void TrySelectCell(TimelineSlidesListViewCell sender)
        {
            if (string.Equals(_highlightedIdentifier, sender.Content.Id)) return;
            _highlightedIdentifier = sender.Content.Id;

            if (sender.Content.IsOnTimeline)
            {
                var slidesManager = SlidesManager.Instance;
                // For a timeline slide that isn't yet selected, selection goes to the manager and
                // the method returns without refreshing; otherwise the cells are refreshed to
                // redraw the highlight.
                if (!string.Equals(slidesManager.SelectedSlideIdentifier, _highlightedIdentifier))
                {
                    slidesManager.SetSelectedSlideIdentifier(_highlightedIdentifier);
                    return;
                }
            }

            ScrollRect.RefreshCells();
        }

        public void TryPinSlide(TimelineSlidesListViewCell sender, bool value)
        {
            var data = sender.Content;
            var slides = SlidesManager.Instance.Collection;

            var undo = UndoController.Singleton;

            if (value)
            {
                var duration = CalculateDuration(data);

                undo.ExecuteAction(
                    () => slides.Install(data.Id, duration),
                    () => slides.Uninstall(data.Id),
                    error => ProcessInstallationError(error, sender));
            }
            else
            {
                // The duration is read before uninstalling so that undo reinstalls with the same
                // length.
                var duration = data.Duration;

                undo.ExecuteAction(
                    () => slides.Uninstall(data.Id),
                    () => slides.Install(data.Id, duration),
                    error => ProcessInstallationError(error, sender));
            }
        }

        private float CalculateDuration([NotNull] SlideData data)
        {
            var slides = SlidesManager.Instance.Collection;
            int i;
            // Takes the entry just before the first one after index 0 whose Order exceeds
            // data.Order, or the last entry if none does. E.g. installed Orders 0, 2, 5 and
            // data.Order 3 stop at i = 2 and use Order 2; with its EndTime 10 and CurrentTime 6
            // the result is 4. The installed array must hold at least one entry.
            for (i = 1; i < slides.InstalledData.Length; i++) if (slides.InstalledData[i].Order > data.Order) break;

            return slides.InstalledData[i - 1].EndTime - _player.CurrentTime;
        }

        private void ProcessInstallationError(Exception exception, SlideDataListViewCell sender)
        {
            Debug.LogException(exception);
            // With no items in the list, only the log is written.
            if (ScrollRect.totalCount <= 0) return;

            sender.Content = null;
            ScrollRect.RefreshCells();
            ShowPopup(sender.transform);
        }

        public void TryChangeTime(TimelineSlidesListViewCell sender, float time)
        {
            var data = sender.Content;
            var slides = SlidesManager.Instance.Collection;
            var undo = UndoController.Singleton;

            if (Mathf.Approximately(time, data.StartTime)) return;
            // The duration shrinks by as much as the start moves later, so start plus duration
            // stays the same: start 10, duration 5 and time 12 give 3, still ending at 15.
            var duration = data.Duration - (time - data.StartTime);
            var prevDuration = data.Duration;

            undo.ExecuteAction(
                () =>
                {
                    // If installing the new duration fails, the previous one is put back and the
                    // exception rethrown, so ExecuteAction records no undo entry and the error
                    // handler runs.
                    slides.Uninstall(data.Id);
                    try
                    {
                        slides.Install(data.Id, duration);
                    }
                    catch (Exception)
                    {
                        slides.Install(data.Id, prevDuration);
                        throw;
                    }
                },
                () =>
                {
                    // Undo restores the previous duration; if that fails, it reinstalls the new
                    // one and only logs the exception.
                    slides.Uninstall(data.Id);
                    try
                    {
                        slides.Install(data.Id, prevDuration);
                    }
                    catch (Exception e)
                    {
                        slides.Install(data.Id, duration);
                        Debug.LogException(e);
                    }
                },
                error => ProcessInstallationError(error, sender));
        }
    }
}
