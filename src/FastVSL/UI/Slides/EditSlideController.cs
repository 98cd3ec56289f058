/*
 * Keeps the slide list panel in step with SlidesManager. Each added slide gets a cell built from
 * the classic or kinetic template, and moves, drops and removals change the local cell list.
 * UpdateSlides then walks that list to renumber the cells and rewrite each slide's Order,
 * StartTime and sibling index, and it can stretch the last timeline slide to fill the presentation
 * length. Cell callbacks send selection, hover, delete and duplicate requests back to
 * SlidesManager. The order of _slideList decides the numbering, so every path that changes it
 * calls UpdateSlides afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Presentations;
using FastVSL.SlidesSO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace FastVSL.UI.Slides
{
    public class EditSlideController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _classicSlideTemplate;
        [SerializeField]
        private GameObject _kineticSlideTemplate;
        [SerializeField]
        [FormerlySerializedAs("reorderableList")]
        private ReorderableList _reorderableList;
        [SerializeField]
        [FormerlySerializedAs("slidesParent")]
        private Transform _slidesParent;
        [SerializeField]
        [FormerlySerializedAs("toggleGroup")]
        private ToggleGroup _toggleGroup;

        /// <summary>
        /// RemoveCell compares against this to move the selection before the cell is destroyed.
        /// </summary>
        private ISlideCell _selectedSlide;

        /// <summary>
        /// Cells in display order; the cell at index i gives its slide Order i in UpdateSlides.
        /// </summary>
        private readonly IList<ISlideCell> _slideList = new List<ISlideCell>();

        void Awake()
        {
            SlidesManager.OnSlideAdded += AddSlide;
            SlidesManager.OnMoveSlide += MoveSlideInOrder;
            _reorderableList.OnElementDropped.AddListener(this.ElementDropped);

            Presentation.Current.AddLoadListener(presentation =>
            {
                InitEditSlidePanel(presentation.IsKineticModeEnabled);
            });
        }

        private void InitEditSlidePanel(bool isKinetic)
        {
            // Kinetic presentations cannot be reordered by dragging in the panel.
            _reorderableList.IsDraggable = !isKinetic;
            _reorderableList.IsDropable = !isKinetic;
        }

        private void AddSlide(SlideController slideController, int slideIndex = 0, bool useSiblingIndex = false, bool adjustDuration = true)
        {
            var slideCell = Presentation.Current.IsKineticModeEnabled
                ? Instantiate(_kineticSlideTemplate, _slidesParent).GetComponent<ISlideCell>()
                : Instantiate(_classicSlideTemplate, _slidesParent).GetComponent<ISlideCell>();

            slideCell.SlideId = slideController.Data.Id;

            // Places the new cell right after the cell at slideIndex. With slideIndex 2, it goes
            // to position 3 in both the hierarchy and _slideList.
            if (useSiblingIndex)
            {
                ((BaseSlideCell)slideCell).gameObject.transform.SetSiblingIndex(slideIndex + 1);
                _slideList.Insert(slideIndex + 1, slideCell);
            }
            else
            {
                _slideList.Add(slideCell);
            }

            slideCell.SetToogleGroup(_toggleGroup);
            ((BaseSlideCell)slideCell).gameObject.SetActive(true);

            // Renumbering runs before the name is set, so the name uses the Order just assigned.
            UpdateSlides(adjustDuration);

            ((BaseSlideCell)slideCell).gameObject.name = "Slide_" + slideController.Data.Order;

            // Callbacks are wired before the toggle turns on, so the selection has a handler
            // ready.
            InitCellActions(slideController, slideCell);
            slideCell.ToggleOfSelection.isOn = true;
        }

        private void InitCellActions(SlideController slideController, ISlideCell cell)
        {
            slideController.OnThumbnailUpdated += cell.ChangeThumbnail;
            slideController.OnSlideRemoved = () => RemoveCell(cell);

            cell.OnSelected = OnCellSelected;
            cell.OnPointerEnterAction = OnPointerEnterToSettingsButton;
            cell.OnPointerEnterToCell = OnPointerEnterToCell;
            cell.OnPointerExitFromCell = OnPointerExitFromCell;

            cell.OnRemoveClickAction = sender =>
            {
                // This only requests deletion. The cell is destroyed when the slide's
                // OnSlideRemoved callback runs RemoveCell.
                if (SlidesManager.Instance.HasSlideWithId(sender.SlideId))
                {
                    SlidesManager.Instance.RequestDeleteSlide(SlidesManager.Instance.GetSlideById(sender.SlideId));
                }
            };

            if (cell is ClassicSlideCell)
            {
                ClassicSlideCell classicCell = cell as ClassicSlideCell;
                classicCell.OnDuplicate = OnDuplicateCell;
            }
        }

        private static void OnDuplicateCell(ISlideCell sender)
        {
            var slide = SlidesManager.Instance.GetSlideById(sender.SlideId);
            SlidesManager.Instance.DuplicateSlide(slide, slide.Data.Order, true);
        }

        private void RemoveCell([NotNull] ISlideCell slideCell)
        {
            // A selected cell hands the selection to the previous slide by Order first, so
            // removing Order 2 selects Order 1.
            if (_selectedSlide == slideCell)
            {
                var currentSlide = SlidesManager.Instance.GetSlideById(slideCell.SlideId);
                var slideList = SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order).ToList();
                var index = slideList.IndexOf(currentSlide) - 1;
                var nextSelectedSlide = slideList[index];
                _slideList.Single(item => item.SlideId.Equals(nextSelectedSlide.Data.Id)).ToggleOfSelection.isOn = true;
            }

            _slideList.Remove(slideCell);
            Destroy(((BaseSlideCell)slideCell).gameObject);
            // Start times are recomputed from the remaining durations, and no time is added to the
            // last slide.
            UpdateSlides();
        }

        [UsedImplicitly]
        public void AddSlideWithTemplate()
        {
            SlidesManager.Instance.AddSlideFromTemplate();
        }

        [UsedImplicitly]
        public void AddVideo()
        {
        }

        /// <summary>
        /// Start times add up the durations in list order: durations 3, 5 and 2 give start times 0,
        /// 3 and 8.
        /// </summary>
        private void UpdateSlides(bool adjustDuration = false)
        {
            var startTime = 0f;
            for (var index = 0; index < _slideList.Count; index++)
            {
                var slideCell = _slideList.ElementAtOrDefault(index);
                slideCell.SetSlideNumber(index);
                var slide = SlidesManager.Instance.GetSlideById(slideCell.SlideId);
                slide.Data.Order = index;
                slide.Data.StartTime = startTime;
                slide.transform.SetSiblingIndex(index);
                startTime += slide.Data.Duration;
            }

            if (adjustDuration)
            {
                // The total comes from SlidesManager's list and includes slides that are off the
                // timeline.
                var totalDuration = SlidesManager.Instance.SlideList.Sum(item => item.Data.Duration);
                // Any shortfall goes to the last timeline slide by Order. With length 12 and a
                // total of 10, 2 is added, so a last slide of 2 becomes 4 with PercentageDuration
                // 4/12. A total at or above the length changes nothing.
                if (totalDuration < Presentation.Current.PresentationLength)
                {
                    var leftDuration = Presentation.Current.PresentationLength - totalDuration;
                    var sortedSlides = SlidesManager.Instance.SlideList.Where(item => item.Data.IsOnTimeline).OrderBy(item => item.Data.Order).ToList();
                    var lastSlide = sortedSlides.Last();
                    lastSlide.Data.Duration += leftDuration;
                    lastSlide.Data.PercentageDuration = lastSlide.Data.Duration / Presentation.Current.PresentationLength;
                    startTime = 0;

                    foreach (var slide in sortedSlides)
                    {
                        slide.Data.StartTime = startTime;
                        startTime += slide.Data.Duration;
                    }
                }
            }
        }

        private void ElementDropped(ReorderableList.ReorderableListEventStruct droppedStruct)
        {
            // The cell is looked up at its old index before the order changes, and then everything
            // is renumbered from _slideList.
            var slide = _slideList.ElementAt(droppedStruct.FromIndex);
            SlidesManager.Instance.ChangeSlideOrder(SlidesManager.Instance.GetSlideById(slide.SlideId),
                droppedStruct.ToIndex);
            UpdateSlides();
        }

        private void MoveSlideInOrder([NotNull] SlideController slideController, int toPosition)
        {
            var elementToMove = _slideList.First(element => element.SlideId.Equals(slideController.Data.Id));
            _slideList.Remove(elementToMove);
            // Moving from position 4 to 1 shifts the cells at 1 to 3 down by one.
            _slideList.Insert(toPosition, elementToMove);
            UpdateSlides();
            StartCoroutine(UpdateSlidesSiblingOrder());
        }

        IEnumerator UpdateSlidesSiblingOrder()
        {
            yield return new WaitForEndOfFrame();

            // Each cell is sent to last sibling in ascending Order, which leaves the hierarchy
            // sorted by Order. Single throws if a slide has no cell or more than one.
            foreach (var controller in SlidesManager.Instance.SlideList.OrderBy(item => item.Data.Order))
            {
                var slideCell = _slideList.Single(item => item.SlideId.Equals(controller.Data.Id)) as BaseSlideCell;
                if (slideCell == null)
                {
                    Debug.LogError("Unknown type of slide cell");
                    continue;
                }
                slideCell.transform.SetAsLastSibling();
            }
        }

        private void OnPointerEnterToSettingsButton(ISlideCell sender)
        {
            sender.ShowSettings();
        }

        private void OnCellSelected(ISlideCell sender)
        {
            _selectedSlide = sender;
            SlidesManager.Instance.SlideChanged(SlidesManager.Instance.GetSlideById(sender.SlideId));
        }

        private void OnPointerEnterToCell(ISlideCell sender)
        {
            // The remove button's state is set first because ShowSettingsButton reads whether it
            // is active.
            sender.SetActiveRemoveButton(IsSlideCanBeRemoved(sender));
            sender.ShowSettingsButton(true);
        }

        private void OnPointerExitFromCell(ISlideCell sender)
        {
            sender.ShowSettingsButton(false);
        }

        private bool IsSlideCanBeRemoved(ISlideCell slideCell)
        {
            var slide = SlidesManager.Instance.GetSlideById(slideCell.SlideId);
            // The first slide can never be removed. Non-classic cells can be removed only as the
            // last slide, so with 4 slides only Order 3 qualifies.
            var canDelete = slide.Data.Order > 0;

            if (!(slideCell is ClassicSlideCell))
            {
                canDelete = canDelete && slide.Data.Order == SlidesManager.Instance.SlideList.Count - 1;
            }

            return canDelete;
        }
    }
}
