/*
 * Drives the slide editor end to end in a scene assembled in code. BuildEditor creates the prefab
 * templates, render canvas, SlidesManager, transform frame, panels and slide list, and sets each
 * component's fields and event wiring by hand. Each test runs its body on the main thread through
 * SceneHelper.OnMainThread. Most tests make a current presentation with NewPresentation before
 * building the editor, call the editor's handlers directly, and advance frames so deferred work
 * finishes before asserting. Undo and redo go through queued Control-key events or straight to
 * UndoController.Singleton. Several tests save the project, rebuild the editor and load the
 * project again to check what was kept.
 */
using System;
using System.Linq;
using FastVSL.DesignTemplates.v2;
using FastVSL.EditingFrame;
using FastVSL.Presentations;
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.TextPanel;
using FastVSL.UI;
using FastVSL.UI.Alerts;
using FastVSL.UI.Layers;
using FastVSL.UI.Slides;
using TextFx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityStandIn;
using Xunit;
using static FastVSL.Tests.SceneHelper;

namespace FastVSL.Tests
{
    /// <summary>
    /// The tests share static state such as Presentation.Current, UndoController.Singleton and
    /// Configuration.Snapping. Each test that edits slides therefore sets a fresh presentation
    /// under a new Guid before it builds the editor.
    /// </summary>
    public class EditorTests
    {
        /// <summary>The editor part of the "WorkingRegion" scene, with its serialized fields set as the scene sets them.</summary>
        internal class Editor
        {
            /// <summary>
            /// Holds the slide collection in order, along with the selected slide and the selected
            /// element that the assertions read.
            /// </summary>
            public SlidesManager Manager;
            public EditListViewController List;
            /// <summary>
            /// Its content transform is where the slide list cells are created, and Cell searches
            /// there.
            /// </summary>
            public LoopScrollRect Scroll;
            public ElementsPanel Elements;
            public TextSettingsPanel TextSettings;
            /// <summary>
            /// Typed as Component because its type is looked up by name in BuildEditor. Pointer
            /// events reach it through reflection in Pointer.
            /// </summary>
            public Component RenderCanvas;
            /// <summary>
            /// The bottom-right handle of the transform frame. Dragging it resizes the selected
            /// element.
            /// </summary>
            public MovableMarker Corner;
            public LayersControler Layers;
            /// <summary>
            /// Parent of the LayersItem rows that the layers panel creates from its template.
            /// </summary>
            public ReorderableList LayersList;

            /// <summary>
            /// Matches a cell by its slide's Order, not by child index, so a slide's position can
            /// be looked up after reordering. First throws InvalidOperationException when no cell
            /// has that order.
            /// </summary>
            public AbstractEditSlideListViewCell Cell(int order) =>
                Scroll.content.GetComponentsInChildren<AbstractEditSlideListViewCell>().First(c => c.Content.Order == order);
        }

        /// <summary>A node; stretched, it fills its parent.</summary>
        private static RectTransform Node(string name, Transform parent, bool stretch = true)
        {
            RectTransform rect = SceneHelper.Node(name, parent);
            // Anchors at 0 and 1 with a zero sizeDelta make the node cover its parent exactly. A
            // node that is not stretched keeps the rect SceneHelper.Node gives it, so callers set
            // its size themselves.
            if (stretch) { rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero; }
            return rect;
        }

        /// <summary>
        /// Creates the parts in dependency order. The prefab templates come first, then the canvas
        /// and manager that reference them, the camera and hot keys, the layers panel, the frame
        /// and its wiring, the text and element panels, and last the slide list. Two frames run
        /// before returning so the new components have started.
        /// </summary>
        internal static Editor BuildEditor()
        {
            var e = new Editor();
            Transform prefabs = Node("Prefabs", null);
            // The Prefabs root is inactive, so nothing under it is active in the hierarchy and its
            // scripts stay dormant. The manager and the list receive these objects as templates.
            prefabs.gameObject.SetActive(false);

            RectTransform slide = Node("Slide", prefabs);
            RectTransform background = Node("Background", slide);
            // Elements is created before Watermarks, so in uGUI sibling order the watermark layer
            // draws on top of the elements.
            With<SlideController>(slide, "_background", background.gameObject.AddComponent<RawImage>(), "_gradient", background.gameObject.AddComponent<UIGradient>(),
                "_elementsLayer", Node("Elements", slide), "_watermarkLayer", Node("Watermarks", slide));
            RectTransform text = Node("TextPrefab", prefabs, false);
            text.sizeDelta = new Vector2(400, 100);
            // The Image on the text root is the raycast target. The label below it has
            // raycastTarget turned off, so clicks land on the element itself.
            text.gameObject.AddComponent<Image>();
            RectTransform label = Node("Label", text);
            label.gameObject.AddComponent<TextFxUGUI>().raycastTarget = false;
            With<TextElementController>(text, "_inputField", text.gameObject.AddComponent<InputField>(), "_textField", label.GetComponent<TextFxUGUI>());

            RectTransform watermark = Node("WatermarkPrefab", prefabs, false);
            watermark.gameObject.AddComponent<RawImage>();
            WatermarkElement watermarkPrefab = watermark.gameObject.AddComponent<WatermarkElement>();

            RectTransform canvas = Node("Canvas", null, false);
            // With a zero pivot and a 1280 x 720 size, world positions on this canvas equal pixel
            // coordinates from its bottom-left corner. The watermark test relies on this when it
            // expects (1248, 704).
            canvas.pivot = Vector2.zero;
            canvas.sizeDelta = new Vector2(1280, 720);
            // The RenderCanvas type is fetched by its full name from the SlidesManager assembly.
            // The GraphicRaycaster is added first and is then handed to its _raycaster field.
            e.RenderCanvas = With<GraphicRaycaster>(canvas).gameObject.AddComponent(typeof(SlidesManager).Assembly.GetType("FastVSL.EditingFrame.RenderCanvas"));
            e.RenderCanvas.Set("_raycaster", canvas.GetComponent<GraphicRaycaster>());
            e.Manager = With<SlidesManager>(Node("SlidesManager", null), "_templateOfSlideObject", slide.gameObject, "_canvasTransform", canvas, "PrefabOfTextElement", text.gameObject,
                "PrefabOfWatermark", watermarkPrefab);
            new GameObject("HotKeys").AddComponent<HotKeysManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            Camera camera = new GameObject("RenderCamera").AddComponent<Camera>();
            // The render target matches the canvas at 1280 x 720 and has a 24-bit depth buffer.
            camera.targetTexture = new RenderTexture(1280, 720, 24);
            With<RenderManager>(camera.transform, "renderCamera", camera);

            RectTransform ui = Node("UI", null, false);
            ui.sizeDelta = new Vector2(1280, 720);
            e.LayersList = Node("LayersList", ui).gameObject.AddComponent<ReorderableList>();
            RectTransform item = Node("LayersItem", prefabs, false);
            With<LayersItem>(item, "fitter", item.gameObject.AddComponent<AspectRatioFitter>(), "image", Node("Image", item).gameObject.AddComponent<RawImage>(),
                "label", Node("Label", item).gameObject.AddComponent<Text>());
            // The layers list only fills once the accordion is switched on. The layers test does
            // this by setting AccordionElement.isOn.
            e.Layers = With<LayersControler>(Node("Layers", ui), "accordionElement", Node("Accordion", ui).gameObject.AddComponent<AccordionElement>(),
                "layoutElementOfLayers", ui.gameObject.AddComponent<LayoutElement>(), "parent", e.LayersList.transform, "template", item.GetComponent<LayersItem>());
            RectTransform frame = Node("Frame", canvas);
            e.Corner = Node("Corner", frame, false).gameObject.AddComponent<MovableMarker>();
            // Empty arrays mean no edge or rotate handles exist. The Corner marker is the only
            // size handle.
            var controls = With<TransformFrameControls>(frame, "baseImageRect", canvas, "frameRect", frame, "edgeButtons", new RectTransform[0], "rotateButtons", new RectTransform[0]);
            var frameController = With<TransformFrameController>(frame, "controls", controls);
            // The inspector wiring of the frame: handle events to the controls, controls events to the frame controller.
            ((OnUpdateMask)controls.Get("onUpdateMask")).AddListener(frameController.UpdateMask);
            ((UnityEngine.Events.UnityEvent)controls.Get("onBeginChangeSize")).AddListener(frameController.OnBeginChangeSize);
            ((UnityEngine.Events.UnityEvent)controls.Get("onEndChangeSize")).AddListener(frameController.OnEndChangeSize);
            e.Corner.onBeginMove.AddListener(controls.OnBeginChangeSize);
            e.Corner.onMove.AddListener(controls.MovBottomRightCorner);
            e.Corner.onEndMove.AddListener(controls.OnEndChangeSize);

            RectTransform settings = Node("TextSettings", ui);
            var sizes = Node("Sizes", settings).gameObject.AddComponent<Dropdown>();
            // Option order matters: index 2 is "100px", which the font-size test selects before it
            // expects a FontSize of 100.
            sizes.options.AddRange(new[] { "40px", "82px", "100px" }.Select(s => new Dropdown.OptionData(s)));
            // Each name is followed by its own new Toggle, which produces the field-name and value
            // pairs that With takes for TextSettingsPanel.
            object[] toggles = new[] { "_boldStyle", "_italicStyle", "_leftAlignment", "_middleAlignment", "_rightAlignment", "MarkerListStyle", "NumberListStyle" }
                .SelectMany(n => new object[] { n, Node(n, settings).gameObject.AddComponent<Toggle>() }).ToArray();
            e.TextSettings = With<TextSettingsPanel>(settings, toggles.Concat(new object[] { "_fontsSizeDropdown", sizes, "_fontsDropdown", Node("Fonts", settings).gameObject.AddComponent<Dropdown>(),
                "_colorController", With<ColorPickerButton>(Node("Color", settings), "_previewImage", settings.gameObject.AddComponent<Image>()) }).ToArray());
            // These listeners wire the dropdown and the marker toggle to the panel. Setting their
            // values in a test therefore runs SelectFontSize or SelectNumberedTextStyle.
            sizes.onValueChanged.AddListener(_ => e.TextSettings.SelectFontSize());
            e.TextSettings.MarkerListStyle.onValueChanged.AddListener(_ => e.TextSettings.SelectNumberedTextStyle());
            e.Elements = With<ElementsPanel>(Node("Elements", ui), "_textSettings", e.TextSettings,
                "_watermarkElementConfiguration", With<WatermarkElementConfiguration>(Node("Watermark", ui), "_allWatermarksToggle", Node("All", ui).gameObject.AddComponent<Toggle>(),
                    "_watermarkOpacitySlider", Node("Opacity", ui).gameObject.AddComponent<Slider>()));

            RectTransform cell = Node("CellPrefab", prefabs, false);
            // One cell prefab that holds the thumbnail, the delete, duplicate and settings
            // objects, the selection toggle and the number label that each slide cell uses.
            With<ClassicSlideListViewCell>(cell, "CellThumbnail", cell.gameObject.AddComponent<RawImage>(), "DeleteCellButton", Node("Delete", cell).gameObject,
                "SelectionToggle", Node("Toggle", cell).gameObject.AddComponent<Toggle>(), "SettingsButton", Node("Settings", cell).gameObject,
                "SettingsPanel", Node("Panel", cell).gameObject, "SlideNumberLabel", Node("Number", cell).gameObject.AddComponent<Text>(), "_duplicateButton", Node("Duplicate", cell).gameObject);
            RectTransform list = Node("SlideList", ui);
            e.Scroll = With<LoopVerticalScrollRect>(list, "m_Content", Node("Content", list));
            // The same cell prefab serves as both the basic and the kinetic source, so either list
            // mode builds identical cells.
            e.List = With<EditListViewController>(list, "_managedScrollRect", e.Scroll, "_basicPrefabSource", cell.gameObject, "_kineticPrefabSource", cell.gameObject,
                "_reorderableList", list.gameObject.AddComponent<ReorderableList>());
            Engine.RunFrames(2);
            return e;
        }

        internal static Presentation NewPresentation(string id)
        {
            var presentation = new Presentation(id);
            // The presentation is made current before anything else, so the editor built
            // afterwards works on it.
            Presentation.SetCurrentPresentation(presentation);
            // A white solid template. The background test expects its gradient to start white.
            presentation.Container.Put<DesignTemplate>(new SolidDesignTemplate { Color = Color.white });
            return presentation;
        }

        /// <summary>Saves the project, opens the editor scene again and loads the project into it.</summary>
        private static Editor SaveAndReload(string id)
        {
            // Writes the project before the scene is replaced.
            Presentation.Current.Save(false);
            Engine.RegisterScene("WorkingRegion", () => { });
            // A non-additive LoadScene replaces the current scene and drops the old editor. The
            // registered builder adds nothing, so Engine.Step only processes the load.
            SceneManager.LoadScene("WorkingRegion");
            Engine.Step();
            // A new Presentation with the same id, so Load reads the project that was just saved.
            Presentation.SetCurrentPresentation(new Presentation(id));
            // The editor is rebuilt before Load, so a manager exists to receive the loaded slides.
            Editor reloaded = BuildEditor();
            Presentation.Current.Load();
            Engine.RunFrames(2);
            return reloaded;
        }

        /// <summary>
        /// Slide ids in collection order. Tests compare these arrays to check reordering,
        /// duplication, deletion and reload.
        /// </summary>
        private static string[] Order(SlidesManager manager) => manager.Collection.OrderedData.Select(d => d.Id).ToArray();

        [Fact]
        public void SlideListAddsReordersDuplicatesAndDeletesAndTheSavedProjectKeepsTheOrder()
        {
            SceneHelper.OnMainThread(() =>
            {
                // A new Guid per test gives each test its own saved project.
                string id = Guid.NewGuid().ToString();
                NewPresentation(id);
                Editor e = BuildEditor();
                for (int i = 0; i < 3; i++) e.List.AddSlideWithTemplate();
                Engine.RunFrames(2);
                string[] added = Order(e.Manager);
                Assert.Equal(3, added.Length);
                Assert.Equal(3, e.Scroll.content.GetComponentsInChildren<AbstractEditSlideListViewCell>().Length);

                // Drops the cell of slide order 2 at index 1. For instance [a0, a1, a2] becomes
                // [a0, a2, a1].
                e.List.ElementDropped(new ReorderableList.ReorderableListEventStruct { SourceObject = e.Cell(2).gameObject, FromIndex = 2, ToIndex = 1 });
                Engine.RunFrames(2);
                Assert.Equal(new[] { added[0], added[2], added[1] }, Order(e.Manager));

                ((ClassicSlideListViewCell)e.Cell(1)).OnCallDuplication();
                // The copy is inserted right after the slide it came from, so [a0, a2, a1] becomes
                // [a0, a2, copy, a1] and index 2 holds the copy.
                Engine.RunFrames(2);
                string copy = Order(e.Manager)[2];
                Assert.DoesNotContain(copy, added);

                // Cell(3) is now a1. Removal opens an Alert, and clicking its first button
                // confirms it, which leaves [a0, a2, copy].
                e.Cell(3).OnCallRemoveSlide();
                UnityEngine.Object.FindObjectOfType<Alert>().GetComponentsInChildren<Button>()[0].onClick.Invoke();
                Engine.RunFrames(2);
                string[] expected = { added[0], added[2], copy };
                Assert.Equal(expected, Order(e.Manager));

                Editor reloaded = SaveAndReload(id);
                Assert.Equal(expected, Order(reloaded.Manager));
                // A texture stored under "thumb" in the reloaded container shows that saving wrote
                // a thumbnail.
                Assert.True(Presentation.Current.Container.Contains<Texture2D>("thumb"));
                // Any logged exception fails the test, including ones thrown inside handlers that
                // the asserts would not see.
                Assert.Empty(Engine.Log.Where(l => l.Contains("Exception")));
            });
        }
        [Fact]
        public void AProjectSavedWithoutSlidesOpensAgain()
        {
            SceneHelper.OnMainThread(() =>
            {
                string id = Guid.NewGuid().ToString();
                NewPresentation(id);
                // No slides are added before saving, so the reload has to handle an empty
                // collection.
                BuildEditor();
                Editor reloaded = SaveAndReload(id);
                Assert.Empty(Order(reloaded.Manager));
            });
        }

        /// <summary>
        /// Converts pixel coordinates to canvas fractions before invoking the named RenderCanvas
        /// handler. For example, (640, 360) becomes (0.5, 0.5), the centre of the slide. clicks
        /// sets clickCount, so 2 makes a double click.
        /// </summary>
        private static void Pointer(Editor e, string what, float x, float y, int clicks = 1) =>
            e.RenderCanvas.GetType().GetMethod(what).Invoke(e.RenderCanvas, new object[] { new Vector2(x / 1280, y / 720), new PointerEventData(EventSystem.current) { clickCount = clicks } });

        private static void Key(string key)
        {
            Engine.RunFrames(15); // hot keys wait 0.2 s after the last undo or redo
            // In Unity's key syntax "^" means Control and "#" means Shift. So "^z" undoes, "^#z"
            // redoes, and "Delete" removes the selection. Two frames then let HotKeysManager
            // handle the event.
            InputHost.QueueGuiEvent(Event.KeyboardEvent(key));
            Engine.RunFrames(2);
        }

        /// <summary>Adds a text element on each of two slides and selects the first one's with a click on the slide.</summary>
        private static TextElementController AddSelectedText(Editor e)
        {
            // Two slides let bulk actions be checked on a slide other than the selected one.
            e.List.AddSlideWithTemplate();
            e.List.AddSlideWithTemplate();
            Engine.RunFrames(2);
            // Slide 1 gets a text element first. Selecting slide 0 and adding text there leaves
            // slide 0 selected, with one element on each slide.
            e.Cell(1).OnSelectionChanged(true);
            e.Elements.AddText();
            e.Cell(0).OnSelectionChanged(true);
            Engine.RunFrames(2);
            e.Elements.AddText();
            Engine.RunFrames(2);
            var text = (TextElementController)e.Manager.SelectedSlide.ElementList.Single();
            // The text is added at the slide centre, so a press at (640, 360) lands on it. The
            // assert checks that the click selected it.
            Pointer(e, "OnPointerDown", 640, 360);
            Assert.Same(text, e.Manager.SelectedObject);
            return text;
        }

        private static void Drag(Editor e, float dx, float dy)
        {
            // Begin, drag and end all go to the render canvas, starting from the centre where the
            // selected text lies.
            Pointer(e, "OnBeginDrag", 640, 360);
            Pointer(e, "OnDrag", 640 + dx, 360 + dy);
            Pointer(e, "OnEndDrag", 640 + dx, 360 + dy);
        }

        /// <summary>Picks a 64 x 32 image as the selected slide's watermark.</summary>
        private static WatermarkElement AddWatermark(Editor e)
        {
            string png = System.IO.Path.Combine(Application.temporaryCachePath, "mark.png");
            // A blank 64 x 32 texture written as PNG to the temp cache. Its size is what the
            // watermark placement test checks.
            System.IO.File.WriteAllBytes(png, new Texture2D(64, 32).EncodeToPNG());
            // Queues the file the next file dialog returns, so AddWatermark gets this PNG without
            // any UI.
            SFB.StandaloneFileBrowser.QueuePick(png);
            e.Elements.AddWatermark();
            // Loading the picked image is not immediate, so the test polls up to 300 frames for
            // the watermark to appear.
            Assert.True(Engine.RunUntil(() => e.Manager.SelectedSlide.Watermark != null, 300));
            return e.Manager.SelectedSlide.Watermark;
        }

        [Fact]
        public void TextElementIsMovedResizedFormattedOnAllSlidesUndoneRedoneAndDeleted()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                TextElementController text = AddSelectedText(e);
                Vector2 start = text.TransformData.RectPosition;
                Drag(e, 100, 0);
                // Moving 100 pixels right shifts RectPosition.x by 100. The comparison allows for
                // 2 decimal places.
                Assert.Equal(start.x + 100, text.TransformData.RectPosition.x, 2);

                float width = text.TransformData.Width, height = text.TransformData.Height;
                // With a null camera, WorldToScreenPoint returns the world x and y, which on this
                // canvas are pixels.
                Vector2 corner = RectTransformUtility.WorldToScreenPoint(null, e.Corner.transform.position);
                e.Corner.OnBeginDrag(new PointerEventData(EventSystem.current) { position = corner });
                // Dragging the bottom-right corner 50 right and 30 down is expected to widen the
                // element by 50 and make it 30 taller.
                e.Corner.OnDrag(new PointerEventData(EventSystem.current) { position = corner + new Vector2(50, -30) });
                e.Corner.OnEndDrag(new PointerEventData(EventSystem.current));
                Assert.Equal(width + 50, text.TransformData.Width, 2);
                Assert.Equal(height + 30, text.TransformData.Height, 2);

                var data = (TextElementData)text.Data;
                int size = data.FontSize;
                // The single element on slide 1, which should receive the size change only because
                // BulkAction is set.
                var other = (TextElementData)e.Manager.Collection.GetSlideController(e.Manager.Collection.OrderedData[1].Id).ElementList.Single().Data;
                // While BulkAction is true, the size change reaches every slide. It is cleared
                // right afterwards so later edits touch only the selected slide.
                e.Manager.BulkAction = true;
                ((Dropdown)e.TextSettings.Get("_fontsSizeDropdown")).value = 2;
                e.Manager.BulkAction = false;
                Assert.DoesNotContain(null, e.Manager.LastSlideEvent.ListOfUpdatedSlides); // the timeline reads each entry
                Assert.Equal(100, data.FontSize);
                Assert.Equal(100, other.FontSize);

                // The first undo reverts the bulk font size on both slides in one step and leaves
                // the resize in place.
                Key("^z");
                Assert.Equal(size, data.FontSize);
                Assert.Equal(size, other.FontSize);
                Assert.Equal(width + 50, text.TransformData.Width, 2);
                // The second undo reverts the corner resize.
                Key("^z");
                Assert.Equal(width, text.TransformData.Width, 2);
                // Redo reapplies only the most recently undone step, the resize. The font size
                // stays at its original value.
                Key("^#z");
                Assert.Equal(width + 50, text.TransformData.Width, 2);
                Assert.Equal(size, data.FontSize);

                // The marker style is set before the delete, so the undo that follows has to
                // restore the element with its markers.
                e.TextSettings.MarkerListStyle.isOn = true;
                Key("Delete");
                Assert.Empty(e.Manager.SelectedSlide.ElementList);
                // Deleting also clears the selection, so no controller is left pointing at the
                // removed element.
                Assert.Null(e.Manager.SelectedObject);
                Key("^z"); // the element comes back with its list markers
                Assert.Equal(ListMarkerType.Point, ((TextElementData)e.Manager.SelectedSlide.ElementList.Single().Data).MarkerType);
                Assert.Empty(Engine.Log.Where(l => l.Contains("Exception")));
            });
        }

        [Fact]
        public void DeleteRemovesTheSelectedElementRightAfterTheEditorOpens()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                AddSelectedText(e);
                // Only the waits inside Key pass between selecting the text and pressing Delete,
                // so the key must work on an editor that has just been built.
                Key("Delete");
                Assert.Empty(e.Manager.SelectedSlide.ElementList);
            });
        }

        [Fact]
        public void QuitInTheEditorSavesTheChangesAndDropsTexturesNoSlideUses()
        {
            SceneHelper.OnMainThread(() =>
            {
                string id = Guid.NewGuid().ToString();
                new GameObject("SceneController").AddComponent<SceneController>();
                Editor e = null;
                // The builder assigns e each time the scene loads, so after the second
                // LoadWorkingRegion e refers to the rebuilt editor.
                Engine.RegisterScene("WorkingRegion", () => e = BuildEditor());
                SceneController.LoadWorkingRegion(NewPresentation(id));
                Engine.RunFrames(2);
                TextElementController text = AddSelectedText(e);
                Drag(e, 100, 0);
                // Adds a watermark and keeps its texture id. The undo on the next line removes the
                // watermark, so no slide uses that texture any more.
                string texture = ((WatermarkElementData)AddWatermark(e).Data).TextureIdentifier;
                e.Elements.UndoHandler(); // the watermark goes, its texture stays in the container
                string[] slides = Order(e.Manager);
                Application.Quit();

                // Clears the open presentations so the reload reads the project from storage.
                PresentationManager.Clear(); // opened again as after a restart
                SceneController.LoadWorkingRegion(new Presentation(id));
                Engine.RunFrames(2);
                Assert.Equal(slides, Order(e.Manager));
                // text is the controller from before the quit. Its position must match the
                // reloaded element, which shows the drag was saved.
                Assert.Equal(text.TransformData.RectPosition, e.Manager.SelectedSlide.ElementList.Single().TransformData.RectPosition);
                // The texture no slide uses is gone from the container after the reload.
                Assert.False(Presentation.Current.Container.Contains<Texture2D>(texture));
            });
        }

        [Fact]
        public void UndoOfADragReturnsTheElementToWhereTheDragStarted()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                TextElementController text = AddSelectedText(e);
                Vector2 start = text.TransformData.RectPosition;
                Drag(e, 60, 40);
                UndoController.Singleton.Undo();
                // A single undo restores the exact starting position, with no per-frame drag steps
                // left over.
                Assert.Equal(start, text.TransformData.RectPosition);
            });
        }
        [Fact]
        public void SlideShowsItsBackgroundTemplateAndPlaysItsTransitionSoundFromAGivenSecond()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation presentation = NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                e.List.AddSlideWithTemplate();
                Engine.RunFrames(2);
                SlideController slide = e.Manager.SelectedSlide;
                var gradient = slide.GetComponentInChildren<UIGradient>();
                // A new slide takes the presentation's white solid template, so its gradient is
                // enabled and starts white.
                Assert.True(gradient.enabled);
                Assert.Equal(Color.white, (Color)gradient.StartColor);

                var sound = new Models.Audio.AudioFileDescription { Name = "whoosh", UniqueIdentifier = Guid.NewGuid().ToString() };
                // The WAV is written at the path AudioManager gives for this description, and the
                // description is added afterwards.
                string path = presentation.AudioManager.GetPath(sound);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, Wav(2));
                presentation.AudioManager.Add(sound);
                // The slide finds its transition sound by this id.
                slide.Data.TransitionAudioId = sound.UniqueIdentifier;
                slide.PlayAudioFrom(0.5f);
                var source = slide.GetComponent<AudioSource>();
                Assert.True(Engine.RunUntil(() => source.isPlaying, 300));
                // The upper bound of 0.7 allows for the frames that pass while RunUntil waits for
                // playback to start.
                Assert.InRange(source.time, 0.5f, 0.7f);
                // 3 seconds is past the end of the 2-second clip, so nothing plays.
                slide.PlayAudioFrom(3f);
                Engine.RunFrames(2);
                Assert.False(source.isPlaying);
            });
        }

        /// <summary>A silent 8 kHz mono 16-bit WAV file of the given length.</summary>
        private static byte[] Wav(int seconds)
        {
            // 8000 samples a second at 2 bytes each is 16000 bytes a second. Two seconds gives
            // 32000 data bytes.
            int data = seconds * 16000;
            var stream = new System.IO.MemoryStream();
            var w = new System.IO.BinaryWriter(stream);
            // The RIFF size is 36 plus the data: 4 bytes for "WAVE", 24 for the fmt chunk and 8
            // for the data chunk header.
            w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
            // PCM format chunk: size 16, format 1, 1 channel, 8000 Hz, a byte rate of 16000, a
            // block align of 2 and 16 bits per sample.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            // Zero bytes, so the clip is silent.
            w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
            return stream.ToArray();
        }

        [Fact]
        public void TextIsEditedAfterADoubleClickAndGetsListMarkersAndAWatermarkGetsItsOpacity()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                TextElementController text = AddSelectedText(e);
                // A double click at the centre switches the selected text into edit mode.
                Pointer(e, "OnPointerClick", 640, 360, 2);
                Assert.True(text.IsEditTextMode);
                var field = text.GetComponent<InputField>();
                // The InputField built here has no event wiring, so the test connects its end-edit
                // and value-changed events to the controller.
                field.onEndEdit.AddListener(text.OnEndEditTextEvent);
                field.onValueChanged.AddListener(text.OnTextValueChanged);
                var rect = (RectTransform)text.transform;
                // The top edge is the centre y plus half the height. It is checked again after the
                // text grows to two lines.
                float top = rect.localPosition.y + rect.rect.height / 2, height = rect.rect.height;
                field.text = "One\nTwo";
                field.onEndEdit.Invoke(field.text);
                Assert.Equal("One\nTwo", ((TextElementData)text.Data).Text);
                Assert.NotEqual(height, rect.rect.height, 0); // the height follows the text, the top edge stays
                Assert.Equal(top, rect.localPosition.y + rect.rect.height / 2, 2);

                e.TextSettings.MarkerListStyle.isOn = true;
                // Each line gets a "• " prefix.
                Assert.Equal("• One\n• Two", ((TextElementData)text.Data).Text);
                // The first undo removes the markers. The second reverts the edit, back to the
                // default text.
                UndoController.Singleton.Undo();
                Assert.Equal("One\nTwo", ((TextElementData)text.Data).Text);
                UndoController.Singleton.Undo();
                Assert.Equal("Double click to edit", ((TextElementData)text.Data).Text);

                WatermarkElement mark = AddWatermark(e);
                Assert.Equal(64, mark.GetComponent<RectTransform>().rect.width);
                Vector3 at = mark.transform.position; // a watermark at its own size goes to the top right corner
                // A 64 x 32 watermark at its own size sits with its centre at 1280 minus 32 and
                // 720 minus 16, which is (1248, 704).
                Assert.Equal(new Vector3(1248, 704, 0), at);
                Pointer(e, "OnPointerDown", at.x, at.y);
                Assert.Same(mark, e.Manager.SelectedObject);
                var config = (WatermarkElementConfiguration)e.Elements.Get("_watermarkElementConfiguration");
                Assert.True(config.gameObject.activeSelf);
                var slider = (Slider)config.Get("_watermarkOpacitySlider");
                // A new watermark starts at an opacity of 0.25.
                Assert.Equal(0.25f, slider.value);
                slider.value = 0.6f;
                // The slider has no listeners here, so both handlers are called by hand, in the
                // order of a drag and then a release. One undo then returns the opacity to 0.25.
                config.OnOpacitySliderValueChanged();
                config.OnPointerUpFromOpacitySlider();
                Assert.Equal(0.6f, ((WatermarkElementData)mark.Data).Opacity);
                UndoController.Singleton.Undo();
                Assert.Equal(0.25f, ((WatermarkElementData)mark.Data).Opacity);
                Assert.Empty(Engine.Log.Where(l => l.Contains("Exception")));
            });
        }
        [Fact]
        public void LayersPanelListsTheSlideElementsAndADropChangesTheirOrder()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                TextElementController first = AddSelectedText(e);
                e.Elements.AddText();
                // The second text is added to the same selected slide and is last in its element
                // list.
                var second = (TextElementController)e.Manager.SelectedSlide.ElementList.Last();
                e.Layers.AccordionElement.isOn = true;
                Engine.RunFrames(2);
                LayersItem[] items = e.LayersList.GetComponentsInChildren<LayersItem>();
                Assert.Equal(2, items.Length);
                // The label is "Text" followed by the first 11 characters of the default "Double
                // click to edit".
                Assert.Equal("Text(Double clic)", items[0].GetComponentInChildren<Text>().text);

                // Moves the second row to the top. The drop event that follows carries a default
                // struct with no indices.
                items[1].transform.SetSiblingIndex(0);
                e.LayersList.OnElementDropped.Invoke(new ReorderableList.ReorderableListEventStruct());
                Engine.RunFrames(3);
                // After the drop, the second element has Order 0 and sits first among its
                // siblings, and the first element has moved to Order 1.
                Assert.Equal(0, second.Data.Order);
                Assert.Equal(1, first.Data.Order);
                Assert.Equal(0, second.transform.GetSiblingIndex());

                // The selection is cleared first, so the assert shows that the press on the layer
                // row did the selecting.
                e.Manager.SelectedObject = null; // a click on a layer item selects its element
                e.LayersList.GetComponentsInChildren<LayersItem>()[0].OnPointerDown(new BaseEventData(EventSystem.current));
                Assert.Same(second, e.Manager.SelectedObject);
            });
        }

        [Fact]
        public void AnElementPositionSurvivesSaveAndReloadUnderACommaDecimalLocale()
        {
            SceneHelper.OnMainThread(() =>
            {
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                // German formatting uses a comma as the decimal separator. The fractional drag
                // (100.5, 20.25) makes the save and load depend on number formatting.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    string id = Guid.NewGuid().ToString();
                    NewPresentation(id);
                    Editor e = BuildEditor();
                    TextElementController text = AddSelectedText(e);
                    Drag(e, 100.5f, 20.25f);
                    Vector2 moved = text.TransformData.RectPosition;
                    Editor reloaded = SaveAndReload(id);
                    Assert.Equal(moved, reloaded.Manager.SelectedSlide.ElementList.Single().TransformData.RectPosition);
                }
                finally
                {
                    // The culture is restored in finally so a failed assert does not leave later
                    // tests under de-DE.
                    System.Globalization.CultureInfo.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void DragsSnapToTheGridAlignmentIsUndoneAndKineticSlidesAreLocked()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation presentation = NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                TextElementController text = AddSelectedText(e);
                Vector2 start = text.TransformData.RectPosition;
                Configuration.Snapping.IsGridSnappingEnabled = true;
                Drag(e, 23, 17);
                // The test expects a drag of (23, 17) to land exactly (20, 20) from the start.
                Assert.Equal(start + new Vector2(20, 20), text.TransformData.RectPosition);

                e.Manager.AlignLeft(text);
                // The left edge meets the left side of a canvas centred at 0, so x is -640 plus
                // half the width. For a width of 400 that gives -440.
                Assert.Equal(-640 + text.TransformData.Width / 2, text.TransformData.RectPosition.x, 2);
                UndoController.Singleton.Undo();
                Assert.Equal(start + new Vector2(20, 20), text.TransformData.RectPosition);

                // With kinetic mode on, the 50-pixel drag must leave the element where the undo
                // put it.
                presentation.IsKineticModeEnabled = true;
                Drag(e, 50, 0);
                Assert.Equal(start + new Vector2(20, 20), text.TransformData.RectPosition);
            });
        }

        [Fact]
        public void TheFrameKeepsItsSizeWhenMovedAfterTheCanvasIsResizedAndStaysCentredOnceTheSelectionIsCleared()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                AddSelectedText(e);
                var frame = (RectTransform)e.Corner.transform.parent;
                var controls = frame.GetComponent<TransformFrameControls>();
                // Adds the frame body marker and connects its move event to MoveMaskImage.
                var body = Node("Body", frame).gameObject.AddComponent<MovableMarker>(); // the frame body, wired as the scene wires it
                body.onMove.AddListener(controls.MoveMaskImage);
                Vector2 size = frame.rect.size;
                ((RectTransform)e.RenderCanvas.transform).sizeDelta = new Vector2(640, 360);
                // The canvas is halved to 640 x 360. A move after that must keep the frame at half
                // its earlier size.
                Engine.RunFrames(2);
                Vector2 at = RectTransformUtility.WorldToScreenPoint(null, body.transform.position);
                body.OnBeginDrag(new PointerEventData(EventSystem.current) { position = at });
                body.OnDrag(new PointerEventData(EventSystem.current) { position = at + new Vector2(10, 0) });
                Assert.Equal(size.x / 2, frame.rect.width, 2);
                Assert.Equal(size.y / 2, frame.rect.height, 2);

                // With no selection, restoring the canvas size must put the frame back at the
                // centre and at the full canvas size.
                e.Manager.SelectedObject = null;
                ((RectTransform)e.RenderCanvas.transform).sizeDelta = new Vector2(1280, 720);
                Engine.RunFrames(2);
                Assert.Equal(Vector3.zero, frame.localPosition);
                Assert.Equal(new Vector2(1280, 720), frame.rect.size);
            });
        }

        [Fact]
        public void AColourValueTypedDigitByDigitReachesItsSliderWhole()
        {
            SceneHelper.OnMainThread(() =>
            {
                // This test builds no editor, only an EventSystem so the input field can take
                // keyboard focus.
                new GameObject("EventSystem").AddComponent<EventSystem>();
                RectTransform red = Node("Red", null);
                var slider = Control<Slider>(red);
                slider.maxValue = 255;
                slider.value = 10;
                var field = red.gameObject.AddComponent<InputField>();
                field.textComponent = Control<Text>(red);
                With<UI.ColorPicker.SliderInputFieldController>(red, "Slider", slider);
                Engine.RunFrames(2);
                // The controller shows the slider value with two decimals, so 10 appears as
                // "10.00".
                Assert.Equal("10.00", field.text);

                // The field has to be active for the queued keys to reach it.
                field.ActivateInputField();
                Engine.RunFrames(2);
                foreach (string key in new[] { "1", "2", ".", "5", "enter" })
                {
                    // One key per frame, so each keystroke is handled on its own. The slider must
                    // end at 12.5, not at a partial value such as 1 or 12.
                    InputHost.QueueGuiEvent(Event.KeyboardEvent(key));
                    Engine.RunFrames(1);
                }
                Assert.Equal(12.5f, slider.value);
                Assert.Equal("12.50", field.text);
            });
        }

        [Fact]
        public void TheFirstSlideHasNoDeleteButtonAndCannotBeRemoved()
        {
            SceneHelper.OnMainThread(() =>
            {
                NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                e.List.AddSlideWithTemplate();
                e.List.AddSlideWithTemplate();
                Engine.RunFrames(2);
                // Only the first cell hides its delete button.
                Assert.False(((GameObject)e.Cell(0).Get("DeleteCellButton")).activeSelf);
                Assert.True(((GameObject)e.Cell(1).Get("DeleteCellButton")).activeSelf);
                // Removing the first slide through the collection throws IndexOutOfRangeException,
                // and the count stays at 2.
                Assert.Throws<IndexOutOfRangeException>(() => e.Manager.Collection.Remove(e.Manager.Collection.OrderedData[0].Id));
                Assert.Equal(2, e.Manager.Collection.Count);
            });
        }

        [Fact]
        public void ABatchWhoseFirstSlideIsNotMarkedInstalledPutsItOnTheTimelineBeforeTheInstalledOnes()
        {
            SceneHelper.OnMainThread(() =>
            {
                Presentation presentation = NewPresentation(Guid.NewGuid().ToString());
                Editor e = BuildEditor();
                // first is not flagged, second is on the timeline, and third sets neither.
                SlideData first = new SlideData("first") { Duration = 4 }, second = new SlideData("second") { IsOnTimeline = true, Duration = 6 };
                e.Manager.Collection.PushBack(new[] { first, second, new SlideData("third") });
                // first is installed ahead of second, and third stays out.
                Assert.Equal(new[] { first, second }, e.Manager.Collection.InstalledData);
                // second starts when first ends, at 4, and the presentation runs 4 plus 6, which
                // is 10.
                Assert.Equal(4, second.StartTime);
                Assert.Equal(10, presentation.PresentationLength);
            });
        }

        [Fact]
        public void TextEffectGoesToTheSlideOrToAllInOneUndoStepShowsPerSlideAndIsSaved()
        {
            SceneHelper.OnMainThread(() =>
            {
                string id = Guid.NewGuid().ToString();
                NewPresentation(id);
                Editor e = BuildEditor();
                TextElementController text = AddSelectedText(e);
                RectTransform panel = Node("Effects", null, false);
                var dropdown = Node("Dropdown", panel).gameObject.AddComponent<Dropdown>();
                var view = Node("View", panel).gameObject.AddComponent<Button>();
                // The effects panel gets the dropdown and the preview button it uses.
                With<EditSlidesPanel.EffectsManager>(panel, "effectsDropdown", dropdown, "effectsView", view);
                Engine.RunFrames(2);
                SlideData first = e.Manager.SelectedSlideData, second = e.Manager.Collection.OrderedData[1];

                e.Manager.BulkAction = true;
                dropdown.value = 2; // "Scramble", on every slide
                e.Manager.BulkAction = false;
                Assert.Equal("effect_scramble", second.TextAnimationName);
                // Without BulkAction this value reaches only the selected slide.
                dropdown.value = 1; // "Slide", on the selected slide
                Assert.Equal("effect_slide", first.TextAnimationName);
                Assert.True(text.TextAnimationDuration > 0);
                // The preview button starts the text animation on the selected slide's element.
                view.onClick.Invoke();
                Assert.True(text.GetComponentInChildren<TextFxUGUI>().AnimationManager.Playing);

                e.Cell(1).OnSelectionChanged(true);
                Engine.RunFrames(2);
                // Selecting slide 1 shows its own effect, index 2, in the dropdown.
                Assert.Equal(2, dropdown.value);
                Key("^z"); // undoes "Slide": the selection recorded no step
                Assert.Equal("effect_scramble", first.TextAnimationName);
                Key("^z"); // undoes "Scramble" on every slide
                Assert.Null(first.TextAnimationName);
                Assert.Null(second.TextAnimationName);
                Assert.Equal(0, dropdown.value);

                // The redo reapplies "Scramble" to every slide before saving, and the reloaded
                // slide and its text keep the effect.
                Key("^#z");
                Editor reloaded = SaveAndReload(id);
                Assert.Equal("effect_scramble", reloaded.Manager.SelectedSlideData.TextAnimationName);
                Assert.True(((TextElementController)reloaded.Manager.SelectedSlide.ElementList.Single()).TextAnimationDuration > 0);
                Assert.Empty(Engine.Log.Where(l => l.Contains("Exception")));
            });
        }
    }
}
