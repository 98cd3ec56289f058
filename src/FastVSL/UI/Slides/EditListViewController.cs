/*
 * Drives the editable slide list. It supplies cells to the loop scroll view and turns cell events
 * into slide-collection changes. Add, move and duplicate go through UndoController as paired do
 * and undo actions, while removal is handed to SlidesManager. Awake picks the cell prefab from
 * Presentation.Current and disables drag and drop in kinetic mode. ProvideData then limits which
 * cells may show a delete button.
 */
using FastVSL.UI.Common.LoopScrollView;
using FastVSL.Presentations;
using System;
using System.Collections;
using Svelto.Tasks;
using UnityEngine;
using UnityEngine.UI.Extensions;
using JetBrains.Annotations;

namespace FastVSL.UI.Slides
{
    public class EditListViewController : SlideListViewController, IAbstractEditSlideListViewCellListener
    {
        [SerializeField]
        private GameObject _basicPrefabSource;

        [SerializeField]
        private GameObject _kineticPrefabSource;

        [SerializeField]
        private ReorderableList _reorderableList;

        private GameObject _prefabSource;

        /// <summary>
        /// Presentation.Current must already be set here. The prefab and drag setting are fixed for
        /// the life of this controller.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var presentation = Presentation.Current;
            bool kineticEnabled = presentation.IsKineticModeEnabled;
            _prefabSource = !kineticEnabled ? _basicPrefabSource : _kineticPrefabSource;
            _reorderableList.IsDraggable = _reorderableList.IsDropable = !kineticEnabled;
        }

        [UsedImplicitly]
        public void AddSlideWithTemplate()
        {
            ISlideCollection collection = SlidesManager.Instance.Collection;
            SlideData newSlideData = new SlideData(Guid.NewGuid().ToString());
            // The GUID is created outside the lambdas, so undo removes exactly the slide that the
            // push added.
            UndoController.Singleton.ExecuteAction(() => { collection.PushBack(newSlideData); }, () => { collection.Remove(newSlideData.Id); });

        }

        [UsedImplicitly]
        public void ElementDropped(ReorderableList.ReorderableListEventStruct droppedStruct)
        {
            var droppedSlide = droppedStruct.SourceObject.GetComponent<AbstractEditSlideListViewCell>();
            ISlideCollection collection = SlidesManager.Instance.Collection;

            string slideID = droppedSlide.Content.Id;
            int fromPosition = droppedSlide.Content.Order;
            // The index delta is applied to the slide's stored Order, not to the list index. For
            // example, with no clone, a drag from index 1 to index 4 moves a slide of Order 1 to
            // Order 4.
            int direction = droppedStruct.ToIndex - droppedStruct.FromIndex;
            if (droppedStruct.IsAClone)
            {
                //In case of dragging down from above element includes into indexes range, but actually the position doesn't changed
                if (direction > 0)
                {
                    direction--;
                }
                //In case of cloning we should destroy checkpoint element
                Destroy(droppedStruct.DroppedObject);
            }
            int toPosition = droppedSlide.Content.Order + direction;
            // If the move fails, the cells are refreshed at the end of the frame to redraw the
            // list from the collection, and the exception is logged.
            UndoController.Singleton.ExecuteAction(() => { collection.Move(slideID, toPosition); }, () => { collection.Move(slideID, fromPosition); }, (e) =>
             {
                 SheduleRefreshCells().ThreadSafeRunOnSchedule(StandardSchedulers.lateScheduler);
                 Debug.LogException(e);
             });
        }
        IEnumerator SheduleRefreshCells()
        {
            yield return new WaitForEndOfFrame();
            ScrollRect.RefreshCells();
        }

        public void DoSelect(AbstractEditSlideListViewCell sender)
        {
            var manager = SlidesManager.Instance;
            // The choice is stored in SlidesManager, and the refresh lets ProvideData re-mark
            // every visible cell against it.
            manager.SetSelectedSlideIdentifier(sender.Content.Id);

            ScrollRect.RefreshCells();
        }

        public void DoDublicate(AbstractEditSlideListViewCell sender)
        {
            ISlideCollection collection = SlidesManager.Instance.Collection;
            // The clone is made once, outside the undoable action, so redo inserts the same slide
            // that undo removed. It is placed directly after its source.
            SlideData newSlide = collection.CloneSlide(sender.Content.Id);
            newSlide.DidChangeOrder(newSlide.Order + 1);
            UndoController.Singleton.ExecuteAction(() => { collection.Insert(newSlide); }, () => { collection.Remove(newSlide.Id); });
        }

        public void DoRemove(AbstractEditSlideListViewCell sender)
        {
            var manager = SlidesManager.Instance;
            manager.RequestDeleteSlide(manager.Collection.GetSlideController(sender.Content.Id));
        }

        public override ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index)
        {
            // Reused cells keep the listener and thumbnails set when they were first built, so
            // only new cells are set up below.
            AbstractEditSlideListViewCell cell = loopScroll.DequeueReusableCell() as AbstractEditSlideListViewCell;

            if (cell != null)
            {
                return cell;
            }

            var item = Instantiate(_prefabSource);
            cell = item.GetComponent<AbstractEditSlideListViewCell>();

            if (cell == null)
            {
                // Fails loudly when the prefab lacks the cell component, instead of returning null
                // to the scroll view.
                throw new InvalidOperationException("The prefab of EditSlideListViewCell is broken.");
            }

            cell.SetSelected(false);
            cell.Init(DefaultThumbnails);
            cell.Listener = this;

            return cell;
        }

        public override void ProvideData(ILoopScrollViewCell sender, int index)
        {
            base.ProvideData(sender, index);

            var cell = (AbstractEditSlideListViewCell)sender;
            var content = cell.Content;

            var manager = SlidesManager.Instance;
            // Selection is compared by reference against the manager's selected slide.
            cell.SetSelected(manager.SelectedSlideData == content);
            // The first slide can never be removed. In kinetic mode only the last slide can be
            // removed: with four slides, only Order 3 shows the button.
            bool isCellCanBeRemoved = content.Order > 0;
            if (sender is KineticSlideListViewCell)
            {
                isCellCanBeRemoved &= (content.Order == SlidesManager.Instance.Collection.Count - 1);
            }
            cell.SetActiveRemoveButton(isCellCanBeRemoved);
        }
    }
}
