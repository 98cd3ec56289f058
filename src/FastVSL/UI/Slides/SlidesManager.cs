/*
 * Keeps the slides of the current presentation and the elements on them, and turns most editing
 * actions into undo entries. The outer component tracks the selected slide and object. It builds
 * slide controllers from a template and records adds, removals, reordering, alignment, moves,
 * resizes, rotations and text edits as undo and redo closure pairs that find elements again by
 * identifier. The nested collection keeps two arrays in step: all slides in display order, and the
 * timeline subset whose start times chain end to start. It creates each controller only when first
 * requested. Slide changes gather in one SlideEvent that LateUpdate broadcasts at most once per
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.EditingFrame;
using FastVSL.Presentations;
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.TextPanel;
using FastVSL.UI.Alerts;
using FastVSL.Utils;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace FastVSL.UI.Slides {
    /// <summary>
    /// Awake dereferences Presentation.Current at once, so a current presentation must exist by
    /// then. The template and canvas fields must be assigned in the inspector, since every slide
    /// controller is instantiated from them.
    /// </summary>
    public class SlidesManager : MonoBehaviour {
        #region Instance

        /// <summary>
        /// Assigned in Awake. The nested collection does not use this property: it reaches its
        /// manager through the reference passed to SetManager.
        /// </summary>
        public static SlidesManager Instance { get; private set; }

        #endregion

        #region Constants

        /// <summary>
        /// Multiplies the 1280 by 720 frame of kinetic text elements in Setup. It is also the width
        /// and height of the colour texture made for each kinetic image element.
        /// </summary>
        private const int _COLOR_TEXTURE_SIZE = 1;

        #endregion

        #region Events

        /// <summary>
        /// Raised by the SelectedObject setter only when the selection actually changes. It is
        /// invoked without a null check, so a handler has to be registered before anything assigns
        /// SelectedObject.
        /// </summary>
        public static UnityAction<SelectableObject> OnObjectSelectedEvent;
        /// <summary>
        /// Raised on every assignment of SelectedObject, including assigning the same object again
        /// or assigning null.
        /// </summary>
        public static UnityAction<SelectableObject> OnObjectSelectedRepeatedlyEvent;
        /// <summary>
        /// Receives the accumulated SlideEvent from LateUpdate, once per frame and only in frames
        /// where that event has changes. It is null-checked before being invoked.
        /// </summary>
        public static UnityAction<SlideEvent> OnSlideEvent;
        public static UnityAction OnElementAddedToSlide;
        public static UnityAction OnElementRemovedFromSlide;

        #endregion

        #region Component fields

        /// <summary>
        /// Instantiated through SlideController.AddImage for restored images, for kinetic colour
        /// blocks and for images added from the UI. The FormerlySerializedAs attributes on these
        /// fields let values stored under the lower-case names still load.
        /// </summary>
        [FormerlySerializedAs("prefabOfImageElement")] [SerializeField]
        public GameObject PrefabOfImageElement;

        /// <summary>
        /// Instantiated for every text element. Its RectTransform also provides the starting
        /// transform for text added from the UI and for text built from a slide's text pattern.
        /// </summary>
        [FormerlySerializedAs("prefabOfTextElement")] [SerializeField]
        public GameObject PrefabOfTextElement;

        /// <summary>
        /// Instantiated when a watermark is added to a slide that has none yet, and when undo
        /// brings back a removed watermark.
        /// </summary>
        [FormerlySerializedAs("prefabOfWatermark")] [SerializeField]
        public WatermarkElement PrefabOfWatermark;

        #endregion

        #region Cache

        /// <summary>
        /// Both caches are reused only while the cached Id equals SelectedSlideIdentifier. Changing
        /// the identifier therefore invalidates them on the next read, without any explicit
        /// clearing.
        /// </summary>
        private SlideController _cachedSlideController;
        private SlideData _cachedSlideData;

        #endregion

        #region Serialize fields

        /// <summary>
        /// Parent transform under which every slide object is instantiated. OnValidate logs an
        /// error while it is unassigned.
        /// </summary>
        [FormerlySerializedAs("canvasTransform")] [SerializeField]
        private Transform _canvasTransform;

        #endregion

        #region All elements

        /// <summary>
        /// Registry of element controllers across all slides. Undo and redo closures find elements
        /// by searching it, so each path here that creates an element adds it, and each removal
        /// path takes it out before the slide destroys the element.
        /// </summary>
        private readonly IList<BaseSlideElementController> _allElements = new List<BaseSlideElementController>();
        public IList<BaseSlideElementController> AllElements => _allElements;

        #endregion

        /// <summary>
        /// When true, SetTransitionName, AddImage and AddWatermark act on every slide inside one
        /// undo group instead of only on the selected slide.
        /// </summary>
        public bool BulkAction { get; set; }

        #region Selected Element

        private SelectableObject _selectedObject;

        /// <summary>
        /// The render canvas is told about the value before the change check, so it is refreshed
        /// even when the same object is selected again. The two events differ only in whether an
        /// unchanged value still raises them. Undo and redo closures in this class assign null
        /// before they rebuild or remove elements.
        /// </summary>
        public SelectableObject SelectedObject {
            get => _selectedObject;
            set {
                RenderCanvas.Instance.SelectObject(value == null ? null : value.gameObject);
                if (_selectedObject != value) {
                    _selectedObject = value;
                    OnObjectSelectedEvent.Invoke(value);
                }

                OnObjectSelectedRepeatedlyEvent.Invoke(value);
            }
        }

        #endregion

        #region Slides

        /// <summary>
        /// Instantiated once for each slide by CreateSlideControllerImpl. A SlideController
        /// component is added to the copy when the template has none.
        /// </summary>
        [FormerlySerializedAs("templateOfSlideObject")] [SerializeField]
        private GameObject _templateOfSlideObject;

        /// <summary>
        /// The single collection instance. SetPresentation gives it this manager, which it then
        /// uses for events, presentation length, prefabs and element creation.
        /// </summary>
        [NotNull] private readonly SlidesManager.SlideCollectionImpl _collection = new SlidesManager.SlideCollectionImpl();

        /// <summary>
        /// Gathers selection and collection changes between frames. LateUpdate broadcasts it and
        /// then calls Cleanup, so it describes at most one frame of changes.
        /// </summary>
        [NotNull] private readonly SlideEvent _slideEvent = new SlideEvent();

        /// <summary>
        /// Null until the first selection. The first read of SelectedSlideData fills it with the
        /// first slide in display order.
        /// </summary>
        public string SelectedSlideIdentifier { get; private set; }

        [NotNull]
        public SlideData SelectedSlideData {
            get {
                if (SelectedSlideIdentifier == null) {
                    SetSelectedSlideIdentifier(Collection.OrderedData.First().Id);
                } else {
                    if (_cachedSlideData != null && _cachedSlideData.Id.Equals(SelectedSlideIdentifier)) {
                        return _cachedSlideData;
                    }
                }

                _cachedSlideData = Collection.GetSlideData(SelectedSlideIdentifier);
                return _cachedSlideData;
            }
        }

        [NotNull]
        public SlideController SelectedSlide {
            get {
                if (_cachedSlideController != null && string.Equals(_cachedSlideController.Data.Id, SelectedSlideIdentifier)) {
                    return _cachedSlideController;
                }

                _cachedSlideController = Collection.GetSlideController(SelectedSlideData.Id);
                if (!_cachedSlideController.gameObject.activeSelf) {
                    _cachedSlideController.SetVisible();
                    SlideController.UpdateElementOrderAccordition();
                }

                return _cachedSlideController;
            }
        }

        /// <summary>
        /// In bulk mode each slide gets its own undo entry, but all of them sit in one group, so
        /// one undo reverts every slide. Slides that already use the name add no entry.
        /// </summary>
        public void SetTransitionName([NotNull] string aName) {
            if (BulkAction) {
                UndoController.Singleton.BeginGroup();
                foreach (SlideData data in Collection.OrderedData) {
                    SetTransitionNameToSlide(data, aName);
                }

                UndoController.Singleton.FinishGroup();
            } else {
                SetTransitionNameToSlide(SelectedSlide.Data, aName);
            }
        }

        /// <summary>
        /// Undo and redo capture the slide id and look the data up again rather than holding the
        /// data object. An unchanged name returns before anything is recorded, so the undo history
        /// gets no empty steps.
        /// </summary>
        private void SetTransitionNameToSlide([NotNull] SlideData data, [NotNull] string aName) {
            string slideId = data.Id;

            string backupTransitionAnimationName = data.TransitionAnimationName;
            if (string.Equals(data.TransitionAnimationName, aName)) {
                return;
            }

            // Add receives the undo closure first and the redo closure second, the order every Add
            // call in this class uses. The change is then applied once directly.
            UnityAction action = () => { Collection.GetSlideData(slideId).TransitionAnimationName = aName; };
            UndoController.Singleton.Add(() => { Collection.GetSlideData(slideId).TransitionAnimationName = backupTransitionAnimationName; }, action);
            action.Invoke();
        }

        #endregion
                
        #region Validator
        /// <summary>
        /// Editor-time check that only logs errors for missing inspector references. It changes
        /// nothing and does not stop play.
        /// </summary>
        private void OnValidate() {
            if (_templateOfSlideObject == null) {
                Debug.LogError("The template for the slide is not specified in SlidesManager");
            }

            if (_canvasTransform == null) {
                Debug.LogError("The canvas for the slides is not specified in SlidesManager");
            }
        }
        #endregion

        #region Presentation

        /// <summary>
        /// Set from Presentation.Current in Awake. The collection reads its Container, its kinetic
        /// mode flag and PresentationLength through the manager, and ChangeSlideTheme copies
        /// patterns through it.
        /// </summary>
        [NotNull]
        private Presentation _presentation;

        /// <summary>
        /// The presentation is assigned before the collection is given the manager, because
        /// SetManager reads the presentation's Container.
        /// </summary>
        public void SetPresentation(Presentation presentation) {
            _presentation = presentation;
            _presentation.SetSlidesManager(this);
            _collection.SetManager(this);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Registers the instance and turns bulk mode off. It then binds the current presentation
        /// and subscribes to the delete hot key, which OnDestroy unsubscribes.
        /// </summary>
        private void Awake() {
            Instance = this;
            BulkAction = false;
            SetPresentation(Presentation.Current);
            HotKeysManager.OnDeletePressed += OnDeletePressed;
        }

        /// <summary>
        /// Runs after the frame's Update calls, so all slide changes of a frame reach subscribers
        /// as one event. A newly selected slide is shown before subscribers run. Text animation
        /// speed is refreshed only for slides whose duration changed and whose controller exists,
        /// since Perform skips slides that are not built.
        /// </summary>
        private void LateUpdate() {
            if (!_slideEvent.HasChanges()) {
                return;
            }

            if (_slideEvent.IsSlideBecameSelected) {
                // Reading SelectedSlide builds the selected controller if needed and activates it
                // before EnsureVisible runs.
                SelectedSlide.EnsureVisible();
            }

            if (OnSlideEvent != null) {
                OnSlideEvent.Invoke(_slideEvent);
            }

            if (_slideEvent.ListOfIdOfSlidesWithChangedDuration != null) {
                foreach (string item in _slideEvent.ListOfIdOfSlidesWithChangedDuration) {
                    Collection.Perform(view => { view.UpdateTextAnimationSpeed(); }, item);
                }
            }

            // Resets the shared event so the next frame starts with no changes.
            _slideEvent.Cleanup();
        }

        /// <summary>
        /// Static events are not tied to this instance, so setting them to null releases every
        /// handler registered on them. OnSlideEvent is not cleared here.
        /// </summary>
        private void OnDestroy() {
            HotKeysManager.OnDeletePressed -= OnDeletePressed;
            OnObjectSelectedEvent = null;
            OnObjectSelectedRepeatedlyEvent = null;
            OnElementAddedToSlide = null;
            OnElementRemovedFromSlide = null;
        }

        /// <summary>
        /// Rebuilds a slide's elements from saved JSON. Each entry holds an ElementData table with
        /// a Type name and an ElementTransform table. Each restored element gets a new GUID,
        /// because GetElementById returns the first match and identifiers must differ across
        /// slides. Layout entries are skipped, and enum members with no case are logged and
        /// skipped. A name that is not an enum member makes Enum.Parse throw. GetSlideController
        /// disables the undo controller around this call.
        /// </summary>
        private void InstantiateSlideElements(SlideData slideData) {
            if (slideData.ElementJson == null) {
                throw new InvalidOperationException("There is not JSON with elements.");
            }

            foreach (Hashtable item in slideData.ElementJson) {
                Hashtable elementData = item["ElementData"] as Hashtable;
                string elementType = elementData["Type"].ToString();
                SlideElementType convertedType = (SlideElementType)Enum.Parse(typeof(SlideElementType), elementType);
                TransformData transformData = TransformData.FromObject(item["ElementTransform"] as Hashtable);

                switch (convertedType) {
                    case SlideElementType.Image:
                        ImageElementData imageData = new ImageElementData();
                        imageData.FromObject(elementData);
                        imageData.UniqueIdentifier = Guid.NewGuid().ToString();
                        AddImage(slideData.Id, imageData, transformData);
                        break;

                    case SlideElementType.Text:
                        TextElementData textData = new TextElementData();
                        textData.FromObject(elementData);
                        textData.UniqueIdentifier = Guid.NewGuid().ToString();
                        AddText(slideData.Id, textData, transformData);
                        break;

                    case SlideElementType.Watermark:
                        WatermarkElementData watermarkData = new WatermarkElementData();
                        watermarkData.FromObject(elementData);
                        watermarkData.UniqueIdentifier = Guid.NewGuid().ToString();
                        AddWatermark(slideData.Id, watermarkData, transformData);
                        break;

                    case SlideElementType.Layout:
                        continue;

                    default:
                        Debug.LogErrorFormat("{0} = {1}", "An attempt was made to use a slide element with an unknown type", elementType);
                        continue;
                }
            }
        }

        /// <summary>
        /// The live elements are written into ElementJson before removal. When undo inserts the
        /// same data object again, GetSlideController rebuilds the slide from that JSON. Perform
        /// skips a slide without a controller, so any JSON it already had stays. ExecuteAction
        /// receives the removal, and then the reinsertion as its reverse.
        /// </summary>
        private void RemoveSlideWithElements(string slideId) {
            SlideData data = Collection.GetSlideData(slideId);
            Collection.Perform(view => { data.ElementJson = view.ToJson(); }, slideId);
            UndoController.Singleton.ExecuteAction(() => { Collection.Remove(data.Id); }, () => { Collection.Insert(data); });
        }

        private void OnDeletePressed() {
            // Deletion is ignored while the window manager is active, in kinetic mode, or with
            // nothing selected. The selection must be a BaseSlideElementController.
            if (FastVSL.Utils.WindowManager.WindowManager.Singleton.isActiveAndEnabled || _presentation.IsKineticModeEnabled || SelectedObject == null) {
                return;
            }

            if (SelectedObject == null) {
                return;
            }

            BaseSlideElementController baseController = SelectedObject as BaseSlideElementController;
            TextElementController textController = SelectedObject as TextElementController;
            // Blocked elements are never deleted, and a text element in text-editing mode keeps
            // the key.
            if (baseController.IsBlocked || (textController && textController.IsEditTextMode)) {
                return;
            }
            
            // The transform captured at this moment is what undo restores. The selection is
            // cleared only after the element is gone, so selection handlers receive null.
            RemoveElement(baseController, SelectedObject.TransformData);
            SelectedObject = null;
        }

        /// <summary>
        /// The undo closure builds a new controller from copies of the element's data and
        /// transform, on the slide found by id. Undo therefore still works after this controller
        /// has been destroyed. The removal itself then runs directly rather than through the redo
        /// closure.
        /// </summary>
        public void RemoveElement(BaseSlideElementController element, TransformData backupTransformData) {
            string slideId = element.ParentSlideController.Data.Id;
            string elementId = element.Data.UniqueIdentifier;
            TransformData transformData = new TransformData(backupTransformData);

            UnityAction action = null;
            switch (element.Data.Type) {
                case SlideElementType.Text:
                    TextElementData textData = new TextElementData(element.Data as TextElementData);
                    action = () => {
                        SelectedObject = null;
                        SlideController view = Collection.GetSlideController(slideId);
                        TextElementController controller = view.AddText(PrefabOfTextElement, textData, transformData);
                        AllElements.Add(controller);
                    };

                    break;

                case SlideElementType.Watermark:
                    WatermarkElementData watermarkData = new WatermarkElementData(element.Data as WatermarkElementData);
                    action = () => {
                        SelectedObject = null;
                        SlideController view = Collection.GetSlideController(slideId);
                        WatermarkElement controller = view.AddWatermark(PrefabOfWatermark, watermarkData, transformData);
                        AllElements.Add(controller);
                    };
                    break;

                case SlideElementType.Image:
                    ImageElementData imageData = new ImageElementData(element.Data as ImageElementData);
                    action = () => {
                        SelectedObject = null;
                        SlideController view = Collection.GetSlideController(slideId);
                        ImageElement controller = view.AddImage(PrefabOfImageElement, imageData, transformData);
                        AllElements.Add(controller);
                    };
                    break;

                case SlideElementType.Layout:
                    break;

                default:
                    action = () => { };
                    Debug.LogErrorFormat("{0} = {1}", "An attempt was made to use a slide element with an unknown type", element.Data.Type.ToString());
                    break;
            }

            // Redo finds the element by the id captured above rather than holding a controller,
            // because undo replaces the controller with a newly built one.
            UndoController.Singleton.Add(action, () => {
                SelectedObject = null;
                SlideController view = Collection.GetSlideController(slideId);
                BaseSlideElementController controller = GetElementById(elementId);
                RemoveElementFromListOfAllElements(controller);
                view.RemoveElement(elementId);
            });

            // The element leaves the registry before the slide destroys it, the same order the
            // redo closure uses.
            RemoveElementFromListOfAllElements(element);
            element.ParentSlideController.RemoveElement(elementId);
        }

        /// <summary>
        /// Removes by reference. A controller that is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveElementFromListOfAllElements(BaseSlideElementController element) {
            AllElements.Remove(element);
        }

        public void RequestDeleteSlide([NotNull] SlideController slide) {
            // Only one slide left means no prompt at all, so the collection keeps at least one
            // slide, which SelectedSlideData relies on.
            if (Collection.Count <= 1) {
                return;
            }
            
            // Removal happens only in the first button's callback, so dismissing the alert another
            // way changes nothing. The collection's Remove throws for the slide at order 0.
            Alert alert = Alert.Build(AlertType.YesNo)
                .SetTitle("Attention!!!")
                .SetText("Are you sure you want to delete the selected slide cell?")
                .SetFirstButtonCallback(() => { RemoveSlideWithElements(slide.Data.Id); });
            alert.Display();
        }

        [NotNull]
        private BaseSlideElementController GetElementById([CanBeNull] string id) {
            return AllElements.First(element => string.Equals(element.Data.UniqueIdentifier, id));
        }

        /// <summary>
        /// The previous sibling index is read before anything changes. Both directions then look
        /// the element up by id, set its sibling index, and let its slide resync element order and
        /// re-render the thumbnail. Example: moving an element from index 2 to index 0 records an
        /// undo that sets index 2 again.
        /// </summary>
        public void ChangeElementOrder(BaseSlideElementController element, int newOrder) {
            int prevOrder = element.transform.GetSiblingIndex();
            string elementId = element.Data.UniqueIdentifier;
            string slideId = element.ParentSlideController.Data.Id;

            UnityAction action = () => {
                SlideController controller = Collection.GetSlideController(slideId);
                BaseSlideElementController e = GetElementById(elementId);
                e.transform.SetSiblingIndex(newOrder);
                controller.UpdateElementsOrder();
                controller.RequestThumbnailRender();
            };
            UndoController.Singleton.Add(() => {
                SlideController controller = Collection.GetSlideController(slideId);
                BaseSlideElementController e = GetElementById(elementId);
                e.transform.SetSiblingIndex(prevOrder);
                controller.UpdateElementsOrder();
                controller.RequestThumbnailRender();
            }, action);

            action.Invoke();
        }

        /// <summary>
        /// CopyPattern runs first, with the pattern id as both arguments, and is not part of the
        /// undo entry. Undo and redo set the slide's TemplateId. When the slide has a controller,
        /// they also switch its template and re-render its thumbnail. The old id is captured before
        /// any change.
        /// </summary>
        public void ChangeSlideTheme(SlideData data, string patternId) {
            string slideId = data.Id;
            _presentation.CopyPattern(patternId, patternId);
            
            string currentTemplateId = data.TemplateId;
            string newTemplateId = patternId;
            
            UnityAction action = () => {
                Collection.GetSlideData(slideId).TemplateId = newTemplateId;
                Collection.Perform(view => {
                    view.ChangeTemplate(newTemplateId);
                    view.RequestThumbnailRender();
                }, slideId);
            };

            UnityAction revert = () => {
                Collection.GetSlideData(slideId).TemplateId = currentTemplateId;
                Collection.Perform(view => {
                    view.ChangeTemplate(currentTemplateId);
                    view.RequestThumbnailRender();
                }, slideId);
            };
            
            UndoController.Singleton.Add(revert, action);
            action.Invoke();
        }

        /// <summary>
        /// Selecting the current slide again does nothing. For a different slide, the old slide's
        /// controller, if built, is hidden and the selected object cleared. The new slide is not
        /// shown here: LateUpdate reads SelectedSlide once the event reports the selection.
        /// </summary>
        public void SetSelectedSlideIdentifier([NotNull] string uniqueIdentifier) {
            string previousSelectedSlideId = SelectedSlideIdentifier;
            if (string.Equals(previousSelectedSlideId, uniqueIdentifier)) {
                return;
            }

            if (previousSelectedSlideId != null) {
                Collection.Perform(view => {
                    view.gameObject.SetActive(false);
                    SelectedObject = null;
                }, previousSelectedSlideId);
            }
            
            // Called before the assignment, so the second argument still carries the previous
            // identifier.
            _slideEvent.DidSelect(uniqueIdentifier, SelectedSlideIdentifier);
            SelectedSlideIdentifier = uniqueIdentifier;
        }

        /// <summary>
        /// Changes nothing by itself. It only adds the data to the event that the next LateUpdate
        /// broadcasts.
        /// </summary>
        public void ForceUpdateSlide([CanBeNull] SlideData data) {
            _slideEvent.DidUpdate(data);
        }

        /// <summary>
        /// The live event object that LateUpdate broadcasts and then resets, so its content
        /// describes only the changes since the last broadcast.
        /// </summary>
        [NotNull]
        public SlideEvent LastSlideEvent => _slideEvent;

        [NotNull]
        public ISlideCollection Collection => _collection;

        /// <summary>
        /// Enumerating builds every controller that does not exist yet, because GetSlideController
        /// creates them on demand.
        /// </summary>
        public IEnumerable<SlideController> SlideList => Collection.OrderedData.Select(data => Collection.GetSlideController(data.Id));
        public SlideController GetSlideById(string id) => Collection.GetSlideController(id);

        /// <summary>
        /// Maps each slide id to its data, a controller created on demand, and the actions queued
        /// until that controller exists. _orderedData holds every slide at the index equal to its
        /// Order. _installedData holds only the timeline slides in the same relative order, each
        /// starting where the previous one ends. A slide at order 0 is forced onto the timeline
        /// whenever it is added or inserted.
        /// </summary>
        private class SlideCollectionImpl : ISlideCollection {
            /// <summary>
            /// Actions passed to Schedule run immediately once the controller exists. Until then
            /// they wait in _actions, which GetSlideController runs after it has built and filled
            /// the controller.
            /// </summary>
            private class Slide {
                [NotNull]
                public readonly SlideData Data;

                private readonly IList<Action<SlideController>> _actions = new List<Action<SlideController>>();

                public Slide(SlideData data) {
                    Data = data;
                }

                [CanBeNull]
                public SlideController Controller { get; set; }

                /// <summary>
                /// Returns true when the action ran now, and false when it was queued.
                /// </summary>
                public bool Schedule([NotNull] Action<SlideController> action) {
                    if (Controller != null) {
                        action.Invoke(Controller);
                        return true;
                    }

                    _actions.Add(action);
                    return false;
                }

                /// <summary>
                /// Only queued actions can be cancelled. Once the controller exists, a scheduled
                /// action has already run and nothing is removed.
                /// </summary>
                public void Cancel([NotNull] Action<SlideController> action) {
                    if (Controller == null) {
                        _actions.Remove(action);
                    }
                }

                /// <summary>
                /// Runs the queue in insertion order and then empties it. If an action throws, the
                /// queue is not cleared.
                /// </summary>
                public void ExecuteAllActions() {
                    foreach (Action<SlideController> action in _actions) {
                        action.Invoke(Controller);
                    }

                    _actions.Clear();
                }
            }

            /// <summary>
            /// Array.Resize and the insert and slice helpers replace these arrays. An array
            /// obtained earlier from OrderedData or InstalledData therefore does not see later
            /// changes.
            /// </summary>
            private readonly IDictionary<string, Slide> _slides = new Dictionary<string, Slide>();
            private SlideData[] _installedData = new SlideData[0];
            private SlideData[] _orderedData = new SlideData[0];

            /// <summary>
            /// Appends one slide at the end of display order. A duplicate id makes _slides.Add
            /// throw after DidAdd has already been reported. A timeline slide is appended after the
            /// last installed one. PresentationLength is reset to its duration for order 0 and
            /// grows by it otherwise. Example: durations 3 then 2 give lengths 3 then 5.
            /// </summary>
            public void PushBack(SlideData data) {
                _manager._slideEvent.DidAdd(data);
                _slides.Add(data.Id, new Slide(data));

                // The current length is the index of the new last slot, so the data is stored at
                // its new Order once the array has grown.
                data.DidChangeOrder(_orderedData.Length);
                Array.Resize(ref _orderedData, _orderedData.Length + 1);
                _orderedData[data.Order] = data;

                data.IsOnTimeline = data.IsOnTimeline || data.Order == 0;
                if (!data.IsOnTimeline) {
                    return;
                }

                int index = _installedData.Length;
                // AdjustTime runs before the array grows, so index - 1 still names the previous
                // last timeline slide.
                AdjustTime(data, index);
                Array.Resize(ref _installedData, index + 1);
                _installedData[index] = data;

                if (data.Order == 0) {
                    _manager._presentation.PresentationLength = data.Duration;
                }
                else {
                    _manager._presentation.PresentationLength += data.Duration;
                }
            }

            /// <summary>
            /// Appends a batch with one resize of each array. Installed slides go to consecutive
            /// timeline slots, and their durations are summed into a single length update. Example:
            /// a timeline of length 10 plus a batch with installed durations 2 and 4 gives 16. On
            /// an empty collection the same batch gives 6, because the sum replaces the old length.
            /// </summary>
            public void PushBack(SlideData[] dataList) {
                _manager._slideEvent.DidAdd(dataList);

                int index = _orderedData.Length;
                Array.Resize(ref _orderedData, index + dataList.Length);

                int installIndex = _installedData.Length;
                int arrayLength = dataList.Count(data => data.IsOnTimeline);
                // When nothing is installed yet, the first slide of the batch will be forced onto
                // the timeline by the order-0 rule below. One more slot is reserved for it when it
                // is not marked as installed.
                if (installIndex == 0 && dataList.Length > 0 && !dataList[0].IsOnTimeline) {
                    Debug.LogWarning("The first SlideData object must be installed.");
                    arrayLength += 1;
                }

                if (arrayLength > 0) {
                    Array.Resize(ref _installedData, installIndex + arrayLength);
                }

                float lengthOfPresentation = 0.0f;
                foreach (SlideData data in dataList) {
                    _slides.Add(data.Id, new Slide(data));
                    data.DidChangeOrder(index);
                    _orderedData[index] = data;
                    ++index;

                    data.IsOnTimeline = data.IsOnTimeline || data.Order == 0;
                    if (!data.IsOnTimeline) {
                        continue;
                    }

                    // Index installIndex - 1 is either the last slide already on the timeline or
                    // the batch slide written in the previous pass, so start times chain through
                    // the whole batch.
                    AdjustTime(data, installIndex);
                    _installedData[installIndex] = data;
                    ++installIndex;
                    lengthOfPresentation += data.Duration;
                }

                if (arrayLength == 0) {
                    return;
                }

                // Equal sizes mean the timeline held nothing before this call, so the sum replaces
                // the old length instead of adding to it.
                if (arrayLength == _installedData.Length) {
                    _manager._presentation.PresentationLength = lengthOfPresentation;
                }
                else {
                    _manager._presentation.PresentationLength += lengthOfPresentation;
                }
            }

            /// <summary>
            /// Puts a slide at its own stored Order, which the reinsertion in
            /// RemoveSlideWithElements relies on. Later slides move up one place and are renumbered
            /// to their index. On the timeline, the slide goes before the first installed slide
            /// with a larger Order. Each later timeline slide then starts at the previous end, and
            /// the length becomes the last end time.
            /// </summary>
            public void Insert(SlideData data) {
                _manager._slideEvent.DidInsert(data);
                _slides.Add(data.Id, new Slide(data));

                ArrayExtension.Insert(ref _orderedData, data, data.Order);
                for (int i = data.Order + 1; i < _orderedData.Length; ++i) {
                    _orderedData[i].DidChangeOrder(i);
                }

                data.IsOnTimeline = data.IsOnTimeline || data.Order == 0;
                if (!data.IsOnTimeline) {
                    return;
                }

                int installIndex;
                // Example: with installed slides now at orders 0, 2 and 6, a slide inserted at
                // order 3 stops the scan at index 2 and lands between orders 2 and 6.
                for (installIndex = 0; installIndex < _installedData.Length; ++installIndex) {
                    if (_installedData[installIndex].Order > data.Order) {
                        break;
                    }
                }

                AdjustTime(data, installIndex);
                ArrayExtension.Insert(ref _installedData, data, installIndex);
                ++installIndex;

                for (; installIndex < _installedData.Length; ++installIndex) {
                    _installedData[installIndex].StartTime = _installedData[installIndex - 1].EndTime;
                }

                // Taken from the last end time rather than a sum, since every start after the
                // insertion point has just been rechained.
                _manager._presentation.PresentationLength = _installedData[_installedData.Length - 1].EndTime;
            }

            /// <summary>
            /// The slide at order 0 cannot be removed. The controller's game object is handed to
            /// Object.Destroy, which finishes at the end of the frame. The removed data keeps its
            /// Order, because the renumbering below touches only the slides that remain, and Insert
            /// later puts it back at that same place.
            /// </summary>
            public void Remove(string uniqueIdentifier) {
                Slide item = _slides[uniqueIdentifier];
                SlideData data = item.Data;
                if (data.Order == 0) {
                    throw new IndexOutOfRangeException("Removing of object with order 0 is forbidden");
                }

                if (item.Controller != null) {
                    UnityEngine.Object.Destroy(item.Controller.gameObject);
                }

                if (string.Equals(_manager.SelectedSlideIdentifier, data.Id)) {
                    // Order - 1 is never negative here, because order 0 was rejected above.
                    _manager.SetSelectedSlideIdentifier(_orderedData[data.Order - 1].Id);
                }

                _manager._slideEvent.DidRemove(data);
                _slides.Remove(uniqueIdentifier);

                // After the slice, the slides from data.Order onward are renumbered to their new
                // index.
                ArrayExtension.Slice(ref _orderedData, data.Order);
                for (int i = data.Order; i < _orderedData.Length; ++i) {
                    _orderedData[i].DidChangeOrder(i);
                }

                if (!data.IsOnTimeline) {
                    return;
                }

                // For a timeline slide, the following timeline slides are rechained from the
                // previous end time, or from 0 at the first slot. The length then becomes the last
                // end time.
                int installIndex = 0;
                for (; installIndex < _installedData.Length; ++installIndex) {
                    if (_installedData[installIndex] == data) {
                        break;
                    }
                }

                ArrayExtension.Slice(ref _installedData, installIndex);
                for (; installIndex < _installedData.Length; ++installIndex) {
                    if (installIndex == 0) {
                        _installedData[installIndex].StartTime = 0.0f;
                    }
                    else {
                        _installedData[installIndex].StartTime = _installedData[installIndex - 1].EndTime;
                    }
                }

                _manager._presentation.PresentationLength = _installedData[_installedData.Length - 1].EndTime;
            }

            /// <summary>
            /// Moves a slide by swapping it with a neighbour one step at a time, carrying its
            /// timeline index so timeline slots swap in step. The first slide may move only when a
            /// second slide exists and is on the timeline, which keeps a timeline slide at order 0.
            /// An off-timeline slide cannot be moved to position 0.
            /// </summary>
            public void Move(string uniqueIdentifier, int toPosition) {
                SlideData data = GetSlideData(uniqueIdentifier);
                if (data.Order == 0) {
                    if (_orderedData.Length == 1) {
                        throw new InvalidOperationException("Can't move the single object.");
                    }

                    if (!_orderedData[1].IsOnTimeline) {
                        throw new IndexOutOfRangeException("Moving of object with order 0 is forbidden when the second object isn't installed.");
                    }
                }
                else {
                    if (toPosition == 0 && !data.IsOnTimeline) {
                        throw new IndexOutOfRangeException("Install object to timeline before move it to the first position.");
                    }
                }

                if (data.Order == toPosition) {
                    return;
                }

                // For an off-timeline slide the index stays 0 and is never read, because Swap
                // returns before touching the timeline when either slide is off it.
                int installIndex = 0;
                if (data.IsOnTimeline) {
                    for (; installIndex < _installedData.Length; ++installIndex) {
                        if (_installedData[installIndex] == data) {
                            break;
                        }
                    }
                }

                _manager._slideEvent.DidMove(data, data.Order, toPosition);

                // Example: moving order 1 to 3 swaps with the slides at 2 and then 3. Each Swap
                // raises data.Order by one until it equals the target.
                bool ascend = data.Order < toPosition;
                while (data.Order != toPosition) {
                    SlideData left;
                    SlideData right;
                    if (ascend) {
                        left = data;
                        right = _orderedData[data.Order + 1];
                    }
                    else {
                        left = _orderedData[data.Order - 1];
                        right = data;
                    }

                    Swap(left, right, ascend, ref installIndex);
                }
            }

            /// <summary>
            /// Inserts an off-timeline slide before the first timeline slide with a larger Order
            /// and takes its time from the timeline slide before it. PresentationLength is left
            /// unchanged. The duration is at least 0.5, and the previous slide must keep at least
            /// 0.5. Example: previous 4 and request 1 leave 3 and 1, while previous 1.2 and request
            /// 1 would leave 0.2 and throw.
            /// </summary>
            public void Install(string uniqueIdentifier, float withDuration) {
                SlideData slideData = GetSlideData(uniqueIdentifier);
                if (slideData.IsOnTimeline) {
                    throw new InvalidOperationException("Slide is already installed");
                }

                int installIndex = 0;
                for (; installIndex < _installedData.Length; ++installIndex) {
                    if (_installedData[installIndex].Order > slideData.Order) {
                        break;
                    }
                }

                slideData.Duration = Math.Max(withDuration, 0.5f);
                SlideData previousSlideData = _installedData[installIndex - 1];
                float duration = previousSlideData.Duration - slideData.Duration;
                if (duration < 0.5f) {
                    throw new InvalidOperationException("There is no space to install data");
                }

                previousSlideData.Duration = duration;
                AdjustTime(slideData, installIndex);
                ArrayExtension.Insert(ref _installedData, slideData, installIndex);
                slideData.IsOnTimeline = true;
                _manager._slideEvent.DidInstall(slideData, previousSlideData);
                _manager._slideEvent.DidUpdate(previousSlideData);
            }

            /// <summary>
            /// The reverse of Install: the slide's duration goes back to the timeline slide before
            /// it, its slot is removed and the flag cleared. The slide at order 0 cannot be
            /// uninstalled. The search starts at 1 so that installIndex - 1 always names a previous
            /// slide.
            /// </summary>
            public void Uninstall(string uniqueIdentifier) {
                SlideData slideData = GetSlideData(uniqueIdentifier);
                if (!slideData.IsOnTimeline) {
                    throw new InvalidOperationException("Slide wasn't installed");
                }

                if (slideData.Order == 0) {
                    throw new InvalidOperationException("There is no way how to uninstall the first slide.");
                }

                int installIndex = 1;
                for (; installIndex < _installedData.Length; ++installIndex) {
                    if (_installedData[installIndex] == slideData) {
                        break;
                    }
                }

                SlideData previousSlideData = _installedData[installIndex - 1];
                previousSlideData.Duration += slideData.Duration;

                ArrayExtension.Slice(ref _installedData, installIndex);

                slideData.IsOnTimeline = false;
                _manager._slideEvent.DidUninstall(slideData, previousSlideData);
                _manager._slideEvent.DidUpdate(previousSlideData);
            }

            /// <summary>
            /// Writes the live elements into ElementJson first, so the clone carries the current
            /// elements rather than an older snapshot. The clone gets a new GUID and is not added
            /// to the collection here.
            /// </summary>
            public SlideData CloneSlide(string slideId) {
                Slide slide = _slides[slideId];
                if (slide.Controller != null) {
                    slide.Data.ElementJson = slide.Controller.ToJson();
                }

                return slide.Data.Clone(Guid.NewGuid().ToString());
            }

            /// <summary>
            /// An unknown id makes the dictionary indexer throw KeyNotFoundException.
            /// </summary>
            public SlideData GetSlideData(string uniqueIdentifier) {
                return _slides[uniqueIdentifier].Data;
            }

            /// <summary>
            /// Builds a controller on first request. It is instantiated hidden, then filled from
            /// saved JSON with the restored bulk font settings applied, or, without JSON, from the
            /// kinetic template or the text pattern. Queued actions run last. Controller is
            /// assigned before filling, so element adders that look this id up again get it back
            /// instead of building a second one. Undo is disabled throughout and re-enabled in
            /// finally, even when filling throws.
            /// </summary>
            public SlideController GetSlideController(string uniqueIdentifier) {
                Slide slide = _slides[uniqueIdentifier];
                if (slide.Controller != null) {
                    return slide.Controller;
                }

                UndoController.Singleton.SetEnabled(false);

                try {
                    slide.Controller = _manager.CreateSlideControllerImpl(slide.Data);
                    slide.Controller.RequestThumbnailRender();
                    if (slide.Data.ElementJson == null) {
                        if (_manager._presentation.IsKineticModeEnabled) {
                            SetupKineticController(slide);
                        }
                        else {
                            SetupController(slide);
                        }
                    }
                    else {
                        _manager.InstantiateSlideElements(slide.Data);
                        RestoreResultOfBulkAction(slide.Controller);
                    }

                    slide.ExecuteAllActions();
                }
                finally {
                    UndoController.Singleton.SetEnabled(true);
                }

                return slide.Controller;
            }

            public bool Contains(string uniqueIdentifier) {
                return _slides.ContainsKey(uniqueIdentifier);
            }

            /// <summary>
            /// Both properties return the live arrays, so writing into them changes the collection
            /// directly.
            /// </summary>
            public SlideData[] OrderedData => _orderedData;

            public SlideData[] InstalledData => _installedData;

            /// <summary>
            /// Enumerating builds every controller that is still missing, in display order.
            /// </summary>
            public IEnumerable<SlideController> AllSlideControllers {
                get {
                    return _orderedData.Select(element => GetSlideController(element.Id));
                }
            }

            #region Iteration

            /// <summary>
            /// Runs the action only when the slide exists and already has a controller. Unknown ids
            /// and unbuilt slides are skipped without error, while Schedule queues for unbuilt
            /// slides.
            /// </summary>
            public void Perform(System.Action<SlideController> action, string slideWithId) {
                if (!_slides.ContainsKey(slideWithId)) {
                    return;
                }

                Slide slide = _slides[slideWithId];
                if (slide.Controller != null) {
                    action.Invoke(slide.Controller);
                }
            }

            /// <summary>
            /// Throws for an unknown id. Slide.Schedule decides whether the action runs now or is
            /// queued.
            /// </summary>
            public bool Schedule(System.Action<SlideController> action, string slideWithId) {
                return _slides[slideWithId].Schedule(action);
            }

            public void Cancel(System.Action<SlideController> action, string slideWithId) {
                _slides[slideWithId].Cancel(action);
            }
            #endregion

            /// <summary>
            /// One table per slide in display order, holding the data under SlideData. Under
            /// ElementList go the live controller's elements, or the stored ElementJson when the
            /// slide is not built. ElementList is omitted when neither exists.
            /// </summary>
            public Hashtable[] ToJson() {
                Hashtable[] result = new Hashtable[_orderedData.Length];
                for (int i = 0; i < _orderedData.Length; ++i) {
                    SlideData slideData = _orderedData[i];
                    Hashtable map = new Hashtable {
                        {"SlideData", slideData.ToObject()}
                    };
                    
                    Slide slide = _slides[slideData.Id];
                    Hashtable[] elements = slide.Controller != null ? slide.Controller.ToJson() : slide.Data.ElementJson;
                    if (elements != null) {
                        map.Add("ElementList", elements);
                    }

                    result[i] = map;
                }

                return result;
            }

            /// <summary>
            /// Counts every slide, on the timeline or not.
            /// </summary>
            public int Count => _slides.Count;

            #region Helper methods

            /// <summary>
            /// Raises a duration below 0.5 to 0.5. At the first slot it sets the start time to 0,
            /// and logs only when the old value differed from zero by more than Mathf.Epsilon.
            /// Anywhere else the start is the previous timeline slide's end. Callers run it before
            /// writing the slide into _installedData, because it reads the slot at
            /// installationIndex - 1.
            /// </summary>
            private void AdjustTime([NotNull] SlideData data, int installationIndex) {
                if (data.Duration < 0.5f) {
                    data.Duration = 0.5f;
                    Debug.Log("The duration of slide #" + data.Order + " was fixed.");
                }

                if (installationIndex == 0) {
                    if (!(Math.Abs(data.StartTime) > Mathf.Epsilon)) {
                        return;
                    }

                    data.StartTime = 0.0f;
                    Debug.Log("The start time of slide #" + data.Order + " was fixed.");
                }
                else {
                    data.StartTime = _installedData[installationIndex - 1].EndTime;
                }
            }

            /// <summary>
            /// Exchanges two neighbours, left having the lower order. Orders and display slots
            /// always swap. Timeline slots and start times swap only when both slides are on the
            /// timeline, since otherwise their timeline order does not change. The right slide
            /// takes left's old start, and left then starts at right.EndTime, read after that
            /// assignment. installIndex follows the moving slide one slot up or down.
            /// </summary>
            private void Swap(SlideData left, SlideData right, bool ascend, ref int installIndex) {
                left.DidChangeOrder(left.Order + 1);
                right.DidChangeOrder(right.Order - 1);
                _orderedData[left.Order] = left;
                _orderedData[right.Order] = right;

                if (!left.IsOnTimeline || !right.IsOnTimeline) {
                    return;
                }

                right.StartTime = left.StartTime;
                left.StartTime = right.EndTime;
                if (ascend) {
                    _installedData[installIndex] = right;
                    ++installIndex;
                    _installedData[installIndex] = left;
                }
                else {
                    _installedData[installIndex] = left;
                    --installIndex;
                    _installedData[installIndex] = right;
                }
            }

            /// <summary>
            /// Runs only after a rebuild from JSON. It reapplies the slide's RestoredData font
            /// settings to each text element and skips other element types.
            /// </summary>
            private static void RestoreResultOfBulkAction([NotNull] SlideController controller) {
                foreach (BaseSlideElementController slideElementController in controller.ElementList) {
                    TextElementController textController = slideElementController as TextElementController;
                    if (textController == null) {
                        continue;
                    }

                    ApplyRestoredBulkAction(textController, controller.Data);
                }
            }

            /// <summary>
            /// Each setting is applied only when it is set, so missing fields leave the values
            /// already restored on the element.
            /// </summary>
            private static void ApplyRestoredBulkAction(TextElementController textElement, SlideData data) {
                if (data.RestoredData.FontName != null) {
                    textElement.ChangeFont(data.RestoredData.FontName);
                }

                if (data.RestoredData.FontSize != null) {
                    textElement.ChangeFontSize(data.RestoredData.FontSize.Value);
                }

                if (data.RestoredData.FontStyle != null) {
                    textElement.ChangeFontStyle(data.RestoredData.FontStyle.Value);
                }

                if (data.RestoredData.FontColor != null) {
                    textElement.ChangeFontColor(data.RestoredData.FontColor.Value);
                }

                if (data.RestoredData.TextAnchor != null) {
                    textElement.ChangeTextAlignment(data.RestoredData.TextAnchor.Value);
                }
            }

            #endregion

            /// <summary>
            /// Assigned once per manager by SetManager, and used for events, the presentation,
            /// prefabs and element creation.
            /// </summary>
            private SlidesManager _manager;
            /// <summary>
            /// The latest TextFontAndColor from the container, kept up to date by the listener.
            /// SetupController reads its font name and colour as defaults.
            /// </summary>
            private TextFontAndColor _fontAndColor;
            /// <summary>
            /// The text prefab's RectTransform, used as the starting transform for text built from
            /// a text pattern.
            /// </summary>
            private RectTransform _textRectTransform;
            
            /// <summary>
            /// Returns at once for the same manager. In the editor outside play mode it stops after
            /// storing the manager. Otherwise it takes any TextFontAndColor already in the
            /// container, subscribes a listener so later additions and modifications replace it,
            /// and caches the text prefab's RectTransform.
            /// </summary>
            public void SetManager([NotNull] SlidesManager manager) {
                if (_manager == manager) {
                    return;
                }

                _manager = manager;

                if (Application.isEditor && !Application.isPlaying) {
                    return;
                }

                IContainer container = _manager._presentation.Container;
                if (container.Contains<TextFontAndColor>(false)) {
                    _fontAndColor = container.Get<TextFontAndColor>();
                }

                ISubscriberManager subscriberManager = container.SubscriberManager;
                TextFontAndColorListener listener = new TextFontAndColorListener();
                listener.Parent = this;
                subscriberManager.Subscribe<TextFontAndColor>(listener);

                _textRectTransform = _manager.PrefabOfTextElement.GetComponent<RectTransform>();
            }

            /// <summary>
            /// Additions and modifications replace the parent's cached value, and the as-cast
            /// yields null for other value types. Removals and errors are ignored, so the last
            /// value stays cached after a removal.
            /// </summary>
            private class TextFontAndColorListener : IContainerListener {
                public SlideCollectionImpl Parent;

                public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value) {
                    Parent._fontAndColor = value as TextFontAndColor;
                }

                public void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value) {
                    Parent._fontAndColor = value as TextFontAndColor;
                }

                public void ObjectWasRemoved<TKey>(object sender, TKey key, Type type) { }

                public void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type) { }
            }

            /// <summary>
            /// Creates one text element for each string in TextPattern. Font name and colour come
            /// from RestoredData when set, otherwise from the container's TextFontAndColor. Size,
            /// style and alignment fall back to fixed values. Each element starts from the text
            /// prefab's transform, is resized, and is then centred vertically.
            /// </summary>
            private void SetupController([NotNull] Slide slide) {
                foreach (string text in slide.Data.TextPattern) {
                    TextElementData textData = new TextElementData {
                        FontName = slide.Data.RestoredData.FontName ?? _fontAndColor.FontName,
                        FontColor = slide.Data.RestoredData.FontColor ?? _fontAndColor.TextColor,
                        FontSize = slide.Data.RestoredData.FontSize ?? 82,
                        Style = slide.Data.RestoredData.FontStyle ?? FontStyle.Normal,
                        Alignment = slide.Data.RestoredData.TextAnchor ?? TextAnchor.UpperCenter,
                        Text = text
                    };

                    TextElementController controller = _manager.InitTextElement(slide.Controller, textData, new TransformData(_textRectTransform));
                    controller.UpdateSize();
                    controller.AlignmentCenterVertical();
                }
            }

            /// <summary>
            /// Chooses a template slide by Order modulo the template's slide count, so templates
            /// repeat: with 3 template slides, order 4 uses template slide 1. Non-text elements are
            /// built first, then text elements from the highest Position.y to the lowest. Pattern
            /// strings then replace text in ElementList order, up to the shorter of the two counts.
            /// </summary>
            private void SetupKineticController([NotNull] Slide slide) {
                FastVSL.DesignTemplates.v2.KineticDesignTemplate kinetic =
                    _manager._presentation.Container.Get<FastVSL.DesignTemplates.v2.DesignTemplate>() as FastVSL.DesignTemplates.v2.KineticDesignTemplate;
                if (kinetic != null) {
                    int templateSlideIndex = slide.Data.Order % kinetic.Slides.Count;
                    FastVSL.DesignTemplates.Slide templateSlide = kinetic.Slides[templateSlideIndex];
                    IEnumerable<SlideElement> elements = templateSlide.Elements;
                    IOrderedEnumerable<SlideElement> textOrdered = elements
                            .Where(element => element.Type == SlideElementType.Text)
                            .OrderByDescending(element => ((TextSlideElement)element).Position.y);
                    IEnumerable<SlideElement> orderedList = elements.Where(element => element.Type != SlideElementType.Text).Concat(textOrdered);
                    foreach (SlideElement elementTemplate in orderedList) {
                        Setup(slide.Controller, elementTemplate);
                    }
                }

                BaseSlideElementController[] allTextElements = slide.Controller.ElementList.Where(item => item.Data.Type == SlideElementType.Text).ToArray();
                for (int i = 0; i < allTextElements.Length && i < slide.Data.TextPattern.Length; ++i) {
                    TextElementController controller = allTextElements[i] as TextElementController;
                    controller.ChangeText(slide.Data.TextPattern[i]);
                    controller.UpdateHeightForKinetic();
                }
            }

            /// <summary>
            /// Text spans the whole parent through its anchors, with a 1280 by 720 frame times the
            /// constant, a single line, and a character limit equal to the template text's length.
            /// Images are centre-anchored at the template's position, size and angle. Watermark and
            /// layout templates create nothing, and any other type throws.
            /// </summary>
            private void Setup([NotNull] SlideController controller, [NotNull] SlideElement elementTemplate) {
                switch (elementTemplate.Type) {
                    case SlideElementType.Text:
                        TransformData textTransform = new TransformData();
                        TextSlideElement textTemplate = (TextSlideElement)elementTemplate;
                        TextElementData textData = new TextElementData {
                            FontName = textTemplate.FontName,
                            FontSize = textTemplate.FontSize,
                            FontColor = textTemplate.TextColor,
                            Alignment = TextAnchor.MiddleCenter,
                            Style = FontStyle.Normal,
                            Text = textTemplate.Text,
                            TextFx = textTemplate.TextFxAnimationJson,
                            CharacterLimit = textTemplate.Text.Length,
                            MultiLine = UnityEngine.UI.InputField.LineType.SingleLine
                        };
                        textTransform.RectPosition = textTemplate.Position;
                        textTransform.MinAnchor = Vector2.zero;
                        textTransform.MaxAnchor = Vector2.one;
                        textTransform.RotationAngleZ = textTemplate.Angle;
                        textTransform.Width = _COLOR_TEXTURE_SIZE * 1280;
                        textTransform.Height = _COLOR_TEXTURE_SIZE * 720;
                        _manager.InitTextElement(controller, textData, textTransform);
                        break;

                    case SlideElementType.Image:
                        TransformData imageTransform = new TransformData();
                        ImageSlideElement imageTemplate = (ImageSlideElement)elementTemplate;
                        ImageElementData imageData =
                            new ImageElementData(_COLOR_TEXTURE_SIZE, _COLOR_TEXTURE_SIZE, imageTemplate.Color.ComputeObjectId());
                        // The texture identifier is computed from the template colour, so elements
                        // of the same colour share one texture in the container. The Contains
                        // check stops a second copy from being created.
                        if (!_manager._presentation.Container.Contains<Texture2D>(imageData.TextureIdentifier, false)) {
                            _manager._presentation.Container.Put(
                                ImageTools.CreateTexture(imageTemplate.Color, imageData.TextureWidth, imageData.TextureHeight),
                                imageData.TextureIdentifier);
                        }

                        imageTransform.RectPosition = imageTemplate.Position;
                        imageTransform.MinAnchor = Vector2.one * 0.5f;
                        imageTransform.MaxAnchor = Vector2.one * 0.5f;
                        imageTransform.RotationAngleZ = imageTemplate.Angle;
                        imageTransform.Width = imageTemplate.Size.x;
                        imageTransform.Height = imageTemplate.Size.y;
                        ImageElement icon = controller.AddImage(_manager.PrefabOfImageElement, imageData, imageTransform);
                        _manager.AllElements.Add(icon);
                        break;

                    case SlideElementType.Watermark:
                        break;

                    case SlideElementType.Layout:
                        break;

                    default:
                        throw new MissingComponentException("What the ...?");
                }
            }
        }

        #endregion

        #region PrefabInstantiation

        [NotNull]
        private SlideController CreateSlideControllerImpl([NotNull] SlideData data) {
            GameObject container = Instantiate(_templateOfSlideObject, _canvasTransform);
            SlideController controller = container.GetComponent<SlideController>();
            if (controller == null) {
                controller = container.AddComponent<SlideController>();
            }

            controller.transform.SetSiblingIndex(data.Order);
            controller.InitializeData(data);
            controller.gameObject.SetActive(false);
            return controller;
        }

        #endregion

        #region OperationElements
        
        /// <summary>
        /// Expects a text element to be selected. Nothing is recorded when the marker already
        /// matches. The copy taken before the change is what undo assigns back as the controller's
        /// Data.
        /// </summary>
        public void ChangeListMarker(ListMarkerType markerType) {
            TextElementController changedElement = SelectedObject as TextElementController;
            TextElementData currentElement = new TextElementData(changedElement.Data as TextElementData);
            if (currentElement.MarkerType.Equals(markerType)) {
                return;
            }

            string id = currentElement.UniqueIdentifier;
            // Undo puts back a copy of the data taken before the change. Redo applies the marker
            // again by id.
            UndoController.Singleton.Add(() => {
                TextElementController controller = GetElementById(id) as TextElementController;
                controller.Data = currentElement;
                controller.ParentSlideController.RequestThumbnailRender();
            }, () => {
                TextElementController controller = GetElementById(id) as TextElementController;
                controller.ChangeListMarker(markerType);
                controller.ParentSlideController.RequestThumbnailRender();
            });

            changedElement.ChangeListMarker(markerType);
            changedElement.ParentSlideController.RequestThumbnailRender();
        }

        /// <summary>
        /// Records a change only when the finished text differs from the stored text. Undo and redo
        /// both clear the selection, set the text on the element found by id, and re-render the
        /// thumbnail. The group also holds any entries that ChangeText itself records.
        /// </summary>
        public void OnEndEditText(string elementId, string text) {
            TextElementController controller = GetElementById(elementId) as TextElementController;
            TextElementData newData = controller.Data as TextElementData;

            if (!newData.Text.Equals(text)) { 
                string textBeforeChanges = newData.Text;
                string id = newData.UniqueIdentifier;
                UndoController.Singleton.BeginGroup();

                UndoController.Singleton.Add(() => {
                        SelectedObject = null;
                        TextElementController c = GetElementById(id) as TextElementController;
                        c.ChangeText(textBeforeChanges);
                        c.ParentSlideController.RequestThumbnailRender();
                    }, () => {
                        SelectedObject = null;
                        TextElementController c = GetElementById(id) as TextElementController;
                        c.ChangeText(text);
                        c.ParentSlideController.RequestThumbnailRender();
                    });
                
                controller.ChangeText(text);
                controller.ParentSlideController.RequestThumbnailRender();
                UndoController.Singleton.FinishGroup();
            }
        }

        /// <summary>
        /// Moves the element one step forward through its slide controller and re-renders the
        /// thumbnail, only when that controller exists. No undo entry is recorded here.
        /// </summary>
        public void ForwardOrder(BaseSlideElementController controller) {
            string id = controller.ParentSlideController.Data.Id;
            Collection.Perform(view => {
                view.UpForward(controller);
                view.RequestThumbnailRender();
            }, id);
        }

        /// <summary>
        /// The backward counterpart of ForwardOrder, with the same existence check and no undo
        /// entry.
        /// </summary>
        public void BackOrder(BaseSlideElementController controller) {
            string id = controller.ParentSlideController.Data.Id;
            Collection.Perform(view => {
                view.DownBackward(controller);
                view.RequestThumbnailRender();
            }, id);
        }
        #endregion        
        
        #region Transform holder methods
        /// <summary>
        /// The pattern shared by every align method: copy the transform, align, announce the new
        /// position through MoveToEvent, and record undo and redo that reapply the old or new
        /// transform to the element found by id and resync its frame. Null does nothing. The object
        /// must be a BaseSlideElementController for its identifier to be read.
        /// </summary>
        public void AlignLeft(SelectableObject obj){
            if (obj == null) { 
                return;
            }

            TransformData previousData = new TransformData(obj.TransformData);

            obj.AlignmentLeft();
            
            TransformData currentData = obj.TransformData;
            obj.MoveToEvent.Invoke(currentData.RectPosition);
            
            BaseSlideElementController baseEl = obj as BaseSlideElementController;
            string objId = baseEl.Data.UniqueIdentifier;
            UndoController.Singleton.Add(() => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(previousData);
                    element.SyncTransformationFrame();
                }, () => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(currentData);
                    element.SyncTransformationFrame();
                });
        }

        /// <summary>
        /// Same steps as AlignLeft. The copy is taken before centring, because centring changes the
        /// object's transform.
        /// </summary>
        public void AlignCenterHorizontal(SelectableObject obj) {
            if (obj == null) {
                return;
            }

            TransformData previousData = new TransformData(obj.TransformData);

            obj.AlignmentCenterHorizontal();
            
            TransformData currentData = obj.TransformData;
            obj.MoveToEvent.Invoke(currentData.RectPosition);
            
            BaseSlideElementController baseEl = obj as BaseSlideElementController;
            string objId = baseEl.Data.UniqueIdentifier;
            UndoController.Singleton.Add(() => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(previousData);
                    element.SyncTransformationFrame();
                }, () => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(currentData);
                    element.SyncTransformationFrame();
                });
        }

        /// <summary>
        /// Same steps as AlignLeft, aligning to the right edge.
        /// </summary>
        public void AlignRight(SelectableObject obj) {
            if (obj == null) {
                return;
            }

            TransformData previousData = new TransformData(obj.TransformData);

            obj.AlignmentRight();
            
            TransformData currentData = obj.TransformData;
            obj.MoveToEvent.Invoke(currentData.RectPosition);
            
            BaseSlideElementController baseEl = obj as BaseSlideElementController;
            string objId = baseEl.Data.UniqueIdentifier;
            UndoController.Singleton.Add(() => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(previousData);
                    element.SyncTransformationFrame();
                }, () => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(currentData);
                    element.SyncTransformationFrame();
                });
        }

        /// <summary>
        /// Same steps as AlignLeft, aligning to the top edge. MoveToEvent carries only the
        /// resulting position.
        /// </summary>
        public void AlignTop(SelectableObject obj) {
            if (obj == null) {
                return;
            }

            TransformData previousData = new TransformData(obj.TransformData);

            obj.AlignmentTop();
            
            TransformData currentData = obj.TransformData;
            obj.MoveToEvent.Invoke(currentData.RectPosition);
            
            BaseSlideElementController baseEl = obj as BaseSlideElementController;
            string objId = baseEl.Data.UniqueIdentifier;
            UndoController.Singleton.Add(() => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(previousData);
                    element.SyncTransformationFrame();
                }, () => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(currentData);
                    element.SyncTransformationFrame();
                });
        }

        /// <summary>
        /// Same steps as AlignLeft, written with the null check wrapping the body instead of
        /// returning early.
        /// </summary>
        public void AlignCenterVertical(SelectableObject obj){
            if (obj != null) {
                TransformData previousData = new TransformData(obj.TransformData);
                
                obj.AlignmentCenterVertical();

                TransformData currentData = obj.TransformData;
                obj.MoveToEvent.Invoke(currentData.RectPosition);
                BaseSlideElementController baseEl = obj as BaseSlideElementController;
                string objId = baseEl.Data.UniqueIdentifier;
                UndoController.Singleton.Add(() => {
                        BaseSlideElementController element = GetElementById(objId);
                        element.ApplyData(previousData);
                        element.SyncTransformationFrame();
                    }, () => {
                        BaseSlideElementController element = GetElementById(objId);
                        element.ApplyData(currentData);
                        element.SyncTransformationFrame();
                    });
            }
        }

        /// <summary>
        /// Same steps as AlignCenterVertical, aligning to the bottom edge.
        /// </summary>
        public void AlignBottom(SelectableObject obj){
            if (obj != null) {
                TransformData previousData = new TransformData(obj.TransformData);
                
                obj.AlignmentBottom();

                TransformData currentData = obj.TransformData;
                obj.MoveToEvent.Invoke(currentData.RectPosition);
                BaseSlideElementController baseEl = obj as BaseSlideElementController;
                string objId = baseEl.Data.UniqueIdentifier;
                UndoController.Singleton.Add(() => {
                        BaseSlideElementController element = GetElementById(objId);
                        element.ApplyData(previousData);
                        element.SyncTransformationFrame();
                    }, () => {
                        BaseSlideElementController element = GetElementById(objId);
                        element.ApplyData(currentData);
                        element.SyncTransformationFrame();
                    });
            }
        }

        /// <summary>
        /// Called after an interactive resize has already changed the selected object, with the
        /// transform from before it. Both states are copied, and the move and resize events are
        /// raised with the new anchors, size and position. Undo and redo then reapply one copy or
        /// the other to the element found by id.
        /// </summary>
        public void Resize(TransformData backupData){
            TransformData previousData = new TransformData(backupData);
            TransformData currentData = new TransformData(SelectedObject.TransformData);

            SelectedObject.MoveToEvent.Invoke(currentData.RectPosition);
            SelectedObject.ResizeEvent.Invoke(currentData.MinAnchor, currentData.MaxAnchor, new Vector2(currentData.Width, currentData.Height), currentData.RectPosition);
            
            BaseSlideElementController baseEl = SelectedObject as BaseSlideElementController;
            string objId = baseEl.Data.UniqueIdentifier;
            UndoController.Singleton.Add(() => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(previousData);
                    element.SyncTransformationFrame();
                }, () => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(currentData);
                    element.SyncTransformationFrame();
                });
        }

        /// <summary>
        /// Like Resize, but only MoveToEvent is raised, with the new position.
        /// </summary>
        public void Move(TransformData backupData){
            TransformData previousData = new TransformData(backupData);
            TransformData currentData = new TransformData(SelectedObject.TransformData);
            
            SelectedObject.MoveToEvent.Invoke(currentData.RectPosition);
            
            BaseSlideElementController baseEl = SelectedObject as BaseSlideElementController;
            string objId = baseEl.Data.UniqueIdentifier;
            UndoController.Singleton.Add(() => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(previousData);
                    element.SyncTransformationFrame();
                }, () => {
                    BaseSlideElementController element = GetElementById(objId);
                    element.ApplyData(currentData);
                    element.SyncTransformationFrame();
                });
        }

        /// <summary>
        /// Like Move, but only RotateEvent is raised, with the new Z angle.
        /// </summary>
        public void Rotate(TransformData backupData){
            {
                TransformData previousData = new TransformData(backupData);
                TransformData currentData = new TransformData(SelectedObject.TransformData);
                
                SelectedObject.RotateEvent.Invoke(currentData.RotationAngleZ);
                BaseSlideElementController baseEl = SelectedObject as BaseSlideElementController;
                string objId = baseEl.Data.UniqueIdentifier;
                UndoController.Singleton.Add(() => {
                        BaseSlideElementController element = GetElementById(objId);
                        element.ApplyData(previousData);
                        element.SyncTransformationFrame();
                    }, () => {
                        BaseSlideElementController element = GetElementById(objId);
                        element.ApplyData(currentData);
                        element.SyncTransformationFrame();
                    });
            }
        }
        #endregion        
        
        #region Add elements to slides
        
        /// <summary>
        /// Adds a text element and registers it in AllElements without recording undo. Slide
        /// building and AddText's redo both use it.
        /// </summary>
        private TextElementController InitTextElement(SlideController slide, TextElementData data, TransformData transformData) {
            TextElementController controller = slide.AddText(PrefabOfTextElement, data, transformData);
            AllElements.Add(controller);
            return controller;
        }
        
        /// <summary>
        /// Adds a text element with its own undo group. Redo builds it from copies on the slide
        /// found by id. Undo finds it by the copy's id, unregisters it and removes it.
        /// </summary>
        private void AddText(string slideId, TextElementData data, TransformData transformData) {
            TransformData transformDataCopy = new TransformData(transformData);
            TextElementData textData = new TextElementData(data);
            UnityAction action = () => {
                SelectedObject = null;
                SlideController view = Collection.GetSlideController(slideId);
                InitTextElement(view, textData, transformDataCopy);
                view.RequestThumbnailRender();
            };
            
            // Set only after BeginGroup returns, so the catch can tell a failed BeginGroup from a
            // failure later inside the group.
            bool isGroupBegun = false;
            try {
                UndoController.Singleton.BeginGroup();
                isGroupBegun = true;
                UndoController.Singleton.Add(() => {
                    SelectedObject = null;
                    SlideController view = Collection.GetSlideController(slideId);
                    BaseSlideElementController c = GetElementById(textData.UniqueIdentifier);
                    RemoveElementFromListOfAllElements(c);
                    view.RemoveElement(textData.UniqueIdentifier);
                    view.RequestThumbnailRender();
                }, action);
                action.Invoke();
                UndoController.Singleton.FinishGroup();
            }
            catch (Exception e) {
                Debug.LogException(e);
                // Only a group that could not begin (another one is open) falls back to recording
                // into the open group; a creation that failed inside its own group just closes it.
                if (isGroupBegun) {
                    UndoController.Singleton.FinishGroup();
                    return;
                }
                UndoController.Singleton.Add(() => {
                    SelectedObject = null;
                    SlideController view = Collection.GetSlideController(slideId);
                    BaseSlideElementController c = GetElementById(textData.UniqueIdentifier);
                    RemoveElementFromListOfAllElements(c);
                    view.RemoveElement(textData.UniqueIdentifier);
                    view.RequestThumbnailRender();
                }, action);
                action.Invoke();
            }
        }

        //Buttons
        public void AddText() {
            // Needs a TextFontAndColor in the container. The element on the selected slide takes
            // its text colour and font name, and the text prefab's RectTransform as its transform.
            TextFontAndColor fontAndColor = _presentation.Container.Get<TextFontAndColor>();
            TextElementData data = new TextElementData() {
                    FontColor = fontAndColor.TextColor,
                    FontName = fontAndColor.FontName
                };
            TransformData transformData = new TransformData(PrefabOfTextElement.GetComponent<RectTransform>());
            AddText(SelectedSlide.Data.Id, data, transformData);
        }

        /// <summary>
        /// Redo builds the image from copies on the slide found by id and registers it. Undo finds
        /// it by the copy's id, unregisters it and removes it.
        /// </summary>
        private void AddImage(string slideId, ImageElementData elementData, TransformData transformData) {
            TransformData transformDataCopy = new TransformData(transformData);
            ImageElementData imageData = new ImageElementData(elementData);
            UnityAction action = () => {
                SelectedObject = null;
                SlideController view = Collection.GetSlideController(slideId);
                ImageElement icon = view.AddImage(PrefabOfImageElement, imageData, transformDataCopy);
                AllElements.Add(icon);
                view.RequestThumbnailRender();
            };
            UndoController.Singleton.Add(() => {
                SelectedObject = null;
                SlideController view = Collection.GetSlideController(slideId);
                BaseSlideElementController c = GetElementById(imageData.UniqueIdentifier);
                RemoveElementFromListOfAllElements(c);
                view.RemoveElement(imageData.UniqueIdentifier);
                view.RequestThumbnailRender();
            }, action);
            action.Invoke();
        }

        /// <summary>
        /// The transform is computed once from the selected slide's size and reused for every
        /// slide. Bulk mode puts all additions in one undo group and builds any slide controllers
        /// still missing.
        /// </summary>
        public void AddImage(int width, int height, [NotNull] string textureId, ImageTransformationType transformationType) {
            ImageElementData imageData = new ImageElementData(width, height, textureId);
            TransformData transformData = FormTransformDataForImage(imageData, transformationType);
            if (BulkAction) {
                UndoController.Singleton.BeginGroup();
                foreach (SlideController element in Collection.AllSlideControllers) {
                    // The shared data gets a new GUID before each call, and AddImage makes its own
                    // ImageElementData from it, so each slide's image has its own id.
                    imageData.UniqueIdentifier = Guid.NewGuid().ToString();
                    AddImage(element.Data.Id, imageData, transformData);
                }

                UndoController.Singleton.FinishGroup();
            }
            else {
                AddImage(SelectedSlide.Data.Id, imageData, transformData);
            }
        }

        /// <summary>
        /// Sizes the image against the selected slide's rect and centres it with symmetric anchors.
        /// Zoom covers the slide, fitting the height when the texture is relatively wider and the
        /// width otherwise. LetterBox fits inside the opposite way, and Stretch takes the slide
        /// size. Other modes keep the texture size and also set a centred RectPosition.
        /// </summary>
        private TransformData FormTransformDataForImage(ImageElementData elementData, ImageTransformationType transformationType) {
            RectTransform rectTransform = SelectedSlide.GetComponent<RectTransform>();
            float canvasWidth = rectTransform.rect.width;
            float canvasHeight = rectTransform.rect.height;
            TransformData transformData = new TransformData {
                Pivot = Vector2.one * 0.5f
            };

            float textureAspect = (float)elementData.TextureWidth / elementData.TextureHeight;
            float canvasAspect = canvasWidth / canvasHeight;
            switch (transformationType) {
                case ImageTransformationType.Zoom:
                    if (textureAspect > canvasAspect) {
                        transformData.Width = elementData.TextureWidth * (canvasHeight / elementData.TextureHeight);
                        transformData.Height = canvasHeight;
                    }
                    else {
                        transformData.Width = canvasWidth;
                        transformData.Height = elementData.TextureHeight * (canvasWidth / elementData.TextureWidth);
                    }

                    break;

                case ImageTransformationType.LetterBox:
                    if (textureAspect > canvasAspect) {
                        transformData.Width = canvasWidth;
                        transformData.Height = elementData.TextureHeight * (canvasWidth / elementData.TextureWidth);
                    }
                    else {
                        transformData.Width = elementData.TextureWidth * (canvasHeight / elementData.TextureHeight);
                        transformData.Height = canvasHeight;
                    }

                    break;

                case ImageTransformationType.Stretch:
                    transformData.Width = canvasWidth;
                    transformData.Height = canvasHeight;
                    break;

                default:
                    transformData.Width = elementData.TextureWidth;
                    transformData.Height = elementData.TextureHeight;
                    float x = (canvasWidth - elementData.TextureWidth) * 0.5f;
                    float y = (canvasHeight - elementData.TextureHeight) * 0.5f;
                    transformData.RectPosition = new Vector2(x, y);
                    break;
            }

            // Example on a 1280 by 720 slide: a 2000 by 500 texture in LetterBox gives 1280 by 320
            // with anchors from (0, 0.278) to (1, 0.722). A 1000 by 1000 texture in Zoom gives
            // 1280 by 1280 with anchors from (0, -0.389) to (1, 1.389), reaching past the slide.
            float minAnchorX = (canvasWidth - transformData.Width) * 0.5f / canvasWidth;
            float minAnchorY = (canvasHeight - transformData.Height) * 0.5f / canvasHeight;
            transformData.MinAnchor = new Vector2(minAnchorX, minAnchorY);
            transformData.MaxAnchor = new Vector2(1f - minAnchorX, 1f - minAnchorY);
            return transformData;
        }

        /// <summary>
        /// The controller is fetched first, building it if needed, to see whether a watermark
        /// exists. An existing watermark is updated in place, keeping its opacity and identifier,
        /// and undo writes its previous data back. Otherwise a new watermark is added and undo
        /// removes it by id. Both paths register the returned element in AllElements.
        /// </summary>
        private void AddWatermark(string slideId, WatermarkElementData data, TransformData transformData) {
            SlideController view = Collection.GetSlideController(slideId);
            TransformData transformDataCopy = new TransformData(transformData);
            WatermarkElementData dataCopy = new WatermarkElementData(data);
            UnityAction revertAction;
            UnityAction action;
            if (view.Watermark != null) {
                WatermarkElementData revertData = new WatermarkElementData(view.Watermark.Data as WatermarkElementData);
                dataCopy.Opacity = revertData.Opacity;
                dataCopy.UniqueIdentifier = revertData.UniqueIdentifier;

                action = () => {
                    SelectedObject = null;
                    SlideController v = Collection.GetSlideController(slideId);
                    WatermarkElement icon = v.UpdateWatermark(dataCopy, transformDataCopy);
                    AllElements.Add(icon);
                    v.RequestThumbnailRender();
                };
                revertAction = () => {
                    SelectedObject = null;
                    SlideController v = Collection.GetSlideController(slideId);
                    WatermarkElement icon = v.UpdateWatermark(revertData, transformDataCopy);
                    AllElements.Add(icon);
                    v.RequestThumbnailRender();
                };
            }
            else {
                action = () => {
                    SelectedObject = null;
                    SlideController v = Collection.GetSlideController(slideId);
                    WatermarkElement icon = v.AddWatermark(PrefabOfWatermark, dataCopy, transformDataCopy);
                    AllElements.Add(icon);
                    v.RequestThumbnailRender();
                };
                revertAction = () => {
                    SelectedObject = null;
                    SlideController v = Collection.GetSlideController(slideId);
                    BaseSlideElementController c = GetElementById(dataCopy.UniqueIdentifier);
                    RemoveElementFromListOfAllElements(c);
                    v.RemoveElement(dataCopy.UniqueIdentifier);
                    v.RequestThumbnailRender();
                };
            }

            UndoController.Singleton.Add(revertAction, action);
            action.Invoke();
        }

        //Buttons
        public void AddWatermark(int width, int height, [NotNull] string textureId) {
            // Watermarks always use the texture's own size, centred on the selected slide, because
            // Normal falls to the default sizing branch. Bulk mode gives each slide a new GUID
            // inside one undo group, although slides that already have a watermark keep its
            // identifier.
            WatermarkElementData watermarkData = new WatermarkElementData(width, height, textureId);
            TransformData transformData = FormTransformDataForImage(watermarkData, ImageTransformationType.Normal);
            if (BulkAction) {
                UndoController.Singleton.BeginGroup();
                foreach (SlideController element in Collection.AllSlideControllers) {
                    watermarkData.UniqueIdentifier = Guid.NewGuid().ToString();
                    AddWatermark(element.Data.Id, watermarkData, transformData);
                }

                UndoController.Singleton.FinishGroup();
            }
            else {
                AddWatermark(SelectedSlide.Data.Id, watermarkData, transformData);
            }
        }
        #endregion
    }
}
