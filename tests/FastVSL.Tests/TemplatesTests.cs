/*
 * Builds a project's design-settings and script-splitting screens by hand and drives them through
 * their handlers as a user would. Build makes a new current Presentation holding
 * DesignSettingsData. It then wires a colour picker, the stage bar, the review-page editor, a
 * splitting alert, static and kinetic split panels, a background setup window, and static and
 * kinetic design panels, filling fields by name. Design tests pick colours or import an image,
 * select a cell and press next, then read the template back from storage. Script tests type text,
 * press next, and check the phrases in SplittedTextData and the cells on the review page.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.Internationalization;
using FastVSL.Presentations;
using FastVSL.UI;
using FastVSL.UI.ColorPicker;
using FastVSL.UI.DesignSettings;
using FastVSL.UI.Slides;
using FastVSL.UI.StageBar;
using FastVSL.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static FastVSL.Tests.SceneHelper;
using DesignTemplate = FastVSL.DesignTemplates.v2.DesignTemplate;

namespace FastVSL.Tests
{
    public class TemplatesTests
    {
        /// <summary>The WorkingRegion objects of the design and script steps, fields set as the scene sets them.</summary>
        private class Scene
        {
            public Presentation Project;
            public Transform Root, Cells;
            public DesignSettingsWindow Window;
            public StaticDesignPanel Static;
            public SetupBackgroundWindow Setup;
            public SplitPanel Split;
            public StaticSplitTextPanel StaticSplit;
            public InputField StaticField, KineticField;
            public Toggle AutoSplit, EditStage;
            public Button StaticNext, KineticNext, AddMark, EditorNext, AlertSplit;
            public SplittedTextEditor Editor;
            public Transform EditorCells;
            public SplittTextAlertWindow Alert;
            public uCPf.ColorPicker Picker;
            public ColorPickerController Popup;
        }

        /// <summary>
        /// Adds a T on a new child of parent and fills the given fields, passed as alternating name
        /// and value pairs.
        /// </summary>
        private static T Make<T>(Transform parent, params object[] fields) where T : Component
        {
            return With<T>(Node(parent), fields);
        }

        /// <summary>
        /// An inactive node keeps its panel hidden, so activeSelf in the tests shows whether the
        /// code under test opened that panel.
        /// </summary>
        private static Transform Node(Transform parent, bool active = true) => SceneHelper.Node("node", parent, active);

        /// <summary>
        /// Makes an input field of type T with a child Text as its text component. It uses
        /// multi-line newline mode, so Return adds a newline instead of ending the edit. An
        /// InputFieldMod is added and returned, and callers reach the field through its InputField
        /// property.
        /// </summary>
        private static InputFieldMod Field<T>(Transform parent) where T : InputField
        {
            var field = Make<T>(parent);
            field.textComponent = Make<Text>(field.transform);
            field.lineType = InputField.LineType.MultiLineNewline;
            return field.gameObject.AddComponent<InputFieldMod>();
        }

        /// <summary>A design cell as its prefab holds it; a prefab (no parent) sits in an inactive holder.</summary>
        private static T Cell<T>(Transform parent, System.Func<Transform, object[]> fields = null) where T : BaseDesignCell
        {
            // A null parent puts the cell under a new inactive holder, so a prefab cell never
            // shows among the live cells.
            var node = Node(parent ?? Node(null, false));
            // Every cell gets the base fields: a name label, a thumbnail, a click event and a
            // toggle event. The optional delegate adds subclass fields built on the same node.
            var all = new List<object> { "_designNameText", Make<Text>(node), "Thumbnail", Make<RawImage>(node),
                "OnClickCell", new BaseDesignCell.ClickCellEvent(), "OnClickToggle", new UnityEvent() };
            all.AddRange(fields == null ? new object[0] : fields(node));
            return With<T>(node, all.ToArray());
        }

        /// <summary>
        /// Creates the event system and localization objects, then a new current presentation with
        /// the given text type. Every panel sits under one root, most of them inactive. The single
        /// Engine.Step at the end runs the active components before a test opens anything.
        /// </summary>
        private static Scene Build(bool kinetic, string textType = "TextTypePaste")
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("Localization").AddComponent<Localization>();
            Presentation.SetCurrentPresentation(new Presentation(System.Guid.NewGuid().ToString()));
            var s = new Scene { Project = Presentation.Current, Root = Node(null) };
            s.Project.IsKineticModeEnabled = kinetic;
            // The design step removes this entry once a template is chosen and next is pressed,
            // and keeps it when none is chosen.
            s.Project.Container.Put(new DesignSettingsData { TypeTextStyle = textType });
            Transform root = s.Root;

            var picker = Node(root);
            var popup = Node(Node(picker));
            s.Picker = Make<uCPf.ColorPicker>(popup);
            s.Popup = With<ColorPickerController>(popup, "_colorPicker", s.Picker, "HEXText", Field<InputField>(popup).InputField);
            // The handler opens the popup through _controller. Each swatch made by Swatch goes
            // through this popup, and Pick closes it again.
            With<ColorPickerHandler>(picker, "_controller", s.Popup, "_modalWindowMask", Node(picker).gameObject);

            s.EditStage = Make<Toggle>(root);
            // The stage bar's edit toggle lets the review-page test see the switch to the edit
            // stage.
            var bar = Make<StagebarController>(root, "_editSlideStage", s.EditStage);

            // the review page and its cell prefab: a scroll area holding the template input field
            var cellNode = Node(null, false);
            var scroll = Make<ScrollRect>(cellNode);
            scroll.content = (RectTransform)Node(scroll.transform);
            var element = With<SplittedTextElement>(cellNode, "_inputFieldComponent", Field<InputField>(scroll.content));
            var editorNode = Node(root, false);
            // The editor shows one cell per slide here. Four static phrases make four cells, and
            // three kinetic phrases with two rows per slide make two cells.
            s.EditorCells = Node(editorNode);
            var editorPanel = Node(root, false);
            s.EditorNext = Make<Button>(editorPanel);
            s.Editor = With<SplittedTextEditor>(editorNode, "_barController", bar, "_elementToInstantiate", element,
                "_panel", editorPanel.gameObject, "_parentForElement", s.EditorCells, "_nextButton", s.EditorNext);
            // Buttons are wired to their handlers by hand, here and for every panel below.
            s.EditorNext.onClick.AddListener(s.Editor.OnNextHandler);

            var alertNode = Node(root, false);
            // The second button, kept as AlertSplit, splits the over-long line in the kinetic
            // test.
            s.Alert = With<SplittTextAlertWindow>(alertNode, "_messageField", Make<Text>(alertNode), "_phrasesField", Field<InputField>(alertNode).InputField,
                "_firstButtonLabel", Make<Text>(alertNode), "_firstButton", Make<Button>(alertNode),
                "_secondButtonLabel", Make<Text>(alertNode), "_secondButton", s.AlertSplit = Make<Button>(alertNode));

            var staticNode = Node(root, false);
            // T is SplitTextInputFieldMod here. The manual-split test casts the resulting field to
            // InputFieldFix to set its caret.
            var staticField = Field<SplitTextInputFieldMod>(staticNode);
            s.StaticField = staticField.InputField;
            s.StaticSplit = With<StaticSplitTextPanel>(staticNode, "InputFieldComponent", staticField, "_splitEditor", s.Editor,
                "_autoSplitToggle", s.AutoSplit = Make<Toggle>(staticNode), "_hintLabel", Make<Text>(staticNode),
                "_nextButton", s.StaticNext = Make<Button>(staticNode), "_addSplitMarkButton", s.AddMark = Make<Button>(staticNode));
            s.StaticNext.onClick.AddListener(s.StaticSplit.OnNextHandler);
            s.AddMark.onClick.AddListener(s.StaticSplit.OnAddSplitSymbolHandler);
            // The toggle's value drives auto split, so tests change the mode by setting isOn.
            s.AutoSplit.onValueChanged.AddListener(s.StaticSplit.OnAutoSplitHandler);

            var kineticNode = Node(root, false);
            var kineticField = Field<InputField>(kineticNode);
            s.KineticField = kineticField.InputField;
            var kineticSplit = With<KineticSplitTextPanel>(kineticNode, "InputFieldComponent", kineticField, "_splitEditor", s.Editor,
                "_hintLabel", Make<Text>(kineticNode), "_alertWindow", s.Alert, "_nextButton", s.KineticNext = Make<Button>(kineticNode));
            s.KineticNext.onClick.AddListener(kineticSplit.OnNextHandler);
            // The kinetic panel hears every text edit through OnTextEdit. The static panel here
            // listens only to its buttons and toggle.
            s.KineticField.onValueChanged.AddListener(kineticSplit.OnTextEdit);

            // SplitPanel holds both panels. Script calls OpenPanel after setting
            // IsKineticModeEnabled and then types into the matching field.
            s.Split = Make<SplitPanel>(root, "_staticModePanel", s.StaticSplit, "_kineticModePanel", kineticSplit);

            var setupNode = Node(root, false);
            var frame = Node(setupNode);
            ((RectTransform)frame).sizeDelta = new Vector2(1280, 720);
            var background = Make<RawImage>(frame);
            var dropdown = Make<Dropdown>(setupNode);
            dropdown.options.AddRange(new[] { "Fit", "Original", "Cover", "Stretch" }.Select(o => new Dropdown.OptionData(o)));
            // _parentRect is the 1280×720 frame and _rectBackground is the image inside it, which
            // the import test fits a picked image into.
            s.Setup = With<SetupBackgroundWindow>(setupNode, "_backgroundImage", background, "_dropdown", dropdown,
                "_parentRect", frame, "_rectBackground", background.rectTransform);

            var staticPanelNode = Node(root, false);
            s.Cells = Node(staticPanelNode);
            // The static panel gets two cell prefabs: custom cells carry a delete button, and
            // preset cells only the base fields.
            s.Static = With<StaticDesignPanel>(staticPanelNode, "_containerOfCells", s.Cells, "_setupBackgroundWindow", s.Setup,
                "_customPatternCellPrefab", Cell<CustomDesignCell>(null, n => new object[] { "_deleteButton", Make<Button>(n) }),
                "_presetPatternCellPrefab", Cell<PresetDesignCell>(null));
            var kineticPanelNode = Node(root, false);
            var kineticPanel = With<KineticDesignPanel>(kineticPanelNode, "_cellContainer", Node(kineticPanelNode),
                "_kineticCellTemplate", Cell<KineticDesignCell>(null, n => new object[] { "_rootOfSlide", Node(n) }));

            s.Window = Make<DesignSettingsWindow>(root, "_kineticPanel", kineticPanel, "_staticPanel", s.Static,
                "_splitPanel", s.Split, "_stageBar", bar);
            Engine.Step();
            return s;
        }

        /// <summary>
        /// Design cells are Toggles, so the cast holds for every cell passed here, and
        /// OnPointerClick selects the cell as a user's click would.
        /// </summary>
        private static void Click(Selectable target)
        {
            ((Toggle)target).OnPointerClick(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// Opens the popup for this swatch, sets the picker's colour and closes the popup; the
        /// stored template then carries that colour.
        /// </summary>
        private static void Pick(Scene s, ColorPickerButton swatch, Color color)
        {
            swatch.OnOpenColorPickerClick();
            s.Picker.color = color;
            s.Popup.OnCloseClick();
        }

        /// <summary>The project's template as a fresh read of its storage gives it.</summary>
        private static T Stored<T>(Scene s) where T : DesignTemplate
        {
            // Clear runs first so the container comes from the project's storage again, not from
            // an earlier lookup. IsType both checks the template's type and casts it.
            PresentationManager.Clear();
            return Assert.IsType<T>(PresentationManager.GetPresentationContainer(s.Project.Id).Get<DesignTemplate>());
        }

        private static ColorPickerButton Swatch(Transform parent)
        {
            return Make<ColorPickerButton>(parent, "_previewImage", Make<Image>(parent));
        }

        [Fact]
        public void SolidColourTemplateIsStoredInTheProjectAndTheScriptStepOpens()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(false);
                var swatch = Swatch(s.Root);
                // The cell's main colour comes from this swatch, and its preview is a separate
                // RawImage.
                var cell = Cell<SolidColorPatternCell>(s.Cells, n => new object[] { "_mainColorButton", swatch, "_previewImage", Make<RawImage>(n) });
                // Wired by hand, so clicking the cell selects it in the static panel.
                cell.OnClickCell.AddListener(s.Static.OnCellSelected);
                s.Window.Open();
                Engine.Step();

                Pick(s, swatch, Color.green);
                Click(cell);
                s.Window.OnNextStepClick();

                // Next stores a SolidDesignTemplate with the picked green, removes
                // DesignSettingsData, and opens the static split panel because the project is not
                // kinetic.
                Assert.Equal(Color.green, Stored<SolidDesignTemplate>(s).Color);
                Assert.False(s.Project.Container.Contains<DesignSettingsData>());
                Assert.True(s.StaticSplit.gameObject.activeSelf);
                Assert.False(s.Static.gameObject.activeSelf);
            });
        }

        [Fact]
        public void GradientTemplateKeepsBothPickedColours()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(false);
                ColorPickerButton first = Swatch(s.Root), second = Swatch(s.Root);
                // A gradient cell reads two swatches, and its thumbnail also gets a UIGradient
                // below.
                var cell = Cell<GradientPatternCell>(s.Cells, n => new object[] { "_mainColorButton", first, "_secondColorButton", second });
                ((Component)cell.Get("Thumbnail")).gameObject.AddComponent<UIGradient>();
                cell.OnClickCell.AddListener(s.Static.OnCellSelected);
                s.Window.Open();
                Engine.Step();

                Pick(s, first, Color.red);
                Pick(s, second, Color.yellow);
                Click(cell);
                s.Window.OnNextStepClick();

                // StartColor follows the first swatch and FinishColor the second.
                var template = Stored<GradientDesignTemplate>(s);
                Assert.Equal(Color.red, template.StartColor);
                Assert.Equal(Color.yellow, template.FinishColor);
            });
        }

        [Fact]
        public void ImportedImageBecomesATemplateWithThumbnailAndItsImageIsCopiedIntoTheProject()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(false);
                string path = Path.Combine(Application.temporaryCachePath, "Sunset.png");
                Directory.CreateDirectory(Application.temporaryCachePath);
                // A blank 32×18 PNG is written as "Sunset.png", and the template is later named
                // "Sunset", without the extension.
                byte[] png = new Texture2D(32, 18).EncodeToPNG();
                File.WriteAllBytes(path, png);
                png.LoadImage(); // PngFormatter learns the main thread on its first use (as at the program's start)
                // Queues this path as the answer to the next file-browser request, which
                // SelectImageForNewCustomPattern makes.
                SFB.StandaloneFileBrowser.QueuePick(path);
                s.Window.Open();

                s.Static.SelectImageForNewCustomPattern();
                // The setup window opens only once the image has been read, hence the wait.
                Wait(() => s.Setup.gameObject.activeSelf);
                s.Setup.OnConfirmClick();
                Assert.Equal(72f, UnityEngine.Object.FindObjectOfType<Camera>().orthographicSize); // the thumbnail camera sees the 144-unit frame
                // The new custom cell appears later as well, so the test waits before clicking it.
                Wait(() => s.Cells.GetComponentInChildren<CustomDesignCell>() != null);
                Click(s.Cells.GetComponentInChildren<CustomDesignCell>());
                s.Window.OnNextStepClick();

                var template = Stored<ImageDesignTemplate>(s);
                Assert.Equal("Sunset", template.Name);
                Assert.Equal(1f, template.Size.normolizedHeight);
                // The image is copied into the project's own container under ImageId.
                Assert.True(PresentationManager.GetPresentationContainer(s.Project.Id).Contains<Texture2D>(template.ImageId));
                // Single requires exactly one TemplateBrief in main storage after the import, and
                // the same id keys the pattern's 256-pixel-wide texture.
                string patternId = Configuration.MainStorage.Query<TemplateBrief>().Single();
                Assert.Equal(256, Configuration.MainStorage.Get<Texture2D>(patternId).width);
            });
        }
    
        private static Scene Script(bool kinetic, string text, DesignTemplate template = null)
        {
            var s = Build(kinetic);
            if (template != null) s.Project.Container.Put(template);
            // Seeds the split step with one empty phrase. The static test shows this entry is
            // removed once next is pressed.
            s.Project.Container.Put(new TextToSplittingData { ListOfPhrases = { "" } });
            s.Split.OpenPanel();
            Engine.Step();
            (kinetic ? s.KineticField : s.StaticField).text = text;
            // Three frames give auto split time to rewrite the typed text before the test reads
            // it.
            Engine.RunFrames(3);
            return s;
        }

        private static List<string> Phrases(Scene s)
        {
            // The phrases as last stored in SplittedTextData, in slide order.
            return s.Project.Container.Get<SplittedTextData>().ListOfPhrases;
        }

        [Fact]
        public void AutoSplitMakesEveryTrimmedLineASlideAndShowsThemOnTheReviewPage()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Script(false, "a\n b \n\nc");
                // Auto split trims each line and puts ¶ (U+00B6) before every newline, so "a\n b
                // \n\nc" becomes "a¶\nb¶\n¶\nc". The empty line is kept as its own phrase.
                Assert.Equal("a\u00b6\nb\u00b6\n\u00b6\nc", s.StaticField.text);

                s.StaticNext.onClick.Invoke();
                Engine.RunFrames(3);

                Assert.Equal(new[] { "a", "b", "", "c" }, Phrases(s));
                Assert.False(s.Project.Container.Contains<TextToSplittingData>());
                Assert.Equal(4, s.EditorCells.childCount);
                Assert.False(s.StaticSplit.gameObject.activeSelf);
            });
        }

        [Fact]
        public void ManualSplitBreaksOnlyAtMarksSetByTheButton()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Script(false, "");
                // Manual mode enables the add-mark button.
                s.AutoSplit.isOn = false;
                Assert.True(s.AddMark.interactable);
                s.StaticField.text = "one\ntwo\nthree";
                ((InputFieldFix)s.StaticField).FixedCaretPosition = 7;
                // Caret 7 falls after "one\ntwo" (3 + 1 + 3 characters), so the mark goes between
                // "two" and its newline.
                s.AddMark.onClick.Invoke();
                Assert.Equal("one\ntwo\u00b6\nthree", s.StaticField.text);

                s.StaticNext.onClick.Invoke();

                // Only the mark splits, so the unmarked newline stays inside the first phrase.
                Assert.Equal(new[] { "one\ntwo", "three" }, Phrases(s));
            });
        }

        [Fact]
        public void ClearingTheFieldInManualModeDisablesNext()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Script(false, "");
                s.AutoSplit.isOn = false;
                s.StaticField.text = "one";
                Assert.True(s.StaticNext.interactable);
                s.StaticField.text = "";
                Assert.False(s.StaticNext.interactable);
            });
        }

        [Fact]
        public void TextTypedIntoACellAddedOnTheStaticReviewPageIsStored()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Script(false, "a\nb");
                s.StaticNext.onClick.Invoke();
                Engine.RunFrames(3);
                s.Editor.OnAddSlideHandler();
                // The added cell is child 2, after "a" and "b". Typing into it updates the stored
                // phrases at once, with no next press.
                s.EditorCells.GetChild(2).GetComponentInChildren<InputField>().text = "c";
                Assert.Equal(new[] { "a", "b", "c" }, Phrases(s));
            });
        }

        [Fact]
        public void KineticLineLongerThanItsRowIsOfferedForSplittingAndWrappedAtTheLastSpace()
        {
            SceneHelper.OnMainThread(() =>
            {
                // Row limits come from the template's row texts. "Title text" is 10 characters and
                // "Subtitle text" is 13, so "a fairly long line" (18) fits neither row, and next
                // holds it in the alert without storing phrases.
                var s = Script(true, "a fairly long line\nshort", TwoRowTemplate("Subtitle text"));

                s.KineticNext.onClick.Invoke();
                Assert.True(s.Alert.gameObject.activeSelf);
                Assert.Equal("a fairly long line", ((InputField)s.Alert.Get("_phrasesField")).text);
                Assert.False(s.Project.Container.Contains<SplittedTextData>());

                s.AlertSplit.onClick.Invoke();
                Assert.False(s.Alert.gameObject.activeSelf);
                // The line is wrapped at a space into "a fairly" (8 characters) and "long line"
                // (9), so both parts fit within 10.
                Assert.Equal("a fairly\nlong line\nshort", s.KineticField.text);

                s.KineticNext.onClick.Invoke();
                Engine.RunFrames(3);
                Assert.Equal(new[] { "a fairly", "long line", "short" }, Phrases(s));
                // Three rows at two rows per slide fill two review cells.
                Assert.Equal(2, s.EditorCells.childCount);
            });
        }
    
        [Fact]
        public void ReviewPageTurnsItsCellsIntoSlidesOfTheProject()
        {
            SceneHelper.OnMainThread(() =>
            {
                Assert.NotNull(FontManager.Singleton); // the fonts load at the start, before the editor opens
                var s = Script(false, "first\nsecond", new SolidDesignTemplate { Color = Color.white });
                // The editor's SlidesManager receives the slides the review page creates.
                SlidesManager manager = EditorTests.BuildEditor().Manager;
                s.StaticNext.onClick.Invoke();
                Engine.RunFrames(3);

                s.EditorNext.onClick.Invoke();
                // Next on the review page empties it, adds one slide per cell in order, places
                // only the first on the timeline, switches the stage bar to editing and saves
                // fvsl.json in the project folder.
                Engine.RunFrames(2);
                Assert.Equal(0, s.EditorCells.childCount);

                var slides = manager.Collection.OrderedData.ToArray();
                Assert.Equal(new[] { "first", "second" }, slides.Select(d => d.TextPattern.Single()));
                Assert.True(slides[0].IsOnTimeline);
                Assert.False(slides[1].IsOnTimeline);
                Assert.True(s.EditStage.isOn);
                Assert.False(s.Project.Container.Contains<SplittedTextData>());
                Assert.True(File.Exists(Path.Combine(PresentationManager.GetPresentationRootPath(s.Project.Id), "fvsl.json")));
            });
        }
    
        private static string AlertText()
        {
            // Single requires exactly one open Alert; _text holds its message.
            return ((Text)Object.FindObjectsOfType<FastVSL.UI.Alerts.Alert>().Single().Get("_text")).text;
        }

        [Fact]
        public void NextWithoutAChosenTemplateAsksForOneAndStaysOnTheDesignStep()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(false);
                s.Window.Open();
                // With no cell selected, next raises an alert and leaves both DesignSettingsData
                // and the static panel in place.
                s.Window.OnNextStepClick();
                Assert.Equal("You must select a template!", AlertText());
                Assert.True(s.Project.Container.Contains<DesignSettingsData>());
                Assert.True(s.Static.gameObject.activeSelf);
            });
        }

        [Fact]
        public void ImportRefusesAFileThatIsNotAnImage()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(false);
                string path = Path.Combine(Application.temporaryCachePath, "notes.txt");
                Directory.CreateDirectory(Application.temporaryCachePath);
                File.WriteAllText(path, "text");
                SFB.StandaloneFileBrowser.QueuePick(path);
                s.Static.SelectImageForNewCustomPattern();
                Engine.RunFrames(3);
                // A non-image file is refused with an alert. Nothing is added to main storage, and
                // the setup window stays closed.
                Assert.Equal("Invalid file format.", AlertText());
                Assert.Empty(Configuration.MainStorage.Query<Texture2D>());
                Assert.False(s.Setup.gameObject.activeSelf);
            });
        }

        /// <summary>A kinetic template of one slide: a title row above a subtitle row.</summary>
        private static KineticDesignTemplate TwoRowTemplate(string subtitle = "Subtitle\ntext")
        {
            // The subtitle is listed first but sits lower (y −100) than the title (y 100). The
            // kinetic tests show rows taken top to bottom, title first, with the subtitle's
            // newline turned into a space: "Title text\nSubtitle text".
            var template = new KineticDesignTemplate();
            template.Slides.Add(new Slide { Elements = {
                new TextSlideElement { Text = subtitle, Position = new Vector2(0, -100) },
                new TextSlideElement { Text = "Title text", Position = new Vector2(0, 100) } } });
            return template;
        }

        [Fact]
        public void ChosenKineticTemplateStartsTheScriptWithItsRowsTopToBottom()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(true);
                // Registering the template in main storage makes the kinetic panel show one cell
                // for it, named "Template".
                PatternHelper.Register(TwoRowTemplate(), Configuration.MainStorage);
                s.Window.Open();
                var cell = s.Root.GetComponentsInChildren<KineticDesignCell>().Single();
                Assert.Equal("Template", cell.name);
                Click(cell);
                s.Window.OnNextStepClick();

                Assert.IsType<KineticDesignTemplate>(s.Project.Container.Get<DesignTemplate>());
                Assert.Equal("Title text\nSubtitle text", s.KineticField.text);
            });
        }

        [Fact]
        public void SlideAddedOnTheKineticReviewPageLimitsItsRowsTopToBottom()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Script(true, "Title\nSub", TwoRowTemplate());
                s.KineticNext.onClick.Invoke();
                Engine.RunFrames(3);
                s.Editor.OnAddSlideHandler();

                var added = s.EditorCells.GetChild(1).GetComponentsInChildren<InputField>().Where(f => f.gameObject.activeSelf);
                // Only active fields count. The two limits match the template's row texts: "Title
                // text" is 10 characters and "Subtitle\ntext" is 13.
                Assert.Equal(new[] { 10, 13 }, added.Select(f => f.characterLimit));
                added.First().text = "New";
                // Phrases hold every slide's rows in sequence: "Title" and "Sub" from the first
                // slide, then "New" and an empty second row from the added slide.
                Assert.Equal(new[] { "Title", "Sub", "New", "" }, Phrases(s));
            });
        }

        [Fact]
        public void ControlEnterMarksASlideBreakOnlyInManualMode()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Script(false, "");
                s.AutoSplit.isOn = false;
                s.StaticField.text = "one";
                s.StaticField.caretPosition = 3;
                // Control+Return is queued as a GUI key event, not set as text. After two frames a
                // ¶ mark stands at caret 3, right after "one".
                InputHost.QueueGuiEvent(new UnityEngine.Event { type = EventType.KeyDown, keyCode = KeyCode.Return, modifiers = EventModifiers.Control });
                Engine.RunFrames(2);
                Assert.StartsWith("one\u00b6", s.StaticField.text);
            });
        }

        [Fact]
        public void TypedHexValueSetsThePickerColour()
        {
            SceneHelper.OnMainThread(() =>
            {
                var s = Build(false);
                var swatch = Swatch(s.Root);
                swatch.OnOpenColorPickerClick();
                var hex = (InputField)s.Popup.HEXText;
                // SetHEX is wired to end-edit by hand, so invoking onEndEdit with "#00FF00" turns
                // the picker green. Setting the picker to red writes "FF0000" back into the field,
                // without "#", and recolours the swatch preview.
                hex.onEndEdit.AddListener(s.Popup.SetHEX);
                hex.text = "#00FF00";
                hex.onEndEdit.Invoke(hex.text);
                Assert.Equal(Color.green, (Color)s.Picker.hsv);
                s.Picker.color = Color.red;
                Assert.Equal("FF0000", hex.text);
                Assert.Equal(Color.red, ((Image)swatch.Get("_previewImage")).color);
            });
        }
    }
}
