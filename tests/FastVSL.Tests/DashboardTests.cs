/*
 * Tests the dashboard end to end on the main thread. Each test seeds projects, loads the
 * "Dashboard" scene through the engine, drives its buttons and input fields, then checks the
 * stored brief, the library identifier list, the listed cells and the open alerts. DashboardScene
 * builds the scene's hierarchy by hand and fills each component's private fields by name with Set,
 * so the components under test find their references. The scene factory registered in Start stores
 * every new build in the static _scene, so a test that reloads the scene reads the fresh one
 * there. The last two tests build their own small hierarchies.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FastVSL.Core.Data.Containers;
using FastVSL.Internationalization;
using FastVSL.Models.Presentations;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.CreateProject;
using FastVSL.UI.Dashboard;
using FastVSL.UI.Rename;
using FastVSL.UI.Tags;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace FastVSL.Tests
{
    public class DashboardTests
    {
        /// <summary>The "Dashboard" scene's list, its toolbar, the per-project menu and the dialogs, with plain controls.</summary>
        private sealed class DashboardScene
        {
            /// <summary>
            /// Handles the tests use to type into fields and press buttons without going through
            /// the event system.
            /// </summary>
            public Transform Content;
            public InputField Search, NewName, RenameField, TagsField;
            public Toggle Kinetic;
            public Button NewProject, Import, Create, Duplicate, Delete, Export, Rename, Tags, RenameOk, RenameCancel, TagsSave;

            public DashboardScene()
            {
                var root = new GameObject("Dashboard");
                // The root stays inactive until every field is set; in Unity a component added to
                // an inactive object does not get Awake or OnEnable until activation, so nothing
                // runs with unset references.
                root.SetActive(false);
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var scroll = Add<ScrollRect>(root, "Scroll");
                Content = Add<RectTransform>(scroll, "Content");

                // The template cell lives under an inactive "Prefabs" object outside Content, so
                // Cells, which searches Content only, never counts it as a listed project.
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                var cell = Add<PresentationElement>(prefabs, "Cell");
                // Set assigns a field by name and returns the same component, which is what lets
                // these calls chain.
                cell.Set("_anchorPoint", Add<RectTransform>(cell, "Anchor")).Set("_presentationCreationTime", Add<Text>(cell, "Date"))
                    .Set("_presentationImage", Add<RawImage>(cell, "Thumb")).Set("_presentationName", Add<Text>(cell, "Name"))
                    .Set("_loadingActivityIndicator", Add<Image>(cell, "Loading").gameObject);
                Add<PresentationList>(root, "List").Set("_contentTransform", Content).Set("_presentationPrefab", cell.gameObject).Set("_scrollRect", scroll);

                var group = Add<ControllGroupController>(root, "Toolbar");
                NewProject = Button(group, "New", group.OnCreateNewProject);
                Import = Button(group, "Import", group.OnImport);
                Search = Add<InputField>(group, "Search");
                Search.onValueChanged.AddListener(group.OnSearch);

                // A single shared menu sits under an anchor inside Content; the controller
                // receives that anchor as the menu's parent. Because Cells searches for
                // PresentationElement only, the anchor is never counted as a cell.
                var menu = Add<RectTransform>(Add<RectTransform>(Content, "MenuAnchor"), "Menu").gameObject.AddComponent<ControllPanel>();
                menu.gameObject.SetActive(false);
                Duplicate = Button(menu, "Duplicate", menu.OnDuplicate);
                Delete = Button(menu, "Delete", menu.OnDelete);
                Export = Button(menu, "Export", menu.OnExport);
                Rename = Button(menu, "Rename", menu.OnRename);
                Tags = Button(menu, "Tags", menu.OnTagsClick);
                // These field names have no leading underscore, unlike the other components; each
                // string must match the component's field name exactly.
                Add<ControllPanelController>(root, "MenuController").Set("contentRectTransform", Content).Set("controllPanel", menu)
                    .Set("controllPanelAnchorRectTransform", menu.transform.parent).Set("controllPanelMask", Add<Image>(root, "Mask").gameObject)
                    .Set("controllPanelRectTransform", menu.transform).Set("scrollRect", scroll).Set("viewportRectTransform", scroll.gameObject.AddComponent<RectTransform>());

                // Like the menu, the create window starts hidden and is expected to appear when
                // the toolbar's "New" button is pressed.
                var createWindow = Add<CreateProjectWindow>(root, "CreateWindow");
                createWindow.gameObject.SetActive(false);
                var scratch = Add<Toggle>(createWindow, "Scratch");
                var paste = Add<Toggle>(createWindow, "Paste");
                var classic = Add<Toggle>(createWindow, "Classic");
                Kinetic = Add<Toggle>(createWindow, "Kinetic");
                NewName = Add<InputField>(createWindow, "Name");
                createWindow.Set("_classicStyleToggle", classic).Set("_createFromStratchToggle", scratch).Set("_kineticStyleToggle", Kinetic)
                    .Set("_pasteTextToggle", paste).Set("_projectNameInputField", NewName);
                Create = Button(createWindow, "Create", createWindow.OnCreate);
                Add<CreateProjectController>(root, "Create").Set("_createProjectWindow", createWindow).Set("_modalImage", Add<Image>(root, "CreateModal"));

                var renameWindow = Add<RenameWindow>(root, "RenameWindow");
                renameWindow.gameObject.SetActive(false);
                RenameField = Add<InputField>(renameWindow, "Name");
                renameWindow.Set("newProjectNameInputField", RenameField).Set("presentationNameText", Add<Text>(renameWindow, "Title"));
                RenameOk = Button(renameWindow, "Rename", renameWindow.OnRename);
                RenameCancel = Button(renameWindow, "Cancel", renameWindow.OnCancel);
                Add<RenameController>(root, "Rename").Set("renameWindow", renameWindow).Set("modalImage", Add<Image>(root, "RenameModal"));

                // The tag window is a bare GameObject rather than a window component. Its Save
                // button calls the controller's OnSave directly.
                var tags = Add<TagEditorController>(root, "Tags");
                var tagWindow = new GameObject("TagWindow");
                tagWindow.SetActive(false);
                TagsField = Add<InputField>(tagWindow, "Tags");
                TagsSave = Button(tagWindow, "Save", tags.OnSave);
                tags.Set("modalImage", Add<Image>(root, "TagsModal")).Set("tagWindow", tagWindow)
                    .Set("presentationNameText", Add<Text>(tagWindow, "Title")).Set("tagsInputField", TagsField);
                root.SetActive(true);
            }

            /// <summary>
            /// The parent may be a GameObject or any Component; any other object fails at the cast.
            /// SetParent with false keeps local values instead of adjusting them to keep the world
            /// position.
            /// </summary>
            private static T Add<T>(object parent, string name) where T : Component
            {
                var child = new GameObject(name);
                child.transform.SetParent(parent is GameObject g ? g.transform : ((Component)parent).transform, false);
                return child.AddComponent<T>();
            }

            private static Button Button(object parent, string name, UnityAction action)
            {
                var button = Add<Button>(parent, name);
                button.onClick.AddListener(action);
                return button;
            }

            /// <summary>The listed cells once their briefs have loaded in the background.</summary>
            public PresentationElement[] Cells(int count)
            {
                // Inactive cells are included because a search hides cells by deactivating them,
                // and the count must not change while a filter is on.
                Func<PresentationElement[]> cells = () => Content.GetComponentsInChildren<PresentationElement>(true);
                // Polls up to 400 times with a 5 ms sleep each, so at least 2 s of sleeping,
                // stepping the engine each time. It stops once the count matches and every cell
                // has a brief and a non-empty name, which happens only after background loading.
                for (int i = 0; i < 400 && (cells().Length != count || cells().Any(c => c.CurrentPresentationBrief == null || Name(c) == "")); i++)
                {
                    Engine.Step();
                    Thread.Sleep(5);
                }
                // A timeout shows up here as a count mismatch.
                Assert.Equal(count, cells().Length);
                return cells();
            }

            /// <summary>
            /// Passing the current count means Cells waits only for the briefs to load, not for new
            /// cells. Single fails if no cell has the name or if two cells share it.
            /// </summary>
            public PresentationElement Cell(string name) => Cells(Content.GetComponentsInChildren<PresentationElement>(true).Length).Single(c => c.CurrentPresentationBrief.Name == name);

            /// <summary>Opens the cell's menu (its settings button) and presses a menu entry.</summary>
            public void Menu(string name, Button entry)
            {
                // Showing the panel on this cell is what ties the shared menu entries to it. Each
                // test that calls Menu then sees the entry act on the named project.
                Cell(name).ShowControllPanel();
                entry.onClick.Invoke();
            }
        }

        /// <summary>
        /// Reads the label named "Name", so the cut display text is compared rather than the
        /// brief's full name.
        /// </summary>
        private static string Name(Component cell) => cell.GetComponentsInChildren<Text>(true).Single(t => t.name == "Name").text;

        private static DashboardScene Start(params string[] projects)
        {
            foreach (string project in projects)
            {
                // Projects are created before the scene exists, so the dashboard has to list them
                // from storage. The creation callback does nothing.
                PresentationManager.CreateEmptyPresentation(project, id => { });
            }
            // The scene controller and the localization object get one engine step to start up
            // before any scene is registered.
            new GameObject("SceneController").AddComponent<SceneController>();
            new GameObject("Localization").AddComponent<Localization>();
            Engine.Step();
            // The factory runs on every load of "Dashboard", so a reload replaces _scene. The
            // empty "WorkingRegion" factory lets the editor scene load without building anything.
            Engine.RegisterScene("Dashboard", () => _scene = new DashboardScene());
            Engine.RegisterScene("WorkingRegion", () => { });
            SceneManager.LoadScene("Dashboard");
            Engine.Step();
            return _scene;
        }

        /// <summary>The last "Dashboard" scene built.</summary>
        private static DashboardScene _scene;

        /// <summary>
        /// Reads the brief straight from the project's "Container" folder, so the assertions see
        /// what was written to disk, not any in-memory copy.
        /// </summary>
        private static PresentationBrief BriefOnDisk(string id) =>
            new FileSystemContainer(Path.Combine(PresentationManager.GetPresentationRootPath(id), "Container")).Get<PresentationBrief>();

        private static string[] Library() => Configuration.MainStorage.Get<PresentationLibrary>().IdentifierList.ToArray();

        /// <summary>
        /// Joins the text of every alert still open with "|". Contains then matches a message from
        /// any of them, including alerts left over from earlier steps.
        /// </summary>
        private static string Alerted() => string.Join("|", UnityEngine.Object.FindObjectsOfType<Alert>().SelectMany(a => a.GetComponentsInChildren<Text>()).Select(t => t.text));

        [Fact]
        public void CreatedProjectsOpenAndAreListedAfterARestart()
        {
            SceneHelper.OnMainThread(() =>
            {
                Start();
                foreach (string expected in new[] { "My Project", "My Project (1)" })
                {
                    // The proposed name follows the projects that already exist: "My Project" on
                    // the first pass, "My Project (1)" once that name is taken.
                    _scene.NewProject.onClick.Invoke();
                    Assert.Equal(expected, _scene.NewName.text);
                    _scene.Kinetic.isOn = expected == "My Project";
                    _scene.Create.onClick.Invoke();
                    // Creating a project opens it, and the WorkingRegion scene has to become
                    // active within RunUntil's limit of 20.
                    Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "WorkingRegion", 20));
                    Assert.Equal(expected == "My Project", Presentation.Current.IsKineticModeEnabled);
                    // Only the kinetic mode follows the toggle. Both projects are expected to get
                    // the "TextTypeScratch" text style.
                    Assert.Equal("TextTypeScratch", Presentation.Current.Container.Get<DesignSettingsData>().TypeTextStyle);
                    SceneController.LoadDashboard();
                    Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Dashboard", 20));
                }

                // Resetting configuration and clearing the manager drops in-memory state, so this
                // reload lists from storage the way a restart would.
                Configuration.Reset();
                PresentationManager.Clear();
                SceneManager.LoadScene("Dashboard");
                Engine.Step();
                Assert.Equal(new[] { "My Project", "My Project (1)" }, _scene.Cells(2).Select(Name).OrderBy(n => n));
                Assert.Equal(2, Library().Length);
            });
        }

        [Fact]
        public void ALibraryEntryThatFailsToLoadLeavesTheProjectsAfterItListed()
        {
            SceneHelper.OnMainThread(() =>
            {
                Start("First", "Second");
                var library = Configuration.MainStorage.Get<PresentationLibrary>();
                string[] ids = library.IdentifierList.ToArray();
                library.IdentifierList.Clear();
                // A null identifier is placed between the two valid ones to check that loading
                // goes on past an entry that fails.
                foreach (string id in new[] { ids[0], null, ids[1] }) library.IdentifierList.Add(id);
                Configuration.MainStorage.Put(library);

                Configuration.Reset();
                PresentationManager.Clear();
                SceneManager.LoadScene("Dashboard");
                Engine.Step();
                // Cells without a brief are filtered out here rather than using Cells(2). Cells
                // needs every cell to have a brief, which the failed entry's cell may never get.
                Func<string[]> listed = () => _scene.Content.GetComponentsInChildren<PresentationElement>(true)
                    .Where(c => c.CurrentPresentationBrief != null).Select(c => c.CurrentPresentationBrief.Name).OrderBy(n => n).ToArray();
                SceneHelper.Wait(() => listed().Length == 2);
                Assert.Equal(new[] { "First", "Second" }, listed());
            });
        }

        [Fact]
        public void ClickingAProjectOpensItInTheEditor()
        {
            SceneHelper.OnMainThread(() =>
            {
                DashboardScene scene = Start("Demo");
                PresentationElement cell = scene.Cell("Demo");
                cell.OnOpenProject();
                Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "WorkingRegion", 20));
                // The opened presentation must be the one behind the clicked cell, matched by
                // identifier.
                Assert.Equal(cell.PresentationUniqueIdentifier, Presentation.Current.Id);
            });
        }

        [Fact]
        public void RenameAndTagsAreStoredAndSearchFindsByNameOrTag()
        {
            SceneHelper.OnMainThread(() =>
            {
                DashboardScene scene = Start("Alpha", "Beta");
                string id = scene.Cell("Alpha").PresentationUniqueIdentifier;
                scene.Menu("Alpha", scene.Rename);
                Assert.Equal("Alpha", scene.RenameField.text);
                // The padding spaces check that the stored name is trimmed: "  Launch video  "
                // becomes "Launch video".
                scene.RenameField.text = "  Launch video  ";
                scene.RenameOk.onClick.Invoke();
                Assert.Equal("Launch video", BriefOnDisk(id).Name);
                Assert.Equal("Launch video", Name(scene.Cells(2).Single(c => c.PresentationUniqueIdentifier == id)));

                scene.Menu("Beta", scene.Tags);
                scene.TagsField.text = "webinar, spring";
                scene.TagsSave.onClick.Invoke();
                Assert.Equal("webinar, spring", BriefOnDisk(scene.Cell("Beta").PresentationUniqueIdentifier).TagString);

                // Visibility is judged by activeSelf, because a search hides non-matching cells by
                // deactivating them.
                Func<string[]> visible = () => scene.Cells(2).Where(c => c.gameObject.activeSelf).Select(c => c.CurrentPresentationBrief.Name).ToArray();
                // "LAUNCH" matching "Launch video" shows the name search ignores case. "spring"
                // then matches Beta only through its tag string, and an empty search shows both
                // cells again.
                scene.Search.text = "LAUNCH";
                Assert.Equal(new[] { "Launch video" }, visible());
                scene.Search.text = "spring";
                Assert.Equal(new[] { "Beta" }, visible());
                scene.Search.text = "";
                Assert.Equal(2, visible().Length);
            });
        }

        [Fact]
        public void RenameRefusesABlankNameAndCancelKeepsTheOldOne()
        {
            SceneHelper.OnMainThread(() =>
            {
                DashboardScene scene = Start("Alpha");
                string id = scene.Cell("Alpha").PresentationUniqueIdentifier;
                scene.Menu("Alpha", scene.Rename);
                // A name of spaces only is empty once trimmed. It must raise an alert and leave
                // the window open for another try.
                scene.RenameField.text = "   ";
                scene.RenameOk.onClick.Invoke();
                Assert.Contains("Incorrect project name", Alerted());
                Assert.True(scene.RenameField.gameObject.activeInHierarchy);
                scene.RenameField.text = "Other";
                // Cancel closes the window and discards "Other", so the stored name stays "Alpha".
                scene.RenameCancel.onClick.Invoke();
                Assert.False(scene.RenameField.gameObject.activeInHierarchy);
                Assert.Equal("Alpha", BriefOnDisk(id).Name);
            });
        }

        [Fact]
        public void DuplicateDeleteExportAndImport()
        {
            SceneHelper.OnMainThread(() =>
            {
                DashboardScene scene = Start("Alpha");
                string id = scene.Cell("Alpha").PresentationUniqueIdentifier;
                scene.Menu("Alpha", scene.Duplicate);
                PresentationElement clone = scene.Cells(2).Single(c => c.PresentationUniqueIdentifier != id);
                Assert.Equal("Clone of Alpha", clone.CurrentPresentationBrief.Name);
                Assert.True(Directory.Exists(PresentationManager.GetPresentationRootPath(clone.PresentationUniqueIdentifier)));

                string archive = Path.Combine(Engine.DataFolder, "alpha.pfvsl");
                // QueuePick sets the path the file browser returns for the next pick, so the
                // export writes to this archive without any dialog.
                StandaloneFileBrowser.QueuePick(archive);
                scene.Menu("Alpha", scene.Export);
                Assert.True(File.Exists(archive));
                Assert.Contains("The operation was successful.", Alerted());

                scene.Menu("Clone of Alpha", scene.Delete);
                Assert.Contains("Do you want to delete project \"Clone of Alpha\"?", Alerted());
                // Last() is needed because the export's success alert is still open. The first
                // button of the newest alert confirms the deletion, and the extra step lets it
                // take effect.
                UnityEngine.Object.FindObjectsOfType<Alert>().Last().GetComponentsInChildren<Button>()[0].onClick.Invoke();
                Engine.Step();
                // Deleting removes the clone's identifier from the library and its folder from
                // disk, leaving only the original.
                Assert.Equal(new[] { id }, Library());
                Assert.False(Directory.Exists(PresentationManager.GetPresentationRootPath(clone.PresentationUniqueIdentifier)));
                Assert.Single(scene.Cells(1));

                StandaloneFileBrowser.QueuePick(archive);
                // Importing the archive exported above adds a new project with its own identifier
                // and the original name "Alpha".
                scene.Import.onClick.Invoke();
                PresentationElement imported = scene.Cells(2).Single(c => c.PresentationUniqueIdentifier != id);
                Assert.Equal("Alpha", BriefOnDisk(imported.PresentationUniqueIdentifier).Name);
                Assert.Equal(2, Library().Length);
            });
        }

        [Fact]
        public void ImportOfABrokenArchiveIsRefused()
        {
            SceneHelper.OnMainThread(() =>
            {
                DashboardScene scene = Start("Alpha");
                string archive = Path.Combine(Engine.DataFolder, "broken.pfvsl");
                // Any content that is not a tar archive makes the import fail. Neither the library
                // nor the list may change.
                File.WriteAllText(archive, "not a tar archive");
                StandaloneFileBrowser.QueuePick(archive);
                scene.Import.onClick.Invoke();
                Assert.Contains("Failed to import presentation.", Alerted());
                Assert.Single(Library());
                Assert.Single(scene.Cells(1));

                // A picked file that is gone by the time of the import is refused the same way.
                File.Delete(archive);
                StandaloneFileBrowser.QueuePick(archive);
                scene.Import.onClick.Invoke();
                // The first failure alert is still open, so a second refusal makes two alerts
                // carrying the same message.
                Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Alert>().Count(a => a.GetComponentsInChildren<Text>().Any(t => t.text == "Failed to import presentation.")));
                Assert.Single(Library());
            });
        }

        [Fact]
        public void CreatingWithAnEmptyNameIsRefused()
        {
            SceneHelper.OnMainThread(() =>
            {
                DashboardScene scene = Start("My Project");
                scene.NewProject.onClick.Invoke();
                // "My Project" already exists, so the proposal moves on to "(1)" before the test
                // replaces it with spaces.
                Assert.Equal("My Project (1)", scene.NewName.text);
                scene.NewName.text = "   ";
                scene.Create.onClick.Invoke();
                Engine.Step();
                Assert.Contains("Please enter the name for the new presentation.", Alerted());
                Assert.Equal("Dashboard", SceneManager.GetActiveScene().name);
                Assert.Single(Library());
            });
        }

        [Fact]
        public void CellsShowTheCutNameTheDateAndTheThumbnail()
        {
            SceneHelper.OnMainThread(() =>
            {
                // Stores a 16×9 texture under "thumb" in the project's container, for the cell to
                // load as its thumbnail.
                PresentationManager.CreateEmptyPresentation("A very long project name indeed", id =>
                    PresentationManager.GetPresentationContainer(id).Put(new Texture2D(16, 9), "thumb", typeof(Texture2D)));
                PresentationElement cell = Start().Cells(1)[0];
                // The name is cut after its first 20 characters, "A very long project " with its
                // trailing space, and "..." is appended.
                Assert.Equal("A very long project ...", Name(cell));
                // The date must read as year-month-day and hours:minutes:seconds.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", cell.GetComponentsInChildren<Text>(true).Single(t => t.name == "Date").text);
                // The thumbnail arrives after the name, so the test waits for it before checking
                // that its width is the stored 16.
                Assert.True(Engine.RunUntil(() => cell.GetComponentInChildren<RawImage>().texture != null, 20));
                Assert.Equal(16, cell.GetComponentInChildren<RawImage>().texture.width);
            });
        }

        [Fact]
        public void FlexibleGridSpreadsTheLeftoverRoomWithinTheViewport()
        {
            SceneHelper.OnMainThread(() =>
            {
                RectTransform viewport = SceneHelper.Node("Viewport", null);
                RectTransform content = SceneHelper.Node("Content", viewport);
                content.anchorMin = Vector2.zero;
                content.anchorMax = Vector2.one;
                content.sizeDelta = Vector2.zero;
                var grid = content.gameObject.AddComponent<GridLayoutGroup>();
                grid.padding.top = 10;
                for (int i = 0; i < 3; i++) SceneHelper.Node("Cell", content);
                // With sets the manager's fields by name: flexible spacing on, the grid to adjust,
                // and the viewport to measure against.
                SceneHelper.With<GridContentManager>(content, "flexibleSpacing", true, "gridLayout", grid, "viewportTransform", viewport);
                Engine.Step();

                // only one column fits
                grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                viewport.sizeDelta = new Vector2(150, 300);
                Engine.RunFrames(10);
                // With Unity's default 100-unit cells, a second column would need 200 units, more
                // than the 150 wide viewport. One column of width 100 leaves no gap to widen.
                Assert.Equal(1, grid.constraintCount);
                Assert.Equal(100f, grid.preferredWidth);

                // three rows fit under the top padding and fill the viewport's height exactly
                grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                viewport.sizeDelta = new Vector2(150, 330);
                Engine.RunFrames(10);
                // Three 100-unit rows under the 10-unit top padding take 310 of the 330 units, and
                // a fourth row would need 410. The leftover 20 is spread over the two gaps, giving
                // a preferred height of exactly 330.
                Assert.Equal(3, grid.constraintCount);
                Assert.Equal(330f, grid.preferredHeight, 3);
            });
        }

        [Fact]
        public void UrlButtonOpensTheConfiguredLink()
        {
            SceneHelper.OnMainThread(() =>
            {
                var button = new GameObject("Help").AddComponent<UrlButtonCotroller>().Set("_url", "https://example.org/help");
                button.OnButtonClick();
                // The engine log records the address the button opens, so finding it there shows
                // the configured field was used.
                Assert.Contains(Engine.Log, l => l.Contains("https://example.org/help"));
            });
        }
    }
}
